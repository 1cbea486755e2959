/*
 * Implements a single-precision 2D vector that mirrors Vector2 in arithmetic, products, min and
 * max, and equality within Single.Epsilon. Magnitude and MagnitudeSquared return Double. Normalize
 * scales in Double and casts the components back to Single. The implicit conversions widen to both
 * Vector3 and Vector3F, each with z set to zero. The static helpers copy their arguments and
 * delegate to Ref variants or to the instance methods.
 */
using System;

namespace CysaTor.Geometry {
    public struct Vector2F : IEquatable<Vector2F> {
        public static readonly Vector2F Zero = new Vector2F();
        private Single x;
        private Single y;

        public Vector2F(Single x, Single y) {
            this.x = x;
            this.y = y;
        }

        public Single X {
            get { return this.x; }
            set { this.x = value; }
        }

        public Single Y {
            get { return this.y; }
            set { this.y = value; }
        }

        /// <summary>
        /// Single.Epsilon is the smallest positive Single, so only components of zero or that
        /// smallest magnitude count as zero.
        /// </summary>
        public Boolean IsZero {
            get {
                return (Math.Abs(this.x) <= Single.Epsilon) && 
                    (Math.Abs(this.y) <= Single.Epsilon);
            }
        }

        /// <summary>
        /// Magnitude is a Double here, compared with 1 using the tolerance defined on Vector3F.
        /// </summary>
        public Boolean IsUnit {
            get { return Math.Abs(this.Magnitude - 1.0F) <= Vector3F.FloatMachineEpsilon; }
        }

        public Double Magnitude {
            get { return Math.Sqrt(MagnitudeSquared); }
        }

        /// <summary>
        /// The dot product is computed in Single and only then widened to Double, so the result
        /// carries Single precision.
        /// </summary>
        public Double MagnitudeSquared {
            get {
                Single value;
                DotRef(ref this, ref this, out value);
                return value;
            }
        }

        /// <summary>
        /// The exact check comes first so that equal infinities, whose difference is NaN, still
        /// match; NaN components never compare equal.
        /// </summary>
        public static Boolean operator ==(Vector2F lhs, Vector2F rhs) {
            return ((lhs.x == rhs.x) ||
                    (Math.Abs(lhs.x - rhs.x) <= Single.Epsilon)) && 
                ((lhs.y == rhs.y) ||
                    (Math.Abs(lhs.y - rhs.y) <= Single.Epsilon));
        }

        public static Boolean operator !=(Vector2F lhs, Vector2F rhs) {
            return (lhs == rhs) == false;
        }

        public static Vector2F operator -(Vector2F value) {
            return new Vector2F(-value.x, -value.y);
        }

        public static Vector2F operator +(Vector2F lhs, Single rhs) {
            return new Vector2F(lhs.x + rhs, lhs.y + rhs);
        }

        public static Vector2F operator +(Vector2F lhs, Vector2F rhs) {
            return new Vector2F(lhs.x + rhs.x, lhs.y + rhs.y);
        }

        public static Vector2F operator -(Vector2F lhs, Single rhs) {
            return new Vector2F(lhs.x - rhs, lhs.y - rhs);
        }

        public static Vector2F operator -(Vector2F lhs, Vector2F rhs) {
            return new Vector2F(lhs.x - rhs.x, lhs.y - rhs.y);
        }

        public static Vector2F operator *(Vector2F lhs, Single rhs) {
            return new Vector2F(lhs.x * rhs, lhs.y * rhs);
        }

        public static Vector2F operator /(Vector2F lhs, Single rhs) {
            return new Vector2F(lhs.x / rhs, lhs.y / rhs);
        }

        /// <summary>
        /// Each Single component widens to Double exactly.
        /// </summary>
        public static implicit operator Vector3(Vector2F value) {
            return new Vector3(value.x, value.y, 0.0F);
        }

        public static implicit operator Vector3F(Vector2F value) {
            return new Vector3F(value.x, value.y, 0.0F);
        }

        public static Vector2F Negate(Vector2F value) {
            return -value;
        }

        public static Vector2F Add(Vector2F lhs, Single rhs) {
            return lhs + rhs;
        }

        public static Vector2F Add(Vector2F lhs, Vector2F rhs) {
            return lhs + rhs;
        }

        public static Vector2F Subtract(Vector2F lhs, Single rhs) {
            return lhs - rhs;
        }

        public static Vector2F Subtract(Vector2F lhs, Vector2F rhs) {
            return lhs - rhs;
        }

        public static Vector2F Multiply(Vector2F lhs, Single rhs) {
            return lhs * rhs;
        }

        public static Vector2F Divide(Vector2F lhs, Single rhs) {
            return lhs / rhs;
        }

        public static Vector3 ToVector3(Vector2F value) {
            return value;
        }

        public static Vector3F ToVector3F(Vector2F value) {
            return value;
        }

        public static Vector2F Normalize(Vector2F value) {
            value.Normalize();
            return value;
        }

        public static Single Dot(Vector2F lhs, Vector2F rhs) {
            Single value;
            DotRef(ref lhs, ref rhs, out value);
            return value;
        }

        public static void DotRef(ref Vector2F lhs, ref Vector2F rhs, out Single result) {
            result = lhs.x * rhs.x + lhs.y * rhs.y;
        }

        /// <summary>
        /// Z component of the 3D cross product, computed in Single; a positive value means rhs lies
        /// counter-clockwise from lhs.
        /// </summary>
        public static void CrossRef(ref Vector2F lhs, ref Vector2F rhs, out Single result) {
            result = lhs.x * rhs.y - lhs.y * rhs.x;
        }

        public static Single Cross(Vector2F lhs, Vector2F rhs) {
            Single value;
            CrossRef(ref lhs, ref rhs, out value);
            return value;
        }

        public static Vector2F Abs(Vector2F value) {
            value.Abs();
            return value;
        }

        public static Vector2F Min(Vector2F lhs, Vector2F rhs) {
            Vector2F result;
            MinRef(ref lhs, ref rhs, out result);
            return result;
        }

        /// <summary>
        /// Uses the Single overloads of Math.Min on each axis.
        /// </summary>
        public static void MinRef(ref Vector2F lhs, ref Vector2F rhs, out Vector2F result) {
            result.x = Math.Min(lhs.x, rhs.x);
            result.y = Math.Min(lhs.y, rhs.y);
        }

        public static Vector2F Max(Vector2F lhs, Vector2F rhs) {
            Vector2F result;
            MaxRef(ref lhs, ref rhs, out result);
            return result;
        }

        public static void MaxRef(ref Vector2F lhs, ref Vector2F rhs, out Vector2F result) {
            result.x = Math.Max(lhs.x, rhs.x);
            result.y = Math.Max(lhs.y, rhs.y);
        }

        public override Boolean Equals(Object obj) {
            return (obj is Vector2F) && (((Vector2F)obj) == this);
        }

        /// <summary>
        /// Same scheme as Vector2, with the sum computed in Single before the remainder and the
        /// truncation.
        /// </summary>
        public override Int32 GetHashCode() {
            return ((Int32)((this.x + this.y) % Int32.MaxValue));
        }

        public override String ToString() {
            return String.Format(null, "{{{0}, {1}}}", x, y);
        }

        public Boolean Equals(Vector2F other) {
            return (other == this);
        }

        /// <summary>
        /// Magnitude and its reciprocal are in Double, and each product is cast back to Single, so
        /// the result is unit length only to Single precision; e.g. (0, 2) becomes (0, 1). A zero
        /// vector is left unchanged.
        /// </summary>
        public void Normalize() {
            Double magnitude = Magnitude;
            if (magnitude != 0.0F) {
                Double multi = 1.0F / magnitude;
                this.x = (Single)(this.x * multi);
                this.y = (Single)(this.y * multi);
            }
        }

        public Single Dot(Vector2F value) {
            Single result;
            DotRef(ref this, ref value, out result);
            return result;
        }

        public Single Cross(Vector2F value) {
            Single result;
            CrossRef(ref this, ref value, out result);
            return result;
        }

        /// <summary>
        /// Replaces each component with its absolute value, in place.
        /// </summary>
        public void Abs() {
            this.x = Math.Abs(this.x);
            this.y = Math.Abs(this.y);
        }
    }
}
