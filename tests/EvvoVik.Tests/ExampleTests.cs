/*
 * Runs the Example program in two ways. One is a separate dotnet process, where nothing has set
 * the dongle flag. The other is in this process, invoking the program's non-public static Main
 * through reflection while Console.Out is captured. In-process runs share the library's static
 * licence state with every other test, so tests call Camera.License before runs that need a
 * licence.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Xunit;

namespace EvvoVik.Tests
{
    public class ExampleTests
    {
        [Fact]
        public void WithoutTheDongleTheExampleStopsAtTheLicenceCheck()
        {
            var start = new ProcessStartInfo("dotnet")
            {
                ArgumentList = { Path.Combine(AppContext.BaseDirectory, "Example.dll"), Camera.ProducerPath, "2" },
                RedirectStandardOutput = true
            };
            // All output is read before WaitForExit, so a full output pipe cannot block the child
            // process while the test waits for it.
            using (Process example = Process.Start(start))
            {
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Equal(2, example.ExitCode);
                Assert.Contains("License isn't valid", output);
            }
        }

        private static string Run(int exitCode, params string[] args)
        {
            // Example is loaded by name and Program.Main is looked up. It takes the argument array
            // and returns the exit code, which is compared directly.
            MethodInfo main = Assembly.Load("Example").GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(exitCode, main.Invoke(null, new object[] { args }));
            }
            finally
            {
                // Console.Out is restored even when the exit code assertion throws.
                Console.SetOut(console);
            }

            return output.ToString();
        }

        [Fact]
        public void TheExampleWalksTheCameraAndGrabsFrames()
        {
            Camera.License();
            string text = Run(0, Camera.ProducerPath, "2");
            Assert.Contains("Device SimDev0: EvvoVik SimCam GEV SN SN0001 (GEV)", text);
            Assert.Contains("Width 320, height 480", text);
            Assert.Contains("Frame ", text);
            // Two frames are requested. Each frame reports 320x480 at one byte per pixel, and 320
            // × 480 = 153600 bytes.
            Assert.Contains(": 320x480, 153600 bytes", text);
        }

        [Fact]
        public void BadArgumentsShowTheUsageAndAnEarlyEndStillExitsTheLibrary()
        {
            // "many" as the frame count gives the usage text and exit code 1. Passing the test
            // assembly as the producer gives exit code 3. Even after that early end the library
            // has been exited, so creating a System throws until the library is initialised again.
            Assert.Contains("Usage", Run(1, Camera.ProducerPath, "many"));
            Camera.License();
            Assert.Contains("Cannot open the producer", Run(3, typeof(ExampleTests).Assembly.Location));
            var error = Assert.Throws<InvalidOperationException>(() => new EvvoVik.System(Camera.ProducerPath));
            Assert.Equal("Library isn't initialized", error.Message);
        }
    }
}
