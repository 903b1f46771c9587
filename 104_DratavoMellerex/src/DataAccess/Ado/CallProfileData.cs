/*
 * Row type for a call profile. It holds an Id, a name, nullable SilentInvite and
 * InitOnRoomCreation flags, and a nullable integer call type. CallProfileDataProvider reads and
 * writes it.
 */
using System;


namespace Dratavo.Mellerex.DataAccess.Ado
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("DataAccessLayer Generator", "1.0.7984.6156")]
    public class CallProfileData
    {
        //*************
        // Properties
        //*************

        public Guid Id
        {
            get;
            set;
        }

        /// <summary>
        /// Limited to NameMaxLength characters when sent through the bulk update table.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public bool? SilentInvite
        {
            get;
            set;
        }

        public bool? InitOnRoomCreation
        {
            get;
            set;
        }

        public int? CallType
        {
            get;
            set;
        }

        //*************
        // Construction
        //*************

        public CallProfileData()
        {
        }
    }
}
