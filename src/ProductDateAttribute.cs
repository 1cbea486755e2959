using System;
using System.Globalization;

namespace CysaTor {
    /// <summary>
    /// Specifies the release date of a product.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ProductDateAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="ProductDateAttribute"/> class.
        /// </summary>
        /// <param name="dateSource">
        /// The release date, formatted as <c>yyyy-MM-dd</c>.
        /// </param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="dateSource"/> is a null reference.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="dateSource"/> is a zero-length string.
        /// </exception>
        public ProductDateAttribute(string dateSource) {
            // A null and an empty string raise different exception types.
            if (dateSource == null) {
                throw new ArgumentNullException("dateSource");
            }
            if (dateSource.Length == 0) {
                throw new ArgumentException(
                    "Value must be a non-empty string.",
                    "dateSource");
            }
            
            // Keep the default date if the text cannot be parsed.
            DateTime date;
            // Parsing uses the invariant culture, so the result does not depend on the user's
            // locale. With DateTimeStyles.None the parsed value has Kind Unspecified and a
            // midnight time.
            if (DateTime.TryParseExact(
                    dateSource,
                    "yyyy-MM-dd",
                    DateTimeFormatInfo.InvariantInfo,
                    DateTimeStyles.None,
                    out date)) {
                // On a parse failure no exception is thrown. Date stays default(DateTime), which
                // is DateTime.MinValue.
                Date = date;
            }
        }
        
        /// <summary>
        /// Gets the release date.
        /// </summary>
        public DateTime Date { get; private set; }
    }
}
