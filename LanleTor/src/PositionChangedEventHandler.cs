namespace LanleTor {
	/// <summary>
	/// Summary description for PositionChangedEventHandler.
	/// </summary>
	public delegate void PositionChangedEventHandler(object sender, PositionChangedEventArgs e);
}
