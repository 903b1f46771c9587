/*
 * A contract for reading up to maxEntries log entries, optionally filtered, from a log4net file
 * appender.
 */
using log4net.Appender;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi
{
   public interface ILogReader
   {
      public IEnumerable<object> GetLogEntries(FileAppender fileAppender, int maxEntries, string filter);
   }
}
