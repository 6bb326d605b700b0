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
            using (Process example = Process.Start(start))
            {
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                Assert.Equal(2, example.ExitCode);
                Assert.Contains("License isn't valid", output);
            }
        }

        [Fact]
        public void TheExampleWalksTheCameraAndGrabsFrames()
        {
            Camera.License();
            MethodInfo main = Assembly.Load("Example").GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            TextWriter console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.Equal(0, main.Invoke(null, new object[] { new[] { Camera.ProducerPath, "2" } }));
            }
            finally
            {
                Console.SetOut(console);
            }

            string text = output.ToString();
            Assert.Contains("Device SimDev0: EvvoVik SimCam GEV SN SN0001 (GEV)", text);
            Assert.Contains("Width 320, height 480", text);
            Assert.Contains("Frame ", text);
            Assert.Contains(": 320x480, 153600 bytes", text);
        }
    }
}
