/*
 * Implements a double-precision 2D vector supporting component arithmetic, dot and cross products,
 * component-wise min and max, normalization, and implicit widening to Vector3 with z set to zero.
 * The static helpers take their arguments by value and delegate to Ref variants that read ref
 * parameters and write an out result. Instance methods such as Normalize and Abs mutate the vector
 * in place, and their static counterparts apply them to a copy. Equality compares each component
 * exactly or within Double.Epsilon.
 */
using System;

namespace CysaTor.Geometry {
    public struct Vector2 : IEquatable<Vector2> {
        public static readonly Vector2 Zero = new Vector2();
        private Double x;
        private Double y;

        public Vector2(Double x, Double y) {
            this.x = x;
            this.y = y;
        }

        public Double X {
            get { return this.x; }
            set { this.x = value; }
        }

        public Double Y {
            get { return this.y; }
            set { this.y = value; }
        }

        /// <summary>
        /// Double.Epsilon is the smallest positive Double, so only components of zero or that
        /// smallest magnitude count as zero.
        /// </summary>
        public Boolean IsZero {
            get {
                return (Math.Abs(this.x) <= Double.Epsilon)
                    && (Math.Abs(this.y) <= Double.Epsilon);
            }
        }

        /// <summary>
        /// Magnitude is compared with 1 using the tolerance defined on Vector3; the 1.0F literal
        /// converts to exactly 1.0 as a Double.
        /// </summary>
        public Boolean IsUnit {
            get { return Math.Abs(this.Magnitude - 1.0F) <= Vector3.DoubleMachineEpsilon; }
        }

        public Double Magnitude {
            get { return Math.Sqrt(MagnitudeSquared); }
        }

        /// <summary>
        /// Dot product of the vector with itself; e.g. (3, 4) gives 25, so Magnitude is 5.
        /// </summary>
        public Double MagnitudeSquared {
            get {
                Double value;
                DotRef(ref this, ref this, out value);
                return value;
            }
        }

        /// <summary>
        /// The exact comparison runs first so that equal infinities match, because their difference
        /// would be NaN and fail the tolerance check. A component holding NaN never compares equal,
        /// not even to itself.
        /// </summary>
        public static Boolean operator ==(Vector2 lhs, Vector2 rhs) {
            return ((lhs.x == rhs.x) ||
                    (Math.Abs(lhs.x - rhs.x) <= Double.Epsilon))
                && ((lhs.y == rhs.y) ||
                    (Math.Abs(lhs.y - rhs.y) <= Double.Epsilon));
        }

        public static Boolean operator != (Vector2 lhs, Vector2 rhs) {
            return (lhs == rhs) == false;
        }

        public static Vector2 operator - (Vector2 value) {
            return new Vector2(-value.x, -value.y);
        }

        /// <summary>
        /// The scalar is added to both components.
        /// </summary>
        public static Vector2 operator + (Vector2 lhs, Double rhs) {
            return new Vector2(lhs.x + rhs, lhs.y + rhs);
        }

        public static Vector2 operator + (Vector2 lhs, Vector2 rhs) {
            return new Vector2(lhs.x + rhs.x, lhs.y + rhs.y);
        }

        public static Vector2 operator - (Vector2 lhs, Double rhs) {
            return new Vector2(lhs.x - rhs, lhs.y - rhs);
        }

        public static Vector2 operator - (Vector2 lhs, Vector2 rhs) {
            return new Vector2(lhs.x - rhs.x, lhs.y - rhs.y);
        }

        public static Vector2 operator * (Vector2 lhs, Double rhs) {
            return new Vector2(lhs.x * rhs, lhs.y * rhs);
        }

        /// <summary>
        /// No zero check: division follows IEEE rules and yields infinities or NaN.
        /// </summary>
        public static Vector2 operator / (Vector2 lhs, Double rhs) {
            return new Vector2(lhs.x / rhs, lhs.y / rhs);
        }

        public static implicit operator Vector3(Vector2 value) {
            return new Vector3(value.x, value.y, 0.0F);
        }

        public static Vector2 Negate(Vector2 value) {
            return -value;
        }

        public static Vector2 Add(Vector2 lhs, Double rhs) {
            return lhs + rhs;
        }

        public static Vector2 Add(Vector2 lhs, Vector2 rhs) {
            return lhs + rhs;
        }

        public static Vector2 Subtract(Vector2 lhs, Double rhs) {
            return lhs - rhs;
        }

        public static Vector2 Subtract(Vector2 lhs, Vector2 rhs) {
            return lhs - rhs;
        }

        public static Vector2 Multiply(Vector2 lhs, Double rhs) {
            return lhs * rhs;
        }

        public static Vector2 Divide(Vector2 lhs, Double rhs) {
            return lhs / rhs;
        }

        public static Vector3 ToVector3(Vector2 value) {
            return value;
        }

        public static Vector2 Normalize(Vector2 value) {
            value.Normalize();
            return value;
        }

        public static Double Dot(Vector2 lhs, Vector2 rhs) {
            Double value;
            DotRef(ref lhs, ref rhs, out value);
            return value;
        }

        public static void DotRef(ref Vector2 lhs, ref Vector2 rhs, out Double result) {
            result = lhs.x * rhs.x + lhs.y * rhs.y;
        }

        public static Double Cross(Vector2 lhs, Vector2 rhs) {
            Double value;
            CrossRef(ref lhs, ref rhs, out value);
            return value;
        }

        /// <summary>
        /// Z component of the 3D cross product; its sign gives the turn direction; e.g. (1, 0) with
        /// (0, 1) gives 1, and the reversed order gives -1.
        /// </summary>
        public static void CrossRef(ref Vector2 lhs, ref Vector2 rhs, out Double result) {
            result = lhs.x * rhs.y - lhs.y * rhs.x;
        }

        public static Vector2 Abs(Vector2 value) {
            value.Abs();
            return value;
        }

        public static Vector2 Min(Vector2 lhs, Vector2 rhs) {
            Vector2 result;
            MinRef(ref lhs, ref rhs, out result);
            return result;
        }

        /// <summary>
        /// Assigns each field of the out struct separately, taking the smaller component on each
        /// axis.
        /// </summary>
        public static void MinRef(ref Vector2 lhs, ref Vector2 rhs, out Vector2 result) {
            result.x = Math.Min(lhs.x, rhs.x);
            result.y = Math.Min(lhs.y, rhs.y);
        }

        public static Vector2 Max(Vector2 lhs, Vector2 rhs) {
            Vector2 result;
            MaxRef(ref lhs, ref rhs, out result);
            return result;
        }

        public static void MaxRef(ref Vector2 lhs, ref Vector2 rhs, out Vector2 result) {
            result.x = Math.Max(lhs.x, rhs.x);
            result.y = Math.Max(lhs.y, rhs.y);
        }

        public override Boolean Equals(Object obj) {
            return (obj is Vector2) && (((Vector2)obj) == this);
        }

        /// <summary>
        /// Sums the components, takes the remainder modulo Int32.MaxValue, and truncates the result
        /// to an integer; e.g. (1.5, 2.25) sums to 3.75 and hashes to 3.
        /// </summary>
        public override Int32 GetHashCode() {
            return ((Int32)((this.x + this.y) % Int32.MaxValue));
        }

        public override String ToString() {
            return String.Format(null, "{{{0}, {1}}}", x, y);
        }

        public Boolean Equals(Vector2 other) {
            return (other == this);
        }

        /// <summary>
        /// A zero-length vector is left unchanged rather than divided by zero; e.g. (3, 4) becomes
        /// (0.6, 0.8).
        /// </summary>
        public void Normalize() {
            Double magnitude = Magnitude;
            if (magnitude != 0.0F) {
                Double multi = 1.0F / magnitude;
                this.x *= multi;
                this.y *= multi;
            }
        }

        public Double Dot(Vector2 value) {
            Double result;
            DotRef(ref this, ref value, out result);
            return result;
        }

        public Double Cross(Vector2 value) {
            Double result;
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
