/* Stand-in for the native imaging library used by MeldaLix (the _IS3* calls), its camera-raw add-on
 * (_SARAW_*) and the kernel32 calls GlobalAlloc, GlobalFree and GetSystemInfo. It hands the work on to
 * MagickWand (read, write, resize, unsharp mask), libturbojpeg (lossless JPEG turns) and libraw (camera
 * raw). Pictures are packed 8-bit R,G,B buffers, 3 bytes a pixel, no row padding. Paths may use '\'. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <stdint.h>
#include <unistd.h>
#include <wand/MagickWand.h>
#include <turbojpeg.h>
#include <libraw/libraw.h>
#include <tiffio.h>

typedef struct { unsigned char *data; size_t size; char *path; } Source;
typedef struct { char *path; } Dest;

void *GlobalAlloc(unsigned flags, unsigned size) { return flags & 0x40 ? calloc(1, size) : malloc(size); }
void *GlobalFree(void *p) { free(p); return NULL; }

typedef struct {
	uint16_t arch, reserved; uint32_t pageSize; void *minAddr, *maxAddr; uintptr_t activeMask;
	uint32_t numberOfProcessors, processorType, allocGranularity; uint16_t level, revision;
} SYSTEM_INFO;

void GetSystemInfo(SYSTEM_INFO *si)
{
	memset(si, 0, sizeof *si);
	si->pageSize = si->allocGranularity = (uint32_t)sysconf(_SC_PAGESIZE);
	si->numberOfProcessors = (uint32_t)sysconf(_SC_NPROCESSORS_ONLN);
}

static char *UnixPath(const char *p)
{
	char *s = strdup(p), *c;
	for (c = s; *c; c++) if (*c == '\\') *c = '/';
	return s;
}

/* ImageMagick's TIFF coder puts its own handlers into libtiff, which System.Drawing (libgdiplus) shares;
 * called from a GDI+ TIFF save they crash. So the coder is loaded now and libtiff's handlers kept. */
void _IS3Initialize(const char *key)
{
	TIFFErrorHandler e = TIFFSetErrorHandler(NULL), w = TIFFSetWarningHandler(NULL);
	ExceptionInfo *x = AcquireExceptionInfo();
	MagickWandGenesis();
	GetMagickInfo("TIFF", x);
	DestroyExceptionInfo(x);
	TIFFSetErrorHandler(e);
	TIFFSetWarningHandler(w);
}
/* MagickWand stays up for the process: other images may still be in use on other threads. */
void _IS3Exit(void) { }

/* The whole file is read at once, so a destination may then overwrite it (in-place turns). */
void *_IS3OpenFileSource(const char *path)
{
	Source *s = calloc(1, sizeof *s);
	FILE *f;
	long n;
	s->path = UnixPath(path);
	if (!(f = fopen(s->path, "rb"))) { free(s->path); free(s); return NULL; }
	fseek(f, 0, SEEK_END); n = ftell(f); rewind(f);
	s->data = malloc(n > 0 ? n : 1);
	s->size = fread(s->data, 1, n > 0 ? n : 0, f);
	fclose(f);
	return s;
}

unsigned _IS3CloseSource(Source *s) { free(s->data); free(s->path); free(s); return 1; }

/* Probes that the file can be written without emptying it; the writers replace it. */
void *_IS3OpenFileDest(const char *path, int append)
{
	Dest *d = malloc(sizeof *d);
	FILE *f;
	d->path = UnixPath(path);
	if (!(f = fopen(d->path, "ab"))) { free(d->path); free(d); return NULL; }
	fclose(f);
	return d;
}

unsigned _IS3CloseDest(Dest *d) { free(d->path); free(d); return 1; }

static unsigned Put(Dest *d, const unsigned char *data, size_t n)
{
	FILE *f = fopen(d->path, "wb");
	size_t w;
	if (!f) return 0;
	w = fwrite(data, 1, n, f);
	return fclose(f) == 0 && w == n;
}

static MagickWand *FromRGB(const unsigned char *rgb, unsigned w, unsigned h)
{
	MagickWand *m;
	if (!rgb || !w || !h) return NULL; /* as when a load failed */
	m = NewMagickWand();
	if (MagickConstituteImage(m, w, h, "RGB", CharPixel, rgb)) return m;
	DestroyMagickWand(m);
	return NULL;
}

static unsigned char *ToRGB(MagickWand *m, unsigned *w, unsigned *h)
{
	unsigned char *rgb;
	*w = MagickGetImageWidth(m); *h = MagickGetImageHeight(m);
	rgb = malloc((size_t)*w * *h * 3);
	if (!MagickExportImagePixels(m, 0, 0, *w, *h, "RGB", CharPixel, rgb)) { free(rgb); rgb = NULL; }
	return rgb;
}

void *_IS3ReadImageToRGB(Source *s, unsigned *w, unsigned *h)
{
	MagickWand *m = NewMagickWand();
	unsigned char *rgb = NULL;
	MagickSetFilename(m, s->path); /* the extension hints formats without a signature */
	if (MagickReadImageBlob(m, s->data, s->size)) {
		MagickSetFirstIterator(m); /* a PSD's first image is its composite */
		MagickTransformImageColorspace(m, sRGBColorspace);
		rgb = ToRGB(m, w, h);
	}
	DestroyMagickWand(m);
	return rgb;
}

static unsigned Write(Dest *d, const unsigned char *rgb, unsigned w, unsigned h, const char *format, unsigned quality)
{
	MagickWand *m = FromRGB(rgb, w, h);
	unsigned char *blob;
	size_t n;
	unsigned ok = 0;
	if (!m) return 0;
	MagickSetImageFormat(m, format);
	if (quality) MagickSetImageCompressionQuality(m, quality);
	if ((blob = MagickGetImageBlob(m, &n))) { ok = Put(d, blob, n); MagickRelinquishMemory(blob); }
	DestroyMagickWand(m);
	return ok;
}

unsigned _IS3WriteJPG(Dest *d, const unsigned char *rgb, unsigned w, unsigned h, unsigned quality, unsigned bpp, void *dpi, unsigned flags)
{ return Write(d, rgb, w, h, "JPEG", quality); }
unsigned _IS3WritePNG(Dest *d, const unsigned char *rgb, unsigned w, unsigned h, unsigned stride, unsigned bits, unsigned colors, void *pal, unsigned type, double gamma, void *dpi, unsigned flags)
{ return Write(d, rgb, w, h, "PNG24", 0); }
unsigned _IS3WriteTIFF(Dest *d, const unsigned char *rgb, unsigned w, unsigned h, unsigned bpp, void *pal, unsigned compression, void *dpi, unsigned flags)
{ return Write(d, rgb, w, h, "TIFF", 0); }
unsigned _IS3WritePSD(Dest *d, const unsigned char *rgb, unsigned w, unsigned h, unsigned bpp, void *pal, unsigned flags)
{ return Write(d, rgb, w, h, "PSD", 0); }

int _IS3ResizeImage(const unsigned char *src, unsigned sw, unsigned sh, unsigned sstride, unsigned char *dst, unsigned dw, unsigned dh, unsigned dstride, unsigned bpp)
{
	MagickWand *m = FromRGB(src, sw, sh);
	int ok;
	if (!m) return 0;
	ok = MagickResizeImage(m, dw, dh, LanczosFilter, 1.0) && MagickExportImagePixels(m, 0, 0, dw, dh, "RGB", CharPixel, dst);
	DestroyMagickWand(m);
	return ok;
}

/* Amount is a factor (1.5 = 150%), Radius the blur in pixels, Threshold 0..255. */
int _IS3UnsharpMaskImage(const unsigned char *src, unsigned w, unsigned h, unsigned bpp, unsigned sstride, unsigned char *dst, unsigned dstride, unsigned threshold, double amount, double radius, unsigned channels)
{
	MagickWand *m = FromRGB(src, w, h);
	int ok;
	if (!m) return 0;
	ok = MagickUnsharpMaskImage(m, 0.0, radius, amount, threshold / 255.0) && MagickExportImagePixels(m, 0, 0, w, h, "RGB", CharPixel, dst);
	DestroyMagickWand(m);
	return ok;
}

/* Direction 0 turns a quarter clockwise, 2 anticlockwise; the caller swaps width and height. */
int _IS3QuickRotateImageInPlace(unsigned char *img, unsigned w, unsigned h, unsigned dir, unsigned bpp)
{
	size_t n = (size_t)w * h * bpp;
	unsigned char *copy;
	unsigned x, y;
	if ((dir != 0 && dir != 2) || !(copy = malloc(n))) return 0;
	memcpy(copy, img, n);
	for (y = 0; y < h; y++)
		for (x = 0; x < w; x++)
			memcpy(img + (dir == 0 ? (size_t)x * h + (h - 1 - y) : (size_t)(w - 1 - x) * h + y) * bpp,
				copy + ((size_t)y * w + x) * bpp, bpp);
	free(copy);
	return 1;
}

int _IS3GetImageChannelHistograms(const unsigned char *img, unsigned w, unsigned h, unsigned bpp, unsigned stride, unsigned **hist)
{
	unsigned x, y, c;
	for (c = 0; c < bpp; c++) memset(hist[c], 0, 256 * sizeof(unsigned));
	for (y = 0; y < h; y++)
		for (x = 0; x < w; x++)
			for (c = 0; c < bpp; c++) hist[c][img[(size_t)y * stride + x * bpp + c]]++;
	return 1;
}

int _IS3GetBrightnessHistogram(const unsigned char *img, unsigned w, unsigned h, unsigned bpp, unsigned stride, unsigned *hist, unsigned flags)
{
	unsigned x, y;
	const unsigned char *p;
	memset(hist, 0, 256 * sizeof(unsigned));
	for (y = 0; y < h; y++)
		for (x = 0; x < w; x++) {
			p = img + (size_t)y * stride + x * bpp;
			hist[(p[0] * 77 + p[1] * 150 + p[2] * 29) >> 8]++;
		}
	return 1;
}

/* op 0 turns a quarter clockwise, 2 anticlockwise, as for _IS3QuickRotateImageInPlace. Partial
 * edge blocks are trimmed, as a lossless turn cannot move them; markers are kept. */
int _IS3JPGTransform(Source *s, Dest *d, unsigned op)
{
	tjhandle t = tjInitTransform();
	tjtransform x = { { 0 } };
	unsigned char *out = NULL;
	unsigned long n = 0;
	int ok;
	x.op = op == 0 ? TJXOP_ROT90 : TJXOP_ROT270;
	x.options = TJXOPT_TRIM;
	ok = t && tjTransform(t, s->data, s->size, 1, &out, &n, &x, 0) == 0 && Put(d, out, n);
	tjFree(out);
	if (t) tjDestroy(t);
	return ok;
}

void _SARAW_Initialize(const char *key) { }
void _SARAW_Exit(void) { }

/* Decodes the raw file with libraw's defaults into a packed R,G,B buffer; null on failure. */
void *_SARAW_ReadRAW(Source *s, unsigned *w, unsigned *h, unsigned bpp, double a, double b, double c, double d, unsigned flags)
{
	libraw_data_t *r = libraw_init(0);
	libraw_processed_image_t *img = NULL;
	unsigned char *rgb = NULL;
	int err;
	if (r && libraw_open_buffer(r, s->data, s->size) == 0 && libraw_unpack(r) == 0 && libraw_dcraw_process(r) == 0
		&& (img = libraw_dcraw_make_mem_image(r, &err)) && img->colors == 3 && img->bits == 8) {
		*w = img->width; *h = img->height;
		if ((rgb = malloc(img->data_size))) memcpy(rgb, img->data, img->data_size);
	}
	if (img) libraw_dcraw_clear_mem(img);
	if (r) libraw_close(r);
	return rgb;
}
