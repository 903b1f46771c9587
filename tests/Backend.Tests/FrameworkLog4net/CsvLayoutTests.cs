using Dratavo.DorriRo.Framework.Log4net;
using log4net.Core;
using Xunit;

namespace Backend.Tests.FrameworkLog4net;

public class CsvLayoutTests
{
    [Fact]
    public void FormatsChosenFieldsAsQuotedCsvLine()
    {
        var layout = new CsvLayout { Fields = "level, message,logger,exception,requestId,missing" };
        var loggingEvent = new LoggingEvent(new LoggingEventData
        {
            Level = Level.Warn,
            Message = "say \"hi\"",
            LoggerName = "My.Logger",
            Properties = new log4net.Util.PropertiesDictionary { ["requestId"] = 42 },
        });
        var writer = new StringWriter();

        layout.Format(writer, loggingEvent);

        Assert.Equal("\"WARN\",\"say \"\"hi\"\"\",\"My.Logger\",\"\",\"42\",\"\"" + Environment.NewLine, writer.ToString());
    }
}
