/*
 * Holds photos as bitmap-and-ID entries and draws each bitmap itself, centred across its row 2
 * pixels below the top; all rows share the height that the latest AddPhoto set.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LanleTor
{
	/// <summary>
	/// Owner-drawn list of photos, each entry drawn as its thumbnail.
	/// </summary>
	public class PhotoListbox : System.Windows.Forms.ListBox
	{
		private class PhotoEntry
		{
			public Bitmap	m_Bitmap;
			public int		m_PhotoID;
		}

		public PhotoListbox()
		{
			// Variable mode makes the list ask OnMeasureItem for each row, which hands back the
			// shared ItemHeight.
			this.DrawMode = DrawMode.OwnerDrawVariable;
		}

		public void AddPhoto(Bitmap bitmap, int size, int photoID)
		{
			PhotoEntry entry = new PhotoEntry();
			entry.m_Bitmap = bitmap;
			entry.m_PhotoID = photoID;
			// Each add overwrites the shared height, so the last size given applies to all rows;
			// size 100 gives rows of 104.
			this.ItemHeight = size + 4;
			this.Items.Add(entry);
		}

		public void Clear()
		{
			this.Items.Clear();
		}

		/// <summary>
		/// The photo ID of the selected entry, -1 when none is selected.
		/// </summary>
		public int SelectedPid
		{
			get
			{
				PhotoEntry entry = this.SelectedItem as PhotoEntry;
				return (entry == null) ? -1 : entry.m_PhotoID;
			}
		}

		protected override void OnMeasureItem(MeasureItemEventArgs e)
		{
			e.ItemHeight = this.ItemHeight;
		}

		protected override void OnDrawItem(DrawItemEventArgs e)
		{
			e.DrawBackground();
			// Index is -1 when there is no item to draw.
			if (e.Index >= 0 && e.Index < this.Items.Count)
			{
				Bitmap b = ((PhotoEntry)this.Items[e.Index]).m_Bitmap;
				if (b != null)
					e.Graphics.DrawImage(b, e.Bounds.X + (e.Bounds.Width - b.Width) / 2, e.Bounds.Y + 2, b.Width, b.Height);
			}
			e.DrawFocusRectangle();
		}
	}
}
