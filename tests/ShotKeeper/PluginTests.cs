/*
 * Registers a plug-in class from this assembly under the machine plug-ins key for each test and
 * deletes the key afterwards, then starts Mainwin on a catalogue of two 80 x 40 photos. The test
 * finds the plug-in's menu entry and checks that the app passed itself to Initialize. It then
 * selects one, two and no photos, and expects the entry to be enabled only for two. It clicks the
 * entry and checks the main-window and database callbacks against the imported photos.
 */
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
	public class PluginTests : MainwinHost
	{
		const string Key = "Software\\ShotKeeper\\Plug-Ins\\ShotKeeper.Tests";

		public class TestPlugin : ISKPlugin
		{
			/// <summary>
			/// Set by Initialize, so the test can reach the instance that Mainwin creates.
			/// </summary>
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

		public PluginTests() : base(80, 40, "p0.jpg", "p1.jpg")
		{
			using (RegistryKey k = Registry.LocalMachine.CreateSubKey(Key))
				k.SetValue("ClassName", typeof(TestPlugin).FullName);
		}

		public override void Dispose()
		{
			// With false, a key that is already gone raises no error.
			Registry.LocalMachine.DeleteSubKey(Key, false);
			base.Dispose();
		}

		[Fact]
		public void RegisteredPlugin_GetsMenuItem_EnabledBySelection_ClickAndCallbacks()
		{
			using (Mainwin w = Start())
			{
				ButtonItem menu = (ButtonItem)Field<DotNetBarManager>(w, "dotNetBarManager1").GetItem("item_plugins");
				ButtonItem item = null;
				foreach (ButtonItem b in menu.SubItems)
					if (b.Text == "Test Plug-In")
						item = b;
				// The "_7" suffix comes from m_Id in GetMenuItems.
				Assert.True(menu.Visible && item != null && item.Name.EndsWith("_7"));
				TestPlugin plug = TestPlugin.Last;
				Assert.Same(w, plug.m_App);

				PhotoThumbnailView view = Field<PhotoThumbnailView>(w, "photoThumbnailView1");
				// With one photo the entry stays disabled, with two it is enabled and clicked, and
				// with none it is disabled again.
				foreach (int n in new int[] { 1, 2, 0 })
				{
					Select(view, n == 0 ? new int[0] : n == 1 ? new int[] { m_IDs[0] } : m_IDs);
					Assert.Equal(n > 1, item.Enabled);
					// The click goes through the ToolStripItem held in BaseItem's private m_Ts
					// field, as a user's click would.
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
				// m_IDs follows the import order, so m_IDs[1] is p1.jpg.
				OleDbDataReader r = db.OpenSQL("SELECT PhotoFilename FROM GetPhotos WHERE ID = " + m_IDs[1]);
				Assert.True(r.Read());
				Assert.Equal("p1.jpg", r.GetString(0));
				db.CloseDB();
				Assert.Equal(80, ((ISKMainCallback)w).GetPhotoFromDisk(Path.Combine(m_Dir, "p0.jpg"), 0).Width);
			}
		}
	}
}
