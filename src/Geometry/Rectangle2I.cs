/*
 * Implements an axis-aligned integer rectangle, stored as a location corner plus a size. Every
 * constructor and every size setter clamps negative size components to zero. The far edges X2 and
 * Y2 are derived from location plus size. Point containment, rectangle containment, overlap tests,
 * intersection and union all work through those edges. Intersection and union compute new corner
 * coordinates and write them back through SetVertices, which turns them into a clamped size. The
 * static helpers receive the struct by value, mutate that copy and return it, so the caller's
 * rectangle is left unchanged.
 */
using System;

namespace CysaTor.Geometry {
    public struct Rectangle2I : IEquatable<Rectangle2I> {
        /// <summary>
        /// Default struct value: location and size are both zero, so IsZero and IsEmpty are both
        /// true.
        /// </summary>
        public static readonly Rectangle2I Zero = new Rectangle2I();
        private Vector2I location;
        private Vector2I size;

        public Rectangle2I(Int32 sizeX, Int32 sizeY) {
            ClampSizeValue(ref sizeX);
            ClampSizeValue(ref sizeY);
            this.location = Vector2I.Zero;
            this.size = new Vector2I(sizeX, sizeY);
        }

        public Rectangle2I(Vector2I size) {
            ClampSize(ref size);
            this.location = Vector2I.Zero;
            this.size = size;
        }

        public Rectangle2I(Int32 locationX, Int32 locationY, Int32 sizeX, Int32 sizeY) {
            ClampSizeValue(ref sizeX);
            ClampSizeValue(ref sizeY);
            this.location = new Vector2I(locationX, locationY);
            this.size = new Vector2I(sizeX, sizeY);
        }

        public Rectangle2I(Int32 locationX, Int32 locationY, Vector2I size) {
            ClampSize(ref size);
            this.location = new Vector2I(locationX, locationY);
            this.size = size;
        }

        public Rectangle2I(Vector2I location, Int32 sizeX, Int32 sizeY) {
            ClampSizeValue(ref sizeX);
            ClampSizeValue(ref sizeY);
            this.location = location;
            this.size = new Vector2I(sizeX, sizeY);
        }

        public Rectangle2I(Vector2I location, Vector2I size) {
            ClampSize(ref size);
            this.location = location;
            this.size = size;
        }

        /// <summary>
        /// Writing X1 moves the rectangle rather than resizing it: size is kept, so X2 shifts by
        /// the same amount.
        /// </summary>
        public Int32 X1 {
            get { return this.location.X; }
            set { this.location.X = value; }
        }

        public Int32 Y1 {
            get { return this.location.Y; }
            set { this.location.Y = value; }
        }

        /// <summary>
        /// Exclusive right edge, location plus width; e.g. location 3 with width 4 gives 7. A width
        /// of zero or less yields the left edge itself, so the rectangle has no horizontal extent.
        /// </summary>
        public Int32 X2 {
            get {
                if (this.size.X <= 0) {
                    return this.location.X;
                }
                return this.location.X + this.size.X;
            }
        }

        public Int32 Y2 {
            get {
                if (this.size.Y <= 0) {
                    return this.location.Y;
                }
                return this.location.Y + this.size.Y;
            }
        }

        public Vector2I Location {
            get { return this.location; }
            set { this.location = value; }
        }

        public Vector2I Size {
            get { return this.size; }
            set {
                ClampSize(ref value);
                this.size = value;
            }
        }

        public Int32 SizeX {
            get { return this.size.X; }
            set {
                ClampSizeValue(ref value);
                this.size.X = value;
            }
        }

        public Int32 SizeY {
            get { return this.size.Y; }
            set {
                ClampSizeValue(ref value);
                this.size.Y = value;
            }
        }

        public Boolean IsZero {
            get { return this.location.IsZero && this.size.IsZero; }
        }

        /// <summary>
        /// A rectangle can be empty while still having a non-zero location, whereas IsZero also
        /// requires the location to be zero.
        /// </summary>
        public Boolean IsEmpty {
            get { return (this.size.X == 0) || (this.size.Y == 0); }
        }

        public static Boolean operator ==(Rectangle2I lhs, Rectangle2I rhs) {
            return ((lhs.location == rhs.location) && (lhs.size == rhs.size));
        }

        public static Boolean operator !=(Rectangle2I lhs, Rectangle2I rhs) {
            return (lhs == rhs) == false;
        }

        /// <summary>
        /// SetVertices does not swap reversed corners; e.g. (2, 3, 5, 1) gives location (2, 3) and
        /// size (3, 0), because 1 - 3 = -2 is clamped to zero.
        /// </summary>
        public static Rectangle2I FromVertices(Int32 x1, Int32 y1, Int32 x2, Int32 y2) {
            Rectangle2I value = Rectangle2I.Zero;
            value.SetVertices(x1, y1, x2, y2);
            return value;
        }

        /// <summary>
        /// value1 is a by-value copy, so intersecting it in place does not affect the caller;
        /// disjoint inputs yield Zero.
        /// </summary>
        public static Rectangle2I CreateIntersection(Rectangle2I value1, Rectangle2I value2) {
            value1.IntersectRef(ref value2);
            return value1;
        }

        public static Rectangle2I CreateUnion(Rectangle2I value1, Rectangle2I value2) {
            value1.UnionRef(ref value2);
            return value1;
        }

        public static Rectangle2I Resize(Rectangle2I source, Int32 delta) {
            source.Resize(delta);
            return source;
        }

        public override Boolean Equals(Object obj) {
            return (obj is Rectangle2I) && (((Rectangle2I)obj) == this);
        }

        /// <summary>
        /// Combines the two Vector2I hashes with XOR; equal rectangles compare the same two fields,
        /// so they always hash alike.
        /// </summary>
        public override Int32 GetHashCode() {
            return (this.location.GetHashCode() ^ this.size.GetHashCode());
        }

        public override String ToString() {
            return String.Format(null, "{{{0}, {1}, {2}, {3}}}", location.X, location.Y, size.X, size.Y);
        }

        public Boolean Equals(Rectangle2I other) {
            return (other == this);
        }

        public Boolean Contains(Vector2I value) {
            return ContainsRef(ref value);
        }

        /// <summary>
        /// Half-open test: the near edges are inclusive and the far edges exclusive; e.g. rectangle
        /// (0, 0, 4, 4) contains (3, 3) but not (4, 0). An empty rectangle contains no point.
        /// </summary>
        public Boolean ContainsRef(ref Vector2I value) {
            return ((this.location.X <= value.X) &&
                    (this.location.Y <= value.Y) &&
                    (value.X < X2) && (value.Y < Y2));
        }

        public Boolean Contains(Rectangle2I value) {
            return ContainsRef(ref value);
        }

        /// <summary>
        /// Both far edges are compared inclusively, so a rectangle contains itself and any
        /// equal-sized rectangle at the same location.
        /// </summary>
        public Boolean ContainsRef(ref Rectangle2I value) {
            return ((this.location.X <= value.location.X) &&
                    (this.location.Y <= value.location.Y) &&
                    (value.X2 <= this.X2) &&
                    (value.Y2 <= this.Y2));
        }

        public Boolean Intersects(Rectangle2I value) {
            return IntersectsRef(ref value);
        }

        /// <summary>
        /// Strict comparisons mean rectangles that only share an edge do not intersect; e.g. (0, 0,
        /// 2, 2) and (2, 0, 2, 2) fail on 2 &lt; 2.
        /// </summary>
        public Boolean IntersectsRef(ref Rectangle2I value) {
            return ((this.location.X < value.X2) &&
                    (value.location.X < this.X2) &&
                    (this.location.Y < value.Y2) &&
                    (value.location.Y < this.Y2));
        }

        public void Intersect(Rectangle2I value) {
            IntersectRef(ref value);
        }

        /// <summary>
        /// On overlap the result spans the larger near edges to the smaller far edges; e.g. (0, 0,
        /// 4, 4) with (2, 1, 4, 4) gives location (2, 1) and far corner (4, 4), hence size (2, 3).
        /// </summary>
        public void IntersectRef(ref Rectangle2I value) {
            if (IntersectsRef(ref value)) {
                SetVertices(Math.Max(this.location.X, value.location.X),
                            Math.Max(this.location.Y, value.location.Y),
                            Math.Min(this.X2, value.X2),
                            Math.Min(this.Y2, value.Y2));
            }
            else {
                // With no overlap the whole rectangle, location included, is reset to the Zero
                // value rather than keeping this location with a zero size.
                this.location.X = 0;
                this.location.Y = 0;
                this.size.X = 0;
                this.size.Y = 0;
            }
        }

        public void Union(Rectangle2I value) {
            UnionRef(ref value);
        }

        /// <summary>
        /// Bounding box of both rectangles, with empty ones included by their location; e.g. (0, 0,
        /// 2, 2) and (5, 5, 1, 1) give (0, 0, 6, 6).
        /// </summary>
        public void UnionRef(ref Rectangle2I value) {
            SetVertices(Math.Min(this.location.X, value.location.X),
                        Math.Min(this.location.Y, value.location.Y),
                        Math.Max(this.X2, value.X2),
                        Math.Max(this.Y2, value.Y2));
        }

        /// <summary>
        /// Grows outward by delta on each side, and a negative delta shrinks; e.g. (2, 2, 3, 3)
        /// with delta 1 becomes (1, 1, 5, 5). Size is not clamped here, and X2 and Y2 treat a
        /// resulting non-positive size as zero extent.
        /// </summary>
        public void Resize(Int32 delta) {
            this.location.X -= delta;
            this.location.Y -= delta;
            this.size.X += (delta * 2);
            this.size.Y += (delta * 2);
        }

        /// <summary>
        /// Shared by the constructors and setters to keep the non-negative size rule.
        /// </summary>
        private static void ClampSizeValue(ref Int32 value) {
            if (value < 0) {
                value = 0;
            }
        }

        private static void ClampSize(ref Vector2I value) {
            if (value.X < 0) {
                value.X = 0;
            }
            if (value.Y < 0) {
                value.Y = 0;
            }
        }

        /// <summary>
        /// Converts two corners into location plus size. The first corner always becomes the
        /// location, even when the second lies before it, in which case that axis gets size zero.
        /// </summary>
        private void SetVertices(Int32 x1, Int32 y1, Int32 x2, Int32 y2) {
            Int32 sizeX = x2 - x1;
            Int32 sizeY = y2 - y1;
            ClampSizeValue(ref sizeX);
            ClampSizeValue(ref sizeY);
            this.location.X = x1;
            this.location.Y = y1;
            this.size.X = sizeX;
            this.size.Y = sizeY;
        }
    }
}
