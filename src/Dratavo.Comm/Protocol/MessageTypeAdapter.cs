namespace Dratavo.Comm.Protocol
{
    public static class MessageTypeAdapter
    {
        /// <summary>
        /// Gets or sets the lookup of the names shown for message type numbers; a null name shows
        /// the class name.
        /// </summary>
        public static Func<int, string> GetMessageTypeName { get; set; }
    }
}
