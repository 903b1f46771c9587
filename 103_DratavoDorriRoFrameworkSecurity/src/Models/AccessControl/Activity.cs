namespace Dratavo.DorriRo.Framework.Security.Models.AccessControl
{
    /// <summary>
    /// Names of the group permissions checked on ticket actions.
    /// </summary>
    public static class Activity
    {
        public const string ViewTicket = nameof(ViewTicket);
        public const string EditTicket = nameof(EditTicket);
        public const string CreateIncident = nameof(CreateIncident);
        public const string AddDevice = nameof(AddDevice);
        public const string EditReporter = nameof(EditReporter);
        public const string AddAttachment = nameof(AddAttachment);
        public const string DeleteActivity = nameof(DeleteActivity);
        public const string CreateViewEditResolutionNote = nameof(CreateViewEditResolutionNote);
        public const string CreatePrivateNote = nameof(CreatePrivateNote);
        public const string CreatePublicNote = nameof(CreatePublicNote);
        public const string ViewPrivateNote = nameof(ViewPrivateNote);
        public const string CreateEmail = nameof(CreateEmail);
        public const string AssociateTag = nameof(AssociateTag);
    }
}
