/*
 * Note types by position: NotSet is 0, the default, DeviceNote 1, GroupNote 2.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi.Notes
{
    public enum NoteType
    {
        NotSet,
        DeviceNote,
        GroupNote
    }
}
