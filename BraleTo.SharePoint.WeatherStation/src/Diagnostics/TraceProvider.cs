namespace BraleTo.SharePoint.Diagnostics
{
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Severity of a trace entry.
    /// </summary>
    public enum TraceSeverity
    {
        /// <summary>
        /// An unexpected error.
        /// </summary>
        Unexpected,

        /// <summary>
        /// A serious condition.
        /// </summary>
        High
    }

    /// <summary>
    /// Writes the product's trace entries (severity, type, message or exception) to
    /// <see cref="System.Diagnostics.Trace"/>.
    /// </summary>
    public static class TraceProvider
    {
        /// <summary>
        /// Registers the provider before entries are written. System.Diagnostics.Trace needs no
        /// registration, so there is nothing to open.
        /// </summary>
        public static void RegisterTraceProvider()
        {
        }

        /// <summary>
        /// Unregisters the provider: the entries written are flushed to the listeners.
        /// </summary>
        public static void UnregisterTraceProvider()
        {
            Trace.Flush();
        }

        /// <summary>
        /// Writes an exception as an unexpected error.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="type">The type that caught it.</param>
        public static void WriteTrace(Exception exception, Type type)
        {
            WriteTrace(TraceSeverity.Unexpected, exception.ToString(), type);
        }

        /// <summary>
        /// Writes a message.
        /// </summary>
        /// <param name="severity">The severity.</param>
        /// <param name="message">The message.</param>
        /// <param name="type">The type that writes it.</param>
        public static void WriteTrace(TraceSeverity severity, string message, Type type)
        {
            Trace.WriteLine(severity + ": " + message, type.FullName);
        }
    }
}
