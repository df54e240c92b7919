/*
 * Shows a photo's catalogue details and lets the user edit its caption and comments. LoadImage
 * fills the window from the GetPhotos view, the PhotoComments table and the photo file on disk.
 * The text boxes' TextChanged handler sets m_Modified, and SaveComments writes only when that flag
 * is set and m_PhotoID names a photo. Load, Closing and both database paths use m_cfg, so SetCfg
 * must be called before the window is shown or a photo is loaded.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Data.OleDb;
using System.IO;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Tool window showing one photo's file details and its caption and comments. Edits go into
	/// PhotoComments on Save, and also before another photo is loaded, on Clear and on closing.
	/// </summary>
	public class PhotoProperties : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_info;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox textBox_caption;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox textBox_comments;
		private System.Windows.Forms.Button button_save;
		private ConfigManager m_cfg;
		/// <summary>
		/// -1 when no photo is loaded.
		/// </summary>
		private int m_PhotoID = -1;
		/// <summary>
		/// Set when the user changes the caption or comments of the loaded photo.
		/// </summary>
		private bool m_Modified = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PhotoProperties()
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
			this.label_info = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.textBox_caption = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.textBox_comments = new System.Windows.Forms.TextBox();
			this.button_save = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_info
			// 
			this.label_info.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.label_info.Location = new System.Drawing.Point(8, 8);
			this.label_info.Name = "label_info";
			this.label_info.Size = new System.Drawing.Size(256, 80);
			this.label_info.TabIndex = 0;
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 96);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(120, 16);
			this.label1.TabIndex = 1;
			this.label1.Text = "Caption:";
			// 
			// textBox_caption
			// 
			this.textBox_caption.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_caption.Location = new System.Drawing.Point(8, 112);
			this.textBox_caption.Name = "textBox_caption";
			this.textBox_caption.Size = new System.Drawing.Size(256, 20);
			this.textBox_caption.TabIndex = 2;
			this.textBox_caption.Text = "";
			this.textBox_caption.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 140);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(120, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = "Comments:";
			// 
			// textBox_comments
			// 
			this.textBox_comments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.textBox_comments.Location = new System.Drawing.Point(8, 156);
			this.textBox_comments.Multiline = true;
			this.textBox_comments.Name = "textBox_comments";
			this.textBox_comments.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.textBox_comments.Size = new System.Drawing.Size(256, 104);
			this.textBox_comments.TabIndex = 4;
			this.textBox_comments.Text = "";
			this.textBox_comments.TextChanged += new System.EventHandler(this.textBox_TextChanged);
			// 
			// button_save
			// 
			this.button_save.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.button_save.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_save.Location = new System.Drawing.Point(192, 268);
			this.button_save.Name = "button_save";
			this.button_save.Size = new System.Drawing.Size(72, 24);
			this.button_save.TabIndex = 5;
			this.button_save.Text = "Save";
			this.button_save.Click += new System.EventHandler(this.button_save_Click);
			// 
			// PhotoProperties
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(272, 300);
			this.Controls.Add(this.button_save);
			this.Controls.Add(this.textBox_comments);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.textBox_caption);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label_info);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(200, 240);
			this.Name = "PhotoProperties";
			this.ShowInTaskbar = false;
			this.Text = "Photo Properties";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PhotoProperties_Closing);
			this.Load += new System.EventHandler(this.PhotoProperties_Load);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}


		//############################################################################################

		private void PhotoProperties_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, false);
		}

		/// <summary>
		/// Comments are saved before the window position, so edits are still stored when the window
		/// closes.
		/// </summary>
		private void PhotoProperties_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			SaveComments();
			m_cfg.SaveWindowPos(this);
		}

		public void EnableAll(bool Enable)
		{
			textBox_caption.Enabled = Enable;
			textBox_comments.Enabled = Enable;
			button_save.Enabled = Enable;
		}

		/// <summary>
		/// Unsaved edits of the photo shown are stored before the window is emptied.
		/// </summary>
		public void Clear()
		{
			// SaveComments runs first, while m_PhotoID and the text boxes still belong to the old
			// photo.
			SaveComments();
			label_info.Text = "";
			textBox_caption.Text = "";
			textBox_comments.Text = "";
			m_PhotoID = -1;
			// Emptying the text boxes raised TextChanged and set the flag again, so it is reset
			// last.
			m_Modified = false;
		}

		public void LoadImage(int PhotoID)
		{
			Clear();

			string Filename = null;
			DBUtils db = new DBUtils(m_cfg);
			db.Connect();

			// The command object is reused, so the previous query's parameters must be removed
			// first.
			db.m_Cmd.Parameters.Clear();
			db.m_Cmd.Parameters.Add("@ID", OleDbType.Integer).Value = PhotoID;
			OleDbDataReader r = db.OpenSql("SELECT PhotoFilename, PhotoPath, ExifDateTime FROM GetPhotos WHERE (ID = @ID)");
			// With no row, Filename stays null, the info label stays empty and the file details
			// below are skipped.
			if (r.Read())
			{
				Filename = r[1].ToString() + "\\" + r[0].ToString();
				label_info.Text = "File name: " + r[0].ToString() + "\nFolder: " + r[1].ToString() + "\nDate taken: " + r[2].ToString();
			}
			db.CloseReader();

			// Same reason as above: the @ID parameter must not carry over into the second query.
			db.m_Cmd.Parameters.Clear();
			db.m_Cmd.Parameters.Add("@PhotoID", OleDbType.Integer).Value = PhotoID;
			r = db.OpenSql("SELECT PhotoCaption, PhotoComments FROM PhotoComments WHERE (PhotoID = @PhotoID)");
			if (r.Read())
			{
				textBox_caption.Text = r[0].ToString();
				textBox_comments.Text = r[1].ToString();
			}
			db.CloseReader();
			db.Close();

			if (Filename != null)
			{
				// Any failure reading the file is ignored, and whatever was already appended
				// stays; for example, the file size shows but the pixel size does not when the
				// image can't be decoded.
				try
				{
					FileInfo fi = new FileInfo(Filename);
					// The value is rounded to one decimal place, so 1536 bytes gives 1.5 KB.
					label_info.Text += "\nFile size: " + Math.Round(fi.Length / 1024d, 1) + " KB";

					// Read through a stream, as System.Drawing's own file loading does not map
					// backslash paths. Camera raw files give no size here.
					using (FileStream fs = new FileStream(Filename, FileMode.Open, FileAccess.Read))
					using (Image img = Image.FromStream(fs, false, false))
						label_info.Text += "\nPixel size: " + img.Width + " x " + img.Height;
				}
				catch(Exception)
				{
				}
			}

			// m_PhotoID is set even when neither query found a row, so later edits are saved under
			// this ID.
			m_PhotoID = PhotoID;
			// Filling the text boxes above raised TextChanged, so the flag is cleared here;
			// otherwise an unedited photo would be written back.
			m_Modified = false;
		}

		private void textBox_TextChanged(object sender, System.EventArgs e)
		{
			m_Modified = true;
		}

		private void button_save_Click(object sender, System.EventArgs e)
		{
			SaveComments();
		}

		/// <summary>
		/// A photo without a PhotoComments row gets one.
		/// </summary>
		private void SaveComments()
		{
			if (!m_Modified || m_PhotoID == -1)
				return;
			// The flag is cleared before writing, so a Save followed by closing writes only once.
			m_Modified = false;

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();

			// The parameters are in the same order in both statements.
			db.m_Cmd.Parameters.Clear();
			// OleDb binds parameters by position, not by name, so this order must match the
			// placeholders in both the UPDATE and the INSERT.
			db.m_Cmd.Parameters.Add("@PhotoCaption", OleDbType.VarWChar).Value = textBox_caption.Text;
			db.m_Cmd.Parameters.Add("@PhotoComments", OleDbType.LongVarWChar).Value = textBox_comments.Text;
			db.m_Cmd.Parameters.Add("@PhotoID", OleDbType.Integer).Value = m_PhotoID;
			// When the UPDATE reports zero, no row exists for this photo yet, and the INSERT
			// creates one.
			if (db.ExecuteSql("UPDATE PhotoComments SET PhotoCaption = @PhotoCaption, PhotoComments = @PhotoComments WHERE (PhotoID = @PhotoID)") == 0)
				db.ExecuteSql("INSERT INTO PhotoComments (PhotoCaption, PhotoComments, PhotoID) VALUES (@PhotoCaption, @PhotoComments, @PhotoID)");
			db.Close();
		}
	}
}
