using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// Business Entity columns
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    [Flags]
    public enum CallParticipantDataColumns : long
    {
        /// <summary>
        /// None of The Columns were chosen
        /// </summary>
        None = 0,
        /// <summary>
        /// CallId Column was chosen
        /// </summary>
        CallId = 0x1,

        /// <summary>
        /// ConnectionId Column was chosen
        /// </summary>
        ConnectionId = 0x2,

        /// <summary>
        /// Status Column was chosen
        /// </summary>
        Status = 0x4,

        /// <summary>
        /// All Columns were chosen
        /// </summary>
        All = -1

    }
}
