namespace LanleTor {
	/// <summary>
	/// Summary description for RequestThumbnailsEventHandler.
	/// </summary>
	public delegate void RequestThumbnailsEventHandler(object sender, RequestThumbnailsEventArgs e);
}
