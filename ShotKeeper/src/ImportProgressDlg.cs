/*
 * Runs the whole import on the UI thread from the Shown event. It gathers matching files,
 * optionally copies each one into the configured import folder, and passes each path to
 * SharedFunctions.ImportSingleFile over a single DBUtils connection. Cancelling only sets a flag,
 * which the loop checks between files; Application.DoEvents is what lets the button click arrive
 * at all. SetCfg must be called before the dialog is shown, because Load, Closing and the import
 * all read m_cfg.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Imports every photo file under ImportFromPath, subfolders included, as soon as it is shown.
	/// With CopyFiles (camera import) each file is first copied into the ImageImportPath folder
	/// and the copy is imported.
	/// </summary>
	public class ImportProgressDlg : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label_file;
		private System.Windows.Forms.ProgressBar progressBar1;
		private System.Windows.Forms.Label label_result;
		private System.Windows.Forms.Button button_cancel;
		private ConfigManager m_cfg;
		private string m_ImportFromPath = "";
		private bool m_CopyFiles = false;
		/// <summary>
		/// Set by the Cancel button or by Closing. It is only checked before each file, so the file
		/// in progress always finishes first.
		/// </summary>
		private bool m_Cancel = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ImportProgressDlg()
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
			this.label_file = new System.Windows.Forms.Label();
			this.progressBar1 = new System.Windows.Forms.ProgressBar();
			this.label_result = new System.Windows.Forms.Label();
			this.button_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label_file
			// 
			this.label_file.Location = new System.Drawing.Point(8, 8);
			this.label_file.Name = "label_file";
			this.label_file.Size = new System.Drawing.Size(384, 16);
			this.label_file.TabIndex = 0;
			// 
			// progressBar1
			// 
			this.progressBar1.Location = new System.Drawing.Point(8, 28);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(384, 23);
			this.progressBar1.TabIndex = 1;
			// 
			// label_result
			// 
			this.label_result.Location = new System.Drawing.Point(8, 60);
			this.label_result.Name = "label_result";
			this.label_result.Size = new System.Drawing.Size(304, 32);
			this.label_result.TabIndex = 2;
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(320, 64);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 24);
			this.button_cancel.TabIndex = 3;
			this.button_cancel.Text = "Cancel";
			this.button_cancel.Click += new System.EventHandler(this.button_cancel_Click);
			// 
			// ImportProgressDlg
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(400, 100);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.label_result);
			this.Controls.Add(this.progressBar1);
			this.Controls.Add(this.label_file);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ImportProgressDlg";
			this.ShowInTaskbar = false;
			this.Text = "Importing Photos";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ImportProgressDlg_Closing);
			this.Load += new System.EventHandler(this.ImportProgressDlg_Load);
			this.Shown += new System.EventHandler(this.ImportProgressDlg_Shown);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		public string ImportFromPath
		{
			get { return m_ImportFromPath; }
			set { m_ImportFromPath = value; }
		}

		public bool CopyFiles
		{
			get { return m_CopyFiles; }
			set { m_CopyFiles = value; }
		}

		private void ImportProgressDlg_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, true);
		}

		private void ImportProgressDlg_Shown(object sender, System.EventArgs e)
		{
			// Paints the newly shown dialog before ImportFiles blocks the message loop; after
			// that, only the DoEvents call inside the loop keeps the dialog responsive.
			Refresh();
			ImportFiles();
		}

		private void ImportProgressDlg_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Closing during the import also stops the loop at its next file.
			m_Cancel = true;
			m_cfg.SaveWindowPos(this);
		}

		private void button_cancel_Click(object sender, System.EventArgs e)
		{
			m_Cancel = true;
		}

		void ImportFiles()
		{
			if(!Directory.Exists(m_ImportFromPath))
			{
				label_result.Text = "The folder " + m_ImportFromPath + " does not exist";
				// The button keeps its designer result of Cancel here, so it closes the dialog and
				// nothing is imported.
				button_cancel.Text = "Close";
				return;
			}

			// While the import runs the button only cancels; it closes the dialog afterwards.
			button_cancel.DialogResult = DialogResult.None;

			ArrayList files = new ArrayList();
			string[] exts = SharedFunctions.UsedExtensions();
			foreach(string f in Directory.GetFiles(m_ImportFromPath, "*", SearchOption.AllDirectories))
			{
				// Matches "*" plus the lower-cased extension against UsedExtensions; for example,
				// IMG_1.JPG becomes "*.jpg".
				if(Array.IndexOf(exts, "*" + Path.GetExtension(f).ToLower()) != -1)
					files.Add(f);
			}

			string importFolder = m_cfg.GetString("ImageImportPath", "");
			if(m_CopyFiles)
				Directory.CreateDirectory(importFolder);

			int imported = 0, failed = 0, skipped = 0;
			// One step per matched file, skipped files included, so a finished run fills the bar.
			progressBar1.Maximum = files.Count;

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			foreach(string f in files)
			{
				if(m_Cancel)
					break;
				label_file.Text = f;
				Application.DoEvents();

				string file = f;
				try
				{
					if(m_CopyFiles)
					{
						// A file of that name already in the import folder is kept as it is and
						// the camera's file is not imported again.
						file = Path.Combine(importFolder, Path.GetFileName(f));
						if(File.Exists(file))
						{
							// Advances the bar here and skips the Increment below it, so each file
							// moves the bar exactly once.
							skipped++;
							progressBar1.Increment(1);
							continue;
						}
						File.Copy(f, file);
					}

					// A nonzero result counts as imported and zero as failed; an exception from
					// either the copy or the import also counts as failed, and the loop goes on.
					if(SharedFunctions.ImportSingleFile(db, file, m_cfg) != 0)
						imported++;
					else
						failed++;
				}
				catch(Exception)
				{
					failed++;
				}
				progressBar1.Increment(1);
			}
			db.Close();

			label_file.Text = "";
			// For example, ten files with two skipped, seven imported and one failed read "7
			// photos imported, 1 failed, 2 already in the import folder".
			label_result.Text = imported + " photos imported, " + failed + " failed";
			if(skipped > 0)
				label_result.Text += ", " + skipped + " already in the import folder";
			if(m_Cancel)
				label_result.Text += " (cancelled)";
			button_cancel.Text = "Close";
			button_cancel.DialogResult = DialogResult.Cancel;
		}
	}
}
