/*
 * Disposable wrappers for unmanaged resources: a memory handle frees a native block, and a string
 * handle copies a string into unmanaged memory and writes its pointer into the caller's slot. A
 * collection disposes each IDisposable item it holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


internal class ResourceBase
{
    public static Boolean IsEnabled = true;
}


unsafe class NativeMemoryHandle : ResourceBase, IDisposable
{
    private void Release()
    {
        NativeHelpers.Free((void*)_memoryPtr);
    }


    #region "std::IDisposable"

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        // Both branches release, so the block is freed whether or not disposing is true.
        if (disposing)
        {
            Release();
        }
        else
        {
            Release();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion


    private sbyte* _memoryPtr;
}


unsafe class NativeStringHandle : ResourceBase, IDisposable
{
    // Do not dispose this object while the returned pointer is in use
    public NativeStringHandle(char** target, String source)
    {
        // Allocates a null-terminated UTF-16 copy, e.g. "abc" takes 8 bytes. A null source gives
        // IntPtr.Zero, so the target then receives a null pointer.
        var convertedStr = Marshal.StringToHGlobalUni(source);

        _ansiStringPtr = convertedStr;
        *target = (char*)_ansiStringPtr.ToPointer();
    }


    private void Release()
    {
        // The zero check and the reset make Release a no-op after the first call or after a null
        // source.
        if (_ansiStringPtr != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(_ansiStringPtr);
            _ansiStringPtr = IntPtr.Zero;
        }
    }


    #region "std::IDisposable"

    [HandleProcessCorruptedStateExceptions]
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            Release();
        }
        else
        {
            Release();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion


    private IntPtr _ansiStringPtr;
}


class DisposableCollection : IDisposable
{
    public DisposableCollection()
    {
    }


    private void DisposeItems()
    {
        // Items that are not IDisposable are skipped, and the rest are disposed from first to
        // last. Items stay in the list, and an exception from one item stops those after it.
        foreach (var item in items)
        {
            var disposable = item as IDisposable;

            if (disposable != null)
            {
                disposable.Dispose();
            }
        }
    }


    #region "std::IDisposable"

    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
    {
        if (disposing)
        {
            DisposeItems();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    #endregion


    internal readonly LinkedList<Object> items = new LinkedList<Object>();
}
