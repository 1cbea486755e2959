using System;
using System.Xml;
using System.Xml.XPath;
using CysaTor.Collections;

namespace CysaTor.Text {
    /// <summary>
    /// A helper class for reading and writing XML.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// The id path.
        /// </summary>
        private static XPathExpression idPath = XPathExpression.Compile("@id");

        /// <summary>
        /// The refid path.
        /// </summary>
        private static XPathExpression refidPath = XPathExpression.Compile("@refid");

        /// <summary>
        /// Reads the specified string at XPath expression indicated by the current
        /// navigator .
        /// </summary>
        /// <param name="navigator">The navigator.</param>
        /// <param name="xpath">The XPath to the element.</param>
        /// <returns>A string at the specified <paramref name="xpath"/>.</returns>
        /// <exception cref="ArgumentNullException">navigator is a null reference.</exception>
        /// <exception cref="ArgumentNullException">xpath is a null reference.</exception>
        public static string ReadString(XPathNavigator navigator, XPathExpression xpath) {
            if (navigator == null) {
                throw new ArgumentNullException("navigator");
            }
            if (xpath == null) {
                throw new ArgumentNullException("xpath");
            }

            var selection = navigator.SelectSingleNode(xpath);
            // A missing node gives "" rather than null, so a missing node and an empty one read
            // the same.
            return selection != null ? selection.Value : String.Empty;
        }

        /// <summary>
        /// Reads an attribute from the identifier attribute of node indicated by the current
        /// navigator.
        /// </summary>
        /// <param name="navigator">The navigator.</param>
        /// <returns>An identifer from the id attribute of the node indicated by the
        /// specified <paramref name="navigator"/>.</returns>
        /// <exception cref="ArgumentNullException">navigator is a null reference.</exception>
        public static long ReadIdAttribute(XPathNavigator navigator) {
            if (navigator == null) {
                throw new ArgumentNullException("navigator");
            }
            // idPath and refidPath are compiled once and select the attribute on the navigator's
            // current node.
            return IdHelper.DecodeId(ReadString(navigator, idPath));
        }

        /// <summary>
        /// Reads the reference id from the refid attribute of the specified <paramref name="navigator"/>.
        /// </summary>
        /// <param name="navigator">The navigator.</param>
        /// <returns>An identifer from the ref id attribute of the node indicated by the
        /// specified <paramref name="navigator"/>.</returns>
        /// <exception cref="ArgumentNullException">navigator is a null reference.</exception>
        public static long ReadRefIdAttribute(XPathNavigator navigator) {
            if (navigator == null) {
                throw new ArgumentNullException("navigator");
            }
            return IdHelper.DecodeId(ReadString(navigator, refidPath));
        }

        /// <summary>
        /// Reads the reference id from the refid attribute of the specified <paramref name="navigator"/> and
        /// from the XPath relative to <paramref name="navigator"/>.
        /// </summary>
        /// <param name="navigator">The navigator.</param>
        /// <param name="xpath">The XPath element to look at.</param>
        /// <returns>An identifer from the ref id attribute of the node indicated by the
        /// XPath expression.</returns>
        /// <exception cref="ArgumentNullException">navigator is a null reference.</exception>
        /// <exception cref="ArgumentNullException">xpath is a null reference.</exception>
        public static long ReadRefId(XPathNavigator navigator, XPathExpression xpath) {
            if (navigator == null) {
                throw new ArgumentNullException("navigator");
            }
            if (xpath == null) {
                throw new ArgumentNullException("xpath");
            }

            var selection = navigator.SelectSingleNode(xpath);
            // The refid is read from the node the xpath selects, not from the navigator's own
            // node. No match gives 0, the same value WriteRefId treats as no reference.
            return selection != null ? ReadRefIdAttribute(selection) : 0L;
        }

        /// <summary>
        /// Writes the specified string using the specified <paramref name="writer"/> to
        /// the element with the specified name .
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="value">The value.</param>
        /// <exception cref="ArgumentNullException">writer is a null reference.</exception>
        public static void WriteString(XmlWriter writer, string localName, string value) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            // Null and empty values write no element at all, so ReadString returns "" for both
            // when reading back.
            if (!String.IsNullOrEmpty(value)) {
                // Characters XML cannot hold are replaced with a space, so the writer does not
                // throw on them.
                writer.WriteElementString(localName, XmlTextHelper.ReplaceIllegalXmlChars(value, " "));
            }
        }

        /// <summary>
        /// Writes the specified identifier using the specified <paramref name="writer"/>
        /// to to an id attribute.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <returns>An XML attribute to the specified <paramref name="writer"/> as
        /// an identifier.</returns>
        /// <exception cref="ArgumentNullException">writer is a null reference.</exception>
        public static void WriteIdAttribute(XmlWriter writer, long value) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            // Zero means no identifier, and no attribute is written. Attributes must be written
            // while an element's start tag is still open.
            if (value != 0L) {
                writer.WriteAttributeString("id", IdHelper.EncodeId(value));
            }
        }

        /// <summary>
        /// Writes the specified identifier using the specified <paramref name="writer"/>
        /// to a refid attribute.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="value">The value.</param>
        /// <returns>An XML attribute to the specified <paramref name="writer"/> as
        /// an identifier.</returns>
        /// <exception cref="ArgumentNullException">writer is a null reference.</exception>
        public static void WriteRefIdAttribute(XmlWriter writer, long value) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (value != 0L) {
                writer.WriteAttributeString("refid", IdHelper.EncodeId(value));
            }
        }

        /// <summary>
        /// Writes the specified value to an element with the name <paramref name="localName"/>
        /// into the given <paramref name="writer"/>.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="localName">The local name.</param>
        /// <param name="value">The value to write.</param>
        /// <returns>An XML attribute to the specified <paramref name="writer"/> as
        /// an identifier.</returns>
        /// <exception cref="ArgumentNullException">writer is a null reference.</exception>
        public static void WriteRefId(XmlWriter writer, string localName, long value) {
            if (writer == null) {
                throw new ArgumentNullException("writer");
            }
            if (value != 0L) {
                // The element is written only for a non-zero value, so ReadRefId finds no node for
                // zero and returns 0.
                writer.WriteStartElement(localName);
                WriteRefIdAttribute(writer, value);
                writer.WriteEndElement();
            }
        }
    }
}
