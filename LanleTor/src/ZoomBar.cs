/*
 * A WinForms control that paints a black triangle with a draggable handle and maps the handle's
 * horizontal position to an integer tick from 0 to TickMax. Pressing on the handle starts a drag,
 * and each mouse move past the drag threshold turns the cursor X into a tick through the
 * TickPosition setter. That setter clamps the value, moves the handle rectangle, repaints and
 * raises PositionChanged. Pixels per tick depend on Width and TickMax, so they are recomputed on
 * resize and whenever TickMax is set.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace LanleTor {
	/// <summary>
	/// Summary description for ZoomBar.
	/// </summary>
	public partial class ZoomBar : System.Windows.Forms.Control {
		private System.ComponentModel.Container components = null;

		private int m_Margin = 5;

		private int m_HandleMargin = 2;
		private int m_HandleWidth = 10;
		private Rectangle m_HandleRect;

		private int m_TickCount = 100;
		private int m_TickPosition = 1;
		/// <summary>
		/// Pixels per tick over the track left after both margins and the handle width are taken
		/// off.
		/// </summary>
		private double m_TickSpacing;

		private bool m_MouseDown = false;
		private bool m_MouseOverHandle = false;
		/// <summary>
		/// Cursor X at the press or at the last tick update, used as the reference for the drag
		/// threshold.
		/// </summary>
		private int m_LastMouseX = 0;

		public ZoomBar() {
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.StandardClick | ControlStyles.Selectable | ControlStyles.UserMouse | ControlStyles.SupportsTransparentBackColor | ControlStyles.StandardDoubleClick, true);

			this.Height = 16;
			this.Width = 50;

			InitializeComponent();

			// Spacing must be computed before the handle rectangle, because the rectangle's X is
			// derived from it.
			this.SetTickSpacing();
			this.SetHandleRect();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
#region Component Designer generated code
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
		}
#endregion
		protected override void OnPaintBackground(PaintEventArgs pevent) {
			base.OnPaintBackground(pevent);
		}

		private void SetTickFromCursor(int cpos) {
			int l = m_Margin;
			if(cpos < l) {
				this.TickPosition = 0; 
			} else {
				// The raw cursor X is divided by the spacing and out-of-range results are left to
				// the setter's clamp; e.g. with spacing 0.36, X 36 gives tick 100.
				this.TickPosition = (int) Math.Round((cpos) / m_TickSpacing);
			}
		}


		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);


			if(m_MouseDown) {
				m_MouseOverHandle = true;
				// Drag threshold as whole pixels per tick; at the default width 50 with 100 ticks,
				// (50 - 4) / 100 is 0, so any move past the last X updates the tick.
				int td = (this.Width - (2 * m_HandleMargin)) / m_TickCount;
				if(e.X < m_LastMouseX - td && m_TickPosition > 0) {
					this.SetTickFromCursor(e.X);
					m_LastMouseX = e.X;
					return;
				} else {
					if(e.X > m_LastMouseX + td && m_TickPosition < m_TickCount) {
						this.SetTickFromCursor(e.X);
						m_LastMouseX = e.X;
						return;
					}
				}
			}
			if(m_HandleRect.Contains(e.X, e.Y)) {
				m_MouseOverHandle = true;
			} else {
				m_MouseOverHandle = false;
			}
			// Only the handle area is repainted, enough to switch its hover colour.
			this.Invalidate(this.m_HandleRect);

		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			if(m_HandleRect.Contains(e.X, e.Y)) {
				m_MouseDown = true;
				m_LastMouseX = e.X;
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			m_MouseDown = false;
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			// Leaving the control ends any drag, so a release outside it cannot leave the handle
			// stuck following the cursor.
			m_MouseDown = false;
			m_MouseOverHandle = false;
			this.Invalidate(m_HandleRect);
		}

		private void DrawTriangle(Graphics g) {
			GraphicsPath gp = new GraphicsPath();
			// The path runs along the bottom, up the right edge and diagonally back to the
			// bottom-left, giving a shape that rises left to right.
			gp.AddLine(m_Margin, this.Height - m_Margin, this.Width - m_Margin, this.Height - m_Margin);
			gp.AddLine(this.Width - m_Margin, this.Height - m_Margin, this.Width - m_Margin, m_Margin);
			gp.AddLine(this.Width - m_Margin, m_Margin, m_Margin, this.Height - m_Margin - 1);
			gp.AddLine(m_Margin, this.Height - m_Margin - 1, m_Margin, this.Height - m_Margin);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.FillPath(Brushes.Black, gp);
			g.SmoothingMode = SmoothingMode.None;
			gp.Dispose();
		}

		private void DrawHandle(Graphics g) {
			// The rectangle is rebuilt on every paint so a resize, which only updates the spacing,
			// still draws the handle in the right place.
			SetHandleRect();

			if (m_MouseOverHandle == true) {
				using (SolidBrush Hover = new SolidBrush(Color.FromArgb(255, 215, 156)))
					g.FillRectangle(
						Hover,
						m_HandleRect
						);
			} else g.FillRectangle(SystemBrushes.Control, m_HandleRect);

			Pen Light = new Pen(SystemColors.ControlLightLight, 1.0f);
			Pen Dark = new Pen(SystemColors.ControlDark, 1.0f);

			g.DrawLine(Light, 
				m_HandleRect.X,
				m_HandleMargin,
				m_HandleRect.X + m_HandleWidth - 1,
				m_HandleMargin);
			g.DrawLine(Light,
				m_HandleRect.X,
				m_HandleMargin,
				m_HandleRect.X,
				this.Height - (2 * m_HandleMargin));
			g.DrawLine(Dark,
				m_HandleRect.X,
				this.Height - (2 * m_HandleMargin) + 1,
				m_HandleRect.X + m_HandleWidth - 1,
				this.Height - (2 * m_HandleMargin) + 1);
			g.DrawLine(Dark,
				m_HandleRect.X + m_HandleWidth - 1,
				m_HandleMargin,
				m_HandleRect.X + m_HandleWidth - 1,
				this.Height - (2 * m_HandleMargin));
			Light.Dispose();
			Dark.Dispose();
		}

		protected override void OnPaint(PaintEventArgs pe) {
			Graphics g = pe.Graphics;
			this.DrawTriangle(g);
			this.DrawHandle(g);
		}

		protected override void OnResize(EventArgs e) {
			// Spacing is updated before the base call; ResizeRedraw then causes a repaint that
			// rebuilds the handle rectangle.
			this.SetTickSpacing();
			base.OnResize (e);
		}

		private void SetTickSpacing() {
			//	Anzahl px / Anzahl Ticks
			m_TickSpacing = (double) (this.Width - (2 * m_HandleMargin) - m_HandleWidth) / m_TickCount;
		}

		/// <summary>
		/// With width 50 and 100 ticks the spacing is 0.36, so tick 50 puts the handle's left edge
		/// at 2 + round(18) = 20.
		/// </summary>
		private void SetHandleRect() {
			// Position 0 puts the handle at the left margin, TickMax at the right end.
			m_HandleRect = new Rectangle(
				m_HandleMargin + (int) Math.Round(m_TickPosition * m_TickSpacing),
				m_HandleMargin,
				m_HandleWidth,
				this.Height - (2 * m_HandleMargin));
		}

		public int TickMax {
			set {
				m_TickCount = value;
				SetTickSpacing();
				SetHandleRect();
				Refresh();
			}
			get { return m_TickCount; }
		}

		public int TickPosition {
			get { return m_TickPosition; }
			set {
				// Values at or above TickMax clamp to TickMax and negatives to 0; the event is
				// raised even when the stored value does not change.
				if(value >= m_TickCount) {
					m_TickPosition = m_TickCount;
				} else {
					if(value < 0) {
						m_TickPosition = 0;
					} else {
						m_TickPosition = value;
					}
				}
				SetHandleRect();
				Refresh();
				PositionChangedEventArgs pce = new PositionChangedEventArgs();
				pce.Position = m_TickPosition;
				OnPositionChanged(pce);
			}
		}
		public event PositionChangedEventHandler PositionChanged;

		protected virtual void OnPositionChanged(PositionChangedEventArgs e) { if (PositionChanged != null) PositionChanged(this, e); }
	}
}
