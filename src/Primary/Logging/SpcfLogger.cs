namespace Intuit.Jalrato.Foundations.Primary.Logging {
    using System;

    /// <summary>
    /// Writes log messages, one a line, to the console's error stream. Debug messages are written
    /// only when the logger was created with debug on.
    /// </summary>
    public class SpcfLogger {

        private readonly String mName;
        private readonly bool mDebugEnabled;

        public SpcfLogger(String name, bool debugEnabled)
        {
            mName = name;
            mDebugEnabled = debugEnabled;
        }

        public bool IsDebugEnabled()
        {
            return mDebugEnabled;
        }

        public void Debug(String message)
        {
            if (mDebugEnabled)
                Write("DEBUG", message);
        }

        public void Info(String message)
        {
            Write("INFO", message);
        }

        public void Warn(String message)
        {
            Write("WARN", message);
        }

        public void Error(String message)
        {
            Write("ERROR", message);
        }

        public void Error(String message, Exception e)
        {
            Write("ERROR", message + Environment.NewLine + e);
        }

        private void Write(String level, String message)
        {
            Console.Error.WriteLine(level + " " + mName + ": " + message);
        }
    }
}
