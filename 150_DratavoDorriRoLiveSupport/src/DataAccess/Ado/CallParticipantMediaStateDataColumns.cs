using System.CodeDom.Compiler;

namespace Dratavo.DorriRo.LiveSupport.DataAccess.Ado;

/// <summary>
/// Contains which columns from the database are relevant when querying for participants media states.
/// </summary>
[GeneratedCode("NG Code Generator", "1.0")]
[Flags]
public enum CallParticipantMediaStateDataColumns : long
{
    /// <summary>
    /// All of The Columns were chosen
    /// </summary>
    All = -1,

    /// <summary>
    /// None of The Columns were chosen
    /// </summary>
    None = 0,

    /// <summary>
    ///  The call identifier column was chosen.
    /// </summary>
    CallId = 0x1,

    /// <summary>
    /// The connection identifier column was chosen.
    /// </summary>
    ConnectionId = 0x2,

    /// <summary>
    /// The media state column was chosen.
    /// </summary>
    MediaState = 0x4
}
