/*
 * These tests run the system, interface and device wrappers against a simulated producer and check
 * the values each one reads from it. They also check that reopening, the Update calls and Close
 * behave as the wrappers promise. Most tests open a system through the Camera helpers inside
 * using, so it is disposed at the end. Interfaces and devices are then reached through it. When
 * the producer's lists are updated again, wrappers that already exist are kept, and a wrapper is
 * only replaced after it has been disposed.
 */
using System.Linq;
using Xunit;

namespace EvvoVik.Tests
{
    public class ModuleTests
    {
        [Fact]
        public void SystemReadsTheProducer()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Assert.Equal("SimTL", system.ID);
                Assert.Equal("EvvoVik", system.Vendor);
                Assert.Equal("SimCam Producer", system.Model);
                Assert.Equal("SimCam Producer", system.DisplayName);
                Assert.Equal("Mixed", system.TLType);
                // Inside namespace EvvoVik.Tests the name System resolves to the EvvoVik.System
                // type, so the BCL Version type needs global::.
                Assert.Equal(new global::System.Version(1, 5, 0), system.TLVersion);
                Assert.Equal(Camera.ProducerPath, system.Path);
                Assert.Equal(1u, system.TLMajorVersion);
                Assert.Equal(5u, system.TLMinorVersion);
                Assert.Equal("EvvoVik", ((StringFeature)system.FeatureMap["TLVendorName"]).Value);
                // Closing and then reopening the same object must work again and give the same ID.
                Assert.True(system.Close());
                Assert.False(system.IsOpen);
                Assert.True(system.Open(out ErrorCodeInfo error), error.ToString());
                Assert.Equal("SimTL", system.ID);
            }
        }

        [Fact]
        public void OpeningAFileThatIsNoProducerFails()
        {
            Camera.License();
            // The test assembly itself is a file but not a producer, so Open must fail with
            // GC_ERR_ERROR and leave the system closed.
            using (var system = new EvvoVik.System(typeof(ModuleTests).Assembly.Location))
            {
                Assert.False(system.Open(out ErrorCodeInfo error));
                Assert.Equal(ErrorCodeInfo.GC_ERR_ERROR, error);
                Assert.False(system.IsOpen);
            }
        }

        [Fact]
        public void InterfacesFollowTheProducer()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                system.UpdateInterfaces(100);
                Assert.Equal(new[] { "SimIF0", "SimIF1" }, system.Interfaces.Select(i => i.ID));
                Interface first = system.Interfaces[0];
                Assert.True(first.Open(out ErrorCodeInfo error));
                Assert.Equal("Simulated Interface 0", first.DisplayName);
                Assert.Equal("GEV", first.TLType);
                Assert.Same(system, first.Parent);
                Assert.Equal("SimIF0", ((StringFeature)first.FeatureMap["InterfaceID"]).Value);

                // This simulator feature sets how many interfaces the producer reports. Raising it
                // to 3 adds SimIF2 and keeps the existing wrapper for SimIF0.
                var count = (IntegerFeature)system.FeatureMap["SimInterfaceCount"];
                Assert.True(count.SetValue(3));
                system.UpdateInterfaces(100);
                Assert.Equal(new[] { "SimIF0", "SimIF1", "SimIF2" }, system.Interfaces.Select(i => i.ID));
                Assert.Same(first, system.Interfaces[0]);

                // Shrinking the count to 1 drops the later interfaces but still keeps the same
                // SimIF0 object.
                Assert.True(count.SetValue(1));
                system.UpdateInterfaces(100);
                Assert.Equal(new[] { "SimIF0" }, system.Interfaces.Select(i => i.ID));
                Assert.Same(first, system.Interfaces[0]);
                // The count is set back to 2 first, so the next update lists two interfaces.
                // Closing the interface then clears its FeatureMap.
                Assert.True(count.SetValue(2));
                Assert.True(first.Close());
                Assert.Null(first.FeatureMap);

                // Once the interface is disposed, the update has to build a new wrapper for SimIF0
                // instead of reusing it.
                first.Dispose();
                system.UpdateInterfaces(100);
                Assert.Equal(new[] { "SimIF0", "SimIF1" }, system.Interfaces.Select(i => i.ID));
                Assert.NotSame(first, system.Interfaces[0]);
            }
        }

        [Fact]
        public void DevicesReadTheirInfo()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Interface anInterface = Camera.OpenInterface(system);
                Assert.Equal(new[] { "SimDev0", "SimDev1" }, anInterface.Devices.Select(d => d.ID));
                Device device = anInterface.Devices[0];
                Assert.Equal("EvvoVik", device.Vendor);
                Assert.Equal("SimCam GEV", device.Model);
                Assert.Equal("SN0001", device.SerialNumber);
                Assert.Equal("GEV", device.Type);
                // The display name is built as vendor, model and serial number in parentheses.
                Assert.Equal("EvvoVik SimCam GEV (SN0001)", device.DisplayName);
                Assert.Equal("Left", device.UserDefinedName);
                Assert.Equal("1.2.3", device.Version);
                Assert.Equal(DeviceAccessStatusInfo.ReadWrite, device.AccessStatus);
                Assert.Equal("U3V", anInterface.Devices[1].Type);
                // Updating the device list again keeps the existing Device object.
                anInterface.UpdateDevices(100);
                Assert.Same(device, anInterface.Devices[0]);
            }
        }

        [Fact]
        public void OpenDeviceHasItsMapsAndStreams()
        {
            using (EvvoVik.System system = Camera.OpenSystem())
            {
                Interface anInterface = Camera.OpenInterface(system);
                Device gev = anInterface.Devices[0];
                // Opening read-only is denied, and the device stays closed.
                Assert.False(gev.Open(DeviceAccessModeInfo.ReadOnly, out ErrorCodeInfo error));
                Assert.Equal(ErrorCodeInfo.GC_ERR_ACCESS_DENIED, error);
                Assert.False(gev.IsOpen);

                // An exclusive open succeeds and moves the status to OpenReadWrite. The open
                // device gets exactly one stream and a remote feature map.
                Assert.True(gev.Open(DeviceAccessModeInfo.Exclusive, out error));
                Assert.True(gev.IsOpen);
                Assert.Equal(DeviceAccessStatusInfo.OpenReadWrite, gev.AccessStatus);
                Assert.Equal("Stream0", Assert.Single(gev.DataStreams).ID);
                Assert.Equal("SimCam GEV", ((StringFeature)gev.RemoteFeatureMap["DeviceModelName"]).Value);
                Assert.Equal("Standard", ((EnumerationFeature)gev.FeatureMap["DeviceEndianessMechanism"]).Value);

                Device u3v = anInterface.Devices[1];
                Assert.True(u3v.Open(DeviceAccessModeInfo.Control, out error));
                // The endianess mechanism depends on the device type: Standard for the GEV device
                // and Legacy for the U3V one.
                Assert.Equal("Legacy", ((EnumerationFeature)u3v.FeatureMap["DeviceEndianessMechanism"]).Value);

                // Closing clears the remote map and puts the access status back to ReadWrite.
                Assert.True(gev.Close());
                Assert.Null(gev.RemoteFeatureMap);
                Assert.Equal(DeviceAccessStatusInfo.ReadWrite, gev.AccessStatus);
            }
        }
    }
}
