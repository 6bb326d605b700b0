/*
 * sim_port.c - ports of SimCam.cti, the stand-in GenTL producer that simulates a camera system
 * for the EvvoVik tests and the example (not a real driver).
 *
 * Every module's port has SIM_REG_SIZE bytes of little-endian registers at address 0 and its XML
 * description at SIM_XML_ADDR: SimTL.xml, SimIF.xml, SimDevLocal.xml as plain text, SimCam.xml as a
 * ZIP archive built with zlib at GCInitLib. The stream's XML is the file SimStream.xml next to the
 * .cti. Writes are allowed only to the writable registers; some writes have side effects (triggers,
 * acquisition start/stop, payload size).
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <zlib.h>
#include "simcam.h"

typedef struct { unsigned addr, len; } range;

static const range wr_sys[] = { { SYS_REG_IFCOUNT, 8 }, { 0, 0 } };
static const range wr_if[] = { { IF_REG_TRIGGER, 4 }, { 0, 0 } };
static const range wr_dev[] = { { DEV_REG_ENDIANESS, 0x48 }, { 0, 0 } };
static const range wr_ds[] = { { DS_REG_HANDLING_MODE, 8 }, { 0, 0 } };
static const range wr_cam[] = {
    { CAM_REG_USERID, 16 }, { CAM_REG_WIDTH, 0x14 }, { CAM_REG_ACQSTART, 0x10 },
    { CAM_REG_GAINSELECTOR, 0xC }, { CAM_REG_IPADDRESS, 0x10 }, { CAM_REG_CHUNKCONTROL, 4 },
    { CAM_REG_TESTEVENT, 8 }, { 0, 0 } };

static const struct {
    const char *port, *module, *file;
    const range *writable;
} port_desc[] = {
    [K_SYSTEM] = { "TLPort", "TLSystem", "SimTL.xml", wr_sys },
    [K_IF] = { "IFPort", "TLInterface", "SimIF.xml", wr_if },
    [K_DEV] = { "DevPort", "TLDevice", "SimDevLocal.xml", wr_dev },
    [K_REMOTE] = { "Device", "Device", "SimCam.zip", wr_cam },
    [K_STREAM] = { "StreamPort", "TLDataStream", "SimStream.xml", wr_ds },
};

static unsigned char *g_zip;
static size_t g_zip_len;

/* ------------------------------------------------------------------ little-endian registers */

static uint64_t get_le(const unsigned char *p, int len)
{
    uint64_t v = 0;
    while (len--)
        v = v << 8 | p[len];
    return v;
}

static void put_le(unsigned char *p, uint64_t v, int len)
{
    int i;
    for (i = 0; i < len; i++, v >>= 8)
        p[i] = (unsigned char)v;
}

static void put_double(unsigned char *p, double d)
{
    uint64_t bits;
    memcpy(&bits, &d, 8);
    put_le(p, bits, 8);
}

uint32_t sim_rd32(const sim_node *n, unsigned addr)
{
    return (uint32_t)get_le(n->regs + addr, 4);
}

void sim_wr32(sim_node *n, unsigned addr, uint32_t v)
{
    put_le(n->regs + addr, v, 4);
}

/* register text of at most len bytes (NUL-padded); out must hold len + 1 bytes */
void sim_reg_string(const sim_node *n, unsigned addr, unsigned len, char *out)
{
    memcpy(out, n->regs + addr, len);
    out[len] = 0;
}

static void set_string(sim_node *n, unsigned addr, unsigned len, const char *s)
{
    size_t l = strlen(s);
    memset(n->regs + addr, 0, len);
    memcpy(n->regs + addr, s, l < len ? l : len);
}

uint64_t sim_payload_size(sim_device *d)
{
    uint32_t pf = sim_rd32(&d->remote, CAM_REG_PIXELFORMAT);
    uint64_t bpp = pf == PFNC_MONO16 ? 2 : pf == PFNC_RGB8 ? 3 : 1;
    uint64_t size = (uint64_t)sim_rd32(&d->remote, CAM_REG_WIDTH) * sim_rd32(&d->remote, CAM_REG_HEIGHT) * bpp;
    if (sim_rd32(&d->remote, CAM_REG_CHUNKCONTROL) & 1)
        size += SIM_CHUNK_SIZE;
    return size;
}

void sim_update_payload(sim_device *d)
{
    uint64_t size = sim_payload_size(d);
    sim_wr32(&d->remote, CAM_REG_PAYLOADSIZE, size > 0xFFFFFFFFu ? 0xFFFFFFFFu : (uint32_t)size);
}

void sim_port_init(sim_node *n)
{
    const sim_dev_desc *dd = &g_dev_desc[n->index];
    memset(n->regs, 0, sizeof n->regs);
    switch (n->kind) {
    case K_SYSTEM:
        set_string(n, SYS_REG_TLID, 32, "SimTL");
        sim_wr32(n, SYS_REG_IFCOUNT, 2);
        break;
    case K_IF:
        set_string(n, IF_REG_ID, 32, sim_if_id(n->index));
        break;
    case K_DEV:
        set_string(n, DEV_REG_ID, 32, dd->id);
        sim_wr32(n, DEV_REG_ENDIANESS, 1);   /* Legacy */
        break;
    case K_STREAM:
        set_string(n, DS_REG_ID, 32, "Stream0");
        break;
    case K_REMOTE:
        set_string(n, CAM_REG_MODEL, 32, dd->model);
        set_string(n, CAM_REG_SERIAL, 32, dd->serial);
        set_string(n, CAM_REG_USERID, 16, dd->user);
        put_double(n->regs + CAM_REG_TEMPERATURE, 42.5);
        sim_wr32(n, CAM_REG_WIDTH, 640);
        sim_wr32(n, CAM_REG_HEIGHT, 480);
        sim_wr32(n, CAM_REG_PIXELFORMAT, PFNC_MONO8);
        put_double(n->regs + CAM_REG_EXPOSURE, 5000.0);
        sim_wr32(n, CAM_REG_IPADDRESS, 0xC0A8010Au);
        put_le(n->regs + CAM_REG_MACADDRESS, 0x0030531A2B3CULL, 8);
        sim_update_payload(sim_dev_of(n));
        break;
    }
}

/* side effects of a register write */
static void on_write(sim_node *n, uint64_t addr, size_t len)
{
#define HIT(a) ((a) < addr + len && addr < (a) + 4u)
    sim_device *d;
    switch (n->kind) {
    case K_SYSTEM: if (HIT(SYS_REG_TRIGGER)) sim_trigger(n, sim_rd32(n, SYS_REG_TRIGGER)); break;
    case K_IF: if (HIT(IF_REG_TRIGGER)) sim_trigger(n, sim_rd32(n, IF_REG_TRIGGER)); break;
    case K_DEV: if (HIT(DEV_REG_TRIGGER)) sim_trigger(n, sim_rd32(n, DEV_REG_TRIGGER)); break;
    case K_STREAM: if (HIT(DS_REG_TRIGGER)) sim_trigger(n, sim_rd32(n, DS_REG_TRIGGER)); break;
    case K_REMOTE:
        d = sim_dev_of(n);
        /* command registers clear themselves once executed */
        if (HIT(CAM_REG_ACQSTART) && sim_rd32(n, CAM_REG_ACQSTART)) {
            d->acq_active = 1;
            sim_wr32(n, CAM_REG_ACQSTART, 0);
        }
        if (HIT(CAM_REG_ACQSTOP) && sim_rd32(n, CAM_REG_ACQSTOP)) {
            d->acq_active = 0;
            sim_wr32(n, CAM_REG_ACQSTOP, 0);
        }
        if (HIT(CAM_REG_TESTEVENT) && sim_rd32(n, CAM_REG_TESTEVENT)) {
            sim_wr32(n, CAM_REG_TESTEVENT, 0);
            sim_trigger(&d->node, EVENT_REMOTE_DEVICE);
        }
        if (HIT(CAM_REG_TRIGGER))
            sim_trigger(&d->node, sim_rd32(n, CAM_REG_TRIGGER));
        sim_update_payload(d);
        break;
    }
#undef HIT
}

/* ------------------------------------------------------------------ XML and ZIP */

int sim_zip_build(void)
{
    static const char name[] = "SimCam.xml";
    const unsigned nlen = sizeof name - 1;
    const unsigned dos_date = (44u << 9) | (1u << 5) | 1u;   /* 2024-01-01 */
    uLong crc = crc32(crc32(0L, Z_NULL, 0), sim_xml_SimCam, (uInt)sim_xml_SimCam_len);
    z_stream zs;
    size_t clen, cd, cap;
    unsigned char *p;

    memset(&zs, 0, sizeof zs);
    if (deflateInit2(&zs, Z_BEST_COMPRESSION, Z_DEFLATED, -15, 8, Z_DEFAULT_STRATEGY) != Z_OK)
        return 0;
    cap = 30 + nlen + deflateBound(&zs, (uLong)sim_xml_SimCam_len) + 46 + nlen + 22;
    if (!(g_zip = calloc(1, cap))) {
        deflateEnd(&zs);
        return 0;
    }
    zs.next_in = (Bytef *)sim_xml_SimCam;
    zs.avail_in = (uInt)sim_xml_SimCam_len;
    zs.next_out = g_zip + 30 + nlen;
    zs.avail_out = (uInt)(cap - 30 - nlen);
    if (deflate(&zs, Z_FINISH) != Z_STREAM_END) {
        deflateEnd(&zs);
        sim_zip_free();
        return 0;
    }
    clen = zs.total_out;
    deflateEnd(&zs);

    p = g_zip;                                 /* local file header */
    put_le(p, 0x04034b50, 4); put_le(p + 4, 20, 2); put_le(p + 6, 0, 2); put_le(p + 8, 8, 2);
    put_le(p + 10, 0, 2); put_le(p + 12, dos_date, 2); put_le(p + 14, crc, 4);
    put_le(p + 18, clen, 4); put_le(p + 22, sim_xml_SimCam_len, 4); put_le(p + 26, nlen, 2);
    put_le(p + 28, 0, 2); memcpy(p + 30, name, nlen);

    cd = 30 + nlen + clen;                     /* central directory */
    p = g_zip + cd;
    put_le(p, 0x02014b50, 4); put_le(p + 4, 20, 2); put_le(p + 6, 20, 2); put_le(p + 8, 0, 2);
    put_le(p + 10, 8, 2); put_le(p + 12, 0, 2); put_le(p + 14, dos_date, 2); put_le(p + 16, crc, 4);
    put_le(p + 20, clen, 4); put_le(p + 24, sim_xml_SimCam_len, 4); put_le(p + 28, nlen, 2);
    put_le(p + 30, 0, 2); put_le(p + 32, 0, 2); put_le(p + 34, 0, 2); put_le(p + 36, 0, 2);
    put_le(p + 38, 0, 4); put_le(p + 42, 0, 4); memcpy(p + 46, name, nlen);

    p += 46 + nlen;                            /* end of central directory */
    put_le(p, 0x06054b50, 4); put_le(p + 4, 0, 2); put_le(p + 6, 0, 2); put_le(p + 8, 1, 2);
    put_le(p + 10, 1, 2); put_le(p + 12, 46 + nlen, 4); put_le(p + 16, cd, 4); put_le(p + 20, 0, 2);
    g_zip_len = cd + 46 + nlen + 22;
    return 1;
}

void sim_zip_free(void)
{
    free(g_zip);
    g_zip = NULL;
    g_zip_len = 0;
}

/* the description in port memory (NULL for the stream: its XML is a file) */
static const unsigned char *xml_of(int kind, size_t *len)
{
    switch (kind) {
    case K_SYSTEM: *len = sim_xml_SimTL_len; return sim_xml_SimTL;
    case K_IF: *len = sim_xml_SimIF_len; return sim_xml_SimIF;
    case K_DEV: *len = sim_xml_SimDevLocal_len; return sim_xml_SimDevLocal;
    case K_REMOTE: *len = g_zip_len; return g_zip;
    }
    *len = 0;
    return NULL;
}

static void stream_xml_path(char *out, size_t size)
{
    const char *slash = strrchr(g_cti_path, '/');
    int dir = slash ? (int)(slash - g_cti_path) : 0;
    snprintf(out, size, "%.*s/SimStream.xml", dir, g_cti_path);
}

static void port_url(const sim_node *n, char *out, size_t size)
{
    size_t len;
    if (xml_of(n->kind, &len)) {
        snprintf(out, size, "Local:%s;%llX;%llX", port_desc[n->kind].file,
                 (unsigned long long)SIM_XML_ADDR, (unsigned long long)len);
    } else {
        char path[4200];
        stream_xml_path(path, sizeof path);
        snprintf(out, size, "file://%s", path);
    }
}

/* ------------------------------------------------------------------ port functions */

/* the port behind a handle; buffer handles have none */
static GC_ERROR get_port(void *h, sim_node **n)
{
    if ((*n = sim_find_node(h)))
        return GC_ERR_SUCCESS;
    return sim_is_buffer_handle(h) ? GC_ERR_NOT_IMPLEMENTED : GC_ERR_INVALID_HANDLE;
}

GC_API GCGetPortInfo(void *hPort, int32_t iInfoCmd, INFO_DATATYPE *piType, void *pBuffer, size_t *piSize)
{
    sim_node *n;
    const char *id = "SimTL", *model = "SimCam Producer", *type = "Mixed", *version = "1.5.0";
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if ((rc = get_port(hPort, &n)))
        return sim_leave(rc);
    if (n->kind == K_IF) {
        id = sim_if_id(n->index);
        model = sim_if_name(n->index);
        type = sim_if_tltype(n->index);
    } else if (n->kind != K_SYSTEM) {
        const sim_dev_desc *dd = &g_dev_desc[n->index];
        id = n->kind == K_STREAM ? "Stream0" : dd->id;
        model = dd->model;
        type = dd->tltype;
        if (n->kind != K_STREAM)
            version = dd->version;
    }
    switch (iInfoCmd) {
    case PORT_INFO_ID: rc = sim_put_str(piType, pBuffer, piSize, id); break;
    case PORT_INFO_VENDOR: rc = sim_put_str(piType, pBuffer, piSize, "EvvoVik"); break;
    case PORT_INFO_MODEL: rc = sim_put_str(piType, pBuffer, piSize, model); break;
    case PORT_INFO_TLTYPE: rc = sim_put_str(piType, pBuffer, piSize, type); break;
    case PORT_INFO_MODULE: rc = sim_put_str(piType, pBuffer, piSize, port_desc[n->kind].module); break;
    case PORT_INFO_LITTLE_ENDIAN:
    case PORT_INFO_ACCESS_READ:
    case PORT_INFO_ACCESS_WRITE: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_BOOL8, 1); break;
    case PORT_INFO_BIG_ENDIAN:
    case PORT_INFO_ACCESS_NA:
    case PORT_INFO_ACCESS_NI: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_BOOL8, 0); break;
    case PORT_INFO_VERSION: rc = sim_put_str(piType, pBuffer, piSize, version); break;
    case PORT_INFO_PORTNAME: rc = sim_put_str(piType, pBuffer, piSize, port_desc[n->kind].port); break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API GCGetNumPortURLs(void *hPort, uint32_t *piNumURLs)
{
    sim_node *n;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if ((rc = get_port(hPort, &n)))
        return sim_leave(rc);
    if (!piNumURLs)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    *piNumURLs = 1;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API GCGetPortURL(void *hPort, char *sURL, size_t *piSize)
{
    sim_node *n;
    char url[4300];
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if ((rc = get_port(hPort, &n)))
        return sim_leave(rc);
    port_url(n, url, sizeof url);
    return sim_leave(sim_put_str(NULL, sURL, piSize, url));
}

GC_API GCGetPortURLInfo(void *hPort, uint32_t iURLIndex, int32_t iInfoCmd, INFO_DATATYPE *piType,
                        void *pBuffer, size_t *piSize)
{
    sim_node *n;
    char url[4300], path[4200];
    size_t len;
    struct stat st;
    int local;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if ((rc = get_port(hPort, &n)))
        return sim_leave(rc);
    if (iURLIndex != 0)
        return sim_leave(GC_ERR_INVALID_INDEX);
    local = xml_of(n->kind, &len) != NULL;
    if (!local) {
        stream_xml_path(path, sizeof path);
        len = stat(path, &st) == 0 ? (size_t)st.st_size : 0;
    }
    switch (iInfoCmd) {
    case URL_INFO_URL:
        port_url(n, url, sizeof url);
        rc = sim_put_str(piType, pBuffer, piSize, url);
        break;
    case URL_INFO_SCHEMA_VER_MAJOR:
    case URL_INFO_SCHEMA_VER_MINOR:
    case URL_INFO_FILE_VER_MAJOR: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_INT32, 1); break;
    case URL_INFO_FILE_VER_MINOR:
    case URL_INFO_FILE_VER_SUBMINOR: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_INT32, 0); break;
    case URL_INFO_FILE_REGISTER_ADDRESS:
        rc = local ? sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, SIM_XML_ADDR)
                   : GC_ERR_NOT_AVAILABLE;
        break;
    case URL_INFO_FILE_SIZE: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, len); break;
    case URL_INFO_SCHEME:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_INT32, local ? URL_SCHEME_LOCAL : URL_SCHEME_FILE);
        break;
    case URL_INFO_FILENAME:
        rc = sim_put_str(piType, pBuffer, piSize, local ? port_desc[n->kind].file : path);
        break;
    case URL_INFO_FILE_SHA1_HASH: rc = GC_ERR_NOT_AVAILABLE; break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API GCReadPort(void *hPort, uint64_t iAddress, void *pBuffer, size_t *piSize)
{
    sim_node *n;
    const unsigned char *xml;
    size_t xlen, len;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if ((rc = get_port(hPort, &n)))
        return sim_leave(rc);
    if (!piSize || (!pBuffer && *piSize))
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    len = *piSize;
    xml = xml_of(n->kind, &xlen);
    if (iAddress < SIM_REG_SIZE && len <= SIM_REG_SIZE - iAddress)
        memcpy(pBuffer, n->regs + iAddress, len);
    else if (xml && iAddress >= SIM_XML_ADDR && iAddress - SIM_XML_ADDR <= xlen &&
             len <= xlen - (iAddress - SIM_XML_ADDR))
        memcpy(pBuffer, xml + (iAddress - SIM_XML_ADDR), len);
    else
        return sim_leave(GC_ERR_INVALID_ADDRESS);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API GCWritePort(void *hPort, uint64_t iAddress, const void *pBuffer, size_t *piSize)
{
    sim_node *n;
    const range *r;
    size_t len;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if ((rc = get_port(hPort, &n)))
        return sim_leave(rc);
    if (!piSize || (!pBuffer && *piSize))
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    len = *piSize;
    if (!(iAddress < SIM_REG_SIZE && len <= SIM_REG_SIZE - iAddress))
        return sim_leave(GC_ERR_INVALID_ADDRESS);
    for (r = port_desc[n->kind].writable; r->len; r++)
        if (iAddress >= r->addr && iAddress + len <= r->addr + r->len)
            break;
    if (!r->len)
        return sim_leave(GC_ERR_ACCESS_DENIED);
    if (len) {
        memcpy(n->regs + iAddress, pBuffer, len);
        on_write(n, iAddress, len);
    }
    return sim_leave(GC_ERR_SUCCESS);
}
