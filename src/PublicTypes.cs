namespace EvvoVik
{
    /// <summary>
    /// GenTL error codes (GC_ERROR).
    /// </summary>
    public enum ErrorCodeInfo
    {
        /// <summary>
        /// Values are the GenTL codes: success is zero and errors are negative. A code not listed
        /// still casts to this enum as an unnamed value.
        /// </summary>
        GC_ERR_SUCCESS = 0,
        GC_ERR_ERROR = -1001,
        GC_ERR_NOT_INITIALIZED = -1002,
        GC_ERR_NOT_IMPLEMENTED = -1003,
        GC_ERR_RESOURCE_IN_USE = -1004,
        GC_ERR_ACCESS_DENIED = -1005,
        GC_ERR_INVALID_HANDLE = -1006,
        GC_ERR_INVALID_ID = -1007,
        GC_ERR_NO_DATA = -1008,
        GC_ERR_INVALID_PARAMETER = -1009,
        GC_ERR_IO = -1010,
        GC_ERR_TIMEOUT = -1011,
        GC_ERR_ABORT = -1012,
        GC_ERR_INVALID_BUFFER = -1013,
        GC_ERR_NOT_AVAILABLE = -1014,
        GC_ERR_INVALID_ADDRESS = -1015,
        GC_ERR_BUFFER_TOO_SMALL = -1016,
        GC_ERR_INVALID_INDEX = -1017,
        GC_ERR_PARSING_CHUNK_DATA = -1018,
        GC_ERR_INVALID_VALUE = -1019,
        GC_ERR_RESOURCE_EXHAUSTED = -1020,
        GC_ERR_OUT_OF_MEMORY = -1021,
        GC_ERR_BUSY = -1022,
        GC_ERR_AMBIGUOUS = -1023
    }

    /// <summary>
    /// Access mode requested when a device is opened (GenTL DEVICE_ACCESS_FLAGS).
    /// </summary>
    public enum DeviceAccessModeInfo
    {
        /// <summary>
        /// Members must keep their numbers, because values are the GenTL integer IDs. Values above
        /// Custom (1000) have no member here.
        /// </summary>
        Unknown = 0,
        None = 1,
        ReadOnly = 2,
        Control = 3,
        Exclusive = 4,
        Custom = 1000
    }

    /// <summary>
    /// Access status of a device (GenTL DEVICE_ACCESS_STATUS).
    /// </summary>
    public enum DeviceAccessStatusInfo
    {
        /// <summary>
        /// Members must keep their numbers to match the GenTL integer IDs. Reordering members would
        /// change what each status means.
        /// </summary>
        Unknown = 0,
        ReadWrite = 1,
        ReadOnly = 2,
        NoAccess = 3,
        Busy = 4,
        OpenReadWrite = 5,
        OpenReadOnly = 6,
        Custom = 1000
    }

    /// <summary>
    /// Payload type of a buffer (GenTL PAYLOADTYPE_INFO_IDS).
    /// </summary>
    public enum BufferPayloadTypeInfo
    {
        /// <summary>
        /// Numbered 0 to 11 plus Custom 1000. A producer value outside these still casts but has no
        /// name.
        /// </summary>
        Unknown = 0,
        Image = 1,
        RawData = 2,
        File = 3,
        ChunkData = 4,
        Jpeg = 5,
        Jpeg2000 = 6,
        H264 = 7,
        ChunkOnly = 8,
        DeviceSpecific = 9,
        MultiPart = 10,
        GenDC = 11,
        Custom = 1000
    }

    /// <summary>
    /// Namespace of a buffer's pixel format (GenTL PIXELFORMAT_NAMESPACE_IDS).
    /// </summary>
    public enum BufferPixelFormatNamespaceInfo
    {
        Unknown = 0,
        GEV = 1,
        IIDC = 2,
        PFNC16Bit = 3,
        PFNC32Bit = 4,
        Custom = 1000
    }

    /// <summary>
    /// Data type of a buffer part (GenTL PARTDATATYPE_IDS).
    /// </summary>
    public enum BufferPartDataTypeInfo
    {
        Unknown = 0,
        Image2D = 1,
        PlaneBiplanar2D = 2,
        PlaneTriplanar2D = 3,
        PlaneQuadplanar2D = 4,
        Image3D = 5,
        PlaneBiplanar3D = 6,
        PlaneTriplanar3D = 7,
        PlaneQuadplanar3D = 8,
        ConfidenceMap = 9,
        Jpeg = 10,
        Jpeg2000 = 11,
        Custom = 1000
    }

    /// <summary>
    /// Acquisition queue commands (GenTL ACQ_QUEUE_TYPE).
    /// </summary>
    public enum ACQ_QUEUE_COMMAND_TYPE
    {
        /// <summary>
        /// Numbered consecutively from 0. The order must be kept so the integer commands stay the
        /// same.
        /// </summary>
        ACQ_QUEUE_INPUT_TO_OUTPUT = 0,
        ACQ_QUEUE_OUTPUT_DISCARD = 1,
        ACQ_QUEUE_ALL_TO_INPUT = 2,
        ACQ_QUEUE_UNQUEUED_TO_INPUT = 3,
        ACQ_QUEUE_ALL_DISCARD = 4
    }

    /// <summary>
    /// Access mode of a feature.
    /// </summary>
    public enum FeatureAccessModeInfo
    {
        /// <summary>
        /// The numbers are fixed from 0 to 4. This enum is public, so renumbering changes values
        /// callers may have stored.
        /// </summary>
        NotImplemented = 0,
        NotAvailable = 1,
        WriteOnly = 2,
        ReadOnly = 3,
        ReadWrite = 4
    }

    /// <summary>
    /// Visibility of a feature.
    /// </summary>
    public enum FeatureVisibilityInfo
    {
        /// <summary>
        /// Numbered from Beginner 0 to Invisible 3.
        /// </summary>
        Beginner = 0,
        Expert = 1,
        Guru = 2,
        Invisible = 3
    }

    /// <summary>
    /// Representation of a numeric feature (GenApi numbers).
    /// </summary>
    public enum FeatureRepresentationInfo
    {
        Linear = 0,
        Logarithmic = 1,
        Boolean = 2,
        PureNumber = 3,
        HexNumber = 4,
        IPV4Address = 5,
        MACAddress = 6
    }

    /// <summary>
    /// Interfaces implemented by the public GenTL modules.
    /// </summary>
    public interface IEventHandling
    {
        void RegisterEvents();

        void DeRegisterEvents();

        /// <summary>
        /// Custom events are keyed by an integer ID, and the callback receives two objects.
        /// </summary>
        void RegisterCustomEvent(int ID, global::System.Action<object, object> executionMethod);
    }

    /// <summary>
    /// Properties and methods common to every feature.
    /// </summary>
    public interface IFeature
    {
        FeatureAccessModeInfo AccessMode { get; }

        string Description { get; }

        string DisplayName { get; }

        string EnumEntryName { get; }

        bool HasUnit { get; }

        bool IsLocked { get; }

        bool IsSelector { get; }

        string Name { get; }

        FeatureRepresentationInfo Representation { get; }

        string ToolTip { get; }

        string Unit { get; }

        FeatureVisibilityInfo Visibility { get; }

        void Invalidate();

        void RegisterCallback(global::System.Action callback);

        void UnregisterCallback();
    }
}
