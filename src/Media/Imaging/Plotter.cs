using System;
using System.Collections;

namespace CysaTor.Media.Imaging
{
	/// <summary>
	/// Steps through a repeating on/off pattern, one pixel at a time, to decide which pixels of a
	/// line are drawn.
	/// </summary>
	public class Plotter
	{
		#region Public Methods

		/// <summary>
		/// A null pattern draws every pixel. The pattern restarts at its first bit.
		/// </summary>
		public void SetupPattern(BitArray pattern)
		{
			this.pattern = pattern;
			this.position = 0;
		}

		/// <summary>
		/// Returns whether the current pixel is drawn, and moves on to the next one.
		/// </summary>
		public bool MoveNext()
		{
			if(this.pattern == null || this.pattern.Count == 0)
				return true;

			bool retr = this.pattern[this.position];
			this.position = (this.position + 1)%this.pattern.Count;
			return retr;
		}

		#endregion

		#region Fields

		private BitArray pattern;
		private int position;

		#endregion
	}
}
