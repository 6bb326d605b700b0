/*
 * Holds the library's static trace sink and license flag, and turns numeric GenTL codes into
 * readable names for trace lines. RegisterLogger sets the shared collection and level that every
 * Log method checks first; entries are timestamped key-value pairs added without blocking. Each
 * Get...Name method maps the defined values of one code family to a name and renders any other
 * value as CUSTOM[ n ], so an unknown code still yields a usable string. InitializeLibrary reads
 * the dongle flag to set IsLicenseValid, so that flag has to be set before the call.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Runtime.InteropServices;


namespace EvvoVik
{
    public static partial class CGlobals
    {
        /// <summary>
        /// Common sink for the string log methods: nothing is recorded until RegisterLogger has
        /// supplied a collection and a level of at least 1, so level 0 silences even the plain
        /// calls.
        /// </summary>
        private static void ExecuteTraceCommand(string tracedInformation)
        {
            if (_traceEntries == null || _traceLevel < 1)
            {
                return;
            }

            // DateTime.Now is read here, when the entry is queued, so the key records when the
            // trace was made rather than when a consumer takes it out.
            var entry = new KeyValuePair<DateTime, Object>(DateTime.Now, tracedInformation);

            // TryAdd returns at once instead of blocking, and its result is not checked, so if a
            // bounded collection is full the entry is dropped and tracing does not wait.
            _traceEntries.TryAdd(entry);
        }

        /// <summary>
        /// Success is 0 and the named errors occupy -1001 down to -1023. Adding 1023 turns that
        /// range into cases 0 to 22, e.g. -1010 + 1023 = 13 gives GC_ERR_IO and -1001 + 1023 = 22
        /// gives GC_ERR_ERROR.
        /// </summary>
        internal static String GetGcErrorName(int errorCode)
        {
            if (errorCode <= 0)
            {
                if (errorCode == 0)
                {
                    return "GC_ERR_SUCCESS";
                }

                // Codes below -1023 produce a negative case and codes from -1000 to -1 produce
                // cases above 22. Neither matches, so both fall through to the custom text, e.g.
                // -1024 yields GC_ERR_CUSTOM[ -1024 ].
                switch (errorCode + 1023)
                {
                    case 0: return "GC_ERR_AMBIGUOUS";
                    case 1: return "GC_ERR_BUSY";
                    case 2: return "GC_ERR_OUT_OF_MEMORY";
                    case 3: return "GC_ERR_RESOURCE_EXHAUSTED";
                    case 4: return "GC_ERR_INVALID_VALUE";
                    case 5: return "GC_ERR_PARSING_CHUNK_DATA";
                    case 6: return "GC_ERR_INVALID_INDEX";
                    case 7: return "GC_ERR_BUFFER_TOO_SMALL";
                    case 8: return "GC_ERR_INVALID_ADDRESS";
                    case 9: return "GC_ERR_NOT_AVAILABLE";
                    case 10: return "GC_ERR_INVALID_BUFFER";
                    case 11: return "GC_ERR_ABORT";
                    case 12: return "GC_ERR_TIMEOUT";
                    case 13: return "GC_ERR_IO";
                    case 14: return "GC_ERR_INVALID_PARAMETER";
                    case 15: return "GC_ERR_NO_DATA";
                    case 16: return "GC_ERR_INVALID_ID";
                    case 17: return "GC_ERR_INVALID_HANDLE";
                    case 18: return "GC_ERR_ACCESS_DENIED";
                    case 19: return "GC_ERR_RESOURCE_IN_USE";
                    case 20: return "GC_ERR_NOT_IMPLEMENTED";
                    case 21: return "GC_ERR_NOT_INITIALIZED";
                    case 22: return "GC_ERR_ERROR";
                }
            }

            // Positive codes skip the branch above and also end here, e.g. 5 gives GC_ERR_CUSTOM[
            // 5 ]. Unlike the other lookups, this one keeps the GC_ERR_ prefix on unknown codes.
            return $"GC_ERR_CUSTOM[ {errorCode} ]";
        }

        /// <summary>
        /// Names data type codes 0 to 14. Any other value, negative ones included, falls to the
        /// default, e.g. 15 gives CUSTOM[ 15 ].
        /// </summary>
        internal static string GetDataTypeName(int errorType)
        {
            switch (errorType)
            {
                case 0: return "INFO_DATATYPE_UNKNOWN";
                case 1: return "INFO_DATATYPE_STRING";
                case 2: return "INFO_DATATYPE_STRINGLIST";
                case 3: return "INFO_DATATYPE_INT16";
                case 4: return "INFO_DATATYPE_UINT16";
                case 5: return "INFO_DATATYPE_INT32";
                case 6: return "INFO_DATATYPE_UINT32";
                case 7: return "INFO_DATATYPE_INT64";
                case 8: return "INFO_DATATYPE_UINT64";
                case 9: return "INFO_DATATYPE_FLOAT64";
                case 10: return "INFO_DATATYPE_PTR";
                case 11: return "INFO_DATATYPE_BOOL8";
                case 12: return "INFO_DATATYPE_SIZET";
                case 13: return "INFO_DATATYPE_BUFFER";
                case 14: return "INFO_DATATYPE_PTRDIFF";
                default: return $"CUSTOM[ {errorType} ]";
            }
        }

        /// <summary>
        /// Two-level conditional: values above 1000 go straight to the custom text. At or below
        /// 1000, the value 1000 itself and 0 to 10 are named, and every other value, including
        /// negatives and 11 to 999, also becomes CUSTOM[ n ], e.g. 11 gives CUSTOM[ 11 ].
        /// </summary>
        internal static String GetTlInfoName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? infoCommand == 1000 ? "TL_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "TL_INFO_ID"
                    : infoCommand == 1 ? "TL_INFO_VENDOR"
                    : infoCommand == 2 ? "TL_INFO_MODEL"
                    : infoCommand == 3 ? "TL_INFO_VERSION"
                    : infoCommand == 4 ? "TL_INFO_TLTYPE"
                    : infoCommand == 5 ? "TL_INFO_NAME"
                    : infoCommand == 6 ? "TL_INFO_PATHNAME"
                    : infoCommand == 7 ? "TL_INFO_DISPLAYNAME"
                    : infoCommand == 8 ? "TL_INFO_CHAR_ENCODING"
                    : infoCommand == 9 ? "TL_INFO_GENTL_VER_MAJOR"
                    : infoCommand == 10 ? "TL_INFO_GENTL_VER_MINOR"
                    : $"CUSTOM[ {infoCommand} ]"
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Same shape as GetTlInfoName, with named values 0 to 12 plus 1000; e.g. 5 gives
        /// PORT_INFO_LITTLE_ENDIAN and 13 gives CUSTOM[ 13 ].
        /// </summary>
        internal static String GetPortInfoName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? infoCommand == 1000 ? "PORT_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "PORT_INFO_ID"
                    : infoCommand == 1 ? "PORT_INFO_VENDOR"
                    : infoCommand == 2 ? "PORT_INFO_MODEL"
                    : infoCommand == 3 ? "PORT_INFO_TLTYPE"
                    : infoCommand == 4 ? "PORT_INFO_MODULE"
                    : infoCommand == 5 ? "PORT_INFO_LITTLE_ENDIAN"
                    : infoCommand == 6 ? "PORT_INFO_BIG_ENDIAN"
                    : infoCommand == 7 ? "PORT_INFO_ACCESS_READ"
                    : infoCommand == 8 ? "PORT_INFO_ACCESS_WRITE"
                    : infoCommand == 9 ? "PORT_INFO_ACCESS_NA"
                    : infoCommand == 10 ? "PORT_INFO_ACCESS_NI"
                    : infoCommand == 11 ? "PORT_INFO_VERSION"
                    : infoCommand == 12 ? "PORT_INFO_PORTNAME"
                    : $"CUSTOM[ {infoCommand} ]"
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Named values are 0 to 10 plus 1000; 9 and 10 give URL_INFO_SCHEME and URL_INFO_FILENAME,
        /// and any other value, e.g. 1001, gives CUSTOM[ 1001 ].
        /// </summary>
        internal static String GetUrlInfoName(int infoCommand)
        {
            return ((infoCommand <= 1000)
                ? infoCommand == 1000 ? "URL_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "URL_INFO_URL"
                    : infoCommand == 1 ? "URL_INFO_SCHEMA_VER_MAJOR"
                    : infoCommand == 2 ? "URL_INFO_SCHEMA_VER_MINOR"
                    : infoCommand == 3 ? "URL_INFO_FILE_VER_MAJOR"
                    : infoCommand == 4 ? "URL_INFO_FILE_VER_MINOR"
                    : infoCommand == 5 ? "URL_INFO_FILE_VER_SUBMINOR"
                    : infoCommand == 6 ? "URL_INFO_FILE_SHA1_HASH"
                    : infoCommand == 7 ? "URL_INFO_FILE_REGISTER_ADDRESS"
                    : infoCommand == 8 ? "URL_INFO_FILE_SIZE"
                    : infoCommand == 9 ? "URL_INFO_SCHEME"
                    : infoCommand == 10 ? "URL_INFO_FILENAME"
                    : $"CUSTOM[ {infoCommand} ]" :
                      $"CUSTOM[ {infoCommand} ]");
        }

        /// <summary>
        /// Named values are 0 to 4 plus 1000, and the text comes out exactly as listed, e.g. 0
        /// gives EVENT_EVENT_TYPE, so traces should be searched for that spelling.
        /// </summary>
        internal static String GetEventInfoName(int infoCommand)
        {
            return ((infoCommand <= 1000)
                ? infoCommand == 1000 ? "EVENT_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "EVENT_EVENT_TYPE"
                    : infoCommand == 1 ? "EVENT_NUM_IN_QUEUE"
                    : infoCommand == 2 ? "EVENT_NUM_FIRED"
                    : infoCommand == 3 ? "EVENT_SIZE_MAX"
                    : infoCommand == 4 ? "EVENT_INFO_DATA_SIZE_MAX"
                    : $"CUSTOM[ {infoCommand} ]"
                : $"CUSTOM[ {infoCommand} ]");
        }

        /// <summary>
        /// Splits at 2 instead of 1000. In the first arm 0 to 2 are named and negatives get the
        /// custom text; above 2 only 1000 is named. The result matches the other lookups, e.g. 3
        /// gives CUSTOM[ 3 ] and 1000 gives EVENT_DATA_CUSTOM_ID.
        /// </summary>
        internal static String GetEventDataName(int infoCommand)
        {
            return (infoCommand <= 2
                ? infoCommand == 2 ? "EVENT_DATA_NUMID"
                    : infoCommand == 0 ? "EVENT_DATA_ID"
                    : infoCommand == 1 ? "EVENT_DATA_VALUE"
                    : $"CUSTOM[ {infoCommand} ]"
                : infoCommand == 1000 ? "EVENT_DATA_CUSTOM_ID"
                : $"CUSTOM[ {infoCommand} ]");
        }

        /// <summary>
        /// Named values are 0 to 5 plus 1000; 4 maps to a single string naming both
        /// EVENT_FEATURE_DEVEVENT and EVENT_REMOTE_DEVICE, joined by a slash.
        /// </summary>
        internal static String GetEventName(int eventType)
        {
            return (eventType <= 1000
                ? eventType == 1000 ? "EVENT_CUSTOM_ID"
                    : eventType == 0 ? "EVENT_ERROR"
                    : eventType == 1 ? "EVENT_NEW_BUFFER"
                    : eventType == 2 ? "EVENT_FEATURE_INVALIDATE"
                    : eventType == 3 ? "EVENT_FEATURE_CHANGE"
                    : eventType == 4 ? "EVENT_FEATURE_DEVEVENT/EVENT_REMOTE_DEVICE"
                    : eventType == 5 ? "EVENT_MODULE"
                    : $"CUSTOM[ {eventType} ]"
                : $"CUSTOM[ {eventType} ]");
        }

        /// <summary>
        /// Uses the same split at 2 as GetEventDataName: 0 to 2 and 1000 are named, e.g. 2 gives
        /// INTERFACE_INFO_TLTYPE, and every other value gives CUSTOM[ n ].
        /// </summary>
        internal static string GetInterfaceInfoName(int infoCommand)
        {
            return ((infoCommand <= 2)
                ? infoCommand == 2 ? "INTERFACE_INFO_TLTYPE"
                    : infoCommand == 0 ? "INTERFACE_INFO_ID"
                    : infoCommand == 1 ? "INTERFACE_INFO_DISPLAYNAME"
                    : $"CUSTOM[ {infoCommand} ]"
                : infoCommand == 1000 ? "INTERFACE_INFO_CUSTOM_ID"
                : $"CUSTOM[ {infoCommand} ]");
        }

        /// <summary>
        /// Named values are 0 to 9 plus 1000, e.g. 7 gives DEVICE_INFO_SERIAL_NUMBER. Values from
        /// 10 upward, other than 1000, give CUSTOM[ n ].
        /// </summary>
        internal static String GetDeviceInfoName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? infoCommand == 1000 ? "DEVICE_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "DEVICE_INFO_ID"
                    : infoCommand == 1 ? "DEVICE_INFO_VENDOR"
                    : infoCommand == 2 ? "DEVICE_INFO_MODEL"
                    : infoCommand == 3 ? "DEVICE_INFO_TLTYPE"
                    : infoCommand == 4 ? "DEVICE_INFO_DISPLAYNAME"
                    : infoCommand == 5 ? "DEVICE_INFO_ACCESS_STATUS"
                    : infoCommand == 6 ? "DEVICE_INFO_USER_DEFINED_NAME"
                    : infoCommand == 7 ? "DEVICE_INFO_SERIAL_NUMBER"
                    : infoCommand == 8 ? "DEVICE_INFO_VERSION"
                    : infoCommand == 9 ? "DEVICE_INFO_TIMESTAMP_FREQUENCY"
                    : $"CUSTOM[ {infoCommand} ]"
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Named values are 0 to 15 plus 1000. Value 2 is printed as STREAM_NUM_UNDERRUN, without
        /// INFO_, so traces must be searched for that exact text.
        /// </summary>
        internal static String GetStreamInfoName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? (infoCommand == 1000 ? "STREAM_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "STREAM_INFO_ID"
                    : infoCommand == 1 ? "STREAM_INFO_NUM_DELIVERED"
                    : infoCommand == 2 ? "STREAM_NUM_UNDERRUN"
                    : infoCommand == 3 ? "STREAM_INFO_NUM_ANNOUNCED"
                    : infoCommand == 4 ? "STREAM_INFO_NUM_QUEUED"
                    : infoCommand == 5 ? "STREAM_INFO_NUM_AWAIT_DELIVERY"
                    : infoCommand == 6 ? "STREAM_INFO_NUM_STARTED"
                    : infoCommand == 7 ? "STREAM_INFO_PAYLOAD_SIZE"
                    : infoCommand == 8 ? "STREAM_INFO_IS_GRABBING"
                    : infoCommand == 9 ? "STREAM_INFO_DEFINES_PAYLOADSIZE"
                    : infoCommand == 10 ? "STREAM_INFO_TLTYPE"
                    : infoCommand == 11 ? "STREAM_INFO_NUM_CHUNKS_MAX"
                    : infoCommand == 12 ? "STREAM_INFO_BUF_ANNOUNCE_MIN"
                    : infoCommand == 13 ? "STREAM_INFO_BUF_ALIGNMENT"
                    : infoCommand == 14 ? "STREAM_INFO_FLOW_TABLE"
                    : infoCommand == 15 ? "STREAM_INFO_GENDC_PREFETCH_DESCRIPTOR"
                    : $"CUSTOM[ {infoCommand} ]")
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// The longest table, naming 0 to 31 plus 1000, e.g. 28 gives BUFFER_INFO_TIMESTAMP_NS,
        /// while 32 gives CUSTOM[ 32 ].
        /// </summary>
        internal static String GetBufferInfoName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? (infoCommand == 1000 ? "BUFFER_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "BUFFER_INFO_BASE"
                    : infoCommand == 1 ? "BUFFER_INFO_SIZE"
                    : infoCommand == 2 ? "BUFFER_INFO_USER_PTR"
                    : infoCommand == 3 ? "BUFFER_INFO_TIMESTAMP"
                    : infoCommand == 4 ? "BUFFER_INFO_NEW_DATA"
                    : infoCommand == 5 ? "BUFFER_INFO_IS_QUEUED"
                    : infoCommand == 6 ? "BUFFER_INFO_IS_ACQUIRING"
                    : infoCommand == 7 ? "BUFFER_INFO_IS_INCOMPLETE"
                    : infoCommand == 8 ? "BUFFER_INFO_TLTYPE"
                    : infoCommand == 9 ? "BUFFER_INFO_SIZE_FILLED"
                    : infoCommand == 10 ? "BUFFER_INFO_WIDTH"
                    : infoCommand == 11 ? "BUFFER_INFO_HEIGHT"
                    : infoCommand == 12 ? "BUFFER_INFO_XOFFSET"
                    : infoCommand == 13 ? "BUFFER_INFO_YOFFSET"
                    : infoCommand == 14 ? "BUFFER_INFO_XPADDING"
                    : infoCommand == 15 ? "BUFFER_INFO_YPADDING"
                    : infoCommand == 16 ? "BUFFER_INFO_FRAMEID"
                    : infoCommand == 17 ? "BUFFER_INFO_IMAGEPRESENT"
                    : infoCommand == 18 ? "BUFFER_INFO_IMAGEOFFSET"
                    : infoCommand == 19 ? "BUFFER_INFO_PAYLOADTYPE"
                    : infoCommand == 20 ? "BUFFER_INFO_PIXELFORMAT"
                    : infoCommand == 21 ? "BUFFER_INFO_PIXELFORMAT_NAMESPACE"
                    : infoCommand == 22 ? "BUFFER_INFO_DELIVERED_IMAGEHEIGHT"
                    : infoCommand == 23 ? "BUFFER_INFO_DELIVERED_CHUNKPAYLOADSIZE"
                    : infoCommand == 24 ? "BUFFER_INFO_CHUNKLAYOUTID"
                    : infoCommand == 25 ? "BUFFER_INFO_FILENAME"
                    : infoCommand == 26 ? "BUFFER_INFO_PIXEL_ENDIANNESS"
                    : infoCommand == 27 ? "BUFFER_INFO_DATA_SIZE"
                    : infoCommand == 28 ? "BUFFER_INFO_TIMESTAMP_NS"
                    : infoCommand == 29 ? "BUFFER_INFO_DATA_LARGER_THAN_BUFFER"
                    : infoCommand == 30 ? "BUFFER_INFO_CONTAINS_CHUNKDATA"
                    : infoCommand == 31 ? "BUFFER_INFO_IS_COMPOSITE"
                    : $"CUSTOM[ {infoCommand} ]")
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Named values are 0 to 13 plus 1000, e.g. 6 gives BUFFER_PART_INFO_HEIGHT and 14 gives
        /// CUSTOM[ 14 ].
        /// </summary>
        internal static String GetBufferPartInfoName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? (infoCommand == 1000 ? "BUFFER_PART_INFO_CUSTOM_ID"
                    : infoCommand == 0 ? "BUFFER_PART_INFO_BASE"
                    : infoCommand == 1 ? "BUFFER_PART_INFO_DATA_SIZE"
                    : infoCommand == 2 ? "BUFFER_PART_INFO_DATA_TYPE"
                    : infoCommand == 3 ? "BUFFER_PART_INFO_DATA_FORMAT"
                    : infoCommand == 4 ? "BUFFER_PART_INFO_DATA_FORMAT_NAMESPACE"
                    : infoCommand == 5 ? "BUFFER_PART_INFO_WIDTH"
                    : infoCommand == 6 ? "BUFFER_PART_INFO_HEIGHT"
                    : infoCommand == 7 ? "BUFFER_PART_INFO_XOFFSET"
                    : infoCommand == 8 ? "BUFFER_PART_INFO_YOFFSET"
                    : infoCommand == 9 ? "BUFFER_PART_INFO_XPADDING"
                    : infoCommand == 10 ? "BUFFER_PART_INFO_SOURCE_ID"
                    : infoCommand == 11 ? "BUFFER_PART_INFO_DELIVERED_IMAGEHEIGHT"
                    : infoCommand == 12 ? "BUFFER_PART_INFO_REGION_ID"
                    : infoCommand == 13 ? "BUFFER_PART_INFO_DATA_PURPOSE_ID"
                    : $"CUSTOM[ {infoCommand} ]")
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Labels acquisition queue commands for traces. CDataStream passes its command cast to
        /// int, so a value outside 0 to 4 and 1000 shows up as CUSTOM[ n ] in the DSFlushQueue
        /// line.
        /// </summary>
        internal static String GetAcqQueueName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? infoCommand == 1000 ? "ACQ_QUEUE_CUSTOM_ID"
                    : infoCommand == 0 ? "ACQ_QUEUE_INPUT_TO_OUTPUT"
                    : infoCommand == 1 ? "ACQ_QUEUE_OUTPUT_DISCARD"
                    : infoCommand == 2 ? "ACQ_QUEUE_ALL_TO_INPUT"
                    : infoCommand == 3 ? "ACQ_QUEUE_UNQUEUED_TO_INPUT"
                    : infoCommand == 4 ? "ACQ_QUEUE_ALL_DISCARD"
                    : $"CUSTOM[ {infoCommand} ]"
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Named values are 0 to 4 plus 1000, e.g. 3 gives DEVICE_ACCESS_CONTROL; any other value
        /// becomes CUSTOM[ n ].
        /// </summary>
        internal static String GetDeviceAccessName(int infoCommand)
        {
            return (infoCommand <= 1000)
                ? infoCommand == 1000 ? "DEVICE_ACCESS_CUSTOM_ID"
                    : infoCommand == 0 ? "DEVICE_ACCESS_UNKNOWN"
                    : infoCommand == 1 ? "DEVICE_ACCESS_NONE"
                    : infoCommand == 2 ? "DEVICE_ACCESS_READONLY"
                    : infoCommand == 3 ? "DEVICE_ACCESS_CONTROL"
                    : infoCommand == 4 ? "DEVICE_ACCESS_EXCLUSIVE"
                    : $"CUSTOM[ {infoCommand} ]"
                : $"CUSTOM[ {infoCommand} ]";
        }

        /// <summary>
        /// Named values are 0 to 11 plus 1000, e.g. 10 gives PART_DATATYPE_JPEG and 12 gives
        /// CUSTOM[ 12 ].
        /// </summary>
        internal static String GetPartDatatypeName(int partDataType)
        {
            return (partDataType <= 1000)
                ? partDataType == 1000 ? "PART_DATATYPE_CUSTOM_ID"
                    : partDataType == 0 ? "PART_DATATYPE_UNKNOWN"
                    : partDataType == 1 ? "PART_DATATYPE_2D_IMAGE"
                    : partDataType == 2 ? "PART_DATATYPE_2D_PLANE_BIPLANAR"
                    : partDataType == 3 ? "PART_DATATYPE_2D_PLANE_TRIPLANAR"
                    : partDataType == 4 ? "PART_DATATYPE_2D_PLANE_QUADPLANAR"
                    : partDataType == 5 ? "PART_DATATYPE_3D_IMAGE"
                    : partDataType == 6 ? "PART_DATATYPE_3D_PLANE_BIPLANAR"
                    : partDataType == 7 ? "PART_DATATYPE_3D_PLANE_TRIPLANAR"
                    : partDataType == 8 ? "PART_DATATYPE_3D_PLANE_QUADPLANAR"
                    : partDataType == 9 ? "PART_DATATYPE_CONFIDENCE_MAP"
                    : partDataType == 10 ? "PART_DATATYPE_JPEG"
                    : partDataType == 11 ? "PART_DATATYPE_JPEG2000"
                    : $"CUSTOM[ {partDataType} ]"
                : $"CUSTOM[ {partDataType} ]";
        }

        /// <summary>
        /// Named values are 0 to 11 plus 1000, e.g. 10 gives PAYLOAD_TYPE_MULTI_PART and -1 gives
        /// CUSTOM[ -1 ].
        /// </summary>
        internal static String GetPayloadTypeName(int payloadType)
        {
            return (payloadType <= 1000)
                ? payloadType == 1000 ? "PAYLOAD_TYPE_CUSTOM_ID"
                    : payloadType == 0 ? "PAYLOAD_TYPE_UNKNOWN"
                    : payloadType == 1 ? "PAYLOAD_TYPE_IMAGE"
                    : payloadType == 2 ? "PAYLOAD_TYPE_RAW_DATA"
                    : payloadType == 3 ? "PAYLOAD_TYPE_FILE"
                    : payloadType == 4 ? "PAYLOAD_TYPE_CHUNK_DATA"
                    : payloadType == 5 ? "PAYLOAD_TYPE_JPEG"
                    : payloadType == 6 ? "PAYLOAD_TYPE_JPEG2000"
                    : payloadType == 7 ? "PAYLOAD_TYPE_H264"
                    : payloadType == 8 ? "PAYLOAD_TYPE_CHUNK_ONLY"
                    : payloadType == 9 ? "PAYLOAD_TYPE_DEVICE_SPECIFIC"
                    : payloadType == 10 ? "PAYLOAD_TYPE_MULTI_PART"
                    : payloadType == 11 ? "PAYLOAD_TYPE_GENDC"
                    : $"CUSTOM[ {payloadType} ]"
                : $"CUSTOM[ {payloadType} ]";
        }


        /// <summary>
        /// This null check returns before any work is done; the level check follows in
        /// ExecuteTraceCommand.
        /// </summary>
        internal static void LogMessage(String message)
        {
            if (_traceEntries == null)
            {
                return;
            }

            ExecuteTraceCommand(message);
        }

        /// <summary>
        /// The native string is converted only after a logger has been found, so no conversion
        /// happens while tracing is off; the level check still follows in ExecuteTraceCommand.
        /// </summary>
        internal static unsafe void LogNativePointer(NativeChar* pointer)
        {
            if (_traceEntries == null)
            {
                return;
            }

            ExecuteTraceCommand(NativeHelpers.ToManagedString(pointer));
        }

        internal static void LogText(String text)
        {
            if (_traceEntries == null)
            {
                return;
            }

            ExecuteTraceCommand(text);
        }

        /// <summary>
        /// Joins the arguments with a comma and a space inside parentheses, e.g.
        /// LogCall("DSFlushQueue", "S0", "ACQ_QUEUE_ALL_DISCARD") logs DSFlushQueue(S0,
        /// ACQ_QUEUE_ALL_DISCARD). A null argument prints as empty text. The early null check skips
        /// the join when no logger is registered.
        /// </summary>
        internal static void LogCall(String format, params Object[] arguments)
        {
            if (_traceEntries == null)
            {
                return;
            }

            ExecuteTraceCommand(format + "(" + String.Join(", ", arguments) + ")");
        }

        /// <summary>
        /// A call that passes only a name binds to this overload instead of the params one and logs
        /// the name with empty parentheses, e.g. CSystem::Close().
        /// </summary>
        internal static void LogCall(String functionName)
        {
            if (_traceEntries == null)
            {
                return;
            }

            ExecuteTraceCommand(functionName + "()");
        }

        /// <summary>
        /// Does its own level check and stores a Tuple of the text and the byte array as the value
        /// instead of a string, so a consumer of the collection must handle both value types.
        /// </summary>
        internal static void LogBinaryCall(String format, Byte[] frameBufferCopy)
        {
            if (_traceEntries == null || _traceLevel < 1)
            {
                return;
            }

            var entry = new KeyValuePair<DateTime, Object>(DateTime.Now, new Tuple<String, Byte[]>(format, frameBufferCopy));

            _traceEntries.TryAdd(entry);
        }



        /// <summary>
        /// Replaces the shared sink and level used by every log method. A null collection turns
        /// tracing off; level 0 records nothing, 1 records the plain calls, and above 1 also
        /// enables the calls guarded by TraceDetailed.
        /// </summary>
        [Obfuscation]
        public static void RegisterLogger(BlockingCollection<KeyValuePair<DateTime, object>> logger, Int32 traceLevel)
        {
            _traceEntries = logger;
            _traceLevel = traceLevel;
        }

        [Obfuscation]
        public static void InitializeLibrary()
        {
            // Only a true dongle flag changes anything, and IsLicenseValid is never reset to false
            // here, so IsLanteRaDongleActive must be set before this call for it to have an
            // effect.
            if (IsLanteRaDongleActive)
            {
                IsLicenseValid = true;
            }
        }

        /// <summary>
        /// Starts false as a static bool until InitializeLibrary sets it; the U1 attribute marshals
        /// the getter's result as a single byte.
        /// </summary>
        [Obfuscation]
        public static Boolean IsLicenseValid
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            private set;
        }
        /// <summary>
        /// Derived from the level rather than stored: true only for levels of 2 or more, so at
        /// level 1 the calls it guards log nothing.
        /// </summary>
        [Obfuscation]
        public static Boolean TraceDetailed
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return _traceLevel > 1; }
        }
        /// <summary>
        /// Publicly readable and writable with no effect of its own; InitializeLibrary reads it.
        /// </summary>
        [Obfuscation]
        public static Boolean IsLanteRaDongleActive
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get;
            [param: MarshalAs(UnmanagedType.U1)]
            set;
        }


        /// <summary>
        /// Shared by every log method on every thread; null until RegisterLogger supplies a
        /// collection.
        /// </summary>
        private static BlockingCollection<KeyValuePair<DateTime, Object>> _traceEntries;
        /// <summary>
        /// Defaults to 0. ExecuteTraceCommand and LogBinaryCall need at least 1, and TraceDetailed
        /// needs more than 1.
        /// </summary>
        private static Int32 _traceLevel;
    }
}
