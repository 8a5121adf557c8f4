/* Stand-in for the Running Object Table of Windows' ole32.dll, which Mono lacks (see README.md); the build compiles it
 * into libole32.so, which Mono loads for [DllImport("ole32.dll")]. It exports what RotManager imports, and
 * RegisterRunningObjectTable, through which the managed table (RunningObjectTable.cs) registers itself. Until one is
 * registered, GetRunningObjectTable hands back an empty table, as Windows does while no program has registered in it.
 * Its objects are static, so their AddRef and Release count nothing. */
#include <stddef.h>
#include <stdint.h>
#include <string.h>

typedef int32_t HRESULT;
typedef struct { uint32_t data1; uint16_t data2, data3; uint8_t data4[8]; } GUID;
typedef struct { void **vtable; } Object;

#define S_OK 0
#define S_FALSE 1
#define E_NOTIMPL ((HRESULT)0x80004001)
#define E_NOINTERFACE ((HRESULT)0x80004002)

/* IUnknown and the interfaces here share 0000-0000-C000-000000000046 and differ in their first field */
#define IID_IUNKNOWN 0x00
#define IID_IBINDCTX 0x0e
#define IID_IRUNNINGOBJECTTABLE 0x10
#define IID_IENUMMONIKER 0x102

static const uint8_t ole_iid_tail[8] = { 0xc0, 0, 0, 0, 0, 0, 0, 0x46 };

static Object *registered_table;

static HRESULT query_interface(Object *self, const GUID *iid, void **object, uint32_t own_iid)
{
    if (iid->data2 != 0 || iid->data3 != 0 || memcmp(iid->data4, ole_iid_tail, 8) != 0 ||
        (iid->data1 != IID_IUNKNOWN && iid->data1 != own_iid))
    {
        *object = NULL;
        return E_NOINTERFACE;
    }
    *object = self;
    return S_OK;
}

static uint32_t add_ref(Object *self)
{
    return 1;
}

static uint32_t release(Object *self)
{
    return 1;
}

static HRESULT not_implemented(void)
{
    return E_NOTIMPL;
}

/* the empty table's enumerator: Reset succeeds, Next gives nothing */
static HRESULT enum_query_interface(Object *self, const GUID *iid, void **object)
{
    return query_interface(self, iid, object, IID_IENUMMONIKER);
}

static HRESULT enum_next(Object *self, uint32_t count, void **monikers, uint32_t *fetched)
{
    if (fetched != NULL)
    {
        *fetched = 0;
    }
    return S_FALSE;
}

static HRESULT enum_reset(Object *self)
{
    return S_OK;
}

/* QueryInterface, AddRef, Release, Next, Skip, Reset, Clone */
static void *empty_enum_vtable[] = {
    enum_query_interface, add_ref, release, enum_next, not_implemented, enum_reset, not_implemented
};
static Object empty_enum = { empty_enum_vtable };

static HRESULT table_query_interface(Object *self, const GUID *iid, void **object)
{
    return query_interface(self, iid, object, IID_IRUNNINGOBJECTTABLE);
}

static HRESULT table_enum_running(Object *self, Object **enumerator)
{
    *enumerator = &empty_enum;
    return S_OK;
}

/* QueryInterface, AddRef, Release, Register, Revoke, IsRunning, GetObject, NoteChangeTime, GetTimeOfLastChange,
 * EnumRunning */
static void *empty_table_vtable[] = {
    table_query_interface, add_ref, release, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, table_enum_running
};
static Object empty_table = { empty_table_vtable };

static HRESULT bind_ctx_query_interface(Object *self, const GUID *iid, void **object)
{
    return query_interface(self, iid, object, IID_IBINDCTX);
}

/* QueryInterface, AddRef, Release, RegisterObjectBound, RevokeObjectBound, ReleaseBoundObjects, SetBindOptions,
 * GetBindOptions, GetRunningObjectTable, RegisterObjectParam, GetObjectParam, EnumObjectParam, RevokeObjectParam */
static void *bind_ctx_vtable[] = {
    bind_ctx_query_interface, add_ref, release, not_implemented, not_implemented, not_implemented, not_implemented,
    not_implemented, not_implemented, not_implemented, not_implemented, not_implemented, not_implemented
};
static Object bind_ctx = { bind_ctx_vtable };

void RegisterRunningObjectTable(Object *table)
{
    ((uint32_t (*)(Object *))table->vtable[1])(table);
    registered_table = table;
}

HRESULT GetRunningObjectTable(uint32_t reserved, Object **table)
{
    *table = registered_table != NULL ? registered_table : &empty_table;
    ((uint32_t (*)(Object *))(*table)->vtable[1])(*table);
    return S_OK;
}

HRESULT CreateBindCtx(uint32_t reserved, Object **context)
{
    *context = &bind_ctx;
    return S_OK;
}
