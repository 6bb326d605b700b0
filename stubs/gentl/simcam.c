/*
 * simcam.c - SimCam.cti, a stand-in GenTL producer (GenTL 1.5 C ABI) that simulates a camera
 * system so that EvvoVik, its tests and the example run without hardware. Not a real driver.
 *
 * Simulated system (the XML descriptions beside this file list the features and their registers):
 *   System "SimTL" -> interfaces SimIF0 (GEV), SimIF1 (U3V), SimIF2 (Custom, no devices)
 *   SimIF0 -> SimDev0 (GEV, SN0001), SimDev1 (U3V, SN0002); SimIF1 -> SimDev2 (U3V, SN0003)
 *   Every device has one data stream "Stream0". Every module has a port with registers at low
 *   addresses and its XML description (SimTL.xml, SimIF.xml, SimDevLocal.xml, the zipped SimCam.xml)
 *   at 0x100000; the stream's XML is the file SimStream.xml next to the .cti.
 *
 * Test triggers (register writes through GCWritePort, i.e. features of the XML descriptions):
 *   SimEventTrigger = N   (every module; IntReg, 4 bytes) fires event type N on that module:
 *       0 ERROR, 5 MODULE, 1000 CUSTOM on any module; on the device module also
 *       2 FEATURE_INVALIDATE / 3 FEATURE_CHANGE (ID/VALUE from SimEventFeatureName/Value) and
 *       4 REMOTE_DEVICE (same as TestEventGenerate). The remote device's SimEventTrigger fires
 *       on the device module. Other values are ignored.
 *   SimInterfaceCount     (system, 1..3, default 2) number of interfaces TLUpdateInterfaceList lists.
 *   TestEventGenerate     (remote device command) fires EVENT_REMOTE_DEVICE, ID "9001".
 *   AcquisitionStart/Stop (remote device commands) start/stop frame generation; frames (one per
 *                         10 ms) are produced only while DSStartAcquisition is active as well.
 *   ChunkModeActive       (remote device) appends 24 bytes of chunk data (ChunkID 0x1001) to images.
 *
 * Source files: simcam.c (library, system, interface and device functions), sim_port.c (port
 * registers, URLs, XML and ZIP), sim_stream.c (data stream, buffers, acquisition thread),
 * sim_event.c (event objects and the triggers).
 */
#include <dlfcn.h>
#include <limits.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "simcam.h"

pthread_mutex_t g_lock = PTHREAD_MUTEX_INITIALIZER;
int g_init;
sim_system *g_sys;
char g_cti_path[4096];

static const char *const if_ids[SIM_NUM_IF] = { "SimIF0", "SimIF1", "SimIF2" };
static const char *const if_names[SIM_NUM_IF] = {
    "Simulated Interface 0", "Simulated Interface 1", "Simulated Interface 2" };
static const char *const if_types[SIM_NUM_IF] = { "GEV", "U3V", "Custom" };

const sim_dev_desc g_dev_desc[SIM_NUM_DEV] = {
    { "SimDev0", "GEV", "SimCam GEV", "SN0001", "EvvoVik SimCam GEV (SN0001)", "Left", "1.2.3", 0 },
    { "SimDev1", "U3V", "SimCam U3V", "SN0002", "EvvoVik SimCam U3V (SN0002)", "Right", "2.0.0", 0 },
    { "SimDev2", "U3V", "SimCam U3V", "SN0003", "EvvoVik SimCam U3V (SN0003)", "Spare", "2.0.0", 1 },
};

const char *sim_if_id(int i) { return if_ids[i]; }
const char *sim_if_name(int i) { return if_names[i]; }
const char *sim_if_tltype(int i) { return if_types[i]; }

/* ------------------------------------------------------------------ helpers */

GC_ERROR sim_enter(void)
{
    pthread_mutex_lock(&g_lock);
    if (!g_init) {
        pthread_mutex_unlock(&g_lock);
        return GC_ERR_NOT_INITIALIZED;
    }
    return GC_ERR_SUCCESS;
}

GC_ERROR sim_leave(GC_ERROR rc)
{
    pthread_mutex_unlock(&g_lock);
    return rc;
}

void sim_cond_init(pthread_cond_t *c)
{
    pthread_condattr_t attr;
    pthread_condattr_init(&attr);
    pthread_condattr_setclock(&attr, CLOCK_MONOTONIC);
    pthread_cond_init(c, &attr);
    pthread_condattr_destroy(&attr);
}

uint64_t sim_now_ns(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint64_t)ts.tv_sec * 1000000000u + (uint64_t)ts.tv_nsec;
}

/* GenTL info rule: pBuffer NULL -> size only; else copy if it fits. */
GC_ERROR sim_put(INFO_DATATYPE *piType, void *pBuffer, size_t *piSize, INFO_DATATYPE type,
                 const void *data, size_t len)
{
    if (!piSize)
        return GC_ERR_INVALID_PARAMETER;
    if (piType)
        *piType = type;
    if (pBuffer) {
        if (*piSize < len) {
            *piSize = len;
            return GC_ERR_BUFFER_TOO_SMALL;
        }
        memcpy(pBuffer, data, len);
    }
    *piSize = len;
    return GC_ERR_SUCCESS;
}

GC_ERROR sim_put_str(INFO_DATATYPE *piType, void *pBuffer, size_t *piSize, const char *s)
{
    return sim_put(piType, pBuffer, piSize, INFO_DATATYPE_STRING, s, strlen(s) + 1);
}

/* numeric info of the given GenTL type, stored with that type's size */
GC_ERROR sim_put_u64(INFO_DATATYPE *piType, void *pBuffer, size_t *piSize, INFO_DATATYPE type, uint64_t v)
{
    union { uint8_t b; int32_t i32; uint32_t u32; uint64_t u64; size_t sz; void *p; } u;
    size_t len;
    switch (type) {
    case INFO_DATATYPE_BOOL8: u.b = v != 0; len = 1; break;
    case INFO_DATATYPE_INT32: u.i32 = (int32_t)v; len = 4; break;
    case INFO_DATATYPE_UINT32: u.u32 = (uint32_t)v; len = 4; break;
    case INFO_DATATYPE_SIZET: u.sz = (size_t)v; len = sizeof(size_t); break;
    case INFO_DATATYPE_PTR: u.p = (void *)(uintptr_t)v; len = sizeof(void *); break;
    default: u.u64 = v; len = 8; break;
    }
    return sim_put(piType, pBuffer, piSize, type, &u, len);
}

/* The open module a handle refers to, or NULL. Handles are addresses inside g_sys. */
sim_node *sim_find_node(void *h)
{
    int i;
    if (!h || !g_sys)
        return NULL;
    if (!g_sys->node.open)
        return NULL;
    if (h == &g_sys->node)
        return &g_sys->node;
    for (i = 0; i < SIM_NUM_IF; i++)
        if (h == &g_sys->ifs[i] && g_sys->ifs[i].open)
            return &g_sys->ifs[i];
    for (i = 0; i < SIM_NUM_DEV; i++) {
        sim_device *d = &g_sys->devs[i];
        if (!d->node.open)
            continue;
        if (h == &d->node)
            return &d->node;
        if (h == &d->remote)
            return &d->remote;
        if (h == &d->stream.node && d->stream.node.open)
            return &d->stream.node;
    }
    return NULL;
}

sim_node *sim_find_kind(void *h, int kind)
{
    sim_node *n = sim_find_node(h);
    return n && n->kind == kind ? n : NULL;
}

sim_device *sim_dev_of(sim_node *n)
{
    return &g_sys->devs[n->index];
}

int sim_is_buffer_handle(void *h)
{
    int i;
    for (i = 0; g_sys && h && i < SIM_NUM_DEV; i++) {
        sim_buffer *b;
        if (!g_sys->devs[i].node.open || !g_sys->devs[i].stream.node.open)
            continue;
        for (b = g_sys->devs[i].stream.buffers; b; b = b->next)
            if ((void *)b == h)
                return 1;
    }
    return 0;
}

/* Closing marks a module closed first: stopping a stream releases g_lock while its thread is
 * joined, and the handles must already be invalid then. */
static void dev_close(sim_device *d)
{
    d->node.open = 0;
    d->acq_active = 0;
    if (d->stream.node.open)
        sim_stream_close(&d->stream);
    sim_events_free(&d->node);
}

static void if_close(int i)
{
    int k;
    g_sys->ifs[i].open = 0;
    for (k = 0; k < SIM_NUM_DEV; k++)
        if (g_dev_desc[k].iface == i && g_sys->devs[k].node.open)
            dev_close(&g_sys->devs[k]);
    sim_events_free(&g_sys->ifs[i]);
}

static void tl_close(void)
{
    int i;
    g_sys->node.open = 0;
    for (i = 0; i < SIM_NUM_IF; i++)
        if_close(i);
    for (i = 0; i < SIM_NUM_DEV; i++) {
        if (g_sys->devs[i].node.open)
            dev_close(&g_sys->devs[i]);
        pthread_cond_destroy(&g_sys->devs[i].stream.wake);
    }
    sim_events_free(&g_sys->node);
    free(g_sys);
    g_sys = NULL;
}

/* ------------------------------------------------------------------ library */

GC_API GCInitLib(void)
{
    Dl_info info;
    char buf[PATH_MAX];
    pthread_mutex_lock(&g_lock);
    if (g_init)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    g_cti_path[0] = 0;
    if (dladdr(&g_init, &info) && info.dli_fname) {    /* any address inside the .cti */
        const char *p = realpath(info.dli_fname, buf) ? buf : info.dli_fname;
        snprintf(g_cti_path, sizeof g_cti_path, "%s", p);
    }
    if (!sim_zip_build())
        return sim_leave(GC_ERR_ERROR);
    g_init = 1;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API GCCloseLib(void)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (g_sys)
        tl_close();
    sim_zip_free();
    g_init = 0;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API GCGetInfo(int32_t iInfoCmd, INFO_DATATYPE *piType, void *pBuffer, size_t *piSize)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    switch (iInfoCmd) {
    case TL_INFO_ID: rc = sim_put_str(piType, pBuffer, piSize, "SimTL"); break;
    case TL_INFO_VENDOR: rc = sim_put_str(piType, pBuffer, piSize, "EvvoVik"); break;
    case TL_INFO_MODEL: rc = sim_put_str(piType, pBuffer, piSize, "SimCam Producer"); break;
    case TL_INFO_VERSION: rc = sim_put_str(piType, pBuffer, piSize, "1.5.0"); break;
    case TL_INFO_TLTYPE: rc = sim_put_str(piType, pBuffer, piSize, "Mixed"); break;
    case TL_INFO_NAME: rc = sim_put_str(piType, pBuffer, piSize, "SimCam.cti"); break;
    case TL_INFO_PATHNAME: rc = sim_put_str(piType, pBuffer, piSize, g_cti_path); break;
    case TL_INFO_DISPLAYNAME: rc = sim_put_str(piType, pBuffer, piSize, "SimCam Producer"); break;
    case TL_INFO_CHAR_ENCODING: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_INT32, 0); break;
    case TL_INFO_GENTL_VER_MAJOR: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT32, 1); break;
    case TL_INFO_GENTL_VER_MINOR: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT32, 5); break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

/* ------------------------------------------------------------------ system */

GC_API TLOpen(void **phTL)
{
    int i;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!phTL)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (g_sys)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    g_sys = calloc(1, sizeof *g_sys);
    if (!g_sys)
        return sim_leave(GC_ERR_OUT_OF_MEMORY);
    g_sys->node.kind = K_SYSTEM;
    g_sys->node.open = 1;
    sim_port_init(&g_sys->node);
    for (i = 0; i < SIM_NUM_IF; i++) {
        g_sys->ifs[i].kind = K_IF;
        g_sys->ifs[i].index = i;
        sim_port_init(&g_sys->ifs[i]);
    }
    for (i = 0; i < SIM_NUM_DEV; i++) {
        sim_device *d = &g_sys->devs[i];
        d->node.kind = K_DEV;
        d->remote.kind = K_REMOTE;
        d->stream.node.kind = K_STREAM;
        d->node.index = d->remote.index = d->stream.node.index = i;
        sim_port_init(&d->node);
        sim_port_init(&d->remote);
        sim_port_init(&d->stream.node);
        sim_cond_init(&d->stream.wake);
    }
    *phTL = &g_sys->node;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API TLClose(void *hTL)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hTL, K_SYSTEM))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    tl_close();
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API TLUpdateInterfaceList(void *hTL, bool8_t *pbChanged, uint64_t iTimeout)
{
    uint32_t n;
    GC_ERROR rc = sim_enter();
    (void)iTimeout;
    if (rc)
        return rc;
    if (!sim_find_kind(hTL, K_SYSTEM))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    n = sim_rd32(&g_sys->node, SYS_REG_IFCOUNT);
    n = n < 1 ? 1 : n > SIM_NUM_IF ? SIM_NUM_IF : n;
    if (pbChanged)
        *pbChanged = (int)n != g_sys->num_listed_if;
    g_sys->num_listed_if = (int)n;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API TLGetNumInterfaces(void *hTL, uint32_t *piNumIfaces)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hTL, K_SYSTEM))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!piNumIfaces)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    *piNumIfaces = (uint32_t)g_sys->num_listed_if;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API TLGetInterfaceID(void *hTL, uint32_t iIndex, char *sID, size_t *piSize)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hTL, K_SYSTEM))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (iIndex >= (uint32_t)g_sys->num_listed_if)
        return sim_leave(GC_ERR_INVALID_INDEX);
    return sim_leave(sim_put_str(NULL, sID, piSize, if_ids[iIndex]));
}

static int listed_if(const char *id)
{
    int i;
    for (i = 0; id && i < g_sys->num_listed_if; i++)
        if (!strcmp(id, if_ids[i]))
            return i;
    return -1;
}

GC_API TLGetInterfaceInfo(void *hTL, const char *sIfaceID, int32_t iInfoCmd, INFO_DATATYPE *piType,
                          void *pBuffer, size_t *piSize)
{
    int i;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hTL, K_SYSTEM))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if ((i = listed_if(sIfaceID)) < 0)
        return sim_leave(GC_ERR_INVALID_ID);
    switch (iInfoCmd) {
    case INTERFACE_INFO_ID: rc = sim_put_str(piType, pBuffer, piSize, if_ids[i]); break;
    case INTERFACE_INFO_DISPLAYNAME: rc = sim_put_str(piType, pBuffer, piSize, if_names[i]); break;
    case INTERFACE_INFO_TLTYPE: rc = sim_put_str(piType, pBuffer, piSize, if_types[i]); break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API TLOpenInterface(void *hTL, const char *sIfaceID, void **phIface)
{
    int i;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hTL, K_SYSTEM))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!phIface)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if ((i = listed_if(sIfaceID)) < 0)
        return sim_leave(GC_ERR_INVALID_ID);
    if (g_sys->ifs[i].open)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    g_sys->ifs[i].open = 1;
    *phIface = &g_sys->ifs[i];
    return sim_leave(GC_ERR_SUCCESS);
}

/* ------------------------------------------------------------------ interface */

GC_API IFClose(void *hIface)
{
    sim_node *n;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hIface, K_IF)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if_close(n->index);
    return sim_leave(GC_ERR_SUCCESS);
}

/* index of the k-th device on interface i, or -1 */
static int dev_on_if(int i, int k)
{
    int d;
    for (d = 0; d < SIM_NUM_DEV; d++)
        if (g_dev_desc[d].iface == i && k-- == 0)
            return d;
    return -1;
}

static int listed_dev(int i, const char *id)
{
    int k, d;
    for (k = 0; id && k < g_sys->num_listed_dev[i]; k++)
        if ((d = dev_on_if(i, k)) >= 0 && !strcmp(id, g_dev_desc[d].id))
            return d;
    return -1;
}

GC_API IFUpdateDeviceList(void *hIface, bool8_t *pbChanged, uint64_t iTimeout)
{
    sim_node *n;
    int count = 0;
    GC_ERROR rc = sim_enter();
    (void)iTimeout;
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hIface, K_IF)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    while (dev_on_if(n->index, count) >= 0)
        count++;
    if (pbChanged)
        *pbChanged = count != g_sys->num_listed_dev[n->index];
    g_sys->num_listed_dev[n->index] = count;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API IFGetNumDevices(void *hIface, uint32_t *piNumDevices)
{
    sim_node *n;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hIface, K_IF)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!piNumDevices)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    *piNumDevices = (uint32_t)g_sys->num_listed_dev[n->index];
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API IFGetDeviceID(void *hIface, uint32_t iIndex, char *sIDeviceID, size_t *piSize)
{
    sim_node *n;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hIface, K_IF)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (iIndex >= (uint32_t)g_sys->num_listed_dev[n->index])
        return sim_leave(GC_ERR_INVALID_INDEX);
    rc = sim_put_str(NULL, sIDeviceID, piSize, g_dev_desc[dev_on_if(n->index, (int)iIndex)].id);
    return sim_leave(rc);
}

GC_API IFGetDeviceInfo(void *hIface, const char *sDeviceID, int32_t iInfoCmd, INFO_DATATYPE *piType,
                       void *pBuffer, size_t *piSize)
{
    sim_node *n;
    const sim_dev_desc *dd;
    char user[17];
    int d;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hIface, K_IF)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if ((d = listed_dev(n->index, sDeviceID)) < 0)
        return sim_leave(GC_ERR_INVALID_ID);
    dd = &g_dev_desc[d];
    switch (iInfoCmd) {
    case DEVICE_INFO_ID: rc = sim_put_str(piType, pBuffer, piSize, dd->id); break;
    case DEVICE_INFO_VENDOR: rc = sim_put_str(piType, pBuffer, piSize, "EvvoVik"); break;
    case DEVICE_INFO_MODEL: rc = sim_put_str(piType, pBuffer, piSize, dd->model); break;
    case DEVICE_INFO_TLTYPE: rc = sim_put_str(piType, pBuffer, piSize, dd->tltype); break;
    case DEVICE_INFO_DISPLAYNAME: rc = sim_put_str(piType, pBuffer, piSize, dd->display); break;
    case DEVICE_INFO_ACCESS_STATUS:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_INT32, g_sys->devs[d].node.open ?
                         DEVICE_ACCESS_STATUS_OPEN_READWRITE : DEVICE_ACCESS_STATUS_READWRITE);
        break;
    case DEVICE_INFO_USER_DEFINED_NAME:   /* the remote DeviceUserID register */
        sim_reg_string(&g_sys->devs[d].remote, CAM_REG_USERID, 16, user);
        rc = sim_put_str(piType, pBuffer, piSize, user);
        break;
    case DEVICE_INFO_SERIAL_NUMBER: rc = sim_put_str(piType, pBuffer, piSize, dd->serial); break;
    case DEVICE_INFO_VERSION: rc = sim_put_str(piType, pBuffer, piSize, dd->version); break;
    case DEVICE_INFO_TIMESTAMP_FREQUENCY:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, 1000000000u);
        break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API IFOpenDevice(void *hIface, const char *sDeviceID, int32_t iOpenFlag, void **phDevice)
{
    sim_node *n;
    int d;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hIface, K_IF)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!phDevice)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if ((d = listed_dev(n->index, sDeviceID)) < 0)
        return sim_leave(GC_ERR_INVALID_ID);
    if (iOpenFlag == DEVICE_ACCESS_READONLY)
        return sim_leave(GC_ERR_ACCESS_DENIED);
    if (iOpenFlag != DEVICE_ACCESS_CONTROL && iOpenFlag != DEVICE_ACCESS_EXCLUSIVE)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (g_sys->devs[d].node.open)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    g_sys->devs[d].node.open = 1;
    *phDevice = &g_sys->devs[d].node;
    return sim_leave(GC_ERR_SUCCESS);
}

/* ------------------------------------------------------------------ device */

GC_API DevGetPort(void *hDevice, void **phRemoteDevice)
{
    sim_node *n;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hDevice, K_DEV)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!phRemoteDevice)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    *phRemoteDevice = &sim_dev_of(n)->remote;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DevGetNumDataStreams(void *hDevice, uint32_t *piNumDataStreams)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hDevice, K_DEV))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!piNumDataStreams)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    *piNumDataStreams = 1;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DevGetDataStreamID(void *hDevice, uint32_t iIndex, char *sDataStreamID, size_t *piSize)
{
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!sim_find_kind(hDevice, K_DEV))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (iIndex != 0)
        return sim_leave(GC_ERR_INVALID_INDEX);
    return sim_leave(sim_put_str(NULL, sDataStreamID, piSize, "Stream0"));
}

GC_API DevOpenDataStream(void *hDevice, const char *sDataStreamID, void **phDataStream)
{
    sim_node *n;
    sim_device *d;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hDevice, K_DEV)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!phDataStream)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (!sDataStreamID || strcmp(sDataStreamID, "Stream0"))
        return sim_leave(GC_ERR_INVALID_ID);
    d = sim_dev_of(n);
    if (d->stream.node.open)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    sim_stream_open(&d->stream);
    *phDataStream = &d->stream.node;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DevClose(void *hDevice)
{
    sim_node *n;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_kind(hDevice, K_DEV)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    dev_close(sim_dev_of(n));
    return sim_leave(GC_ERR_SUCCESS);
}
