namespace Dratavo.DorriRo.Framework.Messaging
{
    /// <summary>
    /// Names of the messages that are built from a variable part.
    /// </summary>
    public static class MessageNames
    {
        public static class Configurations
        {
            /// <summary>
            /// For example "device" gives "device.Configuration.Updated".
            /// </summary>
            public static string Updated(string serviceName) => $"{serviceName}.Configuration.Updated";

            public static string Deleted(string serviceName) => $"{serviceName}.Configuration.Deleted";
        }

        public static class Activity
        {
            /// <summary>
            /// For example "note" gives "Activity.note.Created".
            /// </summary>
            public static string Created(string activityType) => $"Activity.{activityType}.Created";
        }
    }
}
