/* Stand-in for the native COM library for MAPI (SolmeVan64.dll): DllGetClassObject hands out a static
   IClassFactory per CLSID whose CreateInstance calls SolmeVan.ComEntry.Create(string clsid) in
   SolmeVan.dll (beside this file) through Mono's embedding API, found in the running process. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct Unknown { const struct UnknownVtbl *vtbl; } Unknown;
struct UnknownVtbl {
    HRESULT (*QueryInterface)(void *, const GUID *, void **);
    uint32_t (*AddRef)(void *);
    uint32_t (*Release)(void *);
};
typedef struct Factory { const struct FactoryVtbl *vtbl; GUID clsid; } Factory;
struct FactoryVtbl {
    HRESULT (*QueryInterface)(Factory *, const GUID *, void **);
    uint32_t (*AddRef)(Factory *);
    uint32_t (*Release)(Factory *);
    HRESULT (*CreateInstance)(Factory *, void *, const GUID *, void **);
    HRESULT (*LockServer)(Factory *, int);
};

#define E_NOINTERFACE ((HRESULT)0x80004002)
#define E_POINTER ((HRESULT)0x80004003)
#define E_FAIL ((HRESULT)0x80004005)
#define CLASS_E_NOAGGREGATION ((HRESULT)0x80040110)
#define CLASS_E_CLASSNOTAVAILABLE ((HRESULT)0x80040111)

static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IClassFactory = { 1, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static Factory factories[64];
static int nfactories;
static volatile int32_t refs, locks;
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static HRESULT QueryInterface(Factory *self, const GUID *iid, void **ppv)
{
    if (!ppv) return E_POINTER;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) && memcmp(iid, &IID_IClassFactory, sizeof(GUID))) { *ppv = 0; return E_NOINTERFACE; }
    *ppv = self;
    self->vtbl->AddRef(self);
    return 0;
}

/* The factories are static: the counts are kept for correctness but nothing is freed. */
static uint32_t AddRef(Factory *self) { return (uint32_t)__sync_add_and_fetch(&refs, 1); }
static uint32_t Release(Factory *self) { int32_t n = __sync_sub_and_fetch(&refs, 1); return n < 0 ? 0 : (uint32_t)n; }
static HRESULT LockServer(Factory *self, int lockIt) { if (lockIt) __sync_add_and_fetch(&locks, 1); else __sync_sub_and_fetch(&locks, 1); return 0; }

typedef void *(*fn0)(void);
typedef void *(*fn1)(void *);
typedef void *(*fn2)(void *, const char *);
typedef void *(*fn3)(void *, const char *, const char *);
typedef void *(*fnm)(void *, const char *, int);
typedef void *(*fni)(void *, void *, void **, void **);

static void *sym(const char *name) { return dlsym(RTLD_DEFAULT, name); }

/* Calls SolmeVan.ComEntry.Create and returns its IUnknown pointer (AddRef'd), or 0. */
static void *CreateManaged(const GUID *g)
{
    static void *method;
    void *domain = ((fn0)sym("mono_domain_get"))();
    if (!domain) {
        domain = ((fn0)sym("mono_get_root_domain"))();
        ((fn1)sym("mono_thread_attach"))(domain);
    }
    pthread_mutex_lock(&lock);
    if (!method) {
        Dl_info info;
        char path[4096];
        dladdr((void *)CreateManaged, &info);
        snprintf(path, sizeof path, "%s", info.dli_fname);
        char *slash = strrchr(path, '/');
        snprintf(slash ? slash + 1 : path, sizeof path - (slash ? slash + 1 - path : 0), "SolmeVan.dll");
        void *assembly = ((fn2)sym("mono_domain_assembly_open"))(domain, path);
        void *image = assembly ? ((fn1)sym("mono_assembly_get_image"))(assembly) : 0;
        void *klass = image ? ((fn3)sym("mono_class_from_name"))(image, "SolmeVan", "ComEntry") : 0;
        method = klass ? ((fnm)sym("mono_class_get_method_from_name"))(klass, "Create", 1) : 0;
    }
    pthread_mutex_unlock(&lock);
    if (!method) return 0;
    char text[40];
    snprintf(text, sizeof text, "{%08X-%04X-%04X-%02X%02X-%02X%02X%02X%02X%02X%02X}", g->d1, g->d2, g->d3,
             g->d4[0], g->d4[1], g->d4[2], g->d4[3], g->d4[4], g->d4[5], g->d4[6], g->d4[7]);
    void *args[1] = { ((fn2)sym("mono_string_new"))(domain, text) };
    void *exc = 0;
    void *result = ((fni)sym("mono_runtime_invoke"))(method, 0, args, &exc);
    return exc || !result ? 0 : *(void **)((fn1)sym("mono_object_unbox"))(result);
}

static HRESULT CreateInstance(Factory *self, void *outer, const GUID *iid, void **ppv)
{
    if (!ppv) return E_POINTER;
    *ppv = 0;
    if (outer) return CLASS_E_NOAGGREGATION;
    if (!sym("mono_runtime_invoke")) return E_FAIL;
    Unknown *unk = CreateManaged(&self->clsid);
    if (!unk) return CLASS_E_CLASSNOTAVAILABLE;
    HRESULT hr = unk->vtbl->QueryInterface(unk, iid, ppv);
    unk->vtbl->Release(unk);
    return hr;
}

static const struct FactoryVtbl vtbl = { QueryInterface, AddRef, Release, CreateInstance, LockServer };

HRESULT DllGetClassObject(const GUID *clsid, const GUID *iid, void **ppv)
{
    if (!ppv) return E_POINTER;
    *ppv = 0;
    Factory *f = 0;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < nfactories && !f; i++)
        if (!memcmp(&factories[i].clsid, clsid, sizeof(GUID))) f = &factories[i];
    if (!f && nfactories < 64) { f = &factories[nfactories++]; f->vtbl = &vtbl; f->clsid = *clsid; }
    pthread_mutex_unlock(&lock);
    return f ? QueryInterface(f, iid, ppv) : CLASS_E_CLASSNOTAVAILABLE;
}
