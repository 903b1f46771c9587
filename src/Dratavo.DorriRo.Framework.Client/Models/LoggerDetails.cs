namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// A logger and whether it also writes to the appenders of its parents.
    /// </summary>
    public class LoggerDetails
    {
        public string Name { get; set; }

        public bool Additivity { get; set; }
    }
}
