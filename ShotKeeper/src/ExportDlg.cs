/*
 * Collects a destination folder, format, JPEG quality and optional size, stores them in the
 * settings, then exports the IDs in SelectedItemIDs one by one. For each ID the catalogue gives a
 * file path, and ExportPhoto decodes it through CNSImage, turns it by its EXIF orientation,
 * optionally resizes it and writes it under its own base name. SetCfg and SelectedItemIDs must be
 * set before the dialog is shown.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using RalriNor;
using MeldaLix;
using MelviLix;
using NSExif;


namespace ShotKeeper
{
	/// <summary>
	/// Writes the selected photos into a folder as JPEG, PNG or TIFF, upright by their EXIF
	/// orientation and, when asked, with a given longest side. The choices are kept in the
	/// settings.
	/// </summary>
	public class ExportDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox textBox_destpath;
		private System.Windows.Forms.Button button_browse;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.ComboBox comboBox_format;
		private System.Windows.Forms.Label label_quality;
		private System.Windows.Forms.NumericUpDown numericUpDown_quality;
		private System.Windows.Forms.CheckBox checkBox_resize;
		private System.Windows.Forms.NumericUpDown numericUpDown_size;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button button_export;
		private System.Windows.Forms.Button button_cancel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private ConfigManager m_cfg;
		private ArrayList m_SelectedItemIDs = new ArrayList();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ExportDlg()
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
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.textBox_destpath = new System.Windows.Forms.TextBox();
			this.button_browse = new System.Windows.Forms.Button();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.comboBox_format = new System.Windows.Forms.ComboBox();
			this.label_quality = new System.Windows.Forms.Label();
			this.numericUpDown_quality = new System.Windows.Forms.NumericUpDown();
			this.checkBox_resize = new System.Windows.Forms.CheckBox();
			this.numericUpDown_size = new System.Windows.Forms.NumericUpDown();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.button_export = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_quality)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_size)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.textBox_destpath);
			this.groupBox1.Controls.Add(this.button_browse);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(384, 56);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Destination folder";
			// 
			// textBox_destpath
			// 
			this.textBox_destpath.Location = new System.Drawing.Point(8, 24);
			this.textBox_destpath.Name = "textBox_destpath";
			this.textBox_destpath.Size = new System.Drawing.Size(288, 20);
			this.textBox_destpath.TabIndex = 0;
			this.textBox_destpath.Text = "";
			// 
			// button_browse
			// 
			this.button_browse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse.Location = new System.Drawing.Point(304, 22);
			this.button_browse.Name = "button_browse";
			this.button_browse.Size = new System.Drawing.Size(72, 24);
			this.button_browse.TabIndex = 1;
			this.button_browse.Text = "Browse";
			this.button_browse.Click += new System.EventHandler(this.button_browse_Click);
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.comboBox_format);
			this.groupBox2.Controls.Add(this.label_quality);
			this.groupBox2.Controls.Add(this.numericUpDown_quality);
			this.groupBox2.Controls.Add(this.checkBox_resize);
			this.groupBox2.Controls.Add(this.numericUpDown_size);
			this.groupBox2.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox2.Location = new System.Drawing.Point(8, 72);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(384, 80);
			this.groupBox2.TabIndex = 1;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "Format";
			// 
			// comboBox_format
			// 
			this.comboBox_format.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBox_format.Items.AddRange(new object[] {
				"JPEG",
				"PNG",
				"TIFF"});
			this.comboBox_format.Location = new System.Drawing.Point(8, 22);
			this.comboBox_format.Name = "comboBox_format";
			this.comboBox_format.Size = new System.Drawing.Size(96, 21);
			this.comboBox_format.TabIndex = 0;
			this.comboBox_format.SelectedIndexChanged += new System.EventHandler(this.comboBox_format_SelectedIndexChanged);
			// 
			// label_quality
			// 
			this.label_quality.Location = new System.Drawing.Point(120, 26);
			this.label_quality.Name = "label_quality";
			this.label_quality.Size = new System.Drawing.Size(72, 16);
			this.label_quality.TabIndex = 1;
			this.label_quality.Text = "JPEG quality:";
			// 
			// numericUpDown_quality
			// 
			this.numericUpDown_quality.Location = new System.Drawing.Point(200, 22);
			this.numericUpDown_quality.Minimum = new System.Decimal(new int[] {1, 0, 0, 0});
			this.numericUpDown_quality.Name = "numericUpDown_quality";
			this.numericUpDown_quality.Size = new System.Drawing.Size(56, 20);
			this.numericUpDown_quality.TabIndex = 2;
			this.numericUpDown_quality.Value = new System.Decimal(new int[] {85, 0, 0, 0});
			// 
			// checkBox_resize
			// 
			this.checkBox_resize.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBox_resize.Location = new System.Drawing.Point(8, 52);
			this.checkBox_resize.Name = "checkBox_resize";
			this.checkBox_resize.Size = new System.Drawing.Size(184, 16);
			this.checkBox_resize.TabIndex = 3;
			this.checkBox_resize.Text = "Longest side in pixels:";
			this.checkBox_resize.CheckedChanged += new System.EventHandler(this.checkBox_resize_CheckedChanged);
			// 
			// numericUpDown_size
			// 
			this.numericUpDown_size.Enabled = false;
			this.numericUpDown_size.Location = new System.Drawing.Point(200, 50);
			this.numericUpDown_size.Maximum = new System.Decimal(new int[] {20000, 0, 0, 0});
			this.numericUpDown_size.Minimum = new System.Decimal(new int[] {16, 0, 0, 0});
			this.numericUpDown_size.Name = "numericUpDown_size";
			this.numericUpDown_size.Size = new System.Drawing.Size(56, 20);
			this.numericUpDown_size.TabIndex = 4;
			this.numericUpDown_size.Value = new System.Decimal(new int[] {1024, 0, 0, 0});
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 164);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(224, 23);
			this.progressBar1.TabIndex = 2;
			// 
			// button_export
			// 
			this.button_export.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_export.Location = new System.Drawing.Point(240, 164);
			this.button_export.Name = "button_export";
			this.button_export.Size = new System.Drawing.Size(72, 23);
			this.button_export.TabIndex = 3;
			this.button_export.Text = "Export";
			this.button_export.Click += new System.EventHandler(this.button_export_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(320, 164);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 23);
			this.button_cancel.TabIndex = 4;
			this.button_cancel.Text = "Cancel";
			// 
			// ExportDlg
			// 
			this.AcceptButton = this.button_export;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(400, 196);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.button_export);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.groupBox2);
			this.Controls.Add(this.groupBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ExportDlg";
			this.ShowInTaskbar = false;
			this.Text = "Export Photos";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ExportDlg_Closing);
			this.Load += new System.EventHandler(this.ExportDlg_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_quality)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.numericUpDown_size)).EndInit();
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		/// <summary>
		/// The list is kept by reference, not copied.
		/// </summary>
		public ArrayList SelectedItemIDs
		{
			get { return m_SelectedItemIDs; }
			set { m_SelectedItemIDs = value; }
		}

		private void ExportDlg_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, true);
			textBox_destpath.Text = m_cfg.GetString("ExportDestinationFolder", "");
			// Setting these fires the format and resize handlers when the values change, so the
			// enabled state of the quality and size fields follows the loaded settings. A stored
			// value outside a field's range (format 0 to 2, quality 1 to 100, size 16 to 20000)
			// throws here.
			comboBox_format.SelectedIndex = m_cfg.GetInt("ExportFormat", 0);
			numericUpDown_quality.Value = m_cfg.GetInt("ExportQuality", 85);
			checkBox_resize.Checked = m_cfg.GetBool("ExportResize", false);
			numericUpDown_size.Value = m_cfg.GetInt("ExportSize", 1024);
		}

		private void ExportDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		private void comboBox_format_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			// Quality applies only to JPEG, item 0.
			numericUpDown_quality.Enabled = comboBox_format.SelectedIndex == 0;
		}

		private void checkBox_resize_CheckedChanged(object sender, System.EventArgs e)
		{
			numericUpDown_size.Enabled = checkBox_resize.Checked;
		}

		private void button_browse_Click(object sender, System.EventArgs e)
		{
			// Only an existing folder is offered as the starting point.
			if(Directory.Exists(textBox_destpath.Text))
				folderBrowserDialog1.SelectedPath = textBox_destpath.Text;
			if(folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
				textBox_destpath.Text = folderBrowserDialog1.SelectedPath;
		}

		private void button_export_Click(object sender, System.EventArgs e)
		{
			// Checked before anything is stored, so an invalid folder never reaches the settings.
			if(!Directory.Exists(textBox_destpath.Text))
			{
				MessageBox.Show(this, "The destination folder is invalid, please select a valid one");
				return;
			}

			// The choices are saved before the export runs, so they stay even if photos fail.
			m_cfg.UpdateValue("ExportDestinationFolder", textBox_destpath.Text);
			m_cfg.UpdateValue("ExportFormat", comboBox_format.SelectedIndex);
			m_cfg.UpdateValue("ExportQuality", (int)numericUpDown_quality.Value);
			m_cfg.UpdateBool("ExportResize", checkBox_resize.Checked);
			m_cfg.UpdateValue("ExportSize", (int)numericUpDown_size.Value);

			Cursor.Current = Cursors.WaitCursor;
			// One step per ID, whether it is exported, skipped or fails, so the bar ends full.
			progressBar1.Maximum = m_SelectedItemIDs.Count;

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			foreach(int id in m_SelectedItemIDs)
			{
				string file = SharedFunctions.GetFullPhotoFilenameFromDBID(db, id);
				try
				{
					// An ID without a file is skipped with no message.
					if(file != null)
						ExportPhoto(file);
				}
				catch(Exception ex)
				{
					// A failure is reported for that photo only; the loop goes on with the next
					// one.
					MessageBox.Show(this, "Failed to export " + file + ": " + ex.Message, "Export Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
				progressBar1.Increment(1);
				// The loop runs on the UI thread; this lets the progress bar repaint between
				// photos.
				Application.DoEvents();
			}
			db.Close();

			Cursor.Current = Cursors.Default;
			// Setting DialogResult closes the modal dialog.
			DialogResult = DialogResult.OK;
		}

		void ExportPhoto(string file)
		{
			CNSImage img = new CNSImage(m_cfg);
			if(!img.LoadBitmapFromFile(file))
			{
				img.Close();
				// A file the decoder cannot read is skipped without a message, since no exception
				// is raised.
				return;
			}
			Bitmap bm = img.GetBitmap();
			img.Close();

			// EXIF orientation 6 needs a 90 degree turn and 8 needs 270, as in GetPhotoFromDisk.
			ExifInfo exif = new ExifInfo();
			exif.ParseFile(file);
			int rotate = 0;
			if(exif.m_Orientation == 6)
				rotate = 90;
			if(exif.m_Orientation == 8)
				rotate = 270;

			Image result = bm;
			// When resizing, ResizeImage also applies the rotation and bm is disposed; otherwise
			// bm is turned in place and result still refers to it.
			if(checkBox_resize.Checked)
			{
				result = NSImageUtils.ResizeImage(bm, (int)numericUpDown_size.Value, rotate, InterpolationMode.HighQualityBicubic);
				bm.Dispose();
			}
			else if(rotate != 0)
				bm.RotateFlip(rotate == 90 ? RotateFlipType.Rotate90FlipNone : RotateFlipType.Rotate270FlipNone);

			// The name follows the last separator, '\' or the system's.
			string dest = Path.Combine(textBox_destpath.Text, Path.GetFileNameWithoutExtension(file.Substring(file.LastIndexOf('\\') + 1)));
			// dest has no extension yet; IMG_01.nef exported as PNG becomes IMG_01.png in the
			// folder. Any index other than 1 or 2 writes JPEG.
			switch(comboBox_format.SelectedIndex)
			{
				case 1:
					NSImageUtils.SavePng(result, dest + ".png");
					break;
				case 2:
					NSImageUtils.SaveTiff(result, dest + ".tif");
					break;
				default:
					NSImageUtils.SaveJpeg(result, (int)numericUpDown_quality.Value, dest + ".jpg");
					break;
			}
			// When no resize was done this also disposes bm, since result is then the same object.
			result.Dispose();
		}
	}
}
