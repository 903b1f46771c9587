/*
 * Acknowledges an update-registration notice: it reads the device's version byte, logs the
 * message, and sends the same message back carrying that byte.
 */
using System.Threading.Tasks;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.Intercom;
using Dratavo.DorriRo.LiveSupport.Share;

namespace Ida.Server.McMessages
{
    /// <summary>
    /// An update registration request from client
    /// </summary>
    internal sealed class IcuNoticeMcMsg : Message
	{
		private byte _msgVer = 1;

		public IcuNoticeMcMsg() : base((byte)LandanixMessageType.IcuNotice)
		{ }

		protected override void DeserializePayload(DratavoStreamReader reader)
		{
			_msgVer = reader.ReadByte();
		}

		protected override void SerializePayload(DratavoStreamWriter writer)
		{
			writer.Write(_msgVer);
		}

		public override Task ProcessAsync()
		{
			Dratavo.Comm.Log.Info($"{Connection}: Process IcuNoticeMcMsg");

			// Sends the reply with no other processing, so echoing the message is the whole
			// response.
			Connection.SendReply(this);
			return Task.CompletedTask;
		}
	}
}
