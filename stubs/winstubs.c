/*
 * Stand-in for the Windows entries of user32.dll, kernel32.dll, gdi32.dll and oleaut32.dll that
 * CLRTools calls, so that the library runs under Mono on Linux. CLRTools.dll.config maps those
 * DLLs to this library. Each entry answers from this machine's own state: the kernel (sysinfo,
 * uname, /proc/self/statm), the X server that Mono's Windows Forms draws on (a control's Handle
 * is its X window), and libgdiplus, which holds the bitmaps that Bitmap.GetHbitmap hands out.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <pthread.h>
#include <dlfcn.h>
#include <sys/resource.h>
#include <sys/sysinfo.h>
#include <sys/utsname.h>
#include <X11/Xlib.h>

/* kernel32 */

typedef struct {
    uint32_t dwLength, dwMemoryLoad;
    uint64_t ullTotalPhys, ullAvailPhys, ullTotalPageFile, ullAvailPageFile;
    uint64_t ullTotalVirtual, ullAvailVirtual, ullAvailExtendedVirtual;
} MEMORYSTATUSEX;

int GlobalMemoryStatusEx(MEMORYSTATUSEX *aStatus)
{
    struct sysinfo si;
    struct rlimit limit;
    unsigned long pages = 0;
    uint64_t unit;
    FILE *statm;

    if (aStatus == NULL || aStatus->dwLength < sizeof(MEMORYSTATUSEX) || sysinfo(&si) != 0)
        return 0;
    unit = si.mem_unit;
    aStatus->ullTotalPhys = si.totalram * unit;
    aStatus->ullAvailPhys = si.freeram * unit;
    aStatus->dwMemoryLoad = si.totalram ? (uint32_t)(100 - si.freeram * 100 / si.totalram) : 0;
    aStatus->ullTotalPageFile = (si.totalram + si.totalswap) * unit;
    aStatus->ullAvailPageFile = (si.freeram + si.freeswap) * unit;

    /* The process's address space: its limit if one is set, else the user half of the pointer
       range; what is free is that less the size the process has mapped. */
    if (getrlimit(RLIMIT_AS, &limit) == 0 && limit.rlim_cur != RLIM_INFINITY)
        aStatus->ullTotalVirtual = limit.rlim_cur;
    else
        aStatus->ullTotalVirtual = (uint64_t)1 << (sizeof(void *) == 8 ? 47 : 31);
    statm = fopen("/proc/self/statm", "r");
    if (statm != NULL) {
        if (fscanf(statm, "%lu", &pages) != 1)
            pages = 0;
        fclose(statm);
    }
    aStatus->ullAvailVirtual = aStatus->ullTotalVirtual - (uint64_t)pages * sysconf(_SC_PAGESIZE);
    aStatus->ullAvailExtendedVirtual = 0;
    return 1;
}

typedef struct {
    uint16_t wProcessorArchitecture, wReserved;
    uint32_t dwPageSize;
    void *lpMinimumApplicationAddress, *lpMaximumApplicationAddress;
    uintptr_t dwActiveProcessorMask;
    uint32_t dwNumberOfProcessors, dwProcessorType, dwAllocationGranularity;
    uint16_t wProcessorLevel, wProcessorRevision;
} SYSTEM_INFO;

void GetNativeSystemInfo(SYSTEM_INFO *aInfo)
{
    struct utsname name;
    long processors = sysconf(_SC_NPROCESSORS_ONLN);

    memset(aInfo, 0, sizeof(SYSTEM_INFO));
    aInfo->wProcessorArchitecture = 0xFFFF; /* unknown */
    if (uname(&name) == 0) {
        if (strcmp(name.machine, "x86_64") == 0)
            aInfo->wProcessorArchitecture = 9;  /* AMD64 */
        else if (strcmp(name.machine, "aarch64") == 0)
            aInfo->wProcessorArchitecture = 12; /* ARM64 */
        else if (strcmp(name.machine, "i386") == 0 || strcmp(name.machine, "i686") == 0)
            aInfo->wProcessorArchitecture = 0;  /* INTEL */
    }
    aInfo->dwPageSize = aInfo->dwAllocationGranularity = (uint32_t)sysconf(_SC_PAGESIZE);
    aInfo->dwNumberOfProcessors = (uint32_t)processors;
    aInfo->dwActiveProcessorMask = processors >= (long)(8 * sizeof(uintptr_t)) ? ~(uintptr_t)0 : ((uintptr_t)1 << processors) - 1;
}

/* user32: windows are the X windows of the display that Mono's Windows Forms uses. */

static pthread_mutex_t sDisplayLock = PTHREAD_MUTEX_INITIALIZER;
static Display *sDisplay;

static Display *LockDisplay(void)
{
    pthread_mutex_lock(&sDisplayLock);
    if (sDisplay == NULL)
        sDisplay = XOpenDisplay(NULL);
    if (sDisplay == NULL)
        pthread_mutex_unlock(&sDisplayLock);
    return sDisplay;
}

typedef struct { int32_t x, y; } POINT;

void *WindowFromPoint(POINT aPoint)
{
    Display *display = LockDisplay();
    Window root, window, child;
    int x, y;

    if (display == NULL)
        return NULL;
    root = window = DefaultRootWindow(display);
    while (XTranslateCoordinates(display, root, window, aPoint.x, aPoint.y, &x, &y, &child) && child != None)
        window = child;
    pthread_mutex_unlock(&sDisplayLock);
    return (void *)(uintptr_t)window;
}

typedef struct { Window *items; unsigned int count, size; } WindowList;

static void CollectChildren(Display *aDisplay, Window aParent, WindowList *aList)
{
    Window root, parent, *children = NULL;
    unsigned int count = 0, i;

    if (!XQueryTree(aDisplay, aParent, &root, &parent, &children, &count))
        return;
    for (i = 0; i < count; i++) {
        if (aList->count == aList->size) {
            aList->size = aList->size ? aList->size * 2 : 64;
            aList->items = realloc(aList->items, aList->size * sizeof(Window));
        }
        aList->items[aList->count++] = children[i];
        CollectChildren(aDisplay, children[i], aList);
    }
    if (children != NULL)
        XFree(children);
}

typedef int (*EnumWindowsProc)(void *aWindow, intptr_t aParam);

int EnumChildWindows(void *aParent, EnumWindowsProc aCallback, intptr_t aParam)
{
    Display *display = LockDisplay();
    WindowList list = { NULL, 0, 0 };
    unsigned int i;

    if (display == NULL)
        return 0;
    CollectChildren(display, (Window)(uintptr_t)aParent, &list);
    pthread_mutex_unlock(&sDisplayLock);
    /* The callback runs outside the lock, and returning false stops the walk. */
    for (i = 0; i < list.count; i++)
        if (!aCallback((void *)(uintptr_t)list.items[i], aParam))
            break;
    free(list.items);
    return 1;
}

intptr_t SendMessage(void *aWindow, uint32_t aMsg, uintptr_t aWParam, intptr_t aLParam)
{
    /* The only message sent is LVM_GETHEADER. Mono's ListView draws its header in managed code
       and has no header window, so the answer is no window. */
    return 0;
}

/* gdi32: Bitmap.GetHbitmap under Mono gives a libgdiplus image, which is freed here. */

int DeleteObject(void *aObject)
{
    static int (*disposeImage)(void *);

    if (disposeImage == NULL) {
        void *gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW | RTLD_NOLOAD);
        if (gdiplus == NULL)
            gdiplus = dlopen("libgdiplus.so.0", RTLD_NOW);
        if (gdiplus != NULL)
            disposeImage = (int (*)(void *))dlsym(gdiplus, "GdipDisposeImage");
    }
    return aObject != NULL && disposeImage != NULL && disposeImage(aObject) == 0;
}

/* oleaut32: a picture object with the vtable of IUnknown, IDispatch and the IPictureDisp
   getters, in the order of the interop type. */

#define S_OK          0
#define E_NOTIMPL     ((int32_t)0x80004001)
#define E_NOINTERFACE ((int32_t)0x80004002)
#define E_POINTER     ((int32_t)0x80004003)

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;
typedef struct { uint32_t cbSizeofstruct, picType; void *hbitmap, *hpal; } PICTDESC;

typedef struct Picture {
    const void *const *vtable;
    int refs, own;
    PICTDESC desc;
} Picture;

static const GUID IID_IUnknown     = { 0x00000000, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IDispatch    = { 0x00020400, 0x0000, 0x0000, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static const GUID IID_IPictureDisp = { 0x7BF80981, 0xBF32, 0x101A, { 0x8B, 0xBB, 0x00, 0xAA, 0x00, 0x30, 0x0C, 0xAB } };

static uint32_t Picture_AddRef(Picture *aThis)
{
    return (uint32_t)__sync_add_and_fetch(&aThis->refs, 1);
}

static uint32_t Picture_Release(Picture *aThis)
{
    int refs = __sync_sub_and_fetch(&aThis->refs, 1);
    if (refs == 0) {
        if (aThis->own && aThis->desc.hbitmap != NULL)
            DeleteObject(aThis->desc.hbitmap);
        free(aThis);
    }
    return (uint32_t)refs;
}

static int32_t Picture_QueryInterface(Picture *aThis, const GUID *aIid, void **aOut)
{
    if (aOut == NULL)
        return E_POINTER;
    if (memcmp(aIid, &IID_IUnknown, sizeof(GUID)) && memcmp(aIid, &IID_IDispatch, sizeof(GUID))
        && memcmp(aIid, &IID_IPictureDisp, sizeof(GUID))) {
        *aOut = NULL;
        return E_NOINTERFACE;
    }
    Picture_AddRef(aThis);
    *aOut = aThis;
    return S_OK;
}

static int32_t Picture_NotImplemented(void)
{
    return E_NOTIMPL;
}

/* OLE_HANDLE is 32 bits wide, so a 64-bit handle is cut to its low half, as on Windows. */
static int32_t Picture_get_Handle(Picture *aThis, int32_t *aOut)
{
    *aOut = (int32_t)(intptr_t)aThis->desc.hbitmap;
    return S_OK;
}

static int32_t Picture_get_hPal(Picture *aThis, int32_t *aOut)
{
    *aOut = (int32_t)(intptr_t)aThis->desc.hpal;
    return S_OK;
}

static int32_t Picture_set_hPal(Picture *aThis, int32_t aPal)
{
    aThis->desc.hpal = (void *)(intptr_t)aPal;
    return S_OK;
}

static int32_t Picture_get_Type(Picture *aThis, int16_t *aOut)
{
    *aOut = (int16_t)aThis->desc.picType;
    return S_OK;
}

static const void *const sPictureVtable[] = {
    (void *)Picture_QueryInterface, (void *)Picture_AddRef, (void *)Picture_Release,
    (void *)Picture_NotImplemented, (void *)Picture_NotImplemented, /* IDispatch: GetTypeInfoCount, GetTypeInfo */
    (void *)Picture_NotImplemented, (void *)Picture_NotImplemented, /* GetIDsOfNames, Invoke */
    (void *)Picture_get_Handle, (void *)Picture_get_hPal, (void *)Picture_set_hPal, (void *)Picture_get_Type
};

int32_t OleCreatePictureIndirect(const PICTDESC *aDesc, const GUID *aIid, int aOwn, void **aOut)
{
    Picture *picture;

    if (aOut == NULL)
        return E_POINTER;
    *aOut = NULL;
    if (aDesc == NULL || aDesc->cbSizeofstruct < sizeof(PICTDESC))
        return E_POINTER;
    picture = calloc(1, sizeof(Picture));
    if (picture == NULL)
        return (int32_t)0x8007000E; /* E_OUTOFMEMORY */
    picture->vtable = sPictureVtable;
    picture->refs = 1;
    picture->own = aOwn;
    picture->desc = *aDesc;
    /* The caller's reference is the one that QueryInterface adds. */
    {
        int32_t hr = Picture_QueryInterface(picture, aIid, aOut);
        Picture_Release(picture);
        return hr;
    }
}
