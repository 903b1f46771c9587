/*
 * Row type linking a connection to a call. It is identified by CallId together with ConnectionId,
 * and carries a nullable status of participant flag bits and a join time.
 */
using System;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DataAccessLayer Generator", "1.0.7984.6156")]
    public class CallParticipantData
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

        /// <summary>
        /// Filled by CallDataExtensions.ToData as the integer form of the participant's status
        /// flags.
        /// </summary>
        public int? Status
        {
            get;
            set;
        }

        /// <summary>
        /// ToData never sets this, so rows built from a model carry the default DateTime.
        /// </summary>
        public DateTime JoinTime
        {
            get;
            set;
        }

        //*************
        // Construction
        //*************

        public CallParticipantData()
        {
        }
    }
}
