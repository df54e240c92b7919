using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;

namespace NSExif
{
	/// <summary>
	/// The EXIF orientation and date taken of a photo file.
	/// </summary>
	public class ExifInfo
	{
		// 1 is upright; 6 and 8 are turned a quarter.
		public int		m_Orientation = 1;
		// The date taken as "yyyy:MM:dd HH:mm:ss", "" without one.
		public string	m_date = "";

		public ExifInfo()
		{
		}

		/// <summary>
		/// Reads the EXIF data of a file; an unreadable file leaves the defaults. Mono's image
		/// library gives the EXIF data only of an image loaded from a file, and its file loading
		/// does not take '\' as a separator, so the name gets the system's separators.
		/// </summary>
		public void ParseFile(string Filename)
		{
			try
			{
				using(Image img = Image.FromFile(Filename.Replace('\\', Path.DirectorySeparatorChar)))
				{
					foreach(PropertyItem pi in img.PropertyItems)
					{
						// Mono's image library keeps the file's byte order; the orientation is 1 to 8.
						if (pi.Id == 0x0112)
							m_Orientation = pi.Value[0] != 0 ? pi.Value[0] : pi.Value[1];
						if (pi.Id == 0x9003)
							m_date = Encoding.ASCII.GetString(pi.Value).TrimEnd('\0');
					}
				}
			}
			catch(Exception)
			{
			}
		}
	}
}
