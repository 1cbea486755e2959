//
// To lookup the safety of the 'x != 0.0', 'y != 0.0', and 'v != 0.0':
//   http://msdn.microsoft.com/en-us/library/windows/desktop/ee418728(v=vs.85).aspx
//

using System;
using System.Runtime.InteropServices;

namespace CysaTor.Geometry {
	// Implemented to resolve CA1815: OverrideEqualsOnValueTypes
	[StructLayout(LayoutKind.Sequential)]
	public struct Vector3F : IEquatable<Vector3F> {
		public Vector3F(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}
		
		public float X {
			get { return x; }
			set { x = value; }
		}
		
		public float Y {
			get { return y; }
			set { y = value; }
		}
		
		public float Z {
			get { return z; }
			set { z = value; }
		}
		
		public bool IsZero {
			// Each component is tested by magnitude against the float tolerance, so -0f counts as
			// zero.
			get { return Math.Abs(x) <= Single.Epsilon && Math.Abs(y) <= Single.Epsilon && Math.Abs(z) <= Single.Epsilon; }
		}
		
		public bool IsUnit {
			// Magnitude is a double compared against the float machine epsilon. A length within
			// 2^-23 of 1, such as 1.0000001, counts as unit, a wider margin than Vector3's.
			get { return Math.Abs(Magnitude - 1.0) <= FloatMachineEpsilon; }
		}
		
		// Gap between 1 and the next larger float (2^-23), the precision scale of float components.
		internal const double FloatMachineEpsilon = 1.1920928955078125E-07;
		
		public double Magnitude {
			get { return Math.Sqrt(MagnitudeSquared); }
		}
		
		public double MagnitudeSquared {
			get {
				float result;
				// The dot product is summed in float and only then widened to double, so it has
				// float precision. A component of about 2e19 squares past float's maximum of about
				// 3.4e38 and gives infinity.
				DotRef(ref this, ref this, out result);
				return result;
			}
		}

		
		// methods supporting System.ValueType.Equals

		public static bool operator ==(Vector3F lhs, Vector3F rhs)
		{
			// direct floating-point equality comparisons are often incorrect. so use 'equals with margin of error':
			//   http://msdn.microsoft.com/en-us/library/windows/desktop/ee418378(v=vs.85).aspx#Floating_point_equality
			
			return
				(lhs.x == rhs.x || Math.Abs(lhs.x - rhs.x) <= Single.Epsilon) &&
				(lhs.y == rhs.y || Math.Abs(lhs.y - rhs.y) <= Single.Epsilon) &&
				(lhs.z == rhs.z || Math.Abs(lhs.z - rhs.z) <= Single.Epsilon);
		}
		public static bool operator !=(Vector3F lhs, Vector3F rhs)
		{
			return !(lhs == rhs);
		}
		
		public static Vector3F operator -(Vector3F value)
		{
			return new Vector3F(-value.x, -value.y, -value.z);
		}

		public static Vector3F operator +(Vector3F lhs, float rhs)
		{
			// Adds the scalar to every component: (1, 2, 3) + 0.5f gives (1.5, 2.5, 3.5).
			return new Vector3F(lhs.x + rhs, lhs.y + rhs, lhs.z + rhs);
		}
		public static Vector3F operator +(Vector3F lhs, Vector3F rhs)
		{
			return new Vector3F(lhs.x + rhs.x, lhs.y + rhs.y, lhs.z + rhs.z);
		}

		public static Vector3F operator -(Vector3F lhs, float rhs)
		{
			return new Vector3F(lhs.x - rhs, lhs.y - rhs, lhs.z - rhs);
		}
		public static Vector3F operator -(Vector3F lhs, Vector3F rhs)
		{
			return new Vector3F(lhs.x - rhs.x, lhs.y - rhs.y, lhs.z - rhs.z);
		}

		public static Vector3F operator *(Vector3F lhs, float rhs)
		{
			return new Vector3F(lhs.x * rhs, lhs.y * rhs, lhs.z * rhs);
		}
		
		public static Vector3F operator /(Vector3F lhs, float rhs)
		{
			// Float division by 0 gives ±infinity or NaN per component instead of throwing.
			return new Vector3F(lhs.x / rhs, lhs.y / rhs, lhs.z / rhs);
		}

		public static implicit operator Vector3(Vector3F value)
		{
			// Every float widens exactly to a double, so this conversion never loses precision.
			return new Vector3(value.x, value.y, value.z);
		}
		
		public static Vector3F Negate(Vector3F value)
		{
			return -value;
		}
		
		public static Vector3F Add(Vector3F lhs, float rhs)
		{
			return lhs + rhs;
		}
		public static Vector3F Add(Vector3F lhs, Vector3F rhs)
		{
			return lhs + rhs;
		}
		
		public static Vector3F Subtract(Vector3F lhs, float rhs)
		{
			return lhs - rhs;
		}
		public static Vector3F Subtract(Vector3F lhs, Vector3F rhs)
		{
			return lhs - rhs;
		}
		
		public static Vector3F Multiply(Vector3F lhs, float rhs)
		{
			return lhs * rhs;
		}
		public static Vector3F Divide(Vector3F lhs, float rhs)
		{
			return lhs / rhs;
		}
		
		public static Vector3 ToVector3(Vector3F value)
		{
			return (Vector3) value;
		}
		
		public static Vector3F Normalize(Vector3F value)
		{
			// Operates on the copied parameter, so the caller's vector is unchanged.
			value.Normalize();
			return value;
		}
		
		public static float Dot(Vector3F lhs, Vector3F rhs)
		{
			float result;
			DotRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void DotRef(ref Vector3F lhs, ref Vector3F rhs, out float result)
		{
			// Computed entirely in float, so the result carries float rounding even when Magnitude
			// later widens it to double.
			result = (lhs.x * rhs.x) + (lhs.y * rhs.y) + (lhs.z * rhs.z);
		}
		
		// use "CrossRef" instead of "Cross" to resolve CA1062: Validate arguments of public methods
		public static Vector3F Cross(Vector3F lhs, Vector3F rhs)
		{
			Vector3F result;
			CrossRef(ref lhs, ref rhs, out result);
			return result;
		}
		// used Right-Handed
		public static void CrossRef(ref Vector3F lhs, ref Vector3F rhs, out Vector3F result)
		{
			// (1, 0, 0) × (0, 1, 0) gives (0, 0, 1).
			result.x = (lhs.y * rhs.z) - (lhs.z * rhs.y);
			result.y = (lhs.z * rhs.x) - (lhs.x * rhs.z);
			result.z = (lhs.x * rhs.y) - (lhs.y * rhs.x);
		}

		// use "CrossLeftHandedRef" instead of "CrossLeftHanded" to resolve CA1062: Validate arguments of public methods
		public static Vector3F CrossLeftHanded(Vector3F lhs, Vector3F rhs)
		{
			Vector3F result;
			CrossLeftHandedRef(ref lhs, ref rhs, out result);
			return result;
		}
		// used Left-Handed
		public static void CrossLeftHandedRef(ref Vector3F lhs, ref Vector3F rhs, out Vector3F result)
		{
			// Negation of the right-handed formula: (1, 0, 0) × (0, 1, 0) gives (0, 0, -1).
			result.x = (lhs.z * rhs.y) - (lhs.y * rhs.z);
			result.y = (lhs.x * rhs.z) - (lhs.z * rhs.x);
			result.z = (lhs.y * rhs.x) - (lhs.x * rhs.y);
		}
		
		public static Vector3F Abs(Vector3F value)
		{
			value.Abs();
			return value;
		}
		
		public static Vector3F Min(Vector3F lhs, Vector3F rhs)
		{
			Vector3F result;
			MinRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MinRef(ref Vector3F lhs, ref Vector3F rhs, out Vector3F result)
		{
			// Each axis takes its own minimum, so Min((1, 5, 0), (3, 2, 0)) is (1, 2, 0), which
			// equals neither input.
			result.x = Math.Min(lhs.x, rhs.x);
			result.y = Math.Min(lhs.y, rhs.y);
			result.z = Math.Min(lhs.z, rhs.z);
		}
		
		public static Vector3F Max(Vector3F lhs, Vector3F rhs)
		{
			Vector3F result;
			MaxRef(ref lhs, ref rhs, out result);
			return result;
		}
		public static void MaxRef(ref Vector3F lhs, ref Vector3F rhs, out Vector3F result)
		{
			result.x = Math.Max(lhs.x, rhs.x);
			result.y = Math.Max(lhs.y, rhs.y);
			result.z = Math.Max(lhs.z, rhs.z);
		}

		
		// overrides System.ValueType.Equals
		public override bool Equals(object obj)
		{
			// Only a boxed Vector3F can match. A Vector3 with identical values is a different type
			// and compares false.
			return obj is Vector3F && (Vector3F)obj == this;
		}
		
		// overrides System.ValueType.GetHashCode
		public override int GetHashCode()
		{
			// The float sum is reduced and cast to int, dropping the fraction: (0.5, 0.25, 0) sums
			// to 0.75 and hashes to 0.
			return (int)((x + y + z) % Int32.MaxValue);
		}
		
		public override string ToString()
		{
			// Prints as {x, y, z}, using the current culture's number format.
			return string.Format(null, "{{{0}, {1}, {2}}}", x, y, z);
		}
		
		//
		// IEquatable<T>.Equals
		//
		public bool Equals(Vector3F other)
		{
			return other == this;
		}
		//
		// Instance methods
		//
		
		public void Normalize()
		{
			var magnitude = this.Magnitude;
			// A zero-length vector stays unchanged instead of being divided by zero.
			if (magnitude != 0.0) {
				var invMagnitude = 1.0 / magnitude;
				// float times double is computed in double, and the cast rounds back to float. So
				// (0, 3, 4) becomes roughly (0, 0.6, 0.8), each component the float nearest the
				// double result.
				x = (float)(x * invMagnitude);
				y = (float)(y * invMagnitude);
				z = (float)(z * invMagnitude);
			}
		}
		
		public float Dot(Vector3F value)
		{
			float result;
			DotRef(ref this, ref value, out result);
			return result;
		}
		
		public Vector3F Cross(Vector3F value)
		{
			Vector3F result;
			CrossRef(ref this, ref value, out result);
			// this is the left operand, so a.Cross(b) equals Vector3F.Cross(a, b).
			return result;
		}
		
		public Vector3F CrossLeftHanded(Vector3F value)
		{
			Vector3F result;
			CrossLeftHandedRef(ref this, ref value, out result);
			return result;
		}
		
		public void Abs()
		{
			// On the static readonly Zero, C# runs this mutation on a defensive copy, so Zero
			// stays zero.
			x = Math.Abs(x);
			y = Math.Abs(y);
			z = Math.Abs(z);
		}

		// The zero vector.
		public static readonly Vector3F Zero = new Vector3F();

		// member variables
		float x;
		float y;
		float z;
	}
}
