/*
 * Declares host calls a plugin uses for photos: the current selection, thumbnails by photo ID and
 * size, and resized images loaded from disk.
 */
using System.Collections;
using System.Drawing;

namespace SKPluginDefs
	{
	public interface ISKMainCallback
	{
        ArrayList              GetSelectedPhotos   ();
        ArrayList              GetThumbnails       ( ArrayList PhotoIDs , int Size );
        Bitmap                 GetPhotoFromDisk    ( string Filename , int NewSize );
	}
	}
