/*
 * GenApi stand-in for EvvoVik's tests and example -- NOT the real GenICam GenApi library.
 *
 * It implements only the calls that EvvoVik's binding (GenApiNative) makes, as declared in genapi.h:
 * a node map built from GenICam XML (plain or zipped, see genapi_load.c), node names/types,
 * node infos and lists, value get/set through the connected GenTL port callbacks (no caching),
 * callbacks, invalidation, chunk data and event data. One recursive mutex per node map guards every
 * entry point; callbacks run on the calling thread with that mutex held, so they may call back in.
 */
#include <float.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include "genapi_internal.h"

#define OK GENAPI_SUCCESS

/* ------------------------------------------------------------------------------------------ helpers */

void *gx_realloc(void *p, size_t n)
{
    p = realloc(p, n ? n : 1);
    if (!p) {
        fputs("GenApi stand-in: out of memory\n", stderr);
        abort();
    }
    return p;
}

char *gx_strdup(const char *s)
{
    size_t n = strlen(s) + 1;
    return memcpy(gx_realloc(NULL, n), s, n);
}

void gx_list_add(NodeList *l, Node *n)
{
    if (l->n == l->cap) {
        l->cap = l->cap ? 2 * l->cap : 8;
        l->v = gx_realloc(l->v, (size_t)l->cap * sizeof *l->v);
    }
    l->v[l->n++] = n;
}

int gx_list_has(const NodeList *l, const Node *n)
{
    int i;
    for (i = 0; i < l->n; i++)
        if (l->v[i] == n)
            return 1;
    return 0;
}

Node *gx_find(NodeMap *m, const char *name)
{
    int i;
    for (i = 0; i < m->nodes.n; i++)
        if (!strcmp(m->nodes.v[i]->name, name))
            return m->nodes.v[i];
    return NULL;
}

/* plain "Width" or qualified "Std::Width" / "Cust::Width" */
static Node *find_qualified(NodeMap *m, const char *name)
{
    const char *p = strstr(name, "::");
    Node *n;

    if (!p)
        return gx_find(m, name);
    n = gx_find(m, p + 2);
    if (n && !((n->std && p - name == 3 && !strncmp(name, "Std", 3)) ||
               (!n->std && p - name == 4 && !strncmp(name, "Cust", 4))))
        n = NULL;
    return n;
}

typedef struct { char *s; size_t n, cap; } Str;

static void str_name(Str *b, const Node *n)
{
    size_t len = strlen(n->qname);
    if (b->n + len + 2 > b->cap) {
        b->cap = 2 * (b->n + len + 2);
        b->s = gx_realloc(b->s, b->cap);
    }
    if (b->n)
        b->s[b->n++] = '\n';
    memcpy(b->s + b->n, n->qname, len + 1);
    b->n += len;
}

/* string result rule: buffer NULL or too small -> *size = needed, Success, nothing copied */
static GENAPI_STATUS out_string(const char *s, void *buffer, size_t *size)
{
    size_t need = strlen(s) + 1;
    if (buffer && *size >= need)
        memcpy(buffer, s, need);
    *size = need;
    return OK;
}

static int64_t d2i(double d)
{
    if (d != d)
        return 0;
    if (d <= -9.2233720368547758e18)
        return INT64_MIN;
    if (d >= 9.2233720368547758e18)
        return INT64_MAX;
    return (int64_t)(d < 0 ? d - 0.5 : d + 0.5);
}

/* numeric result in the kind the caller asked (*kind; NULL -> the natural kind) */
static GENAPI_STATUS out_number(int32_t *kind, void *buffer, size_t *size, int isInt, int64_t i, double d)
{
    int32_t k = kind ? *kind : isInt ? GENAPI_KIND_INT64 : GENAPI_KIND_DOUBLE;

    if (k == GENAPI_KIND_INT64 || k == GENAPI_KIND_DOUBLE) {
        if (!buffer || *size < 8)
            return GENAPI_INVALID_ARGUMENT;
        if (k == GENAPI_KIND_INT64) {
            int64_t v = isInt ? i : d2i(d);
            memcpy(buffer, &v, 8);
        } else {
            double v = isInt ? (double)i : d;
            memcpy(buffer, &v, 8);
        }
        *size = 8;
    } else {
        return GENAPI_INVALID_ARGUMENT;
    }
    if (kind)
        *kind = k;
    return OK;
}

static uint64_t bit_mask(int bits)
{
    return bits >= 64 ? ~(uint64_t)0 : ((uint64_t)1 << bits) - 1;
}

static void bits_range(int bits, int isSigned, int64_t *mn, int64_t *mx)
{
    if (bits >= 64) {
        *mn = isSigned ? INT64_MIN : 0;
        *mx = INT64_MAX;
    } else if (isSigned) {
        *mn = -((int64_t)1 << (bits - 1));
        *mx = ((int64_t)1 << (bits - 1)) - 1;
    } else {
        *mn = 0;
        *mx = (int64_t)bit_mask(bits);
    }
}

static uint64_t from_bytes(const uint8_t *b, int len, int big)
{
    uint64_t v = 0;
    int i;
    for (i = 0; i < len; i++)
        v |= (uint64_t)b[big ? len - 1 - i : i] << (8 * i);
    return v;
}

static void to_bytes(uint64_t v, uint8_t *b, int len, int big)
{
    int i;
    for (i = 0; i < len; i++)
        b[big ? len - 1 - i : i] = (uint8_t)(v >> (8 * i));
}

static int is_float(const Node *n) { return n->xtype == X_FLOAT || n->xtype == X_FLOATREG; }
static int is_int(const Node *n)
{
    return n->xtype == X_INTEGER || n->xtype == X_INTREG || n->xtype == X_MASKEDINTREG;
}
static int is_string(const Node *n) { return n->xtype == X_STRING || n->xtype == X_STRINGREG; }

static Node *entry_by_value(const Node *e, int64_t v)
{
    int i;
    for (i = 0; i < e->entries.n; i++)
        if (e->entries.v[i]->ival == v)
            return e->entries.v[i];
    return NULL;
}

/* recursion guard (reference cycles in a broken XML) */
static int enter(Node *n) { return ++n->map->depth <= MAX_DEPTH; }
static GENAPI_STATUS leave(Node *n, GENAPI_STATUS st)
{
    n->map->depth--;
    return st;
}

/* nodes written during one SetValue, for the callbacks */
typedef struct { Node *v[MAX_DEPTH + 8]; int n; } Touched;
static void touch(Touched *t, Node *n)
{
    if (t->n < (int)(sizeof t->v / sizeof t->v[0]))
        t->v[t->n++] = n;
}

/* ------------------------------------------------------------------------------------ access, ports */

static int port_access(Node *p)
{
    int32_t a = 0;

    if (!p || p->xtype != X_PORT)
        return GENAPI_AM_NA;
    if (p->chunkIdText)
        return p->mem ? GENAPI_AM_RO : GENAPI_AM_NA;
    if (p->eventIdText)
        return GENAPI_AM_RO;
    if (!p->connected)
        return GENAPI_AM_NA;
    if (!p->accessCb)
        return GENAPI_AM_RW;
    if (p->accessCb(p->gport, &a) != 0)
        return GENAPI_AM_NA;
    return a & GENAPI_AM_RW;
}

static int node_access(Node *n)
{
    int mask = GENAPI_AM_RW, steps;

    for (steps = 0; steps < MAX_DEPTH; steps++) {
        mask &= n->imposed;
        switch (n->xtype) {
        case X_INTEGER: case X_FLOAT: case X_BOOLEAN: case X_COMMAND: case X_ENUMERATION:
            if (n->pValue) {
                n = n->pValue;
                continue;
            }
            return mask;                               /* constant / internal value */
        case X_STRING:
            return mask;
        case X_CATEGORY: case X_ENUMENTRY:
            return mask & GENAPI_AM_RO;
        case X_PORT:
            return mask & port_access(n);
        case X_INTREG: case X_MASKEDINTREG: case X_FLOATREG: case X_STRINGREG:
            return mask & n->regAccess & port_access(n->pPort);
        default:
            return GENAPI_AM_NI;
        }
    }
    return GENAPI_AM_NA;
}

static GENAPI_STATUS check_read(Node *n)
{
    int a = node_access(n);
    if (a == GENAPI_AM_NI)
        return GENAPI_NOT_IMPLEMENTED;
    if (a & GENAPI_AM_RO)
        return OK;
    return a == GENAPI_AM_NA ? GENAPI_ERROR : GENAPI_ACCESS_DENIED;
}

static GENAPI_STATUS check_write(Node *n)
{
    int a = node_access(n);
    if (a == GENAPI_AM_NI)
        return GENAPI_NOT_IMPLEMENTED;
    return (a & GENAPI_AM_WO) ? OK : GENAPI_ACCESS_DENIED;
}

static GENAPI_STATUS port_io(Node *p, int write, int64_t addr, void *buf, int64_t len)
{
    if (p->chunkIdText) {
        if (write)
            return GENAPI_ACCESS_DENIED;
        if (!p->mem || addr < 0 || (uint64_t)addr + (uint64_t)len > p->memLen)
            return GENAPI_ERROR;
        memcpy(buf, p->mem + addr, (size_t)len);
        return OK;
    }
    if (p->eventIdText) {
        if (write)
            return GENAPI_ACCESS_DENIED;
        memset(buf, 0, (size_t)len);                   /* beyond the delivered data: zeros */
        if (addr >= 0 && (uint64_t)addr < p->memLen) {
            size_t n = p->memLen - (size_t)addr;
            memcpy(buf, p->mem + addr, n < (size_t)len ? n : (size_t)len);
        }
        return OK;
    }
    if (!p->connected || (write && !p->writeCb) || (!write && !p->readCb))
        return GENAPI_ERROR;
    if ((write ? p->writeCb(p->gport, addr, buf, len) : p->readCb(p->gport, addr, buf, len)) != 0)
        return GENAPI_ERROR;
    return OK;
}

static GENAPI_STATUS get_i64(Node *n, int64_t *v);

/* reads or writes a register's Length bytes at Address (+ index * Offset) */
static GENAPI_STATUS reg_io(Node *n, int write, uint8_t *buf)
{
    int64_t addr = n->address, idx;
    GENAPI_STATUS st;

    if (n->pIndex) {
        if ((st = get_i64(n->pIndex, &idx)) != OK)
            return st;
        addr += idx * n->indexOffset;
    }
    return port_io(n->pPort, write, addr, buf, n->length);
}

/* ------------------------------------------------------------------------------------------ ranges */

static GENAPI_STATUS get_f64(Node *n, double *v);
static GENAPI_STATUS float_range(Node *n, double *mn, double *mx, double *inc);

static GENAPI_STATUS int_range(Node *n, int64_t *mn, int64_t *mx, int64_t *inc)
{
    GENAPI_STATUS st = OK;
    double a, b, c;

    if (!enter(n))
        return leave(n, GENAPI_ERROR);
    *mn = INT64_MIN;
    *mx = INT64_MAX;
    *inc = 1;
    switch (n->xtype) {
    case X_INTEGER:               /* own Min/Max/Inc or pMin/pMax/pInc, else those of the pValue target */
        if (n->pValue)
            st = int_range(n->pValue, mn, mx, inc);
        if (!st && n->pMin) st = get_i64(n->pMin, mn);
        else if (!st && n->tMin) *mn = n->imin;
        if (!st && n->pMax) st = get_i64(n->pMax, mx);
        else if (!st && n->tMax) *mx = n->imax;
        if (!st && n->pInc) st = get_i64(n->pInc, inc);
        else if (!st && n->tInc) *inc = n->iinc;
        break;
    case X_INTREG:
        bits_range(8 * n->length, n->isSigned, mn, mx);
        break;
    case X_MASKEDINTREG:
        bits_range(n->msb - n->lsb + 1, n->isSigned, mn, mx);
        break;
    case X_FLOAT: case X_FLOATREG:
        st = float_range(n, &a, &b, &c);
        *mn = d2i(a);
        *mx = d2i(b);
        *inc = c >= 1 ? d2i(c) : 1;
        break;
    default:
        st = GENAPI_NOT_IMPLEMENTED;
    }
    return leave(n, st);
}

static GENAPI_STATUS float_range(Node *n, double *mn, double *mx, double *inc)
{
    GENAPI_STATUS st = OK;
    int64_t a, b, c;

    if (!enter(n))
        return leave(n, GENAPI_ERROR);
    *mn = -DBL_MAX;
    *mx = DBL_MAX;
    *inc = 0;
    switch (n->xtype) {
    case X_FLOAT:
        if (n->pValue)
            st = float_range(n->pValue, mn, mx, inc);
        if (!st && n->pMin) st = get_f64(n->pMin, mn);
        else if (!st && n->tMin) *mn = n->fmin;
        if (!st && n->pMax) st = get_f64(n->pMax, mx);
        else if (!st && n->tMax) *mx = n->fmax;
        if (!st && n->pInc) st = get_f64(n->pInc, inc);
        else if (!st && n->tInc) *inc = n->finc;
        break;
    case X_FLOATREG:
        if (n->length == 4) {
            *mn = -FLT_MAX;
            *mx = FLT_MAX;
        }
        break;
    case X_INTEGER: case X_INTREG: case X_MASKEDINTREG:
        st = int_range(n, &a, &b, &c);
        *mn = (double)a;
        *mx = (double)b;
        *inc = (double)c;
        break;
    default:
        st = GENAPI_NOT_IMPLEMENTED;
    }
    return leave(n, st);
}

static GENAPI_STATUS check_int_range(Node *n, int64_t v)
{
    int64_t mn, mx, inc;
    GENAPI_STATUS st = int_range(n, &mn, &mx, &inc);
    if (st)
        return st;
    if (v < mn || v > mx || (inc > 1 && ((uint64_t)v - (uint64_t)mn) % (uint64_t)inc))
        return GENAPI_INVALID_ARGUMENT;
    return OK;
}

/* ------------------------------------------------------------------------------------------- reads */

static GENAPI_STATUS get_i64(Node *n, int64_t *v)
{
    GENAPI_STATUS st;
    uint8_t b[8];
    int64_t t = 0;
    double d;

    if (!enter(n))
        return leave(n, GENAPI_ERROR);
    if (n->xtype == X_COMMAND) {                      /* a command reads as 0 */
        *v = 0;
        return leave(n, node_access(n) == GENAPI_AM_NA ? GENAPI_ERROR : OK);
    }
    st = check_read(n);
    if (!st) {
        switch (n->xtype) {
        case X_INTEGER: case X_ENUMERATION:
            if (n->pValue)
                st = get_i64(n->pValue, v);
            else
                *v = n->ival;
            break;
        case X_ENUMENTRY:
            *v = n->ival;
            break;
        case X_BOOLEAN:
            if (n->pValue)
                st = get_i64(n->pValue, &t);
            else
                t = n->ival;
            *v = t == n->onValue;
            break;
        case X_INTREG: case X_MASKEDINTREG:
            if ((st = reg_io(n, 0, b)) == OK) {
                uint64_t raw = from_bytes(b, n->length, n->bigEndian);
                int bits = 8 * n->length;
                if (n->xtype == X_MASKEDINTREG) {
                    raw >>= n->lsb;
                    bits = n->msb - n->lsb + 1;
                }
                raw &= bit_mask(bits);
                if (n->isSigned && bits < 64 && (raw >> (bits - 1)))
                    raw |= ~bit_mask(bits);
                *v = (int64_t)raw;
            }
            break;
        case X_FLOAT: case X_FLOATREG:
            if ((st = get_f64(n, &d)) == OK)
                *v = d2i(d);
            break;
        case X_STRING: case X_STRINGREG:
            st = GENAPI_INVALID_ARGUMENT;
            break;
        default:
            st = GENAPI_NOT_IMPLEMENTED;
        }
    }
    return leave(n, st);
}

static GENAPI_STATUS get_f64(Node *n, double *v)
{
    GENAPI_STATUS st;
    uint8_t b[8];
    int64_t i;

    if (!enter(n))
        return leave(n, GENAPI_ERROR);
    if (!is_float(n)) {
        if ((st = get_i64(n, &i)) == OK)
            *v = (double)i;
        return leave(n, st);
    }
    if ((st = check_read(n)) != OK)
        return leave(n, st);
    if (n->xtype == X_FLOAT) {
        if (n->pValue)
            st = get_f64(n->pValue, v);
        else
            *v = n->fval;
    } else if ((st = reg_io(n, 0, b)) == OK) {
        uint64_t raw = from_bytes(b, n->length, n->bigEndian);
        if (n->length == 4) {
            uint32_t u = (uint32_t)raw;
            float f;
            memcpy(&f, &u, 4);
            *v = f;
        } else {
            memcpy(v, &raw, 8);
        }
    }
    return leave(n, st);
}

/* String, StringReg, Enumeration (current entry's symbolic), EnumEntry (its symbolic); malloc'ed */
static GENAPI_STATUS get_str(Node *n, char **out)
{
    GENAPI_STATUS st = OK;
    Node *e;
    int64_t i;

    *out = NULL;
    switch (n->xtype) {
    case X_STRING:
        if ((st = check_read(n)) == OK)
            *out = gx_strdup(n->sval);
        break;
    case X_STRINGREG:
        if ((st = check_read(n)) == OK) {
            *out = gx_realloc(NULL, (size_t)n->length + 1);
            (*out)[n->length] = 0;
            st = reg_io(n, 0, (uint8_t *)*out);
        }
        break;
    case X_ENUMERATION:
        if ((st = get_i64(n, &i)) == OK) {
            if ((e = entry_by_value(n, i)) != NULL)
                *out = gx_strdup(e->symbolic ? e->symbolic : e->name);
            else
                st = GENAPI_ERROR;                     /* value matches no entry */
        }
        break;
    case X_ENUMENTRY:
        *out = gx_strdup(n->symbolic ? n->symbolic : n->name);
        break;
    default:
        st = GENAPI_INVALID_ARGUMENT;
    }
    if (st) {
        free(*out);
        *out = NULL;
    }
    return st;
}

/* ------------------------------------------------------------------------------------------ writes */

static GENAPI_STATUS set_f64(Node *n, double d, Touched *t);

static GENAPI_STATUS set_i64(Node *n, int64_t v, Touched *t)
{
    GENAPI_STATUS st;
    uint8_t b[8];
    uint64_t raw = 0, mk;

    if (!enter(n))
        return leave(n, GENAPI_ERROR);
    if ((st = check_write(n)) != OK)
        return leave(n, st);
    switch (n->xtype) {
    case X_INTEGER:
        if ((st = check_int_range(n, v)) != OK)
            break;
        if (n->pValue)
            st = set_i64(n->pValue, v, t);
        else
            n->ival = v;
        break;
    case X_BOOLEAN:
        if (n->pValue)
            st = set_i64(n->pValue, v ? n->onValue : n->offValue, t);
        else
            n->ival = v ? n->onValue : n->offValue;
        break;
    case X_COMMAND:
        if (n->pValue)
            st = set_i64(n->pValue, n->cmdValue, t);
        break;
    case X_ENUMERATION:
        if (!entry_by_value(n, v))
            st = GENAPI_INVALID_ARGUMENT;
        else if (n->pValue)
            st = set_i64(n->pValue, v, t);
        else
            n->ival = v;
        break;
    case X_INTREG: case X_MASKEDINTREG:
        if ((st = check_int_range(n, v)) != OK)
            break;
        if (n->xtype == X_INTREG) {
            raw = (uint64_t)v;
        } else {                                       /* read-modify-write of the bits */
            mk = bit_mask(n->msb - n->lsb + 1) << n->lsb;
            if (node_access(n) & GENAPI_AM_RO) {
                if ((st = reg_io(n, 0, b)) != OK)
                    break;
                raw = from_bytes(b, n->length, n->bigEndian);
            }
            raw = (raw & ~mk) | (((uint64_t)v << n->lsb) & mk);
        }
        to_bytes(raw, b, n->length, n->bigEndian);
        st = reg_io(n, 1, b);
        break;
    case X_FLOAT: case X_FLOATREG:
        st = set_f64(n, (double)v, t);
        break;
    case X_STRING: case X_STRINGREG:
        st = GENAPI_INVALID_ARGUMENT;
        break;
    default:
        st = GENAPI_NOT_IMPLEMENTED;
    }
    if (!st)
        touch(t, n);
    return leave(n, st);
}

static GENAPI_STATUS set_f64(Node *n, double d, Touched *t)
{
    GENAPI_STATUS st;
    double mn, mx, inc;
    uint8_t b[8];
    uint64_t raw;

    if (!enter(n))
        return leave(n, GENAPI_ERROR);
    if (d != d)
        return leave(n, GENAPI_INVALID_ARGUMENT);
    if (!is_float(n)) {
        if (d < -9.2e18 || d > 9.2e18)
            return leave(n, GENAPI_INVALID_ARGUMENT);
        return leave(n, set_i64(n, d2i(d), t));
    }
    if ((st = check_write(n)) != OK || (st = float_range(n, &mn, &mx, &inc)) != OK)
        return leave(n, st);
    if (d < mn || d > mx)
        return leave(n, GENAPI_INVALID_ARGUMENT);
    if (n->xtype == X_FLOAT) {
        if (n->pValue)
            st = set_f64(n->pValue, d, t);
        else
            n->fval = d;
    } else {
        if (n->length == 4) {
            float f = (float)d;
            uint32_t u;
            memcpy(&u, &f, 4);
            raw = u;
        } else {
            memcpy(&raw, &d, 8);
        }
        to_bytes(raw, b, n->length, n->bigEndian);
        st = reg_io(n, 1, b);
    }
    if (!st)
        touch(t, n);
    return leave(n, st);
}

/* text: len bytes (a NUL ends it early) */
static GENAPI_STATUS set_str(Node *n, const char *s, size_t len, Touched *t)
{
    GENAPI_STATUS st;
    char *text;
    int k;

    len = s ? strnlen(s, len) : 0;
    if ((st = check_write(n)) != OK)
        return st;
    text = gx_realloc(NULL, len + 1);
    if (len)
        memcpy(text, s, len);
    text[len] = 0;
    switch (n->xtype) {
    case X_STRING:
        free(n->sval);
        n->sval = text;
        text = NULL;
        break;
    case X_STRINGREG:
        if (len > (size_t)n->length) {
            st = GENAPI_INVALID_ARGUMENT;
        } else {
            text = gx_realloc(text, (size_t)n->length);
            memset(text + len, 0, (size_t)n->length - len);   /* zero padded */
            st = reg_io(n, 1, (uint8_t *)text);
        }
        break;
    case X_ENUMERATION:
        st = GENAPI_INVALID_ARGUMENT;                  /* unknown symbolic */
        for (k = 0; k < n->entries.n; k++) {
            Node *e = n->entries.v[k];
            if (!strcmp(e->symbolic ? e->symbolic : e->name, text)) {
                st = set_i64(n, e->ival, t);
                break;
            }
        }
        break;
    default:
        st = GENAPI_NOT_IMPLEMENTED;
    }
    free(text);
    if (!st)
        touch(t, n);
    return st;
}

/* ------------------------------------------------------------------------------------------ callbacks */

/* calls the callbacks of the roots and of every node depending on them (transitively, through pValue,
   pMin, pMax, pInc, pIndex, pInvalidator and pPort), in XML order */
static void fire(NodeMap *m, Node *const *roots, int nroots)
{
    int N = m->nodes.n, head = 0, tail = 0, count = 0, i, j, k = 0;
    struct Snap { Node *n; int64_t ctx; } *snap;
    char *mark;
    Node **q;

    if (!N || !nroots)
        return;
    mark = gx_realloc(NULL, (size_t)N);
    memset(mark, 0, (size_t)N);
    q = gx_realloc(NULL, (size_t)N * sizeof *q);
    for (i = 0; i < nroots; i++)
        if (!mark[roots[i]->index]) {
            mark[roots[i]->index] = 1;
            q[tail++] = roots[i];
        }
    while (head < tail) {
        Node *n = q[head++];
        for (j = 0; j < n->users.n; j++)
            if (!mark[n->users.v[j]->index]) {
                mark[n->users.v[j]->index] = 1;
                q[tail++] = n->users.v[j];
            }
    }
    for (i = 0; i < N; i++)
        if (mark[i])
            count += m->nodes.v[i]->ncbs;
    snap = gx_realloc(NULL, (size_t)count * sizeof *snap);
    for (i = 0; i < N; i++)
        for (j = 0; mark[i] && j < m->nodes.v[i]->ncbs; j++) {
            snap[k].n = m->nodes.v[i];
            snap[k++].ctx = m->nodes.v[i]->cbs[j].ctx;
        }
    free(mark);
    free(q);
    for (i = 0; i < k; i++) {                  /* skip registrations removed by an earlier callback */
        Node *n = snap[i].n;
        for (j = 0; j < n->ncbs; j++)
            if (n->cbs[j].ctx == snap[i].ctx) {
                Callback c = n->cbs[j];
                GENAPI_NODE h;
                h.handle = n;
                h.type = n->type;
                c.cb(h, c.user);
                break;
            }
    }
    free(snap);
}

static void fire_ports(NodeMap *m, int chunk, uint64_t eventId)
{
    NodeList roots = { NULL, 0, 0 };
    int i;
    for (i = 0; i < m->nodes.n; i++) {
        Node *p = m->nodes.v[i];
        if (p->xtype == X_PORT && (chunk ? p->chunkIdText != NULL
                                         : (p->eventIdText && !p->chunkIdText && p->eventId == eventId)))
            gx_list_add(&roots, p);
    }
    fire(m, roots.v, roots.n);
    free(roots.v);
}

/* -------------------------------------------------------------------------------------- entry points */

static NodeMap *map_of(GENAPI_NODEMAP h)
{
    NodeMap *m = h;
    return m && m->magic == MAP_MAGIC ? m : NULL;
}

static Node *node_of(GENAPI_NODE h)
{
    Node *n = h.handle;
    return n && n->magic == NODE_MAGIC ? n : NULL;
}

static void free_map(NodeMap *m)
{
    int i;
    for (i = 0; i < m->nodes.n; i++)
        gx_free_node(m->nodes.v[i]);
    free(m->nodes.v);
    m->magic = 0;
    pthread_mutex_destroy(&m->mu);
    free(m);
}

GENAPI_STATUS GenApiCreateNodeMapFromMemory(const void *data, size_t size, int32_t zipped, GENAPI_NODEMAP *map)
{
    pthread_mutexattr_t attr;
    GENAPI_STATUS st;
    NodeMap *m;

    if (!map)
        return GENAPI_INVALID_ARGUMENT;
    *map = NULL;
    if (!data || !size)
        return GENAPI_INVALID_ARGUMENT;
    m = gx_realloc(NULL, sizeof *m);
    memset(m, 0, sizeof *m);
    m->magic = MAP_MAGIC;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&m->mu, &attr);
    pthread_mutexattr_destroy(&attr);
    st = gx_load(m, data, size, zipped);
    if (st) {
        free_map(m);
        return st;
    }
    *map = m;
    return OK;
}

GENAPI_STATUS GenApiDestroyNodeMap(GENAPI_NODEMAP map)
{
    NodeMap *m = map_of(map);
    if (!m)
        return GENAPI_INVALID_HANDLE;
    pthread_mutex_lock(&m->mu);
    pthread_mutex_unlock(&m->mu);
    free_map(m);
    return OK;
}

GENAPI_STATUS GenApiGetNodeNames(GENAPI_NODEMAP map, char *buffer, size_t *size)
{
    NodeMap *m = map_of(map);
    Str b = { NULL, 0, 0 };
    int i;

    if (!m)
        return GENAPI_INVALID_HANDLE;
    if (!size)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->mu);
    for (i = 0; i < m->nodes.n; i++)
        str_name(&b, m->nodes.v[i]);
    out_string(b.s ? b.s : "", buffer, size);
    pthread_mutex_unlock(&m->mu);
    free(b.s);
    return OK;
}

GENAPI_STATUS GenApiGetNode(GENAPI_NODEMAP map, const char *name, GENAPI_NODE *node)
{
    NodeMap *m = map_of(map);
    Node *n;

    if (node) {
        node->handle = NULL;
        node->type = GENAPI_TYPE_OTHER;
    }
    if (!m)
        return GENAPI_INVALID_HANDLE;
    if (!name || !node)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->mu);
    n = find_qualified(m, name);
    pthread_mutex_unlock(&m->mu);
    if (!n)
        return GENAPI_NOT_FOUND;
    node->handle = n;
    node->type = n->type;
    return OK;
}

GENAPI_STATUS GenApiConnectPort(GENAPI_NODEMAP map, const char *portName, GENAPI_PORT port,
                                GENAPI_PORT_READ read, GENAPI_PORT_WRITE write, GENAPI_PORT_ACCESS access)
{
    NodeMap *m = map_of(map);
    GENAPI_STATUS st = OK;
    Node *p;

    if (!m)
        return GENAPI_INVALID_HANDLE;
    if (!portName)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->mu);
    p = find_qualified(m, portName);
    if (!p || p->xtype != X_PORT) {
        st = GENAPI_NOT_FOUND;
    } else {
        p->connected = 1;
        p->gport = port;
        p->readCb = read;
        p->writeCb = write;
        p->accessCb = access;
    }
    pthread_mutex_unlock(&m->mu);
    return st;
}

static int64_t principal_interface(const Node *n)
{
    switch (n->xtype) {
    case X_INTEGER: case X_INTREG: case X_MASKEDINTREG: return 2;
    case X_BOOLEAN: return 3;
    case X_COMMAND: return 4;
    case X_FLOAT: case X_FLOATREG: return 5;
    case X_STRING: case X_STRINGREG: return 6;
    case X_CATEGORY: return 8;
    case X_ENUMERATION: return 9;
    case X_ENUMENTRY: return 10;
    case X_PORT: return 11;
    default: return 1;                                 /* IBase */
    }
}

GENAPI_STATUS GenApiNodeGetInfo(GENAPI_NODE node, int32_t info, int32_t *kind, void *buffer, size_t *size)
{
    Node *n = node_of(node);
    GENAPI_STATUS st = OK;
    const char *s = NULL;
    int64_t i = 0, imin, imax, iinc;
    double d = 0, fmin, fmax, finc;
    int isInt = 1;

    if (!n)
        return GENAPI_INVALID_HANDLE;
    if (!size)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&n->map->mu);
    switch (info) {
    case GENAPI_INFO_NAME: s = n->qname; break;
    case GENAPI_INFO_ACCESS_MODE: i = node_access(n); break;
    case GENAPI_INFO_VISIBILITY: i = n->visibility; break;
    case GENAPI_INFO_MAXIMUM: case GENAPI_INFO_MINIMUM: case GENAPI_INFO_INCREMENT:
        if (is_float(n)) {
            isInt = 0;
            st = float_range(n, &fmin, &fmax, &finc);
            d = info == GENAPI_INFO_MAXIMUM ? fmax : info == GENAPI_INFO_MINIMUM ? fmin : finc;
        } else if (is_int(n)) {
            st = int_range(n, &imin, &imax, &iinc);
            i = info == GENAPI_INFO_MAXIMUM ? imax : info == GENAPI_INFO_MINIMUM ? imin : iinc;
        } else {
            st = GENAPI_NOT_IMPLEMENTED;
        }
        break;
    case GENAPI_INFO_UNIT: s = n->unit ? n->unit : ""; break;
    case GENAPI_INFO_DESCRIPTION: s = n->description ? n->description : ""; break;
    case GENAPI_INFO_TOOLTIP: s = n->tooltip ? n->tooltip : ""; break;
    case GENAPI_INFO_REPRESENTATION: i = n->representation; break;
    case GENAPI_INFO_DISPLAY_NAME: s = n->displayName ? n->displayName : n->name; break;
    case GENAPI_INFO_EVENT_ID: s = n->xtype == X_PORT && n->eventIdText ? n->eventIdText : ""; break;
    case GENAPI_INFO_PRINCIPAL_INTERFACE: i = principal_interface(n); break;
    case GENAPI_INFO_IS_SELECTOR: i = n->selected.n > 0; break;
    case GENAPI_INFO_CHUNK_ID: s = n->xtype == X_PORT && n->chunkIdText ? n->chunkIdText : ""; break;
    default: st = GENAPI_NOT_IMPLEMENTED;
    }
    if (!st && s) {
        out_string(s, buffer, size);
        if (kind)
            *kind = GENAPI_KIND_STRING;
    } else if (!st) {
        st = out_number(kind, buffer, size, isInt, i, d);
    }
    pthread_mutex_unlock(&n->map->mu);
    return st;
}

static int references(const Node *x, const Node *n)
{
    return x->pValue == n || x->pMin == n || x->pMax == n || x->pInc == n || x->pIndex == n ||
           gx_list_has(&x->invalidators, n);
}

GENAPI_STATUS GenApiNodeGetList(GENAPI_NODE node, int32_t list, char *buffer, size_t *size)
{
    Node *n = node_of(node);
    Str b = { NULL, 0, 0 };
    NodeMap *m;
    int i;

    if (!n)
        return GENAPI_INVALID_HANDLE;
    if (!size)
        return GENAPI_INVALID_ARGUMENT;
    m = n->map;
    pthread_mutex_lock(&m->mu);
    if (list == GENAPI_LIST_FEATURES || list == GENAPI_LIST_ENTRIES || list == GENAPI_LIST_SELECTED) {
        const NodeList *l = list == GENAPI_LIST_FEATURES ? &n->features
                          : list == GENAPI_LIST_ENTRIES ? &n->entries : &n->selected;
        for (i = 0; i < l->n; i++)
            str_name(&b, l->v[i]);
    } else {
        for (i = 0; i < m->nodes.n; i++) {
            Node *x = m->nodes.v[i];
            if ((list == GENAPI_LIST_SELECTING && gx_list_has(&x->selected, n)) ||
                (list == GENAPI_LIST_DEPENDING && references(x, n)) ||
                (list == GENAPI_LIST_PARENTS && x->xtype == X_CATEGORY && gx_list_has(&x->features, n)))
                str_name(&b, x);
        }
    }
    out_string(b.s ? b.s : "", buffer, size);
    pthread_mutex_unlock(&m->mu);
    free(b.s);
    return OK;
}

GENAPI_STATUS GenApiNodeGetValue(GENAPI_NODE node, int32_t flags, int32_t *kind, void *buffer, size_t *size)
{
    Node *n = node_of(node);
    GENAPI_STATUS st;
    char *s = NULL;
    int64_t i;
    double d;

    (void)flags;                                       /* no caching: every read goes to the port */
    if (!n)
        return GENAPI_INVALID_HANDLE;
    if (!size)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&n->map->mu);
    switch (n->xtype) {
    case X_STRING: case X_STRINGREG: case X_ENUMERATION: case X_ENUMENTRY:
        if (!kind || *kind == GENAPI_KIND_STRING) {
            if ((st = get_str(n, &s)) == OK) {
                out_string(s, buffer, size);
                if (kind)
                    *kind = GENAPI_KIND_STRING;
            }
            free(s);
        } else if (!is_string(n)) {
            if ((st = get_i64(n, &i)) == OK)
                st = out_number(kind, buffer, size, 1, i, 0);
        } else {
            st = GENAPI_INVALID_ARGUMENT;
        }
        break;
    case X_FLOAT: case X_FLOATREG:
        if ((st = get_f64(n, &d)) == OK)
            st = out_number(kind, buffer, size, 0, 0, d);
        break;
    case X_INTEGER: case X_INTREG: case X_MASKEDINTREG: case X_BOOLEAN: case X_COMMAND:
        if ((st = get_i64(n, &i)) == OK)
            st = out_number(kind, buffer, size, 1, i, 0);
        break;
    default:
        st = GENAPI_NOT_IMPLEMENTED;
    }
    pthread_mutex_unlock(&n->map->mu);
    return st;
}

GENAPI_STATUS GenApiNodeSetValue(GENAPI_NODE node, int32_t flags, int32_t kind, const void *buffer, size_t size)
{
    Node *n = node_of(node);
    GENAPI_STATUS st;
    Touched t;
    int64_t i;
    double d;

    (void)flags;
    if (!n)
        return GENAPI_INVALID_HANDLE;
    if ((kind != GENAPI_KIND_STRING && (!buffer || size < 8)) || (kind == GENAPI_KIND_STRING && !buffer && size))
        return GENAPI_INVALID_ARGUMENT;
    t.n = 0;
    pthread_mutex_lock(&n->map->mu);
    if (kind == GENAPI_KIND_INT64) {
        memcpy(&i, buffer, 8);
        st = is_string(n) ? GENAPI_INVALID_ARGUMENT : set_i64(n, i, &t);
    } else if (kind == GENAPI_KIND_DOUBLE) {
        memcpy(&d, buffer, 8);
        st = is_string(n) ? GENAPI_INVALID_ARGUMENT : set_f64(n, d, &t);
    } else if (kind == GENAPI_KIND_STRING) {
        st = set_str(n, buffer, size, &t);
    } else {
        st = GENAPI_INVALID_ARGUMENT;
    }
    if (!st)
        fire(n->map, t.v, t.n);
    pthread_mutex_unlock(&n->map->mu);
    return st;
}

GENAPI_STATUS GenApiNodeInvalidate(GENAPI_NODE node)
{
    Node *n = node_of(node);
    if (!n)
        return GENAPI_INVALID_HANDLE;
    pthread_mutex_lock(&n->map->mu);
    fire(n->map, &n, 1);
    pthread_mutex_unlock(&n->map->mu);
    return OK;
}

GENAPI_STATUS GenApiNodeRegisterCallback(GENAPI_NODE node, int32_t type, GENAPI_NODE_CALLBACK cb, void *user,
                                         int64_t *context)
{
    Node *n = node_of(node);

    (void)type;
    if (!n)
        return GENAPI_INVALID_HANDLE;
    if (!cb || !context)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&n->map->mu);
    if (n->ncbs == n->capcbs) {
        n->capcbs = n->capcbs ? 2 * n->capcbs : 4;
        n->cbs = gx_realloc(n->cbs, (size_t)n->capcbs * sizeof *n->cbs);
    }
    n->cbs[n->ncbs].ctx = *context = ++n->map->nextCtx;
    n->cbs[n->ncbs].cb = cb;
    n->cbs[n->ncbs].user = user;
    n->ncbs++;
    pthread_mutex_unlock(&n->map->mu);
    return OK;
}

GENAPI_STATUS GenApiNodeDeregisterCallback(GENAPI_NODE node, int64_t context)
{
    Node *n = node_of(node);
    GENAPI_STATUS st = GENAPI_NOT_FOUND;
    int i;

    if (!n)
        return GENAPI_INVALID_HANDLE;
    pthread_mutex_lock(&n->map->mu);
    for (i = 0; i < n->ncbs; i++)
        if (n->cbs[i].ctx == context) {
            memmove(n->cbs + i, n->cbs + i + 1, (size_t)(n->ncbs - i - 1) * sizeof *n->cbs);
            n->ncbs--;
            st = OK;
            break;
        }
    pthread_mutex_unlock(&n->map->mu);
    return st;
}

static void detach_chunks(NodeMap *m)
{
    int i;
    for (i = 0; i < m->nodes.n; i++)
        if (m->nodes.v[i]->xtype == X_PORT && m->nodes.v[i]->chunkIdText) {
            m->nodes.v[i]->mem = NULL;
            m->nodes.v[i]->memLen = 0;
        }
}

GENAPI_STATUS GenApiAttachBuffer(GENAPI_NODEMAP map, const SINGLE_CHUNK_DATA *chunks, size_t count, void *base)
{
    NodeMap *m = map_of(map);
    size_t c;
    int i;

    if (!m)
        return GENAPI_INVALID_HANDLE;
    if (count && (!chunks || !base))
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->mu);
    detach_chunks(m);
    for (i = 0; i < m->nodes.n; i++) {
        Node *p = m->nodes.v[i];
        for (c = 0; p->xtype == X_PORT && p->chunkIdText && c < count; c++)
            if (chunks[c].ChunkID == p->chunkId) {
                p->mem = (uint8_t *)base + chunks[c].ChunkOffset;
                p->memLen = chunks[c].ChunkLength;
            }
    }
    fire_ports(m, 1, 0);
    pthread_mutex_unlock(&m->mu);
    return OK;
}

GENAPI_STATUS GenApiDetachBuffer(GENAPI_NODEMAP map)
{
    NodeMap *m = map_of(map);
    if (!m)
        return GENAPI_INVALID_HANDLE;
    pthread_mutex_lock(&m->mu);
    detach_chunks(m);
    fire_ports(m, 1, 0);
    pthread_mutex_unlock(&m->mu);
    return OK;
}

GENAPI_STATUS GenApiDeliverEvent(GENAPI_NODEMAP map, uint64_t eventId, const void *data, size_t size)
{
    NodeMap *m = map_of(map);
    GENAPI_STATUS st = GENAPI_NOT_FOUND;
    int i;

    if (!m)
        return GENAPI_INVALID_HANDLE;
    if (size && !data)
        return GENAPI_INVALID_ARGUMENT;
    pthread_mutex_lock(&m->mu);
    for (i = 0; i < m->nodes.n; i++) {
        Node *p = m->nodes.v[i];
        if (p->xtype == X_PORT && p->eventIdText && !p->chunkIdText && p->eventId == eventId) {
            p->mem = gx_realloc(p->mem, size);
            if (size)
                memcpy(p->mem, data, size);
            p->memLen = size;
            st = OK;
        }
    }
    if (!st)
        fire_ports(m, 0, eventId);
    pthread_mutex_unlock(&m->mu);
    return st;
}
