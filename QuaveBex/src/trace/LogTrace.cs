using Serilog;

namespace QuaveBex.trace
{
    /// <summary>
    /// A titled trace entry under a category, written to the log when sent.
    /// </summary>
    public class LogTrace
    {
        public enum Level
        {
            Error
        }

        private readonly string _category;
        private readonly string _title;
        private readonly string _message;

        public LogTrace(string category, string title, Level level, string message)
        {
            _category = category;
            _title = title;
            _message = message;
        }

        public void Send()
        {
            Log.ForContext("SourceContext", _category)
                .Error("{Title}: {Message}", _title, _message);
        }
    }
}
