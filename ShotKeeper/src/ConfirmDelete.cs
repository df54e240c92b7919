/*
 * Modal confirmation form: OK and Cancel set the dialog result, and the caller reads the public
 * check box afterwards. Its window position is restored from the configuration on load and stored
 * again when it closes.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Asks before the selected photos are removed from the catalogue. SharedFunctions.ConfirmDelete
	/// sets and reads checkBox1, which also deletes the files from disk.
	/// </summary>
	public class ConfirmDelete : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		/// <summary>
		/// Public so the caller can set and read it; nothing in this class reads it.
		/// </summary>
		public System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
		private ConfigManager m_cfg;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ConfirmDelete()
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
			this.label1 = new System.Windows.Forms.Label();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 8);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(296, 32);
			this.label1.TabIndex = 0;
			this.label1.Text = "Do you really want to delete the selected photos from the catalogue?";
			// 
			// checkBox1
			// 
			this.checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBox1.Location = new System.Drawing.Point(8, 44);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(296, 16);
			this.checkBox1.TabIndex = 1;
			this.checkBox1.Text = "Also delete the files from disk";
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_ok.Location = new System.Drawing.Point(152, 72);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(72, 24);
			this.button_ok.TabIndex = 2;
			this.button_ok.Text = "OK";
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(232, 72);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 24);
			this.button_cancel.TabIndex = 3;
			this.button_cancel.Text = "Cancel";
			// 
			// ConfirmDelete
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(312, 104);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.button_ok);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ConfirmDelete";
			this.ShowInTaskbar = false;
			this.Text = "Delete Photos";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.ConfirmDelete_Closing);
			this.Load += new System.EventHandler(this.ConfirmDelete_Load);
			this.ResumeLayout(false);

		}
		#endregion
		/// <summary>
		/// Call before the form is shown: the Load and Closing handlers use m_cfg without a null
		/// check.
		/// </summary>
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		private void ConfirmDelete_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, true);
		}

		private void ConfirmDelete_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Runs whichever button closes the form, so the position is saved on Cancel too.
			m_cfg.SaveWindowPos(this);
		}
	}
}
