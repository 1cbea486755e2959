//
// To lookup the safety of the 'x != 0.0', 'y != 0.0', and 'v != 0.0':
//   http://msdn.microsoft.com/en-us/library/windows/desktop/ee418728(v=vs.85).aspx
//

using System;
using System.Runtime.InteropServices;

namespace CysaTor.Geometry {
	// Implemented to resolve CA1815: OverrideEqualsOnValueTypes
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector2I : IEquatable<Vector2I> {
		/// <summary>
		/// Fields are assigned directly. new Vector2I() with no arguments, as Zero uses, gives (0,
		/// 0) instead.
		/// </summary>
		public Vector2I(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
		
		public int X {
			get { return x; }
			set { x = value; }
		}
		
		public int Y {
			get { return y; }
			set { y = value; }
		}
		
		public bool IsZero {
			get { return x == 0 && y == 0; } // unsafe
		}
		
		public bool IsUnit {
			// MagnitudeSquared is an integer, and only 1 has a square root within this tolerance
			// of 1.0. So only (1, 0), (-1, 0), (0, 1) and (0, -1) count as unit vectors, while (1,
			// 1) gives sqrt(2), far outside.
			get { return Math.Abs(Magnitude - 1.0) <= Double.Epsilon; }
		}
		
		public double Magnitude {
			get { return Math.Sqrt(MagnitudeSquared); }
		}
		
		public double MagnitudeSquared {
			get {
				int result;
				// Dots the vector with itself through the shared DotRef. Passing this by ref twice
				// works because DotRef only reads both arguments. Example: (3, 4) gives 9 + 16 =
				// 25, so Magnitude is 5.
				DotRef(ref this, ref this, out result);
				return result;
			}
		}
		
		
		// methods supporting System.ValueType.Equals
		public static bool operator ==(Vector2I lhs, Vector2I rhs)
		{
			// Compares components exactly. Integer components need no tolerance, unlike the
			// floating-point vector types.
			return lhs.x == rhs.x && lhs.y == rhs.y;
		}
		public static bool operator !=(Vector2I lhs, Vector2I rhs)
		{
			return !(lhs == rhs);
		}
		
		public static Vector2I operator -(Vector2I value)
		{
			return new Vector2I(-value.x, -value.y);
		}

		public static Vector2I operator +(Vector2I lhs, int rhs)
		{
			// Adds the scalar to each component, which shifts the vector rather than scaling it:
			// (1, 2) + 3 gives (4, 5).
			return new Vector2I(lhs.x + rhs, lhs.y + rhs);
		}
		public static Vector2I operator +(Vector2I lhs, Vector2I rhs)
		{
			return new Vector2I(lhs.x + rhs.x, lhs.y + rhs.y);
		}

		public static Vector2I operator -(Vector2I lhs, int rhs)
		{
			return new Vector2I(lhs.x - rhs, lhs.y - rhs);
		}
		public static Vector2I operator -(Vector2I lhs, Vector2I rhs)
		{
			return new Vector2I(lhs.x - rhs.x, lhs.y - rhs.y);
		}

		public static Vector2I operator *(Vector2I lhs, int rhs)
		{
			return new Vector2I(lhs.x * rhs, lhs.y * rhs);
		}
		public static Vector2I operator /(Vector2I lhs, int rhs)
		{
			// Integer division truncates each component toward zero, so (7, -7) / 2 gives (3, -3).
			// A divisor of 0 throws DivideByZeroException.
			return new Vector2I(lhs.x / rhs, lhs.y / rhs);
		}
		
		public static implicit operator Vector2(Vector2I value)
		{
			return new Vector2(value.x, value.y);
		}
		public static implicit operator Vector2F(Vector2I value)
		{
			return new Vector2F(value.x, value.y);
		}
		public static implicit operator Vector3(Vector2I value)
		{
			return new Vector3(value.x, value.y, 0.0);
		}
		public static implicit operator Vector3I(Vector2I value)
		{
			return new Vector3I(value.x, value.y, 0);
		}
		public static implicit operator Vector3F(Vector2I value)
		{
			// An int beyond 2^24 in magnitude may not fit exactly in a float: 16777217 becomes
			// 16777216.
			return new Vector3F(value.x, value.y, 0f);
		}
		
		public static Vector2I Negate(Vector2I value)
		{
			return -value;
		}
		
		public static Vector2I Add(Vector2I lhs, int rhs)
		{
			return lhs + rhs;
		}
		public static Vector2I Add(Vector2I lhs, Vector2I rhs)
		{
			return lhs + rhs;
		}
		
		public static Vector2I Subtract(Vector2I lhs, int rhs)
		{
			return lhs - rhs;
		}
		public static Vector2I Subtract(Vector2I lhs, Vector2I rhs)
		{
			return lhs - rhs;
		}
		
		public static Vector2I Multiply(Vector2I lhs, int rhs)
		{
			return lhs * rhs;
		}
		public static Vector2I Divide(Vector2I lhs, int rhs)
		{
			return lhs / rhs;
		}
		
		public static int Dot(Vector2I lhs, Vector2I rhs)
		{
			int result;
			DotRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void DotRef(ref Vector2I lhs, ref Vector2I rhs, out int result)
		{
			// Sum of componentwise products. It is positive when the angle between the vectors is
			// under 90 degrees and negative past 90: (1, 0)·(-1, 1) = -1.
			result = (lhs.x * rhs.x) + (lhs.y * rhs.y);
		}
		
		// use "CrossRef" instead of "Cross" to resolve CA1062: Validate arguments of public methods
		public static int Cross(Vector2I lhs, Vector2I rhs)
		{
			int result;
			CrossRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void CrossRef(ref Vector2I lhs, ref Vector2I rhs, out int result)
		{
			// Equals the z component of the 3D cross product of (x, y, 0) vectors. (1, 0) × (0, 1)
			// = 1, and swapping the arguments gives -1, so the sign shows the turn direction from
			// lhs to rhs.
			result = (lhs.x * rhs.y) - (lhs.y * rhs.x);
		}
		
		public static Vector2I Abs(Vector2I value)
		{
			// value is a copy of the caller's struct, so the in-place Abs changes only this copy,
			// which is then returned.
			value.Abs();
			return value;
		}
		
		public static Vector2I Min(Vector2I lhs, Vector2I rhs)
		{
			Vector2I result;
			MinRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MinRef(ref Vector2I lhs, ref Vector2I rhs, out Vector2I result)
		{
			// Each component is chosen separately, so the result may match neither input: Min((1,
			// 5), (3, 2)) gives (1, 2).
			result.x = Math.Min(lhs.x, rhs.x);
			result.y = Math.Min(lhs.y, rhs.y);
		}
		
		public static Vector2I Max(Vector2I lhs, Vector2I rhs)
		{
			Vector2I result;
			MaxRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MaxRef(ref Vector2I lhs, ref Vector2I rhs, out Vector2I result)
		{
			result.x = Math.Max(lhs.x, rhs.x);
			result.y = Math.Max(lhs.y, rhs.y);
		}
		
		public static Vector2I Round(Vector2 value)
		{
			return new Vector2I((int)Math.Round(value.X), (int)Math.Round(value.Y));
		}
		public static Vector2I Round(Vector2F value)
		{
			return new Vector2I((int)Math.Round(value.X), (int)Math.Round(value.Y));
		}
		public static Vector2I Round(Vector3 value)
		{
			// Z is dropped. Math.Round sends halves to the even integer, so 2.5 gives 2 and 3.5
			// gives 4.
			return new Vector2I((int)Math.Round(value.X), (int)Math.Round(value.Y));
		}
		public static Vector2I Round(Vector3F value)
		{
			return new Vector2I((int)Math.Round(value.X), (int)Math.Round(value.Y));
		}
		
		public static Vector2I Truncate(Vector2 value)
		{
			return new Vector2I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y));
		}
		public static Vector2I Truncate(Vector2F value)
		{
			return new Vector2I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y));
		}
		public static Vector2I Truncate(Vector3 value)
		{
			// Truncation drops the fraction toward zero, so -2.7 becomes -2 rather than -3.
			return new Vector2I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y));
		}
		public static Vector2I Truncate(Vector3F value)
		{
			return new Vector2I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y));
		}

		//
		// Conversions
		//
		public static Vector2 ToVector2(Vector2I value)
		{
			return (Vector2) value;
		}
		
		public static Vector2F ToVector2F(Vector2I value)
		{
			return (Vector2F) value;
		}
		
		public static Vector3 ToVector3(Vector2I value)
		{
			return (Vector3) value;
		}
		
		public static Vector3I ToVector3I(Vector2I value)
		{
			return (Vector3I) value;
		}
		
		public static Vector3F ToVector3F(Vector2I value)
		{
			return (Vector3F) value;
		}
		
		// overrides System.ValueType.Equals
		public override bool Equals(object obj)
		{
			// The type test rejects null and boxed values of any other type, including a Vector3I
			// with matching x and y.
			return obj is Vector2I && (Vector2I)obj == this;
		}
		
		// overrides System.ValueType.GetHashCode
		public override int GetHashCode()
		{
			// Vectors with the same component sum share a hash: (2, 3) and (3, 2) both give 5.
			// Vectors equal under == always hash alike, since both use the same fields.
			return (x + y) % Int32.MaxValue;
		}
		
		public override string ToString()
		{
			// Doubled braces are literal braces, so (2, 3) prints as {2, 3}. The null provider
			// means the current culture formats the numbers.
			return string.Format(null, "{{{0}, {1}}}", x, y);
		}

		//
		// IEquatable<T>.Equals
		//
		public bool Equals(Vector2I other)
		{
			return other == this;
		}
		
		//
		// Instance methods
		//
		public int Dot(Vector2I value)
		{
			int result;
			DotRef(ref this, ref value, out result);
			return result;
		}
		
		public int Cross(Vector2I value)
		{
			int result;
			CrossRef(ref this, ref value, out result);
			return result;
		}

		/// <summary>
		/// Mutates in place. When called on the static readonly Zero, C# works on a defensive copy,
		/// so Zero keeps its value.
		/// </summary>
		public void Abs()
		{
			x = Math.Abs(x);
			// Math.Abs throws OverflowException for Int32.MinValue, which has no positive int
			// counterpart.
			y = Math.Abs(y);
		}

		// The zero vector.
		public static readonly Vector2I Zero = new Vector2I();

		// member variables
		int x;
		int y;
	}
}
