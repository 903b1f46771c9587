namespace Dratavo.Mellerex.ParticipantService.Implementation.Configuration
{
    public class ParticipantConstants
    {
        /// <summary>
        /// Identifier of the provider that would handle ValraNix
        /// </summary>
        public const string ValraNixProviderId = "ValraNix";

        public const string NullParticipantOnGetOrCreateErrorMessage = "Not able to get or create participant id.";
    }
}
