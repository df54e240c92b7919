/*
 * A small name-entry dialog whose OK button stays disabled until the name contains non-blank text;
 * the caller reads the public textBox1 and checkBox1 afterwards. SetCfg must be called before the
 * dialog is shown, because Load and Closing restore and save the window position through m_cfg.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RalriNor;


namespace ShotKeeper
{
	/// <summary>
	/// Asks for the name of a new category and whether it goes to the top level or under the
	/// selected category. Mainwin.CreateNewCategory reads textBox1 and checkBox1 after OK.
	/// </summary>
	public class NewCategory : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		public System.Windows.Forms.TextBox textBox1;
		public System.Windows.Forms.CheckBox checkBox1;
		private System.Windows.Forms.Button button_ok;
		private System.Windows.Forms.Button button_cancel;
		private ConfigManager m_cfg;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public NewCategory()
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
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.checkBox1 = new System.Windows.Forms.CheckBox();
			this.button_ok = new System.Windows.Forms.Button();
			this.button_cancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 12);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Category name:";
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(104, 8);
			this.textBox1.Name = "textBox1";
			this.textBox1.Size = new System.Drawing.Size(200, 20);
			this.textBox1.TabIndex = 1;
			this.textBox1.Text = "";
			this.textBox1.TextChanged += new System.EventHandler(this.textBox1_TextChanged);
			// 
			// checkBox1
			// 
			this.checkBox1.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.checkBox1.Location = new System.Drawing.Point(104, 36);
			this.checkBox1.Name = "checkBox1";
			this.checkBox1.Size = new System.Drawing.Size(200, 16);
			this.checkBox1.TabIndex = 2;
			this.checkBox1.Text = "Top-level category";
			// 
			// button_ok
			// 
			this.button_ok.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.button_ok.Enabled = false;
			this.button_ok.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_ok.Location = new System.Drawing.Point(152, 64);
			this.button_ok.Name = "button_ok";
			this.button_ok.Size = new System.Drawing.Size(72, 24);
			this.button_ok.TabIndex = 3;
			this.button_ok.Text = "OK";
			// 
			// button_cancel
			// 
			this.button_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.button_cancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.button_cancel.Location = new System.Drawing.Point(232, 64);
			this.button_cancel.Name = "button_cancel";
			this.button_cancel.Size = new System.Drawing.Size(72, 24);
			this.button_cancel.TabIndex = 4;
			this.button_cancel.Text = "Cancel";
			// 
			// NewCategory
			// 
			this.AcceptButton = this.button_ok;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.button_cancel;
			this.ClientSize = new System.Drawing.Size(312, 96);
			this.Controls.Add(this.button_cancel);
			this.Controls.Add(this.button_ok);
			this.Controls.Add(this.checkBox1);
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "NewCategory";
			this.ShowInTaskbar = false;
			this.Text = "New Category";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.NewCategory_Closing);
			this.Load += new System.EventHandler(this.NewCategory_Load);
			this.ResumeLayout(false);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		private void NewCategory_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, true);
		}

		/// <summary>
		/// Runs after both OK and Cancel, so the window position is saved either way.
		/// </summary>
		private void NewCategory_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		// a category needs a name
		private void textBox1_TextChanged(object sender, System.EventArgs e)
		{
			// Whitespace-only text counts as empty, so "  " leaves OK disabled. The text itself is
			// not trimmed, so the caller still sees any surrounding spaces.
			button_ok.Enabled = textBox1.Text.Trim() != "";
		}
	}
}
