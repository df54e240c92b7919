namespace LanleTor {
	/// <summary>
	/// Summary description for SelectionChangedEventHandler.
	/// </summary>
	public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}
