namespace LanleTor {
	/// <summary>
	/// Summary description for PixelData.
	/// </summary>
	/// 
	public struct PixelData {
		/// <summary>
		/// The field order is blue, green, red, with no alpha, so each value holds three bytes.
		/// </summary>
		public byte blue;
		public byte green;
		public byte red;
	}
}
