using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado
{
    /// <summary>
    /// Business Entity columns
    /// </summary>
    [GeneratedCode("DataAccessLayer Generator", "1.0.7984.6156")]
    [Flags]
    public enum CallDataColumns : long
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
        /// RoomId Column was chosen
        /// </summary>
        RoomId = 2,

        /// <summary>
        /// StartTime Column was chosen
        /// </summary>
        StartTime = 4,

        /// <summary>
        /// EndTime Column was chosen
        /// </summary>
        EndTime = 8,

        /// <summary>
        /// Status Column was chosen
        /// </summary>
        Status = 16,

        /// <summary>
        /// EstablishedTime Column was chosen
        /// </summary>
        EstablishedTime = 32,

        /// <summary>
        /// All Columns were chosen
        /// </summary>
        All = -1
    }
}
