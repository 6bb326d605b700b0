using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Xunit;

namespace EvvoVik.Tests
{
    public unsafe class CoreTests
    {
        private sealed class Resource : IDisposable
        {
            public int Disposed;

            public void Dispose() => Disposed++;
        }

        [Fact]
        public void DisposingASystemClosesItAndReleasesItsNativeObject()
        {
            var system = new CSystem();
            system.nativeHandle = (void*)1;
            system.nativeSystem = (g*)NativeMemory.AllocZeroed(208);
            system.nativeSystem->memory = NativeMemory.Alloc(16);
            system.Dispose();
            Assert.True(system.nativeHandle == null);
            Assert.True(system.nativeSystem == null);
            system.Dispose();
        }

        [Fact]
        public void FeatureCallsAreTracedOnlyInDetail()
        {
            var log = new BlockingCollection<KeyValuePair<DateTime, object>>();
            try
            {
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
                CGlobals.RegisterLogger(null, 0);
            }
        }

        [Fact]
        public void HelpersReleaseWhatTheyHold()
        {
            char* text;
            var handle = new NativeStringHandle(&text, "SimCam");
            Assert.Equal("SimCam", new string(text));
            handle.Dispose();
            handle.Dispose();

            var first = new Resource();
            var collection = new DisposableCollection();
            collection.items.AddLast(first);
            collection.items.AddLast("not disposable");
            collection.Dispose();
            Assert.Equal(1, first.Disposed);

            y* native = (y*)Marshal.StringToHGlobalAnsi("GEV");
            Assert.Equal("GEV", Module1.aar(native));
            Module1.e(native);
        }
    }
}
