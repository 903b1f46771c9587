using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// Business Entity columns
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    [Flags]
    public enum CallProfileDataColumns : long
    {
        /// <summary>
        /// None of The Columns were chosen
        /// </summary>
        None = 0,

        /// <summary>
        /// Id Column was chosen
        /// </summary>
        Id = 1,

        /// <summary>
        /// Name Column was chosen
        /// </summary>
        Name = 2,

        /// <summary>
        /// SilentInvite Column was chosen
        /// </summary>
        SilentInvite = 4,

        /// <summary>
        /// InitOnRoomCreation Column was chosen
        /// </summary>
        InitOnRoomCreation = 8,

        /// <summary>
        /// CallType Column was chosen
        /// </summary>
        CallType = 16,

        /// <summary>
        /// All Columns were chosen
        /// </summary>
        All = -1,


    }
}
