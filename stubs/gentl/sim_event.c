/*
 * sim_event.c - events of SimCam.cti, the stand-in GenTL producer that simulates a camera system
 * for the EvvoVik tests and the example (not a real driver).
 *
 * Each registered event object has a FIFO queue; events fired while nothing is registered for
 * their type are dropped. The SimEventTrigger registers (see simcam.c) fire them on demand.
 * EventGetData copies an opaque record that EventGetDataInfo parses again:
 *     0  uint32 magic 'SIMe'    4  int32 ID type       8  uint32 ID size
 *    12  int32 VALUE type      16  uint32 VALUE size   20  uint32 1 if NUMID is valid
 *    24  uint64 NUMID          32  ID bytes, then VALUE bytes
 * (native byte order). NEW_BUFFER events copy EVENT_NEW_BUFFER_DATA instead.
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include "simcam.h"

#define EV_MAGIC      0x53494D65u
#define EV_HDR        32
#define EV_FIELD_MAX  33            /* longest ID / VALUE: a 32-character string plus NUL */

typedef struct ev_item {
    struct ev_item *next;
    sim_buffer *buffer;             /* NEW_BUFFER: the buffer handed out */
    size_t len;
    unsigned char data[];
} ev_item;

struct sim_event {
    sim_event *next;                /* in the owner's list */
    int32_t type;
    ev_item *head, *tail;
    size_t count;
    uint64_t fired;
    unsigned kills;                 /* EventKill calls not yet consumed */
    int waiters, dead;
    pthread_cond_t cond;
};

static int supported(int kind, int32_t type)
{
    switch (type) {
    case EVENT_ERROR:
    case EVENT_MODULE:
    case EVENT_CUSTOM_ID: return kind != K_REMOTE;
    case EVENT_NEW_BUFFER: return kind == K_STREAM;
    case EVENT_FEATURE_INVALIDATE:
    case EVENT_FEATURE_CHANGE:
    case EVENT_REMOTE_DEVICE: return kind == K_DEV;
    }
    return 0;
}

static sim_event *registered(sim_node *n, int32_t type)
{
    sim_event *e;
    for (e = n->events; e && e->type != type; e = e->next)
        ;
    return e;
}

static sim_event *find_event(void *h)
{
    sim_node *nodes[1 + SIM_NUM_IF + 2 * SIM_NUM_DEV];
    sim_event *e;
    int i, n = 0;
    if (!g_sys || !h)
        return NULL;
    nodes[n++] = &g_sys->node;
    for (i = 0; i < SIM_NUM_IF; i++)
        nodes[n++] = &g_sys->ifs[i];
    for (i = 0; i < SIM_NUM_DEV; i++) {
        nodes[n++] = &g_sys->devs[i].node;
        nodes[n++] = &g_sys->devs[i].stream.node;
    }
    for (i = 0; i < n; i++)
        for (e = nodes[i]->events; e; e = e->next)
            if ((void *)e == h)
                return e;
    return NULL;
}

static void flush(sim_event *e)
{
    while (e->head) {
        ev_item *it = e->head;
        e->head = it->next;
        free(it);
    }
    e->tail = NULL;
    e->count = 0;
}

/* unregistered: free now, or let the last waiting EventGetData do it */
static void destroy(sim_event *e)
{
    flush(e);
    e->dead = 1;
    if (e->waiters) {
        pthread_cond_broadcast(&e->cond);
    } else {
        pthread_cond_destroy(&e->cond);
        free(e);
    }
}

void sim_events_free(sim_node *n)
{
    while (n->events) {
        sim_event *e = n->events;
        n->events = e->next;
        destroy(e);
    }
}

/* ------------------------------------------------------------------ firing */

static void push(sim_event *e, const void *data, size_t len, sim_buffer *b)
{
    ev_item *it = malloc(sizeof *it + len);
    if (!it)
        return;
    it->next = NULL;
    it->buffer = b;
    it->len = len;
    memcpy(it->data, data, len);
    if (e->tail)
        e->tail->next = it;
    else
        e->head = it;
    e->tail = it;
    e->count++;
    e->fired++;
    pthread_cond_broadcast(&e->cond);
}

static void fire(sim_node *n, int32_t type, int32_t id_type, const void *id, uint32_t id_len,
                 int32_t val_type, const void *val, uint32_t val_len, uint32_t has_num, uint64_t num)
{
    unsigned char rec[EV_HDR + 2 * EV_FIELD_MAX];
    uint32_t magic = EV_MAGIC;
    sim_event *e = registered(n, type);
    if (!e)
        return;
    memcpy(rec, &magic, 4);
    memcpy(rec + 4, &id_type, 4);
    memcpy(rec + 8, &id_len, 4);
    memcpy(rec + 12, &val_type, 4);
    memcpy(rec + 16, &val_len, 4);
    memcpy(rec + 20, &has_num, 4);
    memcpy(rec + 24, &num, 8);
    memcpy(rec + EV_HDR, id, id_len);
    memcpy(rec + EV_HDR + id_len, val, val_len);
    push(e, rec, EV_HDR + id_len + val_len, NULL);
}

/* 12 bytes little endian: uint64 timestamp (ns) + uint32 counter (the event port's layout) */
static void stamp(unsigned char *p, uint32_t counter)
{
    uint64_t ts = sim_now_ns();
    int i;
    for (i = 0; i < 8; i++, ts >>= 8)
        p[i] = (unsigned char)ts;
    for (i = 8; i < 12; i++, counter >>= 8)
        p[i] = (unsigned char)counter;
}

/* SimEventTrigger = type on module n (for the remote device's trigger: its device module) */
void sim_trigger(sim_node *n, uint32_t type)
{
    static const char *const port_ids[] = { [K_SYSTEM] = "A001", [K_IF] = "A002", [K_DEV] = "A003",
                                            [K_REMOTE] = "9001", [K_STREAM] = "A004" };
    static const uint64_t port_nums[] = { [K_SYSTEM] = 0xA001, [K_IF] = 0xA002, [K_DEV] = 0xA003,
                                          [K_REMOTE] = 0x9001, [K_STREAM] = 0xA004 };
    unsigned char val[12];
    char name[33], value[33] = "";
    int32_t err = GC_ERR_IO;
    int64_t custom = EVENT_CUSTOM_ID;
    sim_node *remote;

    switch (type) {
    case EVENT_ERROR:
        fire(n, EVENT_ERROR, INFO_DATATYPE_INT32, &err, 4, INFO_DATATYPE_STRING, "Simulated error", 16,
             1, (uint64_t)(int64_t)err);
        break;
    case EVENT_MODULE:
        stamp(val, ++n->counter);
        fire(n, EVENT_MODULE, INFO_DATATYPE_STRING, port_ids[n->kind], 5, INFO_DATATYPE_BUFFER, val, 12,
             1, port_nums[n->kind]);
        break;
    case EVENT_CUSTOM_ID:
        fire(n, EVENT_CUSTOM_ID, INFO_DATATYPE_INT64, &custom, 8, INFO_DATATYPE_STRING, "Custom event", 13,
             1, EVENT_CUSTOM_ID);
        break;
    case EVENT_FEATURE_INVALIDATE:
    case EVENT_FEATURE_CHANGE:
        if (n->kind != K_DEV)
            break;
        sim_reg_string(n, DEV_REG_FEATURE_NAME, 32, name);
        if (type == EVENT_FEATURE_CHANGE)
            sim_reg_string(n, DEV_REG_FEATURE_VALUE, 32, value);
        fire(n, (int32_t)type, INFO_DATATYPE_STRING, name, (uint32_t)strlen(name) + 1,
             INFO_DATATYPE_STRING, value, (uint32_t)strlen(value) + 1, 0, 0);
        break;
    case EVENT_REMOTE_DEVICE:           /* the remote device's TestEventGenerate */
        if (n->kind != K_DEV)
            break;
        remote = &sim_dev_of(n)->remote;
        stamp(val, ++remote->counter);
        fire(n, EVENT_REMOTE_DEVICE, INFO_DATATYPE_STRING, port_ids[K_REMOTE], 5, INFO_DATATYPE_BUFFER,
             val, 12, 1, port_nums[K_REMOTE]);
        break;
    }
}

void sim_fire_new_buffer(sim_stream *s, sim_buffer *b)
{
    EVENT_NEW_BUFFER_DATA d;
    sim_event *e = registered(&s->node, EVENT_NEW_BUFFER);
    if (!e)
        return;
    d.BufferHandle = b;
    d.pUserPointer = b->priv;
    push(e, &d, sizeof d, b);
}

/* the buffer left the output queue (flush, revoke): forget its NEW_BUFFER entries */
void sim_drop_buffer_events(sim_stream *s, sim_buffer *b)
{
    sim_event *e = registered(&s->node, EVENT_NEW_BUFFER);
    ev_item **pp;
    if (!e)
        return;
    for (pp = &e->head; *pp;) {
        ev_item *it = *pp;
        if (it->buffer == b) {
            *pp = it->next;
            free(it);
            e->count--;
        } else {
            pp = &it->next;
        }
    }
    for (e->tail = e->head; e->tail && e->tail->next; e->tail = e->tail->next)
        ;
}

/* ------------------------------------------------------------------ GenTL functions */

GC_API GCRegisterEvent(void *hEventSrc, int32_t iEventID, void **phEvent)
{
    sim_node *n;
    sim_event *e;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_node(hEventSrc)))
        return sim_leave(sim_is_buffer_handle(hEventSrc) ? GC_ERR_NOT_IMPLEMENTED : GC_ERR_INVALID_HANDLE);
    if (!phEvent)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (!supported(n->kind, iEventID))
        return sim_leave(GC_ERR_NOT_IMPLEMENTED);
    if (registered(n, iEventID))
        return sim_leave(GC_ERR_RESOURCE_IN_USE);
    if (!(e = calloc(1, sizeof *e)))
        return sim_leave(GC_ERR_OUT_OF_MEMORY);
    sim_cond_init(&e->cond);
    e->type = iEventID;
    e->next = n->events;
    n->events = e;
    *phEvent = e;
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API GCUnregisterEvent(void *hEventSrc, int32_t iEventID)
{
    sim_node *n;
    sim_event *e, **pp;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(n = sim_find_node(hEventSrc)))
        return sim_leave(sim_is_buffer_handle(hEventSrc) ? GC_ERR_NOT_IMPLEMENTED : GC_ERR_INVALID_HANDLE);
    if (!supported(n->kind, iEventID))
        return sim_leave(GC_ERR_NOT_IMPLEMENTED);
    if (!(e = registered(n, iEventID)))
        return sim_leave(GC_ERR_INVALID_ID);
    for (pp = &n->events; *pp != e; pp = &(*pp)->next)
        ;
    *pp = e->next;
    destroy(e);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API EventGetData(void *hEvent, void *pBuffer, size_t *piSize, uint64_t iTimeout)
{
    sim_event *e;
    ev_item *it;
    struct timespec deadline;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(e = find_event(hEvent)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!piSize)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (iTimeout != GENTL_INFINITE) {
        clock_gettime(CLOCK_MONOTONIC, &deadline);
        deadline.tv_sec += (time_t)(iTimeout / 1000);
        deadline.tv_nsec += (long)(iTimeout % 1000) * 1000000L;
        if (deadline.tv_nsec >= 1000000000L) {
            deadline.tv_nsec -= 1000000000L;
            deadline.tv_sec++;
        }
    }
    e->waiters++;
    while (!e->dead && !e->kills && !e->head && iTimeout) {
        if (iTimeout == GENTL_INFINITE)
            pthread_cond_wait(&e->cond, &g_lock);
        else if (pthread_cond_timedwait(&e->cond, &g_lock, &deadline) == ETIMEDOUT)
            break;
    }
    e->waiters--;
    if (e->dead) {                      /* unregistered while waiting */
        if (!e->waiters) {
            pthread_cond_destroy(&e->cond);
            free(e);
        }
        return sim_leave(GC_ERR_ABORT);
    }
    if (e->kills) {
        e->kills--;
        return sim_leave(GC_ERR_ABORT);
    }
    if (!(it = e->head))
        return sim_leave(GC_ERR_TIMEOUT);
    if (pBuffer && *piSize < it->len) {
        *piSize = it->len;
        return sim_leave(GC_ERR_BUFFER_TOO_SMALL);
    }
    e->head = it->next;                 /* pBuffer NULL: removed without being delivered */
    if (!e->head)
        e->tail = NULL;
    e->count--;
    if (pBuffer)
        memcpy(pBuffer, it->data, it->len);
    *piSize = it->len;
    if (it->buffer)
        sim_stream_delivered(it->buffer);
    free(it);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API EventGetDataInfo(void *hEvent, const void *pInBuffer, size_t iInSize, int32_t iInfoCmd,
                        INFO_DATATYPE *piType, void *pOutBuffer, size_t *piOutSize)
{
    const unsigned char *in = pInBuffer;
    sim_event *e;
    uint32_t magic, id_len, val_len, has_num;
    int32_t id_type, val_type;
    uint64_t num;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(e = find_event(hEvent)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    if (!in)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    if (e->type == EVENT_NEW_BUFFER) {
        EVENT_NEW_BUFFER_DATA d;
        if (iInSize < sizeof d)
            return sim_leave(GC_ERR_INVALID_PARAMETER);
        memcpy(&d, in, sizeof d);
        switch (iInfoCmd) {
        case EVENT_DATA_ID:
            rc = sim_put_u64(piType, pOutBuffer, piOutSize, INFO_DATATYPE_PTR, (uintptr_t)d.BufferHandle);
            break;
        case EVENT_DATA_VALUE:
            rc = sim_put_u64(piType, pOutBuffer, piOutSize, INFO_DATATYPE_PTR, (uintptr_t)d.pUserPointer);
            break;
        case EVENT_DATA_NUMID: rc = GC_ERR_NOT_AVAILABLE; break;
        default: rc = GC_ERR_NOT_IMPLEMENTED;
        }
        return sim_leave(rc);
    }
    if (iInSize < EV_HDR)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    memcpy(&magic, in, 4);
    memcpy(&id_type, in + 4, 4);
    memcpy(&id_len, in + 8, 4);
    memcpy(&val_type, in + 12, 4);
    memcpy(&val_len, in + 16, 4);
    memcpy(&has_num, in + 20, 4);
    memcpy(&num, in + 24, 8);
    if (magic != EV_MAGIC || id_len > EV_FIELD_MAX || val_len > EV_FIELD_MAX ||
        EV_HDR + (size_t)id_len + val_len > iInSize)
        return sim_leave(GC_ERR_INVALID_PARAMETER);
    switch (iInfoCmd) {
    case EVENT_DATA_ID: rc = sim_put(piType, pOutBuffer, piOutSize, id_type, in + EV_HDR, id_len); break;
    case EVENT_DATA_VALUE:
        rc = sim_put(piType, pOutBuffer, piOutSize, val_type, in + EV_HDR + id_len, val_len);
        break;
    case EVENT_DATA_NUMID:
        rc = has_num ? sim_put_u64(piType, pOutBuffer, piOutSize, INFO_DATATYPE_UINT64, num) : GC_ERR_NOT_AVAILABLE;
        break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API EventGetInfo(void *hEvent, int32_t iInfoCmd, INFO_DATATYPE *piType, void *pBuffer, size_t *piSize)
{
    sim_event *e;
    int nb;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(e = find_event(hEvent)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    nb = e->type == EVENT_NEW_BUFFER;
    switch (iInfoCmd) {
    case EVENT_EVENT_TYPE: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_INT32, (uint64_t)e->type); break;
    case EVENT_NUM_IN_QUEUE: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, e->count); break;
    case EVENT_NUM_FIRED: rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_UINT64, e->fired); break;
    case EVENT_SIZE_MAX:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET,
                         nb ? sizeof(EVENT_NEW_BUFFER_DATA) : EV_HDR + 2 * EV_FIELD_MAX);
        break;
    case EVENT_INFO_DATA_SIZE_MAX:
        rc = sim_put_u64(piType, pBuffer, piSize, INFO_DATATYPE_SIZET, nb ? sizeof(void *) : EV_FIELD_MAX);
        break;
    default: rc = GC_ERR_NOT_IMPLEMENTED;
    }
    return sim_leave(rc);
}

GC_API EventFlush(void *hEvent)
{
    sim_event *e;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(e = find_event(hEvent)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    flush(e);
    return sim_leave(GC_ERR_SUCCESS);
}

GC_API EventKill(void *hEvent)
{
    sim_event *e;
    GC_ERROR rc = sim_enter();
    if (rc)
        return rc;
    if (!(e = find_event(hEvent)))
        return sim_leave(GC_ERR_INVALID_HANDLE);
    e->kills++;
    pthread_cond_broadcast(&e->cond);
    return sim_leave(GC_ERR_SUCCESS);
}
