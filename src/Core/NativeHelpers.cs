using System;
using System.Runtime.InteropServices;


namespace EvvoVik
{
    /// <summary>
    /// Kinds of features of the core
    /// </summary>
    public enum CFeatureTypeInfo
    {
        Unknown,
        Integer,
        Float,
        Boolean,
        Command,
        String,
        Enumeration,
        Category
    }
}


/// <summary>
/// Native object of the core: holds a block of native memory
/// </summary>
internal unsafe struct NativeObject
{
    internal void* memory;
}


/// <summary>
/// Native character of the core's strings
/// </summary>
internal struct NativeChar
{
    internal sbyte value;
}


internal static unsafe class NativeHelpers
{
    // Releases what a native object holds
    internal static void Release(NativeObject* nativeObject)
    {
        // Nulling the pointer after the free makes a second Release pass null to
        // NativeMemory.Free, which does nothing.
        NativeMemory.Free(nativeObject->memory);
        nativeObject->memory = null;
    }

    // Frees native memory of the given size
    internal static void Free(void* memory, uint size)
    {
        NativeMemory.Free(memory);
    }

    // Frees native memory
    internal static void Free(void* memory)
    {
        NativeMemory.Free(memory);
    }

    // Turns a native string into a managed one
    internal static String ToManagedString(NativeChar* text)
    {
        // This reads bytes up to the first zero byte; a null pointer yields null rather than an
        // empty string.
        return Marshal.PtrToStringAnsi((IntPtr)text);
    }
}
