using System;

namespace LanleTor {
	/// <summary>
	/// Summary description for PositionChangedEventArgs.
	/// </summary>
	public class PositionChangedEventArgs : EventArgs {
		public PositionChangedEventArgs() {
		}

		/// <summary>
		/// This is the clamped position, from 0 to TickMax inclusive.
		/// </summary>
		public int Position;
	}
}
