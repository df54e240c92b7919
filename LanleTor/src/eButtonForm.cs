namespace LanleTor
{
	/// <summary>
	/// Summary description for eButtonForm.
	/// </summary>
	public enum eButtonForm {
		/// <summary>
		/// These are shape choices; each member names a form.
		/// </summary>
		Rectangle,
		Ellipse
	}
}
