using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace ShotKeeper.Tests
{
	// A fresh catalogue from the template the build makes, and JPEG files with EXIF data.
	public static class TestCatalog
	{
		// Copies ShotKeeper.dat into dir as a new catalogue and returns its path.
		public static string Create(string dir)
		{
			string file = Path.Combine(dir, "catalog.nsp");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShotKeeper.dat"), file, true);
			return file;
		}

		// Writes a w x h JPEG with an EXIF orientation (0: none) and date taken (null: none), in
		// Intel or Motorola byte order.
		public static string Jpeg(string file, int w, int h, int orientation, string date, bool motorola = false)
		{
			MemoryStream tiff = new MemoryStream();
			Action<int> u16 = v => { tiff.WriteByte((byte)(motorola ? v >> 8 : v)); tiff.WriteByte((byte)(motorola ? v : v >> 8)); };
			Action<int> u32 = v => { u16(motorola ? v >> 16 : v & 0xffff); u16(motorola ? v & 0xffff : v >> 16); };
			tiff.Write(Encoding.ASCII.GetBytes(motorola ? "MM" : "II"), 0, 2);
			u16(42);
			u32(8);
			int n = (orientation > 0 ? 1 : 0) + (date != null ? 1 : 0);
			u16(n);
			if (orientation > 0)
			{
				u16(0x0112); u16(3); u32(1); u16(orientation); u16(0);
			}
			if (date != null)
			{
				u16(0x8769); u16(4); u32(1); u32(8 + 2 + n * 12 + 4);
			}
			u32(0);
			if (date != null)
			{
				int at = (int)tiff.Position;
				u16(1); u16(0x9003); u16(2); u32(20); u32(at + 2 + 12 + 4); u32(0);
				tiff.Write(Encoding.ASCII.GetBytes(date + "\0"), 0, 20);
			}

			MemoryStream jpeg = new MemoryStream();
			using (Bitmap bm = new Bitmap(w, h))
			{
				using (Graphics g = Graphics.FromImage(bm))
					g.Clear(Color.OliveDrab);
				bm.Save(jpeg, ImageFormat.Jpeg);
			}
			byte[] j = jpeg.ToArray();
			int len = 2 + 6 + (int)tiff.Length;
			using (FileStream fs = new FileStream(file, FileMode.Create))
			{
				fs.Write(j, 0, 2);
				fs.Write(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len }, 0, 4);
				fs.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
				tiff.WriteTo(fs);
				fs.Write(j, 2, j.Length - 2);
			}
			return file;
		}
	}
}
