namespace Intuit.Jalrato.Foundations.Primary.ExceptionHandling.Exceptions {
    using System;
    using System.Text;

    /// <summary>
    /// Formats an exception and its causes as text for messages.
    /// </summary>
    public sealed class SpcfExceptionTextFormatter {

        private SpcfExceptionTextFormatter()
        {
        }

        public static SpcfExceptionTextFormatter CreateInstance()
        {
            return new SpcfExceptionTextFormatter();
        }

        /// <summary>
        /// The type and message of the exception, followed by those of each cause.
        /// </summary>
        public String FormatException(Exception e)
        {
            StringBuilder text = new StringBuilder();
            for (Exception current = e; current != null; current = current.InnerException)
            {
                if (current != e)
                    text.Append(" ---> ");
                text.Append(current.GetType().FullName).Append(": ").Append(current.Message);
            }
            return text.ToString();
        }
    }
}
