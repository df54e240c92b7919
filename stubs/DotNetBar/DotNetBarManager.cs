// Stand-in for the DevComponents DotNetBar DotNetBarManager and DockSite: reads the form's bar
// definition resource and builds its menu bar, toolbars, status bar and pop-up menus from
// Windows Forms ToolStrips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace DevComponents.DotNetBar
{
	public class DockSite : Panel
	{
		public byte BackgroundImageAlpha = 255;

		internal void AddBar(ToolStrip bar)
		{
			bar.Dock = Dock;
			Controls.Add(bar);
			// Bars dock in their definition order, the first one outermost.
			Controls.SetChildIndex(bar, 0);
		}

		protected override void OnControlAdded(ControlEventArgs e) { base.OnControlAdded(e); e.Control.SizeChanged += Fit; Fit(null, null); }
		protected override void OnControlRemoved(ControlEventArgs e) { base.OnControlRemoved(e); e.Control.SizeChanged -= Fit; Fit(null, null); }

		void Fit(object sender, EventArgs e)
		{
			int n = 0;
			bool horz = Dock == DockStyle.Top || Dock == DockStyle.Bottom;
			foreach (Control c in Controls)
				n += horz ? c.Height : c.Width;
			if (horz) Height = n; else Width = n;
		}
	}

	/// <summary>
	/// The definition (DefinitionName, found among the parent form's resources) is XML:
	/// bar elements (name, kind menu/toolbar/status, dock, wrap: items that do not fit go to a next row) and popup elements (name) hold item,
	/// combo (with entry texts), container and label elements; an item has name, text, tooltip,
	/// shortcut (a Keys name), visible, enabled, group (a separator before it) and sub-items.
	/// </summary>
	public class DotNetBarManager : Component
	{
		Form m_Form;
		bool m_Loaded;
		List<ToolStrip> m_Bars = new List<ToolStrip>();
		List<BaseItem> m_Items = new List<BaseItem>();
		List<BaseItem> m_Containers = new List<BaseItem>();
		Dictionary<string, ContextMenuStrip> m_Popups = new Dictionary<string, ContextMenuStrip>();

		public bool AllowUserBarCustomize = true;
		public List<eShortcut> AutoDispatchShortcuts = new List<eShortcut>();
		public DockSite TopDockSite, BottomDockSite, LeftDockSite, RightDockSite;
		public string DefinitionName = "";
		public eDotNetBarStyle Style;
		public event EventHandler ItemClick;
		public event EventHandler ContainerLoadControl;

		public DotNetBarManager() { }
		public DotNetBarManager(IContainer container) { container.Add(this); }

		/// <summary>
		/// The bars are built when the form loads, before the form's own Load handlers run.
		/// </summary>
		public Form ParentForm
		{
			get { return m_Form; }
			set { m_Form = value; m_Form.Load += delegate { Load(); }; }
		}

		internal void OnItemClick(BaseItem item)
		{
			if (ItemClick != null)
				ItemClick(item, EventArgs.Empty);
		}

		public BaseItem GetItem(string name) { return GetItem(name, true); }

		public BaseItem GetItem(string name, bool subItems)
		{
			Load();
			return Find(m_Items, name);
		}

		static BaseItem Find(IEnumerable items, string name)
		{
			foreach (BaseItem i in items)
			{
				BaseItem f = i.Name == name ? i : Find(i.SubItems, name);
				if (f != null)
					return f;
			}
			return null;
		}

		/// <summary>
		/// A right-click on the control opens the named pop-up once the control's own mouse
		/// handlers have run.
		/// </summary>
		public void SetContextMenuEx(Control control, string popupName)
		{
			control.MouseUp += delegate(object sender, MouseEventArgs e)
			{
				if (e.Button == MouseButtons.Right)
					control.BeginInvoke((MethodInvoker)delegate { m_Popups[popupName].Show(control, e.Location); });
			};
		}

		void Load()
		{
			if (m_Loaded)
				return;
			m_Loaded = true;
			XmlDocument doc = new XmlDocument();
			Assembly asm = m_Form.GetType().Assembly;
			foreach (string res in asm.GetManifestResourceNames())
				if (res == DefinitionName || res.EndsWith("." + DefinitionName))
					using (Stream s = asm.GetManifestResourceStream(res))
						doc.Load(s);

			List<ToolStrip> strips = new List<ToolStrip>();
			List<List<BaseItem>> contents = new List<List<BaseItem>>();
			foreach (XmlElement b in doc.DocumentElement.SelectNodes("*"))
			{
				string kind = b.GetAttribute("kind");
				ToolStrip ts = b.Name == "popup" ? new ContextMenuStrip() : kind == "menu" ? new MenuStrip() : kind == "status" ? (ToolStrip)new StatusStrip() : new ToolStrip();
				ts.Name = b.GetAttribute("name");
				ts.Tag = b.GetAttribute("dock");
				if (b.GetAttribute("wrap") == "true")
					ts.LayoutStyle = ToolStripLayoutStyle.Flow;
				List<BaseItem> items = new List<BaseItem>();
				foreach (XmlElement x in b.SelectNodes("*"))
				{
					BaseItem i = Parse(x);
					i.m_Manager = this;
					items.Add(i);
				}
				m_Items.AddRange(items);
				strips.Add(ts);
				contents.Add(items);
			}

			foreach (BaseItem c in m_Containers)
				if (ContainerLoadControl != null)
					ContainerLoadControl(c, EventArgs.Empty);

			for (int n = 0; n < strips.Count; n++)
			{
				ToolStrip ts = strips[n];
				foreach (BaseItem i in contents[n])
					BaseItem.Put(ts.Items, i, ts is MenuStrip || ts is ContextMenuStrip);
				if (ts is ContextMenuStrip)
					m_Popups[ts.Name] = (ContextMenuStrip)ts;
				else
				{
					m_Bars.Add(ts);
					Site((string)ts.Tag).AddBar(ts);
				}
			}
		}

		BaseItem Parse(XmlElement e)
		{
			BaseItem item;
			if (e.Name == "combo")
			{
				ComboBoxItem c = new ComboBoxItem();
				foreach (XmlElement x in e.SelectNodes("entry"))
					c.Items.Add(x.InnerText);
				if (e.HasAttribute("width"))
					c.ComboWidth = Convert.ToInt32(e.GetAttribute("width"));
				item = c;
			}
			else if (e.Name == "container")
				m_Containers.Add(item = new ControlContainerItem());
			else if (e.Name == "label")
				item = new LabelItem();
			else
			{
				ButtonItem b = new ButtonItem();
				if (e.HasAttribute("shortcut"))
					b.Shortcut = (Keys)Enum.Parse(typeof(Keys), e.GetAttribute("shortcut"));
				item = b;
			}
			item.Name = e.GetAttribute("name");
			item.Text = e.GetAttribute("text");
			item.Tooltip = e.GetAttribute("tooltip");
			item.Visible = e.GetAttribute("visible") != "false";
			item.Enabled = e.GetAttribute("enabled") != "false";
			item.BeginGroup = e.GetAttribute("group") == "true";
			foreach (XmlElement x in e.SelectNodes("item"))
				item.SubItems.Add(Parse(x));
			return item;
		}

		DockSite Site(string dock)
		{
			switch (dock)
			{
				case "Bottom": return BottomDockSite;
				case "Left": return LeftDockSite;
				case "Right": return RightDockSite;
			}
			return TopDockSite;
		}

		/// <summary>
		/// The bars' layout: for each bar, in docking order, its site and whether it is shown.
		/// </summary>
		public string LayoutDefinition
		{
			get
			{
				Load();
				XmlDocument d = new XmlDocument();
				XmlElement root = (XmlElement)d.AppendChild(d.CreateElement("layout"));
				foreach (DockSite s in new DockSite[] { TopDockSite, BottomDockSite, LeftDockSite, RightDockSite })
					for (int n = s.Controls.Count - 1; n >= 0; n--)
						Bar(root, s.Controls[n].Name, s.Dock.ToString(), true);
				foreach (ToolStrip b in m_Bars)
					if (b.Parent == null)
						Bar(root, b.Name, b.Dock.ToString(), false);
				return d.OuterXml;
			}
			set
			{
				Load();
				XmlDocument d = new XmlDocument();
				d.LoadXml(value);
				foreach (XmlElement e in d.DocumentElement.SelectNodes("bar"))
					foreach (ToolStrip b in m_Bars)
						if (b.Name == e.GetAttribute("name"))
						{
							if (b.Parent != null)
								b.Parent.Controls.Remove(b);
							b.Dock = (DockStyle)Enum.Parse(typeof(DockStyle), e.GetAttribute("dock"));
							if (e.GetAttribute("visible") == "True")
								Site(e.GetAttribute("dock")).AddBar(b);
						}
			}
		}

		static void Bar(XmlElement root, string name, string dock, bool visible)
		{
			XmlElement e = (XmlElement)root.AppendChild(root.OwnerDocument.CreateElement("bar"));
			e.SetAttribute("name", name);
			e.SetAttribute("dock", dock);
			e.SetAttribute("visible", visible.ToString());
		}
	}
}
