/*
 * Tests library internals directly rather than through a camera. It covers disposing a CSystem
 * whose native pointers are set by hand, trace logging of feature calls at two log levels,
 * detaching chunk features when a stream discards its buffers, and the small native string and
 * disposal helpers. Unsafe code builds the native objects. A logger registered in CGlobals is
 * cleared in each finally block, because the logger is static and later tests would otherwise
 * receive its entries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace EvvoVik.Tests
{
    public unsafe class CoreTests
    {
        /// <summary>
        /// Counts its Dispose calls, so the test can check that DisposableCollection disposes an
        /// item exactly once.
        /// </summary>
        private sealed class Resource : IDisposable
        {
            public int Disposed;

            public void Dispose() => Disposed++;
        }

        [Fact]
        public void DisposingASystemClosesItAndReleasesItsNativeObject()
        {
            var system = new CSystem();
            // The handle value 1 only has to be non-null. The zeroed native object owns a separate
            // allocation, and Dispose must free both and set both pointers to null.
            system.nativeHandle = (void*)1;
            system.nativeSystem = (NativeObject*)NativeMemory.AllocZeroed(208);
            system.nativeSystem->memory = NativeMemory.Alloc(16);
            system.Dispose();
            Assert.True(system.nativeHandle == null);
            Assert.True(system.nativeSystem == null);
            // A second Dispose must do nothing harmful once the pointers are already null.
            system.Dispose();
        }

        [Fact]
        public void FeatureCallsAreTracedOnlyInDetail()
        {
            var log = new BlockingCollection<KeyValuePair<DateTime, object>>();
            try
            {
                // At level 1, feature calls add no log entries. At level 2, each call is logged as
                // Class::Method(name). Reading FeatureType adds nothing, which is why exactly two
                // entries are expected.
                CGlobals.RegisterLogger(log, 1);
                var feature = new CFeature { name = "Gain" };
                Assert.False(feature.IsLocked());
                Assert.Empty(log);

                CGlobals.RegisterLogger(log, 2);
                Assert.False(feature.IsLocked());
                Assert.Equal(CFeatureTypeInfo.Unknown, feature.FeatureType);
                feature.Dispose();
                Assert.Equal(new object[] { "CFeature::IsLocked(Gain)", "CFeature::Dispose(Gain)" }, Array.ConvertAll(log.ToArray(), e => e.Value));
            }
            finally
            {
                // Passing null with level 0 removes the logger, so other tests don't receive
                // entries.
                CGlobals.RegisterLogger(null, 0);
            }
        }

        [Fact]
        public void QueueCommandsOfAStreamDetachItsBuffersFromTheFeatureMaps()
        {
            var log = new BlockingCollection<KeyValuePair<DateTime, object>>();
            try
            {
                using (EvvoVik.System system = Camera.OpenSystem())
                {
                    Device device = Camera.OpenDevice(system);
                    FeatureMap remote = device.RemoteFeatureMap;
                    // Chunk mode is switched on and one filled buffer is attached to the remote
                    // map, which makes ChunkFrameID readable before the discard.
                    Assert.True(((BooleanFeature)remote["ChunkModeActive"]).SetValue(true));
                    DataStream stream = device.DataStreams[0];
                    Assert.True(stream.Open(out ErrorCodeInfo error));
                    stream.CreateBuffer((uint)stream.PayloadSize).QueueBuffer();
                    stream.RegisterEvents();
                    stream.StartAcquisition();
                    ((CommandFeature)remote["AcquisitionStart"]).Execute();
                    remote.AttachBuffer(stream.GetFilledBuffer(5000));
                    Assert.Equal(FeatureAccessModeInfo.ReadOnly, remote["ChunkFrameID"].AccessMode);

                    // A second CDataStream is built by hand. Its only buffer lists the remote map
                    // as attached. DiscardAllBuffers returns false here, yet it still detaches the
                    // map, so ChunkFrameID drops to NotAvailable, and it logs the queue flush with
                    // ACQ_QUEUE_ALL_DISCARD.
                    var core = new CDataStream("Stream0", null, null);
                    var buffer = new CBuffer(null, core, null);
                    buffer.attachedFeatures.Add(remote);
                    core.buffers.Add(buffer);
                    CGlobals.RegisterLogger(log, 1);
                    Assert.False(core.DiscardAllBuffers());
                    Assert.Equal(FeatureAccessModeInfo.NotAvailable, remote["ChunkFrameID"].AccessMode);
                    Assert.Contains("DSFlushQueue(Stream0, ACQ_QUEUE_ALL_DISCARD)", log.Select(e => e.Value));
                }
            }
            finally
            {
                CGlobals.RegisterLogger(null, 0);
            }
        }

        [Fact]
        public void HelpersReleaseWhatTheyHold()
        {
            char* text;
            // NativeStringHandle puts a native copy of the string into text. Disposing twice must
            // not release it twice.
            var handle = new NativeStringHandle(&text, "SimCam");
            Assert.Equal("SimCam", new string(text));
            handle.Dispose();
            handle.Dispose();

            var first = new Resource();
            var collection = new DisposableCollection();
            collection.items.AddLast(first);
            // A non-disposable item in the collection is passed over, and Dispose does not fail on
            // it.
            collection.items.AddLast("not disposable");
            collection.Dispose();
            Assert.Equal(1, first.Disposed);

            // The ANSI string is allocated with Marshal, so ToManagedString can read it and
            // NativeHelpers.Free can release it.
            NativeChar* native = (NativeChar*)Marshal.StringToHGlobalAnsi("GEV");
            Assert.Equal("GEV", NativeHelpers.ToManagedString(native));
            NativeHelpers.Free(native);
        }
    }
}
