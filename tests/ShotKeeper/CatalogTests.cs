/*
 * Tests catalogue operations: each test gets a new temporary folder with a settings file and a
 * catalogue from TestCatalog.Create. xUnit builds this class for each test, so the constructor
 * connects DBUtils first and Dispose closes it and deletes the folder afterwards. Test photos are
 * 80×40 JPEGs from TestCatalog.Jpeg, with an optional orientation and date, brought in through
 * SharedFunctions.ImportSingleFile. Results are checked with plain SQL through the catalogue's
 * views and tables, and Column gathers the first field of each row. Several tests call Connect
 * again after a SharedFunctions call before they query.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using NSExif;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	// DBUtils, SharedFunctions and ExifInfo on a fresh copy of the catalogue template.
	public class CatalogTests : IDisposable
	{
		readonly string m_Dir;
		readonly ConfigManager m_cfg;
		readonly DBUtils m_db;

		public CatalogTests()
		{
			m_Dir = Path.Combine(Path.GetTempPath(), "skcat_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			m_cfg = new ConfigManager(Path.Combine(m_Dir, "settings.xml"));
			m_cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(m_Dir));
			m_db = new DBUtils(m_cfg);
			m_db.Connect();
		}

		public void Dispose()
		{
			m_db.Close();
			Directory.Delete(m_Dir, true);
		}

		// The first column of every row.
		ArrayList Column(string sql)
		{
			ArrayList rc = new ArrayList();
			var r = m_db.OpenSql(sql);
			while (r.Read())
				rc.Add(r[0] is long ? (object)Convert.ToInt32(r[0]) : r[0]);
			m_db.CloseReader();
			return rc;
		}

		int Import(string name, int orientation = 0, string date = null)
		{
			return SharedFunctions.ImportSingleFile(m_db, TestCatalog.Jpeg(Path.Combine(m_Dir, name), 80, 40, orientation, date), m_cfg);
		}

		int Category(string name)
		{
			// SecureSqlString makes a name with a quote safe inside the literal ("O'Brien" reads
			// back unchanged), and InsertSql returns the new row's ID.
			return m_db.InsertSql("INSERT INTO GetCategories (CategoryName, CategoryParent, Expanded) VALUES ('" + DBUtils.SecureSqlString(name) + "', 0, 0)");
		}

		[Fact]
		public void ImportSingleFile_StoresPhotoTurnedThumbnailAndExifDate()
		{
			int id = Import("a.jpg", 6, "2004:05:06 12:30:00");

			Assert.True(id > 0);
			var r = m_db.OpenSql("SELECT PhotoFilename, PhotoPath, ExifDateTime, Rating FROM GetPhotos WHERE (ID = " + id + ")");
			Assert.True(r.Read());
			Assert.Equal("a.jpg", r.GetString(0));
			Assert.Equal(m_Dir, r.GetString(1));
			// The EXIF date in colon form 2004:05:06 is stored as 2004-05-06.
			Assert.Equal("2004-05-06 12:30:00", r.GetString(2));
			Assert.Equal(0, r.GetInt32(3));

			r = m_db.OpenSql("SELECT ThumbnailData, ThumbnailSize FROM GetThumbnailData WHERE (PhotoID = " + id + ")");
			Assert.True(r.Read());
			// ThumbnailSize gives the length of the blob, and GetBytes copies that many bytes from
			// offset 0.
			byte[] thumb = new byte[r.GetInt32(1)];
			r.GetBytes(0, 0, thumb, 0, thumb.Length);
			using (Image img = Image.FromStream(new MemoryStream(thumb)))
				Assert.True(img.Height > img.Width);	// orientation 6 turns the landscape photo
		}

		[Fact]
		public void ImportSingleFile_WithoutExifDate_UsesCreationTime_AndNonImageGivesZero()
		{
			int first = Import("a.jpg");
			int id = Import("b.jpg");
			// Without an EXIF date, the file's creation time is stored in the same yyyy-MM-dd
			// HH:mm:ss form.
			string expected = File.GetCreationTime(Path.Combine(m_Dir, "b.jpg")).ToString("yyyy-MM-dd HH:mm:ss");

			// IDs are handed out one after another.
			Assert.Equal(first + 1, id);
			Assert.Equal(expected, Column("SELECT ExifDateTime FROM GetPhotos WHERE (ID = " + id + ")")[0]);

			File.WriteAllText(Path.Combine(m_Dir, "c.jpg"), "no image");
			Assert.Equal(0, SharedFunctions.ImportSingleFile(m_db, Path.Combine(m_Dir, "c.jpg"), m_cfg));
			// A file that is not an image imports as 0 and adds no row, so only the two earlier
			// photos remain.
			Assert.Equal(2, Column("SELECT ID FROM GetPhotos").Count);
		}

		[Fact]
		public void UpdatePhotoRating_SetsRatingThroughPhotoRating()
		{
			int id = Import("a.jpg");
			int other = Import("b.jpg");

			SharedFunctions.UpdatePhotoRating(m_db, id, 4);

			// Only the photo passed in gets rating 4; the other one stays at 0.
			Assert.Equal(4, Column("SELECT Rating FROM GetPhotoDetails WHERE (ID = " + id + ")")[0]);
			Assert.Equal(0, Column("SELECT Rating FROM GetPhotoDetails WHERE (ID = " + other + ")")[0]);
		}

		// The link table as CheckDBContent makes it for a catalogue without one.
		[Fact]
		public void CopyPhotoInDBAndConnect_CopiesCategoriesAndLinksBoth()
		{
			m_db.ExecuteSql("DROP TABLE PhotoLinkGroups");
			m_db.ExecuteSql("CREATE TABLE PhotoLinkGroups(GroupID Int, PhotoID Int)");
			int id = Import("a.jpg");
			int c1 = Category("Trips"), c2 = Category("Family");
			m_db.ExecuteSql("INSERT INTO GetCategoryBindings (CategoryID, PhotoID) VALUES (" + c1 + ", " + id + ")");
			m_db.ExecuteSql("INSERT INTO GetCategoryBindings (CategoryID, PhotoID) VALUES (" + c2 + ", " + id + ")");
			File.Copy(Path.Combine(m_Dir, "a.jpg"), Path.Combine(m_Dir, "b.jpg"));

			SharedFunctions.CopyPhotoInDBAndConnect(m_db, id, Path.Combine(m_Dir, "b.jpg"), m_cfg);

			m_db.Connect();
			int copy = (int)Column("SELECT ID FROM GetPhotos WHERE (PhotoFilename = 'b.jpg')")[0];
			ArrayList cats = Column("SELECT CategoryID FROM GetCategoriesFromPhoto WHERE (PhotoID = " + copy + ") ORDER BY CategoryID");
			// Both category bindings are copied to the new photo.
			Assert.Equal(new ArrayList { c1, c2 }, cats);
			ArrayList groups = Column("SELECT GroupID FROM PhotoLinkGroups WHERE (PhotoID = " + id + ") OR (PhotoID = " + copy + ")");
			// The original and its copy join one group, the first one made, with GroupID 1.
			Assert.Equal(new ArrayList { 1, 1 }, groups);

			// A second copy joins the group; the original keeps its one row.
			File.Copy(Path.Combine(m_Dir, "a.jpg"), Path.Combine(m_Dir, "d.jpg"));
			SharedFunctions.CopyPhotoInDBAndConnect(m_db, id, Path.Combine(m_Dir, "d.jpg"), m_cfg);
			m_db.Connect();
			Assert.Equal(3, Column("SELECT PhotoID FROM PhotoLinkGroups WHERE (GroupID = 1)").Count);
			Assert.Single(Column("SELECT PhotoID FROM PhotoLinkGroups WHERE (PhotoID = " + id + ")"));

			// A copy that can't be imported gets no categories and no link.
			File.WriteAllText(Path.Combine(m_Dir, "c.tif"), "no image");
			SharedFunctions.CopyPhotoInDBAndConnect(m_db, id, Path.Combine(m_Dir, "c.tif"), m_cfg);
			m_db.Connect();
			// A failed import gives ID 0, so having no rows for PhotoID 0 shows that nothing was
			// bound or linked.
			Assert.Empty(Column("SELECT PhotoID FROM CategoryBindings WHERE (PhotoID = 0)"));
			Assert.Empty(Column("SELECT PhotoID FROM PhotoLinkGroups WHERE (PhotoID = 0)"));
		}

		// On a catalogue that lacks a view or table, as older ones did, the failure reaches the caller.
		[Fact]
		public void RatingDeleteAndConnect_PassOnCatalogueErrors()
		{
			int id = Import("a.jpg");
			File.Copy(Path.Combine(m_Dir, "a.jpg"), Path.Combine(m_Dir, "b.jpg"));
			m_db.ExecuteSql("DROP VIEW PhotoRating");
			m_db.ExecuteSql("DROP TABLE PhotoLinkGroups");
			m_db.ExecuteSql("DROP VIEW GetPhotoComments");

			Assert.ThrowsAny<Exception>(() => SharedFunctions.UpdatePhotoRating(m_db, id, 4));
			Assert.ThrowsAny<Exception>(() => SharedFunctions.CopyPhotoInDBAndConnect(m_db, id, Path.Combine(m_Dir, "b.jpg"), m_cfg));
			// The catalogue is connected again before DeletePhoto runs.
			m_db.Connect();
			Assert.ThrowsAny<Exception>(() => SharedFunctions.DeletePhoto(id, false, m_db, m_cfg));
		}

		[Fact]
		public void DeletePhotoConnection_DropsAGroupOfTwoWhole_ButOnlyThePhotoFromALargerOne()
		{
			// Group 1 has two photos and group 2 has three.
			foreach (string row in new[] { "1, 10", "1, 11", "2, 20", "2, 21", "2, 22" })
				m_db.ExecuteSql("INSERT INTO PhotoLinkGroups (GroupID, PhotoID) VALUES (" + row + ")");

			SharedFunctions.DeletePhotoConnection(10, m_db);
			SharedFunctions.DeletePhotoConnection(20, m_db);

			// Taking 10 out of group 1 would leave 11 alone, so both rows go; taking 20 out of
			// group 2 leaves 21 and 22.
			Assert.Equal(new ArrayList { 21, 22 }, Column("SELECT PhotoID FROM PhotoLinkGroups ORDER BY PhotoID"));
		}

		[Fact]
		public void DeletePhoto_RemovesItsRows_AndTheFileOnlyWhenAsked()
		{
			int id = Import("a.jpg");
			int kept = Import("b.jpg");
			m_db.ExecuteSql("INSERT INTO GetCategoryBindings (CategoryID, PhotoID) VALUES (" + Category("Trips") + ", " + id + ")");
			m_db.ExecuteSql("INSERT INTO GetPhotoComments (PhotoID, PhotoCaption, PhotoComments) VALUES (" + id + ", 'cap', 'text')");

			// With false the rows go but the file on disk stays.
			SharedFunctions.DeletePhoto(id, false, m_db, m_cfg);

			foreach (string sql in new[] { "SELECT ID FROM GetPhotos", "SELECT PhotoID FROM GetThumbnailData",
				"SELECT PhotoID FROM CategoryBindings", "SELECT PhotoID FROM PhotoComments" })
				Assert.False(Column(sql).Contains(id));
			// The other photo's thumbnail is untouched.
			Assert.True(Column("SELECT PhotoID FROM GetThumbnailData").Contains(kept));
			Assert.True(File.Exists(Path.Combine(m_Dir, "a.jpg")));

			// With true the file itself is deleted as well.
			SharedFunctions.DeletePhoto(kept, true, m_db, m_cfg);
			Assert.Empty(Column("SELECT ID FROM GetPhotos"));
			Assert.False(File.Exists(Path.Combine(m_Dir, "b.jpg")));
		}

		[Fact]
		public void GetFullPhotoFilenameFromDBID_GivesTheFile_NullForUnknownID()
		{
			int id = Import("a.jpg");

			Assert.Equal(Path.Combine(m_Dir, "a.jpg"), SharedFunctions.GetFullPhotoFilenameFromDBID(m_db, id));
			Assert.Null(SharedFunctions.GetFullPhotoFilenameFromDBID(m_db, id + 1));
			// The DBUtils and ConfigManager overloads both return null for an ID that does not
			// exist.
			Assert.Null(SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, id + 1));
		}

		[Fact]
		public void ExifInfo_ReadsOrientationAndDate_InBothByteOrders()
		{
			ExifInfo intel = new ExifInfo(), motorola = new ExifInfo(), none = new ExifInfo(), bad = new ExifInfo();
			intel.ParseFile(TestCatalog.Jpeg(Path.Combine(m_Dir, "i.jpg"), 8, 8, 8, "2010:01:02 03:04:05"));
			// a '\' separator as the program's paths have
			motorola.ParseFile(TestCatalog.Jpeg(Path.Combine(m_Dir, "m.jpg"), 8, 8, 6, null, true).Replace(m_Dir + "/", m_Dir + "\\"));
			// Orientation 0 writes no orientation, and the reader then reports 1, the same as for
			// a file that is not an image.
			none.ParseFile(TestCatalog.Jpeg(Path.Combine(m_Dir, "n.jpg"), 8, 8, 0, null));
			File.WriteAllText(Path.Combine(m_Dir, "bad.jpg"), "no image");
			bad.ParseFile(Path.Combine(m_Dir, "bad.jpg"));

			Assert.Equal(8, intel.m_Orientation);
			Assert.Equal("2010:01:02 03:04:05", intel.m_date);
			Assert.Equal(6, motorola.m_Orientation);
			// The big-endian file is made with no date, so its date reads as empty.
			Assert.Equal("", motorola.m_date);
			Assert.Equal(1, none.m_Orientation);
			Assert.Equal("", none.m_date);
			Assert.Equal(1, bad.m_Orientation);
		}

		[Fact]
		public void InsertSql_ReturnsTheNewIDMadeThroughGetCategories()
		{
			int a = Category("O'Brien");
			int b = Category("Zoo");

			// ID 1 is the built-in "Not categorized" row, so new categories start above it.
			Assert.True(a > 1);
			Assert.Equal(a + 1, b);
			Assert.Equal("O'Brien", Column("SELECT CategoryName FROM GetCategories WHERE (ID = " + a + ")")[0]);
			Assert.Equal("Not categorized", Column("SELECT CategoryName FROM GetCategories WHERE (ID = 1)")[0]);
			// OpenSql returns null for a failing query, while ExecuteSql throws, as the next test
			// shows.
			Assert.Null(m_db.OpenSql("SELECT * from NoSuchTable WHERE (0=1)"));
		}

		[Fact]
		public void ExecuteSql_CountsRowsChangedThroughAView()
		{
			int id = Import("a.jpg");

			Assert.Equal(1, m_db.ExecuteSql("UPDATE GetPhotos SET PhotoPath = 'x' WHERE (ID = " + id + ")"));
			Assert.Equal(0, m_db.ExecuteSql("UPDATE GetPhotos SET PhotoPath = 'x' WHERE (ID = " + (id + 1) + ")"));
			// The update through the GetPhotos view reaches the Photos table; it counts 1 row for
			// a real ID and 0 for an unknown one.
			Assert.Equal("x", Column("SELECT PhotoPath FROM Photos")[0]);
			Assert.ThrowsAny<Exception>(() => m_db.ExecuteSql("UPDATE NoSuchTable SET a = 1"));
		}

		[Fact]
		public void GetCategories_ListsSavedOrderFirst_ThenNewCategoriesByID()
		{
			int a = Category("a"), b = Category("b"), c = Category("c");
			m_db.ExecuteSql("UPDATE GetCategories SET SortOrder = 2 WHERE (ID = 1)");
			m_db.ExecuteSql("UPDATE GetCategories SET SortOrder = 1 WHERE (ID = " + b + ")");

			// Rows with a sort order come first (b with 1, then ID 1 with 2), followed by a and c,
			// which have none, in ID order.
			Assert.Equal(new ArrayList { b, 1, a, c }, Column("SELECT ID FROM GetCategories"));
		}
	}
}
