using System.Text;
using Ida.Server.Common;
using Ida.Server.Utils;
using Microsoft.Extensions.Configuration;
using static Dratavo.Comm.Log;

namespace Ida.Server.Logging;

/// <summary>
/// Writes log lines to one file, buffering them in memory and appending them in batches on a
/// delayed flush.
/// </summary>
public sealed class FileLogWriter : ILogWriter {
    private const int checkMaxFileSizeEveryLinesWrite = 512;
    private const int maxNumberOfLogBackups = 100;
    private const int minMaxLogFileSize = 1024 * 1024;
    private const string tokenDate = "{date}";
    private readonly List<string> lines = new();
    private int countWritesSinceLastCheck;
    private int checksRetainDaysDate;
    /// <summary>
    /// Stays null when no "log_file" configuration section exists, so callers must use
    /// null-conditional access.
    /// </summary>
    public static FileLogWriter Instance { get; } = null!;

    /// <summary>
    /// Builds the single instance only when configuration is present, and flushes any
    /// still-buffered lines at process exit.
    /// </summary>
    static FileLogWriter() {
        IConfigurationSection? logConfiguration = Utils.Container.GetService<IConfigurationService>()?.Get()?.AppConfiguration?.GetSection("log_file");
        if (logConfiguration != null) {
            Instance = new FileLogWriter();
            Instance.Init(logConfiguration);

            AppDomain.CurrentDomain.ProcessExit += (_, _) => {
                Event("Process exit");
                Instance?.Flush();
            };
        }
    }

    /// <summary>
    /// Maximum days to retain the log files
    /// </summary>
    /// <value>Default 30 days</value>
    public int LogRetainDays { get; set; } = 30;
    /// <summary>
    /// Maximum single size of the log file
    /// </summary>
    /// <value>Default 10 Mb</value>
    public int MaxLogFileSize { get; set; } = 10 * 1024 * 1024;
    private FileLogWriter() { }

    public string? Filename { get; set; }

    // CSV formatting helps other automated tools to parse and analyze log files
    public bool Csv { get; set; }

    /// <summary>
    /// Date format, like "yyyyMMdd"
    /// </summary>
    public string? DatePattern { get; set; }

    /// <summary>
    /// Missing keys fall back to 30 days, 10 MB and "yyyyMMdd"; an absent "file_name" leaves
    /// Filename null, which turns off all writing.
    /// </summary>
    public void Init(IConfiguration configuration) {
        if (configuration != null) {
            Filename = configuration["file_name"];
            LogRetainDays = configuration.GetValue("log_retain_days", 30);
            MaxLogFileSize = configuration.GetValue("max_log_file_size", 10 * 1024 * 1024);
            DatePattern = configuration.GetValue("date_Pattern", "yyyyMMdd");
        }
    }

    public void WriteLogEntry(LogType level, string message, DateTime timestamp, string? categories = null) {
        if (string.IsNullOrEmpty(Filename)) return;
        var fullMessage = CreateMessageHeader(level, timestamp);
        // In CSV mode the category becomes one more comma-separated field; otherwise it is
        // followed by a space.
        if (!string.IsNullOrEmpty(categories)) fullMessage += Csv ? $"[{categories}]," : $"[{categories}] ";
        fullMessage += message;

        WriteLogEntry(fullMessage);
    }

    /// <summary>
    /// Fire-and-forget async void. Only the call that finds the buffer empty schedules the flush,
    /// so lines added during the one-second delay go out in the same append.
    /// </summary>
    public async void WriteLogEntry(string logEntry) {
        if (string.IsNullOrEmpty(Filename) || string.IsNullOrEmpty(logEntry))
            return;

        // Entries already ending in '\n' are left as is; any other entry gets "\r\n" added.
        if (logEntry[logEntry.Length - 1] != '\n')
            logEntry += "\r\n";

        var flushQueue = false;
        lock (lines) {
            // Checked inside the lock, so only one waiting flush is scheduled per batch.
            flushQueue = lines.Count == 0;
            lines.Add(logEntry);
        }

        if (flushQueue) {
            await Task.Delay(1000);
            Flush();
        }
    }

    /// <summary>
    ///     Flush the message queue into the log file and build a new queue.
    /// </summary>
    public void Flush() {
        var sb = new StringBuilder();

        // Lines are copied and cleared under the lock so that writers are not blocked during file
        // I/O.
        lock (lines) {
            if (lines.Count == 0)
                return;

            foreach (var line in lines)
                sb.Append(line);

            lines.Clear();
        }

        // Rotation runs before the append, so a batch that goes over the size limit is moved aside
        // only on a later check.
        try {
            WriteReady();
            File.AppendAllText(TargetFilename(), sb.ToString(), Encoding.UTF8);
            DeleteOld();
        }
        catch {
            //Ignore exceptions
        }
    }

    /// <summary>
    ///     Precalculated values and rare checks to not affect the performance. Should be called on the flush.
    /// </summary>
    private void WriteReady() {
        // Configuration limits number of the files can be created, but not file size
        // Check the size of the target in the configured often manner
        if (MaxLogFileSize >= minMaxLogFileSize && Interlocked.Increment(ref countWritesSinceLastCheck) % checkMaxFileSizeEveryLinesWrite == 0) {
            string filePath = TargetFilename();
            try {
                var fileInfo = new FileInfo(filePath);

                // Target file size is exceeded
                if (fileInfo.Length >= MaxLogFileSize) {
                    string directory = Path.GetDirectoryName(filePath) ?? "";
                    string fileNameWithoutExt = Path.GetFileNameWithoutExtension(filePath);
                    string fileExtension = Path.GetExtension(filePath);

                    // Find first address for the next file name with new index according to the limitation
                    for (var i = 0; i < maxNumberOfLogBackups; i++) {
                        string nextFileName = Path.Combine(directory, $"{fileNameWithoutExt}.{i}{fileExtension}");

                        if (!File.Exists(nextFileName)) {
                            // Save with new name and clear the old one
                            File.Move(filePath, nextFileName);
                            return;
                        }
                    }

                    // All backup names are taken, drop the current file
                    File.Delete(filePath);
                }
            }
            catch {
                //Ignore errors
            }
        }
    }

    /// <summary>
    /// Is this filename with date templated?
    /// </summary>
    private bool FilenameHasDate => Filename?.IndexOf(tokenDate) >= 0;

    /// <summary>
    /// Runs only when the file name contains "{date}" and LogRetainDays is at least 1.
    /// </summary>
    private void DeleteOld() {
        if (LogRetainDays < 1)
            return;

        if (FilenameHasDate) {
            // This is the day of the month, not the day of the year, so the scan runs when it
            // changes. For example, the 5th of one month and the 5th of the next compare equal.
            int currentDayOfYear = DateTime.UtcNow.Day;
            int prevCheckDate = checksRetainDaysDate;

            if (currentDayOfYear != prevCheckDate) {
                // checksRetainDaysDate is a "date only" comparison so avoid to often to deal with it  
                if (Interlocked.CompareExchange(ref checksRetainDaysDate, currentDayOfYear, prevCheckDate) == prevCheckDate) {
                    // use Task with low priority to offload rare operations
                    Task.Run(() => {
                        string directory = Path.GetDirectoryName(Filename) is { Length: > 0 } dir ? dir : ".";

                        // The part of the name before "{date}" plus '*' and the extension forms
                        // the pattern. For example, "app{date}.log" gives "app*.log", which also
                        // matches the numbered backups.
                        string shortFilename = Path.GetFileNameWithoutExtension(Filename);
                        int datePos = shortFilename.IndexOf(tokenDate);
                        if (datePos >= 0)
                            shortFilename = shortFilename.Substring(0, datePos);

                        string shortFilenameWithWildcard = shortFilename + '*' + Path.GetExtension(Filename);

                        string[] list = Directory.GetFiles(directory, shortFilenameWithWildcard, SearchOption.TopDirectoryOnly);

                        DateTime checkDate = DateTime.UtcNow.AddDays(-LogRetainDays);

                        foreach (string fn in list)
                            try {
                                var fileInfo = new FileInfo(fn);

                                // Age is judged by the last write time, not by the date in the
                                // file name.
                                if (fileInfo.LastWriteTimeUtc < checkDate)
                                    File.Delete(fn);
                            }
                            catch {
                                // concurrency | locking | last chance task | whatever
                            }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Get a filename with applied date pattern
    /// </summary>
    /// <returns>Concrete filename</returns>
    private string TargetFilename() {
        string filePath = Filename!;

        if (!FilenameHasDate)
            return filePath;

        // Uses local time, while the cleanup uses UTC; a null DatePattern uses the default
        // DateTime format.
        return filePath.Replace(tokenDate, DateTime.Now.ToString(DatePattern));
    }

    /// <summary>
    ///     Construct a string unified header for the log entry
    /// </summary>
    /// <param name="level">Log level</param>
    /// <param name="timestamp">Time of the entry</param>
    /// <returns>String representation of the current time in a format specified by application settings</returns>
    private string CreateMessageHeader(LogType level, DateTimeOffset timestamp) {
        if (!Csv) {
            return $"{timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Environment.CurrentManagedThreadId,3}] {level}: ";
        }

        // Date and time become separate CSV fields here.
        return $"{timestamp:yyyy-MM-dd,HH:mm:ss.fff},[{Environment.CurrentManagedThreadId,3}],{level},";
    }
}
