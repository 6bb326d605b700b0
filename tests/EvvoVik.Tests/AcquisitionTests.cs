/*
 * Exercises a data stream's acquisition path against a device opened through Camera.OpenSystem and
 * Camera.OpenDevice. OpenStream opens the first stream, announces and queues buffers sized by the
 * current payload and registers events. Start arms the stream before sending the remote
 * AcquisitionStart command, and WaitUntil polls for results that events or the device produce over
 * time. Each test opens its own system in a using block, so it is disposed even when an assertion
 * fails. The tests cover delivery by call and by event, timeouts, queue commands, revocation
 * during acquisition and chunk features tied to a buffer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace EvvoVik.Tests
{
    public class AcquisitionTests
    {
        /// <summary>
        /// Every buffer gets the stream's PayloadSize at this moment, cast to uint, so features
        /// that change the payload, such as Width or ChunkModeActive, must be set before calling
        /// this.
        /// </summary>
        private static DataStream OpenStream(Device device, int buffers)
        {
            DataStream stream = device.DataStreams[0];
            // The error code's text becomes the assertion message when Open fails.
            Assert.True(stream.Open(out ErrorCodeInfo error), error.ToString());
            for (int i = 0; i < buffers; i++)
            {
                Assert.True(stream.CreateBuffer((uint)stream.PayloadSize).QueueBuffer());
            }

            stream.RegisterEvents();
            return stream;
        }

        private static void Start(Device device, DataStream stream)
        {
            // The stream starts before the device's AcquisitionStart command, so it is ready when
            // frames come; TimeoutsGiveNoBufferAndANegativeTimeoutThrows starts only the stream
            // and receives nothing.
            Assert.True(stream.StartAcquisition());
            Assert.True(((CommandFeature)device.RemoteFeatureMap["AcquisitionStart"]).Execute());
        }

        internal static bool WaitUntil(Func<bool> condition)
        {
            // Polls every 10 ms and gives up after 10 seconds; the condition is checked before the
            // clock, so one that is already true returns at once without sleeping.
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(10))
                {
                    return false;
                }

                Thread.Sleep(10);
            }

            return true;
        }

        [Fact]
        public void FramesArriveInQueuedBuffersByCallAndByEvent()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                // Width 320 with a height of 480 gives a PayloadSize of 320 * 480 = 153600, one
                // byte per pixel, as asserted below.
                Assert.True(((IntegerFeature)device.RemoteFeatureMap["Width"]).SetValue(320));
                DataStream stream = OpenStream(device, 3);
                Assert.Equal("Stream0", ((StringFeature)stream.FeatureMap["StreamID"]).Value);
                Assert.Equal(320UL * 480, stream.PayloadSize);
                Assert.True(stream.DefinesPayloadSize);
                // OpenStream(device, 3) announced and queued three buffers, so both counts are 3
                // before the start.
                Assert.Equal(3UL, stream.AnnouncedBuffers);
                Assert.Equal(3UL, stream.QueuedBuffers);
                Assert.Equal("GEV", stream.Type);
                Assert.Equal(1UL, stream.MinimumBufferCount);
                Start(device, stream);
                Assert.True(stream.IsGrabbing);

                // Waits up to 5000 ms; the buffer returned is one of stream.Buffers and is no
                // longer queued.
                EvvoVik.Buffer buffer = stream.GetFilledBuffer(5000);
                Assert.NotNull(buffer);
                Assert.Contains(buffer, stream.Buffers);
                Assert.Equal(320UL, buffer.Width);
                Assert.Equal(480UL, buffer.Height);
                Assert.Equal(320UL * 480, buffer.SizeFilled);
                Assert.Equal(320UL * 480, buffer.Size);
                Assert.Equal(0x01080001UL, buffer.PixelFormat);
                Assert.Equal(BufferPixelFormatNamespaceInfo.PFNC32Bit, buffer.PixelFormatNamespace);
                Assert.Equal(BufferPayloadTypeInfo.Image, buffer.PayloadType);
                Assert.False(buffer.IsQueued || buffer.IsIncomplete || buffer.IsAcquiring);
                Assert.Equal(0UL, buffer.XOffset + buffer.YOffset);
                Assert.NotEqual(0UL, buffer.TimeStamp);
                ulong frame = buffer.FrameID;
                // Copies the first two rows; the checks expect pixel (x, y) to hold x + y +
                // FrameID cut to a byte, e.g. index 320 + 3 is row 1, column 3, so it holds 3 + 1
                // + frame.
                var image = new byte[320 * 2];
                Marshal.Copy(buffer.MemoryPointer, image, 0, image.Length);
                Assert.Equal((byte)frame, image[0]);
                Assert.Equal((byte)(5 + frame), image[5]);
                Assert.Equal((byte)(3 + 1 + frame), image[320 + 3]);
                Assert.Equal(1u, buffer.NumParts);
                Assert.Equal(BufferPartDataTypeInfo.Image2D, buffer.GetPartDataType(0));
                Assert.Equal(320UL, buffer.GetPartWidth(0));
                Assert.Equal(480UL, buffer.GetPartHeight(0));
                Assert.Equal(320UL * 480, buffer.GetPartDataSize(0));
                Assert.Equal(0x01080001UL, buffer.GetPartDataFormat(0));
                Assert.Equal(buffer.MemoryPointer, buffer.GetPartMemoryPointer(0));
                // Custom info ID 1000 holds 8 bytes that decode as a UInt64 equal to FrameID.
                Assert.Equal(8UL, buffer.GetCustomInfoSize(1000));
                Assert.Equal(frame, BitConverter.ToUInt64(buffer.GetCustomInfoData(1000, 8), 0));
                // Requeued before events are switched on, so this buffer can be filled again.
                Assert.True(buffer.QueueBuffer());
                Assert.True(buffer.IsQueued);

                var received = new List<EvvoVik.Buffer>();
                // The handler may run on another thread, hence the lock, and it requeues each
                // buffer so the stream keeps getting room for new frames.
                stream.NewBufferEvent += (sender, filled) =>
                {
                    lock (received)
                    {
                        received.Add(filled);
                    }

                    filled.QueueBuffer();
                };
                // Turns on delivery through NewBufferEvent; WaitUntil allows 10 seconds for three
                // buffers to arrive.
                stream.SignalNewBufferEvent = true;
                Assert.True(WaitUntil(() => { lock (received) { return received.Count >= 3; } }));
                stream.SignalNewBufferEvent = false;
                // At least 4: one buffer taken by GetFilledBuffer plus three by event, and more
                // may arrive before the flag is cleared.
                Assert.True(stream.DeliveredBuffers >= 4);
                Assert.True(stream.StartedFrames >= stream.DeliveredBuffers);

                // Stops in the reverse order of Start: the device command first, then the stream.
                Assert.True(((CommandFeature)device.RemoteFeatureMap["AcquisitionStop"]).Execute());
                Assert.True(stream.StopAcquisition());
                Assert.False(stream.IsGrabbing);
                // Buffers are removed once the stream has stopped; afterwards none are announced,
                // and Close leaves FeatureMap null.
                stream.RemoveAllBuffers();
                Assert.Empty(stream.Buffers);
                Assert.Equal(0UL, stream.AnnouncedBuffers);
                Assert.True(stream.Close());
                Assert.Null(stream.FeatureMap);
            }
        }

        [Fact]
        public void TimeoutsGiveNoBufferAndANegativeTimeoutThrows()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                DataStream stream = OpenStream(device, 2);
                // A negative timeout throws before any wait, even before acquisition has started.
                Assert.Throws<ArgumentOutOfRangeException>(() => stream.GetFilledBuffer(-1));
                // Only the stream is started; without the device's AcquisitionStart command no
                // frame arrives, so a 50 ms wait returns null.
                Assert.True(stream.StartAcquisition());
                Assert.Null(stream.GetFilledBuffer(50));
                // With events deregistered, the wait still returns null instead of throwing.
                stream.DeRegisterEvents();
                Assert.Null(stream.GetFilledBuffer(50));
                // Closed without StopAcquisition; the using block then disposes the system.
                stream.Close();
            }
        }

        [Fact]
        public void QueueOperationsMoveBuffersAndFramesWithoutBuffersAreLost()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                DataStream stream = OpenStream(device, 2);
                // Moves both buffers through the queues: discard empties the input queue (0),
                // flushing unqueued buffers refills it (2), input-to-output moves both to awaiting
                // delivery (0 queued, 2 awaiting), discarding the output empties that (0), and
                // all-to-input queues both again (2).
                stream.DiscardAllBuffers();
                Assert.Equal(0UL, stream.QueuedBuffers);
                stream.FlushUnqueuedToInputQueue();
                Assert.Equal(2UL, stream.QueuedBuffers);
                stream.FlushInputToOutputQueue();
                Assert.Equal(0UL, stream.QueuedBuffers);
                Assert.Equal(2UL, stream.AwaitingDeliveryBuffers);
                stream.DiscardOutputBuffers();
                Assert.Equal(0UL, stream.AwaitingDeliveryBuffers);
                stream.FlushAllToInputQueue();
                Assert.Equal(2UL, stream.QueuedBuffers);

                // Nothing takes buffers, so both fill, later frames are counted as lost, and both
                // stay awaiting delivery until GetFilledBuffer takes one.
                Start(device, stream);
                Assert.True(WaitUntil(() => stream.LostFrames > 0));
                Assert.Equal(2UL, stream.AwaitingDeliveryBuffers);
                Assert.NotNull(stream.GetFilledBuffer(1000));
                stream.Close();
            }
        }

        [Fact]
        public void QueuedBuffersAreRevokedOnlyOnceTheStreamStops()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                DataStream stream = OpenStream(device, 2);
                // Revoked while acquiring, the buffer leaves Buffers at once, but AnnouncedBuffers
                // drops from 2 to 1 only after StopAcquisition.
                Assert.True(stream.StartAcquisition());
                EvvoVik.Buffer queued = stream.Buffers[0];
                stream.RevokeBuffer(queued);
                Assert.DoesNotContain(queued, stream.Buffers);
                Assert.Equal(2UL, stream.AnnouncedBuffers);
                Assert.True(stream.StopAcquisition());
                Assert.Equal(1UL, stream.AnnouncedBuffers);
                stream.Close();
            }
        }

        [Fact]
        public void ChunkFeaturesReadTheAttachedBufferUntilItIsQueued()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                FeatureMap remote = device.RemoteFeatureMap;
                // Set before OpenStream so the buffers fit the larger payload; Width is not set
                // here, so it is 640 * 480 image bytes plus 24 more.
                Assert.True(((BooleanFeature)remote["ChunkModeActive"]).SetValue(true));
                DataStream stream = OpenStream(device, 2);
                Assert.Equal(640UL * 480 + 24, stream.PayloadSize);
                Start(device, stream);
                EvvoVik.Buffer buffer = stream.GetFilledBuffer(5000);
                Assert.Equal(BufferPayloadTypeInfo.ChunkData, buffer.PayloadType);
                var frameId = (IntegerFeature)remote["ChunkFrameID"];
                // Before AttachBuffer, the chunk features have no data and report NotAvailable.
                Assert.Equal(FeatureAccessModeInfo.NotAvailable, frameId.AccessMode);

                // Attaching makes them ReadOnly and reads them from this buffer: its frame ID, its
                // timestamp and a width of 640.
                remote.AttachBuffer(buffer);
                Assert.Equal(FeatureAccessModeInfo.ReadOnly, frameId.AccessMode);
                Assert.Equal((long)buffer.FrameID, frameId.Value);
                Assert.Equal((long)buffer.TimeStamp, ((IntegerFeature)remote["ChunkTimestamp"]).Value);
                Assert.Equal(640, ((IntegerFeature)remote["ChunkWidth"]).Value);

                // Queueing the buffer ends the link: the access mode returns to NotAvailable, and
                // Value reads 0 instead of throwing.
                Assert.True(buffer.QueueBuffer());
                Assert.Equal(FeatureAccessModeInfo.NotAvailable, frameId.AccessMode);
                Assert.Equal(0, frameId.Value);
                stream.Close();
            }
        }
    }
}
