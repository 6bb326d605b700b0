global using Globals = EvvoVik.CGlobals;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace EvvoVik
{
    /// <summary>
    /// The names under which the library's modules log through <see cref="CGlobals"/>.
    /// </summary>
    public static partial class CGlobals
    {
        /// <summary>
        /// True between AssemblyInstance.InitInstance and AssemblyInstance.ExitInstance.
        /// </summary>
        internal static Boolean IsInitialized { get; set; }

        // Messages
        internal static void n(String message) => LogMessage(message);
        internal static void m(String message) => LogMessage(message);
        internal static void Info(String message) => LogMessage(message);
        internal static void Warning(String message) => LogMessage(message);
        internal static void Trace(String message) => LogMessage(message);
        internal static void TraceVerbose(String message) => LogMessage(message);
        internal static void TraceError(String message) => LogMessage(message);
        internal static void LogDebug(String format, params Object[] arguments) => LogText(SafeFormat(format, arguments));
        internal static void LogInfo(String message) => LogMessage(message);
        internal static void LogWarning(String message) => LogMessage(message);
        internal static void LogFailure(String message) => LogMessage(message);
        internal static void LogError(String message) => LogMessage(message);
        internal static void WriteToLog(String message) => LogMessage(message);
        internal static void WriteVerboseToLog(String message) => LogMessage(message);
        internal static void WriteErrorToLog(String message) => LogMessage(message);
        internal static void COMFault(String message) => LogMessage(message);
        internal static void log(String message) => LogMessage(message);

        // Calls: a function name and its arguments
        internal static void g(String function, params Object[] arguments) => LogCall(function, arguments);
        internal static void Trace(String function, Object[] arguments) => LogCall(function, arguments);
        internal static void AppendToErrorString(String function, params Object[] arguments) => LogCall(function, arguments);
        internal static void Log(String text, params Object[] arguments)
        {
            if (arguments.Length == 0)
            {
                LogMessage(text);
            }
            else
            {
                LogCall(text, arguments);
            }
        }

        // Composite formats
        internal static void Debug(String format, params Object[] arguments) => LogText(SafeFormat(format, arguments));
        internal static void LogVerbose(String format, params Object[] arguments) => LogText(SafeFormat(format, arguments));
        internal static void WriteTraceToLog(String format, params Object[] arguments) => LogText(SafeFormat(format, arguments));

        // GenTL errors: what failed, in which context
        internal static void k(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);
        internal static void Error(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);
        internal static void LogError(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);
        internal static void GCError(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);
        internal static void ReportGenTLError(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);
        internal static void HandleError(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);

        // GenApi errors
        internal static void j(GenApiStatus status, String function, String context, Boolean isGenApi) => LogGenApiError(status, function, context);
        internal static void HandleError(GenApiStatus status, String function, String context, Boolean isGenApi) => LogGenApiError(status, function, context);

        // Exceptions, with where they happened
        internal static void d(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void Debug(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void Exception(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void LogException(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void HandleException(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void Exceptionlog(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void TraceException(global::System.Exception exception, String context) => LogExceptionText(exception, context);
        internal static void translateException(global::System.Exception exception, String context) => LogExceptionText(exception, context);

        /// <summary>
        /// Dumps a feature description (level 2).
        /// </summary>
        internal static void SaveXml(String extension, Byte[] content) => LogBinaryCall(extension, content);

        internal static Boolean IsValueInRange(Int64 value, Int64 minimum, Int64 maximum)
        {
            return value >= minimum && value <= maximum;
        }

        /// <summary>
        /// Returns the text of the first file of a zipped feature description.
        /// </summary>
        internal static String ReadXmlText(Byte[] zipped)
        {
            using (var archive = new ZipArchive(new MemoryStream(zipped), ZipArchiveMode.Read))
            using (var reader = new StreamReader(archive.Entries[0].Open(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        // Formats without throwing: placeholders the caller gives no argument for stay empty
        private static String SafeFormat(String format, Object[] arguments)
        {
            if (arguments.Length == 0)
            {
                return format;
            }

            var padded = new Object[arguments.Length + 10];
            arguments.CopyTo(padded, 0);
            try
            {
                return String.Format(format, padded);
            }
            catch (FormatException)
            {
                return format + "(" + String.Join(", ", arguments) + ")";
            }
        }

        private static void LogGenTLError(ErrorCode error, String function, String context)
        {
            LogText(context + ": " + function + " failed: " + GetGcErrorName((int)error) + " (" + (int)error + ")");
        }

        private static void LogGenApiError(GenApiStatus status, String function, String context)
        {
            LogText(context + ": " + function + " failed: GenApi status " + status);
        }

        private static void LogExceptionText(global::System.Exception exception, String context)
        {
            LogText(context + ": " + exception.GetType().Name + ": " + exception.Message);
        }
    }
}
