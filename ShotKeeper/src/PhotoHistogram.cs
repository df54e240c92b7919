using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using RalriNor;
using MeldaLix;


namespace ShotKeeper
{
	/// <summary>
	/// Tool window drawing the brightness, red, green and blue histograms of one photo, one band
	/// under the other.
	/// </summary>
	public class PhotoHistogram : System.Windows.Forms.Form
	{
		private ConfigManager m_cfg;
		/// <summary>
		/// Brightness, red, green and blue, 256 counts each; null when no photo is loaded.
		/// </summary>
		private int[][] m_Histograms = null;
		private static Color[] m_Colors = { Color.Gray, Color.Red, Color.Green, Color.Blue };

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public PhotoHistogram()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer | ControlStyles.ResizeRedraw, true);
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
			// 
			// PhotoHistogram
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size(264, 272);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(120, 120);
			this.Name = "PhotoHistogram";
			this.ShowInTaskbar = false;
			this.Text = "Histogram";
			this.Closing += new System.ComponentModel.CancelEventHandler(this.PhotoHistogram_Closing);
			this.Load += new System.EventHandler(this.PhotoHistogram_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PhotoHistogram_Paint);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}


		//############################################################################################

		private void PhotoHistogram_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, false);
		}

		private void PhotoHistogram_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		public void Clear()
		{
			m_Histograms = null;
			Invalidate();
		}

		/// <summary>
		/// The photo is reduced to 400 pixels on its longer side first; the histograms' shape does
		/// not need more. A photo that can't be read leaves the window empty.
		/// </summary>
		public unsafe void LoadImage(int PhotoID)
		{
			Clear();

			string Filename = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, PhotoID);
			if (Filename == null)
				return;

			Cursor.Current = Cursors.WaitCursor;
			CNSImage cns = new CNSImage(m_cfg);
			if (cns.LoadBitmapFromFile(Filename))
			{
				if (Math.Max(cns.GetWidth(), cns.GetHeight()) > 400)
					cns.ResizeImage(400, false);

				if (cns.CreateHistograms())
				{
					int*[] Counts = { cns.GetHistogramGrey(), cns.GetHistogramRed(), cns.GetHistogramGreen(), cns.GetHistogramBlue() };
					m_Histograms = new int[4][];
					for (int c = 0; c < 4; c++)
					{
						m_Histograms[c] = new int[256];
						for (int i = 0; i < 256; i++)
							m_Histograms[c][i] = Counts[c][i];
					}
				}
			}
			cns.Close();
			Invalidate();
			Cursor.Current = Cursors.Default;
		}

		/// <summary>
		/// Each band is scaled to its own highest count.
		/// </summary>
		private void PhotoHistogram_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (m_Histograms == null)
				return;

			int BandHeight = ClientSize.Height / 4;
			for (int c = 0; c < 4; c++)
			{
				int Max = 1;
				foreach (int n in m_Histograms[c])
					Max = Math.Max(Max, n);

				int Bottom = (c + 1) * BandHeight - 2;
				using (Pen pen = new Pen(m_Colors[c]))
				{
					for (int i = 0; i < 256; i++)
					{
						int x = i * ClientSize.Width / 256;
						int h = (int)((long)m_Histograms[c][i] * (BandHeight - 4) / Max);
						if (h > 0)
							e.Graphics.DrawLine(pen, x, Bottom, x, Bottom - h);
					}
				}
			}
		}
	}
}
