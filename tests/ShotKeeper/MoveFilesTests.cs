using System;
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

		// A checked folder that holds no photos itself (a parent the tree builds) moves with its
		// subfolder, and the catalogue gets the new folder as the system writes it.
		[Fact]
		public void MovedFolderGetsPlainPathInCatalogue()
		{
			string dir = Path.Combine(Path.GetTempPath(), "skmove_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(dir, "outer", "inner"));
			Directory.CreateDirectory(Path.Combine(dir, "dest"));
			ConfigManager cfg = new ConfigManager(Path.Combine(dir, "settings.xml"));
			cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(dir));
			string photo = TestCatalog.Jpeg(Path.Combine(dir, "outer", "inner", "p.jpg"), 40, 30, 0, null);
			DBUtils db = new DBUtils(cfg);
			db.Connect();
			int id = SharedFunctions.ImportSingleFile(db, photo, cfg);
			db.Close();

			MoveFilesDlg dlg = new MoveFilesDlg();
			dlg.SetCfg(cfg);
			dlg.GetType().GetMethod("UpdateTreeView", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, null);
			TreeView tree = (TreeView)Field(dlg, "treeView1");
			Find(tree.Nodes, "outer").Checked = true;
			Find(tree.Nodes, "inner").Checked = true;
			((TextBox)Field(dlg, "textBox_destpath")).Text = Path.Combine(dir, "dest");
			dlg.GetType().GetMethod("button_move_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dlg, new object[] { null, EventArgs.Empty });

			string moved = Path.Combine(dir, "dest", "outer", "inner");
			Assert.True(File.Exists(Path.Combine(moved, "p.jpg")));
			Assert.Equal(Path.Combine(moved, "p.jpg"), SharedFunctions.GetFullPhotoFilenameFromDBID(cfg, id));
		}
	}
}
