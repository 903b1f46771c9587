/*
 * String constants: a provider identifier and the text reported when a participant id can't be
 * obtained.
 */
namespace Dratavo.DorriRo.LiveSupport.ParticipantService.Implementation.Configuration {
    public class ParticipantConstants {
        public const string ValraNixProviderId = "ValraNix";
        public const string NullParticipantOnGetOrCreateErrorMessage = "Not able to get or create participant id.";
    }
}
