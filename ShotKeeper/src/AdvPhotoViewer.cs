using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using RalriNor;
using MeldaLix;
using NSExif;


namespace ShotKeeper
{
	public class ClosingDownEventArgs : EventArgs
	{
	}

	public class PhotoChangedEventArgs : EventArgs
	{
		/// <summary>
		/// The ID of the photo now shown.
		/// </summary>
		public int PhotoID;
	}

	/// <summary>
	/// Shows one photo of Photos at a time, fitted to the window and turned upright by its EXIF
	/// orientation. Keys step through the list, Delete removes the shown photo from the catalogue.
	/// </summary>
	public class AdvPhotoViewer : System.Windows.Forms.Form
	{
		public delegate void ClosingDownEventHandler(object sender, ClosingDownEventArgs e);
		public delegate void PhotoChangedEventHandler(object sender, PhotoChangedEventArgs e);

		public event ClosingDownEventHandler ClosingDown;
		public event PhotoChangedEventHandler PhotoChanged;

		private ConfigManager m_cfg;
		private ArrayList m_Photos = new ArrayList();
		/// <summary>
		/// Index into m_Photos of the photo shown, -1 before the first is shown or when none is left.
		/// </summary>
		private int m_Index = -1;
		private Bitmap m_Bitmap;
		private bool m_FilesDeleted = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public AdvPhotoViewer()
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
			// AdvPhotoViewer
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.BackColor = System.Drawing.Color.Black;
			this.ClientSize = new System.Drawing.Size(800, 600);
			this.KeyPreview = true;
			this.Name = "AdvPhotoViewer";
			this.ShowInTaskbar = false;
			this.Text = "AdvPhotoViewer";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AdvPhotoViewer_KeyDown);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.AdvPhotoViewer_Closing);
			this.Closed += new System.EventHandler(this.AdvPhotoViewer_Closed);
			this.Load += new System.EventHandler(this.AdvPhotoViewer_Load);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.AdvPhotoViewer_Paint);

		}
		#endregion
		public void SetCfg(ConfigManager cfg)
		{
			m_cfg = cfg;
		}

		/// <summary>
		/// The photo IDs to show, the first shown first. The list is copied, so deletes here do not
		/// change the caller's list.
		/// </summary>
		public ArrayList Photos
		{
			get
			{
				return m_Photos;
			}
			set
			{
				m_Photos = new ArrayList(value);
			}
		}

		/// <summary>
		/// The ID of the photo shown, -1 when none is.
		/// </summary>
		public int ShowingID
		{
			get
			{
				if (m_Index < 0 || m_Index >= m_Photos.Count)
					return -1;
				return (int)m_Photos[m_Index];
			}
		}

		public bool FilesDeleted
		{
			get
			{
				return m_FilesDeleted;
			}
		}


		//############################################################################################

		private void AdvPhotoViewer_Load(object sender, System.EventArgs e)
		{
			m_cfg.LoadWindowPos(this, false);
			ShowIndex(0);
		}

		private void AdvPhotoViewer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			m_cfg.SaveWindowPos(this);
		}

		private void AdvPhotoViewer_Closed(object sender, System.EventArgs e)
		{
			if (m_Bitmap != null)
				m_Bitmap.Dispose();
			m_Bitmap = null;

			if (ClosingDown != null)
				ClosingDown(this, new ClosingDownEventArgs());
		}

		/// <summary>
		/// Arrow keys would otherwise move the focus instead of reaching KeyDown.
		/// </summary>
		protected override bool IsInputKey(Keys keyData)
		{
			switch(keyData)
			{
				case Keys.Left:
				case Keys.Right:
				case Keys.Up:
				case Keys.Down:
					return true;
			}
			return base.IsInputKey(keyData);
		}

		private void AdvPhotoViewer_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			switch(e.KeyCode)
			{
				case Keys.Right:
				case Keys.Down:
				case Keys.PageDown:
				case Keys.Space:
					ShowIndex(m_Index + 1);
					break;
				case Keys.Left:
				case Keys.Up:
				case Keys.PageUp:
					ShowIndex(m_Index - 1);
					break;
				case Keys.Home:
					ShowIndex(0);
					break;
				case Keys.End:
					ShowIndex(m_Photos.Count - 1);
					break;
				case Keys.Delete:
					DeleteShownPhoto();
					break;
				case Keys.Escape:
					Close();
					break;
				default:
					return;
			}
			e.Handled = true;
		}

		/// <summary>
		/// Does nothing past either end of the list or for the photo already shown.
		/// </summary>
		private void ShowIndex(int Index)
		{
			if (Index < 0 || Index >= m_Photos.Count || Index == m_Index)
				return;

			m_Index = Index;
			ShowPhoto();
		}

		private void ShowPhoto()
		{
			Cursor.Current = Cursors.WaitCursor;

			if (m_Bitmap != null)
				m_Bitmap.Dispose();
			m_Bitmap = null;

			string Filename = SharedFunctions.GetFullPhotoFilenameFromDBID(m_cfg, ShowingID);
			if (Filename != null)
			{
				m_Bitmap = LoadPhoto(Filename);
				this.Text = (m_Index + 1) + "/" + m_Photos.Count + " - " + Filename;
			}
			Invalidate();
			Cursor.Current = Cursors.Default;

			if (PhotoChanged != null)
			{
				PhotoChangedEventArgs pcea = new PhotoChangedEventArgs();
				pcea.PhotoID = ShowingID;
				PhotoChanged(this, pcea);
			}
		}

		/// <summary>
		/// Loads as Mainwin.GetPhotoFromDisk does, but shrinks only photos larger than the screen.
		/// </summary>
		private Bitmap LoadPhoto(string Filename)
		{
			CNSImage cns = new CNSImage(m_cfg);

			if (!cns.LoadBitmapFromFile(Filename))
			{
				cns.Close();
				return null;
			}

			Rectangle screen = Screen.PrimaryScreen.Bounds;
			int MaxSize = Math.Max(screen.Width, screen.Height);
			if (Math.Max(cns.GetWidth(), cns.GetHeight()) > MaxSize)
				cns.ResizeImage(MaxSize, false);

			ExifInfo ei = new ExifInfo();
			ei.ParseFile(Filename);

			// Only orientations 6 and 8 are corrected, as everywhere else in the program.
			if (ei.m_Orientation == 6 || ei.m_Orientation == 8)
				cns.RotateImage(ei.m_Orientation == 6);

			Bitmap bm = cns.GetBitmap();
			cns.Close();
			return bm;
		}

		private void AdvPhotoViewer_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			if (m_Bitmap == null)
				return;

			double Scale = Math.Min((double)ClientSize.Width / m_Bitmap.Width, (double)ClientSize.Height / m_Bitmap.Height);
			int w = (int)(m_Bitmap.Width * Scale);
			int h = (int)(m_Bitmap.Height * Scale);
			e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
			e.Graphics.DrawImage(m_Bitmap, (ClientSize.Width - w) / 2, (ClientSize.Height - h) / 2, w, h);
		}

		/// <summary>
		/// After the delete the next photo is shown, or the previous one at the end of the list.
		/// The window closes when no photo is left.
		/// </summary>
		private void DeleteShownPhoto()
		{
			if (ShowingID == -1)
				return;

			bool deleteFiles = false;
			if (!SharedFunctions.ConfirmDelete(m_cfg, ref deleteFiles))
				return;

			DBUtils db = new DBUtils(m_cfg);
			db.Connect();
			SharedFunctions.DeletePhoto(ShowingID, deleteFiles, db, m_cfg);
			db.Close();
			m_FilesDeleted = true;

			m_Photos.RemoveAt(m_Index);
			if (m_Photos.Count == 0)
			{
				m_Index = -1;
				Close();
				return;
			}
			if (m_Index >= m_Photos.Count)
				m_Index = m_Photos.Count - 1;
			ShowPhoto();
		}
	}
}
