/*
 * Does integer layout arithmetic for rectangles and points. It builds a rectangle from two corner
 * points, centers or clamps a target rectangle's position inside bounds, scales an image size to
 * fit a container, and rounds coordinates to a grid. The methods are independent of each other and
 * take and return value types.
 */
using System;

namespace CysaTor. Geometry
{
    public static class GeometryHelper
    {
        public static Rectangle2I CreateBounds (Vector2I point1, Vector2I point2)
        {
            // Argument order does not matter, because Min and Max pick the corners from either
            // point.
            Vector2I min = Vector2I. Min (point1, point2);
            Vector2I max = Vector2I. Max (point1, point2);

            return Rectangle2I. FromVertices (min.X, min.Y, max.X, max.Y);
        }

        public static Vector2I GetCenterLocation (Rectangle2I target, Rectangle2I bounds)
        {
            Vector2I location = bounds.Location;

            // Only a positive difference shifts the location, so a target larger than the bounds
            // keeps the bounds' origin on that axis. For example, bounds at X 10 with width 100
            // and a target of width 40 give X = 10 + 30 = 40.
            int diffX = bounds. SizeX - target. SizeX;

            if (diffX > 0) {
                location.X += (diffX / 2);
            }

            int diffY = bounds. SizeY - target. SizeY;

            if (diffY > 0) {
                location.Y += (diffY / 2);
            }

            return location;
        }

        public static Vector2I GetSnappedLocation (Rectangle2I target, Rectangle2I bounds)
        {
            Vector2I location = bounds.Location;

            // newX is the largest X that still keeps the target inside the bounds. For example,
            // with bounds 0..100, a target of width 30 at X 90 is clamped to 70. When the target
            // does not fit, X stays at bounds.X1.
            int newX = bounds. X2 - target. SizeX;

            if (newX > bounds. X1) {
                location.X = MathHelper. Clamp (target. X1, bounds. X1, newX);
            }

            int newY = bounds. Y2 - target. SizeY;

            if (newY > bounds. Y1) {
                location.Y = MathHelper. Clamp (target. Y1, bounds. Y1, newY);
            }

            return location;
        }

        public static Vector2I GetThumbnailSize (Vector2I imageSize, Vector2I containerSize)
        {
            if (imageSize.X == 0)
                throw new ArgumentOutOfRangeException ("imageSize");
            if (imageSize.Y == 0)
                throw new ArgumentOutOfRangeException ("imageSize");
            if (containerSize.X == 0)
                throw new ArgumentOutOfRangeException ("containerSize");
            if (containerSize.Y == 0)
                throw new ArgumentOutOfRangeException ("containerSize");

            // An image that already fits is returned unchanged, so a thumbnail is never larger
            // than its source.
            if ((imageSize.X <= containerSize.X) &&
                (imageSize.Y <= containerSize.Y)) {
                return imageSize;
            }

            bool isH = false;

            // A square container fits the image's longer side; otherwise the side whose scale
            // keeps the whole image inside the container is filled.
            if (containerSize.X == containerSize.Y) {
                isH = (Math. Max (imageSize.X, imageSize.Y) == imageSize.X);
            } else {
                // Cross-multiplying in long compares the two aspect ratios without overflow. For
                // example, an image of 300x100 in a 200x100 container gives 30000 >= 20000, so the
                // width fills the container and the height is round(200 / 3) = 67.
                isH = ((long)imageSize.X * containerSize.Y >= (long)imageSize.Y * containerSize.X);
            }

            double ratio = (double)imageSize.X / (double)imageSize.Y;

            Vector2I size = Vector2I.Zero;

            if (isH) {
                size.X = containerSize.X;
                size.Y = (int)Math. Round (containerSize.X / ratio);
            } else {
                size.X = (int)Math. Round (containerSize.Y * ratio);
                size.Y = containerSize.Y;
            }

            return size;
        }

        public static int Snap (int value, int gridSize)
        {
            if (gridSize <= 0)
                throw new ArgumentOutOfRangeException ("gridSize");

            // Adding half the grid rounds to the nearest multiple: with grid 10, 14 becomes 10 and
            // 15 becomes 20. Integer division truncates toward zero, so -6 becomes 0.
            return ((value + (gridSize / 2)) / gridSize * gridSize);
        }

        public static Vector2I Snap (Vector2I point, Vector2I gridSize)
        {
            point.X = Snap (point.X, gridSize.X);
            point.Y = Snap (point.Y, gridSize.Y);

            return point;
        }
    }
}
