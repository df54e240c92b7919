// Stand-in for the DevComponents DotNetBar Bar, NavigationPane, NavigationPanePanel, PanelEx and
// their style objects, on Windows Forms ToolStrip and Panel.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace DevComponents.DotNetBar
{
	public enum eColorSchemePart { None, PanelBackground, PanelBackground2, PanelBorder, PanelText, BarBackground, BarBackground2, ItemText }
	public enum eBorderType { None, SingleLine }
	public enum eBackgroundImagePosition { Stretch, Tile }

	public class ColorEx
	{
		public eColorSchemePart ColorSchemePart;

		internal Color Color
		{
			get
			{
				// In this stub each scheme part maps to one fixed system colour, whatever the
				// Style is set to. In DotNetBar the part is instead looked up in the current
				// colour scheme.
				switch (ColorSchemePart)
				{
					case eColorSchemePart.PanelBackground: return SystemColors.ControlDark;
					case eColorSchemePart.PanelBackground2: return SystemColors.ControlDarkDark;
					case eColorSchemePart.PanelBorder: return SystemColors.ControlDark;
					case eColorSchemePart.PanelText: return SystemColors.HighlightText;
					case eColorSchemePart.BarBackground: return SystemColors.ControlLightLight;
					case eColorSchemePart.BarBackground2: return SystemColors.Control;
				}
				return SystemColors.ControlText;
			}
		}
	}

	public class ItemStyle
	{
		public StringAlignment Alignment;
		public ColorEx BackColor1 = new ColorEx(), BackColor2 = new ColorEx(), BorderColor = new ColorEx(), ForeColor = new ColorEx();
		public eBackgroundImagePosition BackgroundImagePosition;
		public eBorderType Border;
		public int GradientAngle, MarginLeft;
	}

	/// <summary>
	/// A panel drawn by its Style: gradient background, border and its text.
	/// </summary>
	public class PanelEx : Panel
	{
		public ItemStyle Style = new ItemStyle(), StyleMouseDown = new ItemStyle(), StyleMouseOver = new ItemStyle();

		public PanelEx() { SetStyle(ControlStyles.ResizeRedraw, true); }

		protected override void OnTextChanged(EventArgs e) { base.OnTextChanged(e); Invalidate(); }

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			Rectangle r = ClientRectangle;
			if (r.Width < 2 || r.Height < 2)
				return;
			using (Brush b = new LinearGradientBrush(r, Style.BackColor1.Color, Style.BackColor2.Color, Style.GradientAngle))
				e.Graphics.FillRectangle(b, r);
			if (Style.Border == eBorderType.SingleLine)
				using (Pen p = new Pen(Style.BorderColor.Color))
					e.Graphics.DrawRectangle(p, 0, 0, r.Width - 1, r.Height - 1);
			StringFormat f = new StringFormat();
			f.LineAlignment = StringAlignment.Center;
			using (Brush b = new SolidBrush(Style.ForeColor.Color))
				e.Graphics.DrawString(Text, Font, b, new RectangleF(Style.MarginLeft, 0, r.Width - Style.MarginLeft, r.Height), f);
		}
	}

	public class NavigationPanePanel : PanelEx
	{
		public ButtonItem ParentItem;
	}

	public class Bar : ToolStrip
	{
		public byte BackgroundImageAlpha = 255;
		public bool Stretch;
		public eDotNetBarStyle Style;
		public new SubItemsCollection Items;

		public Bar()
		{
			GripStyle = ToolStripGripStyle.Hidden;
			Items = new SubItemsCollection(delegate(BaseItem i) { BaseItem.Put(base.Items, i, false); });
		}

		public void RecalcSize() { PerformLayout(); }
	}

	/// <summary>
	/// The pane's buttons, one under the other, at the bottom of the pane.
	/// </summary>
	public class NavigationBar : ToolStrip
	{
		public bool ConfigureItemVisible = true;

		public NavigationBar()
		{
			Dock = DockStyle.Bottom;
			GripStyle = ToolStripGripStyle.Hidden;
			LayoutStyle = ToolStripLayoutStyle.VerticalStackWithOverflow;
			AutoSize = false;
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			foreach (ToolStripItem i in Items)
				i.Width = Width - 4;
		}
	}

	/// <summary>
	/// A title, the panel of the selected button, a splitter and the button bar. A button click
	/// shows its panel and title, then raises the button's Click.
	/// </summary>
	public class NavigationPane : Panel
	{
		const int ButtonHeight = 32;
		public PanelEx TitlePanel = new PanelEx();
		public NavigationBar NavigationBar = new NavigationBar();
		public SubItemsCollection Items;
		public int ItemPaddingBottom, ItemPaddingTop;
		Splitter m_Splitter = new Splitter();
		NavigationPanePanel m_Selected;

		public NavigationPane()
		{
			Items = new SubItemsCollection(AddButton);
			m_Splitter.Dock = DockStyle.Bottom;
			Controls.Add(m_Splitter);
			Controls.Add(NavigationBar);
		}

		void AddButton(BaseItem item)
		{
			ToolStripItem b = item.Build(false);
			b.AutoSize = false;
			b.Size = new Size(NavigationBar.Width - 4, ButtonHeight);
			b.ImageAlign = b.TextAlign = ContentAlignment.MiddleLeft;
			b.TextImageRelation = TextImageRelation.ImageBeforeText;
			b.DisplayStyle = ToolStripItemDisplayStyle.ImageAndText;
			NavigationBar.Items.Add(b);
			item.m_PreClick += delegate { Select((ButtonItem)item); };
		}

		/// <summary>
		/// Never more than all buttons take.
		/// </summary>
		public int NavigationBarHeight
		{
			get { return NavigationBar.Height; }
			set
			{
				int n = NavigationBar.Padding.Vertical + 2;
				foreach (ToolStripItem i in NavigationBar.Items)
					n += i.Height + i.Margin.Vertical;
				NavigationBar.Height = Math.Min(value, n);
			}
		}

		public NavigationPanePanel SelectedPanel
		{
			get
			{
				if (m_Selected == null)
					foreach (ButtonItem b in Items)
						if (b.Checked)
							Select(b);
				return m_Selected;
			}
		}

		void Select(ButtonItem item)
		{
			foreach (ButtonItem b in Items)
				b.Checked = b == item;
			foreach (Control c in Controls)
				if (c is NavigationPanePanel)
				{
					c.Visible = ((NavigationPanePanel)c).ParentItem == item;
					if (((NavigationPanePanel)c).ParentItem == item)
						m_Selected = (NavigationPanePanel)c;
				}
			TitlePanel.Text = item.Text;
		}

		protected override void OnControlAdded(ControlEventArgs e)
		{
			base.OnControlAdded(e);
			// The splitter and the button bar dock first, so the bar stays at the bottom.
			if (NavigationBar.Parent != this)
				return;
			Controls.SetChildIndex(m_Splitter, Controls.Count - 1);
			Controls.SetChildIndex(NavigationBar, Controls.Count - 1);
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();
			m_Selected = SelectedPanel;
		}
	}
}
