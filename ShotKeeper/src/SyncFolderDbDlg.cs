/*
 * Reconciles one folder tree with the photo catalogue. Browse stores the chosen folder and calls
 * ScanFolder, which reads every GetPhotos row and the folder's files. It fills the two list boxes
 * and m_MissingIDs. Synchronize then works from those lists, not from a new scan. SetCfg must be
 * called before the dialog is shown, because Load, Closing and both database passes use m_cfg.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Compares a folder, subfolders included, with the catalogue: lists the photo files the
	/// catalogue lacks and the catalogue's photos there whose files are gone. Synchronize imports
	/// the first, removes the second from the catalogue and closes with OK.
	/// </summary>
	public class SyncFolderDbDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox textBox_folder;
		private System.Windows.Forms.Button button_browse;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ListBox listBox_new;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.ListBox listBox_missing;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Button button_sync;
		private System.Windows.Forms.Button button_cancel;
		private System.Windows.Forms.FolderBrowserDialog folderBrowserDialog1;
		private ConfigManager m_cfg;
		// catalogue IDs of the entries in listBox_missing, in the same order
		private ArrayList m_MissingIDs = new ArrayList();

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public SyncFolderDbDlg()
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
			this.textBox_folder = new System.Windows.Forms.TextBox();
			this.button_browse = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.listBox_new = new System.Windows.Forms.ListBox();
			this.label2 = new System.Windows.Forms.Label();
			this.listBox_missing = new System.Windows.Forms.ListBox();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.button_sync = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.folderBrowserDialog1 = new System.Windows.Forms.FolderBrowserDialog();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.groupBox1.Controls.Add(this.textBox_folder);
			this.groupBox1.Controls.Add(this.button_browse);
			this.groupBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.groupBox1.Location = new System.Drawing.Point(8, 8);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(464, 56);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Folder";
			// 
			// textBox_folder
			// 
			this.textBox_folder.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_folder.Location = new System.Drawing.Point(8, 24);
			this.textBox_folder.Name = "textBox_folder";
			this.textBox_folder.ReadOnly = true;
			this.textBox_folder.Size = new System.Drawing.Size(368, 20);
			this.textBox_folder.TabIndex = 0;
			this.textBox_folder.Text = "";
			// 
			// button_browse
			// 
			this.button_browse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.button_browse.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_browse.Location = new System.Drawing.Point(384, 22);
			this.button_browse.Name = "button_browse";
			this.button_browse.Size = new System.Drawing.Size(72, 24);
			this.button_browse.TabIndex = 1;
			this.button_browse.Text = "Browse";
			this.button_browse.Click += new System.EventHandler(this.button_browse_Click);
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 72);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(464, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Photo files not in the catalogue (will be imported):";
			// 
			// listBox_new
			// 
			this.listBox_new.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listBox_new.HorizontalScrollbar = true;
			this.listBox_new.Location = new System.Drawing.Point(8, 90);
			this.listBox_new.Name = "listBox_new";
			this.listBox_new.Size = new System.Drawing.Size(464, 108);
			this.listBox_new.TabIndex = 2;
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 206);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(464, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Catalogue photos whose files are gone (will be removed from the catalogue):";
			// 
			// listBox_missing
			// 
			this.listBox_missing.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.listBox_missing.HorizontalScrollbar = true;
			this.listBox_missing.Location = new System.Drawing.Point(8, 224);
			this.listBox_missing.Name = "listBox_missing";
			this.listBox_missing.Size = new System.Drawing.Size(464, 108);
			this.listBox_missing.TabIndex = 4;
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(8, 344);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(304, 23);
			this.progressBar1.TabIndex = 5;
			// 
			// button_sync
			// 
			this.button_sync.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_sync.Enabled = false;
			this.button_sync.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_sync.Location = new System.Drawing.Point(320, 344);
			this.button_sync.Name = "button_sync";
			this.button_sync.Size = new System.Drawing.Size(72, 23);
			this.button_sync.TabIndex = 6;
			this.button_sync.Text = "Synchronize";
			this.button_sync.Click += new System.EventHandler(this.button_sync_Click);
			// 
			// button_cancel
			// 
			this.button_cancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(400, 344);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 23);
			this.button_cancel.TabIndex = 7;
			this.button_cancel.Text = "Cancel";
			// 
			// SyncFolderDbDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(480, 379);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.button_sync);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.listBox_missing);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.listBox_new);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.groupBox1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(488, 408);
			this.Name = "SyncFolderDbDlg";
			this.ShowInTaskbar = false;
			this.Text = "Synchronize Folder and Catalogue";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.SyncFolderDbDlg_Closing);
			this.Load += new System.EventHandler(this.SyncFolderDbDlg_Load);
			this.groupBox1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		private void SyncFolderDbDlg_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, false);
		}

		private void SyncFolderDbDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		private void button_browse_Click(object sender, System.EventArgs e)
		{
			// The previous folder is offered as the starting point only if it still exists.
			if(Directory.Exists(textBox_folder.Text))
				folderBrowserDialog1.SelectedPath = textBox_folder.Text;
			if(folderBrowserDialog1.ShowDialog(this) == DialogResult.OK)
			{
				textBox_folder.Text = folderBrowserDialog1.SelectedPath;
				ScanFolder();
			}
		}

		// Paths compare without letter case and with either separator, as the catalogue may hold
		// them either way.
		static string PathKey(string path)
		{
			// For example, "C:/Photos/IMG.JPG" becomes "c:\photos\img.jpg".
			return path.Replace('/', '\\').ToLower();
		}

		void ScanFolder()
		{
			Cursor.Current = Cursors.WaitCursor;
			listBox_new.Items.Clear();
			listBox_missing.Items.Clear();
			m_MissingIDs.Clear();

			// The trailing separator stops "c:\photos" from also matching files in "c:\photos2".
			// TrimEnd keeps a root such as "C:\" from ending in two separators.
			string root = PathKey(textBox_folder.Text).TrimEnd('\\') + "\\";
			Hashtable known = new Hashtable();

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			OleDbDataReader dr = db.OpenSql("SELECT ID, PhotoPath, PhotoFilename FROM GetPhotos");
			while(dr.Read())
			{
				string file = Path.Combine(dr.GetString(1), dr.GetString(2));
				if(!PathKey(file).StartsWith(root))
					continue;
				// Every catalogue entry under the root is recorded, even those whose file is gone,
				// so the disk scan below can skip files the catalogue already holds.
				known[PathKey(file)] = true;
				if(!File.Exists(file))
				{
					listBox_missing.Items.Add(file);
					// This ID goes in at the same index as the path in listBox_missing, so the two
					// stay parallel.
					m_MissingIDs.Add(dr.GetInt32(0));
				}
			}
			db.Close();

			string[] exts = SharedFunctions.UsedExtensions();
			// The folder text is searched as typed, not through PathKey, so listed paths keep
			// their letter case for importing.
			foreach(string f in Directory.GetFiles(textBox_folder.Text, "*", SearchOption.AllDirectories))
			{
				// The extension is compared with a leading asterisk; for example, "IMG.JPG" gives
				// "*.jpg". A file with no extension gives "*".
				if(Array.IndexOf(exts, "*" + Path.GetExtension(f).ToLower()) != -1 && !known.Contains(PathKey(f)))
					listBox_new.Items.Add(f);
			}

			// Synchronize is enabled only when the scan found work, so it never runs on an empty
			// pair of lists.
			button_sync.Enabled = listBox_new.Items.Count + listBox_missing.Items.Count > 0;
			Cursor.Current = Cursors.Default;
		}

		private void button_sync_Click(object sender, System.EventArgs e)
		{
			Cursor.Current = Cursors.WaitCursor;
			// The maximum is set to one step per import plus one per removal.
			progressBar1.Maximum = listBox_new.Items.Count + m_MissingIDs.Count;

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			foreach(string f in listBox_new.Items)
			{
				SharedFunctions.ImportSingleFile(db, f, m_cfg);
				progressBar1.Increment(1);
				// DoEvents lets the progress bar repaint between imports.
				Application.DoEvents();
			}
			// only the catalogue entries go, there are no files left to delete
			foreach(int id in m_MissingIDs)
			{
				SharedFunctions.DeletePhoto(id, false, db, m_cfg);
				progressBar1.Increment(1);
			}
			db.Close();

			Cursor.Current = Cursors.Default;
			// Setting DialogResult closes the modal dialog with OK, and Closing still saves the
			// window position.
			DialogResult = DialogResult.OK;
		}
	}
}
