/*
 * Runs the main window of a photo catalogue kept in an OLE DB database file (.nsp), with a
 * checkbox tree of categories, a thumbnail grid, search boxes, a list of connected photos, and bar
 * items looked up by name through dotNetBarManager1. Mainwin_Load creates the ConfigManager that
 * the other methods read. It then checks and extends the catalogue schema, loads categories and
 * photos, starts the edited-files watcher, loads plug-ins, and sets m_Loaded last. Many actions
 * change the database through a short-lived DBUtils connection and then call UpdatePhotoView. That
 * method builds one SQL query from the checked categories, the rating combos, the search text and
 * the sort combo. Bar clicks arrive at dotNetBarManager1_ItemClick, which dispatches by item name,
 * including generated plug-in item names, and the form also serves plug-ins through its two
 * callback interfaces.
 */
using System;
using System.IO; // for filesave functions
using System.Runtime;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Data.OleDb;
using RalriNor;
using MelviLix;
using MeldaLix;
using System.Diagnostics;
using DevComponents.DotNetBar;

namespace ShotKeeper
{
	/// <summary>
	/// Mainwin implements both plug-in callback interfaces itself, so LoadPlugins passes this form
	/// to each plug-in's Initialize, and the plug-in reaches the catalogue and the selection
	/// through it.
	/// </summary>
	public class Mainwin : System.Windows.Forms.Form, SKPluginDefs.ISKDBCallback, SKPluginDefs.ISKMainCallback
	{
		/// <summary>
		/// Set of checked category IDs. Keys are node Tags, added and removed in
		/// treeView1_AfterCheck, and the values are unused. UpdatePhotoView turns the keys into the
		/// category filter and compares its Count in the "all checked" test. LoadCatalog clears it
		/// because the IDs belong to the previous catalogue.
		/// </summary>
		private System.Collections.Hashtable m_CheckedCategories = new Hashtable();

		private DevComponents.DotNetBar.DotNetBarManager dotNetBarManager1;
		private DevComponents.DotNetBar.DockSite barLeftDockSite;
		private DevComponents.DotNetBar.DockSite barRightDockSite;
		private DevComponents.DotNetBar.DockSite barTopDockSite;
		private DevComponents.DotNetBar.DockSite barBottomDockSite;

		private System.Windows.Forms.Panel panel1;
		private LanleTor.PhotoThumbnailView photoThumbnailView1;
		private System.Windows.Forms.TreeView treeView1;
		private RalriNor.ConfigManager m_cfg;

		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.ImageList imageList1;

		/// <summary>
		/// First selected photo ID, or -1 when nothing is selected. The selection handler, the full
		/// viewer and the connected-photo list set it. The edit, clipboard and copy commands read
		/// it, and so do the floating windows when they open.
		/// </summary>
		private int m_LastSelectedPhotoID = -1;
		private PhotoProperties m_PhotoProperties;
		private PhotoHistogram m_PhotoHistogram;
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// HAVING condition that button4_Click builds from the search boxes. UpdatePhotoView
		/// appends it and then empties it, so it shapes a single rebuild.
		/// </summary>
		private string m_SearchStr = "";
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox1;
		private System.Windows.Forms.TextBox textBox2;
		private System.Windows.Forms.TextBox textBox3;
		private System.Windows.Forms.TextBox textBox4;
		private System.Windows.Forms.Button button4;
		private System.Windows.Forms.Button button5;
		/// <summary>
		/// Stays false until Mainwin_Load finishes, so combo changes made during start-up do not
		/// trigger a photo query.
		/// </summary>
		private bool m_Loaded = false;
		/// <summary>
		/// Set when LoadCatalog succeeds. SaveCategories returns at once while it is false.
		/// </summary>
		private bool m_CatalogLoaded = false;
		private System.ComponentModel.IContainer components = null;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private System.Windows.Forms.SaveFileDialog saveFileDialog1;
		/// <summary>
		/// Watches the configured edited-files folder, including subfolders, for created files.
		/// CopyAndEdit_Click switches its events off while it writes its own copy, so that copy
		/// does not trigger an import prompt.
		/// </summary>
		private System.IO.FileSystemWatcher m_FileEditedPathWatcher;
		private System.Windows.Forms.OpenFileDialog openFileDialog2;

		private DevComponents.DotNetBar.NavigationPane navigationPane1;
		private DevComponents.DotNetBar.NavigationPanePanel navigationPanePanel1;
		private DevComponents.DotNetBar.ButtonItem buttonItem1;
		private DevComponents.DotNetBar.NavigationPanePanel navigationPanePanel2;
		private DevComponents.DotNetBar.ButtonItem buttonItem2;
		private DevComponents.DotNetBar.NavigationPanePanel navigationPanePanel3;
		private DevComponents.DotNetBar.ButtonItem buttonItem3;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButton2;
		private System.Windows.Forms.RadioButton radioButton1;
		private System.Windows.Forms.Label label7;
		private System.Windows.Forms.Label label6;
		private LanleTor.PhotoListbox photoListbox1;
		private DevComponents.DotNetBar.ButtonItem item_3034;
		private DevComponents.DotNetBar.Bar bar1;
		private DevComponents.DotNetBar.ButtonItem item_2732;
		private DevComponents.DotNetBar.ButtonItem item_2733;
		private DevComponents.DotNetBar.ButtonItem item_2734;
		private DevComponents.DotNetBar.ButtonItem item_2735;
		private DevComponents.DotNetBar.ButtonItem item_2814;
		private DevComponents.DotNetBar.Bar bar2;
		private DevComponents.DotNetBar.ButtonItem item_2921;
		private DevComponents.DotNetBar.ButtonItem item_2922;
		private LanleTor.ZoomBar zoomBar1;

		/// <summary>
		/// PluginItem entries in load order. An entry's index is the plug-in number embedded in its
		/// menu item names, so the list must stay in the same order while those menus exist.
		/// </summary>
		private System.Collections.ArrayList m_Plugins = new ArrayList();

		public Mainwin()
		{
			// Windows Form Designer support
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
					components.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// The bar manager is given a definition name here. Items the code fetches by name with
		/// GetItem, such as item_987, item_157 or item_plugins, are not created in this method.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(Mainwin));
			this.dotNetBarManager1 = new DevComponents.DotNetBar.DotNetBarManager(this.components);
			this.barBottomDockSite = new DevComponents.DotNetBar.DockSite();
			this.barLeftDockSite = new DevComponents.DotNetBar.DockSite();
			this.barRightDockSite = new DevComponents.DotNetBar.DockSite();
			this.barTopDockSite = new DevComponents.DotNetBar.DockSite();
			this.treeView1 = new System.Windows.Forms.TreeView();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.photoThumbnailView1 = new LanleTor.PhotoThumbnailView();
			this.panel1 = new System.Windows.Forms.Panel();
			this.zoomBar1 = new LanleTor.ZoomBar();
			this.button5 = new System.Windows.Forms.Button();
			this.button4 = new System.Windows.Forms.Button();
			this.textBox4 = new System.Windows.Forms.TextBox();
			this.textBox3 = new System.Windows.Forms.TextBox();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
			this.openFileDialog2 = new System.Windows.Forms.OpenFileDialog();
			this.navigationPane1 = new DevComponents.DotNetBar.NavigationPane();
			this.navigationPanePanel1 = new DevComponents.DotNetBar.NavigationPanePanel();
			this.bar1 = new DevComponents.DotNetBar.Bar();
			this.item_2732 = new DevComponents.DotNetBar.ButtonItem();
			this.item_2733 = new DevComponents.DotNetBar.ButtonItem();
			this.item_2734 = new DevComponents.DotNetBar.ButtonItem();
			this.item_2735 = new DevComponents.DotNetBar.ButtonItem();
			this.item_2814 = new DevComponents.DotNetBar.ButtonItem();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButton2 = new System.Windows.Forms.RadioButton();
			this.radioButton1 = new System.Windows.Forms.RadioButton();
			this.buttonItem1 = new DevComponents.DotNetBar.ButtonItem();
			this.navigationPanePanel3 = new DevComponents.DotNetBar.NavigationPanePanel();
			this.buttonItem3 = new DevComponents.DotNetBar.ButtonItem();
			this.navigationPanePanel2 = new DevComponents.DotNetBar.NavigationPanePanel();
			this.label7 = new System.Windows.Forms.Label();
			this.label6 = new System.Windows.Forms.Label();
			this.photoListbox1 = new LanleTor.PhotoListbox();
			this.bar2 = new DevComponents.DotNetBar.Bar();
			this.item_2921 = new DevComponents.DotNetBar.ButtonItem();
			this.item_2922 = new DevComponents.DotNetBar.ButtonItem();
			this.buttonItem2 = new DevComponents.DotNetBar.ButtonItem();
			this.item_3034 = new DevComponents.DotNetBar.ButtonItem();
			this.panel1.SuspendLayout();
			this.navigationPane1.SuspendLayout();
			this.navigationPanePanel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.navigationPanePanel3.SuspendLayout();
			this.navigationPanePanel2.SuspendLayout();
			this.SuspendLayout();
			// 
			// dotNetBarManager1
			// 
			this.dotNetBarManager1.AllowUserBarCustomize = false;
			this.dotNetBarManager1.AutoDispatchShortcuts.AddRange(new DevComponents.DotNetBar.eShortcut[] {
																											  DevComponents.DotNetBar.eShortcut.Ins,
																											  DevComponents.DotNetBar.eShortcut.Del,
																											  DevComponents.DotNetBar.eShortcut.F1,
																											  DevComponents.DotNetBar.eShortcut.CtrlA,
																											  DevComponents.DotNetBar.eShortcut.CtrlC,
																											  DevComponents.DotNetBar.eShortcut.CtrlV,
																											  DevComponents.DotNetBar.eShortcut.CtrlX,
																											  DevComponents.DotNetBar.eShortcut.CtrlZ});
			this.dotNetBarManager1.BottomDockSite = this.barBottomDockSite;
			this.dotNetBarManager1.DefinitionName = "Mainwin.dotNetBarManager1.xml";
			this.dotNetBarManager1.LeftDockSite = this.barLeftDockSite;
			this.dotNetBarManager1.ParentForm = this;
			this.dotNetBarManager1.RightDockSite = this.barRightDockSite;
			this.dotNetBarManager1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.dotNetBarManager1.TopDockSite = this.barTopDockSite;
			this.dotNetBarManager1.ContainerLoadControl += new System.EventHandler(this.dotNetBarManager1_ContainerLoadControl);
			this.dotNetBarManager1.ItemClick += new System.EventHandler(this.dotNetBarManager1_ItemClick);
			// 
			// barBottomDockSite
			// 
			this.barBottomDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barBottomDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barBottomDockSite.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.barBottomDockSite.Location = new System.Drawing.Point(0, 539);
			this.barBottomDockSite.Name = "barBottomDockSite";
			this.barBottomDockSite.Size = new System.Drawing.Size(742, 22);
			this.barBottomDockSite.TabIndex = 16;
			this.barBottomDockSite.TabStop = false;
			// 
			// barLeftDockSite
			// 
			this.barLeftDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barLeftDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barLeftDockSite.Dock = System.Windows.Forms.DockStyle.Left;
			this.barLeftDockSite.Location = new System.Drawing.Point(0, 74);
			this.barLeftDockSite.Name = "barLeftDockSite";
			this.barLeftDockSite.Size = new System.Drawing.Size(0, 465);
			this.barLeftDockSite.TabIndex = 13;
			this.barLeftDockSite.TabStop = false;
			// 
			// barRightDockSite
			// 
			this.barRightDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barRightDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barRightDockSite.Dock = System.Windows.Forms.DockStyle.Right;
			this.barRightDockSite.Location = new System.Drawing.Point(742, 74);
			this.barRightDockSite.Name = "barRightDockSite";
			this.barRightDockSite.Size = new System.Drawing.Size(0, 465);
			this.barRightDockSite.TabIndex = 14;
			this.barRightDockSite.TabStop = false;
			// 
			// barTopDockSite
			// 
			this.barTopDockSite.AccessibleRole = System.Windows.Forms.AccessibleRole.Window;
			this.barTopDockSite.BackgroundImageAlpha = ((System.Byte)(255));
			this.barTopDockSite.Dock = System.Windows.Forms.DockStyle.Top;
			this.barTopDockSite.Location = new System.Drawing.Point(0, 0);
			this.barTopDockSite.Name = "barTopDockSite";
			this.barTopDockSite.Size = new System.Drawing.Size(742, 74);
			this.barTopDockSite.TabIndex = 15;
			this.barTopDockSite.TabStop = false;
			// 
			// treeView1
			// 
			this.treeView1.AllowDrop = true;
			this.treeView1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left);
			this.treeView1.CheckBoxes = true;
			this.dotNetBarManager1.SetContextMenuEx(this.treeView1, "CategoryPopup");
			this.treeView1.HideSelection = false;
			this.treeView1.ImageList = this.imageList1;
			this.treeView1.LabelEdit = true;
			this.treeView1.Location = new System.Drawing.Point(4, 100);
			this.treeView1.Name = "treeView1";
			this.treeView1.SelectedImageIndex = 2;
			this.treeView1.Size = new System.Drawing.Size(240, 166);
			this.treeView1.TabIndex = 4;
			this.treeView1.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterCheck);
			this.treeView1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeView1_MouseUp);
			this.treeView1.DragOver += new System.Windows.Forms.DragEventHandler(this.treeView1_DragOver);
			this.treeView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.treeView1_KeyUp);
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeView1_AfterSelect);
			this.treeView1.DragEnter += new System.Windows.Forms.DragEventHandler(this.treeView1_DragEnter);
			this.treeView1.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.treeView1_ItemDrag);
			this.treeView1.DragDrop += new System.Windows.Forms.DragEventHandler(this.treeView1_DragDrop);
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// photoThumbnailView1
			// 
			this.photoThumbnailView1.BackColor = System.Drawing.Color.White;
			this.dotNetBarManager1.SetContextMenuEx(this.photoThumbnailView1, "ThumbPopup");
			this.photoThumbnailView1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.photoThumbnailView1.InGroupAssignImage = ((System.Drawing.Image)(resources.GetObject("photoThumbnailView1.InGroupAssignImage")));
			this.photoThumbnailView1.InGroupImage = ((System.Drawing.Image)(resources.GetObject("photoThumbnailView1.InGroupImage")));
			this.photoThumbnailView1.Location = new System.Drawing.Point(248, 120);
			this.photoThumbnailView1.Name = "photoThumbnailView1";
			this.photoThumbnailView1.NewInGroupImages = false;
			this.photoThumbnailView1.RatingStar = ((System.Drawing.Image)(resources.GetObject("photoThumbnailView1.RatingStar")));
			this.photoThumbnailView1.RatingStarBw = ((System.Drawing.Image)(resources.GetObject("photoThumbnailView1.RatingStarBw")));
			this.photoThumbnailView1.ScrollPos = 0;
			this.photoThumbnailView1.ShowDetails = false;
			this.photoThumbnailView1.Size = new System.Drawing.Size(494, 419);
			this.photoThumbnailView1.TabIndex = 11;
			this.photoThumbnailView1.ThumbnailSizePercent = 30;
			this.photoThumbnailView1.Visible = false;
			this.photoThumbnailView1.RequestThumbnails += new LanleTor.RequestThumbnailsEventHandler(this.photoThumbnailView1_RequestThumbnails);
			this.photoThumbnailView1.SelectionChanged += new LanleTor.SelectionChangedEventHandler(this.photoThumbnailView1_SelectionChanged);
			this.photoThumbnailView1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.photoThumbnailView1_KeyUp);
			this.photoThumbnailView1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.photoThumbnailView1_KeyDown);
			this.photoThumbnailView1.DoubleClick += new System.EventHandler(this.photoThumbnailView1_DoubleClick);
			// 
			// panel1
			// 
			this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
			this.panel1.Controls.Add(this.zoomBar1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel1.Location = new System.Drawing.Point(0, 74);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(742, 46);
			this.panel1.TabIndex = 3;
			this.panel1.Visible = false;
			// 
			// zoomBar1
			// 
			this.zoomBar1.BackColor = System.Drawing.Color.Transparent;
			this.zoomBar1.Location = new System.Drawing.Point(56, 8);
			this.zoomBar1.Name = "zoomBar1";
			this.zoomBar1.Size = new System.Drawing.Size(176, 20);
			this.zoomBar1.TabIndex = 17;
			this.zoomBar1.Text = "zoomBar1";
			this.zoomBar1.TickMax = 70;
			this.zoomBar1.TickPosition = 35;
			this.zoomBar1.PositionChanged += new LanleTor.PositionChangedEventHandler(this.zoomBar1_PositionChanged);
			// 
			// button5
			// 
			this.button5.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button5.Location = new System.Drawing.Point(64, 200);
			this.button5.Name = "button5";
			this.button5.TabIndex = 6;
			this.button5.Text = "Clear";
			this.button5.Click += new System.EventHandler(this.button5_Click);
			// 
			// button4
			// 
			this.button4.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button4.Location = new System.Drawing.Point(144, 200);
			this.button4.Name = "button4";
			this.button4.TabIndex = 5;
			this.button4.Text = "Search";
			this.button4.Click += new System.EventHandler(this.button4_Click);
			// 
			// textBox4
			// 
			this.textBox4.Location = new System.Drawing.Point(16, 176);
			this.textBox4.Name = "textBox4";
			this.textBox4.Size = new System.Drawing.Size(208, 20);
			this.textBox4.TabIndex = 4;
			this.textBox4.Text = "";
			// 
			// textBox3
			// 
			this.textBox3.Location = new System.Drawing.Point(16, 128);
			this.textBox3.Name = "textBox3";
			this.textBox3.Size = new System.Drawing.Size(208, 20);
			this.textBox3.TabIndex = 3;
			this.textBox3.Text = "";
			// 
			// textBox2
			// 
			this.textBox2.Location = new System.Drawing.Point(16, 80);
			this.textBox2.Name = "textBox2";
			this.textBox2.Size = new System.Drawing.Size(208, 20);
			this.textBox2.TabIndex = 2;
			this.textBox2.Text = "";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(16, 32);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(208, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(16, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(100, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Filename contains:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(16, 56);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(100, 16);
			this.label2.TabIndex = 0;
			this.label2.Text = "File Path contains:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(16, 104);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(144, 16);
			this.label3.TabIndex = 0;
			this.label3.Text = "Photo Caption contains:";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(16, 152);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(168, 16);
			this.label4.TabIndex = 0;
			this.label4.Text = "Photo Comment contains:";
			// 
			// folderBrowserDialog1
			// 
			this.folderBrowserDialog1.ShowNewFolderButton = false;
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.DefaultExt = "*.nsp";
			this.openFileDialog1.Filter = "ShotKeeper Databases|*.nsp";
			this.openFileDialog1.Title = "Open a ShotKeeper Database";
			// 
			// saveFileDialog1
			// 
			this.saveFileDialog1.DefaultExt = "*.nsp";
			this.saveFileDialog1.Filter = "ShotKeeper Databases|*.nsp";
			this.saveFileDialog1.Title = "Create a New ShotKeeper Database";
			// 
			// openFileDialog2
			// 
			this.openFileDialog2.DefaultExt = "*.jpg";
			this.openFileDialog2.Title = "Import Single Photo";
			// 
			// navigationPane1
			// 
			this.navigationPane1.Controls.Add(this.navigationPanePanel1);
			this.navigationPane1.Controls.Add(this.navigationPanePanel3);
			this.navigationPane1.Controls.Add(this.navigationPanePanel2);
			this.navigationPane1.Controls.Add(this.navigationPane1.TitlePanel);
			this.navigationPane1.Dock = System.Windows.Forms.DockStyle.Left;
			this.navigationPane1.ItemPaddingBottom = 2;
			this.navigationPane1.ItemPaddingTop = 2;
			this.navigationPane1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
																						   this.buttonItem1,
																						   this.buttonItem2,
																						   this.buttonItem3});
			this.navigationPane1.Location = new System.Drawing.Point(0, 120);
			this.navigationPane1.Name = "navigationPane1";
			this.navigationPane1.NavigationBarHeight = 123;
			this.navigationPane1.Size = new System.Drawing.Size(248, 419);
			this.navigationPane1.TabIndex = 17;
			// 
			// navigationPane1.TitlePanel
			// 
			this.navigationPane1.TitlePanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.navigationPane1.TitlePanel.Font = new System.Drawing.Font("Tahoma", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.navigationPane1.TitlePanel.Location = new System.Drawing.Point(0, 0);
			this.navigationPane1.TitlePanel.Name = "panelEx1";
			this.navigationPane1.TitlePanel.Size = new System.Drawing.Size(248, 24);
			this.navigationPane1.TitlePanel.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground;
			this.navigationPane1.TitlePanel.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBackground2;
			this.navigationPane1.TitlePanel.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.navigationPane1.TitlePanel.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.navigationPane1.TitlePanel.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelText;
			this.navigationPane1.TitlePanel.Style.GradientAngle = 90;
			this.navigationPane1.TitlePanel.Style.MarginLeft = 4;
			this.navigationPane1.TitlePanel.TabIndex = 0;
			this.navigationPane1.TitlePanel.Text = "Categories";
			this.navigationPane1.Visible = false;
			// 
			// navigationPanePanel1
			// 
			this.navigationPanePanel1.Controls.Add(this.bar1);
			this.navigationPanePanel1.Controls.Add(this.groupBox1);
			this.navigationPanePanel1.Controls.Add(this.treeView1);
			this.navigationPanePanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.navigationPanePanel1.DockPadding.Left = 1;
			this.navigationPanePanel1.DockPadding.Right = 1;
			this.navigationPanePanel1.DockPadding.Top = 1;
			this.navigationPanePanel1.Location = new System.Drawing.Point(0, 24);
			this.navigationPanePanel1.Name = "navigationPanePanel1";
			this.navigationPanePanel1.ParentItem = this.buttonItem1;
			this.navigationPanePanel1.Size = new System.Drawing.Size(248, 272);
			this.navigationPanePanel1.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel1.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.navigationPanePanel1.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
			this.navigationPanePanel1.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Tile;
			this.navigationPanePanel1.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.navigationPanePanel1.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.navigationPanePanel1.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.navigationPanePanel1.Style.GradientAngle = 90;
			this.navigationPanePanel1.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel1.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel1.TabIndex = 2;
			// 
			// bar1
			// 
			this.bar1.BackgroundImageAlpha = ((System.Byte)(255));
			this.bar1.Dock = System.Windows.Forms.DockStyle.Top;
			this.bar1.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.bar1.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
																				this.item_2732,
																				this.item_2733,
																				this.item_2734,
																				this.item_2735,
																				this.item_2814});
			this.bar1.Location = new System.Drawing.Point(1, 1);
			this.bar1.Name = "bar1";
			this.bar1.Size = new System.Drawing.Size(246, 25);
			this.bar1.Stretch = true;
			this.bar1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.bar1.TabIndex = 8;
			this.bar1.TabStop = false;
			this.bar1.Text = "bar1";
			this.bar1.RecalcSize();
			// 
			// item_2732
			// 
			this.item_2732.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.item_2732.Image = ((System.Drawing.Image)(resources.GetObject("item_2732.Image")));
			this.item_2732.Name = "item_2732";
			this.item_2732.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2732.Text = "Add";
			this.item_2732.Tooltip = "Add new category";
			this.item_2732.Click += new System.EventHandler(this.AddCategoryButton_Click);
			// 
			// item_2733
			// 
			this.item_2733.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.item_2733.Enabled = false;
			this.item_2733.Image = ((System.Drawing.Image)(resources.GetObject("item_2733.Image")));
			this.item_2733.Name = "item_2733";
			this.item_2733.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2733.Text = "Delete";
			this.item_2733.Tooltip = "Delete selected category";
			this.item_2733.Click += new System.EventHandler(this.DeleteCategoryButton_Click);
			// 
			// item_2734
			// 
			this.item_2734.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.item_2734.Enabled = false;
			this.item_2734.Image = ((System.Drawing.Image)(resources.GetObject("item_2734.Image")));
			this.item_2734.Name = "item_2734";
			this.item_2734.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2734.Text = "Assign";
			this.item_2734.Tooltip = "Assign selected photo(s) to selected category";
			this.item_2734.Click += new System.EventHandler(this.AssignButton_Click);
			// 
			// item_2735
			// 
			this.item_2735.Enabled = false;
			this.item_2735.Image = ((System.Drawing.Image)(resources.GetObject("item_2735.Image")));
			this.item_2735.Name = "item_2735";
			this.item_2735.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2735.Text = "up";
			this.item_2735.Tooltip = "Move category up";
			this.item_2735.Click += new System.EventHandler(this.CategoryUpButton_Click);
			// 
			// item_2814
			// 
			this.item_2814.Enabled = false;
			this.item_2814.Image = ((System.Drawing.Image)(resources.GetObject("item_2814.Image")));
			this.item_2814.Name = "item_2814";
			this.item_2814.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2814.Text = "down";
			this.item_2814.Tooltip = "Move category down";
			this.item_2814.Click += new System.EventHandler(this.CategoryDownButton_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButton2);
			this.groupBox1.Controls.Add(this.radioButton1);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this.groupBox1.Location = new System.Drawing.Point(8, 32);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(232, 64);
			this.groupBox1.TabIndex = 7;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Show photos that are in...";
			// 
			// radioButton2
			// 
			this.radioButton2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton2.Location = new System.Drawing.Point(8, 40);
			this.radioButton2.Name = "radioButton2";
			this.radioButton2.Size = new System.Drawing.Size(216, 16);
			this.radioButton2.TabIndex = 1;
			this.radioButton2.Text = "All checked categories";
			this.radioButton2.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// radioButton1
			// 
			this.radioButton1.Checked = true;
			this.radioButton1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton1.Location = new System.Drawing.Point(8, 20);
			this.radioButton1.Name = "radioButton1";
			this.radioButton1.Size = new System.Drawing.Size(216, 16);
			this.radioButton1.TabIndex = 0;
			this.radioButton1.TabStop = true;
			this.radioButton1.Text = "Any checked category";
			this.radioButton1.CheckedChanged += new System.EventHandler(this.radioButton1_CheckedChanged);
			// 
			// buttonItem1
			// 
			this.buttonItem1.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.buttonItem1.Checked = true;
			this.buttonItem1.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem1.Image")));
			this.buttonItem1.Name = "buttonItem1";
			this.buttonItem1.OptionGroup = "navBar";
			this.buttonItem1.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.buttonItem1.Text = "Categories";
			this.buttonItem1.Tooltip = "Categories";
			this.buttonItem1.Click += new System.EventHandler(this.NavigationButton_Click);
			// 
			// navigationPanePanel3
			// 
			this.navigationPanePanel3.Controls.Add(this.textBox1);
			this.navigationPanePanel3.Controls.Add(this.textBox2);
			this.navigationPanePanel3.Controls.Add(this.textBox3);
			this.navigationPanePanel3.Controls.Add(this.textBox4);
			this.navigationPanePanel3.Controls.Add(this.button4);
			this.navigationPanePanel3.Controls.Add(this.button5);
			this.navigationPanePanel3.Controls.Add(this.label4);
			this.navigationPanePanel3.Controls.Add(this.label3);
			this.navigationPanePanel3.Controls.Add(this.label2);
			this.navigationPanePanel3.Controls.Add(this.label1);
			this.navigationPanePanel3.Dock = System.Windows.Forms.DockStyle.Fill;
			this.navigationPanePanel3.DockPadding.Left = 1;
			this.navigationPanePanel3.DockPadding.Right = 1;
			this.navigationPanePanel3.DockPadding.Top = 1;
			this.navigationPanePanel3.Location = new System.Drawing.Point(0, 24);
			this.navigationPanePanel3.Name = "navigationPanePanel3";
			this.navigationPanePanel3.ParentItem = this.buttonItem3;
			this.navigationPanePanel3.Size = new System.Drawing.Size(248, 272);
			this.navigationPanePanel3.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel3.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.navigationPanePanel3.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
			this.navigationPanePanel3.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Tile;
			this.navigationPanePanel3.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.navigationPanePanel3.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.navigationPanePanel3.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.navigationPanePanel3.Style.GradientAngle = 90;
			this.navigationPanePanel3.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel3.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel3.TabIndex = 4;
			// 
			// buttonItem3
			// 
			this.buttonItem3.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.buttonItem3.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem3.Image")));
			this.buttonItem3.Name = "buttonItem3";
			this.buttonItem3.OptionGroup = "navBar";
			this.buttonItem3.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.buttonItem3.Text = "Search";
			this.buttonItem3.Tooltip = "Search";
			this.buttonItem3.Click += new System.EventHandler(this.NavigationButton_Click);
			// 
			// navigationPanePanel2
			// 
			this.navigationPanePanel2.Controls.Add(this.label7);
			this.navigationPanePanel2.Controls.Add(this.label6);
			this.navigationPanePanel2.Controls.Add(this.photoListbox1);
			this.navigationPanePanel2.Controls.Add(this.bar2);
			this.navigationPanePanel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.navigationPanePanel2.DockPadding.Left = 1;
			this.navigationPanePanel2.DockPadding.Right = 1;
			this.navigationPanePanel2.DockPadding.Top = 1;
			this.navigationPanePanel2.Location = new System.Drawing.Point(0, 24);
			this.navigationPanePanel2.Name = "navigationPanePanel2";
			this.navigationPanePanel2.ParentItem = this.buttonItem2;
			this.navigationPanePanel2.Size = new System.Drawing.Size(248, 272);
			this.navigationPanePanel2.Style.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel2.Style.BackColor1.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground;
			this.navigationPanePanel2.Style.BackColor2.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.BarBackground2;
			this.navigationPanePanel2.Style.BackgroundImagePosition = DevComponents.DotNetBar.eBackgroundImagePosition.Tile;
			this.navigationPanePanel2.Style.Border = DevComponents.DotNetBar.eBorderType.SingleLine;
			this.navigationPanePanel2.Style.BorderColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.PanelBorder;
			this.navigationPanePanel2.Style.ForeColor.ColorSchemePart = DevComponents.DotNetBar.eColorSchemePart.ItemText;
			this.navigationPanePanel2.Style.GradientAngle = 90;
			this.navigationPanePanel2.StyleMouseDown.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel2.StyleMouseOver.Alignment = System.Drawing.StringAlignment.Center;
			this.navigationPanePanel2.TabIndex = 3;
			// 
			// label7
			// 
			this.label7.Location = new System.Drawing.Point(104, 32);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(72, 16);
			this.label7.TabIndex = 11;
			this.label7.Text = "0";
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 32);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(104, 16);
			this.label6.TabIndex = 10;
			this.label6.Text = "Connected photos:";
			// 
			// photoListbox1
			// 
			this.photoListbox1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.photoListbox1.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.photoListbox1.IntegralHeight = false;
			this.photoListbox1.Location = new System.Drawing.Point(4, 52);
			this.photoListbox1.Name = "photoListbox1";
			this.photoListbox1.Size = new System.Drawing.Size(240, 214);
			this.photoListbox1.TabIndex = 12;
			this.photoListbox1.DoubleClick += new System.EventHandler(this.photoListbox1_DoubleClick);
			this.photoListbox1.SelectedIndexChanged += new System.EventHandler(this.photoListbox1_SelectedIndexChanged);
			// 
			// bar2
			// 
			this.bar2.BackgroundImageAlpha = ((System.Byte)(255));
			this.bar2.Dock = System.Windows.Forms.DockStyle.Top;
			this.bar2.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.World);
			this.bar2.Items.AddRange(new DevComponents.DotNetBar.BaseItem[] {
																				this.item_2921,
																				this.item_2922});
			this.bar2.Location = new System.Drawing.Point(1, 1);
			this.bar2.Name = "bar2";
			this.bar2.Size = new System.Drawing.Size(246, 25);
			this.bar2.Stretch = true;
			this.bar2.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.bar2.TabIndex = 18;
			this.bar2.TabStop = false;
			this.bar2.Text = "bar2";
			this.bar2.RecalcSize();
			// 
			// item_2921
			// 
			this.item_2921.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.item_2921.Enabled = false;
			this.item_2921.Image = ((System.Drawing.Image)(resources.GetObject("item_2921.Image")));
			this.item_2921.Name = "item_2921";
			this.item_2921.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2921.Text = "Connect";
			this.item_2921.Click += new System.EventHandler(this.ConnectButton_Click);
			// 
			// item_2922
			// 
			this.item_2922.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.item_2922.Enabled = false;
			this.item_2922.Image = ((System.Drawing.Image)(resources.GetObject("item_2922.Image")));
			this.item_2922.Name = "item_2922";
			this.item_2922.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_2922.Text = "Remove";
			this.item_2922.Click += new System.EventHandler(this.RemoveConnectionButton_Click);
			// 
			// buttonItem2
			// 
			this.buttonItem2.ButtonStyle = DevComponents.DotNetBar.eButtonStyle.ImageAndText;
			this.buttonItem2.Image = ((System.Drawing.Image)(resources.GetObject("buttonItem2.Image")));
			this.buttonItem2.Name = "buttonItem2";
			this.buttonItem2.OptionGroup = "navBar";
			this.buttonItem2.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.buttonItem2.Text = "Connected Photos";
			this.buttonItem2.Tooltip = "Connected Photos";
			this.buttonItem2.Click += new System.EventHandler(this.NavigationButton_Click);
			// 
			// item_3034
			// 
			this.item_3034.Name = "item_3034";
			this.item_3034.Style = DevComponents.DotNetBar.eDotNetBarStyle.Office2003;
			this.item_3034.Text = "New Button";
			// 
			// Mainwin
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(742, 561);
			this.Controls.Add(this.photoThumbnailView1);
			this.Controls.Add(this.navigationPane1);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.barLeftDockSite);
			this.Controls.Add(this.barRightDockSite);
			this.Controls.Add(this.barBottomDockSite);
			this.Controls.Add(this.barTopDockSite);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MinimumSize = new System.Drawing.Size(750, 590);
			this.Name = "Mainwin";
			this.Text = "ShotKeeper - No Catalog Loaded";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.Mainwin_Closing);
			this.Load += new System.EventHandler(this.Mainwin_Load);
			this.panel1.ResumeLayout(false);
			this.navigationPane1.ResumeLayout(false);
			this.navigationPanePanel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.navigationPanePanel3.ResumeLayout(false);
			this.navigationPanePanel2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main() 
		{
			// Mainwin_Load does the real start-up work: config, catalogue, plug-ins and the file
			// watcher.
			Application.Run(new Mainwin());
		}


		/// <summary>
		/// Rebuilds the thumbnail list from the current filters: checked categories, rating, search
		/// text and sort order. Any exception leaves the view as far as it got and is shown.
		/// </summary>
		private void UpdatePhotoView()
		{
			// Declared outside the try block so the catch can close the connection only when one
			// was created.
			DBUtils db = null;
			try
			{

				Cursor.Current = Cursors.WaitCursor;
				Trace.WriteLine("photoThumbnailView1.CanShowPhotoCount: " + photoThumbnailView1.CanShowPhotoCount);
				photoThumbnailView1.ClearPhotolist();

				db = new DBUtils(m_cfg);
				db.Connect();

				// Each row of the GetPhotoDetails view is one photo-category pair. The view uses a
				// LEFT JOIN, so an uncategorised photo gives one row with a null CategoryID. The
				// later GROUP BY folds the rows back into one per photo, and Count(CategoryID)
				// becomes its category count, which is 0 for an uncategorised photo.
				string sql = "SELECT ID, PhotoFilename, ExifDateTime, Count(CategoryID) AS CatCount," +
					" DayOfYear, TimeOfDay, Rating FROM GetPhotoDetails";

				bool addedWhereClause = false;

				// The WHERE clause keeps only rows belonging to checked categories. Key 1 is
				// turned into CategoryID IS NULL, so checking the category whose ID is 1 matches
				// photos with no category.
				if (m_CheckedCategories.Count>0)
				{
					if (!addedWhereClause)
					{
						sql += " WHERE ";
						addedWhereClause = true;
					}
					else
						sql += " ";

					// The category conditions are bracketed together, so a rating condition
					// joined with AND applies to all of them.
					sql += "(";
					foreach(object key in m_CheckedCategories.Keys)
					{
						if (Convert.ToInt32(key) == 1)
							sql += " (CategoryID IS NULL) OR";
						else
							sql += " (CategoryID = "+key+") OR";
					}
					// Drops the trailing " OR" (3 characters) and closes the bracket. For example,
					// "( (CategoryID = 4) OR (CategoryID = 9) OR" becomes
					// "( (CategoryID = 4) OR (CategoryID = 9))".
					sql = sql.Remove(sql.Length -3,3) + ")";
				}

				// add rating where clause
				if( ((ComboBoxItem)dotNetBarManager1.GetItem("item_987")).SelectedIndex > 0)
				{
					if (!addedWhereClause)
					{
						sql += " WHERE ";
						addedWhereClause = true;
					}
					else
						sql += " AND ";
				
					// The index of item_987 picks the comparison: 1 is at least, 2 is exactly and
					// 3 is at most. The index of item_1800 is the rating value. For example,
					// indexes 1 and 3 append (Rating >= 3), and index 0 of item_987 adds no rating
					// condition.
					sql += "(Rating ";
					switch( ((ComboBoxItem)dotNetBarManager1.GetItem("item_987")).SelectedIndex)
					{
						case 1:
							sql += ">= ";
							break;
						case 2:
							sql += "= ";
							break;
						case 3:
							sql += "<= ";
							break;
					}
					sql +=  ((ComboBoxItem)dotNetBarManager1.GetItem("item_1800")).SelectedIndex + ")";
				}
		
				// PhotoCaption, PhotoComments and PhotoPath are grouped as well, so the search
				// condition placed in HAVING may name those columns.
				sql += " GROUP BY ID, PhotoFilename, ExifDateTime, DayOfYear, TimeOfDay, PhotoCaption, PhotoComments, PhotoPath, Rating";

				bool extraQueryAdded = false;
					
				// With two or more checked categories and radioButton2 on, a photo must be in
				// every checked one. After the WHERE, a photo in k checked categories has k rows,
				// so count >= N keeps only full matches. For example, with categories 4, 7 and 9
				// checked, a photo in 4 and 9 counts 2 and is dropped.
				if (m_CheckedCategories.Count>1)
				{
					if (radioButton2.Checked)
					{
						sql += " HAVING count(categoryID)>=" + m_CheckedCategories.Count + "";
						extraQueryAdded = true;
					}
				}
				

				// The search terms join the HAVING clause, after the category count test when that
				// test is present.
				if (m_SearchStr!="")
				{
					if (extraQueryAdded)
						sql += " AND "+m_SearchStr;
					else
						sql += " HAVING "+m_SearchStr;  
				}
				// The status text is written here from the view as it stands, and it is written
				// again once the new rows are loaded.
				dotNetBarManager1.GetItem("item_157").Text = "Currently showing "+photoThumbnailView1.CurrentPhotoCount+" photos";
				// Because the search text is cleared here, any later rebuild, such as a sort
				// change or a category check, runs without the search terms until Search is
				// pressed again.
				m_SearchStr = "";

				// The index of item_856 picks the order. Indexes 0 and 1 put the newest day first,
				// with time ascending or descending within each day. Index 2 is oldest first,
				// indexes 3 and 5 sort by file name descending or ascending, and indexes 4 and 6
				// sort by path then file name. Any other index adds no ORDER BY.
				int sortby = ((ComboBoxItem)dotNetBarManager1.GetItem("item_856")).SelectedIndex;
				switch( sortby )
				{
					case 0:
						sql += " ORDER BY DayOfYear DESC, TimeOfDay";
						break;
					case 1:
						sql += " ORDER BY DayOfYear DESC, TimeOfDay DESC";
						break;
					case 2:
						sql += " ORDER BY DayOfYear, TimeOfDay";
						break;
					case 3:
						sql += " ORDER BY PhotoFilename DESC";
						break;
					case 4:
						sql += " ORDER BY PhotoPath DESC, PhotoFilename DESC";
						break;
					case 5:
						sql += " ORDER BY PhotoFilename";
						break;
					case 6:
						sql += " ORDER BY PhotoPath, PhotoFilename";
						break;
				}

				// Column positions follow the SELECT list: 0 ID, 1 file name, 2 EXIF date, 3
				// category count, 6 rating.
				OleDbDataReader dr = db.OpenSql(sql); 
				while(dr.Read())
				{
					LanleTor.PhotoThumbnailView.PhotoInfo info = new LanleTor.PhotoThumbnailView.PhotoInfo();
					info.m_PhotoID = Convert.ToInt32(dr[0]);
					info.m_FileName = dr[1].ToString();
					info.m_Date = dr[2].ToString();
					info.m_Rating = dr.GetInt32(6);
					try
					{
						// A category count above zero marks the thumbnail as categorised. If the
						// value cannot be read as an integer, the photo stays unmarked rather than
						// stopping the load.
						if (dr.GetInt32(3) > 0)
							info.m_IsInCategory = true;
					}
					catch(Exception e){}

					photoThumbnailView1.AddPhoto(info, true);
				}
				
				Trace.WriteLine("loaded "+photoThumbnailView1.CurrentPhotoCount+" photodata from the db");
				db.Close();
				// The view is redrawn only after the connection is closed, so the whole list is in
				// place before painting.
				photoThumbnailView1.UpdateView(true);
				
				

				// The status text now reflects the rows just loaded.
				dotNetBarManager1.GetItem("item_157").Text = "Currently showing "+photoThumbnailView1.CurrentPhotoCount+" photos";
				m_SearchStr = "";
				Cursor.Current = Cursors.Default;

				// Passing null takes the handler's reset path. It disables every photo-dependent
				// command and clears the floating windows, matching the empty selection after a
				// rebuild.
				photoThumbnailView1_SelectionChanged(null, null);

			}
			catch(Exception e)
			{
				// The connection is closed and the error shown; the view keeps what it got.
				if (db != null)
					db.Close();
				Cursor.Current = Cursors.Default;
				MessageBox.Show(this, "Failed to read the photos: "+e.Message, "Catalog Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void LoadZoomSize()
		{
			// The stored ZoomFactor is a thumbnail size percent, while the bar runs from 0 to
			// TickMax (70). The offset of 30 maps the bar to 30–100 percent. The default of 60
			// puts the knob at tick 30.
			zoomBar1.TickPosition = m_cfg.GetInt("ZoomFactor", 60) - 30;
			dotNetBarManager1.GetItem("item_3072").Enabled = (zoomBar1.TickPosition != 0);
			dotNetBarManager1.GetItem("item_3074").Enabled = (zoomBar1.TickPosition != zoomBar1.TickMax);
		}

		private void SaveZoomSize()
		{
			// This is the inverse of LoadZoomSize. For example, tick 35 is stored as 65.
			m_cfg.UpdateValue("ZoomFactor", zoomBar1.TickPosition + 30);
		}


		/// <summary>
		/// Rebuilds the secondary editor submenu from SecEditorCount and SecEditorname0..n-1. Every
		/// entry shares the name "SecEditorClicked" and is told apart by its text in
		/// SecondaryEditor_Click.
		/// </summary>
		private void MakeSecondaryEditorMenu()
		{
			ButtonItem menu1 = (ButtonItem)dotNetBarManager1.GetItem("item_1431", true);

			// The submenu is rebuilt from scratch, so entries removed in the options dialog
			// disappear.
			menu1.SubItems.Clear();

			// The count comes first, and names are read by index below it.
			int scount = m_cfg.GetInt("SecEditorCount", 0);

			// SelectionChanged disables the menu again when the selection is not a single photo and
			// enables it for a single photo.
			if (scount > 0)
				menu1.Enabled = true;

			// With a count of 2, two entries are built, labelled from SecEditorname0 and
			// SecEditorname1.
			for(int i=0; i<scount; i++)
			{
				ButtonItem m2 = new ButtonItem("SecEditorClicked", m_cfg.GetString("SecEditorname"+i));
				menu1.SubItems.Add(m2);
			}
		}

		private string GetPluginMenuitemId(int PluginId, int ItemId)
		{
			// Plug-in 2, item 7 becomes "pluginmenuitem_2_7". HandlePluginMenuClick splits the
			// name at its first and last underscores to get both numbers back.
			return "pluginmenuitem_"+PluginId+"_"+ItemId;
		}

		private void SetPluginMenuItemsState(int SelPhotoCount)
		{
			int plugid = 0;
			foreach(PluginItem pitem in m_Plugins)
			{

				// The top-level bar item of each plug-in carries the ID of its first menu item, in
				// both menu shapes LoadPlugins builds. Enabling it therefore also governs any
				// submenu under it.
				string itemid = GetPluginMenuitemId(plugid, ((SKPluginDefs.PluginMenuItem) pitem.m_Menuitems[0]).m_Id);
				ButtonItem bitem = (ButtonItem)dotNetBarManager1.GetItem(itemid, true);

				// The selection count is matched against what the plug-in declares. For example, a
				// count of 1 enables both single-photo and one-or-more plug-ins but not
				// multi-photo ones.
				switch(pitem.m_Plugin.GetPhotoNeeds())
				{
					case SKPluginDefs.PluginPhotoNeeds.NoPhotosNeeded:
						bitem.Enabled = true;
						break;
					case SKPluginDefs.PluginPhotoNeeds.OnePhotoSelectedNeeded:
						bitem.Enabled = (SelPhotoCount == 1);
						break;
					case SKPluginDefs.PluginPhotoNeeds.MultiplePhotosSelectedNeeded:
						bitem.Enabled = (SelPhotoCount >1);
						break;
					case SKPluginDefs.PluginPhotoNeeds.OnePhotoSelectedOrMultiple:
						bitem.Enabled = (SelPhotoCount >=1);
						break;
				}
				// The counter runs in step with list positions, which are the numbers used in the
				// item names.
				plugid +=1;
			}

		}

		private void LoadPlugins()
		{
			Microsoft.Win32.RegistryKey lmachine = Microsoft.Win32.Registry.LocalMachine;
			// CreateSubKey opens the key, or creates it when absent, so the loop below always has
			// a key to enumerate. Each subkey name is passed to the assembly loader, and the
			// subkey's ClassName value names the type to create.
			Microsoft.Win32.RegistryKey plugKey = lmachine.CreateSubKey("Software\\ShotKeeper\\Plug-Ins");

			ButtonItem menu1 = (ButtonItem)dotNetBarManager1.GetItem("item_plugins");
			// The Plug-ins menu shows whenever any subkey exists, even if every plug-in then fails
			// to load.
			menu1.Visible = plugKey.SubKeyCount > 0;

			foreach(string key in plugKey.GetSubKeyNames())
			{
				try
				{
					System.Reflection.Assembly lib = System.Reflection.Assembly.LoadWithPartialName( key.ToString() );
					
					Microsoft.Win32.RegistryKey activeplug = plugKey.CreateSubKey(key);
					// When ClassName is absent, the empty string is passed to CreateInstance. Any
					// exception in this block is swallowed by the empty catch, and that plug-in is
					// skipped.
					SKPluginDefs.ISKPlugin plug = (SKPluginDefs.ISKPlugin) lib.CreateInstance( activeplug.GetValue("ClassName", "").ToString()); 
					activeplug.Close();

					PluginItem pitem = new PluginItem();
					pitem.m_Plugin = plug;
					pitem.m_Menuitems = plug.GetMenuItems();
					
					// A plug-in without menu items is dropped before Initialize and before it is
					// added. As a result, list positions stay equal to the numbers in the menu
					// item names.
					if (pitem.m_Menuitems.Count == 0)
						continue;


					plug.Initialize(this);
					
					m_Plugins.Add(pitem);

					// A single item goes straight into the Plug-ins menu. It is enabled at once
					// only for plug-ins that need no photos, and SetPluginMenuItemsState adjusts
					// it on each selection change.
					if (pitem.m_Menuitems.Count == 1)
					{
						SKPluginDefs.PluginMenuItem m = (SKPluginDefs.PluginMenuItem)pitem.m_Menuitems[0];
						// m_Plugins.Count-1 is the index the plug-in was just added at.
						ButtonItem m2 = new ButtonItem(GetPluginMenuitemId(m_Plugins.Count-1, m.m_Id), m.m_Name);
						menu1.SubItems.Add(m2);
						m2.Enabled = (plug.GetPhotoNeeds() == SKPluginDefs.PluginPhotoNeeds.NoPhotosNeeded);
					}
					else
					{
						// With several items, the first becomes a submenu header in the Plug-ins
						// menu and the others are nested under it. Clicking the header also
						// dispatches its own menu ID.
						bool first = true;
						ButtonItem newmenu = null;
						foreach(SKPluginDefs.PluginMenuItem m in pitem.m_Menuitems)
						{
							if (first)
							{
								first = false;
								newmenu = new ButtonItem(GetPluginMenuitemId(m_Plugins.Count-1, m.m_Id), m.m_Name); 
								menu1.SubItems.Add(newmenu);
								newmenu.Enabled = (plug.GetPhotoNeeds() == SKPluginDefs.PluginPhotoNeeds.NoPhotosNeeded);
							}
							else
							{
								ButtonItem m2 = new ButtonItem(GetPluginMenuitemId(m_Plugins.Count-1, m.m_Id), m.m_Name);
								newmenu.SubItems.Add(m2);
							}
						}
					}
				}
				catch
				{
				}
			}
			plugKey.Close();
			lmachine.Close();
		}



		private TreeNode FindNodeFromDBID(TreeNode root, int id)
		{
			try
			{
				// This is a depth-first search on the Tag (the category ID). It returns null when
				// no node matches, or when a Tag cannot be converted to an integer.
				if ( Convert.ToInt32( root.Tag )== id)
					return root;



				foreach(TreeNode t in root.Nodes)
				{
					if ( Convert.ToInt32( t.Tag )!= id)
					{
						TreeNode n = FindNodeFromDBID(t, id);
						if (n != null)
							return n;
					}
					else
						return t;
				}

				return null;
	
			}
			catch(Exception e)
			{
				return null;
			}
		}

		private void LoadCategories()
		{

			try
			{

				treeView1.BeginUpdate();

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				OleDbDataReader dr = db.OpenSql("SELECT ID, CategoryParent, CategoryName FROM GetCategories");
				while(dr.Read())
				{

					// Parent 0 marks a top-level category.
					if (dr.GetInt32(1) == 0)
					{
						TreeNode n = new TreeNode(dr.GetString(2));
						n.Tag  = dr.GetInt32(0);
						treeView1.Nodes.Add(n);
					}
					else
					{
						// The parent is searched under every root in turn.
						TreeNode foundparent = null;
						foreach(TreeNode pr in treeView1.Nodes)
						{
							TreeNode parent = FindNodeFromDBID(pr, dr.GetInt32(1));

							if (parent != null)
							{
								foundparent = parent;
								break;
							}
						}
					
						// A child is attached only if its parent node already exists. The query
						// order must therefore bring parents before children, and a row whose
						// parent has not appeared yet is not shown.
						if (foundparent != null)
						{
							TreeNode n = new TreeNode(dr.GetString(2));
							n.Tag   = dr.GetInt32(0);

							foundparent.Nodes.Add(n);
						}
					}
				}

				// The first reader is closed before the same connection opens the second query.
				db.CloseReader();

				// expand saved expanded nodes
				dr = db.OpenSql("SELECT ID, Expanded FROM GetCategories");
				// Expansion runs as a second pass, after the whole tree exists, so that a node can
				// be found wherever it sits.
				while(dr.Read())
				{
					if (dr.GetBoolean(1) == true)
					{
						TreeNode foundparent = null;
						foreach(TreeNode pr in treeView1.Nodes)
						{
							TreeNode parent = FindNodeFromDBID(pr, dr.GetInt32(0));

							if (parent != null)
							{
								foundparent = parent;
								break;
							}
						}
					
						if (foundparent != null)
							foundparent.Expand();
					}
				}
				
				db.Close();

				treeView1.EndUpdate();
			}
			catch(Exception e)
			{
			}

		}

		private void SaveCategoryNode(TreeNode node, ref int SortOrder, DBUtils db)
		{
			try
			{
				// The counter is shared by reference across the recursion, so the numbering is a
				// pre-order walk. For roots A (with child B) and C, the sort orders are A=1, B=2,
				// C=3, which reproduces the on-screen order when the categories are loaded again.
				SortOrder += 1; 

				Trace.WriteLine("saving node: "+node.Text+", sortorder: "+SortOrder);

				int parent = 0;
				if (node.Parent!=null)
					parent = Convert.ToInt32( node.Parent.Tag );


				// Each node's expanded state, label, position and parent are written back. This is
				// how renames, moves and drag-and-drop changes in the tree reach the database.
				db.InsertSql("UPDATE GetCategories SET Expanded = "+ (Convert.ToInt32(node.IsExpanded)).ToString() +", CategoryName = '"+DBUtils.SecureSqlString(node.Text)+"', SortOrder = "+SortOrder.ToString()+", CategoryParent = "+parent+" WHERE (ID = "+ Convert.ToInt32(node.Tag).ToString()+")");

				foreach(TreeNode n in node.Nodes)
				{
					SaveCategoryNode(n, ref SortOrder, db);
				}

			}
			catch(Exception e)
			{
			}
		}

		private void SaveCategories()
		{
			// Nothing is written until a catalogue has loaded, which covers closing or switching
			// after a failed start.
			if (!m_CatalogLoaded)
				return;

			try
			{
				// save tree and sortorder
				int so = 0;

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				foreach(TreeNode n in treeView1.Nodes)
				{
					SaveCategoryNode(n, ref so, db);
				}
				db.Close();

			
			}
			catch(Exception e)
			{
			}
		}

		private void CreateNewCategory()
		{
			try
			{
				NewCategory ncat = new NewCategory();
				ncat.SetCfg(m_cfg);

				TreeNode sn = treeView1.SelectedNode;
				
				// With no selection, or with category 1 selected, the new category can only be
				// top-level, so the checkbox is forced on and locked.
				if (sn == null || Convert.ToInt32(treeView1.SelectedNode.Tag) == 1)
				{
					ncat.checkBox1.Checked = true;
					ncat.checkBox1.Enabled = false;
				}
				else
					ncat.checkBox1.Checked = false;

				
				

				if (ncat.ShowDialog() != DialogResult.OK)
					return;



				// An unchecked box means "make it a child of the selected category".
				bool makeasub = !ncat.checkBox1.Checked;

				TreeNode n;
				int pid = 0;

				if (makeasub)
				{
					// The node is added before the database insert so that its label can be read
					// back for the SQL.
					n = treeView1.SelectedNode.Nodes.Add(ncat.textBox1.Text);
					treeView1.SelectedNode.Expand();
					// The parent now has children and cannot be deleted, as treeView1_AfterSelect rules.
					item_2733.Enabled = false;
					pid = Convert.ToInt32(treeView1.SelectedNode.Tag);
				}
				else
					n = treeView1.Nodes.Add(ncat.textBox1.Text);

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				// The new row starts collapsed and without a sort order. SaveCategories assigns
				// the order when the window closes or another catalogue is opened.
				int nc = db.InsertSql("INSERT INTO GetCategories (CategoryName, CategoryParent, Expanded) VALUES ('"+
					DBUtils.SecureSqlString(n.Text)+"', "+ pid +", 0)");
				db.Close();

				// The value InsertSql returns becomes the node's Tag, which every other method
				// reads as the category's ID.
				n.Tag = nc;

			}
			catch(Exception e)
			{
			}
		}
		

		private void DeleteCategory()
		{
			try
			{
				// Category 1 stands for the uncategorised photos, so it can never be deleted.
				// Other callers reach here only for leaf categories.
				if (Convert.ToInt32(treeView1.SelectedNode.Tag) == 1)
				{
					MessageBox.Show("You can not delete this category...");
					return;
				}

				if (MessageBox.Show("Are you sure you want to delete the following category: "+treeView1.SelectedNode.Text, "Confirm Delete", MessageBoxButtons.YesNo) == DialogResult.Yes)
				{
					Trace.WriteLine("deleting category: "+treeView1.SelectedNode.Text);

					DBUtils db = new DBUtils(m_cfg);
					db.Connect();
					// The category row and all its photo bindings are deleted, but the photos
					// themselves stay.
					db.ExecuteSql("DELETE FROM GetCategories WHERE (ID = "+treeView1.SelectedNode.Tag+")");
					db.ExecuteSql("DELETE FROM GetCategoryBindings WHERE (CategoryID = "+treeView1.SelectedNode.Tag+")");
					db.Close();

					// The node is removed only after both deletes have run. If a delete throws,
					// the catch leaves the tree unchanged.
					treeView1.SelectedNode.Remove();
					UpdatePhotoView();
				}
			}
			catch(Exception e)
			{
			}
		}



		private void AssignSelectedCategoryToSelectedPhotos()
		{

			try
			{
				// With no photo selected, nothing happens.
				if (photoThumbnailView1.GetSelectedItemIDs.Count<1)
					return;

				// Photos cannot be bound to category 1, because that category is matched by the
				// absence of bindings.
				if (Convert.ToInt32(treeView1.SelectedNode.Tag) == 1)
				{
					MessageBox.Show("Can not assign to this category");
					return;
				}

				Int32 catid = Convert.ToInt32(treeView1.SelectedNode.Tag);

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				foreach(Int32 i in photoThumbnailView1.GetSelectedItemIDs)
				{
					Trace.WriteLine("adding photo "+i+" to category "+catid);
					// One binding row is written per selected photo. The thumbnail is marked as
					// categorised at the same time, so the view updates without a full reload.
					db.ExecuteSql("INSERT INTO GetCategoryBindings (CategoryID, PhotoID) VALUES ("+catid+", "+i+")");

					photoThumbnailView1.AddCategoryToPhoto(i);
				}
				db.Close();

				// The view is redrawn in place rather than rebuilt, so the current filter and
				// scroll position stay as they are.
				photoThumbnailView1.NewInGroupImages = true;
				photoThumbnailView1.UpdateView(false);

		

			}
			catch(Exception e)
			{
			}

		}


		

		private void AdvFullViewerClosingDown(object sender, ClosingDownEventArgs  e)
		{
			AdvPhotoViewer viewer = (AdvPhotoViewer)sender;
			// If the viewer deleted files, the list is rebuilt before reselecting. The viewer's
			// last photo is then selected in the grid.
			if (viewer.FilesDeleted)
				UpdatePhotoView();

			photoThumbnailView1.SetSelectionSinglePhoto(viewer.ShowingID);
			m_LastSelectedPhotoID = viewer.ShowingID;	
		}

		private void AdvFullViewerPhotoChanged(object sender, PhotoChangedEventArgs e)
		{
			try
			{
				// The two windows are updated independently, so one that is closed or null does
				// not stop the other.
				m_PhotoHistogram.LoadImage(e.PhotoID);
			}
			catch(Exception e2){}

			try
			{
				m_PhotoProperties.EnableAll(true);
				m_PhotoProperties.LoadImage(e.PhotoID);	
			}
			catch(Exception e2){}
		}


		private void ShowFullPhoto()
		{
			if (photoThumbnailView1.GetSelectedItemIDs.Count<1)
				return;
		
			Cursor.Current = Cursors.WaitCursor;

			AdvPhotoViewer viewer = new AdvPhotoViewer();
			viewer.ClosingDown += new AdvPhotoViewer.ClosingDownEventHandler(this.AdvFullViewerClosingDown);
			viewer.PhotoChanged += new AdvPhotoViewer.PhotoChangedEventHandler(this.AdvFullViewerPhotoChanged);
			viewer.Owner = this;
			viewer.SetCfg(m_cfg);
			ArrayList selarray = photoThumbnailView1.GetSelectedItemIDs;
	
			// A single selected photo opens the viewer over the whole current list. Two or more
			// limit the viewer to the selection.
			if (selarray.Count < 2)
				viewer.Photos = photoThumbnailView1.PhotoIDsList; 
			else
				viewer.Photos = selarray;
			
			viewer.Show();

			Cursor.Current = Cursors.Default;
		}


		private bool DeleteSelectedPhotos()
		{
			Cursor.Current = Cursors.WaitCursor;

			if (photoThumbnailView1.GetSelectedItemIDs.Count>0)
			{
				bool deleteFiles = false;
				// The confirmation dialog also decides, through the ref flag, whether files on
				// disk are deleted as well as the catalogue entries.
				if (SharedFunctions.ConfirmDelete(m_cfg, ref deleteFiles))
				{
					DBUtils db = new DBUtils(m_cfg);
					db.Connect();

					foreach(Int32 i in photoThumbnailView1.GetSelectedItemIDs)
					{
						SharedFunctions.DeletePhoto( i, deleteFiles, db, m_cfg);
					}

					db.Close();
					

					// A true return tells the caller to rebuild the grid. This method only
					// refreshes the connected-photo list.
					UpdateConnectedPhotosView();
					Cursor.Current = Cursors.Default;
					return true;
				}
			}
			Cursor.Current = Cursors.Default;
			return false;
		}

		
		private void CloseFloatingWindow(Form form, string name)
		{
			try
			{
				form.Close(); 
				
			}
			catch(Exception e)	{}
		}


		private void SaveFloatingVisibleState(Form form, string name)
		{
			try
			{
				// The visible state is stored so that LoadFloatingWindows can reopen the window on
				// the next start.
				if (form.Visible)
					m_cfg.UpdateBool(name, true);
				else
					m_cfg.UpdateBool(name, false);
			}
			catch(Exception e)	
			{
				// A window that was never created or has been closed throws here, and it is
				// recorded as hidden.
				m_cfg.UpdateBool(name, false);
			}
		}

		private void SaveFloatingWindows()
		{
			// Each window's state is saved before it is closed, because closing hides it.
			SaveFloatingVisibleState(m_PhotoProperties, "PhotoPropertiesVisible");
			CloseFloatingWindow(m_PhotoProperties, "PhotoPropertiesVisible");
			SaveFloatingVisibleState(m_PhotoHistogram, "PhotoHistogramVisible");
			CloseFloatingWindow(m_PhotoHistogram, "PhotoHistogramVisible");
		}

	
		private void LoadPhotoProperties()
		{
			m_PhotoProperties = new PhotoProperties();
			m_PhotoProperties.SetCfg(m_cfg);
			m_PhotoProperties.Owner = this;
			m_PhotoProperties.Show();

			// A newly opened window shows the last selected photo straight away.
			if (m_LastSelectedPhotoID != -1)
			{
				try
				{
					m_PhotoProperties.EnableAll(true);
					m_PhotoProperties.LoadImage(m_LastSelectedPhotoID);
				}
				catch(Exception e){}
			}
		}
		
		private void LoadPhotoHistogram()
		{
			m_PhotoHistogram= new PhotoHistogram();
			m_PhotoHistogram.SetCfg(m_cfg);
			m_PhotoHistogram.Owner = this;
			m_PhotoHistogram.Show();

			if (m_LastSelectedPhotoID != -1)
			{
				try
				{	
					m_PhotoHistogram.LoadImage(m_LastSelectedPhotoID);
				}
				catch(Exception e){}
			}
		}
		
		
		private void LoadFloatingWindows()
		{
			// Both windows open before LoadCatalog, so the selection reset at the end of the first
			// UpdatePhotoView reaches them.
			if (m_cfg.GetBool("PhotoPropertiesVisible", false))
				LoadPhotoProperties();
			if (m_cfg.GetBool("PhotoHistogramVisible", false))
				LoadPhotoHistogram();
			
		}

		private void CreateDefaultCatalog()
		{
			try
			{
				// The default catalogue is a copy of ShotKeeper.dat from the program folder,
				// placed in the user's Pictures folder. The copy does not overwrite an existing
				// file, and CurrentCatalog is set only after the copy succeeds. Any failure is
				// swallowed.
				Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)+"\\ShotKeeper");
				string file = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)+"\\ShotKeeper\\default.nsp";
				File.Copy( Path.GetDirectoryName(Application.ExecutablePath) + "\\ShotKeeper.dat", file, false); 
				m_cfg.UpdateValue("CurrentCatalog", file); 
			}
			catch(Exception e)
			{
			}
		}

		private bool LoadCatalog()
		{
			string file = m_cfg.GetString("CurrentCatalog", "");
			// An empty setting or an absent file leaves the window as it is and returns false.
			if (file == "") 
				return false;

			if (!File.Exists(file))
				return false;


			// clear categories  
			treeView1.Nodes.Clear();
			// The checked set is cleared together with the tree, since its keys are IDs from the
			// old catalogue.
			m_CheckedCategories.Clear();

			// Categories load before photos, although the photo query itself depends only on the
			// now-empty checked set.
			LoadCategories();
			UpdatePhotoView();
		

			// The flag is set only after loading, which gives SaveCategories something to write
			// back.
			m_CatalogLoaded = true;
			this.Text = "ShotKeeper - "+Path.GetFileNameWithoutExtension(file);
			
			return true;
		}

		private void CheckDBContent()
		{
			try
			{
				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				// The probe selects no rows because of WHERE (0=1). It succeeds only if the object
				// and column exist, and the code treats a null reader as the sign that they do
				// not.
				OleDbDataReader dr = db.OpenSql("SELECT * from PhotoLinkGroups WHERE (0=1)");
				if (dr == null)
				{
					// Adds the photo-group table that the connect-photos feature uses.
					db.ExecuteSql("CREATE TABLE PhotoLinkGroups(GroupID Int, PhotoID Int)");
					db.ExecuteSql("CREATE INDEX PhotoLinksii ON PhotoLinkGroups(GroupID, PhotoID) WITH PRIMARY");
				}
				db.CloseReader();

				// check if we have a rating field and fix update the object
				dr = db.OpenSql("SELECT Rating from GetPhotoDetails WHERE (0=1)");
				if (dr == null)
				{
					// The view is dropped and rebuilt when it lacks a Rating column. The new
					// definition adds Rating and splits ExifDateTime into a date part and a time
					// part.
					db.ExecuteSql("DROP VIEW GetPhotoDetails");
					// The stored date is a day count plus a day fraction. Int() takes the day,
					// which is used for DayOfYear, and the remainder is the time of day. A value
					// ending in .75, for example, yields a TimeOfDay of 18:00.
					db.ExecuteSql("CREATE VIEW GetPhotoDetails AS SELECT Photos.ID, Photos.PhotoPath, Photos.PhotoFilename, Photos.ExifDateTime, Photos.Rating, CDate(Int([ExifDateTime])) AS DayOfYear, CDate(CDbl([ExifDateTime])-Int([ExifDateTime])) AS TimeOfDay, CategoryBindings.CategoryID, PhotoComments.PhotoCaption, PhotoComments.PhotoComments FROM (Photos LEFT JOIN CategoryBindings ON Photos.ID = CategoryBindings.PhotoID) LEFT JOIN PhotoComments ON Photos.ID = PhotoComments.PhotoID");
				}
			
				db.CloseReader();

				// PhotoRating is created on its own when absent, independent of the view check
				// above.
				dr = db.OpenSql("SELECT Rating from PhotoRating WHERE (0=1)");
				if (dr == null)
				{
					db.ExecuteSql("CREATE VIEW PhotoRating AS SELECT ID, Rating FROM Photos");
				}

				db.CloseReader();
				db.Close();


			}
			catch(Exception e)
			{
			}
		}

		private void SaveRating(int Value)
		{
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			// Each selected photo gets the rating both in the grid's data and in the database. The
			// grid is then redrawn without reloading.
			foreach(int id in photoThumbnailView1.GetSelectedItemIDs)
			{
				photoThumbnailView1.AddRatingToPhoto(id, Value);
				SharedFunctions.UpdatePhotoRating(db, id, Value);
			}
			db.Close();
			photoThumbnailView1.UpdateView(false);
		}

		private void ConnectPhotos()
		{
			Cursor.Current = Cursors.WaitCursor;

			try
			{
				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				ArrayList sel = photoThumbnailView1.GetSelectedItemIDs;
				
				OleDbDataReader dr;
				int groupid = -1;
				// The first selected photo already in a group decides the group. All the other
				// selected photos join that group.
				foreach(int id in sel)
				{
					 dr = db.OpenSql("SELECT GroupID FROM PhotoLinkGroups WHERE (PhotoID = "+id+")");
					if (dr.Read())
					{
						groupid = dr.GetInt32(0);
						db.CloseReader();
						break;
					}
					db.CloseReader();
				}

				// When no selected photo has a group, a new ID is one more than the highest in
				// use. For example, if groups 1 to 4 exist, the new ID is 5.
				if (groupid == -1)
				{
					dr = db.OpenSql("SELECT MAX(GroupID) AS mg FROM PhotoLinkGroups"); 
					if (dr.Read())
					{
						try
						{
							groupid = Convert.ToInt32(dr["mg"]) + 1;
							db.CloseReader();
						}
						catch(Exception e)
						{
							// On an empty table MAX yields NULL, the conversion throws, and the
							// first group becomes 1.
							groupid = 1;
						}
						finally
						{
							db.CloseReader();
						}
					}
					else
						groupid = 1;
				}
					
				// add photos to this group
				foreach(int id in sel)
				{
					// A photo already in the group keeps its one row: the catalogue ignores the
					// repeated insert.
					db.ExecuteSql("INSERT INTO PhotoLinkGroups (GroupID, PhotoID) VALUES ("+groupid+", "+id+")");
				}
				
				db.Close();
				UpdateConnectedPhotosView();

				Cursor.Current = Cursors.Default;
			}
			catch(Exception e){}
		}

		private void UpdateConnectedPhotosView()
		{
			// The list is only filled while the connected-photos panel is showing. Otherwise it is
			// cleared.
			if (navigationPane1.SelectedPanel.Name == "navigationPanePanel2")
			{
				Cursor.Current = Cursors.WaitCursor;

				try
				{	
					// The first selected photo is used. With an empty selection, indexing throws
					// and the empty catch leaves the panel as it was.
					int id = (int)photoThumbnailView1.GetSelectedItemIDs[0];
					int groupid = 0;
					int conpics = 0;

					DBUtils db = new DBUtils(m_cfg);
					db.Connect();

					// A photo without a group row shows a count of 0 and an empty list.
					OleDbDataReader dr = db.OpenSql("SELECT GroupID FROM PhotoLinkGroups WHERE (PhotoID="+id+")");
					if (dr.Read())
					{
						groupid = dr.GetInt32(0);
						db.CloseReader();

						// The count includes the photo itself, so two connected photos show 2.
						dr = db.OpenSql("SELECT COUNT(GroupID) AS gc FROM PhotoLinkGroups WHERE (GroupID = "+groupid+")");
						if (dr.Read())
							conpics = dr.GetInt32(0);

						db.CloseReader();
					}
					else
					{
						db.Close();
						label7.Text = "0";
						photoListbox1.Clear();

						Cursor.Current = Cursors.Default;
						return;
					}

					label7.Text = conpics.ToString();
				
					// Remove is enabled only while the group has members and a list entry is
					// selected.
					item_2922.Enabled = ((conpics>0) && (photoListbox1.SelectedPid != -1));
				

					UpdateLinkedPhotosView(db, groupid);
					db.Close();
					Cursor.Current = Cursors.Default;
				}
				catch(Exception e)
				{

				}
			}
			else
				photoListbox1.Clear();
		}

		private void UpdateLinkedPhotosView(DBUtils DB, int GroupID)
		{
			try
			{
				photoListbox1.Clear();		


				// This reader stays open through the loop, so thumbnails are read over a second
				// connection opened below.
				OleDbDataReader dr = DB.OpenSql("SELECT PhotoID FROM PhotoLinkGroups WHERE (GroupID = "+GroupID+")");				
					
				DBUtils db = new DBUtils(m_cfg);
				db.Connect();
				int id=0;

				photoListbox1.SuspendLayout();
				while(dr.Read())
				{
					id = dr.GetInt32(0);
					OleDbDataReader dr2 = db.OpenSql("SELECT ThumbnailData, ThumbnailSize FROM GetThumbnailData WHERE (PhotoID = "+id+")");
					if (dr2.Read())
					{
						// ThumbnailSize gives the byte length, so exactly that many bytes are
						// copied out of the blob.
						int len = dr2.GetInt32(1);
						byte[] thumb = new byte[len];
						dr2.GetBytes(0, 0, thumb, 0, len); 

						Image img = NSImageUtils.ImageFromByteBuffer(thumb);
						// Each thumbnail is scaled to 150 for the list, and the decoded original
						// is released.
						Bitmap b = NSImageUtils.ResizeImage(img, 150, 0, System.Drawing.Drawing2D.InterpolationMode.Low);
						img.Dispose();
							
						photoListbox1.AddPhoto(b, 150, id);
					}
					db.CloseReader();
				}
				db.Close();
				photoListbox1.ResumeLayout();

			}
			catch(Exception e){}
		}



		private void Mainwin_Load(object sender, System.EventArgs e)
		{

			// When the check reports expiry, the dialog is shown and the application exits before
			// the settings are created. Mainwin_Closing relies on that null state.
			if (TrialCheck.IsExpired())
			{
				TrialExpiredDlg wind = new TrialExpiredDlg();
				wind.ShowDialog();
				Application.Exit();
				return;
			}

			string mydocspath = Application.UserAppDataPath;
			
			// UserAppDataPath ends in the version folder. Cutting off the last segment keeps one
			// config file across versions; for example, A\B\ShotKeeper\1.0 becomes A\B\ShotKeeper.
			int i = mydocspath.LastIndexOf(Path.DirectorySeparatorChar);
			mydocspath = mydocspath.Remove(i, mydocspath.Length - i);
		  
			m_cfg = new ConfigManager(mydocspath + "\\ShotKeeper.Config"); 

			m_cfg.LoadWindowPos(this, false);

			((ComboBoxItem)dotNetBarManager1.GetItem("item_987")).SelectedIndex = 0;
			((ComboBoxItem)dotNetBarManager1.GetItem("item_1800")).SelectedIndex =0;
			
			((ComboBoxItem)dotNetBarManager1.GetItem("item_856")).SelectedIndex = 0;

			navigationPane1.NavigationBar.ConfigureItemVisible = false;

			// The saved toolbar layout is restored only when one was stored.
			string tb = m_cfg.GetString("toolbars","");
			if (tb != "")
				dotNetBarManager1.LayoutDefinition = tb;

			navigationPane1.NavigationBarHeight = m_cfg.GetInt("NavBarHeight", 500);
			((ButtonItem)dotNetBarManager1.GetItem("item_922")).Checked = (m_cfg.GetInt("ShowDetails", 1) != 1);
			// Details_Click toggles item_922, so the line above stores the opposite of the wanted
			// state. A stored ShowDetails of 1 sets Checked to false, and the toggle turns it back
			// to true.
			Details_Click(); 
		  

			LoadZoomSize();

			string[] args = Environment.GetCommandLineArgs(); 

			// A .nsp file named on the command line replaces the remembered catalogue.
			if (args.Length > 1 && Path.GetExtension(args[1]).ToLower() == ".nsp")
				m_cfg.UpdateValue("CurrentCatalog",args[1]);

			if (m_cfg.GetString("CurrentCatalog", "") == "")
				CreateDefaultCatalog();

			// The schema check must come before LoadCatalog, because the photo query reads Rating
			// from the rebuilt view.
			CheckDBContent();

			LoadFloatingWindows();
			LoadCatalog();

			
			// The watcher is created even when no folder is set, since Options_Click and
			// CopyAndEdit_Click use it later.
			m_FileEditedPathWatcher = new FileSystemWatcher();
			// Its events come on the window's thread, since the handler asks and updates the view.
			m_FileEditedPathWatcher.SynchronizingObject = this;
			m_FileEditedPathWatcher.EnableRaisingEvents = false;
			m_FileEditedPathWatcher.Filter = "*.*";
			m_FileEditedPathWatcher.IncludeSubdirectories = true;
			m_FileEditedPathWatcher.Created += new System.IO.FileSystemEventHandler(this.FileWatchChanged);

			// A folder that cannot be watched throws when assigned; the catch leaves the watcher
			// off.
			string editedfolder = m_cfg.GetString("EditedFilesFolder", "");
			if (editedfolder != "")
			{
				try
				{
					m_FileEditedPathWatcher.Path = editedfolder;
					m_FileEditedPathWatcher.EnableRaisingEvents = true;
				}
				catch
				{
				}
			}

			// Each extension from UsedExtensions is added to a single filter pattern. For example,
			// entries *.jpg and *.tif give "Supported Files|*.jpg;*.tif;".
			string fltr = "Supported Files|";
			foreach(string s in SharedFunctions.UsedExtensions())
				fltr += s+";"; 
			
			openFileDialog2.Filter = fltr;

			// The grid and the navigation pane become visible only once the catalogue is loaded.
			photoThumbnailView1.Visible = true;
			navigationPane1.Visible = true;
			MakeSecondaryEditorMenu();

			// Plug-ins load after the menus, the catalogue and the config are ready, and m_Loaded
			// is set last.
			LoadPlugins();
			m_Loaded = true;

		}
		
		
		
		private void Mainwin_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// An expired trial exits from Mainwin_Load before any settings are loaded.
			if (m_cfg == null)
				return;
			// Floating windows are saved and closed first. After that come the category tree, the
			// zoom level, window placement and the toolbar layout.
			SaveFloatingWindows();
			SaveCategories();  
			SaveZoomSize();
			
			m_cfg.SaveWindowPos(this); 
			m_cfg.UpdateValue("ShowDetails", (((ButtonItem)dotNetBarManager1.GetItem("item_922")).Checked ? 1 : 0));

			m_cfg.UpdateValue("toolbars", dotNetBarManager1.LayoutDefinition);
			// The pane's current height is saved and restored as NavigationBarHeight on the next
			// start.
			m_cfg.UpdateValue("NavBarHeight", navigationPane1.NavigationBar.Height);
		}

		// event handlers


		private void Options_Click()
		{
			OptionsDlg od = new OptionsDlg();
			od.SetCfg(m_cfg);
	
			if (od.ShowDialog() == DialogResult.OK)
			{
				// After OK, the watcher moves to the new edited-files folder and the secondary
				// editor menu is rebuilt from the new settings.
				string editedfolder = m_cfg.GetString("EditedFilesFolder", "");
				if (editedfolder != "")
				{
					m_FileEditedPathWatcher.Path = editedfolder;
					m_FileEditedPathWatcher.EnableRaisingEvents = true;
				}
				MakeSecondaryEditorMenu();
			}
		}


		private void ZoomOut_Click()
		{
			// Zooming out moves the bar 5 ticks and stops at 0. For example, tick 3 goes to 0.
			if (zoomBar1.TickPosition < 5)
				zoomBar1.TickPosition = 0;
			else
				zoomBar1.TickPosition -= 5;
		}

		private void ZoomIn_Click()
		{
			// Zooming in moves the bar 5 ticks and stops at TickMax. For example, tick 68 goes to
			// 70.
			if (zoomBar1.TickPosition + 5 > zoomBar1.TickMax)
				zoomBar1.TickPosition = zoomBar1.TickMax;
			else
				zoomBar1.TickPosition += 5;
		}

		






		//PhotoView event handler
		private void photoThumbnailView1_RequestThumbnails(object sender, LanleTor.RequestThumbnailsEventArgs e)
		{
			try
			{
				// Requests that arrive before Mainwin_Load has created the config are ignored.
				if (m_cfg == null)
					return;
				if (e.m_Array.Count == 0)
					return;

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();
				
				
				// One query fetches every requested thumbnail, using a chain of ID conditions.
				string sql = "SELECT ThumbnailData, ThumbnailSize, PhotoID FROM GetThumbnailData WHERE (PhotoID = ";
				
				StringBuilder sb = new StringBuilder();

				// create selection list
				for(int i=0; i<e.m_Array.Count;i++)
				{
					LanleTor.PhotoThumbnailView.ThumbnailInfo info = (LanleTor.PhotoThumbnailView.ThumbnailInfo)e.m_Array[i];
					sb.Append(info.m_PhotoID.ToString());
					sb.Append(") OR ");
					sb.Append("(PhotoID = ");
				}
				// The last ") OR " (5 characters) and "(PhotoID = " (11 characters) are appended
				// after the final ID. Removing 15 leaves one ")" to close the last condition. For
				// IDs 5 and 9 the text becomes "(PhotoID = 5) OR (PhotoID = 9)".
				sb.Remove(sb.Length -15,15);
				sql += sb.ToString(); 

				OleDbDataReader dr = db.OpenSql(sql); 
				
				while(dr.Read())
				{
					int len;
					byte[] thumb;
					
					// Each returned row fills the ThumbnailInfo with the same ID. Requests without
					// a row keep no thumbnail.
					foreach(LanleTor.PhotoThumbnailView.ThumbnailInfo info in e.m_Array)
					{
						if (info.m_PhotoID == dr.GetInt32(2)) 
						{ 
							len = dr.GetInt32(1);
							thumb = new byte[len];
							dr.GetBytes(0, 0, thumb, 0, len); 

							Image img = NSImageUtils.ImageFromByteBuffer(thumb);
							// Thumbnails are scaled to the grid's current thumbnail size.
							info.m_Thumbnail = NSImageUtils.ResizeImage(img, photoThumbnailView1.CurrentThumbnailSize, 0, System.Drawing.Drawing2D.InterpolationMode.Low);
							img.Dispose();
							break;
						}
					}	
				}
				
				db.Close();

			}
			catch(Exception e1) 
			{
			}
		}




		private void Details_Click()
		{
			((ButtonItem)dotNetBarManager1.GetItem("item_922")).Checked = !((ButtonItem)dotNetBarManager1.GetItem("item_922")).Checked; 
			// The grid's detail display follows the item's check state.
			photoThumbnailView1.ShowDetails = ((ButtonItem)dotNetBarManager1.GetItem("item_922")).Checked; 
		}

		private void treeView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			try
			{
				// Delete removes only leaf categories. F2 starts an in-place rename, and the
				// tree's label edits are saved by SaveCategories.
				if (e.KeyCode == Keys.Delete)
					if (treeView1.SelectedNode.Nodes.Count <1)
						this.DeleteCategory();

				if (e.KeyCode == Keys.F2)
					treeView1.SelectedNode.BeginEdit();
			}
			catch(Exception e2){}
		}

		private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			try
			{
				// A null sender comes from treeView1_MouseUp when the click hit no node, and it
				// disables the category commands.
				if (sender == null) 
				{
					item_2734.Enabled = false;
					dotNetBarManager1.GetItem("item_1365", true).Enabled = false;
					item_2733.Enabled = false;
				}
				else
					if (Convert.ToInt32(e.Node.Tag) == 1)
				{
					item_2734.Enabled = false;
					dotNetBarManager1.GetItem("item_1365", true).Enabled = false;
					item_2733.Enabled = false;
				}
				else
				{
					item_2734.Enabled = true;
					dotNetBarManager1.GetItem("item_1365", true).Enabled = true;
				
					// Only a leaf category may be deleted.
					if (treeView1.SelectedNode.Nodes.Count > 0)
						item_2733.Enabled = false;
					else
						item_2733.Enabled = true;

				}

				// The menu and context-menu copies of assign and remove, and the reorder buttons,
				// follow the Assign button's state.
				dotNetBarManager1.GetItem("item_643").Enabled = item_2734.Enabled;
				dotNetBarManager1.GetItem("item_644").Enabled = item_2734.Enabled;
				dotNetBarManager1.GetItem("item_1376", true).Enabled = item_2734.Enabled;
				item_2735.Enabled = item_2814.Enabled = item_2734.Enabled;
					
				// A first node cannot move up, and a last node cannot move down.
				if (treeView1.SelectedNode.PrevNode == null)
					item_2735.Enabled = false;

				if (treeView1.SelectedNode.NextNode == null)
					item_2814.Enabled = false;

			}
			catch
			{

			}
		
		}

		private void treeView1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				
				// A right click selects the node under the pointer, so the context menu acts on
				// that node.
				TreeNode tn = treeView1.GetNodeAt(e.X, e.Y);
				if (tn != null)
				{
					dotNetBarManager1.GetItem("item_925", true).Enabled = true;
					// Rename is offered for any node. Delete is offered only for leaves other than
					// category 1.
					if (tn.Nodes.Count>0 || Convert.ToInt32(tn.Tag) == 1 )
						dotNetBarManager1.GetItem("item_914", true).Enabled = false;
					else
						dotNetBarManager1.GetItem("item_914", true).Enabled = true;
				}
				else
				{
					dotNetBarManager1.GetItem("item_914", true).Enabled = false;
					dotNetBarManager1.GetItem("item_925", true).Enabled = false;
					treeView1_AfterSelect(null, null);
				}
				// With no node under the pointer, the selection is cleared.
				treeView1.SelectedNode = tn;
			}

		}

		

		private void NewCategory_Click()
		{
			CreateNewCategory();
		}

		private void DeleteCategory_Click()
		{
			DeleteCategory();
		}

		private void RenameCategory_Click()
		{
			// Throws when nothing is selected.
			treeView1.SelectedNode.BeginEdit();
		}

		private void treeView1_AfterCheck(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{

			// AfterCheck fires only when a node's state actually changes, so each key is added
			// once and removed once.
			if (e.Node.Checked)
				m_CheckedCategories.Add(e.Node.Tag, null);
			else
				m_CheckedCategories.Remove(e.Node.Tag);

			// Every check change rebuilds the grid with the new category filter.
			UpdatePhotoView();
		
		}


		private void photoThumbnailView1_SelectionChanged(object sender, LanleTor.SelectionChangedEventArgs e)
		{
			
			// must be called from update view found 0 photos
			if (e == null) 
			{
				// The floating windows may be closed or never opened. Their errors are ignored so
				// that the command states below are still reset.
				try
				{
					m_PhotoProperties.Clear();
					m_PhotoProperties.EnableAll(false);
				}
				catch(Exception e22){}
				
				try
				{
					m_PhotoHistogram.Clear();
				}
				catch(Exception e23){}
				
				// Every photo-dependent item is disabled, in both its menu copy and its
				// context-menu copy.
				dotNetBarManager1.GetItem("item_645").Enabled = false;
				dotNetBarManager1.GetItem("item_1387", true).Enabled = false;
				dotNetBarManager1.GetItem("item_646").Enabled = false;
				dotNetBarManager1.GetItem("item_1398", true).Enabled = false;
				dotNetBarManager1.GetItem("item_647").Enabled = false;
				dotNetBarManager1.GetItem("item_1409", true).Enabled = false;
				dotNetBarManager1.GetItem("item_393").Enabled = false;
				dotNetBarManager1.GetItem("item_1442", true).Enabled = false;
				dotNetBarManager1.GetItem("item_722").Enabled = false;
				dotNetBarManager1.GetItem("item_723").Enabled = false;
				dotNetBarManager1.GetItem("item_1453", true).Enabled = false;
				dotNetBarManager1.GetItem("item_648").Enabled = false;
				dotNetBarManager1.GetItem("item_1420", true).Enabled = false;
				dotNetBarManager1.GetItem("item_1431", true).Enabled = false;
				dotNetBarManager1.GetItem("item_1317").Enabled = false; 
				dotNetBarManager1.GetItem("item_1318").Enabled = false; 
				item_2921.Enabled = false;
				
				SetPluginMenuItemsState(0);

				return; 
			}
			
			Trace.WriteLine("photoThumbnailView1_SelectionChanged, count: "+e.m_SelectedIDs.Count);

			// The ID is reset here and set again below only when at least one photo is selected.
			m_LastSelectedPhotoID = -1;
			
			SetPluginMenuItemsState(e.m_SelectedIDs.Count);

			// Exactly one selected photo enables the single-photo commands and loads it into the
			// floating windows.
			if (e.m_SelectedIDs.Count == 1)
			{
				UpdateConnectedPhotosView();

				dotNetBarManager1.GetItem("item_645").Enabled = true;
				dotNetBarManager1.GetItem("item_1387", true).Enabled = true;
				dotNetBarManager1.GetItem("item_646").Enabled = true;
				dotNetBarManager1.GetItem("item_1398", true).Enabled = true;
				dotNetBarManager1.GetItem("item_647").Enabled = true;
				dotNetBarManager1.GetItem("item_1409", true).Enabled = true;
				dotNetBarManager1.GetItem("item_722").Enabled = true;
				dotNetBarManager1.GetItem("item_723").Enabled = true;
				dotNetBarManager1.GetItem("item_648").Enabled = true;
				dotNetBarManager1.GetItem("item_1420", true).Enabled = true;
				// The secondary editor menu is enabled only when at least one editor is
				// configured.
				dotNetBarManager1.GetItem("item_1431", true).Enabled = m_cfg.GetInt("SecEditorCount", 0) > 0;
				dotNetBarManager1.GetItem("item_1317").Enabled = true; 
				dotNetBarManager1.GetItem("item_1318").Enabled = true; 
				// Connecting needs more than one photo, so the button is off for a single
				// selection.
				item_2921.Enabled = false;

				try
				{
					m_PhotoProperties.EnableAll(true);
					m_PhotoProperties.LoadImage((int)e.m_SelectedIDs[0]);
				}
				catch(Exception e2)
				{
					
				}

				try
				{	
					m_PhotoHistogram.LoadImage((int)e.m_SelectedIDs[0]);
				}
				catch(Exception e2){}
			}
			else
			{
				dotNetBarManager1.GetItem("item_645").Enabled = false;
				dotNetBarManager1.GetItem("item_1387", true).Enabled = false;
				dotNetBarManager1.GetItem("item_646").Enabled = false;
				dotNetBarManager1.GetItem("item_1398", true).Enabled = false;
				dotNetBarManager1.GetItem("item_647").Enabled = false;
				dotNetBarManager1.GetItem("item_1409", true).Enabled = false;
				dotNetBarManager1.GetItem("item_722").Enabled = false;
				dotNetBarManager1.GetItem("item_723").Enabled = false;
				dotNetBarManager1.GetItem("item_648").Enabled = false;
				dotNetBarManager1.GetItem("item_1420", true).Enabled = false;
				dotNetBarManager1.GetItem("item_1431", true).Enabled = false;
				dotNetBarManager1.GetItem("item_1317").Enabled = false; 
				dotNetBarManager1.GetItem("item_1318").Enabled = false; 
				// Any count other than one, zero included, enables Connect.
				item_2921.Enabled = true;
				
				try
				{
					m_PhotoHistogram.Clear();
				}
				catch(Exception e23){}

				try
				{
					m_PhotoProperties.Clear();
					m_PhotoProperties.EnableAll(false);
				}
				catch(Exception e22){}

				
				
			}

			// Export, the export copy in the context menu and regenerate-thumbnails need at least
			// one selected photo.
			if (e.m_SelectedIDs.Count > 0)
			{
				dotNetBarManager1.GetItem("item_393").Enabled = true;
				dotNetBarManager1.GetItem("item_1442", true).Enabled = true;
				dotNetBarManager1.GetItem("item_1453", true).Enabled = true;

				// The first selected ID is remembered for the edit, clipboard and copy commands
				// and for reopening the floating windows.
				m_LastSelectedPhotoID = (int)e.m_SelectedIDs[0];
			}

			else
			{
				dotNetBarManager1.GetItem("item_393").Enabled = false;
				dotNetBarManager1.GetItem("item_1442", true).Enabled = false;
				dotNetBarManager1.GetItem("item_1453", true).Enabled = false;

				try
				{
					m_PhotoProperties.EnableAll(false);
					m_PhotoProperties.Clear();
				}
				catch(Exception e22){}
			}
		}

		private void ImportFromCamera_Click()
		{
			string importPath = m_cfg.GetString("ImageImportFromPath", "");
			
			// After OK in the options dialog, the method calls itself to check both settings
			// again. Cancel ends the import.
			if (importPath == "")
			{
				MessageBox.Show(this, "You need to define a camera/cardreader to import from", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
				OptionsDlg dlg = new OptionsDlg();
				dlg.SetCfg(m_cfg);
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					ImportFromCamera_Click();
				}
				
				return;
			}

			// The destination folder is checked after the source, with the same retry.
			string importFolder = m_cfg.GetString("ImageImportPath", "");
			
			if (importFolder == "")
			{
				MessageBox.Show(this, "You need to define a path to import to", "Import Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
				OptionsDlg dlg = new OptionsDlg();
				dlg.SetCfg(m_cfg);
				if (dlg.ShowDialog() == DialogResult.OK)
				{
					ImportFromCamera_Click();
				}
				
				return;
			}

			ImportProgressDlg dlg2 = new ImportProgressDlg();
			dlg2.SetCfg(m_cfg);
			dlg2.ImportFromPath = importPath;
			// Camera import copies files into the import folder. Folder import in
			// ImportFromFolder_Click leaves files in place.
			dlg2.CopyFiles = true;
			dlg2.ShowDialog();
			
			UpdatePhotoView();
		}

		private void ImportFromFolder_Click()
		{
			// The last folder used is offered as the starting folder.
			string path = m_cfg.GetString("LastDiskImportPath");
			if (path != "")
				folderBrowserDialog1.SelectedPath = path;
			
			if (folderBrowserDialog1.ShowDialog() != DialogResult.OK)
				return;
			
			path = folderBrowserDialog1.SelectedPath;
			m_cfg.UpdateValue("LastDiskImportPath", path);

			ImportProgressDlg dlg = new ImportProgressDlg();
			dlg.SetCfg(m_cfg);
			dlg.ImportFromPath = path;
			dlg.CopyFiles = false;
			dlg.ShowDialog();
			UpdatePhotoView();
		}

		private void photoThumbnailView1_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Enter)
				ShowFullPhoto();
		}

		private void photoThumbnailView1_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				// The scroll position is restored after the rebuild, so the grid stays near the
				// deleted photos.
				int scr = photoThumbnailView1.ScrollPos;
				if (DeleteSelectedPhotos())
				{
					UpdatePhotoView();
					photoThumbnailView1.ScrollPos = scr;
				}
			}

			// Digit keys 0 to 5 on the main row or the keypad set that rating on the selected
			// photos.
			if ((e.KeyValue >= Convert.ToInt32(Keys.NumPad0) && e.KeyValue <= Convert.ToInt32(Keys.NumPad5)) || (e.KeyValue >= Convert.ToInt32(Keys.D0) && e.KeyValue <= Convert.ToInt32(Keys.D5)))
			{
				int val = 1;
				switch(e.KeyValue)
				{
					case (int)Keys.D0:
					case (int)Keys.NumPad0:
						val = 0;
						break;
					case (int)Keys.D1:
					case (int)Keys.NumPad1:
						val = 1;
						break;
					case (int)Keys.D2:
					case (int)Keys.NumPad2:
						val = 2;
						break;
					case (int)Keys.D3:
					case (int)Keys.NumPad3:
						val = 3;
						break;
					case (int)Keys.D4:
					case (int)Keys.NumPad4:
						val = 4;
						break;
					case (int)Keys.D5:
					case (int)Keys.NumPad5:
						val = 5;
						break;
				}
				// The matched digit becomes the rating for every selected photo.
				SaveRating(val);
			}
		}

		private void photoThumbnailView1_DoubleClick(Object sender, EventArgs e)
		{
			ShowFullPhoto();
		}
		

		private void Exit_Click() {Close();}

		private void AddCategoryButton_Click(object sender, System.EventArgs e)	{CreateNewCategory();}
		private void DeleteCategoryButton_Click(object sender, System.EventArgs e)	{DeleteCategory();}
		private void AssignButton_Click(object sender, System.EventArgs e)	{AssignSelectedCategoryToSelectedPhotos();}
		

		

		private void PhotoProperties_Click()
		{

			try
			{
				// An open window is left as it is.
				if (m_PhotoProperties.Visible== true)
					return;

				m_PhotoProperties.Show();
	
				if (m_LastSelectedPhotoID != -1)
				{
					m_PhotoProperties.EnableAll(true);
					m_PhotoProperties.LoadImage(m_LastSelectedPhotoID);
				}
			}
			catch(Exception e)
			{
				// A window that was never created or was closed throws above, and a new one is
				// built instead.
				LoadPhotoProperties();
			}
		}


		private void Histogram_Click()
		{
			try
			{
				if (m_PhotoHistogram.Visible== true)
					return;

				m_PhotoHistogram.Show();
				
				if (m_LastSelectedPhotoID != -1)
				{
					m_PhotoHistogram.LoadImage(m_LastSelectedPhotoID);
				}
			}
			catch(Exception e)
			{
				LoadPhotoHistogram();
			}
		}

		private void SortBy_SelectedIndexChanged()
		{
			// Changes made while Mainwin_Load sets the combos do not query.
			if (m_Loaded) 
				UpdatePhotoView();
		}	

		


		private void AssignToCategory_Click()
		{
			this.AssignSelectedCategoryToSelectedPhotos();
		}

		private void Refresh_Click()

		{
			// The scroll position is saved and set back after the rebuild; a position the shorter
			// list no longer has is ignored by the catch.
			int oldpos = photoThumbnailView1.ScrollPos;
			UpdatePhotoView();
			try
			{
				photoThumbnailView1.ScrollPos = oldpos;
			}
			catch(Exception e){}
		}

		private void CopyToClipboard_Click()
		{
			try
			{
				DBUtils db = new DBUtils(m_cfg);
				db.Connect();
				// The full-size file of the last selected photo is read from disk, not its
				// thumbnail.
				OleDbDataReader dr = db.OpenSql("SELECT PhotoPath, PhotoFilename FROM GetPhotos WHERE (ID = "+m_LastSelectedPhotoID+")");
				if (dr.Read())
				{
					Bitmap bi = new Bitmap( Path.Combine(dr[0].ToString(), dr[1].ToString()));
					// Passing true keeps the image on the clipboard after the bitmap is disposed
					// and after the program exits.
					Clipboard.SetDataObject(bi, true);
					bi.Dispose();
				}
				db.Close();

			}
			catch(Exception e)
			{
			}
		}

		private void button4_Click(object sender, System.EventArgs e)
		{
			m_SearchStr = "";

			bool other = false;
			// Each non-empty box adds a LIKE condition joined with AND. For example, filename
			// "img" and caption "beach" give (PhotoFilename LIKE '%img%') AND (PhotoCaption LIKE
			// '%beach%').
			if (textBox1.Text != "")
			{
				m_SearchStr += "(PhotoFilename LIKE '%"+DBUtils.SecureSqlString(textBox1.Text)+"%')";
				other = true;
			}
			if (textBox2.Text != "")
			{
				if (other)
					m_SearchStr += " AND ";				 
				m_SearchStr += "(PhotoPath LIKE '%"+DBUtils.SecureSqlString(textBox2.Text)+"%')";
				other = true;
			}
			if (textBox3.Text != "")
			{
				if (other)
					m_SearchStr +=" AND ";				 
				m_SearchStr += "(PhotoCaption LIKE '%"+DBUtils.SecureSqlString(textBox3.Text)+"%')";
				other = true;
			}
			if (textBox4.Text != "")
			{
				if (other)
					m_SearchStr += " AND ";				 
				m_SearchStr += "(PhotoComments LIKE '%"+DBUtils.SecureSqlString(textBox4.Text)+"%')";
				other = true;
			}

			// With every box empty the grid is left as it is.
			if (other)
				UpdatePhotoView();
		}

		private void button5_Click(object sender, System.EventArgs e)
		{
			textBox1.Text = "";
			textBox2.Text = "";
			textBox3.Text = "";
			textBox4.Text = "";
			m_SearchStr = "";
			UpdatePhotoView();
		}


		private void OpenCatalog_Click()
		{
			// The current catalogue's tree is saved before the dialog, because LoadCatalog clears
			// it.
			SaveCategories();
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)+"\\ShotKeeper"); 
			openFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)+"\\ShotKeeper";

			if (openFileDialog1.ShowDialog(this) == DialogResult.OK)
			{
				// The chosen file becomes the current catalogue, and its schema is checked before
				// loading.
				string file = openFileDialog1.FileName;
				m_cfg.UpdateValue("CurrentCatalog", file);
				CheckDBContent();
				LoadCatalog();
			}
		}


		private void NewCatalog_Click()
		{
			SaveCategories();
			Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)+"\\ShotKeeper"); 
			saveFileDialog1.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures)+"\\ShotKeeper";
			 
			if (saveFileDialog1.ShowDialog(this) == DialogResult.OK)
			{
				string file = saveFileDialog1.FileName;
		
				// The template is copied over any existing file of that name.
				File.Copy( Path.GetDirectoryName(Application.ExecutablePath) + "\\ShotKeeper.dat", file, true); 

				m_cfg.UpdateValue("CurrentCatalog", file);
				CheckDBContent();
				LoadCatalog();
			}
		}

		private void Edit_Click()
		{
			string file = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, m_LastSelectedPhotoID);
			if (file == null)
				return;

			try
			{
				ProcessStartInfo info = new ProcessStartInfo();
				info.FileName = file;
				// The file is opened with the shell's "Edit" verb, so the registered editor for
				// its type runs.
				info.Verb = "Edit";
				Process.Start(info);
			}
			catch(Exception e)
			{
				MessageBox.Show(this, "The system does not have a default editor for this filetype", "Edit Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
		}

		private void EditWithMyEditor_Click()
		{
			string editor = m_cfg.GetString("UserEditor", ""); 
			// With no editor set, the options dialog opens on its third tab. After OK the method
			// tries again.
			if (editor == "")
			{
				MessageBox.Show(this, "You need to define an editor in the options dialog", "Edit Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
				OptionsDlg dlg = new OptionsDlg();
				dlg.SetCfg(m_cfg);
				dlg.tabControl1.SelectedIndex = 2;  
				if (dlg.ShowDialog() == DialogResult.OK)
				{

					EditWithMyEditor_Click();
				}
				return;
			}

			string file = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, m_LastSelectedPhotoID);
			if (file == null)
				return;

			// The path is quoted so that spaces survive as one argument.
			Process.Start(editor, "\"" + file + "\"");
		}


		/// <summary>
		/// Path of the last created file the watcher reported, used to skip a repeated event for
		/// the same file.
		/// </summary>
		private string m_LastCreatedFilename = "";

		private void FileWatchChanged(Object source, FileSystemEventArgs  e)
		{
			// A second event for the same path right after the first is ignored and clears the
			// marker. For example, two Created events for X prompt once.
			if (e.FullPath == m_LastCreatedFilename)
			{
				m_LastCreatedFilename = "";
				return;
			}

			m_LastCreatedFilename = e.FullPath;
	
			foreach(string str in SharedFunctions.UsedExtensions())
			{
				// The comparison is an exact string match against entries such as *.jpg, so the
				// extension's letter case must equal the listed entry.
				if ("*"+Path.GetExtension(e.Name) == str)
				{
					Trace.WriteLine("File "+e.ChangeType+": "+e.FullPath+" "+e.Name);				
					if (MessageBox.Show(this, "Do you want to import the new file: "+e.Name+"?", "Import", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
					{
						DBUtils db = new DBUtils(m_cfg);
						db.Connect();
						Cursor.Current = Cursors.WaitCursor;
						// A returned ID of 0 means the file was not imported. Any other ID
						// triggers a rebuild that shows the new photo.
						int pid = SharedFunctions.ImportSingleFile(db, e.FullPath, m_cfg);
						if (pid == 0)
							MessageBox.Show(this, "Import falied, not a valid imagefile", "Import", MessageBoxButtons.OK, MessageBoxIcon.Information);
						else
							UpdatePhotoView();
					
						Cursor.Current = Cursors.Default;
						db.Close();
					}
					return;
				}
			}
		}


		/// <summary>
		/// Both radio buttons share this handler, and a switch raises CheckedChanged on each of
		/// them, so the grid is rebuilt twice per switch.
		/// </summary>
		private void radioButton1_CheckedChanged(object sender, System.EventArgs e)
		{
			UpdatePhotoView();
		}

		private bool ContainsNode(TreeNode node1, TreeNode node2)
		{
			// Returns true when node1 is an ancestor of node2, by walking node2's parents up to
			// the root.
			if (node2.Parent == null)
				return false;

			if (node2.Parent.Equals(node1))
				return true;

			return ContainsNode(node1, node2.Parent);
		}



		private void treeView1_DragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Drop coordinates are in screen space and are converted to the tree's own coordinates
			// to find the target node.
			System.Drawing.Point pt = treeView1.PointToClient(new Point(e.X, e.Y));
			TreeNode destinationNode = treeView1.GetNodeAt(pt);

			if (destinationNode != null)
			{
				// Nothing may be dropped on category 1, whether a category or photos.
				if (Convert.ToInt32(destinationNode.Tag) == 1)
				{
					MessageBox.Show(this, "Can not drop on this category", "Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
					return ;
				}
			}

			// A dragged category node is handled here. Otherwise the drag may be photos from the
			// grid.
			if (e.Data.GetData(typeof(TreeNode))!=null) 
			{
			TreeNode nodeCopy = (TreeNode)e.Data.GetData(typeof(TreeNode));

			// A drop on empty space makes the dragged category top-level.
			if (destinationNode == null)
			{
				nodeCopy.Remove(); 
				treeView1.Nodes.Add(nodeCopy);
				return ;
			}

			if (Convert.ToInt32(destinationNode.Tag) == 1)
			{
				return;
			}

			// A category cannot be dropped on itself or on one of its descendants, which would cut
			// the subtree off from the tree.
			if (!nodeCopy.Equals(destinationNode) && !ContainsNode(nodeCopy, destinationNode)) 
			{
				if(e.Effect == DragDropEffects.Move) 
				{ 
					nodeCopy.Remove(); 
					destinationNode.Nodes.Add(nodeCopy);
				}
				destinationNode.Expand();
			}
			}
			else
			{
				// Photos dragged from the grid are bound to the target category. DragOver has
				// already made that category the selection.
				if (e.Data.GetData(typeof(LanleTor.PhotoThumbnailView))== this.photoThumbnailView1) 
				{
					if (destinationNode == null)
						return;

					AssignSelectedCategoryToSelectedPhotos();
				}
				
			}
		}


		private void treeView1_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
		{
			// Only category nodes and drags from this grid are accepted; anything else shows the
			// no-drop cursor.
			if (e.Data.GetData(typeof(TreeNode))!=null) 
				e.Effect = e.AllowedEffect;
			else
			{
				if (e.Data.GetData(typeof(LanleTor.PhotoThumbnailView))== this.photoThumbnailView1) 
				{
					e.Effect = e.AllowedEffect;
				}
				else
					e.Effect = DragDropEffects.None;

			}
			
		}

		private void treeView1_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
		{
			System.Drawing.Point pt = treeView1.PointToClient(new Point(e.X, e.Y));
			TreeNode destinationNode = treeView1.GetNodeAt(pt);
			// The node under the pointer is selected during the drag. This fires AfterSelect, and
			// the drop then assigns photos to the selected node.
			treeView1.SelectedNode = destinationNode;
		}

		private void treeView1_ItemDrag(object sender, System.Windows.Forms.ItemDragEventArgs e)
		{
			try
			{
				// Dragging category 1 starts with no allowed effect, so it cannot be moved.
				if (Convert.ToInt32(((TreeNode)e.Item).Tag) == 1)
				{
					DoDragDrop(e.Item, DragDropEffects.None);
					return;
				}
			}
			catch(Exception e2)
			{
			}
			// Other categories drag as a move, which treeView1_DragDrop checks before moving.
			DoDragDrop(e.Item, DragDropEffects.Move);
		}


		private void Export_Click()
		{
			ExportDlg export = new ExportDlg();
			export.SetCfg(m_cfg);
			// Only the selected photos are handed to the export dialog.
			export.SelectedItemIDs = photoThumbnailView1.GetSelectedItemIDs;
			export.ShowDialog();
		}

		private void ImportSinglePhoto_Click()
		{
			openFileDialog2.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			if (openFileDialog2.ShowDialog() == DialogResult.OK)
			{
				Cursor.Current = Cursors.WaitCursor;

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				Cursor.Current = Cursors.WaitCursor;
				SharedFunctions.ImportSingleFile(db, openFileDialog2.FileName, m_cfg);

				db.Close();

				Cursor.Current = Cursors.WaitCursor;
				UpdatePhotoView();

				Cursor.Current = Cursors.Default;
				
			}
		}

		private void RemoveFromCategory_Click()
		{
			try
			{
				// Only bindings to the selected category are removed, and other categories keep
				// their photos.
				int catid = Convert.ToInt32(treeView1.SelectedNode.Tag);

				DBUtils db = new DBUtils(m_cfg);
				db.Connect();

				foreach(Int32 i in photoThumbnailView1.GetSelectedItemIDs)
				{
					db.ExecuteSql("DELETE FROM CategoryBindings WHERE (CategoryID = "+ catid+") AND (PhotoID = "+i+")");
				}
				db.Close();

				// The scroll position is kept, because the removed photos may drop out of the
				// filtered list.
				int scr = photoThumbnailView1.ScrollPos;
				UpdatePhotoView();
				photoThumbnailView1.ScrollPos = scr;
			}
			catch(Exception e){}
		}

	
		private void About_Click()
		{
			AboutDlg about = new AboutDlg();
			about.ShowDialog();
		}

		private void MoveFiles_Click()
		{
			MoveFilesDlg move = new MoveFilesDlg();
			move.SetCfg(m_cfg);
			move.ShowDialog();
		}

		private void WebSite_Click()
		{
			System.Diagnostics.Process.Start("http://www.photo-catalog.example");
		}



		

		private void RotateRight_Click()
		{
			Cursor.Current = Cursors.WaitCursor;

			// The first selected photo is rotated; these commands are enabled only for a single
			// selection.
			int pid = (int)photoThumbnailView1.GetSelectedItemIDs[0];
			string file = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, pid);
			// Only the exact extension .jpg passes; .jpeg and other types are refused.
			if (Path.GetExtension(file).ToLower() != ".jpg")
			{
				MessageBox.Show(this, "Sorry, rotate only implemented for JPEG files", "Rotate Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return; 
			}

			// The file is rotated on disk first, and its thumbnail in the catalogue is then
			// regenerated from it.
			NSImageUtils.RotateBitmap90Lossless(file, true);

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			// The thumbnail is rebuilt from the rotated file so that the grid shows the new
			// orientation.
			SharedFunctions.UpdateSingleThumbnailInDB(db, file, pid, m_cfg);
			db.Close();

			photoThumbnailView1.UpdateView(true);
					
			Cursor.Current = Cursors.Default;
		}


		private void RotateLeft_Click()
		{

			Cursor.Current = Cursors.WaitCursor;

			int pid = (int)photoThumbnailView1.GetSelectedItemIDs[0];
			string file = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, pid);
			if (Path.GetExtension(file).ToLower() != ".jpg")
			{
				MessageBox.Show(this, "Sorry, rotate only implemented for JPEG files", "Rotate Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return; 
			}

			NSImageUtils.RotateBitmap90Lossless(file, false);

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			SharedFunctions.UpdateSingleThumbnailInDB(db, file, pid, m_cfg);
			db.Close();

			photoThumbnailView1.UpdateView(true);
					
			Cursor.Current = Cursors.Default;
		}

		private void Help_Click()
		{
			System.Diagnostics.Process.Start(Application.StartupPath + "\\skhelp.htm");
			
		}

		private void SyncFolder_Click()
		{
			SyncFolderDbDlg syncdlg = new SyncFolderDbDlg();
			syncdlg.SetCfg(m_cfg);

			if (syncdlg.ShowDialog() == DialogResult.OK)
			{
				UpdatePhotoView();
			}
		}

		

		

		/// <summary>
		/// The rating-value combo is enabled only when the mode combo is past index 0, which adds
		/// no rating condition. Either change rebuilds the grid once loading has finished.
		/// </summary>
		private void RatingFilter_SelectedIndexChanged() {if (m_Loaded) {ComboBoxItem ratingmodecmb = (ComboBoxItem)dotNetBarManager1.GetItem("item_987"); ComboBoxItem ratingvaluecmb = (ComboBoxItem)dotNetBarManager1.GetItem("item_1800"); ratingvaluecmb.Enabled = ratingmodecmb.SelectedIndex > 0; UpdatePhotoView();}}


		private void ConnectButton_Click(object sender, System.EventArgs e)
		{
			ConnectPhotos();
		}

		private void photoListbox1_DoubleClick(object sender, System.EventArgs e)
		{
			int id = photoListbox1.SelectedPid;
			// A connected photo that is not in the current filtered list cannot be selected, and a
			// warning is shown instead.
			if (!photoThumbnailView1.SetSelectionSinglePhoto(id))
				MessageBox.Show(this, "Photo not avaliable in selected group(s)", "Select Error", MessageBoxButtons.OK, MessageBoxIcon.Warning);
			else
				m_LastSelectedPhotoID = id;
		}

		private void NavigationButton_Click(object sender, EventArgs e)
		{
			// Switching to the connected-photos panel fills it when exactly one photo is selected.
			if (navigationPane1.SelectedPanel.Name == "navigationPanePanel2")
			{
				if (photoThumbnailView1.GetSelectedItemIDs.Count == 1)			
					UpdateConnectedPhotosView();
			}
		}

		private void RegenerateThumbnails_Click()
		{
			Cursor.Current = Cursors.WaitCursor;
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
	
			foreach(Int32 i in photoThumbnailView1.GetSelectedItemIDs)
			{
				try
				{
					// A photo whose thumbnail cannot be rebuilt is skipped, and the rest continue.
					SharedFunctions.UpdateSingleThumbnailInDB(db, i, m_cfg);
				}
				catch(Exception e){}
			}

			db.Close();

			int scr = photoThumbnailView1.ScrollPos;
			UpdatePhotoView();
			photoThumbnailView1.ScrollPos = scr;
			Cursor.Current = Cursors.Default;
		}


	

		private void CopyAndEdit_Click()
		{
			try
			{
				Cursor.Current = Cursors.WaitCursor;

				// get picture editor
				string editor = m_cfg.GetString("UserEditor", ""); 
				// Without an editor the options dialog opens on its third tab. After OK the whole
				// command runs again.
				if (editor == "")
				{
					MessageBox.Show(this, "You need to define an editor in the options dialog", "Edit Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
					OptionsDlg dlg = new OptionsDlg();
					dlg.SetCfg(m_cfg);
					dlg.tabControl1.SelectedIndex = 2;  
					if (dlg.ShowDialog() == DialogResult.OK)
					{

						CopyAndEdit_Click();
					}
					Cursor.Current = Cursors.Default;

					return;
				}

				string file = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, m_LastSelectedPhotoID);
				string folder = "";
				// The copy goes next to the original by default. Otherwise it goes into the
				// edited-files folder, which must then be set.
				if ( m_cfg.GetBool("CopyAndEditFolderOriginal", true) )
					folder = Path.GetDirectoryName(file);
				else
				{ 
					folder = m_cfg.GetString("EditedFilesFolder", "");
					if (folder == "")
					{
						MessageBox.Show(this, "You need to define an \"Edited Files Folder\"", "Edit Error", MessageBoxButtons.OK, MessageBoxIcon.Information);
				
						OptionsDlg dlg = new OptionsDlg();
						dlg.SetCfg(m_cfg);
						dlg.tabControl1.SelectedIndex = 2;  
						if (dlg.ShowDialog() == DialogResult.OK)
						{
							CopyAndEdit_Click();
						}
						Cursor.Current = Cursors.Default;
						return;
					
					}
				}

				// find first free name
				string destfile = "";
				bool found = false;
				int i = 1;

				// The first unused number is taken. For img.jpg with TIFF chosen, img_1.tif is
				// tried, then img_2.tif, and so on.
				while(!found)
				{
					if ( m_cfg.GetBool("CopyAndEditFiletypeTiff", true) )
						destfile = Path.Combine(folder, Path.GetFileNameWithoutExtension(file)+"_"+i+".tif");
					else
						destfile = Path.Combine(folder, Path.GetFileNameWithoutExtension(file)+"_"+i+".psd");


					if (File.Exists(destfile))
						i++;
					else
						found = true;
				}

				// copy and create db entry

				m_FileEditedPathWatcher.EnableRaisingEvents = false;
				// Events are switched off just above so the watcher does not offer to import this
				// copy. When the extensions match, the file is copied byte for byte; otherwise it
				// is converted below. Every return path switches the events on again.
				if (Path.GetExtension(file).ToLower() == Path.GetExtension(destfile).ToLower())
				{
					try
					{
						File.Copy(file, destfile);

						DBUtils db = new DBUtils(m_cfg);
						db.Connect();
						// The copy gets its own catalogue entry, linked to the original photo.
						SharedFunctions.CopyPhotoInDBAndConnect(db, m_LastSelectedPhotoID, destfile, m_cfg);
						db.Close();


						int scr = photoThumbnailView1.ScrollPos;
						UpdatePhotoView();
						photoThumbnailView1.ScrollPos = scr;

						Cursor.Current = Cursors.Default;
					
						Process.Start(editor, "\"" + destfile + "\"");
					}
					catch(Exception e)
					{
						MessageBox.Show(this, "Failed to write "+destfile, "File Copy Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					finally
					{
						m_FileEditedPathWatcher.EnableRaisingEvents = true;
					}
					Cursor.Current = Cursors.Default;
					return;

				}

				// For a different type, the image is decoded and saved as TIFF or PSD, according
				// to the setting.
				CNSImage img = new CNSImage(m_cfg);
			
				if (!img.LoadBitmapFromFile(file))
				{
					MessageBox.Show(this, "Failed to load "+file, "File Load Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
					m_FileEditedPathWatcher.EnableRaisingEvents = true;
					Cursor.Current = Cursors.Default;
					return;
				}

				if (m_cfg.GetBool("CopyAndEditFiletypeTiff", true))
				{
					if (!img.SaveTiff(destfile))
					{
						MessageBox.Show(this, "Failed to write "+destfile, "File Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						m_FileEditedPathWatcher.EnableRaisingEvents = true;
						Cursor.Current = Cursors.Default;
						img.Close();
						return;
					}
				}
				else
				{ 
					if (!img.SavePsd(destfile))
					{
						MessageBox.Show(this, "Failed to write "+destfile, "File Write Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
						m_FileEditedPathWatcher.EnableRaisingEvents = true;
						Cursor.Current = Cursors.Default;
						img.Close();
						return;
					}
				}
				img.Close();
			
				DBUtils db2 = new DBUtils(m_cfg);
				db2.Connect();
				// The catalogue entry is written only after the converted file exists.
				SharedFunctions.CopyPhotoInDBAndConnect(db2, m_LastSelectedPhotoID, destfile, m_cfg);
				db2.Close();

				int scr2 = photoThumbnailView1.ScrollPos;
				UpdatePhotoView();
				photoThumbnailView1.ScrollPos = scr2;

				Process.Start(editor, "\"" + destfile + "\"");

				// Events are switched on again only after the editor has been started.
				m_FileEditedPathWatcher.EnableRaisingEvents = true;
				Cursor.Current = Cursors.Default;
			}
			catch(Exception e)
			{
				// The watcher is switched on again even after a failure, so later edits are still
				// noticed.
				m_FileEditedPathWatcher.EnableRaisingEvents = true;
				MessageBox.Show(this, "Copy and Edit failed: "+e.Message, "Edit Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
			finally
			{
				Cursor.Current = Cursors.Default;
			}
		}

		private void CategoryUpButton_Click(object sender, System.EventArgs e)
		{
			TreeNode node= treeView1.SelectedNode;

			int index = node.Index;
			
			TreeNode parent = node.Parent;
			
			TreeNodeCollection children;
			if (parent!=null)	children = parent.Nodes;
			else
			{
				children = treeView1.Nodes;
				// At the top level, the node at index 1 cannot move up, so the node at index 0
				// keeps its place.
				if (index == 1)	return;
			}

			treeView1.SuspendLayout();

			// The node is removed and reinserted one place earlier. Selecting it again keeps the
			// buttons' state in step with its new position.
			children.RemoveAt(index);
			children.Insert(index-1,node);
			
			treeView1.SelectedNode = node;
			treeView1.ResumeLayout();
		}

		private void CategoryDownButton_Click(object sender, System.EventArgs e)
		{
			TreeNode node= treeView1.SelectedNode;
			
			int index=node.Index;
			
			TreeNode parent = node.Parent;
			
			TreeNodeCollection children;
			if (parent!=null) 
				children = parent.Nodes;
			else
				children = treeView1.Nodes;

			treeView1.SuspendLayout();

			children.RemoveAt(index);
			// The toolbar buttons are set on selection, and the last node's Down button is
			// disabled there.
			children.Insert(index + 1,node);

			treeView1.SelectedNode = node;
			treeView1.ResumeLayout();
		}

		private void photoListbox1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Remove follows whether a list entry is selected.
			if (photoListbox1.SelectedPid != -1) 
				item_2922.Enabled = true;
			else
				item_2922.Enabled = false;
		}

		private void RemoveConnectionButton_Click(object sender, System.EventArgs e)
		{
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			// The connection of the selected list entry is removed, and the list is then rebuilt.
			SharedFunctions.DeletePhotoConnection(photoListbox1.SelectedPid, db);
			db.Close();

			item_2922.Enabled = false;

			UpdateConnectedPhotosView();
		}

		private void SecondaryEditor_Click(string editor)
		{
			int scount = m_cfg.GetInt("SecEditorCount", 0);

			// The clicked menu text is matched against each configured name. Every entry with that
			// name starts its program on the last selected photo.
			for(int i=0; i<scount; i++)
			{
				if (editor == m_cfg.GetString("SecEditorname"+i))
				{
					string filename = m_cfg.GetString("SecEditorFilename"+i); 
					string file = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, m_LastSelectedPhotoID);
					if (file == null)
						return;

					Process.Start(filename, "\"" + file + "\"");
				}

			}
		}

		private void zoomBar1_PositionChanged(object sender, LanleTor.PositionChangedEventArgs e)
		{
			// The zoom bar's tick plus 30 gives the thumbnail size percent. For example, tick 35
			// gives 65 percent.
			photoThumbnailView1.ThumbnailSizePercent = (zoomBar1.TickPosition + 30);
			dotNetBarManager1.GetItem("item_3072").Enabled = (zoomBar1.TickPosition != 0);
			dotNetBarManager1.GetItem("item_3074").Enabled = (zoomBar1.TickPosition != zoomBar1.TickMax);
		}

		private void HandlePluginMenuClick(BaseItem item)
		{
			try
			{
				// For "pluginmenuitem_2_7", the first underscore is at 14 and the last at 16. The
				// plug-in number is the one character at 15, "2", and the menu ID is "7".
				int i= item.Name.IndexOf("_");
				int i2 = item.Name.LastIndexOf("_");
				int plugId = Convert.ToInt32(item.Name.Substring(i+1,i2-1-i));
				int menuid = Convert.ToInt32(item.Name.Substring(i2+1));
				
				// The number indexes m_Plugins, whose order matches the numbers assigned in
				// LoadPlugins.
				PluginItem pitem = (PluginItem)m_Plugins[plugId];

				pitem.m_Plugin.HandleMenuClick(menuid);
			}
			catch
			{
				// Any exception, whether from parsing or from the plug-in, is reported without
				// stopping the main window.
				MessageBox.Show(this, "The plugin made an error and have been terminated by ShotKeeper", "Plugin Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}


		// Implementing ISKDBCallback
		public void ConnectDB()
		{
			// All the database callbacks share this one connection. A plug-in calls ConnectDB
			// first and CloseDB last; a second ConnectDB replaces the reference.
			m_ISKDBCallbackDB = new DBUtils(m_cfg);
			m_ISKDBCallbackDB.Connect();
		}
		public void CloseDB()
		{
			m_ISKDBCallbackDB.Close();
		}

		public void ExecuteSQL(string Sql)
		{
			m_ISKDBCallbackDB.ExecuteSql(Sql);
		}

		public OleDbDataReader OpenSQL(string Sql)
		{
			return m_ISKDBCallbackDB.OpenSql(Sql);
		}

		public int InsertSql(string Sql)
		{
			return m_ISKDBCallbackDB.InsertSql(Sql);
		}
			
		/// <summary>
		/// The connection shared by the ISKDBCallback methods, separate from the form's own
		/// short-lived connections.
		/// </summary>
		private DBUtils m_ISKDBCallbackDB = null;
		/// end ISKDBCallback implementation

		//ISKMainCallback
		public ArrayList GetSelectedPhotos()
		{
			// Returns the grid's selected ID list.
			return photoThumbnailView1.GetSelectedItemIDs;
		}

		public Bitmap GetPhotoFromDisk(string Filename, int NewSize)
		{
			CNSImage cns = new CNSImage(m_cfg);
				
			// Returns null when the file cannot be decoded.
			if (!cns.LoadBitmapFromFile(Filename))
			{
				cns.Close();
				return null;
			}

			// A NewSize of 0 keeps the original dimensions.
			if (NewSize != 0)
			{
				cns.ResizeImage(NewSize, false);
			}
				
			NSExif.ExifInfo ei = new NSExif.ExifInfo();
			ei.ParseFile(Filename);

			int degs = 0;
			// EXIF orientation 6 rotates the image with true and 8 with false. Any other value
			// leaves it unrotated.
			if (ei.m_Orientation > 1)
			{
				if (ei.m_Orientation == 8)
					degs = 270;
				if (ei.m_Orientation == 6)
					degs = 90;
			}

			if (degs != 0)
				cns.RotateImage( degs == 90);

			Bitmap bm =  cns.GetBitmap();
			cns.Close();
			return bm;
		}

		public ArrayList GetThumbnails(ArrayList PhotoIDs, int Size)
		{
			ArrayList rc = new ArrayList();
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();

			// Photos without a thumbnail row are skipped, so the result can be shorter than the
			// request and must be matched by m_PhotoID.
			foreach(int i in PhotoIDs)
			{
				OleDbDataReader dr = db.OpenSql("SELECT ThumbnailData, ThumbnailSize FROM GetThumbnailData WHERE (PhotoID = "+i+")");
				if (dr.Read())
				{
					int len = dr.GetInt32(1);
					byte[] thumb = new byte[len];
					dr.GetBytes(0, 0, thumb, 0, len); 

					SKPluginDefs.CallbackThumbnail ct = new SKPluginDefs.CallbackThumbnail();
					ct.m_PhotoID = i;
					Image img = NSImageUtils.ImageFromByteBuffer(thumb);
					ct.m_Thumbnail = NSImageUtils.ResizeImage(img, Size, 0, System.Drawing.Drawing2D.InterpolationMode.Low);
					img.Dispose();
					rc.Add(ct);
				}
				db.CloseReader();
				
			}
			db.Close();
			return rc;
		}
		//end ISKMainCallback implementation

		private void dotNetBarManager1_ContainerLoadControl(object sender, EventArgs e)
		{
			BaseItem item = sender as BaseItem;
			try
			{
				if (item != null)
				{
					switch (item.Name)
					{
					// The zoom bar is placed inside the container item of that name when the bar
					// manager asks for its control.
					case "item_3073":
						((ControlContainerItem)sender).Control = zoomBar1;
						break;
					}
				}
			}
			catch
			{
			}
		}

		private void dotNetBarManager1_ItemClick(object sender, EventArgs e)
		{
			BaseItem item = sender as BaseItem;

			// Menu and context-menu copies of a command map to the same method. Generated plug-in
			// items, whose names start with pluginmenuitem_, pass through the switch and are
			// handled after it.
			switch (item.Name)
			{
				case "item_736":
					Help_Click();
					break;
				case "item_737":
					WebSite_Click();
					break;
				case "item_738":
					About_Click();
					break;
				case "item_726":
					PhotoProperties_Click();
					break;
				case "item_725":
					Histogram_Click();
					break;
				case "item_735":
					Refresh_Click();
					break;
				case "item_722":
					RotateRight_Click();
					break;
				case "item_723":
					RotateLeft_Click();
					break;
				case "item_724":
					Options_Click();
					break;
				case "item_643":
					AssignToCategory_Click();
					break;
				case "item_644":
					RemoveFromCategory_Click();
					break;
				case "item_645":
					CopyToClipboard_Click();
					break;
				case "item_646":
					Edit_Click();
					break;
				case "item_647":
					EditWithMyEditor_Click();
					break;
				case "item_648":
					CopyAndEdit_Click();
					break;
				
				case "item_481":
					this.Exit_Click();
					break;
				case "item_391":
					this.OpenCatalog_Click();
					break;
				case "item_392":
					this.NewCatalog_Click();
					break;
				case "item_393":
					this.Export_Click();
					break;
				case "item_479":
					this.MoveFiles_Click();
					break;
				case "item_480":
					this.SyncFolder_Click();
					break;
				case "item_1093":
					this.ImportFromCamera_Click();
					break;
				case "item_1229":
					this.ImportFromFolder_Click();
					break;
				case "item_1230":
					this.ImportSinglePhoto_Click();
					break;
				case "item_903":
					this.NewCategory_Click();
					break;
				case "item_914":
					this.DeleteCategory_Click();
					break;
				case "item_925":
					this.RenameCategory_Click();
					break;
				case "item_1365":
					this.AssignToCategory_Click();
					break;
				case "item_1376":
					this.RemoveFromCategory_Click();
					break;
				case "item_1387":
					this.CopyToClipboard_Click();
					break;
				case "item_1398":
					this.Edit_Click();
					break;
				case "item_1409":
					this.EditWithMyEditor_Click();
					break;
				case "item_1420":
					this.CopyAndEdit_Click();
					break;
				case "item_1442":
					this.Export_Click();
					break;
				case "item_1453":
					this.RegenerateThumbnails_Click();
					break;
				case "SecEditorClicked":
					this.SecondaryEditor_Click(item.Text);
					break;
				case "item_987":
				case "item_1800":
					RatingFilter_SelectedIndexChanged();
					break;
				case "item_856":
					SortBy_SelectedIndexChanged();
					break;
				case "item_3072":
					ZoomOut_Click();
					break;
				case "item_3074":
					ZoomIn_Click();
					break;
				case "item_922":
					Details_Click();
					break;
				case "item_1313":
					this.ImportFromCamera_Click();
					break;
				case "item_1314":
					this.ImportFromFolder_Click();
					break;
				case "item_1315":
					this.PhotoProperties_Click();
					break;
				case "item_1316":
					this.Histogram_Click();
					break;
				case "item_1317":
					this.RotateRight_Click();
					break;
				case "item_1318":
					this.RotateLeft_Click();
					break;
			}
		
			// here we check if its a event click from a plugin menu item
			if (item.Name.StartsWith("pluginmenuitem_"))
				HandlePluginMenuClick(item);
		
		}
	}
}
