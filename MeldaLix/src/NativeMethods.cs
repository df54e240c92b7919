/*
 * Declares the native entry points the image classes use: the image library's processing, reading
 * and writing calls, C runtime and Win32 heap calls, and a few Win32 GDI calls, plus the structs
 * their signatures point to. Everything crosses as raw pointers, so memory a call returns belongs
 * to the caller and must go back through the matching release. GlobalAlloc pairs with GlobalFree,
 * malloc with free, opened sources and destinations with their close calls, and created DCs with
 * DeleteDC. CNSImage treats a nonzero result from rotate, resize and sharpen as success.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;

/// <summary>
/// Every declaration carries SuppressUnmanagedCodeSecurity, which skips the .NET Framework
/// permission stack walk on each call; the class is internal, so only this assembly calls through
/// it.
/// </summary>
internal unsafe class NativeMethods
{
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _IS3Initialize(sbyte* p0);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _IS3Exit();

    /// <summary>
    /// Frees blocks from this same C runtime's malloc; CNSImage releases its histogram arrays with
    /// it, so they must not come from GlobalAlloc or another runtime's heap.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void free(void* Memory);

    /// <summary>
    /// Returns null on success and the handle on failure; callers here discard the result. Pair it
    /// only with GlobalAlloc below.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalFree(void* Memory);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3CloseSource(void* Source);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3GetLastError();

    /// <summary>
    /// Width and Height are written through the pointers, so the caller passes the addresses of its
    /// own variables.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* _IS3ReadImageToRGB(void* Source, uint* Width, uint* Height);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* _IS3OpenFileSource(sbyte* Filename);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* @new(uint p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void delete(void* p0);

    /// <summary>
    /// Rotates the buffer it is given instead of returning a new one; CNSImage swaps its stored
    /// width and height only on a nonzero result.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3QuickRotateImageInPlace(byte* Image, uint Width, uint Height, uint Direction, uint BytesPerPixel);

    /// <summary>
    /// Returns null when the allocation fails. Size is a 32-bit byte count, so callers compute
    /// height times width times 3 in uint.
    /// </summary>
    [DllImport("kernel32.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* GlobalAlloc(uint Flags, uint Size);

    /// <summary>
    /// Source and destination are separate buffers, each with its own row stride in bytes; CNSImage
    /// passes width times 3 for both.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3ResizeImage(byte* Source, uint SourceWidth, uint SourceHeight, uint SourceRowStride, byte* Dest, uint DestWidth, uint DestHeight, uint DestRowStride, uint BytesPerPixel);

    /// <summary>
    /// Each destination from _IS3OpenFileDest needs this close; the savers call it right after the
    /// writer.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3CloseDest(void* Dest);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3JPGTransform(void* Source, void* Dest, uint Transform);

    /// <summary>
    /// Returns null when the destination cannot be opened, which the savers turn into a false
    /// result.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* _IS3OpenFileDest(sbyte* Filename, int p1);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3GetImageChannelHistograms(byte* Image, uint Width, uint Height, uint BytesPerPixel, uint RowStride, uint** Histograms);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3GetBrightnessHistogram(byte* Image, uint Width, uint Height, uint BytesPerPixel, uint RowStride, uint* Histogram, uint p6);

    /// <summary>
    /// Blocks from here go back through free above, never through GlobalFree.
    /// </summary>
    [DllImport("msvcrt.dll")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* malloc(uint Size);

    /// <summary>
    /// Palette and Dpi point to the structs declared below; the savers pass null for both with a
    /// 24-bit image.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3WriteTIFF(void* Dest, byte* Image, uint Width, uint Height, uint BitsPerPixel, tagRGBQUAD* Palette, uint p6, ISDPIStruct_t* Dpi, uint p8);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3WritePSD(void* Dest, byte* Image, uint Width, uint Height, uint BitsPerPixel, tagRGBQUAD* Palette, uint p6);

    /// <summary>
    /// Takes a row stride and bits per channel, where the TIFF, PSD and JPG writers take bits per
    /// pixel.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3WritePNG(void* Dest, byte* Image, uint Width, uint Height, uint RowStride, uint BitsPerChannel, uint p6, tagRGBQUAD* Palette, uint p8, double p9, ISDPIStruct_t* Dpi, uint p11);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern uint _IS3WriteJPG(void* Dest, byte* Image, uint Width, uint Height, uint Quality, uint BitsPerPixel, ISDPIStruct_t* Dpi, uint p7);

    /// <summary>
    /// Reads Source and writes Dest, each with its own row stride; CNSImage passes separate buffers
    /// of equal size.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3UnsharpMaskImage(byte* Source, uint Width, uint Height, uint BytesPerPixel, uint SourceRowStride, byte* Dest, uint DestRowStride, uint Threshold, double Amount, double Radius, uint p10);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3EXIFRelease(void* Exif);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern sbyte* strtok(sbyte* p0, sbyte* p1);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3EXIFGetTagList(void* p0, void** p1, uint* p2, uint p3);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* _IS3EXIFInitialize(void* p0, uint p1, uint p2);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _SARAW_Exit();

    /// <summary>
    /// Like _IS3ReadImageToRGB, it reports the size through the Width and Height pointers.
    /// </summary>
    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* _SARAW_ReadRAW(void* Source, uint* Width, uint* Height, uint BitsPerPixel, double p4, double p5, double p6, double p7, uint p8);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _SARAW_SetImgSourceHooks(void* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void* _IS3GetExtHook(uint p0);

    [DllImport("ImgSource")]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern void _SARAW_Initialize(sbyte* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int DeleteObject(void* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int DeleteDC(HDC__* p0);

    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern int _IS3HBITMAPToRGB(HBITMAP__* p0, HDC__* p1, HPALETTE__* p2, byte* p3);

    /// <summary>
    /// The ANSI form of CreateDC: its strings are narrow char pointers, and a DC it returns is
    /// released with DeleteDC.
    /// </summary>
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity]
    public static extern HDC__* CreateDCA(sbyte* p0, sbyte* p1, sbyte* p2, _devicemodeA* p3);
}


/// <summary>
/// The palette entry type the writers take. Callers pass null, as the pictures are 24-bit.
/// </summary>
internal struct tagRGBQUAD
{
    /// <summary>
    /// Field order is the memory layout the native side reads, since C# structs are sequential by
    /// default: blue, green, red, reserved, 4 bytes as in the Win32 RGBQUAD; reordering would swap
    /// channels.
    /// </summary>
    public byte rgbBlue;
    public byte rgbGreen;
    public byte rgbRed;
    public byte rgbReserved;
}

/// <summary>
/// Resolution the writers may store. Callers pass null, so no resolution is written.
/// </summary>
internal struct ISDPIStruct_t
{
    /// <summary>
    /// Three 32-bit fields, 12 bytes in this order, which must match the native layout.
    /// </summary>
    public uint uXDPI;
    public uint uYDPI;
    public uint uDPIUnits;
}

/// <summary>
/// Win32 handle types, seen only through pointers.
/// </summary>
internal struct HDC__ { public int unused; }
internal struct HBITMAP__ { public int unused; }
internal struct HPALETTE__ { public int unused; }

/// <summary>
/// The printer settings CreateDCA takes; only a pointer to it is declared, no field is read.
/// </summary>
internal struct _devicemodeA { }
