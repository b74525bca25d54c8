/* Stand-in for Windows' user32 and gdi32 under Mono: only the calls that src/Native.cs
   declares and the program reaches. Memory DCs and 32-bit DIB sections are real memory;
   UpdateLayeredWindow shows nothing, but writes the bubble's pixels to the PAM file that
   TALDEVAN_FRAME names, so a run here can look at what was drawn. No window is ever in
   front, and there is no input clock. Built by src/TaldeVan.csproj outside Windows. */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

typedef struct { int32_t x, y; } POINT;
typedef struct { int32_t cx, cy; } SIZE;
typedef struct {
    int32_t biSize, biWidth, biHeight;
    int16_t biPlanes, biBitCount;
    int32_t biCompression, biSizeImage, biXPelsPerMeter, biYPelsPerMeter, biClrUsed, biClrImportant;
} BITMAPINFOHEADER;
typedef struct { uint8_t BlendOp, BlendFlags, SourceConstantAlpha, AlphaFormat; } BLENDFUNCTION;
typedef struct { uint32_t cbSize, dwTime; } LASTINPUTINFO;

enum { KIND_DC = 1, KIND_BITMAP = 2 };
typedef struct Object { int kind; int width, height; uint8_t *bits; struct Object *selected; } Object;

/* What a new memory DC holds until another bitmap is selected, as on Windows. */
static Object stock_bitmap = { KIND_BITMAP, 1, 1, NULL, NULL };

void *CreateCompatibleDC(void *dc) {
    Object *o = calloc(1, sizeof(Object));
    if (!o) return NULL;
    o->kind = KIND_DC;
    o->selected = &stock_bitmap;
    return o;
}

void *CreateDIBSection(void *dc, BITMAPINFOHEADER *bmi, uint32_t usage, void **bits, void *section, uint32_t offset) {
    *bits = NULL;
    if (!bmi || bmi->biBitCount != 32 || bmi->biWidth <= 0 || bmi->biHeight == 0) return NULL;
    Object *o = calloc(1, sizeof(Object));
    if (!o) return NULL;
    o->kind = KIND_BITMAP;
    o->width = bmi->biWidth;
    o->height = bmi->biHeight < 0 ? -bmi->biHeight : bmi->biHeight;
    o->bits = calloc((size_t)o->width * o->height, 4);
    if (!o->bits) { free(o); return NULL; }
    *bits = o->bits;
    return o;
}

void *SelectObject(void *dc, void *obj) {
    Object *d = dc, *o = obj;
    if (!d || d->kind != KIND_DC || !o || o->kind != KIND_BITMAP) return NULL;
    Object *old = d->selected;
    d->selected = o;
    return old;
}

int DeleteObject(void *obj) {
    Object *o = obj;
    if (!o || o->kind != KIND_BITMAP) return 0;
    if (o != &stock_bitmap) { free(o->bits); free(o); }
    return 1;
}

int DeleteDC(void *dc) {
    Object *d = dc;
    if (!d || d->kind != KIND_DC) return 0;
    free(d);
    return 1;
}

/* The DIB holds premultiplied BGRA; the PAM gets straight RGBA, top row first. */
int UpdateLayeredWindow(void *hwnd, void *dst, POINT *pos, SIZE *size, void *src, POINT *src_pos,
                        int32_t key, BLENDFUNCTION *blend, int32_t flags) {
    Object *d = src;
    const char *path = getenv("TALDEVAN_FRAME");
    if (!path || !*path || !d || d->kind != KIND_DC || !d->selected || !d->selected->bits) return 1;
    Object *b = d->selected;
    FILE *f = fopen(path, "wb");
    if (!f) return 1;
    fprintf(f, "P7\nWIDTH %d\nHEIGHT %d\nDEPTH 4\nMAXVAL 255\nTUPLTYPE RGB_ALPHA\nENDHDR\n", b->width, b->height);
    for (long i = 0; i < (long)b->width * b->height; i++) {
        uint8_t *p = b->bits + i * 4, a = p[3];
        uint8_t px[4] = { p[2], p[1], p[0], a };
        if (a > 0 && a < 255)
            for (int c = 0; c < 3; c++) px[c] = (uint8_t)(px[c] * 255 / a > 255 ? 255 : px[c] * 255 / a);
        fwrite(px, 1, 4, f);
    }
    fclose(f);
    return 1;
}

int DestroyIcon(void *icon) { return 1; }

void *GetForegroundWindow(void) { return NULL; }

int GetLastInputInfo(LASTINPUTINFO *info) { return 0; }
