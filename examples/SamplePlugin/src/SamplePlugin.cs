using System;
using System.Collections;
using System.Data.OleDb;
using System.Text;
using System.Windows.Forms;
using SKPluginDefs;

namespace SamplePlugin
{
	/// <summary>
	/// Example plug-in: two menu items that show, for the selected photos, their file names and how
	/// many of them have a thumbnail.
	/// </summary>
	public class SamplePlugin : ISKPlugin
	{
		private ISKDBCallback	m_DB;
		private ISKMainCallback	m_Main;

		public void Initialize(object ShotKeeperApp)
		{
			m_DB = (ISKDBCallback)ShotKeeperApp;
			m_Main = (ISKMainCallback)ShotKeeperApp;
		}

		public ArrayList GetMenuItems()
		{
			ArrayList items = new ArrayList();
			// The first item is the entry in the Plug-Ins menu; the others open from it.
			PluginMenuItem head = new PluginMenuItem();
			head.m_Name = "Sample Plug-In";
			items.Add(head);
			PluginMenuItem names = new PluginMenuItem();
			names.m_Name = "Show File Names";
			names.m_Id = 1;
			items.Add(names);
			PluginMenuItem thumbs = new PluginMenuItem();
			thumbs.m_Name = "Count Thumbnails";
			thumbs.m_Id = 2;
			items.Add(thumbs);
			return items;
		}

		public PluginPhotoNeeds GetPhotoNeeds()
		{
			return PluginPhotoNeeds.SingleAndMultiple;
		}

		public void HandleMenuClick(int ItemId)
		{
			ArrayList ids = m_Main.GetSelectedPhotos();
			if (ItemId == 2)
			{
				MessageBox.Show(m_Main.GetThumbnails(ids, 50).Count + " of " + ids.Count + " photos have a thumbnail", "Sample Plug-In");
				return;
			}
			StringBuilder names = new StringBuilder();
			m_DB.ConnectDB();
			OleDbDataReader r = m_DB.OpenSQL("SELECT ID, PhotoFilename FROM GetPhotos");
			while (r != null && r.Read())
			{
				if (ids.Contains(r.GetInt32(0)))
					names.AppendLine(r.GetString(1));
			}
			m_DB.CloseDB();
			MessageBox.Show(names.ToString(), "Sample Plug-In");
		}
	}
}
