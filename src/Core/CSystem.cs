/*
 * Wraps the top-level system object. Close traces when detailed tracing is on and drops the native
 * handle. Dispose runs Close if a handle is still set, then releases and frees the native system
 * object and clears the pointer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;


namespace EvvoVik
{
    /// <summary>
    /// Provides access to the detected GenTL platform
    /// <para></para>
    /// <seealso cref="CDataStream"/>, <seealso cref="CInterface"/>
    /// </summary>
    public unsafe partial class CSystem : IDisposable
    {
        private void DisposeHandler()
        {
            // 1. Close, if not "null"
            //
            if (nativeHandle != null)
            {
                Close();
            }

            // 2. Release
            //
            var systemBaseHandle = nativeSystem;

            if (systemBaseHandle != null)
            {
                NativeHelpers.Release(systemBaseHandle);
                // Release runs before Free, so the object is released while its memory is still
                // allocated.
                NativeHelpers.Free((void*)systemBaseHandle, 208u);
            }

            // Clearing the pointer makes a second Dispose skip both Release and Free.
            nativeSystem = null;
        }



        /// <summary>
        /// Closes the system: drops the native handle
        /// </summary>
        [Obfuscation]
        public void Close()
        {
            if (CGlobals.TraceDetailed)
            {
                CGlobals.LogCall("CSystem::Close");
            }

            // Only the pointer is cleared and no native call is made, so repeated Close calls just
            // repeat the trace.
            nativeHandle = null;
        }


        [Obfuscation]
        public List<CInterface> Interfaces { get; private set; }
        [Obfuscation]
        public CFeatureMap FeatureMap { get; private set; }


        internal void* nativeHandle;
        internal NativeObject* nativeSystem;


        #region "std::IDisposable"

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // With disposing false nothing is closed or released.
            if (disposing)
            {
                DisposeHandler();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
