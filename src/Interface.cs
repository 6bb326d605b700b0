using System;
using System.Collections.Generic;
using System.Linq;

namespace EvvoVik
{
    /// <summary>
    ///     Class for the GenTL<see cref="Interface" />.
    ///     Represents a generic way to use multiple hardware that provides multiple GenTL devices.
    /// </summary>
    public sealed class Interface : IEventHandling, IDisposable
    {
        // This dictionary contains all devices currently available on this transport layer. From this dictionary the "Devices" List is created.
        internal Dictionary<string, Device> deviceMap;

        /// <summary>
        /// This is null once Dispose has run, and IsApiReleased reports that.
        /// </summary>
        internal GenTlProducer api;

        /// <summary>
        /// This is zero whenever the interface is not open. OpenInternal sets it only on success,
        /// and CloseInternal always resets it.
        /// </summary>
        internal IntPtr handle;

        internal string interfaceId;

        // Link to calling system
        internal System parentSystem;

        /// <summary>
        ///     Creates an instance of <see cref="Interface" />.
        /// </summary>
        internal Interface( string id, System parent, GenTlProducer entryPoints )
        {
            interfaceId = id;
            parentSystem = parent;
            handle = IntPtr.Zero;
            api = entryPoints;
            deviceMap = new Dictionary<string, Device>();
            Devices = new List<Device>();
            FeatureMap = null;
        }

        /// <summary>
        ///     Calls Dispose.
        /// </summary>
        ~Interface( )
        {
            // With false, Dispose(bool) returns at once. The finalizer therefore never closes the
            // interface or touches other managed objects.
            Dispose( false );
        }

        /// <summary>
        ///     Returns a list of devices that are currently available on this transport layer.
        ///     <para>
        ///         To create the most up-to-date list, <see cref="UpdateDevices" /> should be called prior to accessing it.
        ///     </para>
        /// </summary>
        /// <value>
        ///     List of available devices
        /// </value>
        public List<Device> Devices { get; }

        /// <summary>
        ///     Returns a descriptive display name for an interface module.
        /// </summary>
        /// <value>
        ///     <see cref="string" />
        /// </value>
        /// <exception cref="Exception">The method failed.</exception>
        public string DisplayName => GetDisplayName( );

        /// <summary>
        ///     Returns the <see cref="FeatureMap" /> of this interface.
        /// </summary>
        /// <value>
        ///     <see cref="FeatureMap" />
        /// </value>
        public FeatureMap FeatureMap { get; private set; }

        /// <summary>
        ///     Returns an identifier for this interface that is unique within this instance of this producer.
        ///     <para>
        ///         The identifier will at least be unique for the common part of the vendor name in DisplayName and the
        ///         InterfaceID.
        ///     </para>
        /// </summary>
        /// <value>
        ///     <see cref="string" />
        /// </value>
        public string ID => interfaceId;

        /// <summary>
        ///     Returns the current state of the producer interface.
        ///     <para>Retruns true if the interface is open.</para>
        /// </summary>
        /// <value><see cref="bool" /></value>
        public bool IsOpen { get; private set; }

        /// <summary>
        ///     Returns the system this interface belongs to.
        /// </summary>
        public System Parent => parentSystem;

        /// <summary>
        ///     Returns the transport layer type of this interface.
        /// </summary>
        /// <value>
        ///     <see cref="string" />
        /// </value>
        public string TLType => GetCompatibility( );

        /// <summary>
        /// This is true only after an explicit Dispose.
        /// </summary>
        internal bool IsApiReleased => api == null;

        /// <summary>
        ///     Closes a transport layer.
        /// </summary>
        /// <returns><b>true</b> if the transport layer was closed for further use; <b>false</b> otherwise</returns>
        /// <remarks>
        ///     Calling Close on this interface shall mean that the consumer no longer needs the interface and the interface
        ///     may therefore choose to close any hand-shake with accessible devices as well as releasing data structures and
        ///     memory allocations. The consumer may though NOT assume that all devices have been closed by the producer and
        ///     the GenTL Consumer shall ensure that all device modules are properly closed prior to closing the producer
        ///     interface.The producer may NOT release any resources used by a device before the device is closed by the
        ///     consumer. Neither the producer nor the parent system modules may be unloaded from memory until all device
        ///     modules have been closed.
        /// </remarks>
        public bool Close( )
        {
            // Close can be called repeatedly. An interface that is not open counts as closed.
            if ( !IsOpen ) return true;

            // Events are detached before CloseInternal sets FeatureMap to null. HandleEvent
            // dereferences FeatureMap.
            DeRegisterEvents( );

            var returnValue = CloseInternal( );
            // IsOpen is cleared even when closing failed. The handle has already been reset, so a
            // second Close would not retry the native call.
            IsOpen          = false;
            return returnValue;
        }

        /// <summary>
        ///     Deregisters all device-related events for this transport layer
        ///     If called while there are connected and opened devices, and the consumer application itself has devices opened
        ///     too, it will cause all device callbacks to stop for the transport layer specific events, did by this dll
        /// </summary>
        public void DeRegisterEvents( )
        {
            EventManager.UnregisterInterface( this );
        }

        /// <summary>
        ///     Releases all resources used by this <see cref="Interface" />.
        /// </summary>
        public void Dispose( )
        {
            Dispose( true );
            GC.SuppressFinalize( this );
        }

        /// <summary>
        ///     Obsolete, use Open(out ErrorCodeInfo errorCode)
        /// </summary>
        [Obsolete( "xmlTransformation is not supported." )]
        public bool Open( out ErrorCodeInfo errorCode, Func< string, string > xmlTransformation = null )
        {
            // The transformation argument is ignored.
            return Open( out errorCode );
        }

        /// <summary>
        ///     Opens a transport layer so it is accessible through the GenTL consumer.
        /// </summary>
        /// <returns>
        ///     <b>true</b> if the transport layer was successfully opened; <b>false</b> if the method failed
        /// </returns>
        public bool Open( out ErrorCodeInfo errorCode )
        {
            var result = OpenInternal( out var code );
            // This is set on failure too. An exception inside OpenInternal yields ErrorCode.Error.
            errorCode = (ErrorCodeInfo) code;
            // A failed open leaves IsOpen unchanged.
            if ( result ) IsOpen = true;
            return result;
        }

        /// <summary>
        ///     Registers a callback method for a transport layer that is executed when an event (signal)
        ///     is sent to the targeted consumer event with <see cref="Globals.EventRaise" />.
        /// </summary>
        /// <param name="ID">
        ///     Identifier (ID) for this event.
        ///     The transport layer will call methods based on this registration everytime it sends an event with this ID.
        /// </param>
        /// <param name="executionMethod">Callback method.</param>
        public void RegisterCustomEvent( int ID, Action< object, object > executionMethod )
        {
            EventManager.SubscribeInterface( ID, this, executionMethod );
        }

        /// <summary>
        ///     Registers transport layer-specific events.
        /// </summary>
        public void RegisterEvents( )
        {
            EventManager.AttachInterface( this );
        }

        /// <summary>
        ///     Updates the list of available devices on a transport layer.
        ///     After the update, existing device instances must represent the current set of devices
        ///     that are accessible with the default connection settings on the transport layer.
        ///     The modified list contains the list of available devices. If there is no update all
        ///     device list remains unchanged
        /// </summary>
        /// <param name="timeout">
        ///     <para>Time in [ms]</para>
        ///     The timeout parameter specifies the maximum time that the producer can take to
        ///     update the list of all accessible devices.If the timeout with the
        ///     specified value is reached, the UpdateDevices method must retrieve any device that is
        ///     already identified and abort the device update.
        /// </param>
        public void UpdateDevices( ulong timeout )
        {
            // The result is discarded. Failures are only logged, and Devices keeps its previous
            // contents.
            UpdateDevicesInternal( timeout );
        }

        internal void HandleEvent( object sender, object data )
        {
            var    sID      = sender as string;
            byte[] byteData = data   as byte[];
            // Events are ignored unless the sender is a string id and the data is a byte array.
            if ( sID != null && byteData != null ) FeatureMap.DeliverMessage( sID, byteData );
        }

#region Getter

        private string GetDisplayName( )
        {
            try
            {
                ErrorCode ret;
                string    displayName;
                // Failures are logged and yield an empty string. Nothing propagates to the
                // property caller.
                ret = GetInfoInternal( InterfaceInfoCommand.DisplayName, out displayName );
                if ( ret != ErrorCode.None )
                {
                    Globals.LogError( ret, Resources.TLGetInterfaceInfoFunc, Resources.InterfaceGetDisplayNameContext );
                    return string.Empty;
                }
                Globals.LogFormat( string.Format( Resources.InterfaceDisplayNameTemplate, displayName ) );
                return displayName;
            }
            catch ( Exception ex )
            {
                Globals.LogException( ex, Resources.InterfaceGetDisplayNameContext );
                return string.Empty;
            }
        }

        private string GetCompatibility( )
        {
            try
            {
                ErrorCode ret;
                string    compatibility;
                // This follows the same rule as GetDisplayName: on any failure the result is an
                // empty string, not an exception.
                ret = GetInfoInternal( InterfaceInfoCommand.TLType, out compatibility );
                if ( ret != ErrorCode.None )
                {
                    Globals.LogError( ret, Resources.TLGetInterfaceInfoFunc, Resources.InterfaceGetTLTypeContext );
                    return string.Empty;
                }
                Globals.LogFormat( string.Format( Resources.InterfaceTLTypeTemplate, compatibility ) );
                return compatibility;
            }
            catch ( Exception ex )
            {
                Globals.LogException( ex, Resources.InterfaceGetTLTypeContext );
                return string.Empty;
            }
        }

#endregion

#region Open/Close

        private bool CloseInternal( )
        {
            try
            {
                // A zero handle means nothing was opened or it is already closed. The devices are
                // then left untouched.
                if ( handle == IntPtr.Zero ) return true;
                // Devices are disposed before the interface handle is closed, as the Close remarks
                // require device modules to be closed first.
                ClearDevices( );

                Globals.LogMessage( Resources.ClosingInterface + ID );
                // The feature map was built on this handle, so it is disposed before
                // InterfaceClose releases the handle.
                FeatureMap?.Dispose( );
                Globals.LogCall( Resources.IFCloseFunc, handle );
                var res = api.InterfaceClose.Invoke( handle );
                if ( res != ErrorCode.None )
                {
                    Globals.LogError( res, Resources.IFCloseFunc, Resources.InterfaceCloseContext );
                    return false;
                }

                Globals.LogMessage( Resources.InterfaceClosed + ID );
                return true;
            }
            catch ( Exception ex )
            {
                Globals.LogException( ex, Resources.InterfaceCloseContext );
                return false;
            }
            finally
            {
                // The reset runs even after a failed or throwing close, so a stale handle is never
                // reused.
                handle = IntPtr.Zero;
                FeatureMap = null;
            }
        }

        /// <summary>
        ///     Derived from IDisposable
        /// </summary>
        private void Dispose( bool disposing )
        {
            // Only an explicit Dispose closes the interface. Afterwards api is null, and a later
            // Open throws inside OpenInternal and returns false.
            if ( !disposing ) return;
            Close( );
            api = null;
        }

        /// <summary>
        ///     Clears all devices inside <see cref="deviceMap" /> and <see cref="Devices" />.
        /// </summary>
        private void ClearDevices( )
        {
            // This takes the same lock as UpdateDevicesInternal, so disposal and rediscovery
            // cannot interleave.
            lock ( deviceMap )
            {
                foreach ( var d in deviceMap.Values ) d.Dispose( );
                Devices.Clear( );
                deviceMap.Clear( );
            }
        }

        private bool OpenInternal( out ErrorCode ret )
        {
            // The default is failure, so any early exit reports an error.
            ret = ErrorCode.Error;
            try
            {
                Globals.LogMessage( Resources.OpeningInterface + ID );

                var hIF = IntPtr.Zero;

                Globals.LogCall( Resources.TLOpenInterfaceFunc, Parent.handle, ID );
                ret = api.TlOpenInterface.Invoke( Parent.handle, ID, ref hIF );
                if ( ret != ErrorCode.None )
                {
                    Globals.LogError( ret, Resources.TLOpenInterfaceFunc, Resources.InterfaceOpenContext );
                    return false;
                }

                Globals.LogFormat( string.Format( Resources.InterfaceOpenedTemplate, ID, hIF ) );

                // The handle is stored only after a successful open. The cleanup in the catch
                // block can then release it.
                handle = hIF;

                var port = new NodeMap( handle, api );
                FeatureMap = new FeatureMap( port );

                // An empty feature set is only logged; the open still succeeds.
                if ( port?.Constants.Count == 0 )
                    Globals.LogMessage( string.Format( EvvoVik.Properties.Resources.NoFeaturesFound, Resources.InterfaceModule ) );

                Globals.LogMessage( Resources.InterfaceOpened + ID );

                ret = ErrorCode.None;
                return true;
            }
            catch ( Exception ex )
            {
                ret = ErrorCode.Error;
                Globals.LogException( ex, Resources.InterfaceOpenContext );
                // If the exception came before the handle was stored, CloseInternal returns at
                // once.
                CloseInternal( );
                return false;
            }
        }

        /// <summary>
        ///     Discovering the devices from Producer.
        ///     Created <see cref="Device" />-Objects are present in <see cref="Devices" />- List
        /// </summary>
        /// <param name="timeout">searchTime in [ms]</param>
        private bool UpdateDevicesInternal( ulong timeout )
        {
            try
            {
                // The whole refresh runs under the lock, so readers of deviceMap never see a
                // partly updated map.
                lock ( deviceMap )
                {
                    // The producer overwrites this flag. It is only logged, and the list is
                    // rebuilt either way.
                    var devListChanged = (byte) 1;
                    Globals.LogCall( Resources.IFUpdateDeviceListFunc, handle );
                    var res = api.InterfaceUpdateDeviceList.Invoke( handle, ref devListChanged, timeout );
                    if ( res != ErrorCode.None )
                    {
                        Globals.LogError( res, Resources.IFUpdateDeviceListFunc, Resources.InterfaceUpdateDevicesContext );
                        return false;
                    }

                    var devCount = (uint) 0;
                    Globals.LogCall( Resources.IFGetNumDevicesFunc, handle );
                    res = api.InterfaceGetNumDevices.Invoke( handle, ref devCount );
                    if ( res != ErrorCode.None )
                    {
                        Globals.LogError( res, Resources.IFGetNumDevicesFunc, Resources.InterfaceUpdateDevicesContext );
                        return false;
                    }

                    Globals.LogFormat( string.Format( Resources.DevicesFoundTemplate, handle, devCount, devListChanged ) );

                    var tmpDevices = new List< Device >( ); // Temporary list of devices
                    var oldKeys    = new HashSet< string >( );
                    for ( var i = (uint) 0; i < devCount; i++ )
                    {
                        var bufferSize = UIntPtr.Zero;
                        Globals.LogCall( Resources.IFGetDeviceIDFunc, handle, i, 0 );
                        // The first call passes a null buffer only to learn the required size. The
                        // second call fills a buffer of that size.
                        res = api.InterfaceGetDeviceId.Invoke( handle, i, IntPtr.Zero, ref bufferSize );
                        if ( res != ErrorCode.None )
                        {
                            Globals.LogError( res, Resources.IFGetDeviceIDFunc, Resources.InterfaceUpdateDevicesContext );
                            return false;
                        }

                        string _idBuffer;
                        Device device;
                        using ( var memoryDevID = new NativeBuffer( bufferSize ) )
                        {
                            Globals.LogCall(
                                Resources.IFGetDeviceIDFunc,
                                handle,
                                i
                            );
                            res =
                                api.InterfaceGetDeviceId.Invoke( handle, i, memoryDevID.Pointer, ref bufferSize );
                            if ( res != ErrorCode.None )
                            {
                                Globals.LogError( res, Resources.IFGetDeviceIDFunc, Resources.InterfaceUpdateDevicesContext );
                                return false;
                            }

                            _idBuffer = api.ReadAnsiString( memoryDevID.Pointer );
                        }

                        Globals.LogFormat( string.Format( Resources.DeviceIdTemplate, i, _idBuffer ) );

                        // Device was already discovered before
                        if ( deviceMap.TryGetValue( _idBuffer, out device ) &&
                             !device.IsReleased )
                        {
                            tmpDevices.Add( device );
                            oldKeys.Add( _idBuffer );
                            continue;
                        }

                        // Unknown ids, and ids whose previous instance was released, get a new
                        // Device that replaces the map entry.
                        var dev = new Device( _idBuffer, this, api );
                        tmpDevices.Add( dev );
                        deviceMap[ _idBuffer ] = dev;
                        oldKeys.Add( _idBuffer );
                    }

                    // Delete lost device from deviceMap
                    foreach ( var key in deviceMap.Keys.ToArray( ) )
                    {
                        if ( oldKeys.Contains( key ) )
                            continue;
                        var device = deviceMap[ key ];
                        // A vanished device that is still open stays in deviceMap but is left out
                        // of Devices.
                        if ( device.IsOpen )
                            continue;
                        device.Dispose( );
                        deviceMap.Remove( key );
                    }

                    // The list object itself is kept, so references obtained from Devices see the
                    // new contents in producer order.
                    Devices.Clear( );
                    Devices.InsertRange( 0, tmpDevices );

                    return true;
                }
            }
            catch ( Exception ex )
            {
                Globals.LogException( ex, Resources.InterfaceUpdateDevicesContext );
                return false;
            }
        }

        /// <summary>
        /// This uses the same size-query-then-read pattern as device ids. value stays empty on any
        /// error code.
        /// </summary>
        private ErrorCode GetInfoInternal( InterfaceInfoCommand cmd, out string value )
        {
            value = string.Empty;
            var       dataType   = default( AccessMode );
            var       bufferSize = UIntPtr.Zero;
            ErrorCode ret;
            Globals.LogCall( Resources.TLGetInterfaceInfoFunc, parentSystem.handle, interfaceId, EnumTextExtensions.ToInterfaceInfoText( cmd ), 0 );
            ret = api.TlGetInterfaceInfo.Invoke( parentSystem.handle, interfaceId, cmd, ref dataType, IntPtr.Zero, ref bufferSize );
            if ( ret != ErrorCode.None ) return ret;
            using ( var buffer = new NativeBuffer( bufferSize ) )
            {
                Globals.LogCall( Resources.TLGetInterfaceInfoFunc, parentSystem.handle, interfaceId, EnumTextExtensions.ToInterfaceInfoText( cmd ) );
                ret = api.TlGetInterfaceInfo.Invoke( parentSystem.handle, interfaceId, cmd, ref dataType, buffer.Pointer, ref bufferSize );
                if ( ret != ErrorCode.None ) return ret;
                value = api.ReadAnsiString( buffer.Pointer );
            }

            return ret;
        }

#endregion
    }
}
