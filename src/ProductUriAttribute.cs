using System;

namespace CysaTor {
    /// <summary>
    /// Specifies the URI of a product.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class ProductUriAttribute : Attribute {
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="ProductUriAttribute"/> class.
        /// </summary>
        /// <param name="uriSource">The absolute URI of the product.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="uriSource"/> is a null reference.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="uriSource"/> is a zero-length string.
        /// </exception>
        public ProductUriAttribute(string uriSource) {
            // These checks throw from the attribute constructor, which runs when the attribute is
            // read through reflection, not at compile time.
            if (uriSource == null) {
                throw new ArgumentNullException("uriSource");
            }
            if (uriSource.Length == 0) {
                throw new ArgumentException(
                    "Value must be a non-empty string.",
                    "uriSource");
            }
            
            // Keep no URI if the text is not an absolute URI.
            Uri uri;
            // Relative or malformed text leaves Uri null rather than throwing.
            if (Uri.TryCreate(uriSource, UriKind.Absolute, out uri)) {
                Uri = uri;
            }
        }
        
        /// <summary>
        /// Gets the product URI.
        /// </summary>
        public Uri Uri { get; private set; }
    }
}
