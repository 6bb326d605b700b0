global using Globals = EvvoVik.CGlobals;
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace EvvoVik
{
    /// <summary>
    /// The log entry points of the library's modules, and the helpers they share.
    /// </summary>
    public static partial class CGlobals
    {
        /// <summary>
        /// True between AssemblyInstance.InitInstance and AssemblyInstance.ExitInstance.
        /// </summary>
        internal static Boolean IsInitialized { get; set; }

        // Composite formats
        internal static void LogFormat(String format, params Object[] arguments) => LogText(SafeFormat(format, arguments));

        // GenTL errors: what failed, in which context
        internal static void LogError(ErrorCode error, String function, String context) => LogGenTLError(error, function, context);

        // GenApi errors
        internal static void LogError(GenApiStatus status, String function, String context) => LogGenApiError(status, function, context);

        // Exceptions, with where they happened
        internal static void LogException(global::System.Exception exception, String context) => LogExceptionText(exception, context);

        /// <summary>
        /// Both bounds are inclusive: 10 is in range for minimum 0 and maximum 10, and 11 is not.
        /// </summary>
        internal static Boolean IsValueInRange(Int64 value, Int64 minimum, Int64 maximum)
        {
            return value >= minimum && value <= maximum;
        }

        /// <summary>
        /// Returns the text of the first file of a zipped feature description.
        /// </summary>
        internal static String ReadXmlText(Byte[] zipped)
        {
            // Only the first entry is read, whatever its name. An archive with no entries throws
            // at Entries[0].
            using (var archive = new ZipArchive(new MemoryStream(zipped), ZipArchiveMode.Read))
            using (var reader = new StreamReader(archive.Entries[0].Open(), Encoding.UTF8))
            {
                return reader.ReadToEnd();
            }
        }

        // Formats without throwing: placeholders the caller gives no argument for stay empty
        private static String SafeFormat(String format, Object[] arguments)
        {
            // With no arguments the format is returned verbatim, so braces in it are never
            // interpreted.
            if (arguments.Length == 0)
            {
                return format;
            }

            // The array gets ten extra null slots, so placeholders up to index Length + 9 format
            // as empty text. With two arguments, "{0} {1} {5}" gives "a b ".
            var padded = new Object[arguments.Length + 10];
            arguments.CopyTo(padded, 0);
            try
            {
                return String.Format(format, padded);
            }
            catch (FormatException)
            {
                // Higher indices or malformed braces still throw. They fall back to the raw format
                // followed by the arguments.
                return format + "(" + String.Join(", ", arguments) + ")";
            }
        }

        private static void LogGenTLError(ErrorCode error, String function, String context)
        {
            // The code is logged both by name and as its number, so unnamed codes stay
            // identifiable.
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
