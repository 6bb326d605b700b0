/*
 * Wraps a native buffer of a data stream and tracks the feature maps attached to it. Before
 * running a queue command, CDataStream calls DetachFeatures on each of its buffers, which passes
 * null to AttachBuffer on every attached map.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;


namespace EvvoVik
{
    public unsafe class CBuffer
    {
        internal CBuffer(void* handle, CDataStream parentStream, NativeObject* interfaceBase)
        {
            this.parentStream = parentStream;
            nativeBuffer = handle;
            nativeBufferPointer = interfaceBase;
            attachedFeatures = new HashSet<CFeatureMap>();
        }


        internal void DetachFeatures()
        {
            var count = attachedFeatures.Count;

            if (count == 0)
            {
                return;
            }

            // The loop walks a snapshot array instead of the set, so it does not enumerate
            // attachedFeatures while AttachBuffer runs.
            var sharedCopies = new CFeatureMap[count];

            attachedFeatures.CopyTo(sharedCopies);

            for (var i = 0; i < sharedCopies.Length; ++i)
            {
                sharedCopies[i].AttachBuffer(null);
            }
        }


        internal void* nativeBuffer;
        internal NativeObject* nativeBufferPointer;
        internal HashSet<CFeatureMap> attachedFeatures;
        internal CDataStream parentStream;
    }
}
