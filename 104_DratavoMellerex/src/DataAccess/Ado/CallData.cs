/*
 * Row type for a call. It holds the call and room identifiers, nullable start, end and established
 * times, a nullable integer status and an owner. CallDataExtensions converts it to and from the
 * service's call context model.
 */
using System;

namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DataAccessLayer Generator", "1.0.7984.6156")]
    public class CallData
    {
        //*************
        // Properties
        //*************

        public Guid Id
        {
            get;
            set;
        }

        public Guid RoomId
        {
            get;
            set;
        }

        public DateTime? StartTime
        {
            get;
            set;
        }

        public DateTime? EndTime
        {
            get;
            set;
        }

        public DateTime? EstablishedTime
        {
            get;
            set;
        }

        /// <summary>
        /// Holds a CallStatus enum value as an integer. The conversion to the model throws when it
        /// is null.
        /// </summary>
        public int? Status
        {
            get;
            set;
        }

        /// <summary>
        /// Neither conversion in CallDataExtensions reads or writes this.
        /// </summary>
        public Guid OwnerId
        {
            get;
            set;
        }

        //*************
        // Construction
        //*************

        public CallData()
        {
        }
    }
}
