/*
 * Loads each setting from ConfigManager into the three tabs on Load, lets the user edit them in
 * place, and writes them all back in button_ok_Click, the only place settings values are stored.
 * Secondary editors are stored under numbered keys: SecEditorCount, plus SecEditornameN and
 * SecEditorFilenameN for each N from 0 up to the count. The OK button has no DialogResult of its
 * own, so its handler sets OK only after the edited-files-folder check passes. SetCfg must be
 * called before the dialog is shown, because Load dereferences m_cfg.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Edits the program's settings: the import folders, the secondary editors and, on the third
	/// tab (which Mainwin selects when an editor or the edited files folder is missing), the
	/// editing settings. OK stores all of them, Cancel none.
	/// </summary>
	public class OptionsDlg : System.Windows.Forms.Form
	{
		/// <summary>
		/// Public so that a caller can preselect a tab; button_ok_Click also switches to index 2
		/// when the folder check fails.
		/// </summary>
		public System.Windows.Forms.TabControl tabControl1;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.TabPage tabPage2;
		private System.Windows.Forms.TabPage tabPage3;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox_importfrom;
		private System.Windows.Forms.Button button_browse_importfrom;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox_importto;
		private System.Windows.Forms.Button button_browse_importto;
		private System.Windows.Forms.ListView listView1;
		private System.Windows.Forms.ColumnHeader columnHeader1;
		private System.Windows.Forms.ColumnHeader columnHeader2;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.TextBox textBox_secname;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox textBox_secfile;
		private System.Windows.Forms.Button button_browse_secfile;
		private System.Windows.Forms.Button button_add;
		private System.Windows.Forms.Button button_remove;
		private System.Windows.Forms.Label label5;
		private System.Windows.Forms.TextBox textBox_editor;
		private System.Windows.Forms.Button button_browse_editor;
		private System.Windows.Forms.Label label6;
		private System.Windows.Forms.TextBox textBox_editedfolder;
		private System.Windows.Forms.Button button_browse_editedfolder;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.RadioButton radioButton_original;
		private System.Windows.Forms.RadioButton radioButton_editedfolder;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.RadioButton radioButton_tiff;
		private System.Windows.Forms.RadioButton radioButton_psd;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
		/// <summary>
		/// A single folder browser and a single file dialog serve every Browse button, so the last
		/// selection carries over from one button to the next.
		/// </summary>
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private System.Windows.Forms.OpenFileDialog openFileDialog1;
		private ConfigManager m_cfg;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public OptionsDlg()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.tabPage2 = new System.Windows.Forms.TabPage();
			this.tabPage3 = new System.Windows.Forms.TabPage();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox_importfrom = new System.Windows.Forms.TextBox();
			this.button_browse_importfrom = new System.Windows.Forms.Button();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox_importto = new System.Windows.Forms.TextBox();
			this.button_browse_importto = new System.Windows.Forms.Button();
			this.listView1 = new System.Windows.Forms.ListView();
			this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
			this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
			this.label3 = new System.Windows.Forms.Label();
			this.textBox_secname = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.textBox_secfile = new System.Windows.Forms.TextBox();
			this.button_browse_secfile = new System.Windows.Forms.Button();
			this.button_add = new System.Windows.Forms.Button();
			this.button_remove = new System.Windows.Forms.Button();
			this.label5 = new System.Windows.Forms.Label();
			this.textBox_editor = new System.Windows.Forms.TextBox();
			this.button_browse_editor = new System.Windows.Forms.Button();
			this.label6 = new System.Windows.Forms.Label();
			this.textBox_editedfolder = new System.Windows.Forms.TextBox();
			this.button_browse_editedfolder = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.radioButton_original = new System.Windows.Forms.RadioButton();
			this.radioButton_editedfolder = new System.Windows.Forms.RadioButton();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.radioButton_tiff = new System.Windows.Forms.RadioButton();
			this.radioButton_psd = new System.Windows.Forms.RadioButton();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
			this.tabControl1.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabPage2.SuspendLayout();
			this.tabPage3.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.SuspendLayout();
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabPage1);
			this.tabControl1.Controls.Add(this.tabPage2);
			this.tabControl1.Controls.Add(this.tabPage3);
			this.tabControl1.Location = new System.Drawing.Point(8, 8);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(464, 248);
			this.tabControl1.TabIndex = 0;
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.label1);
			this.tabPage1.Controls.Add(this.textBox_importfrom);
			this.tabPage1.Controls.Add(this.button_browse_importfrom);
			this.tabPage1.Controls.Add(this.label2);
			this.tabPage1.Controls.Add(this.textBox_importto);
			this.tabPage1.Controls.Add(this.button_browse_importto);
			this.tabPage1.Location = new System.Drawing.Point(4, 22);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(456, 222);
			this.tabPage1.TabIndex = 0;
			this.tabPage1.Text = "Import";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(352, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Import from (camera or card reader folder):";
			// 
			// textBox_importfrom
			// 
			this.textBox_importfrom.Location = new System.Drawing.Point(8, 30);
			this.textBox_importfrom.Name = "textBox_importfrom";
			this.textBox_importfrom.Size = new System.Drawing.Size(352, 20);
			this.textBox_importfrom.TabIndex = 1;
			this.textBox_importfrom.Text = "";
			// 
			// button_browse_importfrom
			// 
			this.button_browse_importfrom.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse_importfrom.Location = new System.Drawing.Point(368, 28);
			this.button_browse_importfrom.Name = "button_browse_importfrom";
			this.button_browse_importfrom.Size = new System.Drawing.Size(72, 24);
			this.button_browse_importfrom.TabIndex = 2;
			this.button_browse_importfrom.Text = "Browse";
			this.button_browse_importfrom.Click += new System.EventHandler(this.button_browse_importfrom_Click);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 62);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(352, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Copy camera imports to:";
			// 
			// textBox_importto
			// 
			this.textBox_importto.Location = new System.Drawing.Point(8, 80);
			this.textBox_importto.Name = "textBox_importto";
			this.textBox_importto.Size = new System.Drawing.Size(352, 20);
			this.textBox_importto.TabIndex = 4;
			this.textBox_importto.Text = "";
			// 
			// button_browse_importto
			// 
			this.button_browse_importto.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse_importto.Location = new System.Drawing.Point(368, 78);
			this.button_browse_importto.Name = "button_browse_importto";
			this.button_browse_importto.Size = new System.Drawing.Size(72, 24);
			this.button_browse_importto.TabIndex = 5;
			this.button_browse_importto.Text = "Browse";
			this.button_browse_importto.Click += new System.EventHandler(this.button_browse_importto_Click);
			// 
			// tabPage2
			// 
			this.tabPage2.Controls.Add(this.listView1);
			this.tabPage2.Controls.Add(this.label3);
			this.tabPage2.Controls.Add(this.textBox_secname);
			this.tabPage2.Controls.Add(this.label4);
			this.tabPage2.Controls.Add(this.textBox_secfile);
			this.tabPage2.Controls.Add(this.button_browse_secfile);
			this.tabPage2.Controls.Add(this.button_add);
			this.tabPage2.Controls.Add(this.button_remove);
			this.tabPage2.Location = new System.Drawing.Point(4, 22);
			this.tabPage2.Name = "tabPage2";
			this.tabPage2.Size = new System.Drawing.Size(456, 222);
			this.tabPage2.TabIndex = 1;
			this.tabPage2.Text = "Secondary editors";
			// 
			// listView1
			// 
			this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader2});
			this.listView1.FullRowSelect = true;
			this.listView1.HideSelection = false;
			this.listView1.Location = new System.Drawing.Point(8, 8);
			this.listView1.Name = "listView1";
			this.listView1.Size = new System.Drawing.Size(432, 112);
			this.listView1.TabIndex = 0;
			this.listView1.View = System.Windows.Forms.View.Details;
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Name";
			this.columnHeader1.Width = 120;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Program";
			this.columnHeader2.Width = 300;
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 132);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 1;
			this.label3.Text = "Name:";
			// 
			// textBox_secname
			// 
			this.textBox_secname.Location = new System.Drawing.Point(72, 128);
			this.textBox_secname.Name = "textBox_secname";
			this.textBox_secname.Size = new System.Drawing.Size(288, 20);
			this.textBox_secname.TabIndex = 2;
			this.textBox_secname.Text = "";
			// 
			// label4
			// 
			this.label4.Location = new System.Drawing.Point(8, 160);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(64, 16);
			this.label4.TabIndex = 3;
			this.label4.Text = "Program:";
			// 
			// textBox_secfile
			// 
			this.textBox_secfile.Location = new System.Drawing.Point(72, 156);
			this.textBox_secfile.Name = "textBox_secfile";
			this.textBox_secfile.Size = new System.Drawing.Size(288, 20);
			this.textBox_secfile.TabIndex = 4;
			this.textBox_secfile.Text = "";
			// 
			// button_browse_secfile
			// 
			this.button_browse_secfile.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse_secfile.Location = new System.Drawing.Point(368, 154);
			this.button_browse_secfile.Name = "button_browse_secfile";
			this.button_browse_secfile.Size = new System.Drawing.Size(72, 24);
			this.button_browse_secfile.TabIndex = 5;
			this.button_browse_secfile.Text = "Browse";
			this.button_browse_secfile.Click += new System.EventHandler(this.button_browse_secfile_Click);
			// 
			// button_add
			// 
			this.button_add.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_add.Location = new System.Drawing.Point(288, 188);
			this.button_add.Name = "button_add";
			this.button_add.Size = new System.Drawing.Size(72, 24);
			this.button_add.TabIndex = 6;
			this.button_add.Text = "Add";
			this.button_add.Click += new System.EventHandler(this.button_add_Click);
			// 
			// button_remove
			// 
			this.button_remove.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_remove.Location = new System.Drawing.Point(368, 188);
			this.button_remove.Name = "button_remove";
			this.button_remove.Size = new System.Drawing.Size(72, 24);
			this.button_remove.TabIndex = 7;
			this.button_remove.Text = "Remove";
			this.button_remove.Click += new System.EventHandler(this.button_remove_Click);
			// 
			// tabPage3
			// 
			this.tabPage3.Controls.Add(this.label5);
			this.tabPage3.Controls.Add(this.textBox_editor);
			this.tabPage3.Controls.Add(this.button_browse_editor);
			this.tabPage3.Controls.Add(this.label6);
			this.tabPage3.Controls.Add(this.textBox_editedfolder);
			this.tabPage3.Controls.Add(this.button_browse_editedfolder);
			this.tabPage3.Controls.Add(this.groupBox1);
			this.tabPage3.Controls.Add(this.groupBox2);
			this.tabPage3.Location = new System.Drawing.Point(4, 22);
			this.tabPage3.Name = "tabPage3";
			this.tabPage3.Size = new System.Drawing.Size(456, 222);
			this.tabPage3.TabIndex = 2;
			this.tabPage3.Text = "Editing";
			// 
			// label5
			// 
			this.label5.Location = new System.Drawing.Point(8, 12);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(352, 16);
			this.label5.TabIndex = 0;
			this.label5.Text = "Editor program:";
			// 
			// textBox_editor
			// 
			this.textBox_editor.Location = new System.Drawing.Point(8, 30);
			this.textBox_editor.Name = "textBox_editor";
			this.textBox_editor.Size = new System.Drawing.Size(352, 20);
			this.textBox_editor.TabIndex = 1;
			this.textBox_editor.Text = "";
			// 
			// button_browse_editor
			// 
			this.button_browse_editor.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse_editor.Location = new System.Drawing.Point(368, 28);
			this.button_browse_editor.Name = "button_browse_editor";
			this.button_browse_editor.Size = new System.Drawing.Size(72, 24);
			this.button_browse_editor.TabIndex = 2;
			this.button_browse_editor.Text = "Browse";
			this.button_browse_editor.Click += new System.EventHandler(this.button_browse_editor_Click);
			// 
			// label6
			// 
			this.label6.Location = new System.Drawing.Point(8, 62);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(352, 16);
			this.label6.TabIndex = 3;
			this.label6.Text = "Edited files folder (watched for new files):";
			// 
			// textBox_editedfolder
			// 
			this.textBox_editedfolder.Location = new System.Drawing.Point(8, 80);
			this.textBox_editedfolder.Name = "textBox_editedfolder";
			this.textBox_editedfolder.Size = new System.Drawing.Size(352, 20);
			this.textBox_editedfolder.TabIndex = 4;
			this.textBox_editedfolder.Text = "";
			// 
			// button_browse_editedfolder
			// 
			this.button_browse_editedfolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse_editedfolder.Location = new System.Drawing.Point(368, 78);
			this.button_browse_editedfolder.Name = "button_browse_editedfolder";
			this.button_browse_editedfolder.Size = new System.Drawing.Size(72, 24);
			this.button_browse_editedfolder.TabIndex = 5;
			this.button_browse_editedfolder.Text = "Browse";
			this.button_browse_editedfolder.Click += new System.EventHandler(this.button_browse_editedfolder_Click);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.radioButton_original);
			this.groupBox1.Controls.Add(this.radioButton_editedfolder);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 116);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(212, 72);
			this.groupBox1.TabIndex = 6;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Copy and edit: put the copy";
			// 
			// radioButton_original
			// 
			this.radioButton_original.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_original.Location = new System.Drawing.Point(8, 20);
			this.radioButton_original.Name = "radioButton_original";
			this.radioButton_original.Size = new System.Drawing.Size(196, 20);
			this.radioButton_original.TabIndex = 0;
			this.radioButton_original.Text = "Beside the original";
			// 
			// radioButton_editedfolder
			// 
			this.radioButton_editedfolder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_editedfolder.Location = new System.Drawing.Point(8, 44);
			this.radioButton_editedfolder.Name = "radioButton_editedfolder";
			this.radioButton_editedfolder.Size = new System.Drawing.Size(196, 20);
			this.radioButton_editedfolder.TabIndex = 1;
			this.radioButton_editedfolder.Text = "In the edited files folder";
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.radioButton_tiff);
			this.groupBox2.Controls.Add(this.radioButton_psd);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(228, 116);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(212, 72);
			this.groupBox2.TabIndex = 7;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Copy and edit: file type";
			// 
			// radioButton_tiff
			// 
			this.radioButton_tiff.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_tiff.Location = new System.Drawing.Point(8, 20);
			this.radioButton_tiff.Name = "radioButton_tiff";
			this.radioButton_tiff.Size = new System.Drawing.Size(196, 20);
			this.radioButton_tiff.TabIndex = 0;
			this.radioButton_tiff.Text = "TIFF";
			// 
			// radioButton_psd
			// 
			this.radioButton_psd.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.radioButton_psd.Location = new System.Drawing.Point(8, 44);
			this.radioButton_psd.Name = "radioButton_psd";
			this.radioButton_psd.Size = new System.Drawing.Size(196, 20);
			this.radioButton_psd.TabIndex = 1;
			this.radioButton_psd.Text = "PSD";
			// 
			// button_ok
			// 
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_ok.Location = new System.Drawing.Point(320, 264);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(72, 24);
			this.button_ok.TabIndex = 1;
			this.button_ok.Text = "OK";
			this.button_ok.Click += new System.EventHandler(this.button_ok_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(400, 264);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 24);
			this.button_cancel.TabIndex = 2;
			this.button_cancel.Text = "Cancel";
			// 
			// openFileDialog1
			// 
			this.openFileDialog1.Filter = "Programs (*.exe)|*.exe|All files (*.*)|*.*";
			// 
			// OptionsDlg
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(480, 296);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.button_ok);
			this.Controls.Add(this.tabControl1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "OptionsDlg";
			this.ShowInTaskbar = false;
			this.Text = "Options";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.OptionsDlg_Closing);
			this.Load += new System.EventHandler(this.OptionsDlg_Load);
			this.tabControl1.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabPage2.ResumeLayout(false);
			this.tabPage3.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		private void OptionsDlg_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, true);

			// the defaults are the ones Mainwin reads with
			textBox_importfrom.Text = m_cfg.GetString("ImageImportFromPath", "");
			textBox_importto.Text = m_cfg.GetString("ImageImportPath", "");
			textBox_editor.Text = m_cfg.GetString("UserEditor", "");
			textBox_editedfolder.Text = m_cfg.GetString("EditedFilesFolder", "");
			// Each radio pair is kept exclusive by setting the second button to the opposite of
			// the first; true is passed as the fallback, so a missing key selects "Beside the
			// original" and "TIFF".
			radioButton_original.Checked = m_cfg.GetBool("CopyAndEditFolderOriginal", true);
			radioButton_editedfolder.Checked = !radioButton_original.Checked;
			radioButton_tiff.Checked = m_cfg.GetBool("CopyAndEditFiletypeTiff", true);
			radioButton_psd.Checked = !radioButton_tiff.Checked;

			// Rebuilds the list in key order; for example, a count of 3 reads keys 0 to 2 into
			// rows holding the name and then the program path.
			int scount = m_cfg.GetInt("SecEditorCount", 0);
			for(int i=0; i<scount; i++)
			{
				listView1.Items.Add(new ListViewItem(new string[] {m_cfg.GetString("SecEditorname"+i), m_cfg.GetString("SecEditorFilename"+i)}));
			}
		}

		private void OptionsDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		private void button_ok_Click(object sender, System.EventArgs e)
		{
			// Mainwin watches the edited files folder after OK, which fails for a missing folder.
			if(textBox_editedfolder.Text != "" && !Directory.Exists(textBox_editedfolder.Text))
			{
				MessageBox.Show(this, "The edited files folder does not exist, please select a valid one");
				tabControl1.SelectedIndex = 2;
				// None keeps the dialog open so the user can correct the folder; an empty folder
				// text skips this check entirely.
				DialogResult = DialogResult.None;
				return;
			}

			m_cfg.UpdateValue("ImageImportFromPath", textBox_importfrom.Text);
			m_cfg.UpdateValue("ImageImportPath", textBox_importto.Text);
			m_cfg.UpdateValue("UserEditor", textBox_editor.Text);
			m_cfg.UpdateValue("EditedFilesFolder", textBox_editedfolder.Text);
			m_cfg.UpdateBool("CopyAndEditFolderOriginal", radioButton_original.Checked);
			m_cfg.UpdateBool("CopyAndEditFiletypeTiff", radioButton_tiff.Checked);

			// The count is written first and the rows follow in list order, so reloading gives
			// back the same order. Keys numbered beyond a smaller new count are not rewritten
			// here, but Load stops at the count and never reads them.
			m_cfg.UpdateValue("SecEditorCount", listView1.Items.Count);
			for(int i=0; i<listView1.Items.Count; i++)
			{
				m_cfg.UpdateValue("SecEditorname"+i, listView1.Items[i].Text);
				// SubItems[1] is the Program column; index 0 is the item's own text.
				m_cfg.UpdateValue("SecEditorFilename"+i, listView1.Items[i].SubItems[1].Text);
			}
			DialogResult = DialogResult.OK;
		}

		private void button_add_Click(object sender, System.EventArgs e)
		{
			// Both fields are required; a half-filled pair is ignored and stays in the boxes,
			// while duplicate names are accepted.
			if(textBox_secname.Text == "" || textBox_secfile.Text == "")
				return;
			listView1.Items.Add(new ListViewItem(new string[] {textBox_secname.Text, textBox_secfile.Text}));
			textBox_secname.Text = "";
			textBox_secfile.Text = "";
		}

		private void button_remove_Click(object sender, System.EventArgs e)
		{
			// Walks the list backwards so that each removal does not shift indices still to be
			// visited; for example, with rows 0 to 3 and rows 1 and 2 selected, removing 2 and
			// then 1 leaves rows 0 and 3.
			for(int i=listView1.Items.Count-1; i>=0; i--)
			{
				if(listView1.Items[i].Selected)
					listView1.Items.RemoveAt(i);
			}
		}

		/// <summary>
		/// Starts the browser at the current text only when that folder exists, otherwise at the
		/// previous selection; cancelling leaves the text box unchanged.
		/// </summary>
		void BrowseFolder(TextBox tb)
		{
			if(Directory.Exists(tb.Text))
				folderBrowserDialog1.SelectedPath = tb.Text;
			if(folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
				tb.Text = folderBrowserDialog1.SelectedPath;
		}

		/// <summary>
		/// Cancelling leaves the text box unchanged.
		/// </summary>
		void BrowseProgram(TextBox tb)
		{
			if(openFileDialog1.ShowDialog(this) == DialogResult.OK)
				tb.Text = openFileDialog1.FileName;
		}

		private void button_browse_importfrom_Click(object sender, System.EventArgs e)	{BrowseFolder(textBox_importfrom);}
		private void button_browse_importto_Click(object sender, System.EventArgs e)	{BrowseFolder(textBox_importto);}
		private void button_browse_editedfolder_Click(object sender, System.EventArgs e)	{BrowseFolder(textBox_editedfolder);}
		private void button_browse_editor_Click(object sender, System.EventArgs e)	{BrowseProgram(textBox_editor);}
		private void button_browse_secfile_Click(object sender, System.EventArgs e)	{BrowseProgram(textBox_secfile);}
	}
}
