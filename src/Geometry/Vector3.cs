//
// To lookup the safety of the 'x != 0.0', 'y != 0.0', and 'v != 0.0':
//   http://msdn.microsoft.com/en-us/library/windows/desktop/ee418728(v=vs.85).aspx
//

using System;
using System.Runtime.InteropServices;

namespace CysaTor.Geometry {
	// Implemented to resolve CA1815: OverrideEqualsOnValueTypes
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3 : IEquatable<Vector3> {
		public Vector3(double x, double y, double z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public double X {
			get { return x; }
			set { x = value; }
		}
		
		public double Y {
			get { return y; }
			set { y = value; }
		}
		
		public double Z {
			get { return z; }
			set { z = value; }
		}
		
		public bool IsZero {
			// Each component is tested by magnitude, so -0.0 counts as zero just as 0.0 does.
			get { return Math.Abs(x) <= Double.Epsilon && Math.Abs(y) <= Double.Epsilon && Math.Abs(z) <= Double.Epsilon; }
		}
		
		public bool IsUnit {
			// Accepts a length that differs from 1 by at most one step of double precision: 1 +
			// 2^-52 passes, but 1 + 2^-51 does not.
			get { return Math.Abs(Magnitude - 1.0) <= DoubleMachineEpsilon; }
		}
		
		// Gap between 1 and the next larger double (2^-52), the precision scale of double components.
		internal const double DoubleMachineEpsilon = 2.220446049250313E-16;
		
		public double Magnitude {
			get { return Math.Sqrt(MagnitudeSquared); }
		}
		
		public double MagnitudeSquared {
			get {
				double result;
				// Dot product of the vector with itself: (1, 2, 2) gives 1 + 4 + 4 = 9, so
				// Magnitude is 3.
				DotRef(ref this, ref this, out result);
				return result;
			}
		}
		
	
		// methods supporting System.ValueType.Equals
		public static bool operator ==(Vector3 lhs, Vector3 rhs)
		{
			// direct floating-point equality comparisons are often incorrect. so use 'equals with margin of error':
			//   http://msdn.microsoft.com/en-us/library/windows/desktop/ee418378(v=vs.85).aspx#Floating_point_equality
			
			return
				(lhs.x == rhs.x || Math.Abs(lhs.x - rhs.x) <= Double.Epsilon) &&
				(lhs.y == rhs.y || Math.Abs(lhs.y - rhs.y) <= Double.Epsilon) &&
				(lhs.z == rhs.z || Math.Abs(lhs.z - rhs.z) <= Double.Epsilon);
		}
		public static bool operator !=(Vector3 lhs, Vector3 rhs)
		{
			return !(lhs == rhs);
		}
		
		public static Vector3 operator -(Vector3 value)
		{
			return new Vector3(-value.x, -value.y, -value.z);
		}

		public static Vector3 operator +(Vector3 lhs, double rhs)
		{
			// Adds the scalar to every component, which shifts the vector rather than scaling it:
			// (1, 2, 3) + 1 gives (2, 3, 4).
			return new Vector3(lhs.x + rhs, lhs.y + rhs, lhs.z + rhs);
		}
		public static Vector3 operator +(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
		}

		public static Vector3 operator -(Vector3 lhs, double rhs)
		{
			return new Vector3(lhs.x - rhs, lhs.y - rhs, lhs.z - rhs);
		}
		public static Vector3 operator -(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
		}

		public static Vector3 operator *(Vector3 lhs, double rhs)
		{
			return new Vector3(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
		}
		public static Vector3 operator /(Vector3 lhs, double rhs)
		{
			// Dividing by 0.0 follows IEEE rules and throws nothing. Nonzero components become
			// ±infinity, and zero components become NaN.
			return new Vector3(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
		}
		
		public static Vector3 Negate(Vector3 value)
		{
			return -value;
		}
		
		public static Vector3 Add(Vector3 lhs, double rhs)
		{
			return lhs + rhs;
		}
		public static Vector3 Add(Vector3 lhs, Vector3 rhs)
		{
			return lhs + rhs;
		}
		
		public static Vector3 Subtract(Vector3 lhs, double rhs)
		{
			return lhs - rhs;
		}
		public static Vector3 Subtract(Vector3 lhs, Vector3 rhs)
		{
			return lhs - rhs;
		}
		
		public static Vector3 Multiply(Vector3 lhs, double rhs)
		{
			return lhs * rhs;
		}
		
		public static Vector3 Divide(Vector3 lhs, double rhs)
		{
			return lhs / rhs;
		}
		
		public static Vector3 Normalize(Vector3 value)
		{
			// Normalizes only the parameter copy, leaving the caller's vector untouched.
			value.Normalize();
			return value;
		}
		
		public static double Dot(Vector3 lhs, Vector3 rhs)
		{
			double result;
			DotRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void DotRef(ref Vector3 lhs, ref Vector3 rhs, out double result)
		{
			// Sum of componentwise products, equal to |lhs|·|rhs|·cos of the angle between them. A
			// result of 0 means the vectors are perpendicular.
			result = (lhs.x * rhs.x) + (lhs.y * rhs.y) + (lhs.z * rhs.z);
		}
		
		// use "CrossRef" instead of "Cross" to resolve CA1062: Validate arguments of public methods
		public static Vector3 Cross(Vector3 lhs, Vector3 rhs)
		{
			Vector3 result;
			CrossRef(ref lhs, ref rhs, out result);
			return result;
		}
		// used Right-Handed
		public static void CrossRef(ref Vector3 lhs, ref Vector3 rhs, out Vector3 result)
		{
			// (1, 0, 0) × (0, 1, 0) gives (0, 0, 1). The result is perpendicular to both inputs
			// and is zero for parallel inputs.
			result.x = (lhs.y * rhs.z) - (lhs.z * rhs.y);
			result.y = (lhs.z * rhs.x) - (lhs.x * rhs.z);
			result.z = (lhs.x * rhs.y) - (lhs.y * rhs.x);
		}

		// use "CrossLeftHandedRef" instead of "CrossLeftHanded" to resolve CA1062: Validate arguments of public methods
		public static Vector3 CrossLeftHanded(Vector3 lhs, Vector3 rhs)
		{
			Vector3 result;
			CrossLeftHandedRef(ref lhs, ref rhs, out result);
			return result;
		}
		// used Left-Handed
		public static void CrossLeftHandedRef(ref Vector3 lhs, ref Vector3 rhs, out Vector3 result)
		{
			// Each component is the negation of the right-handed formula, so here (1, 0, 0) × (0,
			// 1, 0) gives (0, 0, -1).
			result.x = (lhs.z * rhs.y) - (lhs.y * rhs.z);
			result.y = (lhs.x * rhs.z) - (lhs.z * rhs.x);
			result.z = (lhs.y * rhs.x) - (lhs.x * rhs.y);
		}
		
		public static Vector3 Abs(Vector3 value)
		{
			value.Abs();
			return value;
		}
		
		public static Vector3 Min(Vector3 lhs, Vector3 rhs)
		{
			Vector3 result;
			MinRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MinRef(ref Vector3 lhs, ref Vector3 rhs, out Vector3 result)
		{
			// Each axis is chosen on its own. A NaN in either input gives NaN on that axis.
			result.x = Math.Min(lhs.x, rhs.x);
			result.y = Math.Min(lhs.y, rhs.y);
			result.z = Math.Min(lhs.z, rhs.z);
		}
		
		public static Vector3 Max(Vector3 lhs, Vector3 rhs)
		{
			Vector3 result;
			MaxRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MaxRef(ref Vector3 lhs, ref Vector3 rhs, out Vector3 result)
		{
			result.x = Math.Max(lhs.x, rhs.x);
			result.y = Math.Max(lhs.y, rhs.y);
			result.z = Math.Max(lhs.z, rhs.z);
		}
		

		// overrides System.ValueType.Equals
		public override bool Equals(object obj)
		{
			// Rejects null and values of other types, so a boxed Vector3F holding the same numbers
			// is not equal.
			return obj is Vector3 && (Vector3)obj == this;
		}
		
		// overrides System.ValueType.GetHashCode
		public override int GetHashCode()
		{
			// The double sum is reduced by the modulus and then cast, which drops any fraction:
			// (0.4, 0.4, 0) sums to 0.8 and hashes to 0.
			return (int)((x + y + z) % Int32.MaxValue);
		}
		
		public override string ToString()
		{
			// Doubled braces print literally, giving text such as {1, 2, 3}, with numbers
			// formatted in the current culture.
			return string.Format(null, "{{{0}, {1}, {2}}}", x, y, z);
		}
		
		//
		// IEquatable<T>.Equals
		//
		public bool Equals(Vector3 other)
		{
			return other == this;
		}
		//
		// Instance methods
		//
		
		public void Normalize()
		{
			var magnitude = this.Magnitude;
			// A zero-length vector is left as it is instead of being divided by zero. Otherwise
			// each component is scaled by the reciprocal, so (3, 0, 4), with magnitude 5, becomes
			// (0.6, 0, 0.8).
			if (magnitude != 0.0) {
				var invMagnitude = 1.0 / magnitude;
				x *= invMagnitude;
				y *= invMagnitude;
				z *= invMagnitude;
			}
		}
		
		public double Dot(Vector3 value)
		{
			double result;
			DotRef(ref this, ref value, out result);
			return result;
		}
		
		public Vector3 Cross(Vector3 value)
		{
			Vector3 result;
			CrossRef(ref this, ref value, out result);
			// Treats this as the left operand: a.Cross(b) equals Vector3.Cross(a, b).
			return result;
		}
		
		public Vector3 CrossLeftHanded(Vector3 value)
		{
			Vector3 result;
			CrossLeftHandedRef(ref this, ref value, out result);
			return result;
		}
		
		public void Abs()
		{
			// Mutates in place. On the static readonly Zero, C# applies it to a defensive copy, so
			// Zero stays zero.
			x = Math.Abs(x);
			y = Math.Abs(y);
			z = Math.Abs(z);
		}

		// The zero vector.
		public static readonly Vector3 Zero = new Vector3();

		// member varibales
		double x;
		double y;
		double z;
	}
}
