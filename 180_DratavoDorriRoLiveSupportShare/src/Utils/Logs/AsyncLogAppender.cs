/*
 * Moves log4net appending off the calling thread: Append queues each event in an unbounded
 * channel, and a background task started by the constructor forwards each event, in order, to
 * every attached appender.
 */
using System.Runtime.CompilerServices;
using System.Threading.Channels;
using log4net.Appender;
using log4net.Core;

namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Logs;

public class AsyncLogAppender : ForwardingAppender
{
    private readonly Channel<LoggingEvent> _loggingEvents = Channel.CreateUnbounded<LoggingEvent>();

    public AsyncLogAppender()
    {
        Init();
    }

    protected override void Append(LoggingEvent loggingEvent)
    {
        // Captures part of the event's volatile data now, since it is rendered later on another
        // thread.
        loggingEvent.Fix = FixFlags.Partial;
        _loggingEvents.Writer.TryWrite(loggingEvent);
    }

    private void Init()
    {
        Task.Run(async () =>
                 {
                     while (true)
                     {
                         // An exception from any appender is swallowed and the loop continues, but
                         // later appenders miss that event.
                         try
                         {
                             var loggingEvent = await _loggingEvents.Reader.ReadAsync();
                             foreach (var appender in Appenders)
                             {
                                 appender.DoAppend(loggingEvent);
                             }
                         }
                         catch
                         {
                             //ignored
                         }
                     }
                 });
    }
}
