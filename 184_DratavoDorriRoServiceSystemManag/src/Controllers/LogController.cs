/*
 * Lets system admins inspect the log4net setup. It lists the file appenders across all
 * repositories, lists the loggers of each hierarchy, and reads entries from one named file log
 * through the injected ILogReader. Appenders whose layout content type is "text/xml" are filtered
 * out, so they are never listed or read. All work runs synchronously and is returned through
 * Task.FromResult.
 */
using Microsoft.AspNetCore.Mvc;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.RestApi.Controllers;
using Dratavo.DorriRo.Framework.RestApi.Security;

namespace Dratavo.DorriRo.Service.SystemManagement.RestApi.Controllers
{
   [IsSystemAdmin]
   [Route("logs")]
   public class LogController : BasicController
   {
      // ReSharper disable once ArrangeModifiersOrder
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(LogController));
      private readonly ILogReader LogReader;

      public LogController(ILogReader logReader)
      {
         LogReader = logReader;
      }

      [HttpGet]
      [Route("")]
      public Task<IEnumerable<LogDetails>> GetLogs()
      {
         LogExtensions.TraceBegin(Log);
         // GetFileAppenders returns a filled list, but this Select is lazy. The LogDetails objects
         // are therefore built when the caller enumerates them, after TraceEnd has logged.
         var result = GetFileAppenders().Select(appender => new LogDetails
         {
            Name = appender.Name,
            File = appender.File,
         });
         LogExtensions.TraceEnd(Log);
         return Task.FromResult(result);
      }

      [HttpGet]
      [Route("loggers")]
      public Task<IEnumerable<LoggerDetails>> GetLoggers()
      {
         LogExtensions.TraceBegin(Log);
         var loggers = new List<LoggerDetails>();

         // Only Hierarchy repositories contribute here. Each one adds its root logger and then its
         // current loggers, so two repositories put two root entries in the list.
         foreach (var hierarchy in log4net.LogManager.GetAllRepositories().OfType<log4net.Repository.Hierarchy.Hierarchy>())
         {
            loggers.Add(new LoggerDetails() { Name = hierarchy.Root.Name, Additivity = hierarchy.Root.Additivity });

            foreach (var logger in hierarchy.GetCurrentLoggers().OfType<log4net.Repository.Hierarchy.Logger>())
            {
               loggers.Add(new LoggerDetails() { Name = logger.Name, Additivity = logger.Additivity });
            }
         }

         LogExtensions.TraceEnd(Log);
         return Task.FromResult((IEnumerable<LoggerDetails>)loggers);
      }

      [HttpGet]
      [Route("{logName}")]
      public Task<IEnumerable<object>> GetLogEntries(string logName, int maxEntries = 1000, string filter = null)
      {
         LogExtensions.TraceBegin(Log);

         // An empty name also raises ArgumentNullException, not only a null one.
         if (string.IsNullOrEmpty(logName))
         {
            throw new ArgumentNullException(nameof(logName));
         }

         var fileAppender = GetFileAppender(logName);
         // An unknown name, or an appender with an XML layout, is reported as not found.
         if (fileAppender == null || fileAppender.Layout.ContentType == "text/xml")
         {
            throw new NotFoundException("File Appender could not be found");
         }

         // When the query leaves them out, maxEntries defaults to 1000 and filter defaults to
         // null. How they limit the output is up to the reader.
         var result = LogReader.GetLogEntries(fileAppender, maxEntries, filter);

         LogExtensions.TraceEnd(Log);

         return Task.FromResult(result);
      }

      private static IEnumerable<log4net.Appender.FileAppender> GetFileAppenders()
      {
         var result = new List<log4net.Appender.FileAppender>();
         var repositories = log4net.LogManager.GetAllRepositories();

         foreach (var repository in repositories)
         {
            var fileAppenders = repository.GetAppenders()
               .OfType<log4net.Appender.FileAppender>()
               .Where(a => a.Layout.ContentType != "text/xml");

            result.AddRange(fileAppenders);
         }

         return result;
      }

      private static log4net.Appender.FileAppender GetFileAppender(string logName)
      {
         // The ordinal, case-insensitive match lets "Main" find "main". If several repositories
         // hold the same name, the first in repository order wins.
         return GetFileAppenders()
            .FirstOrDefault(a => a.Name.Equals(logName, StringComparison.OrdinalIgnoreCase));
      }
   }
}
