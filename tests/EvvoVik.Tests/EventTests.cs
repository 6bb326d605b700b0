/*
 * Checks that events raised in the producer reach the library. Device events must update remote
 * features and their callbacks, module events must reach the system, interface and stream feature
 * maps, and events the producer doesn't support must be refused with a log entry. The tests raise
 * an event by writing an event type to a map's SimEventTrigger feature, and EventSimCounter shows
 * how many events that map handled. Delivery is not immediate, so each check polls with
 * AcquisitionTests.WaitUntil. EventManager.UpdateDelay is lowered to 10 to shorten the wait.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EvvoVik.Tests
{
    public class EventTests
    {
        /// <summary>
        /// Writing an event type to SimEventTrigger on a map makes the producer raise that event
        /// for the map's module. The write must succeed.
        /// </summary>
        private static void Trigger(FeatureMap map, long eventType)
        {
            Assert.True(((IntegerFeature)map["SimEventTrigger"]).SetValue(eventType));
        }

        private static long Counter(FeatureMap map, string name = "EventSimCounter")
        {
            return ((IntegerFeature)map[name]).Value;
        }

        [Fact]
        public void DeviceEventsReachTheFeatureMaps()
        {
            // UpdateDelay is static, so the shorter delay also stays in force for tests that run
            // afterwards.
            EventManager.UpdateDelay = 10;
            var log = new BlockingCollection<KeyValuePair<global::System.DateTime, object>>();
            CGlobals.RegisterLogger(log, 1);
            try
            {
                using (EvvoVik.System system = Camera.OpenSystem())
                {
                    Device device = Camera.OpenDevice(system);
                    FeatureMap local = device.FeatureMap, remote = device.RemoteFeatureMap;
                    int remoteCallbacks = 0, widthCallbacks = 0;
                    remote["EventTestCounter"].RegisterCallback(() => remoteCallbacks++);
                    remote["Width"].RegisterCallback(() => widthCallbacks++);
                    var custom = new ConcurrentQueue<(object, object)>();
                    device.RegisterEvents();
                    // The handler for custom event id 1000 receives the id and a value; the test
                    // expects these to be (1000, "Custom event").
                    device.RegisterCustomEvent(1000, (id, value) => custom.Enqueue((id, value)));

                    Assert.True(((CommandFeature)remote["TestEventGenerate"]).Execute());
                    // The generated test event must raise EventTestCounter to 1, set a non-zero
                    // EventTestTimestamp and fire the callback registered on EventTestCounter.
                    Assert.True(AcquisitionTests.WaitUntil(() => Counter(remote, "EventTestCounter") == 1));
                    Assert.NotEqual(0, Counter(remote, "EventTestTimestamp"));
                    Assert.True(remoteCallbacks >= 1);

                    // Event type 5 on the device's own map is expected to increase EventSimCounter
                    // once.
                    Trigger(local, 5);
                    Assert.True(AcquisitionTests.WaitUntil(() => Counter(local) == 1));

                    // The feature name and value are set first. Type 3 is then expected to write
                    // 400 into remote Width. Type 2 afterwards must fire Width's callback again,
                    // which is checked against the count taken just before.
                    Assert.True(((StringFeature)local["SimEventFeatureName"]).SetValue("Width"));
                    Assert.True(((StringFeature)local["SimEventFeatureValue"]).SetValue("400"));
                    Trigger(local, 3);
                    Assert.True(AcquisitionTests.WaitUntil(() => ((IntegerFeature)remote["Width"]).Value == 400));
                    int afterChange = widthCallbacks;
                    Trigger(local, 2);
                    Assert.True(AcquisitionTests.WaitUntil(() => widthCallbacks > afterChange));

                    Trigger(local, 1000);
                    Assert.True(AcquisitionTests.WaitUntil(() => custom.Count == 1));
                    Assert.Equal((1000L, "Custom event"), custom.Single());

                    // Type 0 is expected to fail in the producer, and the event manager then logs
                    // GC_ERR_IO.
                    Trigger(local, 0);
                    Assert.True(AcquisitionTests.WaitUntil(() => log.Any(e => e.Value.ToString().Contains("(EventManager): GC_ERR_IO\n"))));

                    // After deregistering, a generated test event must no longer reach the map.
                    // The fixed 200 ms wait gives any stray event time to arrive before the
                    // counter is checked to still be 1.
                    device.DeRegisterEvents();
                    Assert.True(((CommandFeature)remote["TestEventGenerate"]).Execute());
                    global::System.Threading.Thread.Sleep(200);
                    Assert.Equal(1, Counter(remote, "EventTestCounter"));
                }
            }
            finally
            {
                CGlobals.RegisterLogger(null, 0);
            }
        }

        [Fact]
        public void ModuleEventsReachSystemInterfaceAndStream()
        {
            EventManager.UpdateDelay = 10;
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Device device = Camera.OpenDevice(system);
                Interface anInterface = device.Parent;
                DataStream stream = device.DataStreams[0];
                Assert.True(stream.Open(out ErrorCodeInfo error));
                system.RegisterEvents();
                anInterface.RegisterEvents();
                stream.RegisterEvents();
                int callbacks = 0;
                // Only the system map has a callback, so across the three triggers it must fire
                // exactly once.
                system.FeatureMap["EventSimCounter"].RegisterCallback(() => callbacks++);
                foreach (FeatureMap map in new[] { system.FeatureMap, anInterface.FeatureMap, stream.FeatureMap })
                {
                    Trigger(map, 5);
                    Assert.True(AcquisitionTests.WaitUntil(() => Counter(map) == 1));
                }

                Assert.Equal(1, callbacks);
                // All three modules deregister, then the system registers again; delivery must
                // resume, so the system counter goes from 1 to 2.
                system.DeRegisterEvents();
                anInterface.DeRegisterEvents();
                stream.DeRegisterEvents();

                system.RegisterEvents();
                Trigger(system.FeatureMap, 5);
                Assert.True(AcquisitionTests.WaitUntil(() => Counter(system.FeatureMap) == 2));
            }
        }

        [Fact]
        public void AnEventTheProducerDoesNotSupportIsRefusedAndLogged()
        {
            var log = new BlockingCollection<KeyValuePair<global::System.DateTime, object>>();
            CGlobals.RegisterLogger(log, 1);
            try
            {
                using (EvvoVik.System system = Camera.OpenSystem())
                {
                    Device device = Camera.OpenDevice(system);
                    DataStream stream = device.DataStreams[0];
                    Assert.True(stream.Open(out ErrorCodeInfo error));
                    EvvoVik.Buffer buffer = stream.CreateBuffer(1024);
                    // The producer doesn't support buffer events, so registering them logs an
                    // EVENT_MODULE entry instead of throwing. Custom id 77 is refused in the same
                    // way, with CUSTOM[ 77 ] in the log.
                    buffer.RegisterEvents();
                    Assert.Contains(log, e => e.Value.ToString().Contains("EVENT_MODULE"));
                    system.RegisterCustomEvent(77, (id, value) => { });
                    Assert.Contains(log, e => e.Value.ToString().Contains("CUSTOM[ 77 ]"));
                    // The buffer must still be usable for queueing after the refused registration.
                    Assert.True(buffer.QueueBuffer());
                }
            }
            finally
            {
                CGlobals.RegisterLogger(null, 0);
            }
        }
    }
}
