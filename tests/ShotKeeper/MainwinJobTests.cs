/*
 * Drives Mainwin's jobs end to end on a catalogue MainwinHost prepares with two 64x32 photos,
 * red.jpg and blue.jpg, whose IDs are in m_IDs. Each test starts a window, acts through the
 * entries the bar manager built, the thumbnail view's key handler, the category tree and the
 * search panel, then checks the catalogue with direct SQL or the view's photo list. Modal dialogs
 * opened by a job are answered by a WinForms timer that ticks inside the dialog's message loop.
 * The "TrialRecord" collection puts these tests with MainwinTests so xUnit never runs them in
 * parallel.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using LanleTor;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	// The main window's jobs through its menu and bar items, keys, tree and panels, on a catalogue
	// holding two photos.
	[Collection("TrialRecord")]
	public class MainwinJobTests : MainwinHost
	{
		/// <summary>
		/// Photo size 64x32, then the file names, in the order of m_IDs.
		/// </summary>
		public MainwinJobTests() : base(64, 32, "red.jpg", "blue.jpg") { }

		/// <summary>
		/// First column of the first row, or null when the query returns none; uses its own
		/// connection each time.
		/// </summary>
		static object Scalar(string sql)
		{
			DBUtils db = new DBUtils(Settings());
			db.Connect();
			var r = db.OpenSql(sql);
			object v = r.Read() ? r[0] : null;
			db.Close();
			return v;
		}

		// The entry shown for a bar or navigation button (built before its name was set).
		static ToolStripItem Shown(Mainwin w, string item)
		{
			// Clicking m_Ts reaches the entry a user actually clicks, so its own handlers run.
			return Field<ToolStripItem>(Field<BaseItem>(w, item), "m_Ts");
		}

		// A click on an entry the program has enabled.
		static void Click(ToolStripItem i)
		{
			// PerformClick does nothing on a disabled ToolStripItem, so without this a disabled
			// entry would pass silently.
			Assert.True(i.Enabled);
			i.PerformClick();
		}

		static int Int(string sql)
		{
			// Convert.ToInt32(null) is 0, so a query with no row reads as 0.
			return Convert.ToInt32(Scalar(sql));
		}

		// Answers the next modal dialog of type T with answer, while action runs.
		static void Answer<T>(Action<T> answer, Action action) where T : Form
		{
			// Ticks run inside the dialog's modal loop; the timer stops before answering so the
			// answer is given once.
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f is T && f.Modal)
					{
						t.Stop();
						answer((T)f);
					}
			};
			t.Start();
			// Blocks while the dialog is open; if no T ever appears, it returns and the timer is
			// disposed unused.
			action();
			t.Dispose();
		}

		[Fact]
		public void RatingKeys_RateTheSelection()
		{
			using (Mainwin w = Start())
			{
				PhotoThumbnailView v = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				// 4 rates both photos; then only blue gets 5 from the keypad, and 6 must leave it
				// at 5.
				Select(v, m_IDs);
				Call(v, "OnKeyUp", new KeyEventArgs(Keys.D4));
				Select(v, m_IDs[1]);
				Call(v, "OnKeyUp", new KeyEventArgs(Keys.NumPad5));
				Call(v, "OnKeyUp", new KeyEventArgs(Keys.D6));
				Assert.Equal(4, Int("SELECT Rating FROM GetPhotos WHERE ID = " + m_IDs[0]));
				Assert.Equal(5, Int("SELECT Rating FROM GetPhotos WHERE ID = " + m_IDs[1]));
			}
		}

		// A new category from the Add button and its dialog; top-level unless answered otherwise.
		static TreeNode NewCategory(Mainwin w, string name, bool sub)
		{
			// checkBox1 checked makes a top-level category, so it is cleared for a subcategory.
			Answer<NewCategory>(d => { d.textBox1.Text = name; d.checkBox1.Checked = !sub; d.AcceptButton.PerformClick(); },
				() => Click(Shown(w, "item_2732")));
			TreeView tree = Field<TreeView>(w, "treeView1");
			// A subcategory is appended under the selected node; a top-level one is the last root.
			return sub ? tree.SelectedNode.LastNode : tree.Nodes[tree.Nodes.Count - 1];
		}

		[Fact]
		public void Categories_NewAssignFilterRemove_TreeSaved()
		{
			// Not disposed with using, because the Close at the end saves the tree and the test
			// checks that.
			Mainwin w = Start();
			TreeView tree = Field<TreeView>(w, "treeView1");
			PhotoThumbnailView v = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
			TreeNode top = NewCategory(w, "Trips", false);
			tree.SelectedNode = top;
			TreeNode sub = NewCategory(w, "Alps", true);
			Assert.Equal("Alps", sub.Text);
			// Its parent now has a child and cannot be deleted.
			Assert.False(Shown(w, "item_2733").Enabled);
			Assert.Same(top, sub.Parent);
			int id = Convert.ToInt32(sub.Tag);
			// The stored parent is the top node's ID.
			Assert.Equal(Convert.ToInt32(top.Tag), Int("SELECT CategoryParent FROM GetCategories WHERE ID = " + id));

			tree.SelectedNode = sub;
			Select(v, m_IDs[1]);
			// Assigns the selected photo to the selected category; item_644 below removes it
			// again.
			Click(Entry(w, "item_643"));
			Assert.Equal(1, Int("SELECT COUNT(*) FROM GetCategoryBindings WHERE CategoryID = " + id + " AND PhotoID = " + m_IDs[1]));
			// Checking the node filters the view to that category, so after the removal it shows
			// nothing.
			sub.Checked = true;
			Assert.Equal(new ArrayList { m_IDs[1] }, v.PhotoIDsList);
			Select(v, m_IDs[1]);
			Click(Entry(w, "item_644"));
			Assert.Equal(0, Int("SELECT COUNT(*) FROM GetCategoryBindings WHERE CategoryID = " + id));
			Assert.Equal(0, v.CurrentPhotoCount);

			// Moved to the top level before closing: saved with the new parent, after the old one.
			sub.Remove();
			tree.Nodes.Add(sub);
			w.Close();
			Assert.Equal(0, Int("SELECT CategoryParent FROM GetCategories WHERE ID = " + id));
			Assert.True(Int("SELECT SortOrder FROM GetCategories WHERE ID = " + id) > Int("SELECT SortOrder FROM GetCategories WHERE ID = " + top.Tag));
		}

		// Red is rated 3 and in A and B, blue is in A only.
		[Fact]
		public void TwoCheckedCategories_RatingFilterAndSearchInAll()
		{
			DBUtils db = new DBUtils(Settings());
			db.Connect();
			// InsertSql returns the new category's ID.
			int a = db.InsertSql("INSERT INTO GetCategories (CategoryName, CategoryParent, Expanded) VALUES ('A', 0, 0)");
			int b = db.InsertSql("INSERT INTO GetCategories (CategoryName, CategoryParent, Expanded) VALUES ('B', 0, 0)");
			db.ExecuteSql("INSERT INTO GetCategoryBindings (CategoryID, PhotoID) VALUES (" + a + ", " + m_IDs[0] + "), (" + b + ", " + m_IDs[0] + "), (" + a + ", " + m_IDs[1] + ")");
			SharedFunctions.UpdatePhotoRating(db, m_IDs[0], 3);
			db.Close();
			using (Mainwin w = Start())
			{
				PhotoThumbnailView v = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				foreach (TreeNode n in Field<TreeView>(w, "treeView1").Nodes)
					n.Checked = n.Text == "A" || n.Text == "B";
				Assert.Equal(2, v.CurrentPhotoCount);
				((ToolStripComboBox)Entry(w, "item_987")).SelectedIndex = 1;
				((ToolStripComboBox)Entry(w, "item_1800")).SelectedIndex = 3;
				Assert.Equal(new ArrayList { m_IDs[0] }, v.PhotoIDsList);

				((ToolStripComboBox)Entry(w, "item_987")).SelectedIndex = 0;
				// With radioButton2, only red, the photo in both A and B, is expected, though both
				// names contain .jpg.
				Field<RadioButton>(w, "radioButton2").Checked = true;
				Shown(w, "buttonItem3").PerformClick();
				Field<TextBox>(w, "textBox1").Text = ".jpg";
				Field<Button>(w, "button4").PerformClick();
				Assert.Equal(new ArrayList { m_IDs[0] }, v.PhotoIDsList);
			}
		}

		// Edit With, for the secondary editors, is enabled whenever one photo is selected.
		[Fact]
		public void EditWith_EnabledForOnePhoto()
		{
			// One secondary editor, so Edit With has an entry.
			Settings().UpdateValue("SecEditorCount", 1);
			Settings().UpdateValue("SecEditorname0", "Viewer");
			using (Mainwin w = Start())
			{
				PhotoThumbnailView v = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				// The true argument searches sub-items as well.
				BaseItem editWith = Field<DotNetBarManager>(w, "dotNetBarManager1").GetItem("item_1431", true);
				Select(v, m_IDs);
				Assert.False(editWith.Enabled);
				Select(v, m_IDs[0]);
				Assert.True(editWith.Enabled);
			}
		}

		[Fact]
		public void SearchByFileName_ThenClear()
		{
			using (Mainwin w = Start())
			{
				PhotoThumbnailView v = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				Shown(w, "buttonItem3").PerformClick();
				// "blu" matches only blue.jpg; button5 clears the text and shows both photos
				// again.
				Field<TextBox>(w, "textBox1").Text = "blu";
				Field<Button>(w, "button4").PerformClick();
				Assert.Equal(new ArrayList { m_IDs[1] }, v.PhotoIDsList);
				Field<Button>(w, "button5").PerformClick();
				Assert.Equal(2, v.CurrentPhotoCount);
				Assert.Equal("", Field<TextBox>(w, "textBox1").Text);
			}
		}

		[Fact]
		public void ConnectSelection_ListedThenRemoved()
		{
			using (Mainwin w = Start())
			{
				PhotoThumbnailView v = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				PhotoListbox list = Field<PhotoListbox>(w, "photoListbox1");
				Shown(w, "buttonItem2").PerformClick();
				Select(v, m_IDs);
				Click(Shown(w, "item_2921"));
				// Connected again: each photo keeps its one row.
				Click(Shown(w, "item_2921"));
				// Connecting the same pair twice still leaves two rows in their group.
				Assert.Equal(2, Int("SELECT COUNT(*) FROM PhotoLinkGroups WHERE GroupID = (SELECT GroupID FROM PhotoLinkGroups WHERE PhotoID = " + m_IDs[0] + ")"));
				Select(v, m_IDs[0]);
				Assert.Equal(2, list.Items.Count);

				// A double-click on the connected photo selects it for the photo actions.
				list.SelectedIndex = 1;
				Assert.Equal(m_IDs[1], list.SelectedPid);
				Call(list, "OnDoubleClick", EventArgs.Empty);
				string editor = Path.Combine(m_Dir, "editor.sh"), edited = Path.Combine(m_Dir, "edited.txt");
				// The script writes its first argument to a file; the loop below waits up to 5 s
				// (50 x 100 ms) for the separate process.
				File.WriteAllText(editor, "#!/bin/sh\necho \"$1\" > \"" + edited + "\"\n");
				Process.Start("chmod", "+x " + editor).WaitForExit();
				Field<ConfigManager>(w, "m_cfg").UpdateValue("UserEditor", editor);
				Click(Entry(w, "item_647"));
				for (int i = 0; i < 50 && !File.Exists(edited); i++)
					System.Threading.Thread.Sleep(100);
				Assert.EndsWith("blue.jpg\n", File.ReadAllText(edited));
				list.SelectedIndex = 1;
				// Removing blue leaves no group rows at all, not a one-photo group.
				Click(Shown(w, "item_2922"));
				Assert.Equal(0, Int("SELECT COUNT(*) FROM PhotoLinkGroups"));
				Assert.Equal(0, list.Items.Count);
			}
		}

		static Size Thumbnail(int id)
		{
			// The thumbnail bytes are decoded from memory to read their size.
			using (Image i = Image.FromStream(new MemoryStream((byte[])Scalar("SELECT ThumbnailData FROM GetThumbnailData WHERE PhotoID = " + id))))
				return i.Size;
		}

		[Fact]
		public void RotateRight_TurnsTheFileAndItsThumbnail()
		{
			using (Mainwin w = Start())
			{
				Size thumb = Thumbnail(m_IDs[0]);
				Select(Field<PhotoThumbnailView>(w, "photoThumbnailView1"), m_IDs[0]);
				// Rotate right: the 64x32 file becomes 32x64 and the thumbnail's sides swap.
				Click(Entry(w, "item_722"));
				using (Image i = Image.FromFile(Path.Combine(m_Dir, "red.jpg")))
					Assert.Equal(new Size(32, 64), i.Size);
				Assert.Equal(new Size(thumb.Height, thumb.Width), Thumbnail(m_IDs[0]));
			}
		}
	}
}
