/*
 * Holds one device found under an interface: its ID, its parent interface, its data stream list
 * and its local and remote feature maps. It also keeps raw native pointers, of which only the
 * device object is set at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.CompilerServices;


namespace EvvoVik
{
    /// <summary>
    /// Device that is accessible by the requested GenTL Interface
    /// </summary>
    public unsafe class CDevice
    {
        internal CDevice(String id, CInterface parentInterface, NativeObject* featureMap)
        {
            this.id = id;
            this.parentInterface = parentInterface;
            Datastreams = new List<CDataStream>();

            // The object passed as featureMap is stored as nativeDevice. FeatureMap and
            // RemoteFeatureMap are not assigned here, so both are null right after construction.
            nativeDevice = featureMap;
            nativeHandle = null;
            nativeContext = null;
        }


        [Obfuscation]
        public String GetID()
        {
            return id;
        }



        [Obfuscation]
        public List<CDataStream> Datastreams { get; private set; }

        /// <summary>
        /// Returns feature map of the GenTL device module
        /// <br></br>
        /// See <seealso cref="RemoteFeatureMap"/>.
        /// </summary>
        [Obfuscation]
        public CFeatureMap FeatureMap { get; private set; }
        [Obfuscation]
        public CFeatureMap RemoteFeatureMap { get; private set; }


        internal void* nativeHandle;
        internal void* nativeContext;
        internal NativeObject* nativeDevice;
        internal String id;
        internal CInterface parentInterface;
    }
}
