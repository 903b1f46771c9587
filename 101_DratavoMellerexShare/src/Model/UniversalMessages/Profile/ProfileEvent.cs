/*
 * Message body describing one profile action of a given profile type, identified by a Guid and a
 * name.
 */
namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Profile
{
    public class ProfileEvent : MellerexMessage
    {
        public ProfileType ProfileType { get; set; }
        public ProfileAction ProfileAction { get; set; }
        public Guid Id { get; set; }
        public string Name { get; set; }
    }
}
