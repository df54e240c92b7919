/*
 * Tests the photo properties window, the histogram window and the advanced viewer against a
 * catalogue made per test instance in a temporary folder. Photos are generated with a fixed date
 * and imported one at a time; tests reach controls by name through the form's control tree and
 * read private fields by reflection. Properties are checked by reopening a window and reading back
 * what was saved, the histogram by its per-channel counts, and the viewer by key presses sent
 * through a subclass that exposes the protected OnKeyDown.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	// PhotoProperties, PhotoHistogram and AdvPhotoViewer on a fresh catalogue with photos made here.
	public class FloatingWindowTests
	{
		readonly string m_Dir;
		readonly ConfigManager m_cfg;

		public FloatingWindowTests()
		{
			m_Dir = Path.Combine(Path.GetTempPath(), "skfloat_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			m_cfg = new ConfigManager(Path.Combine(m_Dir, "settings.xml"));
			m_cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(m_Dir));
		}

		int Import(string name, int w, int h, int orientation)
		{
			// The date is given in the "yyyy:MM:dd HH:mm:ss" form that EXIF uses.
			string file = TestCatalog.Jpeg(Path.Combine(m_Dir, name), w, h, orientation, "2004:05:06 12:30:00");
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			int id = SharedFunctions.ImportSingleFile(db, file, m_cfg);
			db.Close();
			Assert.True(id > 0);
			return id;
		}

		/// <summary>
		/// GetField with NonPublic does not see private fields declared on a base class, so t names
		/// the declaring type; m_Bitmap is read this way from the Viewer subclass.
		/// </summary>
		static object Field(object o, string name, Type t = null)
		{
			return (t ?? o.GetType()).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static T Ctl<T>(Form f, string name) where T : Control
		{
			// Searches all nested controls; indexing [0] throws if no control has that name.
			return (T)f.Controls.Find(name, true)[0];
		}

		int CommentRows(int id)
		{
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			var r = db.OpenSql("SELECT COUNT(*) FROM PhotoComments WHERE PhotoID = " + id);
			r.Read();
			int n = Convert.ToInt32(r[0]);
			db.Close();
			return n;
		}

		[Fact]
		public void PhotoPropertiesSavesCaptionAndComments()
		{
			int a = Import("a.jpg", 64, 48, 0);
			int b = Import("b.jpg", 64, 48, 0);
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			// Photo b starts with a comment row, so the test covers both inserting and updating.
			db.ExecuteSql("INSERT INTO PhotoComments (PhotoID, PhotoCaption, PhotoComments) VALUES (" + b + ", 'old', 'old text')");
			db.Close();

			using (PhotoProperties pp = new PhotoProperties())
			{
				pp.SetCfg(m_cfg);
				// Shown and enabled, because PerformClick does nothing on a button that cannot be
				// selected.
				pp.Show();
				pp.EnableAll(true);

				// No row yet: Save makes one.
				pp.LoadImage(a);
				Assert.Contains("a.jpg", Ctl<Label>(pp, "label_info").Text);
				Assert.Contains("64 x 48", Ctl<Label>(pp, "label_info").Text);
				Assert.Equal("", Ctl<TextBox>(pp, "textBox_caption").Text);
				Ctl<TextBox>(pp, "textBox_caption").Text = "It's a caption";
				Ctl<TextBox>(pp, "textBox_comments").Text = "line 1\r\nline 2";
				Ctl<Button>(pp, "button_save").PerformClick();

				// A row already there is updated, here by loading another photo without Save.
				pp.LoadImage(b);
				Assert.Equal("old", Ctl<TextBox>(pp, "textBox_caption").Text);
				Ctl<TextBox>(pp, "textBox_caption").Text = "new";
				// Clear empties the info label; the caption "new" for b reaches the catalogue
				// without Save, as the second window shows.
				pp.Clear();
				Assert.Equal("", Ctl<Label>(pp, "label_info").Text);
				pp.Close();
			}

			// Not shown this time: LoadImage alone fills the fields from the catalogue.
			using (PhotoProperties pp = new PhotoProperties())
			{
				pp.SetCfg(m_cfg);
				pp.LoadImage(a);
				Assert.Equal("It's a caption", Ctl<TextBox>(pp, "textBox_caption").Text);
				Assert.Equal("line 1\r\nline 2", Ctl<TextBox>(pp, "textBox_comments").Text);
				pp.LoadImage(b);
				Assert.Equal("new", Ctl<TextBox>(pp, "textBox_caption").Text);
				Assert.Equal("old text", Ctl<TextBox>(pp, "textBox_comments").Text);
			}
			// Exactly one row per photo, so updating b did not add a second row.
			Assert.Equal(1, CommentRows(a));
			Assert.Equal(1, CommentRows(b));
		}

		[Fact]
		public void PhotoHistogramCountsEveryPixel()
		{
			// 40 x 30 gives 1200 pixels, the total every channel must count.
			int a = Import("h.jpg", 40, 30, 0);
			using (PhotoHistogram ph = new PhotoHistogram())
			{
				ph.SetCfg(m_cfg);
				ph.LoadImage(a);
				// Four arrays of 256 bins: brightness, red, green, blue.
				int[][] h = (int[][])Field(ph, "m_Histograms");
				// Brightness, then red, green, blue of the photo's OliveDrab (107, 142, 35).
				int[] peaks = { -1, 107, 142, 35 };
				for (int c = 0; c < 4; c++)
				{
					int sum = 0, top = 0;
					for (int i = 0; i < 256; i++)
					{
						sum += h[c][i];
						if (h[c][i] > h[c][top])
							top = i;
					}
					Assert.Equal(40 * 30, sum);
					if (c > 0)
						Assert.InRange(top, peaks[c] - 8, peaks[c] + 8);
				}
				ph.Clear();
				// Clear drops the histograms, not just the picture.
				Assert.Null(Field(ph, "m_Histograms"));
			}
		}

		/// <summary>
		/// OnKeyDown is protected, so this subclass exposes it to send keys without a real
		/// keyboard.
		/// </summary>
		class Viewer : AdvPhotoViewer
		{
			public void Press(Keys k)
			{
				OnKeyDown(new KeyEventArgs(k));
			}
		}

		[Fact]
		public void AdvPhotoViewerStepsAndDeletes()
		{
			int a = Import("v1.jpg", 64, 48, 0);
			int b = Import("v2.jpg", 64, 48, 0);
			// 80x40 stored with orientation 6 must show upright as 40x80.
			int c = Import("v3.jpg", 80, 40, 6);
			ArrayList shown = new ArrayList();
			bool closed = false;

			Viewer v = new Viewer();
			v.SetCfg(m_cfg);
			v.Photos = new ArrayList { a, b, c };
			v.PhotoChanged += delegate(object s, PhotoChangedEventArgs e) { shown.Add(e.PhotoID); };
			v.ClosingDown += delegate(object s, ClosingDownEventArgs e) { closed = true; };
			v.Show();
			// Seven keys must raise exactly six PhotoChanged events in the expected order.
			foreach (Keys k in new Keys[] { Keys.Right, Keys.End, Keys.Space, Keys.Home, Keys.Left, Keys.PageDown, Keys.Down })
				v.Press(k);
			Assert.Equal(new ArrayList { a, b, c, a, b, c }, shown);
			// Turned upright by EXIF orientation 6.
			Bitmap bm = (Bitmap)Field(v, "m_Bitmap", typeof(AdvPhotoViewer));
			Assert.Equal(new Size(40, 80), bm.Size);

			// Delete answers the confirmation with OK; the photo before is shown at the end of the list.
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f is ConfirmDelete)
						f.DialogResult = DialogResult.OK;
			};
			t.Start();
			// Deletes the photo on show, c, the last of the list; the viewer falls back to b
			// before it.
			v.Press(Keys.Delete);
			t.Stop();
			Assert.True(v.FilesDeleted);
			Assert.Equal(b, v.ShowingID);
			// The deleted photo no longer resolves to a file name.
			Assert.Null(SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, c));
			Assert.NotNull(SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, b));
			Assert.Equal(new ArrayList { a, b }, v.Photos);

			Assert.False(closed);
			// Escape raises ClosingDown; nothing before it did.
			v.Press(Keys.Escape);
			Assert.True(closed);
		}
	}
}
