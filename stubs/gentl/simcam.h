/*
 * simcam.h - shared header of SimCam.cti, a stand-in GenTL producer that simulates a camera
 * system for the EvvoVik tests and the example. It is not a real driver.
 *
 * First part: the few GenTL 1.5 types and numbers the producer needs (standard values).
 * Second part: the internal model of the simulated system shared by the source files.
 */
#ifndef SIMCAM_H
#define SIMCAM_H

#include <stddef.h>
#include <stdint.h>
#include <pthread.h>

/* ---------------------------------------------------------------- GenTL 1.5 (subset) */

typedef int32_t GC_ERROR;
typedef int32_t INFO_DATATYPE;
typedef uint8_t bool8_t;

enum {
    GC_ERR_SUCCESS = 0, GC_ERR_ERROR = -1001, GC_ERR_NOT_INITIALIZED = -1002,
    GC_ERR_NOT_IMPLEMENTED = -1003, GC_ERR_RESOURCE_IN_USE = -1004, GC_ERR_ACCESS_DENIED = -1005,
    GC_ERR_INVALID_HANDLE = -1006, GC_ERR_INVALID_ID = -1007, GC_ERR_NO_DATA = -1008,
    GC_ERR_INVALID_PARAMETER = -1009, GC_ERR_IO = -1010, GC_ERR_TIMEOUT = -1011,
    GC_ERR_ABORT = -1012, GC_ERR_INVALID_BUFFER = -1013, GC_ERR_NOT_AVAILABLE = -1014,
    GC_ERR_INVALID_ADDRESS = -1015, GC_ERR_BUFFER_TOO_SMALL = -1016, GC_ERR_INVALID_INDEX = -1017,
    GC_ERR_PARSING_CHUNK_DATA = -1018, GC_ERR_INVALID_VALUE = -1019, GC_ERR_RESOURCE_EXHAUSTED = -1020,
    GC_ERR_OUT_OF_MEMORY = -1021, GC_ERR_BUSY = -1022, GC_ERR_AMBIGUOUS = -1023
};

enum {
    INFO_DATATYPE_UNKNOWN = 0, INFO_DATATYPE_STRING = 1, INFO_DATATYPE_STRINGLIST = 2,
    INFO_DATATYPE_INT16 = 3, INFO_DATATYPE_UINT16 = 4, INFO_DATATYPE_INT32 = 5, INFO_DATATYPE_UINT32 = 6,
    INFO_DATATYPE_INT64 = 7, INFO_DATATYPE_UINT64 = 8, INFO_DATATYPE_FLOAT64 = 9, INFO_DATATYPE_PTR = 10,
    INFO_DATATYPE_BOOL8 = 11, INFO_DATATYPE_SIZET = 12, INFO_DATATYPE_BUFFER = 13, INFO_DATATYPE_PTRDIFF = 14
};

enum {
    TL_INFO_ID = 0, TL_INFO_VENDOR = 1, TL_INFO_MODEL = 2, TL_INFO_VERSION = 3, TL_INFO_TLTYPE = 4,
    TL_INFO_NAME = 5, TL_INFO_PATHNAME = 6, TL_INFO_DISPLAYNAME = 7, TL_INFO_CHAR_ENCODING = 8,
    TL_INFO_GENTL_VER_MAJOR = 9, TL_INFO_GENTL_VER_MINOR = 10
};
enum { INTERFACE_INFO_ID = 0, INTERFACE_INFO_DISPLAYNAME = 1, INTERFACE_INFO_TLTYPE = 2 };
enum {
    DEVICE_INFO_ID = 0, DEVICE_INFO_VENDOR = 1, DEVICE_INFO_MODEL = 2, DEVICE_INFO_TLTYPE = 3,
    DEVICE_INFO_DISPLAYNAME = 4, DEVICE_INFO_ACCESS_STATUS = 5, DEVICE_INFO_USER_DEFINED_NAME = 6,
    DEVICE_INFO_SERIAL_NUMBER = 7, DEVICE_INFO_VERSION = 8, DEVICE_INFO_TIMESTAMP_FREQUENCY = 9
};
enum {
    DEVICE_ACCESS_UNKNOWN = 0, DEVICE_ACCESS_NONE = 1, DEVICE_ACCESS_READONLY = 2,
    DEVICE_ACCESS_CONTROL = 3, DEVICE_ACCESS_EXCLUSIVE = 4
};
enum { DEVICE_ACCESS_STATUS_READWRITE = 1, DEVICE_ACCESS_STATUS_OPEN_READWRITE = 5 };
enum {
    ACQ_QUEUE_INPUT_TO_OUTPUT = 0, ACQ_QUEUE_OUTPUT_DISCARD = 1, ACQ_QUEUE_ALL_TO_INPUT = 2,
    ACQ_QUEUE_UNQUEUED_TO_INPUT = 3, ACQ_QUEUE_ALL_DISCARD = 4
};
enum {
    STREAM_INFO_ID = 0, STREAM_INFO_NUM_DELIVERED = 1, STREAM_INFO_NUM_UNDERRUN = 2,
    STREAM_INFO_NUM_ANNOUNCED = 3, STREAM_INFO_NUM_QUEUED = 4, STREAM_INFO_NUM_AWAIT_DELIVERY = 5,
    STREAM_INFO_NUM_STARTED = 6, STREAM_INFO_PAYLOAD_SIZE = 7, STREAM_INFO_IS_GRABBING = 8,
    STREAM_INFO_DEFINES_PAYLOADSIZE = 9, STREAM_INFO_TLTYPE = 10, STREAM_INFO_NUM_CHUNKS_MAX = 11,
    STREAM_INFO_BUF_ANNOUNCE_MIN = 12, STREAM_INFO_BUF_ALIGNMENT = 13
};
enum {
    BUFFER_INFO_BASE = 0, BUFFER_INFO_SIZE = 1, BUFFER_INFO_USER_PTR = 2, BUFFER_INFO_TIMESTAMP = 3,
    BUFFER_INFO_NEW_DATA = 4, BUFFER_INFO_IS_QUEUED = 5, BUFFER_INFO_IS_ACQUIRING = 6,
    BUFFER_INFO_IS_INCOMPLETE = 7, BUFFER_INFO_TLTYPE = 8, BUFFER_INFO_SIZE_FILLED = 9,
    BUFFER_INFO_WIDTH = 10, BUFFER_INFO_HEIGHT = 11, BUFFER_INFO_XOFFSET = 12, BUFFER_INFO_YOFFSET = 13,
    BUFFER_INFO_XPADDING = 14, BUFFER_INFO_YPADDING = 15, BUFFER_INFO_FRAMEID = 16,
    BUFFER_INFO_IMAGEPRESENT = 17, BUFFER_INFO_IMAGEOFFSET = 18, BUFFER_INFO_PAYLOADTYPE = 19,
    BUFFER_INFO_PIXELFORMAT = 20, BUFFER_INFO_PIXELFORMAT_NAMESPACE = 21,
    BUFFER_INFO_DELIVERED_IMAGEHEIGHT = 22, BUFFER_INFO_DATA_SIZE = 27, BUFFER_INFO_TIMESTAMP_NS = 28,
    BUFFER_INFO_CONTAINS_CHUNKDATA = 30, BUFFER_INFO_IS_COMPOSITE = 31, BUFFER_INFO_CUSTOM_ID = 1000
};
enum {
    BUFFER_PART_INFO_BASE = 0, BUFFER_PART_INFO_DATA_SIZE = 1, BUFFER_PART_INFO_DATA_TYPE = 2,
    BUFFER_PART_INFO_DATA_FORMAT = 3, BUFFER_PART_INFO_DATA_FORMAT_NAMESPACE = 4,
    BUFFER_PART_INFO_WIDTH = 5, BUFFER_PART_INFO_HEIGHT = 6, BUFFER_PART_INFO_XOFFSET = 7,
    BUFFER_PART_INFO_YOFFSET = 8, BUFFER_PART_INFO_XPADDING = 9, BUFFER_PART_INFO_SOURCE_ID = 10,
    BUFFER_PART_INFO_DELIVERED_IMAGEHEIGHT = 11, BUFFER_PART_INFO_REGION_ID = 12,
    BUFFER_PART_INFO_DATA_PURPOSE_ID = 13
};
enum { PAYLOAD_TYPE_UNKNOWN = 0, PAYLOAD_TYPE_IMAGE = 1, PAYLOAD_TYPE_CHUNK_DATA = 4 };
enum { PIXELFORMAT_NAMESPACE_PFNC_32BIT = 4 };
enum { PART_DATATYPE_2D_IMAGE = 1 };
enum {
    PORT_INFO_ID = 0, PORT_INFO_VENDOR = 1, PORT_INFO_MODEL = 2, PORT_INFO_TLTYPE = 3, PORT_INFO_MODULE = 4,
    PORT_INFO_LITTLE_ENDIAN = 5, PORT_INFO_BIG_ENDIAN = 6, PORT_INFO_ACCESS_READ = 7,
    PORT_INFO_ACCESS_WRITE = 8, PORT_INFO_ACCESS_NA = 9, PORT_INFO_ACCESS_NI = 10, PORT_INFO_VERSION = 11,
    PORT_INFO_PORTNAME = 12
};
enum {
    URL_INFO_URL = 0, URL_INFO_SCHEMA_VER_MAJOR = 1, URL_INFO_SCHEMA_VER_MINOR = 2,
    URL_INFO_FILE_VER_MAJOR = 3, URL_INFO_FILE_VER_MINOR = 4, URL_INFO_FILE_VER_SUBMINOR = 5,
    URL_INFO_FILE_SHA1_HASH = 6, URL_INFO_FILE_REGISTER_ADDRESS = 7, URL_INFO_FILE_SIZE = 8,
    URL_INFO_SCHEME = 9, URL_INFO_FILENAME = 10
};
enum { URL_SCHEME_LOCAL = 0, URL_SCHEME_FILE = 2 };
enum {
    EVENT_ERROR = 0, EVENT_NEW_BUFFER = 1, EVENT_FEATURE_INVALIDATE = 2, EVENT_FEATURE_CHANGE = 3,
    EVENT_REMOTE_DEVICE = 4, EVENT_MODULE = 5, EVENT_CUSTOM_ID = 1000
};
enum {
    EVENT_EVENT_TYPE = 0, EVENT_NUM_IN_QUEUE = 1, EVENT_NUM_FIRED = 2, EVENT_SIZE_MAX = 3,
    EVENT_INFO_DATA_SIZE_MAX = 4
};
enum { EVENT_DATA_ID = 0, EVENT_DATA_VALUE = 1, EVENT_DATA_NUMID = 2 };

#define GENTL_INFINITE 0xFFFFFFFFFFFFFFFFULL

#pragma pack(push, 1)
typedef struct { void *BufferHandle; void *pUserPointer; } EVENT_NEW_BUFFER_DATA;
typedef struct { uint64_t ChunkID; ptrdiff_t ChunkOffset; size_t ChunkLength; } SINGLE_CHUNK_DATA;
#pragma pack(pop)

#define GC_API __attribute__((visibility("default"))) GC_ERROR

/* ---------------------------------------------------------------- the simulated system */

#define SIM_NUM_IF     3            /* SimIF0..SimIF2 (how many are listed: SimInterfaceCount) */
#define SIM_NUM_DEV    3            /* SimDev0, SimDev1 on SimIF0; SimDev2 on SimIF1 */
#define SIM_REG_SIZE   0x1000       /* register space at address 0 of every port */
#define SIM_XML_ADDR   0x100000ULL  /* where a port's XML text (or ZIP) sits */

/* port register addresses (also written in the XML files) */
#define SYS_REG_TLID            0x00   /* StringReg 32 RO */
#define SYS_REG_IFCOUNT         0x20   /* SimInterfaceCountReg, 4 RW */
#define SYS_REG_TRIGGER         0x24   /* SimEventTrigger, 4 RW */
#define IF_REG_ID               0x00   /* InterfaceID, 32 RO */
#define IF_REG_TRIGGER          0x20
#define DEV_REG_ID              0x00   /* DeviceID, 32 RO */
#define DEV_REG_ENDIANESS       0x20   /* DeviceEndianessMechanismReg, 4 RW */
#define DEV_REG_TRIGGER         0x24
#define DEV_REG_FEATURE_NAME    0x28   /* SimEventFeatureName, 32 RW */
#define DEV_REG_FEATURE_VALUE   0x48   /* SimEventFeatureValue, 32 RW */
#define DS_REG_ID               0x00   /* StreamID, 32 RO */
#define DS_REG_HANDLING_MODE    0x20   /* StreamBufferHandlingModeReg, 4 RW */
#define DS_REG_TRIGGER          0x24
#define CAM_REG_MODEL           0x000  /* DeviceModelName, 32 RO */
#define CAM_REG_SERIAL          0x020  /* DeviceSerialNumber, 32 RO */
#define CAM_REG_USERID          0x040  /* DeviceUserID, 16 RW */
#define CAM_REG_TEMPERATURE     0x050  /* DeviceTemperature, FloatReg 8 RO */
#define CAM_REG_WIDTH           0x100  /* WidthReg, 4 RW */
#define CAM_REG_HEIGHT          0x104  /* Height, 4 RW */
#define CAM_REG_PIXELFORMAT     0x108  /* PixelFormatReg, 4 RW */
#define CAM_REG_IMAGECONTROL    0x10C  /* ReverseXReg: bit 0 */
#define CAM_REG_TESTPATTERN     0x110  /* TestPattern, 4 RW */
#define CAM_REG_PAYLOADSIZE     0x114  /* PayloadSize, 4 RO (computed) */
#define CAM_REG_ACQSTART        0x200  /* AcquisitionStartReg, 4 RW, self-clearing */
#define CAM_REG_ACQSTOP         0x204  /* AcquisitionStopReg, 4 RW, self-clearing */
#define CAM_REG_EXPOSURE        0x208  /* ExposureTimeReg, FloatReg 8 RW */
#define CAM_REG_GAINSELECTOR    0x300  /* GainSelectorReg, 4 RW */
#define CAM_REG_GAIN            0x304  /* Gain[GainSelector], 2 x 4 RW */
#define CAM_REG_IPADDRESS       0x400  /* GevCurrentIPAddress, 4 RW */
#define CAM_REG_MACADDRESS      0x408  /* GevMACAddress, 8 RW */
#define CAM_REG_CHUNKCONTROL    0x500  /* ChunkModeActiveReg: bit 0 */
#define CAM_REG_TESTEVENT       0x600  /* TestEventGenerateReg, 4 RW, self-clearing */
#define CAM_REG_TRIGGER         0x604  /* SimEventTrigger of the remote device */

#define SIM_CHUNK_ID   0x1001
#define SIM_CHUNK_SIZE 24
#define PFNC_MONO8     0x01080001u
#define PFNC_MONO16    0x01100007u
#define PFNC_RGB8      0x02180014u

enum node_kind { K_SYSTEM = 1, K_IF, K_DEV, K_REMOTE, K_STREAM };

typedef struct sim_event sim_event;

/* Everything that has a handle and a port: system, interface, device, remote device, stream. */
typedef struct sim_node {
    int kind;                         /* enum node_kind */
    int index;                        /* interface / device number */
    int open;
    unsigned char regs[SIM_REG_SIZE]; /* the port's register memory */
    sim_event *events;                /* registered event objects */
    uint32_t counter;                 /* MODULE (or, for K_REMOTE, REMOTE_DEVICE) event counter */
} sim_node;

enum buf_state { B_IDLE = 0, B_INPUT, B_OUTPUT };

typedef struct sim_buffer {
    struct sim_buffer *next;
    unsigned char *data;
    size_t size;
    void *priv;
    int state;                        /* enum buf_state */
    uint64_t seq;                     /* order in input pool / output queue */
    /* what the last fill produced (all 0 before the first fill) */
    int filled, new_data, incomplete, chunk_mode, has_chunk;
    size_t size_filled, data_size, image_size, width, height, lines;
    uint64_t frame_id, timestamp, pixel_format;
} sim_buffer;

typedef struct sim_stream {
    sim_node node;
    sim_buffer *buffers;              /* announced buffers */
    uint64_t seq;
    uint64_t frame_id, num_delivered, num_underrun, num_started, num_to_acquire, acquired;
    int grabbing, stop_req, thread_running, joining;
    pthread_t thread;
    pthread_cond_t wake;
} sim_stream;

typedef struct sim_device {
    sim_node node;                    /* device module (local port "DevPort") */
    sim_node remote;                  /* remote device port "Device" */
    sim_stream stream;
    int acq_active;                   /* remote AcquisitionStart executed */
} sim_device;

typedef struct sim_system {
    sim_node node;
    int num_listed_if;                /* after the last TLUpdateInterfaceList */
    sim_node ifs[SIM_NUM_IF];
    int num_listed_dev[SIM_NUM_IF];   /* after the last IFUpdateDeviceList */
    sim_device devs[SIM_NUM_DEV];
} sim_system;

/* static description of a device */
typedef struct {
    const char *id, *tltype, *model, *serial, *display, *user, *version;
    int iface;
} sim_dev_desc;

/* simcam.c */
extern pthread_mutex_t g_lock;
extern int g_init;
extern sim_system *g_sys;
extern const sim_dev_desc g_dev_desc[SIM_NUM_DEV];
extern char g_cti_path[4096];
GC_ERROR sim_enter(void);              /* lock; GC_ERR_NOT_INITIALIZED (unlocked) before GCInitLib */
GC_ERROR sim_leave(GC_ERROR rc);       /* unlock, return rc */
sim_node *sim_find_node(void *h);
sim_node *sim_find_kind(void *h, int kind);
const char *sim_if_id(int i);
const char *sim_if_name(int i);
const char *sim_if_tltype(int i);
int sim_is_buffer_handle(void *h);
sim_device *sim_dev_of(sim_node *n);
GC_ERROR sim_put(INFO_DATATYPE *piType, void *pBuffer, size_t *piSize, INFO_DATATYPE type,
                 const void *data, size_t len);
GC_ERROR sim_put_str(INFO_DATATYPE *piType, void *pBuffer, size_t *piSize, const char *s);
GC_ERROR sim_put_u64(INFO_DATATYPE *piType, void *pBuffer, size_t *piSize, INFO_DATATYPE type, uint64_t v);
uint64_t sim_now_ns(void);
void sim_cond_init(pthread_cond_t *c);       /* condition variable on CLOCK_MONOTONIC */

/* sim_xml.c (generated by embed_xml.cmake) */
extern const unsigned char sim_xml_SimTL[], sim_xml_SimIF[], sim_xml_SimDevLocal[], sim_xml_SimCam[];
extern const size_t sim_xml_SimTL_len, sim_xml_SimIF_len, sim_xml_SimDevLocal_len, sim_xml_SimCam_len;

/* sim_port.c */
int sim_zip_build(void);
void sim_zip_free(void);
void sim_port_init(sim_node *n);
uint32_t sim_rd32(const sim_node *n, unsigned addr);
void sim_wr32(sim_node *n, unsigned addr, uint32_t v);
void sim_reg_string(const sim_node *n, unsigned addr, unsigned len, char *out);
void sim_update_payload(sim_device *d);
uint64_t sim_payload_size(sim_device *d);

/* sim_stream.c */
void sim_stream_open(sim_stream *s);
void sim_stream_close(sim_stream *s);
void sim_stream_stop_engine(sim_stream *s);   /* g_lock held; releases it while joining */
void sim_stream_delivered(sim_buffer *b);     /* a NEW_BUFFER event handed the buffer out */

/* sim_event.c */
void sim_events_free(sim_node *n);
void sim_trigger(sim_node *n, uint32_t type);
void sim_fire_new_buffer(sim_stream *s, sim_buffer *b);
void sim_drop_buffer_events(sim_stream *s, sim_buffer *b);

#endif
