using System;

namespace CysaTor
{
    /// <summary>
    /// Provides methods to convert units of measurement.
    /// </summary>
    public static class UnitConverter
    {
        /// <summary>
        /// An inch is exactly 25.4 mm, so 2 inches give 50.8 mm and 50.8 mm gives back 2 inches.
        /// </summary>
        const double MillimetersPerInch = 25.4;
        /// <summary>
        /// 72 points per inch, so 1.5 inches give 108 points and 36 points give 0.5 inch.
        /// </summary>
        const double PointsPerInch = 72;
        /// <summary>
        /// 12 points per pica, so 6 picas give 72 points, which is one inch.
        /// </summary>
        const double PointsPerPica = 12;

        /// <summary>
        /// Converts the value for inch to that for millimeter.
        /// </summary>
        /// <param name="value">The value for inch.</param>
        /// <returns>The converted value for millimeter.</returns>
        public static double InchesToMillimeters(double value)
        {
            return value * MillimetersPerInch;
        }

        /// <summary>
        /// Converts the value for inch to that for  point.
        /// </summary>
        /// <param name="value">The value for inch.</param>
        /// <returns>The converted value for point.</returns>
        public static double InchesToPoints(double value)
        {
            return value * PointsPerInch;
        }

        /// <summary>
        /// Converts the value for inch to that for pixel.
        /// </summary>
        /// <param name="value">The value for inch.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for pixel.</returns>
        public static double InchesToPixels(double value, double dotsPerInch)
        {
            // A zero or negative density is rejected here, so every pixel conversion that routes
            // through this method fails fast instead of yielding zero or a negative size.
            if (dotsPerInch <= 0) throw new ArgumentOutOfRangeException("dotsPerInch");

            return value * dotsPerInch;
        }

        /// <summary>
        /// Converts the value for millimeter to that for inch.
        /// </summary>
        /// <param name="value">The value for millimeter.</param>
        /// <returns>The converted value for inch.</returns>
        public static double MillimetersToInches(double value)
        {
            return value / MillimetersPerInch;
        }

        /// <summary>
        /// Converts the value for millimeter to that for  pixel.
        /// </summary>
        /// <param name="value">The value for millimeter.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for pixel.</returns>
        public static double MillimetersToPixels(double value, double dotsPerInch)
        {
            // Goes through inches so the density check applies; 25.4 mm at 96 dpi gives 1 inch,
            // which gives 96 pixels.
            return InchesToPixels(MillimetersToInches(value), dotsPerInch);
        }

        /// <summary>
        /// Converts the value for point to that for inch.
        /// </summary>
        /// <param name="value">The value for point.</param>
        /// <returns>The converted value for inch.</returns>
        public static double PointsToInches(double value)
        {
            return value / PointsPerInch;
        }

        /// <summary>
        /// Converts the value for point to that for pica.
        /// </summary>
        /// <param name="value">The value for point.</param>
        /// <returns>The converted value for pica.</returns>
        public static double PointsToPicas(double value)
        {
            return value / PointsPerPica;
        }

        /// <summary>
        /// Converts the value for point to that for  pixel.
        /// </summary>
        /// <param name="value">The value for point.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for pixel.</returns>
        public static double PointsToPixels(double value, double dotsPerInch)
        {
            // 36 points at 96 dpi is 0.5 inch, which gives 48 pixels.
            return InchesToPixels(PointsToInches(value), dotsPerInch);
        }

        /// <summary>
        /// Converts the value for pica to that for point.
        /// </summary>
        /// <param name="value">The value for pica.</param>
        /// <returns>The converted value for point.</returns>
        public static double PicasToPoints(double value)
        {
            return value * PointsPerPica;
        }

        /// <summary>
        /// Converts the value for pica to that for  pixel.
        /// </summary>
        /// <param name="value">The value for pica.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for pixel.</returns>
        public static double PicasToPixels(double value, double dotsPerInch)
        {
            // Picas go to points first, so 6 picas at 96 dpi become 72 points, then 1 inch, then
            // 96 pixels.
            return PointsToPixels(PicasToPoints(value), dotsPerInch);
        }

        /// <summary>
        /// Converts the value for pixel to that for inch.
        /// </summary>
        /// <param name="value">The value for pixel.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for inch.</returns>
        public static double PixelsToInches(double value, double dotsPerInch)
        {
            // The same rule as InchesToPixels: the density must be positive, which also keeps the
            // division below from dividing by zero.
            if (dotsPerInch <= 0) throw new ArgumentOutOfRangeException("dotsPerInch");

            return value / dotsPerInch;
        }

        /// <summary>
        /// Converts the value for pixel to that for millimeter.
        /// </summary>
        /// <param name="value">The value for pixel.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for millimeter.</returns>
        public static double PixelsToMillimeters(double value, double dotsPerInch)
        {
            // 96 pixels at 96 dpi is 1 inch, which gives 25.4 mm.
            return InchesToMillimeters(PixelsToInches(value, dotsPerInch));
        }

        /// <summary>
        /// Converts the value for pixel to that for point.
        /// </summary>
        /// <param name="value">The value for pixel.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for point.</returns>
        public static double PixelsToPoints(double value, double dotsPerInch)
        {
            // 48 pixels at 96 dpi is 0.5 inch, which gives 36 points.
            return InchesToPoints(PixelsToInches(value, dotsPerInch));
        }

        /// <summary>
        /// Converts the value for pixel to that for pica.
        /// </summary>
        /// <param name="value">The value for pixel.</param>
        /// <param name="dotsPerInch">Specifes the dot density.</param>
        /// <returns>The converted value for pica.</returns>
        public static double PixelsToPicas(double value, double dotsPerInch)
        {
            // 96 pixels at 96 dpi is 72 points, which gives 6 picas.
            return PointsToPicas(PixelsToPoints(value, dotsPerInch));
        }
    }
}
