/*
 * Levels of chat support numbered 0 to 3; every level except None has a Display label.
 */
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
	public enum McChatSupportChannel
	{
		None = 0,

		[Display(Name = "Text only")]
		Text = 1,

		[Display(Name = "Text and voice only")]
		Voice = 2,

		[Display(Name = "Text, voice and video")]
		Video = 3
	}
}
