using System;

namespace CysaTor.Media.Imaging
{
	/// <summary>
	/// A 5x5 colour matrix applied to a row vector (R, G, B, A, 1), as in Canvas.TransformColor.
	/// A new Matrix5F is all zeros; Identity leaves every colour as it is.
	/// </summary>
	public struct Matrix5F
	{
		#region Fields

		public float M11, M12, M13, M14, M15;
		public float M21, M22, M23, M24, M25;
		public float M31, M32, M33, M34, M35;
		public float M41, M42, M43, M44, M45;
		public float M51, M52, M53, M54, M55;

		#endregion

		#region Properties

		public static Matrix5F Identity
		{
			get
			{
				Matrix5F retr = new Matrix5F();
				retr.M11 = 1f;
				retr.M22 = 1f;
				retr.M33 = 1f;
				retr.M44 = 1f;
				retr.M55 = 1f;
				return retr;
			}
		}

		public bool IsIdentity
		{
			get { return this.Equals(Identity); }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// The offsets, in 0..1 units, are added to each channel after the identity.
		/// </summary>
		public static Matrix5F CreateTranslation(float r, float g, float b, float a)
		{
			Matrix5F retr = Identity;
			retr.M51 = r;
			retr.M52 = g;
			retr.M53 = b;
			retr.M54 = a;
			return retr;
		}

		#endregion
	}
}
