using System;
using System.Collections.Generic;
using System.Linq;
using EvvoVik.Properties;

namespace EvvoVik
{
    /// <summary>
    /// Represents a generic transport layer.
    /// </summary>
    public sealed class System : IEventHandling, IDisposable
    {
        /// <summary>
        /// Holds all discovered interfaces
        /// </summary>
        internal Dictionary<string, Interface> interfaceMap;
        /// <summary>
        /// The loaded GenTL Producer library.
        /// </summary>
        internal GenTlProducer library;
        /// <summary>
        /// Represents an instance of GenTL System.
        /// </summary>
        internal IntPtr handle;

        /// <summary>
        /// The path to the file which is loaded during open.
        /// </summary>
        private readonly string CTIFileName;

        private uint majorVersion;

        private uint minorVersion;

        private readonly List<Interface> interfaces;

        /// <summary>
        /// Creates a new transport layer for the given producer file.
        /// </summary>
        /// <param name="ctiFileName">The path to the producer file.</param>
        public System(string ctiFileName)
        {
            // Both checks run before any field is set, so a failed check leaves no producer object
            // behind.
            if (!Globals.IsLicenseValid)
            {
                throw new InvalidOperationException("License isn't valid");
            }

            if (!Globals.IsInitialized)
            {
                throw new InvalidOperationException("Library isn't initialized");
            }

            this.handle = IntPtr.Zero;
            // UInt32.MaxValue marks a version as not yet read. ReadMajorVersion and
            // ReadMinorVersion query the producer only while the field still holds it. A producer
            // that really reports MaxValue would therefore be queried again on every read.
            this.majorVersion = UInt32.MaxValue;
            this.minorVersion = UInt32.MaxValue;
            this.interfaceMap = new Dictionary<string, Interface>();
            this.interfaces = new List<Interface>();
            this.CTIFileName = ctiFileName;
            // The producer object is created here but only loaded by Open. UnloadGenTLLibrary sets
            // it to null, and LoadGenTLLibrary creates a new one, so a closed system can be opened
            // again.
            this.library = new GenTlProducer(this.CTIFileName);
        }

        ~System()
        {
            // Dispose(false) does nothing in this class, so finalization never closes the producer
            // or the system handle. Only Close or Dispose() release them.
            this.Dispose(false);
        }

        /// <summary>
        /// Gets the display name of the transport layer.
        /// </summary>
        public string DisplayName => this.OnGetDisplayName();

        /// <summary>
        /// Gets the current feature map.
        /// </summary>
        public FeatureMap FeatureMap { get; private set; }

        /// <summary>
        /// Returns the transport layer id.
        /// </summary>
        /// <returns>Returns the ID of the transport layer</returns>
        public string ID => this.OnGetID();

        /*
         * Gets a list of Interface objects that have been discovered by this instance of
         * this transport layer. You need to call UpdateInterfaces method to discover Interfaces.
         */
        public List<Interface> Interfaces => this.interfaces;

        /// <summary>
        /// Gets a value indicating whether this transport layer is open.
        /// </summary>
        public bool IsOpen { get; private set; }

        /// <summary>
        /// Gets the name of the model of the transport layer.
        /// </summary>
        public string Model => this.OnGetModel();

        /// <summary>
        /// Gets the path of the transport layer.
        /// </summary>
        public string Path => this.OnGetPath();

        /// <summary>
        /// The major version number of the current transport layer.
        /// </summary>
        public uint TLMajorVersion => this.ReadMajorVersion();

        /// <summary>
        /// The minor version number of the current transport layer.
        /// </summary>
        public uint TLMinorVersion => this.ReadMinorVersion();

        /// <summary>
        /// Gets the type of the transport layer.
        /// </summary>
        public string TLType => this.OnGetType();

        /// <summary>
        /// Returns the version of the transport layer.
        /// </summary>
        /// <returns>Returns a <see cref="global::System.Version"/> object that contains the version
        /// of the transport layer.</returns>
        public Version TLVersion => new Version(this.OnGetTLVersion());

        /// <summary>
        /// Gets the name of the vendor of the transport layer.
        /// </summary>
        public string Vendor => this.OnGetVendorName();

        /// <summary>
        /// This methods closes the connection to the transport layers.
        /// </summary>
        /// <returns>Returns true if all operations successfully
        /// otherwise false</returns>
        public bool Close()
        {
            // Close on a system that is not open does nothing and reports success, so calling it
            // twice, or after a failed Open, is harmless.
            if (!this.IsOpen)
            {
                return true;
            }

            // Events are detached first because OnEventReceived uses FeatureMap, which
            // CloseGenTLSystem sets to null.
            this.DeRegisterEvents();
            var retValue = this.CloseGenTLLibrary();
            // IsOpen becomes false even when closing failed. The handle and library were already
            // reset by the close path, so there is nothing left to retry.
            this.IsOpen = false;
            return retValue;
        }

        /// <summary>
        /// Unregisters this transport layer from event handling.
        /// </summary>
        public void DeRegisterEvents()
        {
            EventManager.UnregisterSystem(this);
        }

        /// <summary>
        /// Releases all resources used by this object. It is recommended to
        /// call this method instead of Close()
        /// because this method also surpress further finalization.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            // Dispose(true) has already closed everything, so the finalizer has nothing to do.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// This methods establishes the connection to the transport lay and initialises it.
        /// </summary>
        /// <param name="errorCode">Error Code of the occurred issue.</param>
        /// <param name="xmlTransformation">A function capable of transforming the XML as a string.</param>
        /// <returns>Returns true if all all operations completed successfully
        /// otherwise
        /// false</returns>
        [Obsolete("xmlTransformation is not supported.")]
        public bool Open(out ErrorCodeInfo errorCode, Func<string, string> xmlTransformation = null) => Open(out errorCode);

        /// <summary>
        /// This methods establishes the connection to the transport lay and initialises it.
        /// </summary>
        /// <param name="errorCode">Error Code of the occurred issue.</param>
        /// <returns>Returns true if all all operations completed successfully
        /// otherwise
        /// false</returns>
        public bool Open(out ErrorCodeInfo errorCode)
        {
            var retValue = this.OnOpen(out var globalErrorCode);
            // errorCode is set on every path, including failures, so callers can read it when the
            // result is false.
            errorCode = (ErrorCodeInfo)globalErrorCode;
            if (retValue)
            {
                // IsOpen changes only on success. A failed Open leaves a closed system behind that
                // Close treats as a no-op.
                this.IsOpen = true;
            }
            return retValue;
        }

        /// <summary>
        /// Registers a method to be executed when the event with the given id occurs.
        /// </summary>
        public void RegisterCustomEvent(int ID, Action<object, object> executionMethod)
        {
            EventManager.SubscribeSystem(ID, this, executionMethod);
        }

        /// <summary>
        /// Registers this transport layer for event handling.
        /// </summary>
        public void RegisterEvents()
        {
            EventManager.AttachSystem(this);
        }

        /// <summary>
        /// Updates the list of discovered interfaces and removes those
        /// which are gone and not opened.
        /// </summary>
        public void UpdateInterfaces(UInt64 timeout)
        {
            this.OnUpdateInterfaces(timeout);
        }

        /// <summary>
        /// Delivers a received event message to the feature map.
        /// </summary>
        internal void OnEventReceived(Object obj, Object obj2)
        {
            // Event payloads of any other type are ignored without logging. Only a string name
            // with a byte array reaches the feature map.
            String Eventname = obj as String;
            if (Eventname is null)
                return;
            Byte[] eventData = obj2 as Byte[];
            if (eventData is null)
                return;
            // FeatureMap is null while the system is closed, so events must be detached before
            // closing.
            this.FeatureMap.DeliverMessage(Eventname, eventData);
        }

        /// <summary>
        /// Returns the major version number of the current transport layer.
        /// </summary>
        /// <returns>Returns the major version number of the
        /// transport layer</returns>
        internal uint ReadMajorVersion()
        {
            if (this.majorVersion == UInt32.MaxValue)
            {
                try
                {
                    var errorCode = this.GetProperty<UInt32>(
                        InfoCommand2.TL_MAJOR_VERSION, out var data);

                    // If the call failed return default value
                    if (errorCode != ErrorCode.None)
                    {
                        Globals.LogError(errorCode, nameof(InfoCommand2.TL_MAJOR_VERSION), nameof(ReadMajorVersion));
                        // The fallback 1 is cached like a real value, so a failed query is not
                        // retried. Together with the minor fallback 0, the reported version
                        // becomes 1.0.
                        this.majorVersion = 1;
                    }
                    else
                    {
                        this.majorVersion = data;
                        Globals.LogMessage("Get major version: " + this.majorVersion);
                    }
                }
                catch (Exception exc)
                {
                    Globals.LogException(exc, nameof(ReadMajorVersion));
                    this.majorVersion = 1;
                }
            }

            return this.majorVersion;
        }

        /// <summary>
        /// Returns the minor version number of the current transport layer.
        /// </summary>
        /// <returns>Returns the minor version number of the
        /// transport layer</returns>
        internal uint ReadMinorVersion()
        {
            if (this.minorVersion == UInt32.MaxValue)
            {
                try
                {
                    var errorCode = this.GetProperty<UInt32>(
                        InfoCommand2.TL_MINOR_VERSION, out var data);

                    // If the call failed return default value
                    if (errorCode != ErrorCode.None)
                    {
                        Globals.LogError(errorCode, nameof(InfoCommand2.TL_MINOR_VERSION), nameof(ReadMinorVersion));
                        // The fallback 0 is cached, so later reads do not query the producer
                        // again.
                        this.minorVersion = 0;
                    }
                    else
                    {
                        this.minorVersion = data;
                        Globals.LogMessage("Get minor version: " + this.minorVersion);
                    }
                }
                catch (Exception exc)
                {
                    Globals.LogException(exc, nameof(ReadMinorVersion));
                    this.minorVersion = 0;
                }
            }

            return this.minorVersion;
        }

        /// <summary>
        /// Returns the string encoding of the current transport layer.
        /// </summary>
        /// <returns>Returns the string encoding of the transport layer</returns>
        private CharEncoding OnGetStringEncoding()
        {
            // Ascii is kept whenever the query fails or throws.
            CharEncoding encoding = CharEncoding.Ascii;
            try
            {
                var errorCode = this.GetProperty<Int32>(
                        InfoCommand2.CHAR_ENCODING, out var data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.CHAR_ENCODING), nameof(OnGetStringEncoding));
                }
                else
                {
                    Globals.LogMessage("Get TLType: " + data);
                    // The producer's raw Int32 is cast to CharEncoding without any range check.
                    encoding = (CharEncoding)data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetStringEncoding));
            }

            return encoding;
        }

        /// <summary>
        /// Returns the display name of the transport layer.
        /// </summary>
        /// <returns>Returns the display name of the transport layer</returns>
        private string OnGetDisplayName()
        {
            try
            {
                var errorCode = this.GetProperty(InfoCommand2.DISPLAYNAME, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.DISPLAYNAME), nameof(OnGetDisplayName));
                }
                else
                {
                    Globals.LogMessage(string.Format("GetDisplayName: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetDisplayName));
            }

            // The empty string stands for both "query failed" and "producer returned an empty
            // name", so callers cannot tell them apart.
            return String.Empty;
        }

        /// <summary>
        /// Returns the transport layer id.
        /// </summary>
        /// <returns>Returns the ID of the transport layer</returns>
        private string OnGetID()
        {
            try
            {
                var errorCode = this.GetProperty(
                    InfoCommand2.ID, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.ID), nameof(OnGetID));
                }
                else
                {
                    Globals.LogMessage(string.Format("GetID: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetID));
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the name of the model of the transport layer.
        /// </summary>
        /// <returns>Returns the name of the model of the transport layer</returns>
        private string OnGetModel()
        {
            try
            {
                var errorCode = this.GetProperty(
                    InfoCommand2.MODEL, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.MODEL), nameof(OnGetModel));
                }
                else
                {
                    Globals.LogMessage(string.Format("GetModel: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetModel));
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the path of the transport layer.
        /// </summary>
        /// <returns>Returns the path of the transport layer</returns>
        private string OnGetPath()
        {
            try
            {
                var errorCode = this.GetProperty(
                    InfoCommand2.PATHNAME, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.PATHNAME), nameof(OnGetPath));
                }
                else
                {
                    Globals.LogMessage(string.Format("GetPath: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetPath));
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the type of the transport layer.
        /// </summary>
        /// <returns>Returns the type of the transport layer</returns>
        private string OnGetType()
        {
            try
            {
                var errorCode = this.GetProperty(
                    InfoCommand2.TLTYPE, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.TLTYPE), nameof(OnGetType));
                }
                else
                {
                    Globals.LogMessage(string.Format("GetType: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetType));
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the name of the vendor of the transport layer.
        /// </summary>
        /// <returns>Returns the name of the vendor of the transport layer</returns>
        private string OnGetVendorName()
        {
            try
            {
                var errorCode = this.GetProperty(
                    InfoCommand2.VENDOR, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.VENDOR), nameof(OnGetVendorName));
                }
                else
                {
                    Globals.LogMessage(string.Format("GetVendorName: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetVendorName));
            }

            return String.Empty;
        }

        /// <summary>
        /// Returns the version of transport layer.
        /// </summary>
        /// <returns>Returns the version of transport layer</returns>
        private string OnGetTLVersion()
        {
            try
            {
                var errorCode = this.GetProperty(
                    InfoCommand2.VERSION, out String data);

                // If the call failed return default value
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, nameof(InfoCommand2.VERSION), nameof(OnGetTLVersion));
                    // An error code yields an empty string, but an exception yields null.
                    // TLVersion passes either to the Version constructor, which throws for both,
                    // so a failed query surfaces as an exception there.
                    return String.Empty;
                }
                else
                {
                    Globals.LogMessage(string.Format("GetTLVersion: \"{0}\"", data));
                    return data;
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnGetTLVersion));
            }

            return null;
        }

        /// <summary>
        /// Closes the transport layer and the GenTL Producer library.
        /// </summary>
        /// <returns>Returns true if all operations successfully
        /// otherwise false</returns>
        private bool CloseGenTLLibrary()
        {
            // The system handle is closed before the library is unloaded, because TlClose is a
            // function of the loaded library.
            var gcError = this.CloseGenTLSystem();
            var retValue = gcError == ErrorCode.None;
            // Unloading runs even if closing the system failed, so the library is never left
            // loaded by Close.
            gcError = this.UnloadGenTLLibrary();
            // The result is true only when both steps returned ErrorCode.None.
            return retValue & gcError == ErrorCode.None;
        }

        /// <summary>
        /// Closes the GenTL Producer library and releases it.
        /// </summary>
        /// <returns>Returns the result of closing the library</returns>
        private ErrorCode UnloadGenTLLibrary()
        {
            try
            {
                Globals.LogMessage("Closing GenTL Producer - " + this.CTIFileName);
                Globals.LogFormat("GCCloseLib");
                // GCCloseLib is called before the library file is released, while its functions
                // are still loaded.
                var gcError = this.library.CloseLib.Invoke();
                if (gcError != ErrorCode.None)
                {
                    Globals.LogError(gcError, nameof(this.library.CloseLib), nameof(UnloadGenTLLibrary));
                    // On a CloseLib failure the file is not released, but the finally block still
                    // drops the reference to the library.
                    return gcError;
                }

                this.library.Close();
                Globals.LogMessage("GenTL Producer closed - " + this.CTIFileName);
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(UnloadGenTLLibrary));
                return ErrorCode.Error;
            }
            finally
            {
                // The reference is dropped on every path, including exceptions, so the next Open
                // always starts from a fresh GenTlProducer.
                this.library = null;
            }

            return ErrorCode.None;
        }

        /// <summary>
        /// This methods closes the connection to the transport layers.
        /// </summary>
        /// <returns>Returns the result of closing the transport layer</returns>
        private ErrorCode CloseGenTLSystem()
        {
            try
            {
                // A zero handle means TlOpen never succeeded or the system was already closed.
                // Interfaces and the feature map are then left as they are.
                if (this.handle == IntPtr.Zero)
                {
                    return ErrorCode.None;
                }

                // Dispose all interfaces and clear the list of interfaces.
                this.RemoveAllInterfaces();

                // Interfaces and the feature map are released before TlClose, so no child module
                // outlives the system handle it was opened from.
                Globals.LogFormat("Closing {0}", this.handle);

                // Close the GenTLProducer.
                this.FeatureMap?.Dispose();
                var gcError = this.library.TlClose.Invoke(this.handle);
                if (gcError != ErrorCode.None)
                {
                    Globals.LogError(gcError, nameof(this.library.TlClose), nameof(CloseGenTLSystem));
                    return gcError;
                }

                return ErrorCode.None;
            }
            catch (Exception exc)
            {
                var getReturn = ErrorCode.Error;
                Globals.LogException(exc, nameof(CloseGenTLSystem));
                return getReturn;
            }
            finally
            {
                // This reset runs even when TlClose fails or throws. A repeated close then sees a
                // zero handle and returns ErrorCode.None.
                this.handle = IntPtr.Zero;
                this.interfaceMap.Clear();
                this.Interfaces.Clear();
                this.FeatureMap = null;
            }
        }

        /// <summary>
        /// Closes the local instance of this GenTL System Module
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only the explicit Dispose path closes. Close itself is a no-op when the system
                // is not open.
                this.Close();
            }
        }

        /// <summary>
        /// Releases all resources of all interface modules
        /// </summary>
        private void RemoveAllInterfaces()
        {
            // This is the same lock OnUpdateInterfaces holds, so interfaces cannot be disposed
            // while an update is rebuilding the map.
            lock (this.interfaceMap)
            {
                foreach (var i in this.interfaceMap.Values)
                {
                    // Every interface in the map is disposed, including open ones that are no
                    // longer listed by the producer.
                    i.Dispose();
                }
                this.Interfaces.Clear();
                this.interfaceMap.Clear();
            }
        }

        /// <summary>
        /// This methods establishes the connection to the transport lay and initialises it.
        /// </summary>
        /// <returns>Returns true if all all operations completed successfully otherwise false</returns>
        private bool OnOpen(out ErrorCode tlError)
        {
            // The license is checked again at Open, not only in the constructor, and failure is
            // reported as AccessDenied.
            if (!Globals.IsLicenseValid)
            {
                Globals.LogMessage("License isn't valid");
                tlError = ErrorCode.AccessDenied;
                return false;
            }

            // On failure LoadGenTLLibrary has already released the file, so nothing more is undone
            // here.
            tlError = this.LoadGenTLLibrary();

            if (tlError != ErrorCode.None)
            {
                return false;
            }

            // Initialize the transport layer
            tlError = this.InitializeGenTLProducer();

            if (tlError != ErrorCode.None)
            {
                // The unload result is ignored, so tlError keeps the initialization error for the
                // caller.
                this.UnloadGenTLLibrary();
                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the GenTL Producer library and initializes it.
        /// </summary>
        /// <returns>Returns the result of loading the library</returns>
        private ErrorCode LoadGenTLLibrary()
        {
            ErrorCode gcError;
            try
            {
                Globals.LogMessage("Loading GenTL Producer - " + this.CTIFileName);

                // Closing the producer releases it, so a new open loads it again.
                this.library = this.library ?? new GenTlProducer(this.CTIFileName);

                // A file that cannot be loaded is reported as ErrorCode.Error and logged with the
                // path.
                if (!this.library.Open())
                {
                    gcError = ErrorCode.Error;
                    Globals.LogMessage(string.Format(Resources.LibraryLoad, this.CTIFileName));
                    return gcError;
                }

                Globals.LogFormat("GCInitLib");
                gcError = this.library.InitLib.Invoke();
                if (gcError != ErrorCode.None)
                {
                    Globals.LogError(gcError, nameof(this.library.InitLib), "Initializing " + this.CTIFileName);
                    // After a failed InitLib the file is released, but the object is kept and
                    // reopened by the next LoadGenTLLibrary.
                    this.library.Close();
                }

                Globals.LogMessage("GenTL Producer library initialized - " + this.CTIFileName);
                return gcError;
            }
            catch (Exception exc)
            {
                gcError = ErrorCode.Error;
                Globals.LogException(exc, nameof(LoadGenTLLibrary));
                this.library.Close();
                return gcError;
            }
        }

        /// <summary>
        /// Opens the transport layer and loads its feature map.
        /// </summary>
        private ErrorCode InitializeGenTLProducer()
        {
            ErrorCode gcError;

            try
            {
                // TlOpen writes into a local first, so the handle field stays zero unless TlOpen
                // succeeds.
                var systemHandle = IntPtr.Zero;

                // Open the transmission layer to handle interfaces discovery and events
                Globals.LogFormat("TLOpen");
                gcError = this.library.TlOpen.Invoke(ref systemHandle);

                if (gcError != ErrorCode.None)
                {
                    Globals.LogError(gcError, nameof(this.library.TlOpen), nameof(InitializeGenTLProducer));
                    return gcError;
                }
                else
                {
                    Globals.LogMessage(string.Format("TLOpen: {0}", systemHandle));
                }

                // From this point CloseGenTLSystem treats the system as open.
                this.handle = systemHandle;
            }
            catch (Exception exc)
            {
                gcError = ErrorCode.Error;
                Globals.LogException(exc, nameof(InitializeGenTLProducer));
                return gcError;
            }

            try
            {
                // The encoding is set on the shared library before the NodeMap is built with that
                // library, and before any later string query.
                this.library.StringEncoding = this.OnGetStringEncoding();

                var features = new NodeMap(this.handle, this.library);

                // A producer without feature constants is only logged. FeatureMap is still
                // created, so Open can succeed with an empty feature map.
                if (features?.Constants.Count == 0)
                {
                    Globals.LogMessage(string.Format(Resources.FindNoFeatures, "TLPORT_GENICAM_XML"));
                }

                this.FeatureMap = new FeatureMap(features);

                return ErrorCode.None;
            }
            catch (Exception exc)
            {
                gcError = ErrorCode.Error;
                Globals.LogException(exc, nameof(InitializeGenTLProducer));
                // This closes only the system handle. OnOpen then unloads the library because a
                // non-None code is returned.
                this.CloseGenTLSystem();
                return gcError;
            }
        }

        /// <summary>
        /// Update the list of interfaces connected to this transport layer
        /// module
        /// </summary>
        /// <param name="timeout">Timeout after which the update method should
        /// exit even when not all interfaces were detected</param>
        /// <returns>Returns true on success otherwise false</returns>
        private bool OnUpdateInterfaces(UInt64 timeout)
        {
            var gcError = ErrorCode.None;

            try
            {
                // The whole update runs under the lock, so RemoveAllInterfaces never sees a
                // half-built map.
                lock (this.interfaceMap)
                {
                    // The producer overwrites this flag with whether its interface list changed.
                    byte changed = 1;

                    // Start to get all interfaces discovered at time
                    Globals.LogFormat("TLUpdateInterfaceList timeout: {1} x pointer {0}", this.handle, timeout);
                    gcError = this.library.TlUpdateInterfaceList.Invoke(
                        this.handle, ref changed, timeout);
                    if (gcError != ErrorCode.None)
                    {
                        Globals.LogError(gcError, nameof(this.library.TlUpdateInterfaceList), nameof(OnUpdateInterfaces));
                        return false;
                    }

                    uint interfaceCount = 0;

                    Globals.LogFormat("TLGetNumInterfaces x pointer {0}", this.handle);
                    gcError = this.library.TlGetNumInterfaces.Invoke(
                        this.handle, ref interfaceCount);
                    if (gcError != ErrorCode.None)
                    {
                        Globals.LogError(gcError, nameof(this.library.TlGetNumInterfaces), nameof(OnUpdateInterfaces));
                        return false;
                    }

                    Globals.LogMessage(String.Format("GetNumInterfaces {0} returned: {1} updated: {2}", this.handle, interfaceCount, changed));

                    // The list is rebuilt when the producer reports a change or when the cached
                    // count differs. For example, changed 0 with 2 cached and 3 reported still
                    // triggers a rebuild.
                    if (changed != 0 || this.Interfaces.Count != interfaceCount)
                    {
                        // A rebuild caused only by a count mismatch still reports true to the
                        // caller.
                        changed = 1;
                        var currentInterfaces = new List<Interface>();
                        var processedInterfaceIDs = new HashSet<string>();

                        for (uint i = 0; i < interfaceCount; i++)
                        {
                            var size = UIntPtr.Zero;

                            // Get sizes of id buffer
                            Globals.LogFormat("TLGetInterfaceID interfacePointer: {0} index: {1} bufSize: {2}", this.handle, i, 0);
                            // The first call passes a null buffer and only fills in the required
                            // size, including the terminator, for the second call.
                            gcError = this.library.TlGetInterfaceId.Invoke(
                                this.handle, i, IntPtr.Zero, ref size);
                            if (gcError != ErrorCode.None)
                            {
                                Globals.LogError(gcError, nameof(this.library.TlGetInterfaceId), nameof(OnUpdateInterfaces));
                                // An early return inside the loop keeps interfaces already added
                                // to interfaceMap, while the Interfaces list stays as it was
                                // before the update.
                                return false;
                            }

                            String interfaceID;
                            using (var marshalToNativeOperation = new NativeBuffer(size))
                            {
                                Globals.LogFormat("TLGetInterfaceID interfacePointer: {0} index: {1} bufSize: {2}", this.handle, i);
                                gcError = this.library.TlGetInterfaceId.Invoke(
                                    this.handle, i, marshalToNativeOperation.Pointer, ref size);
                                if (gcError != ErrorCode.None)
                                {
                                    Globals.LogError(gcError, nameof(this.library.TlGetInterfaceId), nameof(OnUpdateInterfaces));
                                    return false;
                                }
                                interfaceID = this.library.ReadAnsiString(marshalToNativeOperation.Pointer);
                            }
                            Globals.LogMessage(String.Format("GetInterfaceID {0}: \"{1}\"", i, interfaceID));

                            Interface currentInterface;

                            // An existing Interface is reused so open handles held by callers stay
                            // valid. One whose API was released is replaced by a new object under
                            // the same ID.
                            if (this.interfaceMap.TryGetValue(interfaceID, out currentInterface)
                                && !currentInterface.IsApiReleased)
                            {
                                currentInterfaces.Add(currentInterface);
                                processedInterfaceIDs.Add(interfaceID);
                            }
                            else
                            {
                                currentInterface = new Interface(interfaceID, this, this.library);
                                currentInterfaces.Add(currentInterface);
                                this.interfaceMap[interfaceID] = currentInterface;
                                processedInterfaceIDs.Add(interfaceID);
                            }
                        }

                        // The keys are copied because removing from a Dictionary while enumerating
                        // its Keys throws InvalidOperationException.
                        foreach (var currentID in this.interfaceMap.Keys.ToArray())
                        {
                            if (!processedInterfaceIDs.Contains(currentID))
                            {
                                Interface currentInterface = this.interfaceMap[currentID];
                                // An open interface that is no longer listed stays in the map, but
                                // it is left out of Interfaces.
                                if (!currentInterface.IsOpen)
                                {
                                    currentInterface.Dispose();
                                    this.interfaceMap.Remove(currentID);
                                }
                            }
                        }

                        // The list is refilled in place, so references obtained through the
                        // Interfaces property see the new content. The order follows the
                        // producer's index order.
                        this.Interfaces.Clear();
                        this.Interfaces.InsertRange(0, currentInterfaces);
                    }

                    // False means no rebuild happened. Any failure also returns false, so false
                    // alone does not mean success.
                    return (changed != 0);
                }
            }
            catch (Exception exc)
            {
                Globals.LogException(exc, nameof(OnUpdateInterfaces));
                return false;
            }
        }

        /// <summary>
        /// Retrieves an information command into a buffer
        /// </summary>
        /// <param name="cmd">The information command.</param>
        /// <param name="buffer">The buffer to retrieve the value into.</param>
        /// <returns>Returns the result of querying information</returns>
        private ErrorCode GetProperty<T>(InfoCommand2 cmd, out T buffer)
        where T : unmanaged
        {
            var type = AccessMode.Unknown;
            T readBuffer;
            unsafe
            {
                // The buffer size is the size of the value type, for example 4 bytes for UInt32 or
                // Int32.
                var size = (UIntPtr)sizeof(T);
                readBuffer = default;
                // readBuffer is a local on the stack, so its address stays fixed without pinning,
                // but only for the duration of this call.
                T* retBuffer = &readBuffer;
                Globals.LogFormat("SysGetInfo - {0} with BufferSize: {1}", EnumTextExtensions.ToTLInfoText(cmd), 0);
                var retValue = this.library.GetInfo.Invoke(cmd, ref type, (IntPtr)retBuffer, ref size);
                // buffer is assigned even when GetInfo fails. It then holds default(T) or whatever
                // the producer wrote.
                buffer = readBuffer;
                return retValue;
            }
        }

        /// <summary>
        /// Retrieves an information command into a string
        /// </summary>
        /// <param name="cmd">The information command.</param>
        /// <param name="result">The variable to retrieve the value into.</param>
        /// <returns>Returns the result of querying information</returns>
        private ErrorCode GetProperty(InfoCommand2 cmd, out String result)
        {
            // result stays empty on every failure path.
            result = String.Empty;
            var type = AccessMode.Unknown;
            var size = UIntPtr.Zero;
            Globals.LogFormat("SysGetInfo - {0} with BufferSize: {1}", EnumTextExtensions.ToTLInfoText(cmd), 0);
            // A null buffer asks only for the required size. The second call below fills a buffer
            // of exactly that size.
            var retVal = this.library.GetInfo.Invoke(cmd, ref type, IntPtr.Zero, ref size);

            if (retVal != ErrorCode.None)
            {
                return retVal;
            }

            // The native buffer is released when the using block ends, including on the early
            // error return.
            using (var intent = new NativeBuffer(size))
            {
                Globals.LogFormat("SysGetInfo - {0} with BufferSize: {1}", EnumTextExtensions.ToTLInfoText(cmd));
                retVal = this.library.GetInfo.Invoke(cmd, ref type, intent.Pointer, ref size);

                if (retVal != ErrorCode.None)
                {
                    return retVal;
                }

                // The string is decoded through the library before the buffer is released at the
                // end of the using block.
                result = this.library.ReadAnsiString(intent.Pointer);
            }

            return retVal;
        }
    }
}
