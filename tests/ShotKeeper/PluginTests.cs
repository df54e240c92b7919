using System;
using System.Collections;
using System.Data.OleDb;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using LanleTor;
using Microsoft.Win32;
using RalriNor;
using SKPluginDefs;
using Xunit;

namespace ShotKeeper.Tests
{
	// A plug-in from this assembly, registered for the test's run, in Mainwin started on a
	// catalogue holding two photos.
	[Collection("TrialRecord")]
	public class PluginTests : IDisposable
	{
		const string Key = "Software\\ShotKeeper\\Plug-Ins\\ShotKeeper.Tests";

		public class TestPlugin : ISKPlugin
		{
			public static TestPlugin Last;
			public object m_App;
			public ArrayList m_Clicks = new ArrayList();

			public void Initialize(object ShotKeeperApp) { m_App = ShotKeeperApp; Last = this; }
			public ArrayList GetMenuItems()
			{
				PluginMenuItem m = new PluginMenuItem();
				m.m_Name = "Test Plug-In";
				m.m_Id = 7;
				return new ArrayList { m };
			}
			public PluginPhotoNeeds GetPhotoNeeds() { return PluginPhotoNeeds.MultiplePhotosSelectedNeeded; }
			public void HandleMenuClick(int ItemId) { m_Clicks.Add(ItemId); }
		}

		readonly string m_Dir, m_OldConfigHome;
		readonly TrialRecord m_Trial = new TrialRecord(null);
		readonly int[] m_IDs = new int[2];

		public PluginTests()
		{
			m_Dir = Path.Combine(Path.GetTempPath(), "skplug_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			m_OldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_Dir);
			ConfigManager cfg = new ConfigManager(Path.GetDirectoryName(Application.UserAppDataPath) + "\\ShotKeeper.Config");
			cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(m_Dir));
			DBUtils db = new DBUtils(cfg);
			db.Connect();
			for (int i = 0; i < 2; i++)
				m_IDs[i] = SharedFunctions.ImportSingleFile(db, TestCatalog.Jpeg(Path.Combine(m_Dir, "p" + i + ".jpg"), 80, 40, 0, null), cfg);
			db.Close();
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Key))
				k.SetValue("ClassName", typeof(TestPlugin).FullName);
		}

		public void Dispose()
		{
			Registry.LocalMachine.DeleteSubKey(Key, false);
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_OldConfigHome);
			m_Trial.Dispose();
			Directory.Delete(m_Dir, true);
		}

		static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		// Selects none, one or both photos as clicks (shift for both) would.
		void Select(PhotoThumbnailView view, int count)
		{
			view.SetSelectionSinglePhoto(count == 0 ? -1 : m_IDs[0]);
			if (count == 2)
				Call(view, "HandleShiftSelection", 1 - (int)typeof(PhotoThumbnailView).GetField("m_LastSelectedIndex", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(view));
			Call(view, "OnSelectionChanged", new SelectionChangedEventArgs());
		}

		[Fact]
		public void RegisteredPlugin_GetsMenuItem_EnabledBySelection_ClickAndCallbacks()
		{
			using (Mainwin w = new Mainwin())
			{
				w.Show();
				Application.DoEvents();
				Func<string, object> field = n => typeof(Mainwin).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(w);
				ButtonItem menu = (ButtonItem)((DotNetBarManager)field("dotNetBarManager1")).GetItem("item_plugins");
				ButtonItem item = null;
				foreach (ButtonItem b in menu.SubItems)
					if (b.Text == "Test Plug-In")
						item = b;
				Assert.True(menu.Visible && item != null && item.Name.EndsWith("_7"));
				TestPlugin plug = TestPlugin.Last;
				Assert.Same(w, plug.m_App);

				PhotoThumbnailView view = (PhotoThumbnailView)field("photoThumbnailView1");
				foreach (int n in new int[] { 1, 2, 0 })
				{
					Select(view, n);
					Assert.Equal(n > 1, item.Enabled);
					if (n == 2)
					{
						((ToolStripItem)typeof(BaseItem).GetField("m_Ts", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item)).PerformClick();
						Assert.Equal(new ArrayList { 7 }, plug.m_Clicks);
						ArrayList sel = ((ISKMainCallback)w).GetSelectedPhotos();
						sel.Sort();
						Assert.Equal(new ArrayList(m_IDs), sel);
						Assert.Equal(2, ((ISKMainCallback)w).GetThumbnails(sel, 20).Count);
					}
				}

				ISKDBCallback db = w;
				db.ConnectDB();
				OleDbDataReader r = db.OpenSQL("SELECT PhotoFilename FROM GetPhotos WHERE ID = " + m_IDs[1]);
				Assert.True(r.Read());
				Assert.Equal("p1.jpg", r.GetString(0));
				db.CloseDB();
				Assert.Equal(80, ((ISKMainCallback)w).GetPhotoFromDisk(Path.Combine(m_Dir, "p0.jpg"), 0).Width);
			}
		}
	}
}
