namespace Dratavo.Comm
{
    /// <summary>
    /// Writes the comm log to a file; when the file grows past its size limit it is moved to a
    /// numbered backup (the oldest beyond the backup count is dropped) and a new file is begun.
    /// </summary>
    public sealed class FileLogWriter : Log.ILogWriter
    {
        private readonly object _lock = new object();
        private readonly string _fileName;
        private readonly int _maxBackups;
        private readonly long _maxFileSize;

        public FileLogWriter(string fileName, int maxBackups, int maxFileSizeKb)
        {
            _fileName = Path.GetFullPath(fileName);
            _maxBackups = maxBackups;
            _maxFileSize = maxFileSizeKb * 1024L;
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));
        }

        /// <summary>
        /// Gets the writer set by <see cref="Log.SetDefaultLogWriter"/>, or null.
        /// </summary>
        public static FileLogWriter Instance { get; internal set; }

        public void WriteLogEntry(Log.LogType type, string message, DateTime timeStamp, string categories = null)
        {
            lock (_lock)
            {
                if (_maxFileSize > 0 && File.Exists(_fileName) && new FileInfo(_fileName).Length > _maxFileSize)
                {
                    Roll();
                }

                File.AppendAllText(_fileName, $"{timeStamp:yyyy-MM-dd HH:mm:ss.fff} [{type}] {message}{Environment.NewLine}");
            }
        }

        /// <summary>
        /// Entries are written at once; waits for a write in progress.
        /// </summary>
        public void Flush()
        {
            lock (_lock)
            {
            }
        }

        private void Roll()
        {
            for (int i = _maxBackups; i >= 1; i--)
            {
                string source = i == 1 ? _fileName : $"{_fileName}.{i - 1}";
                if (File.Exists(source))
                {
                    File.Move(source, $"{_fileName}.{i}", true);
                }
            }

            File.Delete(_fileName);
        }
    }

    public static partial class Log
    {
        /// <summary>
        /// Sends the log to a <see cref="FileLogWriter"/> on the given file from the given level on.
        /// </summary>
        public static void SetDefaultLogWriter(string fileName, LogType logLevel, int maxBackups, int maxFileSizeKb)
        {
            FileLogWriter.Instance = new FileLogWriter(fileName, maxBackups, maxFileSizeKb);
            LogWriter = FileLogWriter.Instance;
            LogLevel = logLevel;
        }
    }
}
