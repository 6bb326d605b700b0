using System;
using System.Runtime.InteropServices;

/// <summary>
/// Loads native libraries (GenTL producers, the GenApi library) and binds their exports.
/// </summary>
internal static class NativeLoader
{
    private static int lastError;

    /// <summary>
    /// Loads a library by path, or by name from the application's folder; zero when it cannot be loaded.
    /// </summary>
    public static IntPtr LoadLibrary(string path)
    {
        try
        {
            // Cleared first so GetLastError returns zero after a successful load.
            lastError = 0;
            return NativeLibrary.Load(path, typeof(NativeLoader).Assembly, DllImportSearchPath.AssemblyDirectory);
        }
        catch (Exception e)
        {
            // The HResult is kept for GetLastError, and the caller sees only IntPtr.Zero as the
            // sign of failure.
            lastError = e.HResult;
            Globals.LogText(e.Message);
            return IntPtr.Zero;
        }
    }

    public static int GetLastError()
    {
        return lastError;
    }

    public static void FreeLibrary(IntPtr library)
    {
        NativeLibrary.Free(library);
    }

    /// <summary>
    /// Binds the export named as <typeparamref name="T"/> less its leading P; null when it is missing.
    /// </summary>
    public static T GetFunction<T>(IntPtr library, bool required) where T : Delegate
    {
        // The export name is the delegate type name without its first character, so a type named
        // PGCReadPort binds GCReadPort.
        if (NativeLibrary.TryGetExport(library, typeof(T).Name.Substring(1), out IntPtr function))
        {
            return Marshal.GetDelegateForFunctionPointer<T>(function);
        }

        return null;
    }
}

/// <summary>
/// A block of zeroed native memory.
/// </summary>
internal sealed unsafe class NativeBuffer : IDisposable
{
    public nuint Size;

    public IntPtr Pointer;

    public NativeBuffer(nuint size)
    {
        Size = size;
        // A zero size still allocates one byte so Pointer is never zero after construction, while
        // Size keeps the requested 0.
        Pointer = (IntPtr)NativeMemory.AllocZeroed(size == 0 ? 1 : size);
    }

    public void Dispose()
    {
        if (Pointer != IntPtr.Zero)
        {
            NativeMemory.Free((void*)Pointer);
            // Cleared so a second Dispose does not free the block again.
            Pointer = IntPtr.Zero;
        }
    }
}

/// <summary>
/// Separators of the URL list returned by GCGetPortURL.
/// </summary>
internal static class TextConstants
{
    /// <summary>
    /// GCGetPortURL returns URLs separated by NUL characters, so "a\0b\0\0" splits into "a" and "b"
    /// when empty entries are removed.
    /// </summary>
    internal static readonly char[] UrlSeparators = { '\0' };
}
