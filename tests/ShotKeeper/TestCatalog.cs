using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using LanleTor;
using RalriNor;

namespace ShotKeeper.Tests
{
	// A fresh catalogue from the template the build makes, and JPEG files with EXIF data.
	public static class TestCatalog
	{
		// Copies ShotKeeper.dat into dir as a new catalogue and returns its path.
		public static string Create(string dir)
		{
			string file = Path.Combine(dir, "catalog.nsp");
			File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ShotKeeper.dat"), file, true);
			return file;
		}

		// Writes a w x h JPEG with an EXIF orientation (0: none) and date taken (null: none), in
		// Intel or Motorola byte order.
		public static string Jpeg(string file, int w, int h, int orientation, string date, bool motorola = false)
		{
			MemoryStream tiff = new MemoryStream();
			Action<int> u16 = v => { tiff.WriteByte((byte)(motorola ? v >> 8 : v)); tiff.WriteByte((byte)(motorola ? v : v >> 8)); };
			Action<int> u32 = v => { u16(motorola ? v >> 16 : v & 0xffff); u16(motorola ? v & 0xffff : v >> 16); };
			tiff.Write(Encoding.ASCII.GetBytes(motorola ? "MM" : "II"), 0, 2);
			u16(42);
			u32(8);
			int n = (orientation > 0 ? 1 : 0) + (date != null ? 1 : 0);
			u16(n);
			if (orientation > 0)
			{
				u16(0x0112); u16(3); u32(1); u16(orientation); u16(0);
			}
			if (date != null)
			{
				u16(0x8769); u16(4); u32(1); u32(8 + 2 + n * 12 + 4);
			}
			u32(0);
			if (date != null)
			{
				int at = (int)tiff.Position;
				u16(1); u16(0x9003); u16(2); u32(20); u32(at + 2 + 12 + 4); u32(0);
				tiff.Write(Encoding.ASCII.GetBytes(date + "\0"), 0, 20);
			}

			MemoryStream jpeg = new MemoryStream();
			using (Bitmap bm = new Bitmap(w, h))
			{
				using (Graphics g = Graphics.FromImage(bm))
					g.Clear(Color.OliveDrab);
				bm.Save(jpeg, ImageFormat.Jpeg);
			}
			byte[] j = jpeg.ToArray();
			int len = 2 + 6 + (int)tiff.Length;
			using (FileStream fs = new FileStream(file, FileMode.Create))
			{
				fs.Write(j, 0, 2);
				fs.Write(new byte[] { 0xFF, 0xE1, (byte)(len >> 8), (byte)len }, 0, 4);
				fs.Write(Encoding.ASCII.GetBytes("Exif\0\0"), 0, 6);
				tiff.WriteTo(fs);
				fs.Write(j, 2, j.Length - 2);
			}
			return file;
		}

		// Runs action while a timer gives every modal window it opens, message boxes too, the
		// answer; returns their titles, marked where a window is not on the caller's thread.
		public static ArrayList Answer(DialogResult answer, Action action)
		{
			ArrayList titles = new ArrayList();
			Timer t = new Timer();
			t.Interval = 50;
			t.Tick += delegate
			{
				foreach (Form f in new ArrayList(Application.OpenForms))
					if (f.Modal)
					{
						titles.Add((f.InvokeRequired ? "other thread: " : "") + f.Text);
						f.DialogResult = answer;
					}
			};
			t.Start();
			action();
			t.Dispose();
			return titles;
		}
	}

	// Mainwin started as the program starts it, on a fresh settings folder (XDG_CONFIG_HOME) and a
	// catalogue holding the named w x h photos, with a fresh trial record.
	public abstract class MainwinHost : IDisposable
	{
		protected readonly string m_Dir;
		protected readonly int[] m_IDs;
		readonly string m_OldConfigHome;
		readonly TrialRecord m_Trial = new TrialRecord(null);

		protected MainwinHost(int w, int h, params string[] photos)
		{
			m_Dir = Path.Combine(Path.GetTempPath(), "skmain_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(m_Dir);
			m_OldConfigHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_Dir);
			ConfigManager cfg = Settings();
			cfg.UpdateValue("CurrentCatalog", TestCatalog.Create(m_Dir));
			DBUtils db = new DBUtils(cfg);
			db.Connect();
			m_IDs = new int[photos.Length];
			for (int i = 0; i < photos.Length; i++)
				m_IDs[i] = SharedFunctions.ImportSingleFile(db, TestCatalog.Jpeg(Path.Combine(m_Dir, photos[i]), w, h, 0, null), cfg);
			db.Close();
		}

		public virtual void Dispose()
		{
			Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", m_OldConfigHome);
			m_Trial.Dispose();
			Directory.Delete(m_Dir, true);
		}

		// The settings file as Mainwin_Load names it.
		protected static ConfigManager Settings()
		{
			return new ConfigManager(Path.GetDirectoryName(Application.UserAppDataPath) + "\\ShotKeeper.Config");
		}

		protected static Mainwin Start()
		{
			Mainwin w = new Mainwin();
			w.Show();
			Application.DoEvents();
			return w;
		}

		protected static T Field<T>(object o, string name)
		{
			return (T)o.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		protected static object Call(object o, string name, params object[] args)
		{
			return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(o, args);
		}

		// The menu or bar entry the user clicks for an item.
		protected static ToolStripItem Entry(Mainwin w, string name)
		{
			foreach (ToolStrip ts in Strips(w))
			{
				ToolStripItem f = Find(ts.Items, name);
				if (f != null)
					return f;
			}
			return null;
		}

		static ToolStripItem Find(ToolStripItemCollection items, string name)
		{
			foreach (ToolStripItem i in items)
			{
				ToolStripItem f = i.Name == name ? i : i is ToolStripMenuItem ? Find(((ToolStripMenuItem)i).DropDownItems, name) : null;
				if (f != null)
					return f;
			}
			return null;
		}

		static IEnumerable<ToolStrip> Strips(Control c)
		{
			foreach (Control x in c.Controls)
			{
				if (x is ToolStrip)
					yield return (ToolStrip)x;
				foreach (ToolStrip s in Strips(x))
					yield return s;
			}
		}

		// Selects the photos as Ctrl-clicks on them would.
		protected static void Select(PhotoThumbnailView view, params int[] ids)
		{
			foreach (PhotoThumbnailView.PhotoInfo p in Field<ArrayList>(view, "m_PhotoInfos"))
				p.m_Selected = Array.IndexOf(ids, p.m_PhotoID) >= 0;
			Call(view, "OnSelectionChanged", new SelectionChangedEventArgs());
		}
	}
}
