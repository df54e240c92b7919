/*
 * Checks Mainwin's start-up, filters and sorting, saved window state, editor launching, Copy and
 * Edit, and the edited-files folder watcher, on a catalogue MainwinHost prepares with one 80x40
 * photo. Its name "a b.jpg" holds a space, so passing it to an outside editor checks that it
 * arrives as one argument. Editors are shell scripts made executable with chmod that write their
 * argument to a file, which the tests poll for.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using LanleTor;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	// Mainwin on a catalogue holding one photo, whose name has a space.
	[Collection("TrialRecord")]
	public class MainwinTests : MainwinHost
	{
		public MainwinTests() : base(80, 40, "a b.jpg") { }

		/// <summary>
		/// Setting SelectedIndex fires the combo's own handler, as a user's choice does.
		/// </summary>
		static void Choose(Mainwin w, string combo, int index)
		{
			((ToolStripComboBox)Entry(w, combo)).SelectedIndex = index;
		}

		[Fact]
		public void Start_BuildsItems_DetailsToggle_FilterAndSortRequery()
		{
			using (Mainwin w = Start())
			{
				DotNetBarManager m = Field<DotNetBarManager>(w, "dotNetBarManager1");
				// Each name must exist among the built items; the name is the failure message.
				foreach (string n in ("item_391 item_392 item_1093 item_1229 item_1230 item_393 item_479 item_480 item_481 item_645 item_646 item_647 " +
					"item_648 item_722 item_723 item_643 item_644 item_735 item_726 item_725 item_724 item_plugins item_736 item_737 item_738 item_1313 " +
					"item_1314 item_1315 item_1316 item_1317 item_1318 item_3072 item_3073 item_3074 item_922 item_987 item_1800 item_856 item_157 " +
					"item_903 item_914 item_925 item_1365 item_1376 item_1387 item_1398 item_1409 item_1420 item_1431 item_1442 item_1453").Split(' '))
					Assert.True(m.GetItem(n, true) != null, n);
				// The zoom bar is hosted inside a container item.
				Assert.Same(Field<ZoomBar>(w, "zoomBar1"), ((ControlContainerItem)m.GetItem("item_3073")).Control);
				Assert.Equal("1", Field<TreeView>(w, "treeView1").Nodes[0].Tag.ToString());
				Assert.Equal("Currently showing 1 photos", m.GetItem("item_157").Text);

				ButtonItem details = (ButtonItem)m.GetItem("item_922");
				PhotoThumbnailView view = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				// Details start on; the entry turns off both the check and the view's details.
				Assert.True(details.Checked && view.ShowDetails);
				Entry(w, "item_922").PerformClick();
				Assert.False(details.Checked || view.ShowDetails);

				// At least rating 1: the photo (rating 0) drops out.
				Assert.False(m.GetItem("item_1800").Enabled);
				// Index 1 of item_987 enables item_1800; index 0 disables it and the count returns
				// to 1.
				Choose(w, "item_987", 1);
				Assert.True(m.GetItem("item_1800").Enabled);
				Choose(w, "item_1800", 1);
				Assert.Equal("Currently showing 0 photos", m.GetItem("item_157").Text);
				Choose(w, "item_987", 0);
				Assert.False(m.GetItem("item_1800").Enabled);
				Assert.Equal("Currently showing 1 photos", m.GetItem("item_157").Text);

				// Cleared, so the text below proves the sort choice requeried.
				m.GetItem("item_157").Text = "";
				Choose(w, "item_856", 6);
				Assert.Equal("Currently showing 1 photos", m.GetItem("item_157").Text);

				// A catalogue that is gone: the requery shows its error.
				Field<ConfigManager>(w, "m_cfg").UpdateValue("CurrentCatalog", Path.Combine(m_Dir, "gone.nsp"));
				Assert.Equal(new ArrayList { "Catalog Error" }, TestCatalog.Answer(DialogResult.OK, () => Entry(w, "item_735").PerformClick()));
			}
		}

		[Fact]
		public void Closing_SavesWindowState_NextStartRestoresIt()
		{
			// Not disposed with using, because Close saves the state checked below.
			Mainwin w = Start();
			Field<ZoomBar>(w, "zoomBar1").TickPosition = 50;
			Entry(w, "item_922").PerformClick();
			w.Bounds = new Rectangle(30, 40, 820, 640);
			w.Close();
			// Tick 50 is stored as ZoomFactor 80 and restored as tick 50 on the next start.
			Assert.Equal(80, Settings().GetInt("ZoomFactor", 0));

			using (Mainwin w2 = Start())
			{
				Assert.Equal(50, Field<ZoomBar>(w2, "zoomBar1").TickPosition);
				Assert.False(Field<PhotoThumbnailView>(w2, "photoThumbnailView1").ShowDetails);
				Assert.Equal(new Size(820, 640), w2.Size);
			}
		}

		// The editor, an outside program, gets the photo's stored folder and name as one path.
		[Fact]
		public void EditWithMyEditor_GetsThePhotoFile()
		{
			using (Mainwin w = Start())
			{
				// Selected as a click on it selects it.
				PhotoThumbnailView view = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				// OnSelectionChanged is raised by hand so the window updates which entries it
				// enables.
				Assert.True(view.SetSelectionSinglePhoto(m_IDs[0]));
				typeof(PhotoThumbnailView).GetMethod("OnSelectionChanged", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { new SelectionChangedEventArgs() });
				string editor = Path.Combine(m_Dir, "editor.sh"), edited = Path.Combine(m_Dir, "edited.jpg");
				// The copy only exists if the full path, space included, reached the script as one
				// argument.
				File.WriteAllText(editor, "#!/bin/sh\ncp \"$1\" \"" + edited + "\"\n");
				Process.Start("chmod", "+x " + editor).WaitForExit();
				Field<ConfigManager>(w, "m_cfg").UpdateValue("UserEditor", editor);
				Entry(w, "item_647").PerformClick();
				for (int i = 0; i < 50 && !File.Exists(edited); i++)
					Thread.Sleep(100);
				Assert.True(File.Exists(edited));
			}
		}

		// Copy and Edit: a TIFF copy beside the photo, linked to it, opened in the editor; an editor
		// that can't start is reported and the edited-files watcher is on again.
		[Fact]
		public void CopyAndEdit_LinksTheCopyAndOpensIt()
		{
			using (Mainwin w = Start())
			{
				PhotoThumbnailView view = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				Select(view, m_IDs[0]);
				string editor = Path.Combine(m_Dir, "editor.sh"), got = Path.Combine(m_Dir, "got.txt");
				File.WriteAllText(editor, "#!/bin/sh\necho \"$1\" > \"" + got + "\"\n");
				Process.Start("chmod", "+x " + editor).WaitForExit();
				ConfigManager cfg = Field<ConfigManager>(w, "m_cfg");
				cfg.UpdateValue("UserEditor", editor);
				Entry(w, "item_648").PerformClick();
				for (int i = 0; i < 50 && !File.Exists(got); i++)
					Thread.Sleep(100);
				// The copy is a TIFF beside the photo named with _1, and it is imported, so the
				// view shows 2.
				Assert.Equal(Path.Combine(m_Dir, "a b_1.tif") + "\n", File.ReadAllText(got));
				Assert.Equal(2, view.CurrentPhotoCount);

				Select(view, m_IDs[0]);
				// An editor that does not exist must report "Edit Error" and turn the watcher back
				// on.
				cfg.UpdateValue("UserEditor", Path.Combine(m_Dir, "none"));
				Assert.Equal(new ArrayList { "Edit Error" }, TestCatalog.Answer(DialogResult.OK, () => Entry(w, "item_648").PerformClick()));
				Assert.True(Field<FileSystemWatcher>(w, "m_FileEditedPathWatcher").EnableRaisingEvents);
			}
		}

		// A new photo in the edited-files folder offers itself for import, on the window's thread.
		[Fact]
		public void NewFileInEditedFolder_OffersImport()
		{
			string edited = Path.Combine(m_Dir, "edited");
			Directory.CreateDirectory(edited);
			// Set before Start so the window watches this folder.
			Settings().UpdateValue("EditedFilesFolder", edited);
			using (Mainwin w = Start())
			{
				PhotoThumbnailView view = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				// DoEvents pumps messages so the watcher's notice reaches the window's thread; up
				// to 100 x 50 ms.
				ArrayList asked = TestCatalog.Answer(DialogResult.Yes, delegate
				{
					TestCatalog.Jpeg(Path.Combine(edited, "new.jpg"), 40, 30, 0, null);
					for (int i = 0; i < 100 && view.CurrentPhotoCount < 2; i++)
					{
						Application.DoEvents();
						Thread.Sleep(50);
					}
				});
				// Exactly one question, titled "Import", answered with Yes.
				Assert.Equal(new ArrayList { "Import" }, asked);
				Assert.Equal(2, view.CurrentPhotoCount);
			}
		}
	}
}
