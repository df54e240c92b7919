namespace LanleTor {
	/// <summary>
	/// Summary description for eTextAlign.
	/// </summary>
	public enum eTextAlign {
		/// <summary>
		/// Placement options; None is a separate member alongside Bottom and Right.
		/// </summary>
		Bottom,
		Right,
		None
	}
}
