/*
 * Part of a feature wrapper that reports a lock state, exposes its type info and clears its name
 * on Dispose, each with a trace when detailed tracing is on.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;


namespace EvvoVik
{
    public partial class CFeature : IDisposable
    {
        [Obfuscation]
        [return: MarshalAs(UnmanagedType.U1)]
        public Boolean IsLocked()
        {
            if (CGlobals.TraceDetailed)
            {
                CGlobals.LogCall("CFeature::IsLocked", GetName());
            }

            // Always reports unlocked; the optional trace above is the only other work done.
            return false;
        }


        [Obfuscation]
        public CFeatureTypeInfo FeatureType
        {
            get { return featureType; }
        }


        internal String GetName()
        {
            // Never returns null, so traces and callers get an empty string for an unnamed or
            // disposed feature.
            return name ?? String.Empty;
        }


        private void DisposeHandler()
        {
            if (CGlobals.TraceDetailed)
            {
                CGlobals.LogCall("CFeature::Dispose", GetName());
            }

            name = null;
        }


        #region "std::IDisposable"

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Only an explicit Dispose call reaches the handler; with disposing false nothing is
            // cleared.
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


        private CFeatureTypeInfo featureType;
        internal String name;
    }
}
