/* Stand-in for Windows' oleaut32.dll, which Linux lacks: the three calls vdRegTLB makes. It reads
 * MSFT type libraries and keeps the registry in a text file (OLEAUT32_REGISTRY, else
 * ~/.oleaut32-registry). Build: gcc -shared -fPIC -o liboleaut32.so oleaut32.c */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define E_NOTIMPL ((int32_t)0x80004001)
#define E_NOINTERFACE ((int32_t)0x80004002)
#define TYPE_E_REGISTRYACCESS ((int32_t)0x8002801C)
#define TYPE_E_CANTLOADLIBRARY ((int32_t)0x80029C4A)

typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { GUID guid; int32_t lcid, syskind; uint16_t major, minor, flags; } TLIBATTR;
typedef struct { void **vtbl; int refs; TLIBATTR attr; } TypeLib;

/* IUnknown and ITypeLib */
static const GUID iids[2] = { { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } },
                              { 0x00020402, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } } };

static int32_t QueryInterface(TypeLib *self, const GUID *iid, void **out)
{
    *out = NULL;
    if (memcmp(iid, &iids[0], sizeof(GUID)) && memcmp(iid, &iids[1], sizeof(GUID))) return E_NOINTERFACE;
    *out = self;
    self->refs++;
    return 0;
}

static uint32_t AddRef(TypeLib *self) { return ++self->refs; }

static uint32_t Release(TypeLib *self)
{
    int refs = --self->refs;
    if (refs == 0) free(self);
    return refs;
}

static int32_t GetLibAttr(TypeLib *self, TLIBATTR **out)
{
    *out = malloc(sizeof(TLIBATTR));
    **out = self->attr;
    return 0;
}

static void ReleaseTLibAttr(TypeLib *self, TLIBATTR *attr) { free(attr); }

static int32_t NotImplemented(void) { return E_NOTIMPL; }

static void *vtbl[13] = { QueryInterface, AddRef, Release, NotImplemented, NotImplemented, NotImplemented,
                          NotImplemented, GetLibAttr, NotImplemented, NotImplemented, NotImplemented,
                          NotImplemented, ReleaseTLibAttr };

int32_t LoadTypeLibEx(const char *file, int32_t regkind, TypeLib **out)
{
    /* header: magic, magic2, posguid, lcid, lcid2, varflags, version, flags, nrtypeinfos, ... */
    int32_t header[21], segment[4];
    TypeLib lib = { vtbl, 1 };
    FILE *f = fopen(file, "rb");
    int ok = f && fread(header, 4, 21, f) == 21 && memcmp(header, "MSFT", 4) == 0
        && fseek(f, 84 + 4 * ((header[5] & 0x100 ? 1 : 0) + header[8]) + 16 * 5, SEEK_SET) == 0
        && fread(segment, 4, 4, f) == 4 && fseek(f, segment[0] + header[2], SEEK_SET) == 0
        && fread(&lib.attr.guid, sizeof(GUID), 1, f) == 1;

    if (f) fclose(f);
    *out = NULL;
    if (!ok) return TYPE_E_CANTLOADLIBRARY;
    lib.attr.lcid = header[3];
    lib.attr.syskind = header[5] & 0xF;
    lib.attr.major = header[6] & 0xFFFF;
    lib.attr.minor = (uint32_t)header[6] >> 16;
    lib.attr.flags = header[7];
    *out = malloc(sizeof(TypeLib));
    **out = lib;
    return 0;
}

/* The first four fields of a registry line, with the tab that follows them. */
static void key_of(char *key, const GUID *g, uint16_t major, uint16_t minor, int32_t lcid, int32_t syskind)
{
    sprintf(key, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}\t%u.%u\t%d\t%d\t", g->data1, g->data2,
            g->data3, g->data4[0], g->data4[1], g->data4[2], g->data4[3], g->data4[4], g->data4[5],
            g->data4[6], g->data4[7], major, minor, lcid, syskind);
}

/* Drops the registry's lines that start with key and, given a path, adds one for it.
 * Gives how many lines were dropped, or -1 when the file can't be written. */
static int rewrite(const char *key, const char *path, const char *helpdir)
{
    char home[4096], *text = NULL, *line = NULL;
    size_t size = 0, capacity = 0;
    int dropped = 0;
    const char *name = getenv("OLEAUT32_REGISTRY");
    FILE *kept = open_memstream(&text, &size), *f;

    if (name == NULL)
    {
        snprintf(home, sizeof home, "%s/.oleaut32-registry", getenv("HOME"));
        name = home;
    }
    if ((f = fopen(name, "r")) != NULL)
    {
        while (getline(&line, &capacity, f) != -1)
        {
            if (strncmp(line, key, strlen(key)) == 0) dropped++;
            else fputs(line, kept);
        }
        fclose(f);
    }
    if (path != NULL) fprintf(kept, "%s%s\t%s\n", key, path, helpdir);
    fclose(kept);
    free(line);
    if ((f = fopen(name, "w")) == NULL) dropped = -1;
    else
    {
        fputs(text, f);
        if (fclose(f) != 0) dropped = -1;
    }
    free(text);
    return dropped;
}

int32_t RegisterTypeLib(TypeLib *lib, const char *path, const char *helpdir)
{
    char key[80];
    TLIBATTR *a = &lib->attr;
    key_of(key, &a->guid, a->major, a->minor, a->lcid, a->syskind);
    return rewrite(key, path, helpdir) < 0 ? TYPE_E_REGISTRYACCESS : 0;
}

int32_t UnRegisterTypeLib(const GUID *guid, uint16_t major, uint16_t minor, int32_t lcid, int32_t syskind)
{
    char key[80];
    key_of(key, guid, major, minor, lcid, syskind);
    return rewrite(key, NULL, NULL) > 0 ? 0 : TYPE_E_REGISTRYACCESS;
}
