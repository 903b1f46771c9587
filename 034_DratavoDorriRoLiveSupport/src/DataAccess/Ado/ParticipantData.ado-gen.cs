using System;

#nullable disable

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
	[System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
	public class ParticipantData
    {
        public System.Guid Id { get; set; }

        public System.Int32? Type { get; set; }

        public System.String ExternalId { get; set; }

        public System.String DisplayName { get; set; }



    }

    [System.CodeDom.Compiler.GeneratedCode("NG Code Generator", "1.0")]
    public class ParticipantDataPk
    {
        public System.Guid Id { get; set; }
    }
}/*DataAccessEndOfFileMarker*/
