/*
 * Tests CNSImage and NSImageUtils on small pictures that each test draws and saves into its own
 * temporary folder. A CNSImage is built on a ConfigManager whose settings file sits in that
 * folder; the tests load a file, apply resize, rotate or unsharp-mask edits to its current bitmap,
 * read the result with GetBitmap and end with Close. Colours are compared per channel within a
 * tolerance, and the tolerance is wider after JPEG encoding. Raw input is cached as a JPEG beside
 * the catalogue named by the CurrentCatalog setting, so the raw test sets that value before
 * loading.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using MeldaLix;
using MelviLix;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	/// <summary>
	/// The class is unsafe because the histogram getters return int pointers, which the histogram
	/// test indexes directly.
	/// </summary>
	public unsafe class ImagingTests
	{
		private static string TempDir()
		{
			// The GUID in "N" format is 32 hex digits with no dashes, so each call makes a new
			// folder and tests never share files.
			string dir = Path.Combine(Path.GetTempPath(), "skimg_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		private static CNSImage NewImage(string dir)
		{
			// Each image gets its own ConfigManager, with its settings file in the test's folder.
			return new CNSImage(new ConfigManager(Path.Combine(dir, "settings.xml")));
		}

		// Quarters: red top left, lime top right, blue bottom left, white bottom right.
		private static Bitmap Quarters(int w, int h)
		{
			Bitmap bm = new Bitmap(w, h, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(bm))
			{
				g.FillRectangle(Brushes.Red, 0, 0, w / 2, h / 2);
				// Using w - w / 2 for the right-hand width covers an odd size: for w = 5 the left
				// part is 2 wide and the right part starts at 2 and is 3 wide, so no column stays
				// unpainted.
				g.FillRectangle(Brushes.Lime, w / 2, 0, w - w / 2, h / 2);
				g.FillRectangle(Brushes.Blue, 0, h / 2, w / 2, h - h / 2);
				g.FillRectangle(Brushes.White, w / 2, h / 2, w - w / 2, h - h / 2);
			}
			return bm;
		}

		private static void Near(Color want, Color got, int tol)
		{
			// Only R, G and B are compared and alpha is ignored; the message shows both colours.
			Assert.True(Math.Abs(want.R - got.R) <= tol && Math.Abs(want.G - got.G) <= tol && Math.Abs(want.B - got.B) <= tol,
				want + " != " + got);
		}

		private static Bitmap Load(string dir, string file)
		{
			CNSImage img = NewImage(dir);
			Assert.True(img.LoadBitmapFromFile(file));
			// The bitmap is checked after Close, so what GetBitmap returns must stay usable once
			// the CNSImage is closed.
			Bitmap bm = img.GetBitmap();
			img.Close();
			return bm;
		}

		[Fact]
		public void LoadResizeRotateSaveAndReadBack()
		{
			string dir = TempDir(), src = Path.Combine(dir, "src.png");
			Quarters(80, 40).Save(src, ImageFormat.Png);

			CNSImage img = NewImage(dir);
			Assert.True(img.LoadBitmapFromFile(src));
			Assert.Equal(src, img.GetCurrentFilename());
			// ResizeImage(40, true) brings the longer side to 40: 80×40 becomes 40×20, while
			// GetOriginalSizeBitmap still gives the 80-wide source.
			img.ResizeImage(40, true);
			Assert.Equal(new Size(40, 20), new Size(img.GetWidth(), img.GetHeight()));
			Assert.Equal(80, img.GetOriginalSizeBitmap().Width);
			// A clockwise turn of the 40×20 image gives 20×40.
			img.RotateImage(true);
			Bitmap bm = img.GetBitmap();
			Assert.Equal(new Size(20, 40), bm.Size);
			// A clockwise turn puts the top left (red) top right and the bottom left (blue) top left.
			Near(Color.Red, bm.GetPixel(19, 0), 8);
			Near(Color.Blue, bm.GetPixel(0, 0), 8);
			// White moves from the bottom right to the bottom left, and lime moves from the top
			// right to the bottom right, which the read-back loop checks at (19, 39).
			Near(Color.White, bm.GetPixel(0, 39), 8);

			// The stand-in reads '\' as a separator.
			Assert.True(img.SaveJpeg(dir + "\\out.jpg", 95));
			Assert.True(img.SavePng(Path.Combine(dir, "out.png")));
			Assert.True(img.SaveTiff(Path.Combine(dir, "out.tif")));
			Assert.True(img.SavePsd(Path.Combine(dir, "out.psd")));
			// A save into a folder that does not exist returns false rather than throwing.
			Assert.False(img.SavePng(Path.Combine(dir, "missing", "out.png")));
			img.Close();

			// Every saved format must read back as the rotated 20×40 image; JPEG gets tolerance 40
			// because it is lossy.
			foreach (string ext in new string[] { "jpg", "png", "tif", "psd" })
			{
				Bitmap back = Load(dir, Path.Combine(dir, "out." + ext));
				Assert.Equal(new Size(20, 40), back.Size);
				Near(Color.Red, back.GetPixel(19, 0), ext == "jpg" ? 40 : 8);
				Near(Color.Lime, back.GetPixel(19, 39), ext == "jpg" ? 40 : 8);
			}

			File.WriteAllText(Path.Combine(dir, "bad.jpg"), "no picture");
			// A file whose content is not a picture and a file that does not exist both make
			// LoadBitmapFromFile return false.
			Assert.False(NewImage(dir).LoadBitmapFromFile(Path.Combine(dir, "bad.jpg")));
			Assert.False(NewImage(dir).LoadBitmapFromFile(Path.Combine(dir, "none.jpg")));
		}

		[Fact]
		public void UnsharpMaskThenUndoRestoresPixels()
		{
			string dir = TempDir(), src = Path.Combine(dir, "src.png");
			// A dark grey image with a silver right half has one vertical edge at x = 20, which
			// sharpening has to change.
			Bitmap edge = new Bitmap(40, 40, PixelFormat.Format24bppRgb);
			using (Graphics g = Graphics.FromImage(edge))
			{
				g.Clear(Color.FromArgb(90, 90, 90));
				g.FillRectangle(Brushes.Silver, 20, 0, 20, 40);
			}
			edge.Save(src, ImageFormat.Png);
			CNSImage img = NewImage(dir);
			img.LoadBitmapFromFile(src);
			// UnsharpMask returns false when the second argument is 0.05 or the third is 256, and
			// true with 2.0 and 0.
			Assert.False(img.UnsharpMask(150, 0.05, 0, true));
			Assert.False(img.UnsharpMask(150, 2.0, 256, true));

			Assert.True(img.UnsharpMask(150, 2.0, 0, true));
			Bitmap sharp = img.GetBitmap();
			Assert.True(img.UndoUnsharpMask());
			// Only one earlier state is kept, so a second undo right after the first finds
			// nothing.
			Assert.False(img.UndoUnsharpMask());
			Bitmap back = img.GetBitmap(), orig = new Bitmap(src);
			bool changed = false;
			for (int y = 0; y < 40; y++)
				for (int x = 0; x < 40; x++)
				{
					// The comparison is on exact ARGB values, so undo must bring back the stored
					// pixels and not an approximation of them.
					Assert.Equal(orig.GetPixel(x, y).ToArgb(), back.GetPixel(x, y).ToArgb());
					changed |= sharp.GetPixel(x, y) != orig.GetPixel(x, y);
				}
			// This check makes sure sharpening changed at least one pixel; without it the equality
			// loop above would pass even if nothing had happened.
			Assert.True(changed);

			// Without SaveOriginal nothing is kept to undo.
			Assert.True(img.UnsharpMask(150, 2.0, 0, false));
			Assert.False(img.UndoUnsharpMask());

			// A resize after sharpening leaves nothing to undo, and the image keeps its new size.
			Assert.True(img.UnsharpMask(150, 2.0, 0, true));
			// Resizing the 40×40 image to 20 gives 20×20.
			img.ResizeImage(20, false);
			Assert.False(img.UndoUnsharpMask());
			Assert.Equal(new Size(20, 20), img.GetBitmap().Size);
			img.Close();
		}

		[Fact]
		public void HistogramsCountEveryPixel()
		{
			string dir = TempDir(), src = Path.Combine(dir, "src.png");
			Quarters(10, 10).Save(src, ImageFormat.Png);
			CNSImage img = NewImage(dir);
			// With no image loaded, CreateHistograms returns false.
			Assert.False(img.CreateHistograms());
			img.LoadBitmapFromFile(src);
			Assert.True(img.CreateHistograms());
			// Each pointer is indexed from 0 to 255 by channel value.
			int* grey = img.GetHistogramGrey(), red = img.GetHistogramRed(), green = img.GetHistogramGreen(), blue = img.GetHistogramBlue();
			int sum = 0;
			for (int i = 0; i < 256; i++)
				sum += grey[i];
			// 10×10 gives 100 pixels, so the grey counts must add up to 100.
			Assert.Equal(100, sum);
			// 25 pixels each of red, lime, blue and white.
			Assert.Equal(50, red[255]);
			// Red is 255 in the red and white quarters and 0 in the lime and blue quarters;
			// likewise green is 255 in lime and white, blue is 0 in red and lime, and only white
			// reaches grey 255.
			Assert.Equal(50, red[0]);
			Assert.Equal(50, green[255]);
			Assert.Equal(50, blue[0]);
			Assert.Equal(25, grey[255]);
			img.Close();
		}

		[Fact]
		public void RotateLosslessSwapsSidesAndKeepsPixels()
		{
			string dir = TempDir(), file = Path.Combine(dir, "a.jpg");
			// The source is a 64×32 JPEG, and the pixels decoded before the turn are the
			// reference.
			NSImageUtils.SaveJpeg(Quarters(64, 32), 90, file);
			Bitmap before = Load(dir, file);

			NSImageUtils.RotateBitmap90Lossless(file, true);
			Bitmap right = Load(dir, file);
			Assert.Equal(new Size(32, 64), right.Size);
			for (int y = 0; y < 32; y += 3)
				for (int x = 0; x < 64; x += 3)
					Near(before.GetPixel(x, y), right.GetPixel(31 - y, x), 8);

			// Turning back counterclockwise must restore the size and the pixels, each within 8
			// per channel.
			NSImageUtils.RotateBitmap90Lossless(file, false);
			Bitmap back = Load(dir, file);
			Assert.Equal(before.Size, back.Size);
			for (int y = 0; y < 32; y += 3)
				for (int x = 0; x < 64; x += 3)
					Near(before.GetPixel(x, y), back.GetPixel(x, y), 8);

			// A file that is no JPEG stays as it was.
			string bad = Path.Combine(dir, "bad.jpg");
			File.WriteAllText(bad, "no picture");
			NSImageUtils.RotateBitmap90Lossless(bad, true);
			Assert.Equal("no picture", File.ReadAllText(bad));
		}

		// A minimal linear DNG (8-bit RGB, left half red, right half blue); libraw reads it by its content.
		private static void WriteDng(string file, int w, int h)
		{
			// Each row has four numbers, and each is written as a 2-byte, 2-byte, 4-byte and
			// 4-byte field. The offsets 110 and 116 match the layout: 8 header bytes, 2 for the
			// count, 8 entries of 12 bytes and a 4-byte end give 110, and three 2-byte values more
			// give 116, where the pixels start.
			int[,] tags = { { 256, 3, 1, w }, { 257, 3, 1, h }, { 258, 3, 3, 110 }, { 262, 3, 1, 34892 },
				{ 273, 4, 1, 116 }, { 277, 3, 1, 3 }, { 279, 4, 1, w * h * 3 }, { 50706, 1, 4, 0x401 } };
			using (BinaryWriter b = new BinaryWriter(File.Create(file)))
			{
				// These are the 4-byte header, the 4-byte offset 8 of the entry list and the
				// 2-byte entry count 8, which matches the eight table rows.
				b.Write(0x002A4949); b.Write(8); b.Write((short)8);
				for (int i = 0; i < 8; i++)
				{
					b.Write((short)tags[i, 0]); b.Write((short)tags[i, 1]); b.Write(tags[i, 2]); b.Write(tags[i, 3]);
				}
				// A zero ends the entry list, and the three shorts that follow fill offsets 110 to
				// 115.
				b.Write(0); b.Write((short)8); b.Write((short)8); b.Write((short)8);
				for (int i = 0; i < w * h; i++)
					b.Write(i % w < w / 2 ? new byte[] { 200, 40, 40 } : new byte[] { 40, 40, 200 });
			}
		}

		[Fact]
		public void RawGoesThroughTheCache()
		{
			// The raw file as a user picks it; the cache path is built with '\', which under Mono
			// needs MONO_IOMAP=all, as the program runs.
			string dir = TempDir(), raw = Path.Combine(dir, "Pics", "a.nef");
			Directory.CreateDirectory(Path.Combine(dir, "Pics"));
			WriteDng(raw, 32, 24);
			ConfigManager cfg = new ConfigManager(Path.Combine(dir, "settings.xml"));
			// The catalogue Main.nsp puts the cache in a Main_RawCache folder beside it.
			cfg.UpdateValue("CurrentCatalog", Path.Combine(dir, "Main.nsp"));

			CNSImage img = new CNSImage(cfg);
			Assert.True(img.LoadBitmapFromFile(raw));
			Bitmap bm = img.GetBitmap();
			img.Close();
			Assert.Equal(new Size(32, 24), bm.Size);
			// x = 2 and x = 29 on row 12 fall in the red and the blue half; a gap above 60 shows
			// that the colours survived the raw decoding.
			Assert.True(bm.GetPixel(2, 12).R > bm.GetPixel(2, 12).B + 60);
			Assert.True(bm.GetPixel(29, 12).B > bm.GetPixel(29, 12).R + 60);
			// The cache file keeps the raw file's parent folder Pics and takes a .jpg extension.
			Assert.True(File.Exists(Path.Combine(dir, "Main_RawCache", "Pics", "a.jpg")));

			// Once cached, the raw file itself is no longer read.
			File.WriteAllText(raw, "gone");
			img = new CNSImage(cfg);
			Assert.True(img.LoadBitmapFromFile(raw));
			// Width 32 can come only from the cached JPEG, since the raw file now holds text.
			Assert.Equal(32, img.GetWidth());
			img.Close();
		}

		[Fact]
		public void NSImageUtilsRoundTripsAndFailures()
		{
			string dir = TempDir();
			Bitmap bm = Quarters(40, 20);
			NSImageUtils.SavePng(bm, Path.Combine(dir, "a.png"));
			NSImageUtils.SaveTiff(bm, Path.Combine(dir, "a.tif"));
			NSImageUtils.SaveJpeg(bm, 80, Path.Combine(dir, "a.jpg"));
			foreach (string ext in new string[] { "png", "tif", "jpg" })
				Assert.Equal(bm.Size, Image.FromFile(Path.Combine(dir, "a." + ext)).Size);

			// The byte buffer holds a JPEG at quality 90, so red at (2, 2) gets tolerance 30.
			Image fromBytes = NSImageUtils.ImageFromByteBuffer(NSImageUtils.ImageToByteBuffer(bm, 90));
			Near(Color.Red, ((Bitmap)fromBytes).GetPixel(2, 2), 30);
			Assert.Equal(bm.Size, NSImageUtils.ImageFromB64String(NSImageUtils.ImageToB64String(bm, 90)).Size);

			// Bad base64, bytes that are not an image and a null image each give null rather than
			// an exception.
			Assert.Null(NSImageUtils.ImageFromB64String("not base64!"));
			Assert.Null(NSImageUtils.ImageFromByteBuffer(new byte[] { 1, 2, 3 }));
			Assert.Null(NSImageUtils.ImageToByteBuffer(null, 90));
			Assert.Null(NSImageUtils.ImageToB64String(null, 90));
			// The buffer holds the JPEG only, up to its end marker.
			byte[] jpeg = NSImageUtils.ImageToByteBuffer(bm, 90);
			Assert.Equal(new byte[] { 0xFF, 0xD9 }, new byte[] { jpeg[jpeg.Length - 2], jpeg[jpeg.Length - 1] });
			// A file that can't be written is an error for the caller.
			string missing = Path.Combine(dir, "missing", "a");
			Assert.ThrowsAny<Exception>(() => NSImageUtils.SavePng(bm, missing + ".png"));
			Assert.ThrowsAny<Exception>(() => NSImageUtils.SaveTiff(bm, missing + ".tif"));
			Assert.ThrowsAny<Exception>(() => NSImageUtils.SaveJpeg(bm, 80, missing + ".jpg"));

			// The longer side becomes MaxSize; 90 and 270 turn, 180 does not.
			Bitmap r90 = NSImageUtils.ResizeImage(bm, 20, 90, InterpolationMode.NearestNeighbor);
			// The 40×20 source shrinks by half to 20×10, and the 90-degree turn makes it 10×20.
			Assert.Equal(new Size(10, 20), r90.Size);
			// Under 90 the top-left red ends up at the top right (9, 0), so 90 turns clockwise;
			// under 270 it lands at the bottom left (0, 19).
			Near(Color.Red, r90.GetPixel(9, 0), 8);
			Bitmap r270 = NSImageUtils.ResizeImage(bm, 20, 270, InterpolationMode.NearestNeighbor);
			Assert.Equal(new Size(10, 20), r270.Size);
			Near(Color.Red, r270.GetPixel(0, 19), 8);
			Assert.Equal(new Size(20, 10), NSImageUtils.ResizeImage(bm, 20, 180, InterpolationMode.NearestNeighbor).Size);
		}

		[Fact]
		public void CpuCountMatchesTheRuntime()
		{
			// getCPUCount must give the same value as Environment.ProcessorCount.
			Assert.Equal(Environment.ProcessorCount, JalleRel.SystemUtils.getCPUCount());
		}
	}
}
