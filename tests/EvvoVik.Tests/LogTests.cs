/*
 * These tests check that a registered logger receives entries while the library is used, and that
 * the logging level decides which entries arrive. Trace sets a fresh collection as the sink and
 * opens a system. It runs the test's work and then clears the registration before returning what
 * was logged. The tests then look at the entries by type. Strings carry calls, failures and caught
 * exceptions, and Tuple<string, byte[]> entries carry named byte dumps.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Xunit;

namespace EvvoVik.Tests
{
    public class LogTests
    {
        /// <summary>
        /// Gives back only the entry values, in the order they were added, with their timestamps
        /// dropped; a level of 0 is expected to yield an empty list.
        /// </summary>
        private static List<object> Trace(int level, Action<EvvoVik.System> work)
        {
            var log = new BlockingCollection<KeyValuePair<DateTime, object>>();
            CGlobals.RegisterLogger(log, level);
            try
            {
                using (EvvoVik.System system = Camera.OpenSystem())
                {
                    work(system);
                }
            }
            finally
            {
                // Clearing the logger in finally keeps later tests from writing into this
                // collection even when the work throws.
                CGlobals.RegisterLogger(null, 0);
            }

            // Enumerating a BlockingCollection directly takes a snapshot without consuming items,
            // so this does not wait for CompleteAdding.
            return log.Select(entry => entry.Value).ToList();
        }

        [Fact]
        public void CallsErrorsAndExceptionsArriveAsReadableEntries()
        {
            List<object> entries = Trace(1, system =>
            {
                Interface anInterface = Camera.OpenInterface(system);
                // Read-only access is denied for this device, so the failed open should be logged
                // with its error name and code.
                anInterface.Devices[0].Open(DeviceAccessModeInfo.ReadOnly, out ErrorCodeInfo error);
                using (var data = new NativeBuffer(4))
                {
                    // Writes 4 bytes at address 0 through the port adapter, which is expected to
                    // log a failure with the address shown in hex.
                    new GenApiPortAdapter(system.handle, system.library).WriteBlock(data.Pointer, 0, 4);
                }
                // Reading Vendor after Close is expected to return an empty string and log the
                // NullReferenceException that was caught.
                system.Close();
                Assert.Equal(string.Empty, system.Vendor);
            });
            List<string> texts = entries.OfType<string>().ToList();
            Assert.Contains("TLOpen", texts);
            Assert.Contains(texts, t => t.StartsWith("IFOpenDevice(") && t.Contains("SimDev0") && t.Contains("DEVICE_ACCESS_READONLY"));
            Assert.Contains(texts, t => t.Contains("IFOpenDevice failed: GC_ERR_ACCESS_DENIED (-1005)"));
            Assert.Contains("GCWritePort failed at address 0x0: GC_ERR_ACCESS_DENIED", texts);
            Assert.Contains(texts, t => t.Contains("OnGetVendorName: NullReferenceException"));
            Assert.Contains(texts, t => t.StartsWith("TLGetInterfaceID interfacePointer: ") && t.EndsWith(" index: 1 bufSize: "));
            // At level 1 no byte dumps should appear.
            Assert.DoesNotContain(entries, e => e is Tuple<string, byte[]>);
        }

        [Fact]
        public void TheLevelGatesWhatArrives()
        {
            Assert.Empty(Trace(0, system => Camera.OpenDevice(system)));
            // At level 2, opening a device also logs its description as both "xml" and "zip"
            // dumps.
            var xml = Trace(2, system => Camera.OpenDevice(system)).OfType<Tuple<string, byte[]>>().ToList();
            Assert.Contains(xml, dump => dump.Item1 == "xml");
            Assert.Contains(xml, dump => dump.Item1 == "zip");
        }
    }
}
