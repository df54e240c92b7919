/*
 * Exercises the import-progress, export, folder-sync and options dialogs by calling their private
 * handlers through reflection instead of showing them; only the last test runs OptionsDlg modally.
 * Each test instance gets its own temporary folder holding a settings file and a new catalogue set
 * as CurrentCatalog, so tests share no state. Photos are generated by TestCatalog.Jpeg, imported
 * up front where a test needs them, and the catalogue is read back through GetPhotos. Results are
 * checked both on the dialogs' private controls and in the ConfigManager handed to each dialog
 * through SetCfg.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	// Drives the dialogs' own handlers on files and a fresh catalogue made here, without showing them.
	public class DialogTests
	{
		/// <summary>
		/// A folder per test instance, made unique by a GUID in "N" form (32 hex digits, no
		/// dashes); every generated file, the settings and the catalogue live under it.
		/// </summary>
		readonly string m_Dir;
		readonly ConfigManager m_cfg;

		public DialogTests()
		{
			m_Dir = Path.Combine(Path.GetTempPath(), "skdlg_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			// The settings live in this folder too, and CurrentCatalog points at the catalogue
			// that TestCatalog.Create returns, which every DBUtils built from m_cfg then opens.
			m_cfg = new ConfigManager(Path.Combine(m_Dir, "settings.xml"));
			m_cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(m_Dir));
		}

		/// <summary>
		/// Reads a private instance field of the runtime type; GetField returns null for an unknown
		/// name, so a misspelt control name fails with a NullReferenceException rather than an
		/// assertion.
		/// </summary>
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		/// <summary>
		/// Invokes a private instance method with args as its parameters; anything the method
		/// throws arrives wrapped in a TargetInvocationException.
		/// </summary>
		static void Call(object o, string name, params object[] args)
		{
			o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		static void Click(object o, string handler)
		{
			// Passes a null sender and EventArgs.Empty, the two arguments an event handler takes.
			Call(o, handler, null, EventArgs.Empty);
		}

		/// <summary>
		/// Takes a path relative to m_Dir, creates its folders first, and returns the path
		/// TestCatalog.Jpeg gives back; orientation 0 unless a test asks for a turned photo.
		/// </summary>
		string Photo(string relPath, int w, int h, int orientation = 0)
		{
			string file = Path.Combine(m_Dir, relPath);
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			return TestCatalog.Jpeg(file, w, h, orientation, null);
		}

		// file name -> folder of every photo in the catalogue
		Hashtable Catalogue()
		{
			// Keyed by file name alone, so a later row with the same name would overwrite an
			// earlier one; the tests give every photo a distinct name.
			Hashtable rc = new Hashtable();
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			var r = db.OpenSql("SELECT PhotoFilename, PhotoPath FROM GetPhotos");
			while (r.Read())
				rc[r.GetString(0)] = r.GetString(1);
			db.Close();
			return rc;
		}

		/// <summary>
		/// Uses its own connection per import and asserts a nonzero ID, so a failed import stops
		/// the test here instead of in a later check.
		/// </summary>
		int Import(string file)
		{
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			int id = SharedFunctions.ImportSingleFile(db, file, m_cfg);
			db.Close();
			Assert.NotEqual(0, id);
			return id;
		}

		[Fact]
		public void ImportProgressImportsSubfoldersAndOnlyPhotoExtensions()
		{
			// One photo two folders down with an upper-case extension and a text file beside them:
			// both photos must be found and the text file skipped.
			Photo("src/a.jpg", 40, 30);
			Photo("src/sub/deeper/b.JPG", 40, 30);
			File.WriteAllText(Path.Combine(m_Dir, "src/sub/notes.txt"), "no photo");

			ImportProgressDlg dlg = new ImportProgressDlg();
			dlg.SetCfg(m_cfg);
			dlg.ImportFromPath = Path.Combine(m_Dir, "src");
			// Without copying, photos are catalogued where they lie, which is the folder checked
			// for b.JPG below.
			dlg.CopyFiles = false;
			// The checks that follow rely on ImportFiles having finished when this call returns.
			Call(dlg, "ImportFiles");

			Hashtable cat = Catalogue();
			Assert.Equal(2, cat.Count);
			Assert.Equal(Path.Combine(m_Dir, "src", "sub", "deeper"), cat["b.JPG"]);
			Assert.StartsWith("2 photos imported, 0 failed", ((Label)Field(dlg, "label_result")).Text);
			// After an import the Cancel button reads Close.
			Assert.Equal("Close", ((Button)Field(dlg, "button_cancel")).Text);
		}

		[Fact]
		public void ImportProgressCopiesFirstWithoutOverwriting()
		{
			Photo("card/a.jpg", 40, 30);
			Photo("card/dcim/b.jpg", 40, 30);
			string dest = Path.Combine(m_Dir, "imported");
			Directory.CreateDirectory(dest);
			// A file already named b.jpg in the import folder, with text content, is the one that
			// must survive untouched.
			File.WriteAllText(Path.Combine(dest, "b.jpg"), "kept");
			// ImageImportPath is the folder the copies go to.
			m_cfg.UpdateValue("ImageImportPath", dest);

			ImportProgressDlg dlg = new ImportProgressDlg();
			dlg.SetCfg(m_cfg);
			dlg.ImportFromPath = Path.Combine(m_Dir, "card");
			dlg.CopyFiles = true;
			Call(dlg, "ImportFiles");

			Assert.True(File.Exists(Path.Combine(dest, "a.jpg")));
			Assert.Equal("kept", File.ReadAllText(Path.Combine(dest, "b.jpg")));
			Hashtable cat = Catalogue();
			// only the copy is in the catalogue; the existing file was neither replaced nor imported
			Assert.Single(cat.Keys);
			Assert.Equal(dest, cat["a.jpg"]);
			// The result text counts the skipped file separately from imports and failures.
			Assert.Contains("1 already in the import folder", ((Label)Field(dlg, "label_result")).Text);
		}

		[Fact]
		public void ExportWritesChosenFormatAndSize()
		{
			ArrayList ids = new ArrayList();
			// Stored 200x100; with resize to 50 the long side becomes 50, giving 50x25.
			ids.Add(Import(Photo("photos/wide.jpg", 200, 100)));
			// EXIF orientation 6: stored lying on its side, exported upright
			ids.Add(Import(Photo("photos/turned.jpg", 200, 100, 6)));
			string outDir = Path.Combine(m_Dir, "out");
			Directory.CreateDirectory(outDir);

			ExportDlg dlg = new ExportDlg();
			dlg.SetCfg(m_cfg);
			dlg.SelectedItemIDs = ids;
			// The Load handler fills the dialog's controls first; without it the format choice set
			// below would have nothing to select.
			Click(dlg, "ExportDlg_Load");
			((TextBox)Field(dlg, "textBox_destpath")).Text = outDir;
			((ComboBox)Field(dlg, "comboBox_format")).SelectedIndex = 1;
			((CheckBox)Field(dlg, "checkBox_resize")).Checked = true;
			((NumericUpDown)Field(dlg, "numericUpDown_size")).Value = 50;
			// Format index 1 writes PNG; the turned photo is upright 100x200 and scaled to 25x50.
			Click(dlg, "button_export_Click");

			using (Image wide = Image.FromFile(Path.Combine(outDir, "wide.png")))
			{
				Assert.Equal(ImageFormat.Png, wide.RawFormat);
				Assert.Equal(new Size(50, 25), wide.Size);
			}
			using (Image turned = Image.FromFile(Path.Combine(outDir, "turned.png")))
				Assert.Equal(new Size(25, 50), turned.Size);
			Assert.Equal(DialogResult.OK, dlg.DialogResult);
			// the choices are remembered
			Assert.Equal(1, m_cfg.GetInt("ExportFormat", 0));
			Assert.Equal(50, m_cfg.GetInt("ExportSize", 0));

			// JPEG without resizing keeps the size; a file that can't be written is reported
			Directory.CreateDirectory(Path.Combine(outDir, "wide.jpg"));
			((ComboBox)Field(dlg, "comboBox_format")).SelectedIndex = 0;
			((CheckBox)Field(dlg, "checkBox_resize")).Checked = false;
			// A folder named wide.jpg blocks that file: the error is answered with OK, and
			// turned.jpg is still written afterwards, so one failure does not stop the rest.
			Assert.Equal(new ArrayList { "Export Error" }, TestCatalog.Answer(DialogResult.OK, () => Click(dlg, "button_export_Click")));
			using (Image turned = Image.FromFile(Path.Combine(outDir, "turned.jpg")))
			{
				Assert.Equal(ImageFormat.Jpeg, turned.RawFormat);
				// Index 0 writes JPEG; without resizing only the EXIF turn applies, so 200x100
				// stored becomes 100x200.
				Assert.Equal(new Size(100, 200), turned.Size);
			}
		}

		[Fact]
		public void SyncFolderFindsAndAppliesBothLists()
		{
			// Four cases: kept stays, gone lies under the folder but is deleted, outside is
			// deleted but lies elsewhere, and new.jpg exists but was never imported; readme.txt
			// must be ignored.
			Import(Photo("folder/kept.jpg", 40, 30));
			string gone = Photo("folder/sub/gone.jpg", 40, 30);
			Import(gone);
			File.Delete(gone);
			string outside = Photo("other/outside.jpg", 40, 30);
			Import(outside);
			File.Delete(outside);
			string added = Photo("folder/sub/new.jpg", 40, 30);
			File.WriteAllText(Path.Combine(m_Dir, "folder/readme.txt"), "no photo");

			SyncFolderDbDlg dlg = new SyncFolderDbDlg();
			dlg.SetCfg(m_cfg);
			((TextBox)Field(dlg, "textBox_folder")).Text = Path.Combine(m_Dir, "folder");
			// Fills listBox_new and listBox_missing with full paths; the text-file and outside
			// cases must appear in neither.
			Call(dlg, "ScanFolder");

			ListBox news = (ListBox)Field(dlg, "listBox_new");
			ListBox missing = (ListBox)Field(dlg, "listBox_missing");
			Assert.Equal(new object[] { added }, new ArrayList(news.Items).ToArray());
			Assert.Equal(new object[] { gone }, new ArrayList(missing.Items).ToArray());
			Assert.True(((Button)Field(dlg, "button_sync")).Enabled);

			// Sync imports the new list and drops the missing list from the catalogue.
			Click(dlg, "button_sync_Click");
			Assert.Equal(DialogResult.OK, dlg.DialogResult);
			Hashtable cat = Catalogue();
			Assert.True(cat.ContainsKey("kept.jpg"));
			Assert.True(cat.ContainsKey("new.jpg"));
			Assert.False(cat.ContainsKey("gone.jpg"));
			// a missing photo outside the folder is not touched
			Assert.True(cat.ContainsKey("outside.jpg"));
		}

		[Fact]
		public void OptionsStoreFieldsOnOkOnly()
		{
			// Secondary editors are stored as a count plus numbered name and file keys starting at
			// 0.
			m_cfg.UpdateValue("UserEditor", "old.exe");
			m_cfg.UpdateValue("SecEditorCount", 1);
			m_cfg.UpdateValue("SecEditorname0", "Viewer");
			m_cfg.UpdateValue("SecEditorFilename0", "viewer.exe");

			OptionsDlg dlg = new OptionsDlg();
			dlg.SetCfg(m_cfg);
			Click(dlg, "OptionsDlg_Load");
			// The editor list shows the file name in subitem 1.
			Assert.Equal(3, dlg.tabControl1.TabCount);
			Assert.Equal("old.exe", ((TextBox)Field(dlg, "textBox_editor")).Text);
			ListView editors = (ListView)Field(dlg, "listView1");
			Assert.Equal("viewer.exe", editors.Items[0].SubItems[1].Text);

			((TextBox)Field(dlg, "textBox_editor")).Text = "new.exe";
			((TextBox)Field(dlg, "textBox_importfrom")).Text = "/media/card";
			((TextBox)Field(dlg, "textBox_editedfolder")).Text = m_Dir;
			((RadioButton)Field(dlg, "radioButton_psd")).Checked = true;
			((RadioButton)Field(dlg, "radioButton_tiff")).Checked = false;
			((TextBox)Field(dlg, "textBox_secname")).Text = "Painter";
			((TextBox)Field(dlg, "textBox_secfile")).Text = "paint.exe";
			// Painter is appended and Viewer, item 0, removed; after OK the count stays 1 and
			// Painter must be renumbered to index 0.
			Click(dlg, "button_add_Click");
			editors.Items[0].Selected = true;
			Click(dlg, "button_remove_Click");
			// nothing is stored before OK
			Assert.Equal("old.exe", m_cfg.GetString("UserEditor", ""));
			// ImageImportFromPath was never set, so it still reads the default "".
			Assert.Equal("", m_cfg.GetString("ImageImportFromPath", ""));

			// Only OK writes the fields; checking the PSD radio stores CopyAndEditFiletypeTiff as
			// false.
			Click(dlg, "button_ok_Click");
			Assert.Equal(DialogResult.OK, dlg.DialogResult);
			Assert.Equal("new.exe", m_cfg.GetString("UserEditor", ""));
			Assert.Equal("/media/card", m_cfg.GetString("ImageImportFromPath", ""));
			Assert.Equal(m_Dir, m_cfg.GetString("EditedFilesFolder", ""));
			Assert.False(m_cfg.GetBool("CopyAndEditFiletypeTiff", true));
			Assert.True(m_cfg.GetBool("CopyAndEditFolderOriginal", false));
			Assert.Equal(1, m_cfg.GetInt("SecEditorCount", 0));
			Assert.Equal("Painter", m_cfg.GetString("SecEditorname0"));
			Assert.Equal("paint.exe", m_cfg.GetString("SecEditorFilename0"));
		}

		// Shown as Tools > Options shows it: OK with a missing edited-files folder shows the error
		// and keeps the dialog open with its entries; a valid OK then closes and stores them.
		[Fact]
		public void OptionsStayOpenAfterMissingEditedFolder()
		{
			// ShowDialog blocks in its own message loop, so the dialog is worked from WinForms
			// timers, whose ticks run on this thread inside that loop.
			OptionsDlg dlg = new OptionsDlg();
			dlg.SetCfg(m_cfg);
			TextBox folder = (TextBox)Field(dlg, "textBox_editedfolder");
			Button ok = (Button)Field(dlg, "button_ok");
			bool openAfterError = false;
			int step = 0;
			// One timer answers the error message, the other works the dialog.
			Timer t = new Timer(), answer = new Timer();
			// Both timers tick every 100 ms.
			t.Interval = answer.Interval = 100;
			// Closes every modal form other than the options dialog, which here is the error
			// message; OpenForms is copied first because closing a form changes the collection
			// while it is enumerated.
			answer.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f != dlg && f.Modal)
						f.Close();
			};
			t.Tick += delegate
			{
				// The first tick enters a folder that does not exist and clicks OK; every later
				// tick records the state and clicks OK with a valid folder.
				if (step++ == 0)
				{
					folder.Text = Path.Combine(m_Dir, "missing");
					ok.PerformClick();
				}
				else
				{
					// True only if the dialog is still showing, kept the bad entry and stored
					// nothing.
					openAfterError = dlg.Visible && folder.Text == Path.Combine(m_Dir, "missing") && m_cfg.GetString("EditedFilesFolder", "") == "";
					folder.Text = m_Dir;
					ok.PerformClick();
				}
			};
			answer.Start();
			t.Start();
			// Returns once an OK succeeds and closes the dialog; the tick handlers all run inside
			// this call.
			DialogResult rc = dlg.ShowDialog();
			// Disposing stops both timers so they cannot tick into later tests.
			t.Dispose();
			answer.Dispose();
			Assert.True(openAfterError);
			Assert.Equal(DialogResult.OK, rc);
			Assert.Equal(m_Dir, m_cfg.GetString("EditedFilesFolder", ""));
		}
	}
}
