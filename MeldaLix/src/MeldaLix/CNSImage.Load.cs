using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using RalriNor;

namespace MeldaLix
{
    public unsafe partial class CNSImage
    {
        /// <summary>
        /// The camera raw extensions among the program's file types. These are decoded through
        /// the raw add-on and kept as JPEG in the raw cache.
        /// </summary>
        protected static readonly string[] m_RawExtensions = { ".crw", ".nef", ".srf", ".cr2", ".raf", ".orf", ".x3f" };

        public CNSImage(ConfigManager cfg)
        {
            m_Cfg = cfg;
            NativeMethods._IS3Initialize(null);
        }

        /// <summary>
        /// Reads the file into a 24-bit RGB buffer. A camera raw file is read from its cached
        /// JPEG when one exists; otherwise it is decoded and the cache is written.
        /// </summary>
        public bool LoadBitmapFromFile(string Filename)
        {
            m_CurrentFilename = Filename;
            string _ReadFilename = Filename;
            string _CacheFilename = null;

            if (Array.IndexOf(m_RawExtensions, Path.GetExtension(Filename).ToLower()) >= 0)
            {
                _CacheFilename = OtherConfig.GetRawCacheFilename(Filename, m_Cfg);
                if (File.Exists(_CacheFilename))
                {
                    _ReadFilename = _CacheFilename;
                    _CacheFilename = null;
                }
            }

            IntPtr _AnsiFilename = Marshal.StringToHGlobalAnsi(_ReadFilename);
            void* _Src = NativeMethods._IS3OpenFileSource((sbyte*)_AnsiFilename.ToPointer());
            Marshal.FreeHGlobal(_AnsiFilename);
            if (_Src==null)
                return false;

            UInt32 _W, _H;
            if (m_RgbImg!=null)
                NativeMethods.GlobalFree(m_RgbImg);
            if (_CacheFilename!=null)
            {
                NativeMethods._SARAW_Initialize(null);
                m_RgbImg = NativeMethods._SARAW_ReadRAW(_Src, &_W, &_H, 24, 1.0, 1.0, 1.0, 1.0, 0);
                NativeMethods._SARAW_Exit();
            }
            else
                m_RgbImg = NativeMethods._IS3ReadImageToRGB(_Src, &_W, &_H);
            NativeMethods._IS3CloseSource(_Src);

            if (m_RgbImg==null)
                return false;

            m_Width = _W;
            m_Height = _H;
            if (_CacheFilename!=null)
                SaveJpeg(_CacheFilename, 90);
            return true;
        }

        /// <summary>
        /// Copies the current or the kept full-size buffer into a 24-bit Bitmap, whose rows are
        /// padded to 4 bytes and hold B,G,R.
        /// </summary>
        protected Bitmap InternalGetBitmap(bool original)
        {
            byte* _Rgb = (byte*)(original ? m_OriginalCopyRgbImg : m_RgbImg);
            int _Width = (int)(original ? m_OriginalCopyWidth : m_Width);
            int _Height = (int)(original ? m_OriginalCopyHeight : m_Height);

            Bitmap _Bitmap = new Bitmap(_Width, _Height, PixelFormat.Format24bppRgb);
            BitmapData _Data = _Bitmap.LockBits(new Rectangle(0, 0, _Width, _Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
            for (int y = 0; y < _Height; y++)
            {
                byte* _Row = (byte*)_Data.Scan0 + y * _Data.Stride;
                for (int x = 0; x < _Width * 3; x += 3, _Rgb += 3)
                {
                    _Row[x] = _Rgb[2];
                    _Row[x + 1] = _Rgb[1];
                    _Row[x + 2] = _Rgb[0];
                }
            }
            _Bitmap.UnlockBits(_Data);
            return _Bitmap;
        }

        /// <summary>
        /// Turns a JPEG file a quarter in place without decoding it.
        /// </summary>
        public static void RotateLossless(string Filename, bool RotateRight)
        {
            IntPtr _AnsiFilename = Marshal.StringToHGlobalAnsi(Filename);
            void* _Src = NativeMethods._IS3OpenFileSource((sbyte*)_AnsiFilename.ToPointer());
            if (_Src!=null)
            {
                void* _Dest = NativeMethods._IS3OpenFileDest((sbyte*)_AnsiFilename.ToPointer(), 0);
                if (_Dest!=null)
                {
                    NativeMethods._IS3JPGTransform(_Src, _Dest, (UInt32)(RotateRight ? 0 : 2));
                    NativeMethods._IS3CloseDest(_Dest);
                }
                NativeMethods._IS3CloseSource(_Src);
            }
            Marshal.FreeHGlobal(_AnsiFilename);
        }

        /// <summary>
        /// Fills the brightness and the red, green and blue histograms (256 counts each) from
        /// the current image. They are read with GetHistogram* and released by Close.
        /// </summary>
        public bool CreateHistograms()
        {
            if (m_RgbImg==null)
                return false;

            if (m_HistoGrey==null)
            {
                m_HistoGrey = (int*)NativeMethods.malloc(256 * 4);
                m_HistoRed = (int*)NativeMethods.malloc(256 * 4);
                m_HistoGreen = (int*)NativeMethods.malloc(256 * 4);
                m_HistoBlue = (int*)NativeMethods.malloc(256 * 4);
            }

            uint** _Channels = stackalloc uint*[3];
            _Channels[0] = (uint*)m_HistoRed;
            _Channels[1] = (uint*)m_HistoGreen;
            _Channels[2] = (uint*)m_HistoBlue;

            return NativeMethods._IS3GetImageChannelHistograms((byte*)m_RgbImg, m_Width, m_Height, 3, m_Width * 3, _Channels) != 0
                && NativeMethods._IS3GetBrightnessHistogram((byte*)m_RgbImg, m_Width, m_Height, 3, m_Width * 3, (uint*)m_HistoGrey, 0) != 0;
        }
    }
}
