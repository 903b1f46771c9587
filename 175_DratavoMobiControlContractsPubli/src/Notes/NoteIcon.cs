/*
 * Note icons numbered from Red = 1 up to None = 7, so zero names no member.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Notes
{
    public enum NoteIcon
    {
        Red = 1,
        Blue,
        Green,
        Purple,
        Cyan,
        Yellow,
        None
    }
}
