/*
 * Checks the two conditions for creating a System: the dongle flag and an initialised library. The
 * test loads its own copy of the library in a collectible AssemblyLoadContext and reaches every
 * type through reflection. The licence flag set here therefore never affects the copy the other
 * tests use. Constructor failures arrive wrapped in TargetInvocationException, so the inner
 * exception's message is compared.
 */
using System;
using System.Reflection;
using System.Runtime.Loader;
using Xunit;

namespace EvvoVik.Tests
{
    public class LicenseTests
    {
        /// <summary>
        /// The licence is static and cannot be unset, so the library runs in a context of its own.
        /// </summary>
        [Fact]
        public void SystemNeedsTheDongleAndAnInitialisedLibrary()
        {
            var context = new AssemblyLoadContext("licence", true);
            Assembly library = context.LoadFromAssemblyPath(typeof(CGlobals).Assembly.Location);
            Type globals = library.GetType("EvvoVik.CGlobals");
            Type instance = library.GetType("EvvoVik.AssemblyInstance");
            string CreateSystem()
            {
                try
                {
                    Activator.CreateInstance(library.GetType("EvvoVik.System"), Camera.ProducerPath);
                    return "created";
                }
                catch (TargetInvocationException e)
                {
                    return e.InnerException.Message;
                }
            }

            // With the library initialised but no dongle flag, the constructor refuses with the
            // licence message.
            instance.GetMethod("InitInstance").Invoke(null, null);
            globals.GetMethod("InitializeLibrary").Invoke(null, null);
            Assert.Equal("License isn't valid", CreateSystem());

            // Once the flag is set, ExitInstance makes the library count as not initialised, and
            // only InitInstance lets the System be created.
            globals.GetProperty("IsLanteRaDongleActive").SetValue(null, true);
            globals.GetMethod("InitializeLibrary").Invoke(null, null);
            instance.GetMethod("ExitInstance").Invoke(null, null);
            Assert.Equal("Library isn't initialized", CreateSystem());

            instance.GetMethod("InitInstance").Invoke(null, null);
            Assert.Equal("created", CreateSystem());
            // Unloading the collectible context lets this copy of the library be released.
            context.Unload();
        }
    }
}
