using log4net;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using log4net.Appender;

namespace IdaHost.Utils
{
	/// <summary>
	/// This is a utility class that helps to create a console appender
	/// attached to the root log4net logger
	/// </summary>
	internal static class CustomConsoleAppender
	{
        /// <summary>
        /// Creates a simple console appender with a pattern layout and registers
        /// it with the root logger of the Log4Net repository
        /// </summary>
		public static void AddSimpleConsole()
		{
			var patternLayout = new PatternLayout
			{
				ConversionPattern = "[%date{yyyy-MM-dd HH:mm:ss.fff}] %-5level (%thread) %logger{1}: %message%newline"
			};
			// log4net objects built in code take no effect until ActivateOptions is called, so the
			// layout is activated before the appender uses it.
			patternLayout.ActivateOptions();

			var consoleAppender = new ConsoleAppender
			{
				Layout = patternLayout
			};
			consoleAppender.ActivateOptions();

			var repository = (Hierarchy)LogManager.GetRepository();
			// The appender goes on the root logger, so every logger in the repository also writes
			// to the console.
			repository.Root.AddAppender(consoleAppender);

            var log = LogManager.GetLogger(typeof(CustomConsoleAppender));
            log.Debug("On init: Started simple console appender");
		}
	}
}
