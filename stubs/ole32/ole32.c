/* Stand-in for ole32.dll's CoCreateInstance and the phone's imaging factory (COM class
 * 327ABDA8-072B-11D3-9D7B-0000F81EF32E), which Mono reaches through ole32 when ASkin creates the
 * factory. It serves IImagingFactory.CreateImageFromFile and CreateImageFromBuffer and
 * IImage.GetImageInfo and Draw; libgdiplus decodes and draws the images. Paths with '\' are
 * opened with '/'. The hdc that Draw gets is the libgdiplus Graphics that GetHdc holds. */
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct { uint32_t d1; uint16_t d2, d3; uint8_t d4[8]; } GUID;
typedef struct { int32_t left, top, right, bottom; } RECT;
typedef struct { void **vtbl; int refs; void *img; } Obj;

#define S_OK 0
#define E_NOINTERFACE 0x80004002u
#define E_NOTIMPL 0x80004001u
#define E_FAIL 0x80004005u

int GdipLoadImageFromFile(const uint16_t *file, void **image);
int GdipDisposeImage(void *image);
int GdipGetImageRawFormat(void *image, GUID *format);
int GdipGetImagePixelFormat(void *image, int32_t *format);
int GdipGetImageWidth(void *image, uint32_t *width);
int GdipGetImageHeight(void *image, uint32_t *height);
int GdipGetImageHorizontalResolution(void *image, float *res);
int GdipGetImageVerticalResolution(void *image, float *res);
int GdipGetImageFlags(void *image, uint32_t *flags);
int GdipCreateFromHDC(void *hdc, void **graphics);
int GdipDeleteGraphics(void *graphics);
int GdipDrawImageRectI(void *g, void *image, int x, int y, int w, int h);
int GdipDrawImageRectRectI(void *g, void *image, int dx, int dy, int dw, int dh, int sx, int sy,
                           int sw, int sh, int unit, void *attrs, void *callback, void *data);

/* 327ABDA7 IImagingFactory, 327ABDA8 the factory class, 327ABDA9 IImage; all -072B-11D3-9D7B-0000F81EF32E */
static const GUID IID_IUnknown = { 0, 0, 0, { 0xC0, 0, 0, 0, 0, 0, 0, 0x46 } };
static int is_imaging_guid(const GUID *g, uint32_t d1)
{
    static const uint8_t d4[8] = { 0x9D, 0x7B, 0x00, 0x00, 0xF8, 0x1E, 0xF3, 0x2E };
    return g->d1 == d1 && g->d2 == 0x072B && g->d3 == 0x11D3 && memcmp(g->d4, d4, 8) == 0;
}

static Obj *new_obj(void **vtbl, void *img)
{
    Obj *o = calloc(1, sizeof(Obj));
    o->vtbl = vtbl; o->refs = 1; o->img = img;
    return o;
}

static uint32_t AddRef(Obj *o) { return ++o->refs; }

static uint32_t Release(Obj *o)
{
    int r = --o->refs;
    if (r == 0) {
        if (o->img) GdipDisposeImage(o->img);
        free(o);
    }
    return r;
}

static void **factory_vtbl, **image_vtbl;

static uint32_t QueryInterface(Obj *o, const GUID *iid, void **ppv)
{
    uint32_t own = o->vtbl == image_vtbl ? 0x327ABDA9 : 0x327ABDA7;
    if (memcmp(iid, &IID_IUnknown, sizeof(GUID)) != 0 && !is_imaging_guid(iid, own)) {
        *ppv = NULL;
        return E_NOINTERFACE;
    }
    AddRef(o);
    *ppv = o;
    return S_OK;
}

static uint32_t NotImpl(void) { return E_NOTIMPL; }

/* Loads a UTF-16 file name into a new IImage, reading '\' as '/'. */
static uint32_t CreateImageFromFile(Obj *self, const uint16_t *name, Obj **image)
{
    size_t n = 0, i;
    uint16_t *path;
    void *img = NULL;
    while (name[n]) n++;
    path = malloc((n + 1) * sizeof(uint16_t));
    for (i = 0; i <= n; i++) path[i] = name[i] == '\\' ? '/' : name[i];
    *image = NULL;
    if (GdipLoadImageFromFile(path, &img) == 0) *image = new_obj(image_vtbl, img);
    free(path);
    return *image ? S_OK : E_FAIL;
}

/* Decodes an image held in memory by way of a temporary file. */
static uint32_t CreateImageFromBuffer(Obj *self, const void *buf, uint32_t size, int flag, Obj **image)
{
    char tmpl[] = "/tmp/ole32-imageXXXXXX";
    uint16_t wname[sizeof tmpl];
    size_t i;
    uint32_t hr = E_FAIL;
    int fd = mkstemp(tmpl);
    *image = NULL;
    if (fd < 0) return E_FAIL;
    if (write(fd, buf, size) == (ssize_t)size) {
        for (i = 0; i < sizeof tmpl; i++) wname[i] = (uint8_t)tmpl[i];
        hr = CreateImageFromFile(self, wname, image);
    }
    close(fd);
    unlink(tmpl);
    return hr;
}

/* Fills the phone's 64-byte ImageInfo: format, pixel format, size, tile size, dpi, flags. */
static uint32_t GetImageInfo(Obj *o, uint8_t *info)
{
    uint32_t w = 0, h = 0;
    float x = 0, y = 0;
    double dx, dy;
    memset(info, 0, 64);
    GdipGetImageRawFormat(o->img, (GUID *)info);
    GdipGetImagePixelFormat(o->img, (int32_t *)(info + 16));
    GdipGetImageWidth(o->img, &w);
    GdipGetImageHeight(o->img, &h);
    memcpy(info + 20, &w, 4); memcpy(info + 24, &h, 4);
    memcpy(info + 28, &w, 4); memcpy(info + 32, &h, 4);
    GdipGetImageHorizontalResolution(o->img, &x);
    GdipGetImageVerticalResolution(o->img, &y);
    dx = x; dy = y;
    memcpy(info + 40, &dx, 8); memcpy(info + 48, &dy, 8);
    GdipGetImageFlags(o->img, (uint32_t *)(info + 56));
    return S_OK;
}

/* Draws into dst (left, top, right, bottom), from src or else the whole image. */
static uint32_t Draw(Obj *o, void *hdc, const RECT *dst, const RECT *src)
{
    void *g = NULL;
    int st;
    if (GdipCreateFromHDC(hdc, &g) != 0) return E_FAIL;
    if (src)
        st = GdipDrawImageRectRectI(g, o->img, dst->left, dst->top, dst->right - dst->left,
                                    dst->bottom - dst->top, src->left, src->top,
                                    src->right - src->left, src->bottom - src->top, 2, NULL, NULL, NULL);
    else
        st = GdipDrawImageRectI(g, o->img, dst->left, dst->top, dst->right - dst->left,
                                dst->bottom - dst->top);
    GdipDeleteGraphics(g);
    return st == 0 ? S_OK : E_FAIL;
}

static void *factory_slots[] = { QueryInterface, AddRef, Release, NotImpl, CreateImageFromFile,
                                  CreateImageFromBuffer };
/* GetPhysicalDimension, GetImageInfo, SetImageFlags, Draw, PushIntoSink, GetThumbnail */
static void *image_slots[] = { QueryInterface, AddRef, Release, NotImpl, GetImageInfo, NotImpl, Draw,
                               NotImpl, NotImpl };
static void **factory_vtbl = factory_slots, **image_vtbl = image_slots;

uint32_t CoCreateInstance(const GUID *clsid, void *outer, uint32_t ctx, const GUID *iid, void **ppv)
{
    Obj *f;
    uint32_t hr;
    *ppv = NULL;
    if (!is_imaging_guid(clsid, 0x327ABDA8)) return 0x80040154u; /* REGDB_E_CLASSNOTREG */
    f = new_obj(factory_vtbl, NULL);
    hr = QueryInterface(f, iid, ppv);
    Release(f);
    return hr;
}
