/*
 * Loads FileType definitions from XML. It finds the first filetype-document element anywhere in
 * the document, turns each of its filetype children into one FileType, and uses the results to
 * replace the contents of FileTypes. The XPath expressions are compiled once in the constructor
 * and reused on every load.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Xml;
using System.Xml.XPath;

using CysaTor.Text;

namespace CysaTor.IO {
	public class FileTypeReader {
		private IDictionary<string, XPathExpression> xpaths;


		public FileTypeReader() {
			xpaths = new Dictionary<string, XPathExpression>() {
				{ "/", XPathExpression.Compile("//filetype-document") },
				{ "@id", XPathExpression.Compile("@id") },
				{ "category", XPathExpression.Compile("category") },
				{ "extension", XPathExpression.Compile("extension") },
				{ "filetype", XPathExpression.Compile("filetype") },
				{ "name", XPathExpression.Compile("name") },
				{ "short-name", XPathExpression.Compile("short-name") }
			};
			FileTypes = new Collection<FileType>();
		}

		public Collection<FileType> FileTypes {
			get;
			private set;
		}

		public void Load(TextReader textReader) {
			if (textReader == null) {
				throw new ArgumentNullException("textReader");
			}
			FileTypes.Clear();

			// DTDs are allowed, but with XmlResolver set to null no external resource is fetched
			// during parsing.
			XmlReaderSettings settings = new XmlReaderSettings() {
				IgnoreComments = true, IgnoreProcessingInstructions = true, IgnoreWhitespace = true, ProhibitDtd = false, XmlResolver = null
			};
			using (XmlReader xmlReader = XmlReader.Create(textReader, settings)) {
				XPathDocument document = new XPathDocument(xmlReader);
				XPathNavigator navigator = document.CreateNavigator();
				// If there is no filetype-document element, the load ends with FileTypes empty.
				XPathNavigator filetypesNavigator = navigator.SelectSingleNode(xpaths["/"]);
				if (filetypesNavigator != null) {
					ReadRootInner(filetypesNavigator);
				}
			}
		}


		private void ReadRootInner(XPathNavigator navigator) {
			FileType fileType;
			foreach (object item in navigator.Select(xpaths["filetype"])) {
				fileType = ReadFileTypeInner((XPathNavigator)item);
				if (fileType != null) {
					FileTypes.Add(fileType);
				}
			}
		}

		/// <summary>
		/// The id comes from the id attribute and the names come from child elements. Each category
		/// and extension element adds one item, in document order, and empty ones are skipped. The
		/// extension's format is not checked here.
		/// </summary>
		private FileType ReadFileTypeInner(XPathNavigator navigator) {
			FileType fileType = new FileType();
			fileType.Id = XmlHelper.ReadString(navigator, xpaths["@id"]);
			fileType.Name = XmlHelper.ReadString(navigator, xpaths["name"]);
			fileType.ShortName = XmlHelper.ReadString(navigator, xpaths["short-name"]);
			string text;
			foreach (object item in navigator.Select(xpaths["category"])) {
				text = ((XPathNavigator)item).Value;
				if (String.IsNullOrEmpty(text) == false) {
					fileType.Categories.Add(text);
				}
			}
			foreach (object item in navigator.Select(xpaths["extension"])) {
				text = ((XPathNavigator)item).Value;
				if (String.IsNullOrEmpty(text) == false) {
					fileType.Extensions.Add(text);
				}
			}
			return fileType;
		}
	}
}
