// Stand-in for the DevComponents DotNetBar item types (BaseItem, ButtonItem, ComboBoxItem,
// ControlContainerItem, LabelItem), built on Windows Forms ToolStrip items.
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public enum eDotNetBarStyle { OfficeXP, Office2003 }
	public enum eButtonStyle { Default, ImageAndText }
	public enum eShortcut { None, Ins, Del, F1, CtrlA, CtrlC, CtrlV, CtrlX, CtrlZ }

	/// <summary>
	/// A list of items; its owner decides where an added item is shown.
	/// </summary>
	public class SubItemsCollection : CollectionBase
	{
		internal Action<BaseItem> m_Added;
		internal SubItemsCollection(Action<BaseItem> added) { m_Added = added; }
		public BaseItem this[int index] { get { return (BaseItem)List[index]; } }
		public void Add(BaseItem item) { List.Add(item); }
		public void AddRange(BaseItem[] items) { foreach (BaseItem i in items) Add(i); }
		protected override void OnInsertComplete(int index, object value) { m_Added((BaseItem)value); }
		protected override void OnClear()
		{
			foreach (BaseItem i in List)
				if (i.m_Ts != null) { i.m_Ts.Dispose(); i.m_Ts = null; }
		}
	}

	/// <summary>
	/// Keeps an item's state and mirrors it onto the ToolStrip item shown for it, once built.
	/// </summary>
	public class BaseItem
	{
		internal ToolStripItem m_Ts;
		internal BaseItem m_Parent;
		internal DotNetBarManager m_Manager;
		internal EventHandler m_PreClick;
		string m_Text = "", m_Tooltip = "";
		bool m_Enabled = true, m_Visible = true;
		public SubItemsCollection SubItems;
		public string Name = "";
		public bool BeginGroup;
		public eDotNetBarStyle Style;
		public event EventHandler Click;

		public BaseItem() { SubItems = new SubItemsCollection(AddSub); }

		public string Text { get { return m_Text; } set { m_Text = value; if (m_Ts != null) m_Ts.Text = value; } }
		public string Tooltip { get { return m_Tooltip; } set { m_Tooltip = value; if (m_Ts != null) m_Ts.ToolTipText = value; } }
		public bool Enabled { get { return m_Enabled; } set { m_Enabled = value; if (m_Ts != null) m_Ts.Enabled = value; } }
		public bool Visible { get { return m_Visible; } set { m_Visible = value; if (m_Ts != null) m_Ts.Visible = value; } }

		internal DotNetBarManager Manager { get { return m_Manager ?? (m_Parent == null ? null : m_Parent.Manager); } }

		void AddSub(BaseItem item)
		{
			item.m_Parent = this;
			ToolStripMenuItem mi = m_Ts as ToolStripMenuItem;
			if (mi != null)
				Put(mi.DropDownItems, item, true);
		}

		internal static void Put(ToolStripItemCollection to, BaseItem item, bool menu)
		{
			if (item.BeginGroup && to.Count > 0)
				to.Add(new ToolStripSeparator());
			to.Add(item.Build(menu));
		}

		/// <summary>
		/// Makes the ToolStrip item for a menu (menu true) or for a bar.
		/// </summary>
		internal ToolStripItem Build(bool menu)
		{
			m_Ts = Make(menu);
			m_Ts.Name = Name;
			m_Ts.Text = m_Text;
			m_Ts.ToolTipText = m_Tooltip;
			m_Ts.Enabled = m_Enabled;
			m_Ts.Visible = m_Visible;
			return m_Ts;
		}

		internal virtual ToolStripItem Make(bool menu) { return new ToolStripLabel(); }

		/// <summary>
		/// A click runs the item's own Click, then the manager's ItemClick for items without a
		/// sub-menu.
		/// </summary>
		internal void DoClick()
		{
			if (m_PreClick != null)
				m_PreClick(this, EventArgs.Empty);
			if (Click != null)
				Click(this, EventArgs.Empty);
			if (SubItems.Count == 0 && Manager != null)
				Manager.OnItemClick(this);
		}
	}

	public class ButtonItem : BaseItem
	{
		Image m_Image;
		bool m_Checked;
		public eButtonStyle ButtonStyle;
		public string OptionGroup = "";
		public Keys Shortcut;

		public ButtonItem() { }
		public ButtonItem(string name, string text) { Name = name; Text = text; }

		public Image Image { get { return m_Image; } set { m_Image = value; if (m_Ts != null) m_Ts.Image = value; } }

		public bool Checked
		{
			get { return m_Checked; }
			set
			{
				m_Checked = value;
				if (m_Ts is ToolStripMenuItem) ((ToolStripMenuItem)m_Ts).Checked = value;
				if (m_Ts is ToolStripButton) ((ToolStripButton)m_Ts).Checked = value;
			}
		}

		internal override ToolStripItem Make(bool menu)
		{
			ToolStripItem ts;
			if (menu || SubItems.Count > 0)
			{
				ToolStripMenuItem mi = new ToolStripMenuItem();
				mi.Checked = m_Checked;
				if (Shortcut != Keys.None)
					mi.ShortcutKeys = Shortcut;
				foreach (BaseItem i in SubItems)
					Put(mi.DropDownItems, i, true);
				ts = mi;
			}
			else
			{
				ts = new ToolStripButton();
				((ToolStripButton)ts).Checked = m_Checked;
			}
			ts.Image = m_Image;
			// The default style shows only the image on a bar, where there is one.
			if (!menu && ButtonStyle == eButtonStyle.Default && m_Image != null)
				ts.DisplayStyle = ToolStripItemDisplayStyle.Image;
			ts.Click += delegate { DoClick(); };
			return ts;
		}
	}

	public class ComboBoxItem : BaseItem
	{
		public ArrayList Items = new ArrayList();
		public int ComboWidth = 100;
		int m_Index = -1;

		public int SelectedIndex
		{
			get { return m_Ts == null ? m_Index : ((ToolStripComboBox)m_Ts).SelectedIndex; }
			set { m_Index = value; if (m_Ts != null) ((ToolStripComboBox)m_Ts).SelectedIndex = value; }
		}

		internal override ToolStripItem Make(bool menu)
		{
			ToolStripComboBox cb = new ToolStripComboBox();
			cb.DropDownStyle = ComboBoxStyle.DropDownList;
			cb.Items.AddRange(Items.ToArray());
			cb.Width = ComboWidth;
			cb.SelectedIndex = m_Index;
			// Every change of the selection reaches the manager's ItemClick.
			cb.SelectedIndexChanged += delegate { if (Manager != null) Manager.OnItemClick(this); };
			return cb;
		}
	}

	public class ControlContainerItem : BaseItem
	{
		Control m_Control;

		/// <summary>
		/// The control shown in the item's place; set while the manager raises ContainerLoadControl.
		/// </summary>
		public Control Control
		{
			get { return m_Control; }
			set { m_Control = value; }
		}

		internal override ToolStripItem Make(bool menu)
		{
			if (m_Control == null)
				return new ToolStripLabel();
			if (m_Control.Parent != null)
				m_Control.Parent.Controls.Remove(m_Control);
			// Mono draws a transparent control hosted in a bar with the wrong part of the bar
			// behind it, so it gets the bar's colour.
			if (m_Control.BackColor.A < 255)
				m_Control.BackColor = SystemColors.Control;
			return new ToolStripControlHost(m_Control);
		}
	}

	public class LabelItem : BaseItem
	{
		internal override ToolStripItem Make(bool menu)
		{
			ToolStripStatusLabel l = new ToolStripStatusLabel();
			l.Spring = true;
			l.TextAlign = ContentAlignment.MiddleLeft;
			return l;
		}
	}
}
