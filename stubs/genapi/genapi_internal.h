/*
 * GenApi stand-in for EvvoVik's tests and example -- NOT the real GenICam GenApi library.
 * Internal data model shared by genapi.c (the ABI) and genapi_load.c (ZIP + XML loading).
 */
#ifndef EVVOVIK_GENAPI_INTERNAL_H
#define EVVOVIK_GENAPI_INTERNAL_H

#include <pthread.h>
#include "genapi.h"

#define NODE_MAGIC 0x4E4F4445u   /* "NODE" */
#define MAP_MAGIC  0x4E4D4150u   /* "NMAP" */
#define MAX_DEPTH  32            /* guard against reference cycles */

/* XML element kinds of the subset */
enum {
    X_OTHER, X_CATEGORY, X_PORT, X_INTEGER, X_INTREG, X_MASKEDINTREG, X_FLOAT, X_FLOATREG,
    X_BOOLEAN, X_COMMAND, X_STRING, X_STRINGREG, X_ENUMERATION, X_ENUMENTRY
};

typedef struct Node Node;
typedef struct NodeMap NodeMap;

typedef struct { Node **v; int n, cap; } NodeList;
typedef struct { int64_t ctx; GENAPI_NODE_CALLBACK cb; void *user; } Callback;

struct Node {
    uint32_t magic;
    NodeMap *map;
    int index;                 /* position in XML order */
    int xtype;                 /* X_* */
    int type;                  /* GENAPI_TYPE_* */
    char *name, *qname;        /* plain and qualified ("Std::X" / "Cust::X") */
    int std;                   /* NameSpace="Standard" */
    char *tooltip, *description, *displayName, *unit;
    int visibility, representation;
    int imposed;               /* ImposedAccessMode as R/W bit mask (3 = no limit) */

    /* references */
    Node *pValue, *pMin, *pMax, *pInc, *pIndex, *pPort;
    NodeList invalidators, selected, features, entries;
    NodeList deps;             /* everything this node reads through (incl. pPort), for callbacks */
    NodeList users;            /* reverse of deps */

    /* constants (texts kept until the node type is known) */
    char *tValue, *tMin, *tMax, *tInc;
    int64_t ival, imin, imax, iinc;
    double fval, fmin, fmax, finc;
    char *sval;                /* String value */

    /* registers */
    int64_t address, indexOffset;
    int length, regAccess, isSigned, bigEndian, lsb, msb, hasIndexOffset;

    int64_t onValue, offValue, cmdValue;   /* Boolean / Command */
    char *symbolic;                        /* EnumEntry */

    /* Port */
    char *chunkIdText, *eventIdText;
    uint64_t chunkId, eventId;
    int connected;
    GENAPI_PORT gport;
    GENAPI_PORT_READ readCb;
    GENAPI_PORT_WRITE writeCb;
    GENAPI_PORT_ACCESS accessCb;
    uint8_t *mem;              /* chunk: points into the attached buffer; event: owned copy */
    size_t memLen;

    Callback *cbs;
    int ncbs, capcbs;
};

struct NodeMap {
    uint32_t magic;
    pthread_mutex_t mu;        /* recursive */
    NodeList nodes;            /* XML order */
    int64_t nextCtx;
    int depth;
};

void *gx_realloc(void *p, size_t n);
char *gx_strdup(const char *s);
void gx_list_add(NodeList *l, Node *n);
int gx_list_has(const NodeList *l, const Node *n);
Node *gx_find(NodeMap *m, const char *plainName);
int gx_parse_int(const char *s, int64_t *v);       /* decimal or 0x hex, whole text */
int gx_parse_double(const char *s, double *v);

/* genapi_load.c: builds the nodes of an empty map; returns GENAPI_SUCCESS or an error status */
GENAPI_STATUS gx_load(NodeMap *m, const uint8_t *data, size_t size, int32_t zipped);
void gx_free_node(Node *n);

#endif
