/*
 * Keeps a flat set of string keys and values and stores them as XML. Each entry element has a key
 * attribute and holds the value as its text, and all entries sit inside a root profile element.
 * Read clears the entries and loads each entry element through SetValue, and Write outputs the
 * entries sorted by key. Keys must be non-empty and are compared ordinally and case-sensitively,
 * and an unknown key reads as an empty string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace CysaTor.IO.Profile {
	public class XmlProfile : IProfile {
		private Dictionary<string, string> entries;
		private Dictionary<string, XPathExpression> xpaths;

		public XmlProfile() {
			entries = new Dictionary<string, string>();
			xpaths = new Dictionary<string, XPathExpression>();
			xpaths.Add("profile", XPathExpression.Compile("/profile"));
			xpaths.Add("entry", XPathExpression.Compile("entry"));
			xpaths.Add("@key", XPathExpression.Compile("@key"));
		}

		public string this[string key] {
			get { return GetValue(key); }
			set { SetValue(key, value); }
		}

		public string GetValue(string key) {
			if (key == null) {
				throw new ArgumentNullException("key");
			}
			if (key.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "key");
			}
			string value;
			if (entries.TryGetValue(key, out value)) {
				return value;
			}
			return String.Empty;
		}

		public void SetValue(string key, string value) {
			if (key == null) {
				throw new ArgumentNullException("key");
			}
			if (key.Length == 0) {
				throw new ArgumentException("Value must be a non-empty string.", "key");
			}
			if (entries.ContainsKey(key)) {
				entries[key] = value;
			}
			else {
				entries.Add(key, value);
			}
		}

		public void Read(TextReader sourceReader) {
			if (sourceReader == null) {
				throw new ArgumentNullException("sourceReader");
			}
			entries.Clear();
			XmlReaderSettings settings = new XmlReaderSettings() {
				IgnoreComments = true, IgnoreProcessingInstructions = true, IgnoreWhitespace = true, ProhibitDtd = false, XmlResolver = null
			};
			// A missing root profile element and malformed XML both surface as ProfileException.
			// In either case nothing is loaded, because the entries were already cleared and
			// parsing finishes before any entry is read.
			using (XmlReader xmlReader = XmlReader.Create(sourceReader, settings)) {
				try {
					XPathDocument document = new XPathDocument(xmlReader);
					XPathNavigator navigator = document.CreateNavigator();
					XPathNavigator profileNavigator = navigator.SelectSingleNode(xpaths["profile"]);
					if (profileNavigator == null) {
						throw new ProfileException("Unknown XML document.");
					}
					ReadProfileInner(profileNavigator);
				}
				catch (XmlException ex) {
					throw new ProfileException(ex.Message, ex);
				}
			}
		}

		public void Write(TextWriter outputWriter) {
			if (outputWriter == null) {
				throw new ArgumentNullException("outputWriter");
			}
			XmlWriterSettings settings = new XmlWriterSettings() {
				Indent = true, IndentChars = "\t"
			};
			// Disposing the XmlWriter flushes the document into outputWriter. outputWriter itself
			// stays open, because CloseOutput defaults to false.
			using (XmlWriter xmlWriter = XmlWriter.Create(outputWriter, settings)) {
				xmlWriter.WriteStartDocument();
				WriteProfile(xmlWriter);
				xmlWriter.WriteEndDocument();
			}
		}


		private static void WriteEntry(XmlWriter writer, string key, string value) {
			writer.WriteStartElement("entry");
			writer.WriteAttributeString("key", key);
			writer.WriteString(value);
			writer.WriteEndElement();
		}

		private void ReadProfileInner(XPathNavigator navigator) {
			foreach (object item in navigator.Select(xpaths["entry"])) {
				ReadEntryInner((XPathNavigator)item);
			}
		}

		/// <summary>
		/// Entries with no key attribute, or with an empty key, are skipped. When a key repeats,
		/// the last value wins, and the value is the element's full text content.
		/// </summary>
		private void ReadEntryInner(XPathNavigator navigator) {
			string key = null;
			XPathNavigator keyNavigator = navigator.SelectSingleNode(xpaths["@key"]);
			if (keyNavigator != null) {
				key = keyNavigator.Value;
			}
			if (String.IsNullOrEmpty(key) == false) {
				SetValue(key, navigator.Value);
			}
		}

		private void WriteProfile(XmlWriter writer) {
			writer.WriteStartElement("profile");
			string[] keys = new string[entries.Keys.Count];
			entries.Keys.CopyTo(keys, 0);
			// Sorting makes the output order independent of the dictionary's internal order.
			// Array.Sort on strings uses the current culture's comparison.
			Array.Sort(keys);
			foreach (string key in keys) {
				WriteEntry(writer, key, entries[key]);
			}
			writer.WriteEndElement();
		}
	}
}
