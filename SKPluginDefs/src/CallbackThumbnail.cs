/*
 * Pairs a thumbnail bitmap with the numeric ID of its photo.
 */
namespace SKPluginDefs
{
	public class CallbackThumbnail
	{
		public System.Drawing.Bitmap m_Thumbnail;
		public int                   m_PhotoID;
	}
}
