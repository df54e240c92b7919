/*
 * Tests ConfigManager and the LanleTor controls with no window shown. Settings written by one
 * ConfigManager are read back by a second one on the same file. When the settings file can't be
 * written, the work runs inside TestCatalog.Answer with DialogResult.OK, and the list it returns
 * shows that a message appeared. Raw-cache names are compared as strings built with '\'. For
 * ZoomBar and PhotoThumbnailView, non-public mouse handlers and the shift-selection method are
 * called through reflection to act like user input.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Reflection;
using System.IO;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	public class LibraryTests
	{
		private static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "sktest_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		[Fact]
		public void ConfigManagerKeepsValuesAcrossInstances()
		{
			string file = Path.Combine(TempDir(), "settings.xml");
			ConfigManager cfg = new ConfigManager(file);
			cfg.UpdateValue("CurrentCatalog", "a.nsp");
			cfg.UpdateBool("Flag", true);
			cfg.UpdateValue("Text", "abc");
			// A missing key returns the default passed in.
			Assert.Equal("x", cfg.GetString("Missing", "x"));

			ConfigManager again = new ConfigManager(file);
			Assert.Equal("a.nsp", again.GetString("CurrentCatalog"));
			Assert.True(again.GetBool("Flag", false));
			// The default asked for earlier was stored.
			Assert.Equal("x", again.GetString("Missing", "y"));
			// A value that is no number reads as 0, not as the default.
			Assert.Equal(0, again.GetInt("Text", 7));
			Assert.True(again.RemoveValue("Text"));
			// RemoveValue returns true when the key existed and false once it is gone.
			Assert.False(again.RemoveValue("Text"));
		}

		// A settings file that can't be written: its error is shown, and the values still work.
		[Fact]
		public void ConfigManagerWorksWhenItsFileCannotBeWritten()
		{
			ArrayList shown = TestCatalog.Answer(System.Windows.Forms.DialogResult.OK, delegate
			{
				// The "missing" folder is never created, so the settings file can't be written.
				ConfigManager cfg = new ConfigManager(Path.Combine(TempDir(), "missing", "settings.xml"));
				Assert.Equal("x", cfg.GetString("Missing", "x"));
				cfg.UpdateValue("Key", "v");
				Assert.Equal("v", cfg.GetString("Key"));
			});
			// Answer returns what was shown while the delegate ran; a non-empty list means the
			// write error reached the user.
			Assert.NotEmpty(shown);
		}

		[Fact]
		public void ConfigManagerSavesAndLoadsWindowPosition()
		{
			ConfigManager cfg = new ConfigManager(Path.Combine(TempDir(), "settings.xml"));
			using (System.Windows.Forms.Form form = new System.Windows.Forms.Form())
			{
				form.Name = "TestForm";
				// Manual start position keeps the Location set in code.
				form.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
				form.Location = new Point(33, 44);
				form.Size = new Size(321, 234);
				cfg.SaveWindowPos(form);
				form.Location = new Point(0, 0);
				form.Size = new Size(200, 200);
				// With true only the position comes back and the current 200×200 size stays; with
				// false the saved 321×234 size comes back too.
				cfg.LoadWindowPos(form, true);
				Assert.Equal(new Point(33, 44), form.Location);
				Assert.Equal(new Size(200, 200), form.Size);
				cfg.LoadWindowPos(form, false);
				Assert.Equal(new Size(321, 234), form.Size);
			}
		}

		[Fact]
		public void RawCacheSitsBesideTheCatalogue()
		{
			string dir = TempDir();
			ConfigManager cfg = new ConfigManager(Path.Combine(dir, "settings.xml"));
			cfg.UpdateValue("CurrentCatalog", Path.Combine(dir, "Main.nsp"));
			string cache = OtherConfig.GetRawCacheFilename("D:\\Pics\\Trip\\a.nef", cfg);
			// Only the raw file's direct parent folder is kept: for D:\Pics\Trip\a.nef, Trip is
			// kept and Pics is dropped, and a.nef becomes a.jpg.
			Assert.Equal(dir + "\\Main_RawCache\\Trip\\a.jpg", cache);
			// A file in a drive root gets no parent folder.
			Assert.Equal(dir + "\\Main_RawCache\\b.jpg", OtherConfig.GetRawCacheFilename("D:\\b.nef", cfg));
			// A path with the system's separator gives the same folder.
			Assert.Equal(dir + "\\Main_RawCache\\Trip\\a.jpg", OtherConfig.GetRawCacheFilename("/pics/Trip/a.nef", cfg));
		}

		[Fact]
		public void ZoomBarClampsPosition_AndRaisesMouseEvents()
		{
			LanleTor.ZoomBar bar = new LanleTor.ZoomBar();
			int raised = -1;
			bar.PositionChanged += (s, e) => raised = e.Position;
			bar.TickPosition = 500;
			// TickPosition is clamped to 0 to 100, and PositionChanged reports the clamped value:
			// 500 gives 100 and -3 gives 0.
			Assert.Equal(100, bar.TickPosition);
			Assert.Equal(100, raised);
			bar.TickPosition = -3;
			Assert.Equal(0, raised);

			string events = "";
			bar.MouseDown += (s, e) => events += "down ";
			bar.MouseMove += (s, e) => events += "move ";
			bar.MouseUp += (s, e) => events += "up";
			System.Windows.Forms.MouseEventArgs at = new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, 3, 3, 0);
			foreach (string on in new[] { "OnMouseDown", "OnMouseMove", "OnMouseUp" })
				typeof(LanleTor.ZoomBar).GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(bar, new object[] { at });
			Assert.Equal("down move up", events);
		}

		/// <summary>
		/// Photos are added with false and then laid out by one UpdateView(true) on a 400×300 view.
		/// </summary>
		static LanleTor.PhotoThumbnailView ThumbnailView(params int[] ids)
		{
			LanleTor.PhotoThumbnailView view = new LanleTor.PhotoThumbnailView();
			view.Size = new Size(400, 300);
			foreach (int id in ids)
			{
				LanleTor.PhotoThumbnailView.PhotoInfo pi = new LanleTor.PhotoThumbnailView.PhotoInfo();
				pi.m_PhotoID = id;
				pi.m_FileName = id + ".jpg";
				pi.m_Date = "";
				view.AddPhoto(pi, false);
			}
			view.UpdateView(true);
			return view;
		}

		[Fact]
		public void ThumbnailViewSelectionOrdersPhotoIDs()
		{
			LanleTor.PhotoThumbnailView view = ThumbnailView(5, 7, 9);
			Assert.True(view.SetSelectionSinglePhoto(7));
			Assert.False(view.SetSelectionSinglePhoto(8));
			// Selecting a known ID returns true and an unknown one false, and selecting the same
			// ID again still returns true with only that ID selected.
			Assert.True(view.SetSelectionSinglePhoto(7));
			Assert.Equal(new object[] { 7 }, view.GetSelectedItemIDs.ToArray());
			// After 7 is selected, the ID list reads 7, 9, 5 and not the insertion order 5, 7, 9.
			Assert.Equal(new object[] { 7, 9, 5 }, view.PhotoIDsList.ToArray());
		}

		// A click on a cell's first pixel column picks that cell's photo.
		[Fact]
		public void ThumbnailViewClickOnCellEdgeSelectsItsPhoto()
		{
			LanleTor.PhotoThumbnailView view = ThumbnailView(5, 7, 9);
			// A cell is the thumbnail size plus 4 pixels, so x = cell is the first column of the
			// second cell, which holds photo 7.
			int cell = view.CurrentThumbnailSize + 4;
			typeof(LanleTor.PhotoThumbnailView).GetMethod("OnMouseDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view,
				new object[] { new System.Windows.Forms.MouseEventArgs(System.Windows.Forms.MouseButtons.Left, 1, cell, 0, 0) });
			Assert.Equal(new object[] { 7 }, view.GetSelectedItemIDs.ToArray());
		}

		// Shift-clicks: the first with nothing selected sets the anchor, and a cleared list has none.
		[Fact]
		public void ThumbnailViewShiftSelectsFromTheAnchor()
		{
			LanleTor.PhotoThumbnailView view = ThumbnailView(1, 2, 3, 4, 5);
			MethodInfo shift = typeof(LanleTor.PhotoThumbnailView).GetMethod("HandleShiftSelection", BindingFlags.NonPublic | BindingFlags.Instance);
			shift.Invoke(view, new object[] { 1 });
			shift.Invoke(view, new object[] { 3 });
			// The arguments are positions: the first shift-click at 1 sets the anchor, and the one
			// at 3 selects positions 1 to 3, which are photos 2, 3 and 4.
			Assert.Equal(new object[] { 2, 3, 4 }, view.GetSelectedItemIDs.ToArray());

			Assert.True(view.SetSelectionSinglePhoto(5));
			view.ClearPhotolist();
			LanleTor.PhotoThumbnailView.PhotoInfo pi = new LanleTor.PhotoThumbnailView.PhotoInfo();
			pi.m_PhotoID = 8;
			view.AddPhoto(pi, false);
			shift.Invoke(view, new object[] { 0 });
			// After ClearPhotolist no anchor is left, so a shift-click at position 0 selects only
			// photo 8.
			Assert.Equal(new object[] { 8 }, view.GetSelectedItemIDs.ToArray());
		}

		[Fact]
		public void PhotoListboxGivesSelectedPhotoID()
		{
			LanleTor.PhotoListbox list = new LanleTor.PhotoListbox();
			// With nothing selected, SelectedPid is -1.
			Assert.Equal(-1, list.SelectedPid);
			// SelectedPid returns the last argument of AddPhoto for the selected row.
			list.AddPhoto(new Bitmap(10, 10), 10, 11);
			list.AddPhoto(new Bitmap(10, 10), 10, 12);
			list.SelectedIndex = 1;
			Assert.Equal(12, list.SelectedPid);
			list.Clear();
			Assert.Equal(-1, list.SelectedPid);
		}
	}
}
