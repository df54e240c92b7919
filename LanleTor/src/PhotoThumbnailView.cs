using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Timers;

namespace LanleTor
{
	/// <summary>
	/// Summary description for PhotoThumbnailView.
	/// </summary>
	public class PhotoThumbnailView : System.Windows.Forms.UserControl
	{
		public class PhotoInfo
		{
			public int		m_PhotoID;
			public string	m_Date;
			public string	m_FileName;
			public bool		m_Selected;			
			public bool		m_IsInCategory = false;
			public int		m_Rating = 0;
		
			public PhotoInfo()
			{}
		}

		public class ThumbnailInfo
		{
			public int		m_PhotoID;
			public Image	m_Thumbnail;
			
			public ThumbnailInfo()
			{}
		}

		private System.ComponentModel.Container components = null;
		private int m_HorzPhotoCount;
		private int m_VertPhotoCount;
		private int m_HorzMargin;
		private int m_VertMargin;
		private int m_VertExtraSpaceBottom;
		private System.Collections.ArrayList m_PhotoInfos = new ArrayList();
		private System.Collections.ArrayList m_ThumbnailInfos = new ArrayList();
		private int m_ThumbnailSize = 100;
		private int m_ThumbnailSizePercent = 20;
		private Size m_PlaceholderSize = new Size();
    private float m_CurrentPages;
    public System.Windows.Forms.VScrollBar vScrollBar1;
		private Font m_DetailsFont = new Font("Verdana", 8); 
		private StringFormat m_StringFormat; 
    private int m_TopPhotoIndex = 0;
		private bool m_ShowDetails = false;
		private bool m_DoRefreshThumbnails = true;
    private int m_LastSelectedIndex = -1;
		private Image m_InGroupImage = null;
		private bool m_Dragging = false;
		private bool m_Selected = false;
		private bool m_ForceThumbnailReload = false;
		private Image m_InGroupAssignImage = null;
		private bool m_NewInGroupImages = false;
		private Image m_RatingStar = null;
    private Image m_RatingStarBw = null;
    private System.Timers.Timer timer1;

		public PhotoThumbnailView()
		{
			// This call is required by the Windows.Forms Form Designer.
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
				{
					components.Dispose();
				}
				// The timer is not in components, so it is stopped and released here.
				timer1.Dispose();
				m_DetailsFont.Dispose();
				if(m_StringFormat != null)
					m_StringFormat.Dispose();
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.vScrollBar1 = new System.Windows.Forms.VScrollBar();
      this.timer1 = new System.Timers.Timer();
      ((System.ComponentModel.ISupportInitialize)(this.timer1)).BeginInit();
      this.SuspendLayout();
			// 
			// vScrollBar1
			// 
			this.vScrollBar1.Dock = System.Windows.Forms.DockStyle.Right;
			this.vScrollBar1.Location = new System.Drawing.Point(423, 0);
			this.vScrollBar1.Name = "vScrollBar1";
			this.vScrollBar1.Size = new System.Drawing.Size(17, 320);
			this.vScrollBar1.TabIndex = 0;
			this.vScrollBar1.ValueChanged += new System.EventHandler(this.vScrollBar1_ValueChanged);
			this.vScrollBar1.Scroll += new System.Windows.Forms.ScrollEventHandler(this.vScrollBar1_Scroll);
      // 
      // timer1
      // 
      this.timer1.Interval = 2000;
      this.timer1.SynchronizingObject = this;
      this.timer1.Elapsed += new System.Timers.ElapsedEventHandler(this.timer1_Elapsed);
      // 
			// PhotoThumbnailView
			// 
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.vScrollBar1);
			this.Name = "PhotoThumbnailView";
			this.Size = new System.Drawing.Size(440, 320);
			this.GiveFeedback += new System.Windows.Forms.GiveFeedbackEventHandler(this.PhotoThumbnailView_GiveFeedback);
			this.Resize += new System.EventHandler(this.PhotoThumbnailView_Resize);
			this.Load += new System.EventHandler(this.PhotoThumbnailView_Load);
			this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.PhotoThumbnailView_MouseUp);
			this.Paint += new System.Windows.Forms.PaintEventHandler(this.PhotoThumbnailView_Paint);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.PhotoThumbnailView_KeyUp);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.PhotoThumbnailView_KeyDown);
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.PhotoThumbnailView_MouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.PhotoThumbnailView_MouseDown);
      ((System.ComponentModel.ISupportInitialize)(this.timer1)).EndInit();
      this.ResumeLayout(false);

		}
		#endregion
		
		//Maximum thumbnailsize possible to show
		private int GetMaxThumbnailSize()
		{
			return 300;
		}
		
    //Make a list (m_ThumbnailInfos) of PhotoIDs of photos that are in	the current view plus one row of photos below view.
		private void MakeNeededThumbnailList()
		{
			try
			{
				//Clear m_ThumbnailInfos and remove thumbnails/images
				for (int i = 0; i < m_ThumbnailInfos.Count; i++)
				{
					ThumbnailInfo ti = (ThumbnailInfo)m_ThumbnailInfos[i];
					if (ti.m_Thumbnail != null)
						ti.m_Thumbnail.Dispose();
				}
				
				m_ThumbnailInfos.Clear();

				//Count from top of the visible photos plus all photos of one row below the visible area
				int iEnd = m_TopPhotoIndex + (m_HorzPhotoCount * m_VertPhotoCount) + m_HorzPhotoCount;
				for (int i = m_TopPhotoIndex; i < iEnd; i++)
				{
					if (i >= m_PhotoInfos.Count)
						break;
						
          ThumbnailInfo tiNew = new ThumbnailInfo();
          tiNew.m_PhotoID = ((PhotoInfo)m_PhotoInfos[i]).m_PhotoID;
          m_ThumbnailInfos.Add(tiNew);
				}
				
			}
			catch (System.Exception)
			{}
		}

		private void SetCurrentValues()
		{
			// Example: 20 percent of 300 gives a 60 pixel thumbnail.
			m_ThumbnailSize = (int)(GetMaxThumbnailSize() / 100f * (float)m_ThumbnailSizePercent);

			m_HorzMargin = 2;
			m_VertMargin = 2;
		
			if (m_ShowDetails == true)
				m_VertExtraSpaceBottom = 28 + (m_VertMargin);
			else
				m_VertExtraSpaceBottom = m_VertMargin;

			m_PlaceholderSize.Width = (m_ThumbnailSize + m_HorzMargin + m_HorzMargin);
			m_PlaceholderSize.Height = (m_ThumbnailSize + m_VertMargin + m_VertExtraSpaceBottom);

			// The scrollbar width is taken off first, so cells never sit under the docked bar.
			m_HorzPhotoCount = (this.Size.Width - vScrollBar1.Size.Width) / m_PlaceholderSize.Width;
      m_VertPhotoCount = this.Size.Height / m_PlaceholderSize.Height;
      
      // Pages are the photo count over the photos per screen; zero photos give 0 pages. If the
      // control is smaller than one cell, a count of zero makes this float division yield infinity
      // or NaN.
      this.m_CurrentPages = (float)this.m_PhotoInfos.Count / (float)(this.m_HorzPhotoCount * this.m_VertPhotoCount);
      // The maximum adds one extra row height so the last partial row can scroll into view.
      // Example: 50 photos, 4 by 3 cells of 104 pixels gives 4.1667 * 312 + 104 = 1404.
      this.vScrollBar1.Maximum = (int)Math.Ceiling(this.m_CurrentPages * (this.m_VertPhotoCount * this.m_PlaceholderSize.Height) + this.m_PlaceholderSize.Height);
      this.vScrollBar1.LargeChange = this.m_VertPhotoCount * this.m_PlaceholderSize.Height;
      this.vScrollBar1.SmallChange = this.m_PlaceholderSize.Height;
		} 
		
		private void DrawPlaceholders(Graphics g)
		{
			try
			{
				Pen pen = new Pen(System.Drawing.SystemBrushes.HotTrack, 1);
				int photonumber = 0;
				for (int y = 0; y <= m_VertPhotoCount; y++)
				{
					for (int x = 0; x < m_HorzPhotoCount; x++)
					{
            if ((photonumber + m_TopPhotoIndex) < m_PhotoInfos.Count && ((PhotoInfo)m_PhotoInfos[(photonumber + m_TopPhotoIndex)]).m_Selected)
              g.FillRectangle(SystemBrushes.Highlight,  x * m_PlaceholderSize.Width, y * m_PlaceholderSize.Height, m_PlaceholderSize.Width, m_PlaceholderSize.Height);
              
            g.DrawRectangle(pen, x * m_PlaceholderSize.Width, y * m_PlaceholderSize.Height, m_PlaceholderSize.Width, m_PlaceholderSize.Height);
						photonumber++;
					}
				}
				pen.Dispose();
			}
				
			catch (System.Exception)
			{}
		}
		
		private void DrawPhotos(Graphics g)
		{
			try
			{
				int photonumber = 0;
				Brush brush = SystemBrushes.ControlDark;
        for (int y = 0; y <= m_VertPhotoCount; y++)
				{
					for (int x = 0; x < m_HorzPhotoCount; x++)
					{
						// photonumber is 1-based here and counts from m_TopPhotoIndex. Index
						// photonumber - 1 into m_ThumbnailInfos lines up only because
						// MakeNeededThumbnailList filled that list from the same top index.
						photonumber = photonumber + 1;
						//Break when all photos in this subset have been drawn
						if ((photonumber + m_TopPhotoIndex) > m_PhotoInfos.Count)
							return;
						PhotoInfo actualphoto = (PhotoInfo)m_PhotoInfos[(photonumber - 1 + m_TopPhotoIndex)];
						if (m_ShowDetails == true)
						{
							g.DrawString(actualphoto.m_FileName, m_DetailsFont, brush, new Rectangle(x * m_PlaceholderSize.Width + 5, y * m_PlaceholderSize.Height + m_VertMargin + m_ThumbnailSize, m_PlaceholderSize.Width - 10, 30), m_StringFormat);							
							g.DrawString(actualphoto.m_Date, m_DetailsFont, brush, new Rectangle(x * m_PlaceholderSize.Width + 5, y * m_PlaceholderSize.Height + m_VertMargin + m_ThumbnailSize + 15, m_PlaceholderSize.Width - 10, 30), m_StringFormat);
						}
						
						//Only draw image if it is within the list
						if (photonumber <= m_ThumbnailInfos.Count)
						{
							ThumbnailInfo ti = (ThumbnailInfo)m_ThumbnailInfos[(photonumber - 1)];
							
							if (ti.m_Thumbnail != null)
							{
								int iWidth = ti.m_Thumbnail.Size.Width;
								int iHeight = ti.m_Thumbnail.Size.Height;
					
								int iXIndent = 0;
								int iYIndent = 0;
								
								// Only landscape images are centred vertically; portrait images
								// stay against the top margin and are centred only horizontally.
								if (iWidth > iHeight)
								{
									if (m_ShowDetails == false)
										iYIndent = (m_PlaceholderSize.Height - m_VertMargin - iHeight) / 2;
									else
										iYIndent = ((m_PlaceholderSize.Height - m_VertExtraSpaceBottom - iHeight) / 2);
								}
				
								iXIndent = (m_PlaceholderSize.Width - m_HorzMargin - iWidth) / 2;
								g.DrawImage(ti.m_Thumbnail, (x * m_PlaceholderSize.Width + iXIndent + m_HorzMargin), (y * m_PlaceholderSize.Height + m_VertMargin + iYIndent));

								//Draw In Group/ Can be assigned icon
                if (m_NewInGroupImages && actualphoto.m_Selected)
                {
                  if (m_InGroupAssignImage != null)
                    g.DrawImage(m_InGroupAssignImage, x * m_PlaceholderSize.Width + m_HorzMargin, y * m_PlaceholderSize.Height + m_VertMargin, m_InGroupAssignImage.Width, m_InGroupAssignImage.Height);
                }
								else
                {
                  if (actualphoto.m_IsInCategory && (m_ShowDetails && m_InGroupImage != null))
                    g.DrawImage(m_InGroupImage, x * m_PlaceholderSize.Width + m_HorzMargin, y * m_PlaceholderSize.Height + m_VertMargin,  m_InGroupImage.Width, m_InGroupImage.Height);
                }
                
                //Draw rating
								if (m_RatingStar!= null && m_RatingStarBw != null && m_ShowDetails == true)
								{
									int startX = 24;
									

									for (int j = 0; j < actualphoto.m_Rating; j++)
									{
                    g.DrawImage(m_RatingStar, x * m_PlaceholderSize.Width + m_HorzMargin + startX + (12 * j), y * m_PlaceholderSize.Height + m_VertMargin + 2,  m_RatingStar.Width, m_RatingStar.Height);
									}
									// The rating stars fill five slots, coloured first and grey
									// after; a rating above 5 draws more than five coloured stars,
									// and a negative rating draws five grey ones.
									for (int j = actualphoto.m_Rating; j < 5; j++)
									{
                    g.DrawImage(m_RatingStarBw, x * m_PlaceholderSize.Width + m_HorzMargin + startX + (12 * j), y * m_PlaceholderSize.Height + m_VertMargin + 2,  m_RatingStar.Width, m_RatingStar.Height);
									}
								}
							}
						}
					}
				}
			}	
			catch (System.Exception)
			{}
		}
		
		private int GetClickedPhotoIndex(Point pos)
		{
			try
			{
				// Cell numbers are 1-based: a cell's first pixel column or row belongs to it.
				// Example: X 130 in 104-pixel cells gives column 2, and X 104 too.
				int cellxnumber = pos.X / m_PlaceholderSize.Width + 1;
				if (cellxnumber > m_HorzPhotoCount)
					return -1;
	
				int cellynumber = pos.Y / m_PlaceholderSize.Height + 1;
				System.Diagnostics.Trace.WriteLine("clicked x: " + cellxnumber);
				System.Diagnostics.Trace.WriteLine("clicked y: " + cellynumber);
				// Rows below the last photo fail the Count check and return -1.
				int photonumber = m_TopPhotoIndex + (cellxnumber - 1) + ((cellynumber - 1) * m_HorzPhotoCount);		
		
				if (photonumber < m_PhotoInfos.Count)
					return photonumber;
			
			}
			catch (System.Exception)
			{
				return -1;
			}

			return -1;
		}
				
		private void HandleScrolling()
		{
			// Converts pixel scroll into a photo index at a whole-row boundary. Example: Value
			// 250, row height 104, 4 across gives 250 / 104 = 2 rows, so index 8.
			this.m_TopPhotoIndex = this.vScrollBar1.Value / m_PlaceholderSize.Height * m_HorzPhotoCount;
			this.UpdateView(true);
			
      System.Diagnostics.Trace.WriteLine("vScrollBar1.Maximum: " + vScrollBar1.Maximum.ToString() );
      System.Diagnostics.Trace.WriteLine("vScrollBar1.Value: " + vScrollBar1.Value.ToString());
		}
		
		private void PhotoThumbnailView_Load(object sender, System.EventArgs e)
		{
			try
			{
				// The wheel handler is attached in Load instead of InitializeComponent, so it
				// exists only once the control has been loaded.
				this.MouseWheel += new MouseEventHandler(this.PhotoThumbnailView_MouseWheel);
				// Double buffering with AllPaintingInWmPaint stops the full grid redraw from
				// flickering on every scroll step.
				this.SetStyle(ControlStyles.DoubleBuffer | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.ResizeRedraw, true);
				SetCurrentValues();
				//Setup string format for photo details under thumbnail
				this.m_StringFormat = new StringFormat(StringFormatFlags.NoWrap);
				this.m_StringFormat.Trimming = StringTrimming.EllipsisCharacter;
			}

			catch (System.Exception)
			{}
		}

		private void PhotoThumbnailView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{		
			try
			{
				Graphics g = e.Graphics;
				System.Diagnostics.Trace.WriteLine("PhotoThumbnailView_Paint: m_DoRefreshThumbnails: " + m_DoRefreshThumbnails);
				// Thumbnails are rebuilt and requested from the host on every paint unless
				// UpdateView(false) cleared m_DoRefreshThumbnails; the flag is then set back to
				// true, so only the very next paint skips the request.
				if (this.m_DoRefreshThumbnails || m_ForceThumbnailReload)
				{
					this.m_ForceThumbnailReload = false;
					this.MakeNeededThumbnailList();
					RequestThumbnailsEventArgs rtea = new RequestThumbnailsEventArgs();
					// The host receives the live m_ThumbnailInfos list and fills m_Thumbnail in
					// place; DrawPhotos reads the same objects by position, so the order must stay
					// matched to m_TopPhotoIndex.
					rtea.m_Array = this.m_ThumbnailInfos;
					this.OnRequestThumbnails(rtea);
				}

				// The flag is reset so any later paint, from an expose or a resize, requests
				// thumbnails again.
				this.m_DoRefreshThumbnails = true;
				this.DrawPlaceholders(g);
				this.DrawPhotos(g);
			}

			catch (System.Exception)
			{}
		}

		private void PhotoThumbnailView_Resize(object sender, System.EventArgs e)
		{
			if (this.Height == 0)
				return;

			this.SetCurrentValues();
		}
		
		private void vScrollBar1_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e)
		{
		
		}

		private void vScrollBar1_ValueChanged(object sender, System.EventArgs e)
		{
			HandleScrolling();
		}
		
		//Event to request thumbnails from the collection (when needed)
		public event RequestThumbnailsEventHandler RequestThumbnails;

    //Event to notify when the selection have been changed
    public event SelectionChangedEventHandler SelectionChanged;
		
    protected virtual void OnRequestThumbnails(RequestThumbnailsEventArgs e)
    {
      System.Diagnostics.Trace.WriteLine("OnRequestThumbnails, m_TopPhotoIndex: " + m_TopPhotoIndex);
      if ( RequestThumbnails != null )
        RequestThumbnails(this, e);
    }

    protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
    {
      System.Diagnostics.Trace.WriteLine("OnSelectionChanged");
      if (SelectionChanged != null)
      {
        //Make list of the selected items PhotoIDs
        e.m_SelectedIDs = new ArrayList();
        foreach (PhotoInfo r in m_PhotoInfos)
        {
          if (r.m_Selected == true)
            e.m_SelectedIDs.Add(r.m_PhotoID);
        }
        
        SelectionChanged(this, e);
      }
    }

		//Clear all photos in this control
		public void ClearPhotolist()
		{			
			this.m_PhotoInfos.Clear();
			this.m_LastSelectedIndex = -1;
			// Setting Value raises ValueChanged, which runs HandleScrolling and UpdateView before
			// the explicit call.
			this.vScrollBar1.Value = this.vScrollBar1.Minimum;
			this.UpdateView(true);
		}
		
		//Add one photo to this control
    //Always returns true
		public bool AddPhoto(PhotoInfo pi, bool CheckLastID)
		{
			// No duplicate or null check is done, and the view is not refreshed; the caller must
			// call UpdateView after adding.
			this.m_PhotoInfos.Add(pi);
      
			return true;
		}		

		//Update current view
		public void UpdateView(bool DoRefreshThumbnails)
		{
			this.m_DoRefreshThumbnails = DoRefreshThumbnails;
			this.SetCurrentValues();
			this.Invalidate();
		}

		//Set IsInCategory to true for Photo with id = PhotoID
		public void AddCategoryToPhoto(int PhotoID)
		{
			foreach (PhotoInfo r in this.m_PhotoInfos)
			{
				if (r.m_PhotoID == PhotoID)
				{
					r.m_IsInCategory = true;
					break;
				}
			}
		}

		//Set Rating to Rating for Photo with id = PhotoID
		public void AddRatingToPhoto(int PhotoID, int Rating)
		{
			foreach (PhotoInfo r in this.m_PhotoInfos)
			{
				if (r.m_PhotoID == PhotoID)
				{
					r.m_Rating = Rating;
					break;
				}
			}
		}

		//Scroll to	photo, do not change current selection
		private void ScrollToPhotoIndex(int Index)
		{
			int row = Index / this.m_HorzPhotoCount;
			// SmallChange is one row height, so this gives the pixel offset of the photo's row.
			int pos = this.vScrollBar1.SmallChange * row;
			
			if (pos >= this.vScrollBar1.Maximum)
				this.vScrollBar1.Value = this.vScrollBar1.Maximum;
			else 
				this.vScrollBar1.Value = pos;
	
			// The reload is forced because the Value set above may equal the current value and
			// then raise no ValueChanged.
			this.m_ForceThumbnailReload = true;
			this.UpdateView(true);  
		}	
		
    //Make only the photo with PhotoID selected, Return false if PhotoID isn't found
		public bool SetSelectionSinglePhoto(int PhotoID)
		{
			this.ClearSelected();
			bool found = false;
			int index = 0;

			foreach (PhotoInfo pi in m_PhotoInfos)
			{
				if (pi.m_PhotoID == PhotoID)
				{
					pi.m_Selected = true;
					this.m_LastSelectedIndex = index;
					found = true;
					break;
				}
				index++;
			}

			if (!found)
				return false;

			this.ScrollToPhotoIndex(index);
			// m_Selected is cleared so a pending MouseUp does not reselect based on an earlier
			// press.
			this.m_Selected = false;
			return true;
		}

		//Clear selected of all photos
    private void ClearSelected()
		{
			for (int i = 0; i < m_PhotoInfos.Count; i++)
			{
				((PhotoInfo)m_PhotoInfos[i]).m_Selected = false;
			}
		}

		//Handle shift selection of photos
		private void HandleShiftSelection(int SelIndex)
		{
			//There is no photo selection: this photo becomes the anchor of the next range
			if (this.m_LastSelectedIndex == -1)
			{
				((PhotoInfo)this.m_PhotoInfos[SelIndex]).m_Selected = true;
				this.m_LastSelectedIndex = SelIndex;
				return;
			}

			//Select all photos between current selected photo and last selected
			int end = System.Math.Max(SelIndex, m_LastSelectedIndex);
			int start = System.Math.Min(SelIndex, m_LastSelectedIndex);

			for (int i = start; i <= end; i++)
			{
				((PhotoInfo)this.m_PhotoInfos[i]).m_Selected = true;
			}
		}

		//Handel mouse wheel in this control and scrolling view
		private void PhotoThumbnailView_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			System.Diagnostics.Trace.WriteLine("Mousewheel: " + e.Delta);
			
			try
			{
        int ScrollForwardBackSize;
				//Once scroll back/fordward is lines x Photorows
				if (SystemInformation.MouseWheelScrollLines > (m_HorzPhotoCount -1))
          ScrollForwardBackSize = this.vScrollBar1.SmallChange;
				else //More than one scroll for each n'th photo
					ScrollForwardBackSize = this.vScrollBar1.SmallChange;
							
				if (e.Delta > 0)
				{
					if (this.vScrollBar1.Value > this.vScrollBar1.Minimum)
					{
						if (this.vScrollBar1.Minimum < (this.vScrollBar1.Value - ScrollForwardBackSize))
							this.vScrollBar1.Value -= ScrollForwardBackSize;
						else
							this.vScrollBar1.Value = this.vScrollBar1.Minimum;
					}
				}
				else
					{
						if (this.vScrollBar1.Value < this.vScrollBar1.Maximum)
						{
							// Scrolling down stops one row plus one SmallChange short of Maximum,
							// matching the extra row added to Maximum in SetCurrentValues.
							if (this.vScrollBar1.Maximum > (this.vScrollBar1.Value + this.vScrollBar1.SmallChange + ScrollForwardBackSize))
                this.vScrollBar1.Value += ScrollForwardBackSize;
							else
                this.vScrollBar1.Value = this.vScrollBar1.Maximum - this.vScrollBar1.SmallChange - this.m_PlaceholderSize.Height;
						}
					}
			}
				
			catch (System.Exception)
			{}

        System.Diagnostics.Trace.WriteLine("vScrollBar1.Maximum: " + vScrollBar1.Maximum.ToString() );
        System.Diagnostics.Trace.WriteLine("vScrollBar1.Value: " + vScrollBar1.Value.ToString());
		}		
		
    //Dependes on mouse button and keys that are pushed
		private void SelectPhotos(MouseEventArgs e)
		{
			try
			{
				System.Diagnostics.Trace.WriteLine("Mousepos: x" + e.X + " y" + e.Y);
				System.Diagnostics.Trace.WriteLine("MouseClicks: " + e.Clicks);
				System.Diagnostics.Trace.WriteLine("MouseButton: " + e.Button);
		
				int photoindex = this.GetClickedPhotoIndex(new Point(e.X, e.Y));
				System.Diagnostics.Trace.WriteLine("clicked photo index: " + photoindex);

				//Depend on which mousebutton is used and which key is pushed
				if (photoindex >= 0)
				{
					//Shift key push down
					if  (Control.ModifierKeys == Keys.Shift)
						HandleShiftSelection(photoindex);
					
					//Ctrl key push down
					else if (Control.ModifierKeys == Keys.Control)
					{
						((PhotoInfo)this.m_PhotoInfos[photoindex]).m_Selected = !((PhotoInfo)this.m_PhotoInfos[photoindex]).m_Selected;
						this.m_LastSelectedIndex = photoindex;
					}

					//no key is pushed down
					else
					{
						//Clear all selections
						ClearSelected();

						//Select photo
						((PhotoInfo)this.m_PhotoInfos[photoindex]).m_Selected = true;
						this.m_LastSelectedIndex = photoindex;
					}
						
				}
				else //Click is not on photo, clear all photos
				{
					ClearSelected();
					this.m_LastSelectedIndex = -1;
				}

				// UpdateView(false) repaints the selection highlight without asking the host for
				// thumbnails again.
				this.UpdateView(false);

				//Send event to user that selection have been changed
				SelectionChangedEventArgs scea = new SelectionChangedEventArgs();
				this.OnSelectionChanged(scea);

			}
		
			catch (System.Exception)
			{}
		}
		
		private void PhotoThumbnailView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.m_Dragging = false;
				int photoindex = this.GetClickedPhotoIndex(new Point(e.X, e.Y));
				

				//If click on photo
				if ((photoindex >= 0) && (photoindex < m_PhotoInfos.Count))
					{
					//If this photo isn't selected
					PhotoInfo pi = (PhotoInfo)m_PhotoInfos[photoindex];
					// Pressing on a photo already selected defers selection to MouseUp, so a drag
					// can carry the whole current selection without collapsing it to one photo.
					if (pi.m_Selected == true)
					{
						this.m_Selected = true;
					}
						else
						{
							SelectPhotos(e);
							this.m_Selected = false;
						}
					}
				else //Click isn't on a photo
					{
						SelectPhotos(e);
						this.m_Selected = false;
					}
			}
		
			if (e.Button == System.Windows.Forms.MouseButtons.Right)
			{
				//Requery the photoindex, will be opdated if dragging have happend
				int photoindex = this.GetClickedPhotoIndex(new Point(e.X, e.Y));

				//If click is on photo
				if (photoindex >= 0 && (photoindex < m_PhotoInfos.Count))
				{
					PhotoInfo pi = (PhotoInfo)m_PhotoInfos[photoindex];
					
					//If this photo isn't selected
					if (pi.m_Selected != true)
					{
						this.SelectPhotos(e);
					}
				}
			}
		}

		private void PhotoThumbnailView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.m_Dragging = false;

				if (this.m_Selected == true)
				{
					this.SelectPhotos(e);
					this.m_Selected = false;
				}
			}
		}
		
		private void PhotoThumbnailView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		private void PhotoThumbnailView_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
		}

		private void PhotoThumbnailView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (this.m_LastSelectedIndex == -1)
				return;

			// DoDragDrop blocks until the drop ends; m_Dragging then stays true until the next
			// left MouseDown or MouseUp, so one press starts one drag.
			if (Control.MouseButtons == System.Windows.Forms.MouseButtons.Left && this.m_Dragging == false)
			{
				bool selected = false;
				foreach (PhotoInfo pi in m_PhotoInfos)
				{
					if (pi.m_Selected)
					{
						selected = true;
						break;
					}
				}
				if (selected == true)
				{
					this.DoDragDrop(this, System.Windows.Forms.DragDropEffects.Copy);
					this.m_Dragging = true;
				}
			}
		}

		private void PhotoThumbnailView_GiveFeedback(object sender, System.Windows.Forms.GiveFeedbackEventArgs e)
		{


		}

    /// <summary>
    /// SynchronizingObject set to this makes Elapsed run on the UI thread, so UpdateView may be
    /// called here.
    /// </summary>
    private void timer1_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
      m_NewInGroupImages = false;
      timer1.Enabled = false;
      UpdateView(false);
    }
				
		//Thumbnail size in % of max thumbnail size
		public int ThumbnailSizePercent
		{
			get
			{
				return this.m_ThumbnailSizePercent;
			}
			set
			{
				// Values outside 1 to 100 are ignored without error.
				if (value > 100 || value < 1)
					return;
					
				this.m_ThumbnailSizePercent = value;
				this.SetCurrentValues();

				// After resizing, the value is clamped so the view does not sit past the last full
				// screen.
				if (this.vScrollBar1.Value > this.vScrollBar1.Maximum - this.vScrollBar1.LargeChange)
				{
					int dif = this.vScrollBar1.Maximum - this.vScrollBar1.LargeChange;
					if (dif > 0)
						this.vScrollBar1.Value = dif;				
				}
				this.UpdateView(true);
			}
		}
		
		//Thumbnail size in pixels
    //Do not seems to be in use
		private int ThumbnailSize
		{
			get
			{
				return this.m_ThumbnailSize;
			}
			set
			{
				int maxheight = this.Size.Height;
				
				if (this.Size.Width < maxheight)
					maxheight = this.Size.Width;

				this.m_ThumbnailSize = value < maxheight ? value : maxheight;
				this.UpdateView(true);
			} 
		}
		
    //Show how many photos that is possible to show in this control
		public int CanShowPhotoCount
		{
			get 
			{
				return this.m_HorzPhotoCount * this.m_VertPhotoCount;
			}
		}

    //How many photos is in this control
    public int CurrentPhotoCount
    {
      get
      {
        return this.m_PhotoInfos.Count;
      }
    }
				
    //Get current thumbnail size
    public int CurrentThumbnailSize
    {
      get
      {
        return this.m_ThumbnailSize;
      }
    }

    //Set or get current vertical scroll pos
    public int ScrollPos
    {
      set
      {
        if (value > this.vScrollBar1.Maximum)
          this.vScrollBar1.Value = this.vScrollBar1.Maximum;
        else
          this.vScrollBar1.Value = value;
      }
      get
      {
        return this.vScrollBar1.Value;
      }
    }
		
    //Set or get if details file date, filename and rating should be shown
		public bool ShowDetails
		{
			get
			{
				return this.m_ShowDetails;
			}
			set
			{
				m_ShowDetails = value;
				this.UpdateView(true);
			}
		}

    //Get an identical copy of this control shown photoID list
    public ArrayList PhotoIDsList
    {
      get
      {
        //Create a list with room for all photos in this control
        ArrayList a = new ArrayList(this.m_PhotoInfos.Count);
        int i = 0;

        //Get id of selected photoID 
        ArrayList SelectedIDs = GetSelectedItemIDs;
        //Find that photo index
        if (SelectedIDs.Count > 0)
        {
          foreach (PhotoInfo r in this.m_PhotoInfos)
          {
            // Rotation starts at the first selected photo in list order, then wraps to the
            // beginning.
            if ((int)SelectedIDs[0] == r.m_PhotoID)
              break;
            i++;
          }
        }
        
        //Shift that list so first index is that photoID
        for (int j = 0; j < this.m_PhotoInfos.Count; j++)
        {
          a.Add(((PhotoInfo)m_PhotoInfos[i]).m_PhotoID);
          i++;
          if (i == m_PhotoInfos.Count)
            i = 0;
        }
        
        return a;
      }
    }

		//Get list with PhotoID's of all selected items in list order
		public ArrayList GetSelectedItemIDs
		{
			get
			{
				ArrayList al = new ArrayList();
				foreach (PhotoInfo pi in m_PhotoInfos)
				{
					if (pi.m_Selected)
					{
						al.Add(pi.m_PhotoID);
					}
				}
				return al;
			}
		}

    //Set or get div image (used if not selected photos)
		public Image InGroupImage
		{
			get 
			{
				return this.m_InGroupImage;
			}
			set
			{
				m_InGroupImage = value;
			}
		}

    //Set or get div image (used if selected photos)
		public Image InGroupAssignImage
		{
			get 
			{
				return this.m_InGroupAssignImage;
			}
			set
			{
				m_InGroupAssignImage = value;
			}
		}

		public bool NewInGroupImages
		{
			get
			{
				return this.m_NewInGroupImages;
			}
			set
			{
				this.m_NewInGroupImages = value;
        // Setting false does not stop a running timer; it only clears the flag, and the timer
        // still fires and repaints.
        if (value == true)
          this.timer1.Enabled = true;
			}
		}

    //Set or get rating star image
		public Image RatingStar
		{
			get
			{
				return m_RatingStar;
			}
			set
			{
				m_RatingStar = value;
			}
		}

    //Set or get rating star image grayed
		public Image RatingStarBw
		{
			get
			{
				return m_RatingStarBw;
			}
			set
			{
				m_RatingStarBw = value;
			}
		}


	}

	//Class when user request thumbnails
	public class RequestThumbnailsEventArgs : EventArgs
	{
		public ArrayList m_Array;	//Pointer to ThumbNailInfo[]
    	
		public RequestThumbnailsEventArgs()
		{}
	}

  //Class when selections is changed
  public class SelectionChangedEventArgs : EventArgs
  {
    public ArrayList m_SelectedIDs;

    public SelectionChangedEventArgs()
    {}
  }
}
