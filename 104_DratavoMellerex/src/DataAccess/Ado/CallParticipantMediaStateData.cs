/*
 * Row type for one connection's media state within a call. The state is kept as JSON text, which
 * CallDataExtensions serializes and deserializes.
 */
using System;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NG Code Generator", "1.0")]
    public class CallParticipantMediaStateData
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
        /// Null when the database column is NULL; otherwise JSON for the WebRtc media state.
        /// </summary>
        public string MediaState
        {
            get;
            set;
        }

        //*************
        // Construction
        //*************

        public CallParticipantMediaStateData()
        {
        }
    }
}
