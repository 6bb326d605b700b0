/*
 * Mirrors the GenTL producer C interface for managed code: the GC_ERROR codes, the info command
 * and flag enums that each call takes, two structs a producer fills, and one Cdecl delegate type
 * per exported function. Every delegate returns an ErrorCode. Each info query passes a command,
 * receives the data type through a ref AccessMode and passes the buffer size in and out through a
 * ref UIntPtr. Handles are plain IntPtr values, so nothing at compile time stops a device handle
 * from going where a stream handle belongs.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// GenTL error codes (GC_ERROR): GC_ERR_SUCCESS, and GC_ERR_ERROR (-1001) to GC_ERR_AMBIGUOUS (-1023).
/// </summary>
internal enum ErrorCode
{
    /// <summary>
    /// Only None is zero. The failures run without gaps from -1001 down to -1023, one per step, so
    /// Ambiguous is 22 below Error.
    /// </summary>
    None = 0,
    Error = -1001,
    NotInitialized = -1002,
    NotImplemented = -1003,
    ResourceInUse = -1004,
    AccessDenied = -1005,
    InvalidHandle = -1006,
    InvalidId = -1007,
    NoData = -1008,
    InvalidParameter = -1009,
    Io = -1010,
    Timeout = -1011,
    Abort = -1012,
    InvalidBuffer = -1013,
    NotAvailable = -1014,
    InvalidAddress = -1015,
    BufferTooSmall = -1016,
    InvalidIndex = -1017,
    ParsingChunkData = -1018,
    InvalidValue = -1019,
    ResourceExhausted = -1020,
    OutOfMemory = -1021,
    Busy = -1022,
    Ambiguous = -1023
}

/// <summary>
/// GenTL INFO_DATATYPE.
/// </summary>
internal enum AccessMode
{
    /// <summary>
    /// Every info delegate below takes this by ref, so the producer reports the data type of what
    /// it wrote to the buffer.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7,
    Value9 = 8, Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 13, Value15 = 14,
    INFO_DATATYPE_UNKNOWN = 0, INFO_DATATYPE_STRING = 1, INFO_DATATYPE_STRINGLIST = 2, INFO_DATATYPE_INT16 = 3,
    INFO_DATATYPE_UINT16 = 4, INFO_DATATYPE_INT32 = 5, INFO_DATATYPE_UINT32 = 6, INFO_DATATYPE_INT64 = 7,
    INFO_DATATYPE_UINT64 = 8, INFO_DATATYPE_FLOAT64 = 9, INFO_DATATYPE_PTR = 10, INFO_DATATYPE_BOOL8 = 11,
    INFO_DATATYPE_SIZET = 12, INFO_DATATYPE_BUFFER = 13, INFO_DATATYPE_PTRDIFF = 14,
    /// <summary>
    /// These aliases share numbers with the INFO_DATATYPE names: Unknown is 0, String is 1, and Raw
    /// is 13, the same as INFO_DATATYPE_BUFFER.
    /// </summary>
    Unknown = 0, String = 1, Raw = 13
}

/// <summary>
/// GenTL STREAM_INFO_CMD.
/// </summary>
internal enum InfoCommand
{
    /// <summary>
    /// Commands for PDSGetInfo; the Value members cover 0 to 15 plus a single value at 1000.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 13, Value15 = 14, Value16 = 15, Value17 = 1000,
    DS_INFO_NUM_DELIVERED_BUFFERS = 1, DS_INFO_NUM_LOST_FRAMES = 2, DS_INFO_NUM_ANNOUNCED_BUFFERS = 3,
    DS_INFO_NUM_QUEUED_BUFFERS = 4, DS_INFO_NUM_AWAIT_DELIVERY_BUFFERS = 5, DS_INFO_NUM_STARTED_FRAMES = 6,
    DS_INFO_DEFINED_PAYLOADSIZE = 7, DS_INFO_IS_GRABBING = 8, DS_INFO_DEFINES_PAYLOADSIZE = 9, DS_INFO_TLTYPE = 10,
    DS_INFO_BUFFER_COUNT_MIN = 12
}

/// <summary>
/// GenTL TL_INFO_CMD.
/// </summary>
internal enum InfoCommand2
{
    /// <summary>
    /// Commands for PGCGetInfo, which queries the producer as a whole and takes no handle.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 1000,
    /// <summary>
    /// CHAR_ENCODING reports one of the encodings that CharEncoding lists, and TL_MAJOR_VERSION
    /// with TL_MINOR_VERSION give the GenTL version the producer implements.
    /// </summary>
    ID = 0, VENDOR = 1, MODEL = 2, VERSION = 3, TLTYPE = 4, PATHNAME = 6, DISPLAYNAME = 7, CHAR_ENCODING = 8,
    TL_MAJOR_VERSION = 9, TL_MINOR_VERSION = 10
}

/// <summary>
/// GenTL BUFFER_INFO_CMD.
/// </summary>
internal enum InfoCommand3
{
    /// <summary>
    /// Commands for PDSGetBufferInfo, asked per buffer handle on a stream.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 13, Value15 = 14, Value16 = 15, Value17 = 16,
    Value18 = 17, Value19 = 18, Value20 = 19, Value21 = 20, Value22 = 21, Value23 = 22, Value24 = 23, Value25 = 24,
    Value26 = 25, Value27 = 26, Value28 = 27, Value29 = 28, Value30 = 29, Value31 = 30, Value32 = 31, Value33 = 1000,
    /// <summary>
    /// Base gives the address of the buffer memory and SizeFilled the bytes the producer wrote,
    /// which can be less than Size.
    /// </summary>
    Base = 0, Size = 1, Timestamp = 3, IsQueued = 5, IsAcquiring = 6, IsIncomplete = 7, SizeFilled = 9, Width = 10,
    Height = 11, XOffset = 12, YOffset = 13, FrameId = 16, PayloadType = 19, PixelFormat = 20,
    PixelFormatNamespace = 21, ContainsChunkData = 30
}

/// <summary>
/// GenTL BUFFER_PART_INFO_CMD.
/// </summary>
internal enum PartInfoCommand
{
    /// <summary>
    /// Commands for PDSGetBufferPartInfo; the part index passed with them runs from 0 to one below
    /// the count from PDSGetNumBufferParts.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 13, Value15 = 1000,
    Base = 0, DataSize = 1, DataType = 2, DataFormat = 3, DataFormatNamespace = 4, Width = 5, Height = 6,
    XOffset = 7, YOffset = 8, SourceId = 10, RegionId = 12, DataPurposeId = 13
}

/// <summary>
/// GenTL PORT_INFO_CMD.
/// </summary>
internal enum Level
{
    /// <summary>
    /// Commands for PGCGetPortInfo; PortName is the only named member besides the Value ones.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 12, Value14 = 1000,
    PortName = 12
}

/// <summary>
/// GenTL URL_INFO_CMD.
/// </summary>
internal enum Phase
{
    /// <summary>
    /// Commands for PGCGetPortURLInfo, whose URL index runs from 0 to one below the count from
    /// PGCGetNumPortURLs.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 1000,
    Url = 0
}

/// <summary>
/// GenTL INTERFACE_INFO_CMD.
/// </summary>
internal enum InterfaceInfoCommand
{
    /// <summary>
    /// Commands for PTLGetInterfaceInfo, which looks an interface up by the ID string that
    /// PTLGetInterfaceID returns.
    /// </summary>
    Id = 0,
    DisplayName = 1,
    TLType = 2,
    CustomId = 1000
}

/// <summary>
/// GenTL DEVICE_INFO_CMD.
/// </summary>
internal enum DeviceInfoCommand
{
    /// <summary>
    /// Commands for PIFGetDeviceInfo, keyed by the device ID string from PIFGetDeviceID.
    /// </summary>
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 1000,
    Vendor = 1, Model = 2, TlType = 3, DisplayName = 4, AccessStatus = 5, UserDefinedName = 6, SerialNumber = 7,
    Version = 8
}

/// <summary>
/// GenTL DEVICE_ACCESS_FLAGS.
/// </summary>
internal enum NodeSetValue
{
    /// <summary>
    /// Passed as iOpenFlag of PIFOpenDevice to choose how exclusively the device is opened.
    /// </summary>
    None = 0,
    First = 1,
    Second = 2,
    Third = 3,
    Fourth = 4,
    Last = 1000
}

/// <summary>
/// GenTL EVENT_TYPE.
/// </summary>
internal enum EventType
{
    /// <summary>
    /// Passed to PGCRegisterEvent and PGCUnregisterEvent; a NewBuffer event carries an
    /// EventNewBufferData.
    /// </summary>
    Error = 0,
    NewBuffer = 1,
    FeatureInvalidate = 2,
    FeatureChange = 3,
    RemoteDevice = 4,
    Module = 5,
    CustomId = 1000
}

/// <summary>
/// GenTL EVENT_INFO_CMD.
/// </summary>
internal enum NodeInvalidate
{
    /// <summary>
    /// Commands for PEventGetInfo.
    /// </summary>
    None = 0,
    Low = 1,
    Medium = 2,
    High = 3,
    Maximum = 4,
    Custom = 1000
}

/// <summary>
/// GenTL EVENT_DATA_INFO_CMD.
/// </summary>
internal enum NodeDeregisterCallback
{
    /// <summary>
    /// Commands for PEventGetDataInfo, which decodes a block already read with PEventGetData.
    /// </summary>
    None = 0,
    Enabled = 1,
    Disabled = 2,
    Default = 1000
}

/// <summary>
/// GenTL ACQ_QUEUE_TYPE.
/// </summary>
internal enum Mode
{
    /// <summary>
    /// Passed as iOperation of PDSFlushQueue to choose which buffer queue is flushed.
    /// </summary>
    None = 0,
    Read = 1,
    Write = 2,
    Append = 3,
    Sync = 4,
    Unknown = 1000
}

/// <summary>
/// GenTL PARTDATATYPE_IDS.
/// </summary>
internal enum Channel
{
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 1000
}

/// <summary>
/// GenTL PAYLOADTYPE_INFO_IDS.
/// </summary>
internal enum PixelNamespaceValue
{
    Value1 = 0, Value2 = 1, Value3 = 2, Value4 = 3, Value5 = 4, Value6 = 5, Value7 = 6, Value8 = 7, Value9 = 8,
    Value10 = 9, Value11 = 10, Value12 = 11, Value13 = 1000
}

/// <summary>
/// GenTL TL_CHAR_ENCODING.
/// </summary>
internal enum CharEncoding
{
    /// <summary>
    /// Tells whether the producer's strings are plain ASCII or UTF-8, which decides how their bytes
    /// are turned into managed strings.
    /// </summary>
    Ascii = 0,
    Utf8 = 1
}

/// <summary>
/// GenTL ACQ_STOP_FLAGS.
/// </summary>
internal enum AcqStopFlags
{
    /// <summary>
    /// The only flag value, passed to PDSStopAcquisition.
    /// </summary>
    None = 0
}

/// <summary>
/// GenTL ACQ_START_FLAGS.
/// </summary>
internal enum AcqStartFlags
{
    /// <summary>
    /// The only flag value, passed to PDSStartAcquisition.
    /// </summary>
    None = 0
}

/// <summary>
/// GenTL EVENT_NEW_BUFFER_DATA.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct EventNewBufferData
{
    /// <summary>
    /// First holds the buffer handle, and Second holds the private pointer given when the buffer
    /// was announced with PDSAllocAndAnnounceBuffer.
    /// </summary>
    public IntPtr First;
    public IntPtr Second;
}

/// <summary>
/// GenTL SINGLE_CHUNK_DATA.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
internal struct SingleChunkData
{
    /// <summary>
    /// With Offset and Length pointer-sized, each entry takes 24 bytes in a 64-bit process and 16
    /// in a 32-bit one. An array of them passed to PDSGetBufferChunkData or
    /// GenApiNative.AttachBuffer is laid out at that stride.
    /// </summary>
    public ulong ChunkId;
    public IntPtr Offset;
    public UIntPtr Length;
}

namespace EvvoVik.GenTL
{
    /// <summary>
    /// Each delegate uses Cdecl and returns the GC_ERROR of its call, None on success.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCInitLib();
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCCloseLib();
    /// <summary>
    /// piSize goes in as the buffer size and comes back as the size used or needed; passing
    /// IntPtr.Zero as pBuffer asks only for the size.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCGetInfo(InfoCommand2 iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCGetPortInfo(IntPtr hPort, Level iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCGetPortURL(IntPtr hPort, IntPtr sURL, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCGetPortURLInfo(IntPtr hPort, uint iURLIndex, Phase iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCGetNumPortURLs(IntPtr hPort, ref uint piNumURLs);
    /// <summary>
    /// piSize goes in as the byte count to read and comes back as the count actually transferred.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCReadPort(IntPtr hPort, ulong iAddress, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCWritePort(IntPtr hPort, ulong iAddress, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCRegisterEvent(IntPtr hEventSrc, EventType iEventID, ref IntPtr phEvent);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PGCUnregisterEvent(IntPtr hEventSrc, EventType iEventID);
    /// <summary>
    /// iTimeout is in milliseconds, and the event's data lands in pBuffer, up to piSize bytes.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PEventGetData(IntPtr hEvent, IntPtr pBuffer, ref UIntPtr piSize, ulong iTimeout);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PEventGetDataInfo(IntPtr hEvent, IntPtr pInBuffer, UIntPtr iInSize, NodeDeregisterCallback iInfoCmd, ref AccessMode piType, IntPtr pOutBuffer, ref UIntPtr piOutSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PEventGetInfo(IntPtr hEvent, NodeInvalidate iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PEventFlush(IntPtr hEvent);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PEventKill(IntPtr hEvent);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLOpen(ref IntPtr phTL);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLClose(IntPtr hTL);
    /// <summary>
    /// pbChanged is a one-byte boolean set when the interface list changed, and iTimeout bounds the
    /// wait in milliseconds.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLUpdateInterfaceList(IntPtr hTL, ref byte pbChanged, ulong iTimeout);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLGetNumInterfaces(IntPtr hTL, ref uint piNumIfaces);
    /// <summary>
    /// iIndex runs from 0 to one below the count from PTLGetNumInterfaces, and that list changes
    /// only on PTLUpdateInterfaceList.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLGetInterfaceID(IntPtr hTL, uint iIndex, IntPtr sID, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLGetInterfaceInfo(IntPtr hTL, string sIfaceID, InterfaceInfoCommand iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PTLOpenInterface(IntPtr hTL, string sIfaceID, ref IntPtr phIface);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PIFClose(IntPtr hIface);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PIFUpdateDeviceList(IntPtr hIface, ref byte pbChanged, ulong iTimeout);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PIFGetNumDevices(IntPtr hIface, ref uint piNumDevices);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PIFGetDeviceID(IntPtr hIface, uint iIndex, IntPtr sIDeviceID, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PIFGetDeviceInfo(IntPtr hIface, string sDeviceID, DeviceInfoCommand iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PIFOpenDevice(IntPtr hIface, string sDeviceID, NodeSetValue iOpenFlag, ref IntPtr phDevice);
    /// <summary>
    /// Returns in phRemoteDevice the port of the remote device, as distinct from hDevice's own
    /// local module.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDevGetPort(IntPtr hDevice, ref IntPtr phRemoteDevice);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDevGetNumDataStreams(IntPtr hDevice, ref uint piNumDataStreams);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDevGetDataStreamID(IntPtr hDevice, uint iIndex, IntPtr sDataStreamID, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDevOpenDataStream(IntPtr hDevice, string sDataStreamID, ref IntPtr phDataStream);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDevClose(IntPtr hDevice);
    /// <summary>
    /// pPrivate comes back later through PDSRevokeBuffer and in EventNewBufferData.Second.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSAllocAndAnnounceBuffer(IntPtr hDataStream, UIntPtr iBufferSize, IntPtr pPrivate, ref IntPtr phBuffer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSFlushQueue(IntPtr hDataStream, Mode iOperation);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSGetInfo(IntPtr hDataStream, InfoCommand iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSStartAcquisition(IntPtr hDataStream, AcqStartFlags iStartFlags, ulong iNumToAcquire);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSStopAcquisition(IntPtr hDataStream, AcqStopFlags iStopFlags);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSClose(IntPtr hDataStream);
    /// <summary>
    /// Returns through ref the buffer memory and the private pointer that was announced with it.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSRevokeBuffer(IntPtr hDataStream, IntPtr hBuffer, ref IntPtr pBuffer, ref IntPtr pPrivate);
    /// <summary>
    /// A buffer has to be queued before the producer can fill it, and it leaves the queue again
    /// once it is delivered.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSQueueBuffer(IntPtr hDataStream, IntPtr hBuffer);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSGetBufferInfo(IntPtr hDataStream, IntPtr hBuffer, InfoCommand3 iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
    /// <summary>
    /// piNumChunks goes in as the room in pChunkData, counted in SingleChunkData entries, and comes
    /// back as the number of chunks.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSGetBufferChunkData(IntPtr hDataStream, IntPtr hBuffer, IntPtr pChunkData, ref UIntPtr piNumChunks);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSGetNumBufferParts(IntPtr hDataStream, IntPtr hBuffer, ref uint piNumParts);
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate ErrorCode PDSGetBufferPartInfo(IntPtr hDataStream, IntPtr hBuffer, uint iPartIndex, PartInfoCommand iInfoCmd, ref AccessMode piType, IntPtr pBuffer, ref UIntPtr piSize);
}
