/*
 * Plain note record: subject, description, icon, editor and reference ID, with EditDate kept as a
 * raw string that nothing here parses.
 */
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [ExcludeFromCodeCoverage]
    public class McNoteModel
    {
        public string Subject { get; set; }

        public string Description { get; set; }

        public string Icon { get; set; }

        public string EditDate { get; set; }

        public string UserName { get; set; }

        public string ReferenceId { get; set; }
    }
}
