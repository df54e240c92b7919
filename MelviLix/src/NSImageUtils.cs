/*
 * Static helpers that convert GDI+ images to and from PNG, TIFF and JPEG files, raw byte arrays
 * and Base64 strings, and that scale and rotate them. Each save or encode method first looks up a
 * built-in encoder by MIME type through GetEncoderInfo and then passes one encoder parameter to
 * Image.Save. The file savers and ResizeImage trace and rethrow failures. The byte-array and
 * Base64 converters swallow exceptions and return null instead, and the Base64 methods build on
 * the byte-array ones.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
namespace MelviLix
{
    /// <summary>
    /// Every member except the empty constructor is static, so no instance state is shared between
    /// calls.
    /// </summary>
    public class NSImageUtils
    {
        public NSImageUtils()
        {
        }
 
        /// <summary>
        /// Any failure, including a missing encoder or a bad path, is traced and passed on to the
        /// caller.
        /// </summary>
        public static void SavePng(Image img, string Filename)
        {
            try
            {
                ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/png");
                Encoder myEncoder = Encoder.ColorDepth;
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                // For PNG the single parameter asks for 24 bits per pixel, which is RGB without an
                // alpha channel.
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)24);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(Filename, myImageCodecInfo, myEncoderParameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
                throw;
            }
        }
        
       /// <summary>
       /// Same path as SavePng, but it selects the TIFF encoder, again with a 24-bit colour depth.
       /// </summary>
       public static void SaveTiff(Image img, string Filename)
        {
            try
            {
                ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/tiff");
                Encoder myEncoder = Encoder.ColorDepth;
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)24);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(Filename, myImageCodecInfo, myEncoderParameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
                throw;
            }
        }

       /// <summary>
       /// Quality is widened to long because the Quality encoder parameter takes a long. GDI+ reads
       /// it on a 0 to 100 scale, where higher means less compression.
       /// </summary>
       public static void SaveJpeg(Image img, int Quality, string Filename)
        {
            try
            {
                ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
                Encoder myEncoder = Encoder.Quality;
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)Quality);
                myEncoderParameters.Param[0] = myEncoderParameter;
                img.Save(Filename, myImageCodecInfo, myEncoderParameters);
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.Write(ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Invalid Base64 makes FromBase64String throw, and the catch turns that into null.
        /// Undecodable image bytes already come back as null from ImageFromByteBuffer.
        /// </summary>
        public static Image ImageFromB64String(string b64image)
        {
            try
            {
                byte[] buffer = Convert.FromBase64String(b64image);
                return ImageFromByteBuffer(buffer);
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public static Image ImageFromByteBuffer(byte[] buffer)
        {
           
            try
            {
                // GDI+ needs the source stream to stay open for as long as the returned Image is
                // used, so this stream must not be disposed while the image is alive.
                MemoryStream inputStream = new MemoryStream();
                inputStream.Write(buffer, 0, buffer.Length);
                Image image = Image.FromStream(inputStream);
                return image;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        /// <summary>
        /// The output is always JPEG at the given quality, whatever format the source image had.
        /// </summary>
        public static Byte[] ImageToByteBuffer(Image image, int Quality)
        {
            try
            {
                MemoryStream outStream = new MemoryStream();
                ImageCodecInfo myImageCodecInfo = GetEncoderInfo("image/jpeg");
                Encoder myEncoder = Encoder.Quality;
                EncoderParameters myEncoderParameters = new EncoderParameters(1);
                EncoderParameter myEncoderParameter = new EncoderParameter(myEncoder, (long)Quality);
                myEncoderParameters.Param[0] = myEncoderParameter;
                image.Save(outStream, myImageCodecInfo, myEncoderParameters);
                Byte[] ImageBytes = new byte[(int)outStream.Length];
                // Save leaves the stream position at the end, so it is reset to the start before
                // the bytes are copied out.
                outStream.Seek(0, SeekOrigin.Begin);
                outStream.Read(ImageBytes, 0, (int)outStream.Length);
                outStream.Close();
                return ImageBytes;
            }
            catch (Exception ex)
            {
                return null;
            }

        }

        public static string ImageToB64String(Image image, int Quality)
        {
            try
            {
                // If encoding fails, ImageToByteBuffer returns null, ToBase64String then throws,
                // and callers receive null, as from ImageToByteBuffer.
                return Convert.ToBase64String(ImageToByteBuffer(image, Quality));

            }
            catch (Exception ex)
            {
                return null;
            }
        }
            private static ImageCodecInfo GetEncoderInfo(string mimeType)
        {
            int i;
            ImageCodecInfo[] j = ImageCodecInfo.GetImageEncoders();
            // The match is an exact, case-sensitive string comparison, and the first matching
            // encoder wins. With no match the method returns null, and the later Save call fails.
            for (i = 0; i < j.Length; i++) if (j[i].MimeType == mimeType) return j[i];
            return null;
        }

            public static void RotateBitmap90Lossless(string Filename, bool RotateRight)
            {
                // The quarter turn is done by MeldaLix.CNSImage on the file in place.
                MeldaLix.CNSImage.RotateLossless(Filename, RotateRight);
            } // RotateBitmap90Lossless

        /// <summary>
        /// Errors are traced and then rethrown, as in the save helpers.
        /// </summary>
        public static Bitmap ResizeImage(Image image, int MaxSize, int Rotate, InterpolationMode mode)
        {
            try
            {
                //Calculate new height and width
                int sourceWidth = image.Width;
                int sourceHeight = image.Height;
                float ratio;
                // The longer side sets the scale so that it ends up MaxSize pixels long. For
                // 4000x3000 with MaxSize 800, ratio = 5 and the result is 800x600. A 400x300
                // source gives ratio 0.5 and is enlarged to 800x600.
                if (sourceHeight>sourceWidth) ratio = sourceHeight / (float)MaxSize;
                else ratio = sourceWidth / (float)MaxSize;

                // The int casts truncate, so an odd ratio can lose up to one pixel on each side.
                Bitmap resized = new Bitmap((int)(sourceWidth/ratio), (int)(sourceHeight/ratio));
                using (Graphics g = Graphics.FromImage(resized))
                {
                    g.InterpolationMode = mode;
                    // Drawing with float sizes covers the whole target bitmap before the cast
                    // sizes are applied.
                    g.DrawImage(image, 0f, 0f, sourceWidth/ratio, sourceHeight/ratio);
                }
                // Only 90 and 270 trigger a turn. Any other value, including 0 and 180, leaves the
                // scaled image as drawn.
                if (Rotate == 90 || Rotate == 270)
                {
                    RotateFlipType rtype;
                    if (Rotate == 90) rtype = RotateFlipType.Rotate90FlipNone;
                    else rtype = RotateFlipType.Rotate270FlipNone;
                    // The turn happens after scaling, so a 800x600 result comes back as 600x800.
                    resized.RotateFlip(rtype);
                }
                return resized;
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.Write(e.Message);
                throw e;
            }
            
        }
    }
}
