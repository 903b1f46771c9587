namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// A log file: the name of its appender and its path.
    /// </summary>
    public class LogDetails
    {
        public string Name { get; set; }

        public string File { get; set; }
    }
}
