/*
 * Keeps one image as a native buffer of 3 bytes per pixel in tightly packed rows. It can also hold
 * a full-size copy that ResizeImage keeps and a pre-sharpen copy that UnsharpMask keeps for
 * one-step undo. Rotate, resize and sharpen change the working buffer or its size; rotate and
 * resize drop the pre-sharpen copy, so undo only restores pixels of the current size. Savers open
 * a file destination from an ANSI copy of the path, pass the working buffer to a library writer
 * and close it. Close frees each buffer that is set, then shuts the library down.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using RalriNor;

namespace MeldaLix
{
    public unsafe partial class CNSImage
    {
        protected ConfigManager   m_Cfg;
        /// <summary>
        /// Working pixels from GlobalAlloc, height times width times 3 bytes, freed with
        /// GlobalFree; every native call here receives m_Width and m_Height with it, so they must
        /// always match the buffer.
        /// </summary>
        protected void*           m_RgbImg = null;
        /// <summary>
        /// Set by ResizeImage with SaveOriginal: the old pointer moves here without a copy, so this
        /// field then owns and frees those bytes.
        /// </summary>
        protected void*           m_OriginalCopyRgbImg = null;
        /// <summary>
        /// When set it has the same size as m_RgbImg, which is why rotating and resizing free it.
        /// </summary>
        protected void*           m_BeforeUnsharpCopyRgbImg = null;
        protected UInt32          m_Height;
        protected UInt32          m_Width;
        protected UInt32          m_OriginalCopyHeight;
        protected UInt32          m_OriginalCopyWidth;
        /// <summary>
        /// Close releases the histograms with the C runtime free, not GlobalFree, so they must come
        /// from the matching malloc.
        /// </summary>
        protected int*            m_HistoGrey = null;
        protected int*            m_HistoRed = null;
        protected int*            m_HistoGreen = null;
        protected int*            m_HistoBlue = null;
        protected string          m_CurrentFilename;

        public void Close()
        {
            if (m_RgbImg!=null)
                NativeMethods.GlobalFree(m_RgbImg);

            if (m_OriginalCopyRgbImg!=null)
                NativeMethods.GlobalFree(m_OriginalCopyRgbImg);

            if (m_BeforeUnsharpCopyRgbImg!=null)
                NativeMethods.GlobalFree(m_BeforeUnsharpCopyRgbImg);

            if (m_HistoGrey!=null)
                NativeMethods.free(m_HistoGrey);
            if (m_HistoGreen!=null)
                NativeMethods.free(m_HistoGreen);
            if (m_HistoRed!=null)
                NativeMethods.free(m_HistoRed);
            if (m_HistoBlue!=null)
                NativeMethods.free(m_HistoBlue);

            NativeMethods._IS3Exit();
        }

        /// <summary>
        /// InternalGetBitmap gets false here and true from GetOriginalSizeBitmap, each after a null
        /// check on its own buffer.
        /// </summary>
        public Bitmap GetBitmap()
        {
            if (m_RgbImg==null)
                return null;

            return InternalGetBitmap(false);
        }

        public Bitmap GetOriginalSizeBitmap()
        {
            if (m_OriginalCopyRgbImg==null)
                return null;

            return InternalGetBitmap(true);
        }

        public int GetHeight()
        {
            return (int)m_Height;
        }

        public int GetWidth()
        {
            return (int)m_Width;
        }

        public int GetOriginalSizeHeight()
        {
            return (int)m_OriginalCopyHeight;
        }

        public int GetOriginalSizeWidth()
        {
            return (int)m_OriginalCopyWidth;
        }


        public void RotateImage(bool Right)
        {
            // Right picks direction code 0, anything else 2; a zero result from the rotate leaves
            // the stored size and the undo copy unchanged.
            UInt32 _Dir = (UInt32)(Right ? 0 : 2);

            // The rotation happens in place, so the buffer is reused. Width and height are swapped
            // only when the library reports success. The pre-sharpen copy no longer fits them and
            // is dropped.
            if (NativeMethods._IS3QuickRotateImageInPlace((byte*)m_RgbImg, m_Width, m_Height,_Dir,3) != 0)
            {
                // A 640x480 image becomes 480x640; the byte count, 640*480*3, is the same either
                // way, which lets the rotation reuse the buffer.
                UInt32 _Buffer = m_Height;
                m_Height = m_Width;
                m_Width = _Buffer;
                if (m_BeforeUnsharpCopyRgbImg!=null)
                    NativeMethods.GlobalFree(m_BeforeUnsharpCopyRgbImg);
                m_BeforeUnsharpCopyRgbImg = null;
            }
        }

        /// <summary>
        /// Scales so the longer side becomes MaxSize and the other side keeps the ratio, enlarging
        /// as well as shrinking.
        /// </summary>
        public void ResizeImage(int MaxSize, bool SaveOriginal)
        {
            UInt32 _Max = (m_Width>m_Height) ? m_Width : m_Height;

            double _Ratio = (double)_Max / (double)MaxSize;
            double _InvRatio = 1.0 / _Ratio;

            UInt32 _NewW,_NewH;

            // Example: 4000x3001 with MaxSize 1000 gives _Ratio 4.0 and _InvRatio 0.25, so
            // 1000x750, as 750.25 is truncated by the cast.
            _NewW = (UInt32)(m_Width * _InvRatio);
            _NewH = (UInt32)(m_Height * _InvRatio);

            // Sized from the truncated dimensions and filled with a row stride of _NewW*3, so the
            // buffer holds exactly the new image.
            void* _NewRgbImg = NativeMethods.GlobalAlloc(0, _NewH * _NewW * 3);

            if(NativeMethods._IS3ResizeImage(
                (byte*)m_RgbImg, m_Width, m_Height, m_Width * 3,
                (byte*)_NewRgbImg, _NewW, _NewH, _NewW * 3,
                3
            )!=0)
            {
                // The old buffer is replaced only when the resize succeeds. It is then either
                // freed or kept as the full-size copy, which replaces an earlier one, and the
                // full-size copy then owns it. The pre-sharpen copy no longer fits the new size
                // and is dropped.
                if(!SaveOriginal)
                    NativeMethods.GlobalFree(m_RgbImg);
                else
                {
                    if(m_OriginalCopyRgbImg!=null)
                        NativeMethods.GlobalFree(m_OriginalCopyRgbImg);
                    m_OriginalCopyRgbImg = m_RgbImg;
                    m_OriginalCopyHeight = m_Height;
                    m_OriginalCopyWidth = m_Width;
                }
                m_RgbImg = _NewRgbImg;
                m_Width = _NewW;
                m_Height = _NewH;
                if(m_BeforeUnsharpCopyRgbImg!=null)
                    NativeMethods.GlobalFree(m_BeforeUnsharpCopyRgbImg);
                m_BeforeUnsharpCopyRgbImg = null;
            }
            else
                NativeMethods.GlobalFree(_NewRgbImg);

        }

        public int* GetHistogramGrey()
        {
            return m_HistoGrey;
        }

        public int* GetHistogramRed()
        {
            return m_HistoRed;
        }

        public int* GetHistogramGreen()
        {
            return m_HistoGreen;
        }

        public int* GetHistogramBlue()
        {
            return m_HistoBlue;
        }

        /// <summary>
        /// Returns false only when there is no image or the destination does not open; the writer's
        /// result is not checked, so true means the write was attempted. The other savers follow
        /// the same pattern.
        /// </summary>
        public bool SaveTiff(string Filename)
        {
            if(m_RgbImg==null)
                return false;

            // The native open takes a narrow char pointer, so the path is copied to unmanaged ANSI
            // memory and freed on both the failure and success paths.
            IntPtr _AnsiFilename = Marshal.StringToHGlobalAnsi(Filename);

            unsafe
            {
                void* _Dest = NativeMethods._IS3OpenFileDest((sbyte*)_AnsiFilename.ToPointer(),0);
                if(_Dest==null)
                {
                    Marshal.FreeHGlobal(_AnsiFilename);
                    return false;
                }

                NativeMethods._IS3WriteTIFF(_Dest,(byte*)m_RgbImg, m_Width, m_Height, 24, null, 1, null, 0);
                NativeMethods._IS3CloseDest(_Dest);
                Marshal.FreeHGlobal(_AnsiFilename);
            }



            return true;
        }

        public bool SavePsd(string Filename)
        {
            if(m_RgbImg==null)
                return false;

            IntPtr _AnsiFilename = Marshal.StringToHGlobalAnsi(Filename);

            unsafe
            {

                void* _Dest = NativeMethods._IS3OpenFileDest((sbyte*)_AnsiFilename.ToPointer(),0);
                if(_Dest==null)
                {
                    Marshal.FreeHGlobal(_AnsiFilename);
                    return false;
                }
            
                NativeMethods._IS3WritePSD(_Dest,(byte*)m_RgbImg, m_Width, m_Height, 24, null, 0);
                NativeMethods._IS3CloseDest(_Dest);
                Marshal.FreeHGlobal(_AnsiFilename);
            }
            return true;
        }

        public bool SavePng(string Filename)
        {
            if(m_RgbImg==null)
                return false;

            IntPtr _AnsiFilename = Marshal.StringToHGlobalAnsi(Filename);

            unsafe
            {

                void* _Dest = NativeMethods._IS3OpenFileDest((sbyte*)_AnsiFilename.ToPointer(),0);
                if(_Dest==null)
                {
                    Marshal.FreeHGlobal(_AnsiFilename);
                    return false;
                }
            
                // Unlike the other writers, PNG takes a row stride, width*3, and 8 bits per
                // channel instead of 24 bits per pixel.
                NativeMethods._IS3WritePNG(_Dest,(byte*)m_RgbImg, m_Width, m_Height, m_Width * 3, 8, 0, null, 2, 0.0, null, 0);
                NativeMethods._IS3CloseDest(_Dest);
                Marshal.FreeHGlobal(_AnsiFilename);
            }
            return true;
        }

        public bool SaveJpeg(string Filename, int Quality)
        {
            if(m_RgbImg==null)
                return false;

            IntPtr _AnsiFilename = Marshal.StringToHGlobalAnsi(Filename);

            unsafe
            {

                void* _Dest = NativeMethods._IS3OpenFileDest((sbyte*)_AnsiFilename.ToPointer(),0);
                if(_Dest==null)
                {
                    Marshal.FreeHGlobal(_AnsiFilename);
                    return false;
                }

                // Quality is cast to unsigned without a range check, so -1 arrives as 4294967295.
                NativeMethods._IS3WriteJPG(_Dest,(byte*)m_RgbImg, m_Width, m_Height, (UInt32)Quality, 24, null, 0);
                NativeMethods._IS3CloseDest(_Dest);
                Marshal.FreeHGlobal(_AnsiFilename);
            }
            return true;
        }


        /// <summary>
        /// Both range checks run before any buffer changes, so a rejected call leaves the image and
        /// the undo copy intact. Amount is a percent: 150 reaches the library as 1.5.
        /// </summary>
        public bool UnsharpMask(int Amount, double Radius, int Threshold, bool SaveOriginal)
        {
            if (Radius>250.0 || Radius<0.1)
                return false;

            if (Threshold<0 || Threshold>255)
                return false;

            // Only one undo level exists: sharpening twice with SaveOriginal frees the first copy,
            // so undo then restores the once-sharpened pixels.
            if (m_BeforeUnsharpCopyRgbImg!=null)
                NativeMethods.GlobalFree(m_BeforeUnsharpCopyRgbImg);

            m_BeforeUnsharpCopyRgbImg = m_RgbImg;

            m_RgbImg = NativeMethods.GlobalAlloc(0, m_Height * m_Width * 3);

            if(NativeMethods._IS3UnsharpMaskImage((byte*)m_BeforeUnsharpCopyRgbImg,
                m_Width,m_Height,3,m_Width*3,(byte*)m_RgbImg,m_Width*3,(uint)Threshold,
                (double)Amount * 0.01,Radius,7)==0)
            {
                // On failure the output buffer is freed and the current image pointer goes back to
                // the unsharpened pixels, which are then no undo copy.
                NativeMethods.GlobalFree(m_RgbImg);
                m_RgbImg = m_BeforeUnsharpCopyRgbImg;
                m_BeforeUnsharpCopyRgbImg = null;
                return false;
            }

            // Without SaveOriginal the unsharpened pixels are freed at once, and UndoUnsharpMask
            // then returns false.
            if(!SaveOriginal)
            {
                NativeMethods.GlobalFree(m_BeforeUnsharpCopyRgbImg);
                m_BeforeUnsharpCopyRgbImg = null;
            }

            return true;
        }

        /// <summary>
        /// Sharpening never changes the size, and resizing or rotating drops the pre-sharpen copy,
        /// so restoring the buffer needs no width or height update.
        /// </summary>
        public bool UndoUnsharpMask()
        {
            if (m_BeforeUnsharpCopyRgbImg==null)
                return false;


            // Frees the sharpened pixels and empties the undo slot, so a second undo returns
            // false.
            NativeMethods.GlobalFree(m_RgbImg);
            m_RgbImg = m_BeforeUnsharpCopyRgbImg;
            m_BeforeUnsharpCopyRgbImg = null;

            return true;
        }

        public string GetCurrentFilename()
        {
            return m_CurrentFilename;
        }
    }
}
