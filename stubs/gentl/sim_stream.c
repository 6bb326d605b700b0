/*
 * sim_stream.c - data streams of SimCam.cti, the stand-in GenTL producer that simulates a camera
 * system for the EvvoVik tests and the example (not a real driver).
 *
 * Buffers are announced (allocated here), queued into the input pool, filled by the acquisition
 * thread (one frame every 10 ms while DSStartAcquisition and the remote AcquisitionStart are both
 * active) and moved to the output queue; a NEW_BUFFER event hands them to the consumer.
 * Image: Width x Height of the device registers; Mono8 byte = x + y + frameId, Mono16 LE
 * (x + y + frameId) * 257, RGB8 (x + frameId, y + frameId, x + y); chunk data (24 bytes) after the
 * image when ChunkModeActive is set.
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "simcam.h"

#define FRAME_PERIOD_NS 10000000L

static void put_le(unsigned char *p, uint64_t v, int len)
{
    int i;
    for (i = 0; i < len; i++, v >>= 8)
        p[i] = (unsigned char)v;
}

/* ------------------------------------------------------------------ frames */

static void fill_buffer(sim_device *d, sim_buffer *b, uint64_t frame)
{
    uint64_t w = sim_rd32(&d->remote, CAM_REG_WIDTH), h = sim_rd32(&d->remote, CAM_REG_HEIGHT);
    uint32_t pf = sim_rd32(&d->remote, CAM_REG_PIXELFORMAT);
    unsigned bpp = pf == PFNC_MONO16 ? 2 : pf == PFNC_RGB8 ? 3 : 1;
    uint64_t line = w * bpp, image = line * h, fits = image < b->size ? image : b->size;
    uint64_t x, y, pos = 0;
    unsigned c;

    b->chunk_mode = sim_rd32(&d->remote, CAM_REG_CHUNKCONTROL) & 1;
    b->timestamp = sim_now_ns();
    for (y = 0; line && y < h && pos < fits; y++) {
        for (x = 0; x < w && pos < fits; x++) {
            unsigned char px[3];
            uint64_t v = x + y + frame;
            if (bpp == 1) {
                px[0] = (unsigned char)v;
            } else if (bpp == 2) {
                px[0] = (unsigned char)(v * 257);
                px[1] = (unsigned char)(v * 257 >> 8);
            } else {
                px[0] = (unsigned char)(x + frame);
                px[1] = (unsigned char)(y + frame);
                px[2] = (unsigned char)(x + y);
            }
            for (c = 0; c < bpp && pos < fits; c++)
                b->data[pos++] = px[c];
        }
    }
    b->has_chunk = b->chunk_mode && image + SIM_CHUNK_SIZE <= b->size;
    if (b->has_chunk) {
        unsigned char *p = b->data + image;
        put_le(p, frame, 8);
        put_le(p + 8, b->timestamp, 8);
        put_le(p + 16, w, 4);
        put_le(p + 20, h, 4);
    }
    b->filled = 1;
    b->new_data = 1;
    b->incomplete = image > b->size || (b->chunk_mode && !b->has_chunk);
    b->image_size = (size_t)image;
    b->size_filled = (size_t)fits + (b->has_chunk ? SIM_CHUNK_SIZE : 0);
    b->data_size = (size_t)image + (b->chunk_mode ? SIM_CHUNK_SIZE : 0);
    b->width = (size_t)w;
    b->height = (size_t)h;
    b->lines = line ? (size_t)(fits / line) : 0;
    b->frame_id = frame;
    b->pixel_format = pf;
}

static sim_buffer *oldest(sim_stream *s, int state)
{
    sim_buffer *b, *best = NULL;
    for (b = s->buffers; b; b = b->next)
        if (b->state == state && (!best || b->seq < best->seq))
            best = b;
    return best;
}

static void produce_frame(sim_stream *s)
{
    sim_buffer *b;
    if (s->num_to_acquire != GENTL_INFINITE && s->acquired >= s->num_to_acquire)
        return;
    if (!(b = oldest(s, B_INPUT))) {     /* lost frame: it gets no frame id */
        s->num_underrun++;
        return;
    }
    s->num_started++;
    fill_buffer(sim_dev_of(&s->node), b, ++s->frame_id);
    b->state = B_OUTPUT;
    b->seq = ++s->seq;
    s->num_delivered++;
    s->acquired++;
    sim_fire_new_buffer(s, b);
}

static void *acq_thread(void *arg)
{
    sim_stream *s = arg;
    struct timespec next, now;
    pthread_mutex_lock(&g_lock);
    clock_gettime(CLOCK_MONOTONIC, &next);
    while (!s->stop_req) {
        next.tv_nsec += FRAME_PERIOD_NS;
        if (next.tv_nsec >= 1000000000L) {
            next.tv_nsec -= 1000000000L;
            next.tv_sec++;
        }
        while (!s->stop_req && pthread_cond_timedwait(&s->wake, &g_lock, &next) != ETIMEDOUT)
            ;
        if (s->stop_req)
            break;
        if (sim_dev_of(&s->node)->acq_active)
            produce_frame(s);
        clock_gettime(CLOCK_MONOTONIC, &now);   /* fell behind: do not catch up in a burst */
        if ((now.tv_sec - next.tv_sec) * 1000000000LL + (now.tv_nsec - next.tv_nsec) > FRAME_PERIOD_NS)
            next = now;
    }
    pthread_mutex_unlock(&g_lock);
    return NULL;
}

void sim_stream_stop_engine(sim_stream *s)
{
    sim_dev_of(&s->node)->acq_active = 0;
    s->grabbing = 0;
    if (s->thread_running && !s->joining) {
        s->joining = 1;
        s->stop_req = 1;
        pthread_cond_broadcast(&s->wake);
        pthread_mutex_unlock(&g_lock);
        pthread_join(s->thread, NULL);
        pthread_mutex_lock(&g_lock);
        s->joining = 0;
        s->thread_running = 0;
    }
}

/* ------------------------------------------------------------------ stream module */

void sim_stream_open(sim_stream *s)
{
    s->buffers = NULL;
    s->seq = s->frame_id = s->num_delivered = s->num_underrun = s->num_started = s->acquired = 0;
    s->grabbing = s->stop_req = s->thread_running = s->joining = 0;
    s->node.open = 1;
}

void sim_stream_close(sim_stream *s)
{
    s->node.open = 0;                   /* first: the handle is invalid while the thread is joined */
    sim_stream_stop_engine(s);
    sim_events_free(&s->node);
    while (s->buffers) {
        sim_buffer *b = s->buffers;
        s->buffers = b->next;
        free(b->data);
        free(b);
    }
}

/* the NEW_BUFFER event handed the buffer to the consumer: it leaves the output queue */
void sim_stream_delivered(sim_buffer *b)
{
    if (b->state == B_OUTPUT)
        b->state = B_IDLE;
}

static sim_stream *get_stream(void *h)
{
    sim_node *n = sim_find_kind(h, K_STREAM);
    return n ? &sim_dev_of(n)->stream : NULL;
}

static sim_buffer *get_buffer(sim_stream *s, void *h)
{
    sim_buffer *b;
    for (b = s->buffers; b; b = b->next)
        if ((void *)b == h)
            return b;
    return NULL;
}

GC_API DSClose(void *hDataStream)
{
    sim_stream *s;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    sim_stream_close(s);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSAllocAndAnnounceBuffer(void *hDataStream, size_t iSize, void *pPrivate, void **phBuffer)
{
    sim_stream *s;
    sim_buffer *b, **tail;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!iSize || !phBuffer)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (!(b = calloc(1, sizeof *b)) || !(b->data = calloc(1, iSize))) {
        free(b);
        return sim_leave(GC_ERR_OUT_OF_MEMORY);
    }
    b->size = iSize;
    b->priv = pPrivate;
    for (tail = &s->buffers; *tail; tail = &(*tail)->next)
        ;
    *tail = b;
    *phBuffer = b;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSRevokeBuffer(void *hDataStream, void *hBuffer, void **pBuffer, void **pPrivate)
{
    sim_stream *s;
    sim_buffer *b, **pp;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)) || !(b = get_buffer(s, hBuffer)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (s->grabbing && b->state != B_IDLE)
        return sim_leave(GC_ERR_BUSY);
    for (pp = &s->buffers; *pp != b; pp = &(*pp)->next)
        ;
    *pp = b->next;
    sim_drop_buffer_events(s, b);
    if (pBuffer)
        *pBuffer = NULL;   /* the memory was allocated by the producer and is freed here */
    if (pPrivate)
        *pPrivate = b->priv;
    free(b->data);
    free(b);
    return sim_leave(GC_ERR_SUCCESS);
}

static void to_input(sim_stream *s, sim_buffer *b)
{
    b->state = B_INPUT;
    b->seq = ++s->seq;
    b->new_data = 0;
    b->size_filled = b->data_size = 0;
}

GC_API DSQueueBuffer(void *hDataStream, void *hBuffer)
{
    sim_stream *s;
    sim_buffer *b;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)) || !(b = get_buffer(s, hBuffer)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (b->state != B_IDLE)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    to_input(s, b);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSFlushQueue(void *hDataStream, int32_t iOperation)
{
    sim_stream *s;
    sim_buffer *b;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    switch (iOperation) {
    case ACQ_QUEUE_INPUT_TO_OUTPUT:     /* in input order, announced through NEW_BUFFER */
        while ((b = oldest(s, B_INPUT))) {
            b->state = B_OUTPUT;
            b->seq = ++s->seq;
            sim_fire_new_buffer(s, b);
        }
        break;
    case ACQ_QUEUE_UNQUEUED_TO_INPUT:
    case ACQ_QUEUE_ALL_TO_INPUT:        /* all: the output queue and the unqueued buffers */
        for (b = s->buffers; b; b = b->next) {
            if (b->state == B_OUTPUT && iOperation == ACQ_QUEUE_ALL_TO_INPUT) {
                sim_drop_buffer_events(s, b);
                to_input(s, b);
            } else if (b->state == B_IDLE) {
                to_input(s, b);
            }
        }
        break;
    case ACQ_QUEUE_OUTPUT_DISCARD:
    case ACQ_QUEUE_ALL_DISCARD:
        for (b = s->buffers; b; b = b->next) {
            if (b->state == B_OUTPUT) {
                sim_drop_buffer_events(s, b);
                b->state = B_IDLE;
            } else if (b->state == B_INPUT && iOperation == ACQ_QUEUE_ALL_DISCARD) {
                b->state = B_IDLE;
            }
        }
        break;
    default:
        rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API DSStartAcquisition(void *hDataStream, int32_t iStartFlags, uint64_t iNumToAcquire)
{
    sim_stream *s;
    GC_ERROR rc = sim_enter();
    (void)iStartFlags;
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!iNumToAcquire)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (s->grabbing || s->thread_running)
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    s->frame_id = s->num_delivered = s->acquired = 0;
    s->num_to_acquire = iNumToAcquire;
    s->stop_req = 0;
    if (pthread_create(&s->thread, NULL, acq_thread, s))
        return sim_leave(GC_ERR_ERROR);
    s->thread_running = 1;
    s->grabbing = 1;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSStopAcquisition(void *hDataStream, int32_t iStopFlags)
{
    sim_stream *s;
    GC_ERROR rc = sim_enter();
    (void)iStopFlags;
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    sim_stream_stop_engine(s);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSGetInfo(void *hDataStream, int32_t iInfoCmd, INFO_DATATYPE *piType, void *pBuffer, size_t *piSize)
{
    sim_stream *s;
    sim_buffer *b;
    size_t announced = 0, queued = 0, waiting = 0;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    for (b = s->buffers; b; b = b->next) {
        announced++;
        queued += b->state == B_INPUT;
        waiting += b->state == B_OUTPUT;
    }
    switch (iInfoCmd) {
    case STREAM_INFO_ID: rc = sim_put_str(piType, pBuffer, piSize, "Stream0"); break;
    case STREAM_INFO_NUM_DELIVERED:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, s->num_delivered); break;
    case STREAM_INFO_NUM_UNDERRUN:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, s->num_underrun); break;
    case STREAM_INFO_NUM_ANNOUNCED: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, announced); break;
    case STREAM_INFO_NUM_QUEUED: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, queued); break;
    case STREAM_INFO_NUM_AWAIT_DELIVERY: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, waiting); break;
    case STREAM_INFO_NUM_STARTED:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, s->num_started); break;
    case STREAM_INFO_PAYLOAD_SIZE:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, sim_payload_size(sim_dev_of(&s->node)));
        break;
    case STREAM_INFO_IS_GRABBING: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_BOOL8, s->grabbing); break;
    case STREAM_INFO_DEFINES_PAYLOADSIZE: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_BOOL8, 1); break;
    case STREAM_INFO_TLTYPE: rc = sim_put_str(piType, pBuffer, piSize, g_dev_desc[s->node.index].tltype); break;
    case STREAM_INFO_NUM_CHUNKS_MAX:
    case STREAM_INFO_BUF_ANNOUNCE_MIN:
    case STREAM_INFO_BUF_ALIGNMENT: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, 1); break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API DSGetBufferInfo(void *hDataStream, void *hBuffer, int32_t iInfoCmd, INFO_DATATYPE *piType,
                       void *pBuffer, size_t *piSize)
{
    sim_stream *s;
    sim_buffer *b;
    unsigned char id[8];
    INFO_DATATYPE t = INFO_DATATYPE_SIZET;
    uint64_t v;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)) || !(b = get_buffer(s, hBuffer)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    switch (iInfoCmd) {
    case BUFFER_INFO_TLTYPE:
        return sim_leave(sim_put_str(piType, pBuffer, piSize, g_dev_desc[s->node.index].tltype));
    case BUFFER_INFO_CUSTOM_ID:         /* the frame id as 8 bytes */
        put_le(id, b->frame_id, 8);
        return sim_leave(sim_put(piType, pBuffer, piSize, INFO_DATATYPE_BUFFER, id, 8));
    case BUFFER_INFO_BASE: t = INFO_DATATYPE_PTR; v = (uintptr_t)b->data; break;
    case BUFFER_INFO_USER_PTR: t = INFO_DATATYPE_PTR; v = (uintptr_t)b->priv; break;
    case BUFFER_INFO_SIZE: v = b->size; break;
    case BUFFER_INFO_TIMESTAMP:
    case BUFFER_INFO_TIMESTAMP_NS: t = INFO_DATATYPE_UINT64; v = b->timestamp; break;
    case BUFFER_INFO_NEW_DATA: t = INFO_DATATYPE_BOOL8; v = b->new_data; break;
    case BUFFER_INFO_IS_QUEUED: t = INFO_DATATYPE_BOOL8; v = b->state != B_IDLE; break;
    case BUFFER_INFO_IS_ACQUIRING: t = INFO_DATATYPE_BOOL8; v = 0; break;
    case BUFFER_INFO_IS_INCOMPLETE: t = INFO_DATATYPE_BOOL8; v = b->incomplete; break;
    case BUFFER_INFO_SIZE_FILLED: v = b->size_filled; break;
    case BUFFER_INFO_DATA_SIZE: v = b->data_size; break;
    case BUFFER_INFO_WIDTH: v = b->width; break;
    case BUFFER_INFO_HEIGHT: v = b->height; break;
    case BUFFER_INFO_DELIVERED_IMAGEHEIGHT: v = b->lines; break;
    case BUFFER_INFO_XOFFSET:
    case BUFFER_INFO_YOFFSET:
    case BUFFER_INFO_XPADDING:
    case BUFFER_INFO_YPADDING:
    case BUFFER_INFO_IMAGEOFFSET: v = 0; break;
    case BUFFER_INFO_FRAMEID: t = INFO_DATATYPE_UINT64; v = b->frame_id; break;
    case BUFFER_INFO_IMAGEPRESENT: t = INFO_DATATYPE_BOOL8; v = b->filled; break;
    case BUFFER_INFO_PAYLOADTYPE:
        v = !b->filled ? PAYLOAD_TYPE_UNKNOWN : b->chunk_mode ? PAYLOAD_TYPE_CHUNK_DATA : PAYLOAD_TYPE_IMAGE;
        break;
    case BUFFER_INFO_PIXELFORMAT: t = INFO_DATATYPE_UINT64; v = b->pixel_format; break;
    case BUFFER_INFO_PIXELFORMAT_NAMESPACE:
        t = INFO_DATATYPE_UINT64;
        v = b->filled ? PIXELFORMAT_NAMESPACE_PFNC_32BIT : 0;
        break;
    case BUFFER_INFO_CONTAINS_CHUNKDATA: t = INFO_DATATYPE_BOOL8; v = b->has_chunk; break;
    case BUFFER_INFO_IS_COMPOSITE: t = INFO_DATATYPE_BOOL8; v = 0; break;
    default: return sim_leave(GC_ERR_NOT_IMPLEMENTED);
    }
    return sim_leave(sim_put_u64(piType, pBuffer, piSize, t, v));
}

GC_API DSGetBufferChunkData(void *hDataStream, void *hBuffer, SINGLE_CHUNK_DATA *pChunkData, size_t *piNumChunks)
{
    sim_stream *s;
    sim_buffer *b;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)) || !(b = get_buffer(s, hBuffer)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!piNumChunks)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (!b->has_chunk) {
        *piNumChunks = 0;
        return sim_leave(GC_ERR_SUCCESS);
    }
    if (pChunkData) {
        if (*piNumChunks < 1)
            return sim_leave(GC_ERR_BUFFER_TOO_SMALL);
        pChunkData->ChunkID = SIM_CHUNK_ID;
        pChunkData->ChunkOffset = (ptrdiff_t)b->image_size;
        pChunkData->ChunkLength = SIM_CHUNK_SIZE;
    }
    *piNumChunks = 1;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSGetNumBufferParts(void *hDataStream, void *hBuffer, uint32_t *piNumParts)
{
    sim_stream *s;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)) || !get_buffer(s, hBuffer))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!piNumParts)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    *piNumParts = 1;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API DSGetBufferPartInfo(void *hDataStream, void *hBuffer, uint32_t iPartIndex, int32_t iInfoCmd,
                           INFO_DATATYPE *piType, void *pBuffer, size_t *piSize)
{
    sim_stream *s;
    sim_buffer *b;
    INFO_DATATYPE t = INFO_DATATYPE_SIZET;
    uint64_t v;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(s = get_stream(hDataStream)) || !(b = get_buffer(s, hBuffer)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (iPartIndex >= 1)
        return sim_leave(GC_ERR_INVALID_INDEX);
    switch (iInfoCmd) {
    case BUFFER_PART_INFO_BASE: t = INFO_DATATYPE_PTR; v = (uintptr_t)b->data; break;
    case BUFFER_PART_INFO_DATA_SIZE: v = b->image_size; break;
    case BUFFER_PART_INFO_DATA_TYPE: v = PART_DATATYPE_2D_IMAGE; break;
    case BUFFER_PART_INFO_DATA_FORMAT: t = INFO_DATATYPE_UINT64; v = b->pixel_format; break;
    case BUFFER_PART_INFO_DATA_FORMAT_NAMESPACE: t = INFO_DATATYPE_UINT64; v = PIXELFORMAT_NAMESPACE_PFNC_32BIT; break;
    case BUFFER_PART_INFO_WIDTH: v = b->width; break;
    case BUFFER_PART_INFO_HEIGHT: v = b->height; break;
    case BUFFER_PART_INFO_DELIVERED_IMAGEHEIGHT: v = b->lines; break;
    case BUFFER_PART_INFO_XOFFSET:
    case BUFFER_PART_INFO_YOFFSET:
    case BUFFER_PART_INFO_XPADDING: v = 0; break;
    case BUFFER_PART_INFO_SOURCE_ID:
    case BUFFER_PART_INFO_REGION_ID:
    case BUFFER_PART_INFO_DATA_PURPOSE_ID: t = INFO_DATATYPE_UINT64; v = 0; break;
    default: return sim_leave(GC_ERR_NOT_IMPLEMENTED);
    }
    return sim_leave(sim_put_u64(piType, pBuffer, piSize, t, v));
}
