/*
 * GenApi stand-in for EvvoVik's tests and example -- NOT the real GenICam GenApi library.
 * The exported C ABI (cdecl) that EvvoVik's GenApiNative binding calls; see genapi.c.
 */
#ifndef EVVOVIK_GENAPI_STUB_H
#define EVVOVIK_GENAPI_STUB_H

#include <stddef.h>
#include <stdint.h>

#ifdef __cplusplus
extern "C" {
#endif

#if defined(__GNUC__)
#define GENAPI_API __attribute__((visibility("default")))
#else
#define GENAPI_API
#endif

typedef int32_t GENAPI_STATUS;
enum {
    GENAPI_SUCCESS = 0, GENAPI_ERROR = -1, GENAPI_INVALID_HANDLE = -2, GENAPI_INVALID_ARGUMENT = -3,
    GENAPI_NOT_IMPLEMENTED = -4, GENAPI_NOT_FOUND = -5, GENAPI_ACCESS_DENIED = -6, GENAPI_TIMEOUT = -7,
    GENAPI_BUSY = -8, GENAPI_OUT_OF_MEMORY = -9
};

/* GENAPI_NODE.type */
enum {
    GENAPI_TYPE_OTHER = 0, GENAPI_TYPE_STRING = 1, GENAPI_TYPE_STRINGREG = 2, GENAPI_TYPE_INTEGER = 3,
    GENAPI_TYPE_INTREG = 4, GENAPI_TYPE_BOOLEAN = 5, GENAPI_TYPE_COMMAND = 6, GENAPI_TYPE_FLOAT = 7,
    GENAPI_TYPE_FLOATREG = 8, GENAPI_TYPE_ENUMERATION = 9, GENAPI_TYPE_ENUMENTRY = 10, GENAPI_TYPE_CATEGORY = 11
};

/* value / info kinds */
enum { GENAPI_KIND_STRING = 0, GENAPI_KIND_INT64 = 1, GENAPI_KIND_DOUBLE = 2 };

/* GenApiNodeGetInfo info numbers */
enum {
    GENAPI_INFO_NAME = 0, GENAPI_INFO_ACCESS_MODE = 1, GENAPI_INFO_VISIBILITY = 3, GENAPI_INFO_MAXIMUM = 4,
    GENAPI_INFO_MINIMUM = 5, GENAPI_INFO_INCREMENT = 6, GENAPI_INFO_UNIT = 7, GENAPI_INFO_DESCRIPTION = 8,
    GENAPI_INFO_TOOLTIP = 9, GENAPI_INFO_REPRESENTATION = 10, GENAPI_INFO_DISPLAY_NAME = 14,
    GENAPI_INFO_EVENT_ID = 17, GENAPI_INFO_PRINCIPAL_INTERFACE = 20, GENAPI_INFO_IS_SELECTOR = 27,
    GENAPI_INFO_CHUNK_ID = 29
};

/* GenApiNodeGetList list numbers */
enum {
    GENAPI_LIST_FEATURES = 0, GENAPI_LIST_ENTRIES = 1, GENAPI_LIST_SELECTING = 3, GENAPI_LIST_SELECTED = 4,
    GENAPI_LIST_DEPENDING = 8, GENAPI_LIST_PARENTS = 11
};

/* access modes (info 1) */
enum { GENAPI_AM_NA = 0, GENAPI_AM_RO = 1, GENAPI_AM_WO = 2, GENAPI_AM_RW = 3, GENAPI_AM_NI = 16 };

typedef struct { void *handle; int32_t type; } GENAPI_NODE;  /* passed by value */
typedef void *GENAPI_NODEMAP;
typedef void *GENAPI_PORT;

typedef GENAPI_STATUS (*GENAPI_PORT_READ)(GENAPI_PORT port, int64_t address, void *buffer, int64_t size);
typedef GENAPI_STATUS (*GENAPI_PORT_WRITE)(GENAPI_PORT port, int64_t address, void *buffer, int64_t size);
typedef GENAPI_STATUS (*GENAPI_PORT_ACCESS)(GENAPI_PORT port, int32_t *access);  /* 3 read+write, 0 none */
typedef GENAPI_STATUS (*GENAPI_NODE_CALLBACK)(GENAPI_NODE node, void *user);

/* GenTL's chunk descriptor */
typedef struct { uint64_t ChunkID; ptrdiff_t ChunkOffset; size_t ChunkLength; } SINGLE_CHUNK_DATA;

GENAPI_API GENAPI_STATUS GenApiCreateNodeMapFromMemory(const void *data, size_t size, int32_t zipped, GENAPI_NODEMAP *map);
GENAPI_API GENAPI_STATUS GenApiDestroyNodeMap(GENAPI_NODEMAP map);
GENAPI_API GENAPI_STATUS GenApiGetNodeNames(GENAPI_NODEMAP map, char *buffer, size_t *size);
GENAPI_API GENAPI_STATUS GenApiGetNode(GENAPI_NODEMAP map, const char *name, GENAPI_NODE *node);
GENAPI_API GENAPI_STATUS GenApiConnectPort(GENAPI_NODEMAP map, const char *portName, GENAPI_PORT port,
                                           GENAPI_PORT_READ read, GENAPI_PORT_WRITE write, GENAPI_PORT_ACCESS access);
GENAPI_API GENAPI_STATUS GenApiNodeGetInfo(GENAPI_NODE node, int32_t info, int32_t *kind, void *buffer, size_t *size);
GENAPI_API GENAPI_STATUS GenApiNodeGetList(GENAPI_NODE node, int32_t list, char *buffer, size_t *size);
GENAPI_API GENAPI_STATUS GenApiNodeGetValue(GENAPI_NODE node, int32_t flags, int32_t *kind, void *buffer, size_t *size);
GENAPI_API GENAPI_STATUS GenApiNodeSetValue(GENAPI_NODE node, int32_t flags, int32_t kind, const void *buffer, size_t size);
GENAPI_API GENAPI_STATUS GenApiNodeInvalidate(GENAPI_NODE node);
GENAPI_API GENAPI_STATUS GenApiNodeRegisterCallback(GENAPI_NODE node, int32_t type, GENAPI_NODE_CALLBACK cb, void *user,
                                                    int64_t *context);
GENAPI_API GENAPI_STATUS GenApiNodeDeregisterCallback(GENAPI_NODE node, int64_t context);
GENAPI_API GENAPI_STATUS GenApiAttachBuffer(GENAPI_NODEMAP map, const SINGLE_CHUNK_DATA *chunks, size_t count, void *base);
GENAPI_API GENAPI_STATUS GenApiDetachBuffer(GENAPI_NODEMAP map);
GENAPI_API GENAPI_STATUS GenApiDeliverEvent(GENAPI_NODEMAP map, uint64_t eventId, const void *data, size_t size);

#ifdef __cplusplus
}
#endif

#endif
