/*
 * Command-line example that loads a GenTL producer and prints its system, interfaces and devices.
 * It then opens the first device for control, sets its width and grabs a few frames. All work sits
 * between library and instance setup and ExitInstance in a finally block. Acquisition runs in a
 * fixed order: open the stream, announce and queue buffers, register events, start the stream,
 * then execute the remote AcquisitionStart, with shutdown in reverse. Each failing step prints a
 * message and returns its own exit code from 1 to 5, and success returns 0.
 */
using System;
using System.Runtime.InteropServices;
using EvvoVik;

/// <summary>
/// Walks a GenTL producer's camera system and grabs frames from its first device.
/// Usage: Example &lt;producer.cti&gt; [frames]
/// </summary>
internal static class Program
{
    private static int Main(string[] args)
    {
        int frames = 3;
        // C# binds && tighter than ||, so this means no arguments, or a second argument that is
        // not an integer. A third or later argument is ignored, and a negative count grabs
        // nothing.
        if (args.Length < 1 || args.Length > 1 && !int.TryParse(args[1], out frames))
        {
            Console.WriteLine("Usage: Example <producer.cti> [frames]");
            return 1;
        }

        CGlobals.InitializeLibrary();
        // ExitInstance in the finally block pairs with this call and runs on every return path,
        // including the early error returns and an exception.
        AssemblyInstance.InitInstance();
        try
        {
            EvvoVik.System system;
            try
            {
                system = new EvvoVik.System(args[0]);
            }
            catch (InvalidOperationException e)
            {
                Console.WriteLine($"{e.Message}: the LanteRa dongle is not active, nothing is opened.");
                return 2;
            }

            using (system)
            {
                if (!system.Open(out ErrorCodeInfo error))
                {
                    Console.WriteLine($"Cannot open the producer {args[0]}: {error}");
                    return 3;
                }

                Console.WriteLine($"System {system.ID}: {system.Vendor} {system.Model} {system.TLVersion} ({system.TLType}, GenTL {system.TLMajorVersion}.{system.TLMinorVersion})");
                system.UpdateInterfaces(1000);
                Device first = null;
                foreach (Interface anInterface in system.Interfaces)
                {
                    if (!anInterface.Open(out error))
                    {
                        Console.WriteLine($"  Cannot open the interface {anInterface.ID}: {error}");
                        continue;
                    }

                    Console.WriteLine($"  Interface {anInterface.ID}: {anInterface.DisplayName} ({anInterface.TLType})");
                    anInterface.UpdateDevices(1000);
                    foreach (Device device in anInterface.Devices)
                    {
                        Console.WriteLine($"    Device {device.ID}: {device.Vendor} {device.Model} SN {device.SerialNumber} ({device.Type}), {device.AccessStatus}");
                        // Keeps the first device listed across all interfaces while every device
                        // is still printed.
                        first = first ?? device;
                    }
                }

                if (first == null || !first.Open(DeviceAccessModeInfo.Control, out error))
                {
                    Console.WriteLine($"No device to open: {error}");
                    return 4;
                }

                FeatureMap remote = first.RemoteFeatureMap;
                Console.WriteLine($"Opened {first.DisplayName}: {((StringFeature)remote["DeviceModelName"]).Value}, " +
                    $"exposure {((FloatFeature)remote["ExposureTime"]).Value} {remote["ExposureTime"].Unit}, " +
                    $"pixel format {((EnumerationFeature)remote["PixelFormat"]).Value}");
                ((IntegerFeature)remote["Width"]).SetValue(320);
                Console.WriteLine($"Width {((IntegerFeature)remote["Width"]).Value}, height {((IntegerFeature)remote["Height"]).Value}");

                DataStream stream = first.DataStreams[0];
                if (!stream.Open(out error))
                {
                    Console.WriteLine($"Cannot open the data stream {stream.ID}: {error}");
                    return 5;
                }

                for (int i = 0; i < 3; i++)
                {
                    // Each buffer is sized from PayloadSize, read after the width change, and
                    // queued at once, so the producer has three buffers to fill.
                    stream.CreateBuffer((uint)stream.PayloadSize).QueueBuffer();
                }

                stream.RegisterEvents();
                // The stream is started before the camera is told to start, and the stop below
                // reverses this order.
                stream.StartAcquisition();
                ((CommandFeature)remote["AcquisitionStart"]).Execute();
                for (int i = 0; i < frames; i++)
                {
                    EvvoVik.Buffer buffer = stream.GetFilledBuffer(1000);
                    if (buffer == null)
                    {
                        Console.WriteLine("No frame within 1 s");
                        // A timeout still uses up one of the requested frames, so fewer frames
                        // than requested may be printed.
                        continue;
                    }

                    var pixels = new byte[8];
                    Marshal.Copy(buffer.MemoryPointer, pixels, 0, pixels.Length);
                    Console.WriteLine($"Frame {buffer.FrameID}: {buffer.Width}x{buffer.Height}, {buffer.SizeFilled} bytes, first pixels {BitConverter.ToString(pixels)}");
                    // Requeuing hands the buffer back to the producer; with only three buffers,
                    // frames would stop arriving without it.
                    buffer.QueueBuffer();
                }

                ((CommandFeature)remote["AcquisitionStop"]).Execute();
                stream.StopAcquisition();
                stream.RemoveAllBuffers();
                first.Close();
                system.Close();
            }

            return 0;
        }
        finally
        {
            AssemblyInstance.ExitInstance();
        }
    }
}
