using System;
using System.IO;

namespace RalriNor
{
	/// <summary>
	/// Summary description for OtherConfig.
	/// </summary>
	public class OtherConfig
	{
		public OtherConfig()
		{
		}
		
		#region RawCache Methods
		public static string GetRawCacheFilename(string RawFilename, RalriNor.ConfigManager Cfg)
		{
			// The cache folder is named after the open catalog, e.g. C:\Cat\Main.db gives
			// C:\Cat\Main_RawCache\.
			string strCurrentCatalog = Cfg.GetString("CurrentCatalog");

			string RawCacheDirectory = Path.GetDirectoryName(strCurrentCatalog);
			RawCacheDirectory += "\\";
			RawCacheDirectory += Path.GetFileNameWithoutExtension(strCurrentCatalog);
			RawCacheDirectory += "_RawCache\\";

			string parentdir = RawFilename;
			int pos;
			// Keeps only the raw file's parent folder name: D:\Pics\Trip\a.nef gives Trip. The
			// path must contain a backslash or slash or Remove throws.
			pos = parentdir.LastIndexOfAny(new char[] {'\\', '/'});
			parentdir = parentdir.Remove(pos,parentdir.Length-pos);
			pos = parentdir.LastIndexOfAny(new char[] {'\\', '/'});
			parentdir = parentdir.Remove(0,pos+1);
			// A file in a drive root leaves just "D:", so no subfolder is added.
			if (!parentdir.EndsWith(":")) RawCacheDirectory += parentdir+"\\";

			Directory.CreateDirectory(RawCacheDirectory);

			// The preview is a .jpg with the raw file's base name, so same-named raws in equally
			// named folders share one cache file.
			RawCacheDirectory += Path.GetFileNameWithoutExtension(RawFilename) + ".jpg";
										
			return RawCacheDirectory;
		}
		#endregion
	}
}
