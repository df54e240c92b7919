using System;
using LanleTor;
using System.IO;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Drawing;
using System.Collections;

using RalriNor;
using MeldaLix;
using MelviLix;
using NSExif;

namespace ShotKeeper
{
	public class SharedFunctions
	{
		public SharedFunctions()
		{
			
		}

		/// <summary>
		/// Imports the copy as a new photo, gives it the original's categories and puts both photos
		/// in one link group. A copy that fails to import gets neither. An error in the link group
		/// closes the connection and is passed on.
		/// </summary>
		public static void CopyPhotoInDBAndConnect(DBUtils db, int OriginalPhotoID, string NewPhotoFilename, ConfigManager Cfg)
		{
			int		NewPhotoID = ImportSingleFile(db, NewPhotoFilename, Cfg);
			if(NewPhotoID == 0)
				return;

			ArrayList	OriginalCategories = new ArrayList();
			// Categories are collected first and the reader closed before inserting, since the
			// inserts go through the same connection.
			OleDbDataReader r = db.OpenSql("SELECT CategoryID FROM GetCategoriesFromPhoto WHERE (PhotoID = " + OriginalPhotoID + ")");
			while(r.Read())
			{
				OriginalCategories.Add(r.GetInt32(0));
			}
			db.CloseReader();

			foreach(int CategoryID in OriginalCategories)
			{
				db.ExecuteSql("INSERT INTO CategoryBindings (CategoryID, PhotoID) VALUES (" + CategoryID + ", " + NewPhotoID + ")");
			}

			try
			{
				// -1 marks that the original is not yet in any link group.
				int	NewGroupID = -1;
				r = db.OpenSql("SELECT GroupID FROM PhotoLinkGroups WHERE (PhotoID = " + OriginalPhotoID + ")");
				if(r.Read())
				{
					NewGroupID = r.GetInt32(0);
				}
				db.CloseReader();

				if(NewGroupID == -1)
				{
					// MAX returns a null row on an empty table, so the conversion throws and the
					// group starts at 1.
					r = db.OpenSql("SELECT MAX(GroupID) AS mg FROM PhotoLinkGroups");
					if(r.Read())
					{
						try
						{
							NewGroupID = Convert.ToInt32(r["mg"])+1;
							db.CloseReader();
						}
						catch(Exception)
						{
							NewGroupID = 1;
						}
						finally
						{
							db.CloseReader();
						}
					}
					else
						NewGroupID = 1;

					// Only an original not yet in a group gets a row; one already there keeps its
					// one row.
					db.ExecuteSql("INSERT INTO PhotoLinkGroups (GroupID, PhotoID) VALUES (" + NewGroupID + ", " + OriginalPhotoID + ")");
				}

				db.ExecuteSql("INSERT INTO PhotoLinkGroups (GroupID, PhotoID) VALUES (" + NewGroupID + ", " + NewPhotoID + ")");
				
				// The connection is closed here, so callers must reconnect before using db again.
				db.Close();
			}
			catch(Exception)
			{
				db.Close();
				throw;
			}
		}

		public static void UpdatePhotoRating(DBUtils db, int PhotoID, int Rating)
		{
			try
			{
				// Errors are passed on, so a failed rating update does not pass for a saved one.
				db.ExecuteSql("UPDATE PhotoRating SET Rating = " + Rating + " WHERE (ID = " + PhotoID + ")");
			}
			catch(Exception)
			{
				throw;
			}
		}

		/// <summary>
		/// Imports a single file into a database.
		/// </summary>
		/// <param name="DB">The database to import the file into.</param>
		/// <param name="Filename">The filename of the file that should be imported.</param>
		/// <param name="Cfg">A configuration manager.</param>
		/// <returns>Returns the new DB ID of the photo if import was successful, 
		/// 0 otherwise.</returns>
		public static int ImportSingleFile(DBUtils DB, string Filename, 
			ConfigManager Cfg)
		{
			CNSImage		Image = null;
			try
			{
				Image = new CNSImage(Cfg);
			
				Image.LoadBitmapFromFile(Filename);

				ExifInfo	Exif = new ExifInfo();
				Exif.ParseFile(Filename);

				int		Rotation = 0;
				
				// Only EXIF orientations 6 and 8 rotate the thumbnail; every other value keeps it
				// as stored.
				if(Exif.m_Orientation > 1)
				{
					if (Exif.m_Orientation == 8) 
						Rotation = 270;
					if (Exif.m_Orientation == 6) 
						Rotation = 90;
				}

				// The thumbnail is scaled before rotating, so the rotation works on the small
				// image.
				Image.ResizeImage(300, false);
				if (Rotation != 0) 
					Image.RotateImage(Rotation == 90);
				
				System.Drawing.Image Thumbnail = Image.GetBitmap();
				Image.Close();
				Image = null;

				string	ExifDateTime = Exif.m_date;

				// A blank or space-filled EXIF date falls back to the file's creation time in the
				// same EXIF layout.
				if(ExifDateTime == "" || ExifDateTime[0] == ' ')
				{
					DateTime dt = System.IO.File.GetCreationTime(Filename);
					ExifDateTime = dt.ToString("yyyy:MM:dd HH:mm:ss");
				}

				// Only the first two colons become dashes, turning "2004:05:06 12:30:00" into
				// "2004-05-06 12:30:00" while the time part keeps its colons.
				for(int i = 0;i < 2;i++)
				{
					int Index = ExifDateTime.IndexOf(':');
					ExifDateTime = ExifDateTime.Remove(Index, 1);
					ExifDateTime = ExifDateTime.Insert(Index, "-");
				}

				// The thumbnail is encoded with quality 50.
				byte[]	ThumbData = NSImageUtils.ImageToByteBuffer(Thumbnail, 50);
				Thumbnail.Dispose();
		
				int		PhotoID = DB.InsertSql("INSERT INTO Photos (PhotoFilename, PhotoPath, ExifDateTime) VALUES ('"
					+ DBUtils.SecureSqlString(Path.GetFileName(Filename)) + "', '"
					+ DBUtils.SecureSqlString(Path.GetDirectoryName(Filename)) + "', '"
					+ DBUtils.SecureSqlString(ExifDateTime) + "')");
	
				// Thumbnail bytes go in as command parameters while the rest of the row is built
				// as text.
				DB.m_Cmd.Parameters.Clear();
				DB.m_Cmd.Parameters.Add("@PhotoID", OleDbType.Integer).Value = PhotoID;
				DB.m_Cmd.Parameters.Add("@ThumbnailData", OleDbType.VarBinary).Value = ThumbData;
				DB.m_Cmd.Parameters.Add("@ThumbnailSize", OleDbType.Integer).Value = ThumbData.Length;

				DB.ExecuteSql("INSERT INTO GetThumbnailData (PhotoID, ThumbnailData, ThumbnailSize) VALUES(@PhotoID, @ThumbnailData, @ThumbnailSize)");

				return PhotoID;
			}
			catch(Exception)
			{
				// An image still open when the error came is closed, once.
				if(Image != null)
					Image.Close();
			}

			return 0;
		}

		/// <summary>
		/// Regenerates the thumbnail of a photo based on its ID.
		/// </summary>
		/// <param name="DB">The ShotKeeper database.</param>
		/// <param name="PhotoID">The ID of the photo that should get a new 
		/// thumbnail.</param>
		/// <param name="Cfg">A configuration manager.</param>
		public static void UpdateSingleThumbnailInDB(DBUtils DB, int PhotoID, 
			ConfigManager Cfg)
		{
			// A null filename from a missing ID makes the load below fail, which the overload's
			// catch swallows.
			string		Filename = GetFullPhotoFilenameFromDBID(DB, PhotoID);

			UpdateSingleThumbnailInDB(DB, Filename, PhotoID, Cfg);
		}

		/// <summary>
		/// Regenerates the thumbnail of a photo based on its ID and a filename.
		/// </summary>
		/// <param name="DB">The ShotKeeper database.</param>
		/// <param name="Filename">The filename of the photo that should get a new 
		/// thumbnail.</param>
		/// <param name="PhotoID">The ID of the photo in the DB.</param>
		/// <param name="Cfg">A configuration manager.</param>
		public static void UpdateSingleThumbnailInDB(DBUtils DB, string Filename, int PhotoID, 
			ConfigManager Cfg)
		{
			CNSImage		Image = null;
			try
			{
				Image = new CNSImage(Cfg);
			
				Image.LoadBitmapFromFile(Filename);

				// get EXIF data
				ExifInfo	Exif = new ExifInfo();
				Exif.ParseFile(Filename);

				int		Rotation = 0;
				
				// Orientation and size handling must stay in step with ImportSingleFile so
				// regenerated thumbnails match imported ones.
				if(Exif.m_Orientation > 1)
				{
					if (Exif.m_Orientation == 8) 
						Rotation = 270;
					if (Exif.m_Orientation == 6) 
						Rotation = 90;
				}

				Image.ResizeImage(300, false);
				if (Rotation != 0) 
					Image.RotateImage(Rotation == 90);
				
				System.Drawing.Image Thumbnail = Image.GetBitmap();
				Image.Close();
				Image = null;

				byte[]	ThumbData = NSImageUtils.ImageToByteBuffer(Thumbnail, 50);
				Thumbnail.Dispose();
		
				// Only the thumbnail is replaced; the stored date and filename stay as they were.
				DB.m_Cmd.Parameters.Clear();
				DB.m_Cmd.Parameters.Add("@ThumbnailData", OleDbType.VarBinary).Value = ThumbData;
				DB.m_Cmd.Parameters.Add("@ThumbnailSize", OleDbType.Integer).Value = ThumbData.Length;

				DB.ExecuteSql("UPDATE GetThumbnailData SET ThumbnailData = @ThumbnailData, ThumbnailSize = @ThumbnailSize WHERE (PhotoID = " + PhotoID + ")");
			}
			catch(Exception)
			{
				if(Image != null)
					Image.Close();
			}
		}

		/// <summary>
		/// Returns a string array of file extensions that are supported in ShotKeeper
		/// </summary>
		/// <returns>String array of extensions in *.xxx style.</returns>
		public static string[] UsedExtensions()
		{
			string[] UsedExtensions = {"*.jpg", "*.jpeg", "*.tif", "*.bmp", "*.png", 
				"*.psd", "*.crw", "*.nef", "*.srf", "*.cr2", "*.raf", "*.orf", "*.x3f" };

			return UsedExtensions;
		}

		/// <summary>
		/// Returns the filename of a photo based on a DB ID.
		/// </summary>
		/// <param name="db">The DB.</param>
		/// <param name="ID">The ID of the phto that should be found.</param>
		/// <returns>Filename or null where the photo does not exist.</returns>
		public static string GetFullPhotoFilenameFromDBID(DBUtils db, int ID)
		{
			OleDbDataReader	r = db.OpenSql("SELECT PhotoFilename, PhotoPath FROM GetPhotos WHERE (ID = " + ID + ")");
			if(r.Read())
			{
				// Path and filename are stored apart and joined with the directory separator.
				string	Filename = Path.Combine(r[1].ToString(), r[0].ToString());
				db.CloseReader();
				return Filename;
			}
			db.CloseReader();
			return null;
		}

		/// <summary>
		/// Returns the filename of a photo based on a DB ID.
		/// </summary>
		/// <param name="cfg">A configuration manager.</param>
		/// <param name="ID">The ID of the phto that should be found.</param>
		/// <returns>Filename or null where the photo does not exist.</returns>
		public static string GetFullPhotoFilenameFromDBID(ConfigManager cfg, int ID)
		{
			try
			{
				// Opens a separate connection just for this lookup.
				DBUtils db = new DBUtils(cfg);
				db.Connect();
				string FullFilename = GetFullPhotoFilenameFromDBID(db, ID);
				db.Close();
				return FullFilename;
			}
			catch(Exception)
			{
			}

			return null;
		}

		public static bool ConfirmDelete(ConfigManager cfg, ref bool DeleteFile)
		{
			// The checkbox starts from the stored setting, and the user's choice is saved back
			// only when the dialog is confirmed.
			DeleteFile = cfg.GetInt("AlsoDeleteFiles", 0) == 1;

			// display a confirm screen 
			ConfirmDelete	f = new ConfirmDelete();
			f.SetCfg(cfg);
			f.checkBox1.Checked = DeleteFile;
			if(f.ShowDialog() == DialogResult.OK)
			{
				DeleteFile = f.checkBox1.Checked;
				cfg.UpdateValue("AlsoDeleteFiles", (f.checkBox1.Checked ? 1 : 0));
				f.Dispose();
				return true;
			}

			// On cancel DeleteFile keeps the stored setting but the caller should not delete
			// anything.
			f.Dispose();
			return false;
		}

		public static void DeletePhotoConnection(int PhotoID, DBUtils db)
		{
			try
			{
				OleDbDataReader r = db.OpenSql("SELECT GroupID FROM PhotoLinkGroups WHERE (PhotoID = " + PhotoID + ")");
				if(r.Read())
				{
					int	GroupID = r.GetInt32(0);
					db.CloseReader();

					// The group size decides whether to remove the whole group or just this
					// photo's row.
					r = db.OpenSql("SELECT COUNT(GroupID) AS gc FROM PhotoLinkGroups GROUP BY GroupID HAVING (GroupID = " + GroupID + ")");
					if(r.Read())
					{
						int	Count = r.GetInt32(0);
						db.CloseReader();

						// A group of two would be left with one photo, which links to nothing, so
						// the whole group goes.
						if(Count == 2)
							db.ExecuteSql("DELETE FROM PhotoLinkGroups WHERE (GroupID = " + GroupID + ")");
						else
							db.ExecuteSql("DELETE FROM PhotoLinkGroups WHERE (PhotoID = " + PhotoID + ")");
					}
					else
					{
						db.CloseReader();
					}
				}
				else
				{
					db.CloseReader();
				}
			}
			catch(Exception)
			{
			}
		}

		/// <summary>
		/// Deletes a photo.
		/// </summary>
		/// <param name="PhotoID">The ID of the photo.</param>
		/// <param name="DeleteFile">If true, the file will be deleted.</param>
		/// <param name="db">The DB that the photo is in.</param>
		/// <param name="Cfg">A configuration manager.</param>
		public static void DeletePhoto(int PhotoID, bool DeleteFile, DBUtils db, ConfigManager Cfg)
		{
			try
			{
				Trace.WriteLine("deleting photo: " + PhotoID + " deletefile: " + DeleteFile);
				OleDbDataReader	r = db.OpenSql("SELECT PhotoFilename, PhotoPath FROM GetPhotos WHERE (ID = " + PhotoID + ")");
				if(!r.Read())
				{
					db.CloseReader();
					return;
				}
				
				// The path is read before the rows are deleted, as it cannot be looked up
				// afterwards.
				string	Filename = Path.Combine(r[1].ToString(), r[0].ToString());

				db.CloseReader();
				db.ExecuteSql("DELETE FROM GetPhotos WHERE (ID = " + PhotoID + ")");
				db.ExecuteSql("DELETE FROM GetThumbnailData WHERE (PhotoID = " + PhotoID + ")");
				db.ExecuteSql("DELETE FROM GetCategoryBindings WHERE (PhotoID = " + PhotoID + ")");
				db.ExecuteSql("DELETE FROM GetPhotoComments WHERE (PhotoID = " + PhotoID + ")");
				db.ExecuteSql("DELETE FROM PhotoLinks WHERE     (Photo1ID = " + PhotoID + ") OR (Photo2ID = " + PhotoID + ")");
				DeletePhotoConnection(PhotoID, db);
				if(DeleteFile)
				{
					File.Delete(Filename);
					// The cached raw conversion for the photo is removed along with the file, if
					// one exists.
					string	RawPath = OtherConfig.GetRawCacheFilename(Filename, Cfg);
					if(File.Exists(RawPath))
						File.Delete(RawPath);
				}
			
			}
			catch(Exception)
			{
				// The caller learns that the photo was not wholly deleted.
				throw;
			}
		}
		
	}
}
