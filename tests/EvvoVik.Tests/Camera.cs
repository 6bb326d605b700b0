/*
 * Gives the tests a ready camera from the producer built under stubs. ProducerPath finds that
 * producer by walking up from the test output folder. License sets the IsLanteRaDongleActive flag
 * and initialises the library. OpenSystem, OpenInterface and OpenDevice then open each level in
 * turn, asserting on the returned error. The calls must run in that order: OpenSystem licenses
 * first, OpenInterface refreshes the interface list before indexing it, and OpenDevice always goes
 * through the first interface. The assembly attribute here turns off parallel test runs, since the
 * tests share static state such as the registered logger and the licence flags.
 */
using System;
using System.IO;
using System.Linq;
using EvvoVik;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EvvoVik.Tests
{
    /// <summary>
    /// The stand-in camera system of stubs/gentl, opened through the library.
    /// </summary>
    internal static class Camera
    {
        /// <summary>
        /// The stand-in producer built by CMake into stubs/build.
        /// </summary>
        internal static string ProducerPath
        {
            get
            {
                var folder = new DirectoryInfo(AppContext.BaseDirectory);
                // Goes up one folder at a time until one holds stubs/CMakeLists.txt, so the path
                // is found from wherever the tests are run.
                while (!File.Exists(Path.Combine(folder.FullName, "stubs", "CMakeLists.txt")))
                {
                    folder = folder.Parent;
                }

                return Path.Combine(folder.FullName, "stubs", "build", "gentl", "SimCam.cti");
            }
        }

        /// <summary>
        /// Activates the dongle (as only a test may) and initialises the library.
        /// </summary>
        internal static void License()
        {
            CGlobals.IsLanteRaDongleActive = true;
            CGlobals.InitializeLibrary();
            // Both calls are needed: the System constructor refuses to run if the dongle flag is
            // off or the instance is not initialised.
            AssemblyInstance.InitInstance();
        }

        internal static EvvoVik.System OpenSystem()
        {
            License();
            var system = new EvvoVik.System(ProducerPath);
            Assert.True(system.Open(out ErrorCodeInfo error), error.ToString());
            return system;
        }

        internal static Interface OpenInterface(EvvoVik.System system, int index = 0)
        {
            // The interface list is refreshed before it is indexed, and the device list is
            // refreshed only after the interface is open.
            system.UpdateInterfaces(100);
            Interface anInterface = system.Interfaces[index];
            Assert.True(anInterface.Open(out ErrorCodeInfo error), error.ToString());
            anInterface.UpdateDevices(100);
            return anInterface;
        }

        internal static Device OpenDevice(EvvoVik.System system, string id = "SimDev0")
        {
            // Single throws unless exactly one device has this ID, so a missing or repeated ID
            // fails the test here.
            Device device = OpenInterface(system).Devices.Single(d => d.ID == id);
            Assert.True(device.Open(DeviceAccessModeInfo.Control, out ErrorCodeInfo error), error.ToString());
            return device;
        }
    }
}
