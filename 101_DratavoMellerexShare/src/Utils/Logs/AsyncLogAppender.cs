using log4net.Appender;
using log4net.Core;
using System.Threading.Channels;

namespace Dratavo.Mellerex.Share.Utils.Logs;

public class AsyncLogAppender : ForwardingAppender
{
    private readonly Channel<LoggingEvent> _channel = Channel.CreateUnbounded<LoggingEvent>();

    public AsyncLogAppender()
    {
        InitLoggingEventConsumer();
    }

    private void InitLoggingEventConsumer()
    {
        _ = Task.Run(async () =>
        {
            while (true)
            {
                try
                {
                    var loggingEvent = await _channel.Reader.ReadAsync();

                    // it should be here, since if attach it to BufferingForwardingAppender, it blocks main log4net thread
                    foreach (var appender in Appenders)
                    {
                        appender.DoAppend(loggingEvent);
                    }
                }
                catch
                {
                }
            }
        });
    }

    protected override void Append(LoggingEvent loggingEvent)
    {
        // since it is async, volatile data is fixed before the event is queued
        loggingEvent.Fix = FixFlags.Partial;
        _channel.Writer.TryWrite(loggingEvent);
    }
}
