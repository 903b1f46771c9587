/*
 * Composite key of a participant row. It is the call Id together with the connection Id, the same
 * pair that identifies a CallParticipantData row.
 */
using System;

namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DataAccessLayer Generator", "1.0.7984.6156")]
    public class CallParticipantDataPk
    {
        //*************
        // Properties
        //*************

        public Guid CallId
        {
            get;
            set;
        }

        public Guid ConnectionId
        {
            get;
            set;
        }

        //*************
        // Construction
        //*************

        public CallParticipantDataPk()
        {
        }
    }
}
