/*
 * Wraps one native device opened through the producer's function table and exposes its info
 * strings, its local and remote feature maps and its data streams. Open asks the parent interface
 * to open the device by ID and stores the handle. It then enumerates data streams and builds the
 * local feature map from that handle. Finally it fetches the remote port handle and builds the
 * remote feature map from it. Close deregisters events and tears all of this down, and Dispose
 * closes the device and then drops the producer reference. Info properties query the parent
 * interface by device ID on each read, except DisplayName, which is cached while the device is
 * open.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace EvvoVik
{
    /// <summary>
    /// Cleanup runs only through Close or an explicit Dispose; the finalizer path performs none.
    /// </summary>
    public sealed class Device
        : IEventHandling, IDisposable
    {
        #region Private fields

        /// <summary>
        /// Identifier passed to the parent interface both when opening the device and on every info
        /// query; ID returns it.
        /// </summary>
        internal readonly string DeviceId;
        internal readonly Interface ParentInterface;
        /// <summary>
        /// Function table used for every native call; Dispose(true) sets it to null, and IsReleased
        /// tests exactly that.
        /// </summary>
        internal GenTlProducer Functions;
        /// <summary>
        /// Native device handle, nonzero only between a successful InterfaceOpenDevice and the next
        /// CloseDevice; CloseDevice treats zero as already closed.
        /// </summary>
        internal IntPtr Handle;
        /// <summary>
        /// Port handle obtained from DeviceGetPort during open; the remote feature map is built
        /// from it and it is reset to zero on close.
        /// </summary>
        internal IntPtr RemoteHandle;
        /// <summary>
        /// Display name captured once at open and returned by DisplayName while open, so the getter
        /// skips a native query per read.
        /// </summary>
        private string cachedDisplayName;
        private readonly List<DataStream> dataStreams;
        /// <summary>
        /// Local feature map, built from Handle during open and disposed and nulled on close.
        /// </summary>
        private FeatureMap featureMap;
        private readonly bool isAcquisitionStarted;
        private bool isOpen;
        private FeatureMap remoteFeatureMap;

        #endregion

        #region Constructor and finalizer

        internal Device(String deviceID, Interface containingInterface, GenTlProducer producer)
        {
            this.DeviceId = deviceID;
            this.ParentInterface = containingInterface;
            this.Functions = producer;
            this.Handle = IntPtr.Zero;
            this.RemoteHandle = IntPtr.Zero;
            this.cachedDisplayName = null;
            this.dataStreams = new List<DataStream>();
            this.FeatureMap = null;
            this.isAcquisitionStarted = false;
            this.IsOpen = false;
        }

        ~Device()
        {
            this.Dispose(false);
        }

        #endregion

        #region Public interface

        // Interface

        // Properties
        public DeviceAccessStatusInfo AccessStatus
        {
            // Casts the raw integer; on a query error or exception ReadAccessStatus yields 0, so
            // callers get the enum value for 0 rather than an exception.
            get { return (DeviceAccessStatusInfo)this.ReadAccessStatus(); }
        }

        public List<DataStream> DataStreams
        {
            // Returns the internal list itself, not a copy, so changes made by a caller alter the
            // streams that CloseDevice disposes.
            get { return this.dataStreams; }
        }

        public String DisplayName
        {
            get
            {
                // While open, the value cached by Open is returned; when closed, each read goes to
                // the parent interface and yields an empty string on failure.
                if (this.IsOpen)
                {
                    return this.cachedDisplayName;
                }

                return this.ReadDisplayName();
            }
        }

        public FeatureMap FeatureMap
        {
            get { return this.featureMap; }
            private set { this.featureMap = value; }
        }

        /// <summary>
        /// ID du device
        /// </summary>
        public String ID
        {
            get { return this.DeviceId; }
        }

        public Boolean IsAcquisitionStarted
        {
            get { return this.isAcquisitionStarted; }
        }

        public Boolean IsOpen
        {
            get { return this.isOpen; }
            private set { this.isOpen = value; }
        }

        public String Model
        {
            get { return this.ReadModel(); }
        }

        public Interface Parent
        {
            get { return this.ParentInterface; }
        }

        public FeatureMap RemoteFeatureMap
        {
            get { return this.remoteFeatureMap; }
            private set { this.remoteFeatureMap = value; }
        }

        public String SerialNumber
        {
            get { return this.ReadSerialNumber(); }
        }

        public String Type
        {
            get { return this.ReadTlType(); }
        }

        public String UserDefinedName
        {
            get { return this.ReadUserDefinedName(); }
        }

        public String Vendor
        {
            get { return this.ReadVendor(); }
        }

        public String Version
        {
            get { return this.ReadVersion(); }
        }

        // Methods
        public Boolean Close()
        {
            if (!this.IsOpen)
            {
                // Closing a device that is not open does nothing and reports success.
                return true;
            }

            // Event deregistration runs before the native close, while the feature maps that the
            // delivery methods write to still exist.
            this.DeRegisterEvents();
            Boolean closed = this.CloseDevice();
            // IsOpen is cleared even when CloseDevice reports failure, because its finally block
            // has already zeroed both handles and nulled both feature maps.
            this.IsOpen = false;
            return closed;
        }

        /// <summary>
        /// Desenregistre les evenements d'un deviec
        /// </summary>
        public void DeRegisterEvents()
        {
            EventManager.UnregisterDevice(this);
        }

        public void Dispose()
        {
            this.Dispose(true);
            // Finalization is suppressed since the device has just been closed; the finalizer path
            // would do no cleanup anyway.
            GC.SuppressFinalize(this);
        }

        [Obsolete("xmlTransformation is not supported.")]
        public Boolean Open(DeviceAccessModeInfo accessMode, out ErrorCodeInfo errorCode, Func<String, String> xmlTransformation = null, Func<String, String> xmlTransformationRemoteDevice = null)
        {
            // Both transformation delegates are ignored, so this overload behaves exactly like the
            // two-argument Open.
            return this.Open(accessMode, out errorCode);
        }

        public Boolean Open(DeviceAccessModeInfo accessMode, out ErrorCodeInfo errorCode)
        {
            ErrorCode result;
            Boolean opened = this.OpenDevice(accessMode, out result);
            // The native code is passed out on success too, where OpenDevice sets it to None.
            errorCode = (ErrorCodeInfo)result;
            if (opened)
            {
                this.IsOpen = true;
                // The cache is filled right after IsOpen becomes true; from then on DisplayName
                // returns this value instead of querying.
                this.cachedDisplayName = this.ReadDisplayName();
            }

            return opened;
        }

        /// <summary>
        /// Fonction d'enregistrement d'un evenement
        /// </summary>
        /// <param name="ID">Nom de l'evenement</param>
        /// <param name="executionMethod">Methode a executer</param>
        public void RegisterCustomEvent(Int32 ID, Action<Object, Object> executionMethod)
        {
            // Forwards the numeric event ID, this device and the callback to the event manager,
            // which holds the subscription.
            EventManager.SubscribeDevice(ID, this, executionMethod);
        }

        /// <summary>
        /// Enregistre l'evenement pour utilisation dans le EventManager
        /// </summary>
        public void RegisterEvents()
        {
            EventManager.AttachDevice(this);
        }

        // Internal
        internal Boolean IsReleased
        {
            // True only after Dispose(true) has dropped the producer reference; Close alone leaves
            // it false.
            get { return this.Functions == null; }
        }

        #endregion

        #region Internal interface

        internal void DeliverLocalMessage(Object eventID, Object payload)
        {
            // A message is applied only when the ID is a string and the payload is a byte array;
            // any other combination is dropped without logging. Delivery relies on FeatureMap,
            // which is null while the device is not open.
            if (eventID is String eventName)
            {
                if (payload is Byte[] payloadBytes)
                {
                    this.FeatureMap.DeliverMessage(eventName, payloadBytes);
                }
            }
        }

        internal void DeliverRemoteMessage(Object eventID, Object payload)
        {
            if (eventID is String eventName)
            {
                if (payload is Byte[] payloadBytes)
                {
                    // Same filtering as DeliverLocalMessage, but it targets the remote feature
                    // map, which exists only while the device is open.
                    this.RemoteFeatureMap.DeliverMessage(eventName, payloadBytes);
                }
            }
        }

        /// <summary>
        /// Applies a value change to a remote feature by name, parsing the text form by the
        /// feature's type. Names not in the map are ignored. Feature types other than integer,
        /// float, boolean, string and enumeration are also ignored.
        /// </summary>
        internal void SetRemoteFeatureValue(Object name, Object value)
        {
            try
            {
                String strfeatureName = Convert.ToString(name);
                String strValue = Convert.ToString(value);
                Globals.LogMessage(StringDecoder.Decode("", 60129) + strfeatureName + StringDecoder.Decode("", 58842) + strValue + StringDecoder.Decode("", 63481));
                if (this.RemoteFeatureMap.Contains(strfeatureName))
                {
                    BaseFeature bf = this.RemoteFeatureMap[strfeatureName];

                    if (bf is IntegerFeature Intfeature)
                    {
                        // Parsing uses the invariant culture, so "1.5" is read as one and a half
                        // for a float feature whatever the current culture. The same "1.5" for an
                        // integer feature throws a FormatException, which the catch below logs.
                        Intfeature.SetValue(Convert.ToInt64(strValue, NumberFormatInfo.InvariantInfo), false);
                    }
                    else if (bf is FloatFeature Floatfeature)
                    {
                        Floatfeature.SetValue(Convert.ToDouble(strValue, NumberFormatInfo.InvariantInfo), false);
                    }
                    else if (bf is BooleanFeature Boolfeature)
                    {
                        // Convert.ToBoolean on a string accepts only "True" or "False", ignoring
                        // case and surrounding white space; "1" raises a FormatException that the
                        // catch logs.
                        Boolfeature.SetValue(Convert.ToBoolean(strValue, NumberFormatInfo.InvariantInfo), false);
                    }
                    else if (bf is StringFeature Strfeature)
                    {
                        Strfeature.SetValue(strValue, false);
                    }
                    else if (bf is EnumerationFeature ef)
                    {
                        ef.SetValue(strValue, false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including parse errors and an absent remote map, is logged and
                // swallowed, so the caller never sees an exception.
                Globals.LogMessage(StringDecoder.Decode("", 63311) + ex.Message);
            }
        }

        internal void InvalidateRemoteFeature(Object name, Object value)
        {
            try
            {
                String strfeatureName = Convert.ToString(name);
                Globals.LogMessage(StringDecoder.Decode("", 58665) + strfeatureName + StringDecoder.Decode("", 63709));
                // Only features present in the remote map are invalidated; unknown names are
                // skipped silently.
                if (this.RemoteFeatureMap.Contains(strfeatureName))
                {
                    this.RemoteFeatureMap[strfeatureName].Invalidate();
                }
            }
            catch (Exception ex)
            {
                Globals.LogMessage(StringDecoder.Decode("", 61885) + ex.Message);
            }
        }

        #endregion

        //
        // Private implementation
        //
        #region Private implementation

        private Int32 ReadAccessStatus()
        {
            try
            {
                Int32 accessStatus;
                // Fixed-size query: the value is written straight into an Int32 local, so no
                // size-then-fill round trip is needed as it is for strings.
                ErrorCode result = this.QueryInfoValue<Int32>(DeviceInfoCommand.AccessStatus, out accessStatus);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 61482), StringDecoder.Decode("", 58999));
                    // A return of 0 therefore covers both a reported status of 0 and a failed or
                    // thrown query.
                    return 0;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 57804), accessStatus));
                return accessStatus;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 58999));
                return 0;
            }
        }

        private String ReadDisplayName()
        {
            try
            {
                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.DisplayName, out String strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 57493), StringDecoder.Decode("", 59484));
                    // Failures yield an empty string rather than null or an exception; the model,
                    // serial number, transport type, vendor, user name and version reads below
                    // follow the same pattern.
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 60244), strDisplayName));
                return strDisplayName;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 59484));
                return String.Empty;
            }
        }

        private String ReadModel()
        {
            try
            {
                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.Model, out String strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 61905), StringDecoder.Decode("", 62545));
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 59684), strDisplayName));
                return strDisplayName;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 62545));
                return String.Empty;
            }
        }

        private String ReadSerialNumber()
        {
            try
            {
                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.SerialNumber, out String strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 59224), StringDecoder.Decode("", 58656));
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 61716), strDisplayName));
                return strDisplayName;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 58656));
                return String.Empty;
            }
        }

        private String ReadTlType()
        {
            try
            {
                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.TlType, out String strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 61576), StringDecoder.Decode("", 61647));
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 59286), strDisplayName));
                return strDisplayName;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 61647));
                return String.Empty;
            }
        }

        private String ReadUserDefinedName()
        {
            String strDisplayName;
            try
            {
                // The value is gated on the parent system's version: a major below 1, or major 1
                // with a minor below 4, returns empty without querying the device. For example,
                // 1.3 returns empty, while 1.4 and 2.0 go on to the query.
                UInt32 ullComponentCount = this.ParentInterface.parentSystem.ReadMajorVersion();
                UInt32 ullComponentMinorVersion = this.ParentInterface.parentSystem.ReadMinorVersion();
                if (ullComponentCount < 1 || (ullComponentCount == 1 && ullComponentMinorVersion < 4))
                {
                    return String.Empty;
                }

                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.UserDefinedName, out strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 59582), StringDecoder.Decode("", 62223));
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 57510), strDisplayName));
                return strDisplayName;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, StringDecoder.Decode("", 62223));
                return String.Empty;
            }
        }

        private String ReadVendor()
        {
            try
            {
                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.Vendor, out String strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 62642), StringDecoder.Decode("", 60794));
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 61456), strDisplayName));
                return strDisplayName;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 60794));
                return String.Empty;
            }
        }

        private String ReadVersion()
        {
            String strDisplayName;
            try
            {
                // Same version gate as ReadUserDefinedName: 1.3 yields empty, 1.4 and later are
                // queried.
                UInt32 ullComponentCount = this.ParentInterface.parentSystem.ReadMajorVersion();
                UInt32 ullComponentMinorVersion = this.ParentInterface.parentSystem.ReadMinorVersion();
                if (ullComponentCount < 1 || (ullComponentCount == 1 && ullComponentMinorVersion < 4))
                {
                    return String.Empty;
                }

                ErrorCode result = this.ReadInfoString(DeviceInfoCommand.Version, out strDisplayName);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 57401), StringDecoder.Decode("", 60220));
                    return String.Empty;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 62391), strDisplayName));
                return strDisplayName;
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 60220));
                return String.Empty;
            }
        }

        private Boolean CloseDevice()
        {
            try
            {
                // A zero handle means nothing is open, so this returns true; the finally block
                // still runs and nulls the maps and handles.
                if (this.Handle == IntPtr.Zero)
                {
                    return true;
                }

                // Streams are disposed before the feature maps and the native close; the list
                // itself is not cleared here, and the next EnumerateDataStreams clears it.
                this.DisposeDataStreams();
                Globals.LogMessage(StringDecoder.Decode("", 62461) + this.DeviceId);
                // Null-conditional calls let this run after a partly completed open, where one or
                // both maps may not exist yet.
                this.RemoteFeatureMap?.Dispose();

                this.FeatureMap?.Dispose();

                Globals.LogCall(StringDecoder.Decode("", 57669), new Object[] { this.Handle });
                // The native close is reached only after the streams and maps tied to the handle
                // have been disposed.
                ErrorCode result = this.Functions.DeviceClose(this.Handle);
                if (result != ErrorCode.None)
                {
                    Globals.LogError(result, StringDecoder.Decode("", 61644), StringDecoder.Decode("", 60902));
                    return false;
                }

                Globals.LogMessage(StringDecoder.Decode("", 60374) + this.DeviceId);
                return true;
            }
            catch (Exception ex)
            {
                Globals.LogException(ex, StringDecoder.Decode("", 60902));
                return false;
            }
            finally
            {
                // Runs on every path, including native failure and exceptions, so after any close
                // attempt the device holds no handles or maps and a later close returns early.
                this.RemoteFeatureMap = null;
                this.FeatureMap = null;
                this.RemoteHandle = IntPtr.Zero;
                this.Handle = IntPtr.Zero;
            }
        }

        private void Dispose(Boolean disposing)
        {
            // Only an explicit Dispose closes the device; the finalizer path does nothing, so the
            // garbage collector never closes an undisposed device.
            if (disposing)
            {
                this.Close();
                this.Functions = null;
            }
        }

        private void DisposeDataStreams()
        {
            foreach (DataStream ds in this.DataStreams)
            {
                ds.Dispose();
            }
        }

        private void EnumerateDataStreams()
        {
            try
            {
                // The list is cleared first, so a reopen replaces the earlier stream objects
                // instead of appending to them. If an error occurs part way, the streams found so
                // far stay in the list.
                this.DataStreams.Clear();
                UInt32 numStreams = 0;
                Globals.LogCall(StringDecoder.Decode("", 60137), new Object[] { this.Handle });
                ErrorCode result_error = this.Functions.DeviceGetNumDataStreams(this.Handle, ref numStreams);
                if (result_error != ErrorCode.None)
                {
                    Globals.LogError(result_error, StringDecoder.Decode("", 60607), StringDecoder.Decode("", 61610));
                    return;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 60687), this.Handle, numStreams));

                for (UInt32 index = 0; index < numStreams; index++)
                {
                    UIntPtr sizeStreamID = UIntPtr.Zero;
                    Globals.LogCall(StringDecoder.Decode("", 59510), new Object[] { this.Handle, index, 0 });
                    // The first call passes a null buffer and only reports the ID size; the second
                    // call fills a buffer of that size.
                    result_error = this.Functions.DeviceGetDataStreamId(this.Handle, index, IntPtr.Zero, ref sizeStreamID);
                    if (result_error != ErrorCode.None)
                    {
                        Globals.LogError(result_error, StringDecoder.Decode("", 61625), StringDecoder.Decode("", 61610));
                        return;
                    }

                    Globals.LogCall(StringDecoder.Decode("", 59510), new Object[] { this.Handle, index });
                    String strStreamId;
                    using (NativeBuffer streamIdBuffer = new NativeBuffer(sizeStreamID))
                    {
                        result_error = this.Functions.DeviceGetDataStreamId(this.Handle, index, streamIdBuffer.Pointer, ref sizeStreamID);
                        if (result_error != ErrorCode.None)
                        {
                            Globals.LogError(result_error, StringDecoder.Decode("", 61625), StringDecoder.Decode("", 61610));
                            return;
                        }

                        // The buffer is read as a null-terminated ANSI string before the using
                        // block frees it.
                        strStreamId = this.Functions.ReadAnsiString(streamIdBuffer.Pointer);
                    }

                    Globals.LogMessage(String.Format(StringDecoder.Decode("", 57810), index, strStreamId));
                    // Each stream gets this device as parent and the same producer; streams are
                    // created but not opened here.
                    DataStream datStream = new DataStream(strStreamId, this, this.Functions);
                    this.DataStreams.Add(datStream);
                }
            }
            catch (Exception egx)
            {
                Globals.LogException(egx, StringDecoder.Decode("", 61279));
            }
        }

        private Boolean OpenDevice(DeviceAccessModeInfo accessMode, out ErrorCode errorCode)
        {
            // Starts as Error so every early exit reports failure unless a later native call
            // overwrites it.
            errorCode = ErrorCode.Error;

            try
            {
                Globals.LogMessage(StringDecoder.Decode("", 62524) + this.DeviceId);
                IntPtr Sp_apNewDevice = IntPtr.Zero;
                // The public access mode is cast directly to the native enum, so their numeric
                // values must match.
                NodeSetValue nativeAccessMode = (NodeSetValue)accessMode;

                Globals.LogCall(StringDecoder.Decode("", 58669), new Object[]
                {
                    this.ParentInterface.handle,
                    this.DeviceId,
                    EnumTextExtensions.ToDeviceAccessText(nativeAccessMode)
                });

                errorCode = this.Functions.InterfaceOpenDevice(this.ParentInterface.handle, this.DeviceId, nativeAccessMode, ref Sp_apNewDevice);
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, StringDecoder.Decode("", 61872), StringDecoder.Decode("", 60989));
                    return false;
                }

                Globals.LogMessage(String.Format(StringDecoder.Decode("", 59426), this.DeviceId, Sp_apNewDevice));
                // The handle is stored before enumeration and node map creation, because both read
                // it from this field.
                this.Handle = Sp_apNewDevice;
                this.EnumerateDataStreams();
                // A 10 ms pause comes before the local node map is built; the remote map gets the
                // same pause below.
                Thread.Sleep(10);
                NodeMap f = new NodeMap(this.Handle, this.Functions);

                // An empty constant set is only logged; the feature map is still created and the
                // open continues.
                if (f?.Constants.Count == 0)
                {
                    Globals.LogMessage(String.Format(Properties.Resources.NoFeaturesFound, StringDecoder.Decode("", 63309)));
                }

                this.FeatureMap = new FeatureMap(f);

                // The default enumeration entry is selected only when the transport type equals
                // one specific value; other types keep the entry the device reports.
                if (this.ReadTlType() == StringDecoder.Decode("", 57408))
                {
                    this.SelectDefaultEnumerationEntry();
                }

                IntPtr Sp_apRemoteDevice = IntPtr.Zero;
                Globals.LogCall(StringDecoder.Decode("", 58269), new Object[] { this.Handle });
                // The remote port is requested through the device handle that was just opened.
                errorCode = this.Functions.DeviceGetPort(this.Handle, ref Sp_apRemoteDevice);
                if (errorCode != ErrorCode.None)
                {
                    Globals.LogError(errorCode, StringDecoder.Decode("", 62574), StringDecoder.Decode("", 60989));
                    // On port failure the device is closed again, which disposes the streams and
                    // local map just created and zeroes Handle. IsOpen stays false, because Open
                    // sets it only on success.
                    this.CloseDevice();
                    return false;
                }

                this.RemoteHandle = Sp_apRemoteDevice;
                Thread.Sleep(10);
                NodeMap f2 = new NodeMap(this.RemoteHandle, this.Functions);

                if (f2?.Constants.Count == 0)
                {
                    Globals.LogMessage(String.Format(Properties.Resources.NoFeaturesFound, StringDecoder.Decode("", 62522)));
                }

                this.RemoteFeatureMap = new FeatureMap(f2);
                Globals.LogMessage(StringDecoder.Decode("", 61909) + this.DeviceId);
                errorCode = ErrorCode.None;
                return true;
            }
            catch (Exception egx)
            {
                errorCode = ErrorCode.Error;
                Globals.LogException(egx, StringDecoder.Decode("", 60989));
                // Exceptions take the same cleanup path; CloseDevice copes with either map being
                // absent.
                this.CloseDevice();
                return false;
            }
        }

        private void SelectDefaultEnumerationEntry()
        {
            EnumerationFeature ef;
            // The as-cast yields null when the named feature is not an enumeration, which ends the
            // method without logging.
            ef = this.FeatureMap[StringDecoder.Decode("", 59763)] as EnumerationFeature;

            if (ef == null)
            {
                return;
            }

            Globals.LogMessage(String.Format(StringDecoder.Decode("", 58352), StringDecoder.Decode("", 60049)));
            try
            {
                // A false return and an exception from SetValue are logged the same way, and
                // neither stops the open.
                if (!ef.SetValue(StringDecoder.Decode("", 60049), false))
                {
                    Globals.LogMessage(String.Format(Properties.Resources.CannotSelectEntry, StringDecoder.Decode("", 60049)));
                }
            }
            catch
            {
                Globals.LogMessage(String.Format(Properties.Resources.CannotSelectEntry, StringDecoder.Decode("", 60049)));
            }
        }

        private unsafe ErrorCode QueryInfoValue<T>(DeviceInfoCommand command, out T result) where T : unmanaged
        {
            AccessMode byIsType = AccessMode.Unknown;

            // The size passed in is the byte size of T, for example 4 for Int32. The producer
            // writes into the address of a stack local, which the unmanaged constraint allows.
            UIntPtr Sp_sizelInfoSize = (UIntPtr)sizeof(T);
            T item;
            item = default(T);
            T* ptrValue = &item;

            Globals.LogCall(StringDecoder.Decode("", 63431), new Object[]
            {
                this.ParentInterface.handle,
                this.DeviceId,
                EnumTextExtensions.ToDeviceInfoText(command)
            });

            ErrorCode errorCode = this.Functions.InterfaceGetDeviceInfo(this.ParentInterface.handle, this.DeviceId, command, ref byIsType, (IntPtr)ptrValue, ref Sp_sizelInfoSize);
            // The local is copied out even when the call fails, so on error result holds whatever
            // the producer wrote, or default(T).
            result = item;

            return errorCode;
        }

        private ErrorCode QueryInfoText(DeviceInfoCommand command, out String result)
        {
            result = String.Empty;
            AccessMode byIsType = AccessMode.Unknown;
            UIntPtr Sp_sizelInfoSize = UIntPtr.Zero;

            Globals.LogCall(StringDecoder.Decode("", 57523), new Object[]
            {
                this.ParentInterface.handle,
                this.DeviceId,
                EnumTextExtensions.ToDeviceInfoText(command),
                IntPtr.Zero
            });

            // The first call passes a null buffer so the producer reports only the required size
            // in Sp_sizelInfoSize.
            ErrorCode errorCode = this.Functions.InterfaceGetDeviceInfo(this.ParentInterface.handle, this.DeviceId, command, ref byIsType, IntPtr.Zero, ref Sp_sizelInfoSize);
            if (errorCode != ErrorCode.None)
            {
                return errorCode;
            }

            // The buffer is sized exactly as reported, and the same size variable is passed back
            // so the producer knows its capacity.
            using (NativeBuffer infoBuffer = new NativeBuffer(Sp_sizelInfoSize))
            {
                Globals.LogCall(StringDecoder.Decode("", 57523), new Object[]
                {
                    this.ParentInterface.handle,
                    this.DeviceId,
                    EnumTextExtensions.ToDeviceInfoText(command)
                });

                errorCode = this.Functions.InterfaceGetDeviceInfo(this.ParentInterface.handle, this.DeviceId, command, ref byIsType, infoBuffer.Pointer, ref Sp_sizelInfoSize);

                if (errorCode != ErrorCode.None)
                {
                    return errorCode;
                }

                // The string is read before the using block frees the native buffer; on any error
                // result stays an empty string.
                result = this.Functions.ReadAnsiString(infoBuffer.Pointer);
                return errorCode;
            }
        }

        private ErrorCode ReadInfoString(DeviceInfoCommand command, out String result)
        {
            // Every info string read in this class goes through this single path.
            return this.QueryInfoText(command, out result);
        }

        #endregion
    }
}
