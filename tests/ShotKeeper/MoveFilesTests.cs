using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using RalriNor;
using Xunit;

namespace ShotKeeper.Tests
{
	public class MoveFilesTests
	{
		static object Field(object o, string name)
		{
			return o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static TreeNode Find(TreeNodeCollection nodes, string text)
		{
			foreach (TreeNode n in nodes)
			{
				if (n.Text.TrimStart('\\', '/').StartsWith(text))
					return n;
				TreeNode f = Find(n.Nodes, text);
				if (f != null)
					return f;
			}
			return null;
		}

		readonly string m_Dir = Path.Combine(Path.GetTempPath(), "skmove_" + Guid.NewGuid().ToString("N"));
		readonly ConfigManager m_cfg;

		public MoveFilesTests()
		{
			Directory.CreateDirectory(Path.Combine(m_Dir, "dest"));
			m_cfg = new ConfigManager(Path.Combine(m_Dir, "settings.xml"));
			m_cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(m_Dir));
		}

		int Import(params string[] folders)
		{
			Directory.CreateDirectory(Path.Combine(m_Dir, Path.Combine(folders)));
			string photo = TestCatalog.Jpeg(Path.Combine(m_Dir, Path.Combine(folders), "p.jpg"), 40, 30, 0, null);
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			int id = SharedFunctions.ImportSingleFile(db, photo, m_cfg);
			db.Close();
			return id;
		}

		MoveFilesDlg Dialog()
		{
			MoveFilesDlg dlg = new MoveFilesDlg();
			dlg.SetCfg(m_cfg);
			dlg.GetType().GetMethod("UpdateTreeView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, null);
			((TextBox)Field(dlg, "textBox_destpath")).Text = Path.Combine(m_Dir, "dest");
			return dlg;
		}

		static void Move(MoveFilesDlg dlg)
		{
			dlg.GetType().GetMethod("button_move_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { null, EventArgs.Empty });
		}

		// A checked folder that holds no photos itself (a parent the tree builds) moves with its
		// subfolder, and the catalogue gets the new folder as the system writes it. A sibling whose
		// name starts with the same letters gets its own branch.
		[Fact]
		public void MovedFolderGetsPlainPathInCatalogue()
		{
			int id = Import("outer", "inner");
			Import("outer2", "deep");

			MoveFilesDlg dlg = Dialog();
			TreeView tree = (TreeView)Field(dlg, "treeView1");
			Find(tree.Nodes, "outer").Checked = true;
			Find(tree.Nodes, "inner").Checked = true;
			Assert.Equal("outer2", Find(tree.Nodes, "deep").Parent.Text.TrimStart('\\', '/'));
			Move(dlg);

			string moved = Path.Combine(m_Dir, "dest", "outer", "inner");
			Assert.True(File.Exists(Path.Combine(moved, "p.jpg")));
			Assert.Equal(Path.Combine(moved, "p.jpg"), SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, id));
		}

		// A file that can't be moved keeps its folder in the catalogue, and the error is shown; so
		// is a catalogue that can't be read.
		[Fact]
		public void MoveAndTreeErrorsAreShown_AFailedMoveKeepsTheFolder()
		{
			int id = Import("src");
			Directory.CreateDirectory(Path.Combine(m_Dir, "dest", "src", "p.jpg"));
			MoveFilesDlg dlg = Dialog();
			Find(((TreeView)Field(dlg, "treeView1")).Nodes, "src").Checked = true;
			Assert.Equal(new ArrayList { "Move Files Error" }, TestCatalog.Answer(DialogResult.OK, () => Move(dlg)));
			Assert.Equal(Path.Combine(m_Dir, "src", "p.jpg"), SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, id));

			m_cfg.UpdateValue("CurrentCatalog", Path.Combine(m_Dir, "none.nsp"));
			Assert.Equal(new ArrayList { "Move Files Error" }, TestCatalog.Answer(DialogResult.OK, () => Dialog()));
		}
	}
}
