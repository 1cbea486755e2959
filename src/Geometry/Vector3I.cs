//
// To lookup the safety of the 'x != 0.0', 'y != 0.0', and 'v != 0.0':
//   http://msdn.microsoft.com/en-us/library/windows/desktop/ee418728(v=vs.85).aspx
//

using System;
using System.Runtime.InteropServices;

namespace CysaTor.Geometry {
	// Implemented to resolve CA1815: OverrideEqualsOnValueTypes
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3I : IEquatable<Vector3I> {
		public Vector3I(int x, int y, int z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public int X {
			get { return x; }
			set { x = value; }
		}
		
		public int Y {
			get { return y; }
			set { y = value; }
		}
		
		public int Z {
			get { return z; }
			set { z = value; }
		}
		
		public bool IsZero {
			get { return x == 0 && y == 0 && z == 0; } // unsafe
		}
		
		public bool IsUnit {
			// MagnitudeSquared is an integer, and only 1 has a square root within this tolerance
			// of 1.0. So only the six axis vectors, such as (0, 0, -1), count as unit.
			get { return Math.Abs(Magnitude - 1.0) <= Double.Epsilon; }
		}
		
		public double Magnitude {
			get { return Math.Sqrt(MagnitudeSquared); }
		}
		
		public double MagnitudeSquared {
			get {
				int result;
				// Integer dot product of the vector with itself, then widened to double: (2, 3, 6)
				// gives 4 + 9 + 36 = 49, so Magnitude is 7.
				DotRef(ref this, ref this, out result);
				return result;
			}
		}
		
		
		// methods supporting System.ValueType.Equals
		public static bool operator ==(Vector3I lhs, Vector3I rhs)
		{
			return lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
		}
		public static bool operator !=(Vector3I lhs, Vector3I rhs)
		{
			return !(lhs == rhs);
		}
		
		public static Vector3I operator -(Vector3I value)
		{
			return new Vector3I(-value.x, -value.y, -value.z);
		}

		public static Vector3I operator +(Vector3I lhs, int rhs)
		{
			// The scalar shifts each component: (1, 2, 3) + 2 gives (3, 4, 5).
			return new Vector3I(lhs.x + rhs, lhs.y + rhs, lhs.z + rhs);
		}
		public static Vector3I operator +(Vector3I lhs, Vector3I rhs)
		{
			return new Vector3I(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
		}

		public static Vector3I operator -(Vector3I lhs, int rhs)
		{
			return new Vector3I(lhs.x - rhs, lhs.y - rhs, lhs.z - rhs);
		}
		public static Vector3I operator -(Vector3I lhs, Vector3I rhs)
		{
			return new Vector3I(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
		}

		public static Vector3I operator *(Vector3I lhs, int rhs)
		{
			return new Vector3I(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
		}
		public static Vector3I operator /(Vector3I lhs, int rhs)
		{
			// Integer division truncates each component toward zero, so (5, -5, 4) / 2 gives (2,
			// -2, 2). A zero divisor throws DivideByZeroException.
			return new Vector3I(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
		}
		
		public static implicit operator Vector3(Vector3I value)
		{
			return new Vector3(value.x, value.y, value.z);
		}
		public static implicit operator Vector3F(Vector3I value)
		{
			// An int beyond 2^24 in magnitude may round when stored as a float, so 16777217
			// becomes 16777216. The double conversion above is exact.
			return new Vector3F(value.x, value.y, value.z);
		}
		
		public static Vector3I Negate(Vector3I value)
		{
			return -value;
		}
		
		public static Vector3I Add(Vector3I lhs, int rhs)
		{
			return lhs + rhs;
		}
		public static Vector3I Add(Vector3I lhs, Vector3I rhs)
		{
			return lhs + rhs;
		}
		
		public static Vector3I Subtract(Vector3I lhs, int rhs)
		{
			return lhs - rhs;
		}
		public static Vector3I Subtract(Vector3I lhs, Vector3I rhs)
		{
			return lhs - rhs;
		}
		
		public static Vector3I Multiply(Vector3I lhs, int rhs)
		{
			return lhs * rhs;
		}
		public static Vector3I Divide(Vector3I lhs, int rhs)
		{
			return lhs / rhs;
		}
		
		public static int Dot(Vector3I lhs, Vector3I rhs)
		{
			int result;
			DotRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void DotRef(ref Vector3I lhs, ref Vector3I rhs, out int result)
		{
			// Products and sum stay in int: (1, 2, 3)·(4, 5, 6) = 4 + 10 + 18 = 32.
			result = (lhs.x * rhs.x) + (lhs.y * rhs.y) + (lhs.z * rhs.z);
		}
		
		// use "CrossRef" instead of "Cross" to resolve CA1062: Validate arguments of public methods
		public static Vector3I Cross(Vector3I lhs, Vector3I rhs)
		{
			Vector3I result;
			CrossRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void CrossRef(ref Vector3I lhs, ref Vector3I rhs, out Vector3I result)
		{
			// Same right-handed formula as Vector3: (1, 0, 0) × (0, 1, 0) gives (0, 0, 1).
			result.x = (lhs.y * rhs.z) - (lhs.z * rhs.y);
			result.y = (lhs.z * rhs.x) - (lhs.x * rhs.z);
			result.z = (lhs.x * rhs.y) - (lhs.y * rhs.x);
		}
		
		public static Vector3I Abs(Vector3I value)
		{
			// Abs acts on the copied parameter, leaving the caller's vector unchanged.
			value.Abs();
			return value;
		}
		
		public static Vector3I Min(Vector3I lhs, Vector3I rhs)
		{
			Vector3I result;
			MinRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MinRef(ref Vector3I lhs, ref Vector3I rhs, out Vector3I result)
		{
			// Takes the minimum per axis, so the result need not equal either argument.
			result.x = Math.Min(lhs.x, rhs.x);
			result.y = Math.Min(lhs.y, rhs.y);
			result.z = Math.Min(lhs.z, rhs.z);
		}
		
		public static Vector3I Max(Vector3I lhs, Vector3I rhs)
		{
			Vector3I result;
			MaxRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MaxRef(ref Vector3I lhs, ref Vector3I rhs, out Vector3I result)
		{
			result.x = Math.Max(lhs.x, rhs.x);
			result.y = Math.Max(lhs.y, rhs.y);
			result.z = Math.Max(lhs.z, rhs.z);
		}
		
		
		public static Vector3I Round(Vector2 value)
		{
			// A 2D source gives z = 0. Math.Round sends halves to the even integer, so 0.5 gives 0
			// and 1.5 gives 2.
			return new Vector3I((int)Math.Round(value.X), (int)Math.Round(value.Y), 0);
		}
		public static Vector3I Round(Vector2F value)
		{
			return new Vector3I((int)Math.Round(value.X), (int)Math.Round(value.Y), 0);
		}
		public static Vector3I Round(Vector3 value)
		{
			return new Vector3I((int)Math.Round(value.X), (int)Math.Round(value.Y), (int)Math.Round(value.Z));
		}
		public static Vector3I Round(Vector3F value)
		{
			return new Vector3I((int)Math.Round(value.X), (int)Math.Round(value.Y), (int)Math.Round(value.Z));
		}
		
		public static Vector3I Truncate(Vector2 value)
		{
			// Truncation drops the fraction toward zero, so -1.9 becomes -1. z is 0 for 2D
			// sources.
			return new Vector3I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y), 0);
		}
		public static Vector3I Truncate(Vector2F value)
		{
			return new Vector3I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y), 0);
		}
		public static Vector3I Truncate(Vector3 value)
		{
			return new Vector3I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y), (int)Math.Truncate(value.Z));
		}
		public static Vector3I Truncate(Vector3F value)
		{
			return new Vector3I((int)Math.Truncate(value.X), (int)Math.Truncate(value.Y), (int)Math.Truncate(value.Z));
		}
		
		//
		// Conversions
		//
		public static Vector3 ToVector3(Vector3I value)
		{
			// Goes through the implicit operator, copying each int exactly into a double.
			return (Vector3) value;
		}
		
		public static Vector3F ToVector3F(Vector3I value)
		{
			return (Vector3F) value;
		}
		
		// overrides System.ValueType.Equals
		public override bool Equals(object obj)
		{
			// The type test rejects null and every other type, including a Vector3 holding the
			// same whole numbers.
			return obj is Vector3I && (Vector3I)obj == this;
		}
		
		// overrides System.ValueType.GetHashCode
		public override int GetHashCode()
		{
			// Vectors with equal component sums collide: (1, 2, 3) and (3, 2, 1) both hash to 6.
			// Equal vectors always hash alike.
			return (x + y + z) % Int32.MaxValue;
		}
		
		public override string ToString()
		{
			// Doubled braces are literal, so (1, 2, 3) prints as {1, 2, 3}.
			return string.Format(null, "{{{0}, {1}, {2}}}", x, y, z);
		}

		//
		// IEquatable<T>.Equals
		//
		public bool Equals(Vector3I other)
		{
			return other == this;
		}
		
		//
		// Instance methods
		//
		
		public int Dot(Vector3I value)
		{
			int result;
			DotRef(ref this, ref value, out result);
			return result;
		}
		
		public Vector3I Cross(Vector3I value)
		{
			Vector3I result;
			CrossRef(ref this, ref value, out result);
			// this is the left operand, so a.Cross(b) equals Vector3I.Cross(a, b).
			return result;
		}
		
		public void Abs()
		{
			// Math.Abs throws OverflowException on Int32.MinValue. On the readonly Zero, the
			// mutation applies to a defensive copy.
			x = Math.Abs(x);
			y = Math.Abs(y);
			z = Math.Abs(z);
		}

		// The zero vector.
		public static readonly Vector3I Zero = new Vector3I();

		// member variables		
		int x;
		int y;
		int z;
	}
}
