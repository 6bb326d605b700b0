/*
 * GenApi stand-in for EvvoVik's tests and example -- NOT the real GenICam GenApi library.
 * Loading a node map: extracting the first entry of a ZIP archive (zlib) and parsing the small subset
 * of the GenICam XML schema 1.1 that the producer stand-in serves (libxml2), then resolving references.
 */
#include <ctype.h>
#include <errno.h>
#include <limits.h>
#include <stdarg.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <libxml/parser.h>
#include <libxml/tree.h>
#include <zlib.h>
#include "genapi_internal.h"

typedef struct { Node *owner; Node **slot; NodeList *list; char *name; } Pending;
typedef struct { NodeMap *map; Pending *p; int np, capp; int failed; } Loader;

static const struct { const char *tag; int xtype, type; } kTypes[] = {
    { "Category", X_CATEGORY, GENAPI_TYPE_CATEGORY },       { "Port", X_PORT, GENAPI_TYPE_OTHER },
    { "Integer", X_INTEGER, GENAPI_TYPE_INTEGER },          { "IntReg", X_INTREG, GENAPI_TYPE_INTREG },
    { "MaskedIntReg", X_MASKEDINTREG, GENAPI_TYPE_INTREG }, { "Float", X_FLOAT, GENAPI_TYPE_FLOAT },
    { "FloatReg", X_FLOATREG, GENAPI_TYPE_FLOATREG },       { "Boolean", X_BOOLEAN, GENAPI_TYPE_BOOLEAN },
    { "Command", X_COMMAND, GENAPI_TYPE_COMMAND },          { "String", X_STRING, GENAPI_TYPE_STRING },
    { "StringReg", X_STRINGREG, GENAPI_TYPE_STRINGREG },    { "Enumeration", X_ENUMERATION, GENAPI_TYPE_ENUMERATION },
    { "EnumEntry", X_ENUMENTRY, GENAPI_TYPE_ENUMENTRY },
};
static const char *const kVisibility[] = { "Invisible", "Beginner", "Expert", "Guru", NULL };
static const char *const kRepresentation[] = { "Linear", "Logarithmic", "Boolean", "PureNumber", "HexNumber",
                                               "IPV4Address", "MACAddress", NULL };

static void fail(Loader *L, const char *fmt, ...)
{
    va_list ap;
    va_start(ap, fmt);
    fputs("GenApi stand-in: ", stderr);
    vfprintf(stderr, fmt, ap);
    fputc('\n', stderr);
    va_end(ap);
    L->failed = 1;
}

/* ---------------------------------------------------------------------------------------------- ZIP */

/* little-endian field; bytes past the end read as 0 (the caller may have trimmed trailing NUL bytes) */
static size_t rd(const uint8_t *d, size_t n, size_t off, int bytes)
{
    size_t v = 0;
    int i;
    for (i = bytes - 1; i >= 0; i--)
        v = (v << 8) | (off + (size_t)i < n ? d[off + (size_t)i] : 0u);
    return v;
}

static GENAPI_STATUS unzip_first(const uint8_t *d, size_t n, uint8_t **out, size_t *outLen)
{
    size_t e, cd, lh, data, csize, usize;
    uint8_t *buf;
    int method;

    if (n < 4)
        return GENAPI_ERROR;
    for (e = n - 4;; e--) {                      /* end of central directory record */
        if (rd(d, n, e, 4) == 0x06054b50u)
            break;
        if (e == 0 || n - e > 65535 + 22)
            return GENAPI_ERROR;
    }
    cd = rd(d, n, e + 16, 4);                   /* first central directory entry */
    if (rd(d, n, cd, 4) != 0x02014b50u)
        return GENAPI_ERROR;
    method = (int)rd(d, n, cd + 10, 2);
    csize = rd(d, n, cd + 20, 4);
    usize = rd(d, n, cd + 24, 4);
    lh = rd(d, n, cd + 42, 4);
    if (rd(d, n, lh, 4) != 0x04034b50u)
        return GENAPI_ERROR;
    data = lh + 30 + rd(d, n, lh + 26, 2) + rd(d, n, lh + 28, 2);
    if (data > n || csize > n - data || usize == 0 || usize > (1u << 30))
        return GENAPI_ERROR;
    buf = gx_realloc(NULL, usize + 1);
    if (method == 0 && csize == usize) {
        memcpy(buf, d + data, usize);
    } else if (method == 8) {
        z_stream z;
        int r;
        memset(&z, 0, sizeof z);
        if (inflateInit2(&z, -MAX_WBITS) != Z_OK) {
            free(buf);
            return GENAPI_ERROR;
        }
        z.next_in = (Bytef *)(uintptr_t)(d + data);
        z.avail_in = (uInt)csize;
        z.next_out = buf;
        z.avail_out = (uInt)usize;
        r = inflate(&z, Z_FINISH);
        inflateEnd(&z);
        if (r != Z_STREAM_END || z.total_out != usize) {
            free(buf);
            return GENAPI_ERROR;
        }
    } else {
        free(buf);
        return GENAPI_ERROR;
    }
    buf[usize] = 0;
    *out = buf;
    *outLen = usize;
    return GENAPI_SUCCESS;
}

/* ---------------------------------------------------------------------------------------------- XML */

int gx_parse_int(const char *s, int64_t *v)
{
    const char *p = s;
    char *end;
    uint64_t u;
    int neg = 0;

    while (isspace((unsigned char)*p))
        p++;
    if (*p == '-' || *p == '+')
        neg = *p++ == '-';
    if (!isxdigit((unsigned char)*p))
        return 0;
    errno = 0;
    if (p[0] == '0' && (p[1] == 'x' || p[1] == 'X'))
        u = strtoull(p + 2, &end, 16);
    else
        u = strtoull(p, &end, 10);
    if (errno || end == p)
        return 0;
    while (isspace((unsigned char)*end))
        end++;
    if (*end)
        return 0;
    *v = neg ? (int64_t)(0 - u) : (int64_t)u;
    return 1;
}

int gx_parse_double(const char *s, double *v)
{
    char *end;
    *v = strtod(s, &end);
    if (end == s)
        return 0;
    while (isspace((unsigned char)*end))
        end++;
    return *end == 0;
}

static int lookup(const char *const *names, const char *s)
{
    int i;
    for (i = 0; names[i]; i++)
        if (!strcmp(names[i], s))
            return i;
    return -1;
}

static int access_mask(const char *s)
{
    return !strcmp(s, "RO") ? GENAPI_AM_RO : !strcmp(s, "WO") ? GENAPI_AM_WO : !strcmp(s, "RW") ? GENAPI_AM_RW
                                                                                                : GENAPI_AM_NA;
}

/* element text, whitespace-trimmed, malloc'ed */
static char *text_of(xmlNodePtr el)
{
    xmlChar *c = xmlNodeGetContent(el);
    const char *s = c ? (const char *)c : "";
    size_t len;
    char *r;

    while (isspace((unsigned char)*s))
        s++;
    len = strlen(s);
    while (len && isspace((unsigned char)s[len - 1]))
        len--;
    r = gx_realloc(NULL, len + 1);
    memcpy(r, s, len);
    r[len] = 0;
    xmlFree(c);
    return r;
}

static void pend(Loader *L, Node *owner, Node **slot, NodeList *list, char *name)
{
    if (L->np == L->capp) {
        L->capp = L->capp ? 2 * L->capp : 32;
        L->p = gx_realloc(L->p, (size_t)L->capp * sizeof *L->p);
    }
    L->p[L->np].owner = owner;
    L->p[L->np].slot = slot;
    L->p[L->np].list = list;
    L->p[L->np].name = name;
    L->np++;
}

static void keep(char **field, char **txt)
{
    free(*field);
    *field = *txt;
    *txt = NULL;
}

static void number(Loader *L, Node *n, const char *tag, const char *txt, int64_t *out)
{
    if (!gx_parse_int(txt, out))
        fail(L, "node '%s': bad number '%s' in <%s>", n->name, txt, tag);
}

static Node *parse_node(Loader *L, xmlNodePtr el);

/* one child element of a node element */
static void parse_element(Loader *L, Node *n, xmlNodePtr c)
{
    const char *t = (const char *)c->name;
    char *txt;
    int64_t v = 0;
    int i;

    if (!strcmp(t, "EnumEntry") && n->xtype == X_ENUMERATION) {
        Node *e = parse_node(L, c);
        if (e)
            gx_list_add(&n->entries, e);
        return;
    }
    txt = text_of(c);
#define IS(s) (!strcmp(t, s))
    if (IS("ToolTip")) keep(&n->tooltip, &txt);
    else if (IS("Description")) keep(&n->description, &txt);
    else if (IS("DisplayName")) keep(&n->displayName, &txt);
    else if (IS("Unit")) keep(&n->unit, &txt);
    else if (IS("Symbolic")) keep(&n->symbolic, &txt);
    else if (IS("ChunkID")) keep(&n->chunkIdText, &txt);
    else if (IS("EventID")) keep(&n->eventIdText, &txt);
    else if (IS("Value")) keep(&n->tValue, &txt);
    else if (IS("Min")) keep(&n->tMin, &txt);
    else if (IS("Max")) keep(&n->tMax, &txt);
    else if (IS("Inc")) keep(&n->tInc, &txt);
    else if (IS("Visibility")) {
        if ((i = lookup(kVisibility, txt)) < 0)
            fail(L, "node '%s': bad Visibility '%s'", n->name, txt);
        n->visibility = i;
    } else if (IS("Representation")) {
        if ((i = lookup(kRepresentation, txt)) < 0)
            fail(L, "node '%s': bad Representation '%s'", n->name, txt);
        n->representation = i;
    }
    else if (IS("ImposedAccessMode")) n->imposed = access_mask(txt);
    else if (IS("AccessMode")) n->regAccess = access_mask(txt);
    else if (IS("Sign")) n->isSigned = !strcmp(txt, "Signed");
    else if (IS("Endianess")) n->bigEndian = !strcmp(txt, "BigEndian");
    else if (IS("Address")) number(L, n, t, txt, &n->address);
    else if (IS("Length")) { number(L, n, t, txt, &v); n->length = (int)v; }
    else if (IS("Bit")) { number(L, n, t, txt, &v); n->lsb = n->msb = (int)v; }
    else if (IS("LSB")) { number(L, n, t, txt, &v); n->lsb = (int)v; }
    else if (IS("MSB")) { number(L, n, t, txt, &v); n->msb = (int)v; }
    else if (IS("OnValue")) number(L, n, t, txt, &n->onValue);
    else if (IS("OffValue")) number(L, n, t, txt, &n->offValue);
    else if (IS("CommandValue")) number(L, n, t, txt, &n->cmdValue);
    else if (IS("pValue")) { pend(L, n, &n->pValue, NULL, txt); txt = NULL; }
    else if (IS("pMin")) { pend(L, n, &n->pMin, NULL, txt); txt = NULL; }
    else if (IS("pMax")) { pend(L, n, &n->pMax, NULL, txt); txt = NULL; }
    else if (IS("pInc")) { pend(L, n, &n->pInc, NULL, txt); txt = NULL; }
    else if (IS("pPort")) { pend(L, n, &n->pPort, NULL, txt); txt = NULL; }
    else if (IS("pInvalidator")) { pend(L, n, NULL, &n->invalidators, txt); txt = NULL; }
    else if (IS("pSelected")) { pend(L, n, NULL, &n->selected, txt); txt = NULL; }
    else if (IS("pFeature")) { pend(L, n, NULL, &n->features, txt); txt = NULL; }
    else if (IS("pIndex")) {
        xmlChar *off = xmlGetProp(c, BAD_CAST "Offset");
        if (off) {
            number(L, n, "pIndex Offset", (const char *)off, &n->indexOffset);
            n->hasIndexOffset = 1;
            xmlFree(off);
        }
        pend(L, n, &n->pIndex, NULL, txt);
        txt = NULL;
    }
#undef IS
    free(txt);
}

/* a node element (child of the root, or an EnumEntry inside an Enumeration); NULL if it has no Name */
static Node *parse_node(Loader *L, xmlNodePtr el)
{
    xmlChar *nm = xmlGetProp(el, BAD_CAST "Name"), *ns;
    NodeMap *m = L->map;
    xmlNodePtr c;
    Node *n;
    size_t i;

    if (!nm)
        return NULL;
    if (gx_find(m, (const char *)nm))
        fail(L, "duplicate node name '%s'", (const char *)nm);
    n = gx_realloc(NULL, sizeof *n);
    memset(n, 0, sizeof *n);
    n->magic = NODE_MAGIC;
    n->map = m;
    n->index = m->nodes.n;
    n->xtype = X_OTHER;
    n->type = GENAPI_TYPE_OTHER;
    for (i = 0; i < sizeof kTypes / sizeof kTypes[0]; i++)
        if (!strcmp((const char *)el->name, kTypes[i].tag)) {
            n->xtype = kTypes[i].xtype;
            n->type = kTypes[i].type;
        }
    n->name = gx_strdup((const char *)nm);
    xmlFree(nm);
    ns = xmlGetProp(el, BAD_CAST "NameSpace");
    n->std = ns && !strcmp((const char *)ns, "Standard");
    xmlFree(ns);
    n->qname = gx_realloc(NULL, strlen(n->name) + 7);
    sprintf(n->qname, "%s::%s", n->std ? "Std" : "Cust", n->name);
    n->visibility = 1;
    n->representation = 3;
    n->imposed = GENAPI_AM_RW;
    n->regAccess = GENAPI_AM_RW;
    n->onValue = 1;
    n->cmdValue = 1;
    gx_list_add(&m->nodes, n);

    for (c = el->children; c; c = c->next)
        if (c->type == XML_ELEMENT_NODE)
            parse_element(L, n, c);
    return n;
}

/* converts the kept texts once the type is known and checks the register layout */
static void finish_node(Loader *L, Node *n)
{
    if (n->xtype == X_FLOAT) {
        if ((n->tValue && !gx_parse_double(n->tValue, &n->fval)) || (n->tMin && !gx_parse_double(n->tMin, &n->fmin)) ||
            (n->tMax && !gx_parse_double(n->tMax, &n->fmax)) || (n->tInc && !gx_parse_double(n->tInc, &n->finc)))
            fail(L, "node '%s': bad floating point number", n->name);
    } else if (n->xtype == X_STRING) {
        n->sval = gx_strdup(n->tValue ? n->tValue : "");
    } else if (n->xtype != X_OTHER) {
        if (n->tValue) number(L, n, "Value", n->tValue, &n->ival);
        if (n->tMin) number(L, n, "Min", n->tMin, &n->imin);
        if (n->tMax) number(L, n, "Max", n->tMax, &n->imax);
        if (n->tInc) number(L, n, "Inc", n->tInc, &n->iinc);
    }
    if (n->xtype == X_BOOLEAN && !n->tValue)
        n->ival = n->offValue;
    if (n->xtype == X_INTREG || n->xtype == X_MASKEDINTREG) {
        if (n->length != 1 && n->length != 2 && n->length != 4 && n->length != 8)
            fail(L, "node '%s': bad Length %d", n->name, n->length);
    } else if (n->xtype == X_FLOATREG) {
        if (n->length != 4 && n->length != 8)
            fail(L, "node '%s': bad Length %d", n->name, n->length);
    } else if (n->xtype == X_STRINGREG && n->length <= 0) {
        fail(L, "node '%s': bad Length %d", n->name, n->length);
    }
    if (n->xtype == X_MASKEDINTREG) {
        if (n->lsb > n->msb) {                  /* accept either order */
            int t = n->lsb;
            n->lsb = n->msb;
            n->msb = t;
        }
        if (n->lsb < 0 || n->msb >= 8 * n->length)
            fail(L, "node '%s': bit %d..%d outside the register", n->name, n->lsb, n->msb);
    }
    if (!n->hasIndexOffset)
        n->indexOffset = n->length;
    if (n->chunkIdText)
        n->chunkId = strtoull(n->chunkIdText, NULL, 16);
    if (n->eventIdText)
        n->eventId = strtoull(n->eventIdText, NULL, 16);
    if ((n->xtype == X_INTREG || n->xtype == X_MASKEDINTREG || n->xtype == X_FLOATREG || n->xtype == X_STRINGREG) &&
        (!n->pPort || n->pPort->xtype != X_PORT))
        fail(L, "node '%s': pPort missing or not a Port", n->name);
}

static void build_deps(Node *n)
{
    Node *single[] = { n->pValue, n->pMin, n->pMax, n->pInc, n->pIndex, n->pPort };
    size_t i;
    int j;

    for (i = 0; i < sizeof single / sizeof single[0]; i++)
        if (single[i] && !gx_list_has(&n->deps, single[i]))
            gx_list_add(&n->deps, single[i]);
    for (j = 0; j < n->invalidators.n; j++)
        if (!gx_list_has(&n->deps, n->invalidators.v[j]))
            gx_list_add(&n->deps, n->invalidators.v[j]);
    for (j = 0; j < n->deps.n; j++)
        gx_list_add(&n->deps.v[j]->users, n);
}

static void xml_init_once(void)
{
    xmlInitParser();
}

GENAPI_STATUS gx_load(NodeMap *m, const uint8_t *data, size_t size, int32_t zipped)
{
    static pthread_once_t once = PTHREAD_ONCE_INIT;
    Loader L;
    uint8_t *unzipped = NULL;
    xmlDocPtr doc;
    xmlNodePtr root, c;
    int i;

    memset(&L, 0, sizeof L);
    L.map = m;
    pthread_once(&once, xml_init_once);

    if (zipped) {
        if (unzip_first(data, size, &unzipped, &size) != GENAPI_SUCCESS) {
            fail(&L, "cannot extract the XML from the ZIP archive");
            return GENAPI_ERROR;
        }
        data = unzipped;
    }
    while (size && data[size - 1] == 0)
        size--;
    if (size == 0 || size > INT_MAX) {
        free(unzipped);
        return GENAPI_INVALID_ARGUMENT;
    }
    doc = xmlReadMemory((const char *)data, (int)size, "GenApi.xml", NULL, XML_PARSE_NONET);
    free(unzipped);
    if (!doc)
        return GENAPI_ERROR;
    root = xmlDocGetRootElement(doc);
    if (!root || strcmp((const char *)root->name, "RegisterDescription")) {
        fail(&L, "the root element is not RegisterDescription");
    } else {
        for (c = root->children; c; c = c->next)
            if (c->type == XML_ELEMENT_NODE)
                parse_node(&L, c);
    }
    xmlFreeDoc(doc);

    for (i = 0; i < L.np; i++) {
        Node *t = gx_find(m, L.p[i].name);
        if (!t)
            fail(&L, "node '%s': unknown node '%s' referenced", L.p[i].owner->name, L.p[i].name);
        else if (L.p[i].slot)
            *L.p[i].slot = t;
        else
            gx_list_add(L.p[i].list, t);
        free(L.p[i].name);
    }
    free(L.p);
    if (!L.failed)
        for (i = 0; i < m->nodes.n; i++)
            finish_node(&L, m->nodes.v[i]);
    if (!L.failed)
        for (i = 0; i < m->nodes.n; i++)
            build_deps(m->nodes.v[i]);
    return L.failed ? GENAPI_ERROR : GENAPI_SUCCESS;
}

void gx_free_node(Node *n)
{
    free(n->name); free(n->qname); free(n->tooltip); free(n->description); free(n->displayName);
    free(n->unit); free(n->tValue); free(n->tMin); free(n->tMax); free(n->tInc); free(n->sval);
    free(n->symbolic); free(n->chunkIdText); free(n->eventIdText);
    free(n->invalidators.v); free(n->selected.v); free(n->features.v); free(n->entries.v);
    free(n->deps.v); free(n->users.v); free(n->cbs);
    if (n->eventIdText && !n->chunkIdText)
        free(n->mem);
    n->magic = 0;
    free(n);
}
