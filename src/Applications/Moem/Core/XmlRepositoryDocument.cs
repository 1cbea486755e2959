/*
 * Reads and writes the repository as one XML document whose root element is moem-document, with
 * repository, content, entry, node and page records as its direct children. Load clears the
 * instance, parses the reader into an XPathDocument and has ReadRootInner turn each child element
 * into a model object through the matching Read*Inner method, using the shared compiled xpaths
 * table. Save goes the other way through WriteRoot and the Write* methods, in the same element
 * order. Records refer to each other only by id, and those ids are kept as numbers rather than
 * resolved to objects. Default values such as 0, false, a zero vector or the default style are
 * left out on write and restored as defaults on read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Text;

namespace CysaTor.Applications.Moem.Core
{
	/// <summary>Loads and saves a repository document in XML format.</summary>
	/// <remarks>This implements version 2 of the XML repository document.</remarks>
	public class XmlRepositoryDocument : IRepositoryDocument
	{
		/// <summary>Initializes a new instance of the <see cref="XmlRepositoryDocument" /> class.</summary>
		public XmlRepositoryDocument()
		{
			// The lists are created once here and only cleared by Load, never replaced, so callers
			// may hold on to the list instances and the properties are never null.
			this.Contents = new List<Content>();
			this.Entries = new List<Entry>();
			this.Nodes = new List<INode>();
			this.Pages = new List<Page>();
		}

		/// <summary>Gets or sets the repository.</summary>
		public RepositoryEntry RepositoryEntry { get; set; }

		/// <summary>Gets the contents.</summary>
		public IList<Content> Contents { get; private set; }

		/// <summary>Gets the entries.</summary>
		public IList<Entry> Entries { get; private set; }

		/// <summary>Gets the nodes.</summary>
		public IList<INode> Nodes { get; private set; }

		/// <summary>Gets the pages.</summary>
		public IList<Page> Pages { get; private set; }

		/// <summary>Loads the XML document from the specified source.</summary>
		/// <param name="sourceReader">The <see cref="TextReader" /> to read the contents from.</param>
		public void Load(TextReader sourceReader)
		{
			if (sourceReader == null)
			{
				throw new ArgumentNullException("sourceReader");
			}
			// Everything is reset before parsing so that a second Load on the same instance does
			// not mix records from two documents.
			this.RepositoryEntry = null;
			this.Contents.Clear();
			this.Entries.Clear();
			this.Nodes.Clear();
			this.Pages.Clear();
			XmlReaderSettings settings = new XmlReaderSettings();
			settings.IgnoreComments = true;
			settings.IgnoreProcessingInstructions = true;
			settings.IgnoreWhitespace = true;
			// DTDs are allowed, but with a null resolver no external entity or DTD file is fetched
			// while parsing.
			settings.ProhibitDtd = false;
			settings.XmlResolver = null;
			using (XmlReader reader = XmlReader.Create(sourceReader, settings))
			{
				try
				{
					XPathDocument document = new XPathDocument(reader);
					XPathNavigator navigator = document.CreateNavigator();
					// Only a moem-document root element is accepted; any other root means the
					// reader does not hold a repository document.
					XPathNavigator rootNavigator = navigator.SelectSingleNode(xpaths["/"]);
					if (rootNavigator == null)
					{
						throw new RepositoryDocumentException("Unknown XML document.");
					}
					this.ReadRootInner(rootNavigator);
				}
				catch (XmlException error)
				{
					// Parse errors are rethrown as RepositoryDocumentException with the original
					// error kept as the inner exception, so callers only need to catch one
					// exception type.
					throw new RepositoryDocumentException(error.Message, error);
				}
			}
		}

		/// <summary>Saves the XML document to the specified destination.</summary>
		/// <param name="outputWriter">The <see cref="TextWriter" /> to write the contents to.</param>
		public void Save(TextWriter outputWriter)
		{
			if (outputWriter == null)
			{
				throw new ArgumentNullException("outputWriter");
			}
			XmlWriterSettings settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.IndentChars = "\t";
			// The writer is disposed at the end, which flushes it; with default settings it does
			// not close outputWriter, so the caller still owns that writer.
			using (XmlWriter writer = XmlWriter.Create(outputWriter, settings))
			{
				writer.WriteStartDocument();
				this.WriteRoot(writer);
				writer.WriteEndDocument();
			}
		}

		private static string EncodeBoolean(bool value)
		{
			return Serializer.EncodeBoolean(value, SerializerBooleanFormat.Xml);
		}

		/// <summary>
		/// Returns an empty string for 0 instead of "0", so a zero version, counter or coordinate
		/// is written as an empty element. For example, 5 is encoded by Serializer.EncodeInt32,
		/// while 0 becomes "".
		/// </summary>
		private static string EncodeInt32(int value)
		{
			// 0 is assumed by default (and in some cases is used to indicate something special)
			if (value == 0)
			{
				return string.Empty;
			}
			return Serializer.EncodeInt32(value);
		}

		private static DateTime? ReadDateTime(XPathNavigator navigator, XPathExpression xpath)
		{
			return Serializer.DecodeDateTimeNullable(XmlHelper.ReadString(navigator, xpath));
		}

		private static DateTime? ReadCreationTime(XPathNavigator navigator)
		{
			return XmlRepositoryDocument.ReadDateTime(navigator, xpaths["time-created"]);
		}

		private static DateTime? ReadModificationTime(XPathNavigator navigator)
		{
			return XmlRepositoryDocument.ReadDateTime(navigator, xpaths["time-modified"]);
		}

		/// <summary>
		/// When the element is absent, the default vector is returned, which matches WriteVector
		/// leaving out a zero vector entirely.
		/// </summary>
		private static Vector2I ReadVector(XPathNavigator navigator, XPathExpression xpath)
		{
			XPathNavigator vectorNavigator = navigator.SelectSingleNode(xpath);
			if (vectorNavigator != null)
			{
				int x = Serializer.DecodeInt32(XmlHelper.ReadString(vectorNavigator, xpaths["x"]));
				int y = Serializer.DecodeInt32(XmlHelper.ReadString(vectorNavigator, xpaths["y"]));
				return new Vector2I(x, y);
			}
			return default(Vector2I);
		}

		private static RepositoryEntry ReadRepositoryEntryInner(XPathNavigator navigator)
		{
			// An id of 0 marks the record as unusable: null is returned and ReadRootInner drops
			// it. The same rule applies in every Read*Inner method.
			long id = XmlHelper.ReadIdAttribute(navigator);
			if (id == 0)
			{
				return null;
			}
			RepositoryEntry entry = new RepositoryEntry();
			entry.Id = id;
			entry.CreationTime = ReadCreationTime(navigator);
			entry.Name = XmlHelper.ReadString(navigator, xpaths["name"]);
			return entry;
		}

		private static Content ReadContentInner(XPathNavigator navigator)
		{
			long id = XmlHelper.ReadIdAttribute(navigator);
			if (id == 0)
			{
				return null;
			}
			Content content = new Content();
			content.Id = id;
			content.CreationTime = XmlRepositoryDocument.ReadCreationTime(navigator);
			content.Version = Serializer.DecodeInt32(XmlHelper.ReadString(navigator, xpaths["version"]));
			// Line endings in the body are converted to carriage return plus line feed on read.
			// WriteContent writes the body unchanged, so a loaded body does not always match the
			// stored text byte for byte.
			content.Body = LineHelper.ConvertEndOfLine(XmlHelper.ReadString(navigator, xpaths["body"]), EndOfLine.CarriageReturnAndLineFeed);
			content.ContainingEntryId = XmlHelper.ReadRefId(navigator, xpaths["ref-entry"]);
			return content;
		}

		private static Entry ReadEntryInner(XPathNavigator navigator)
		{
			long id = XmlHelper.ReadIdAttribute(navigator);
			if (id == 0)
			{
				return null;
			}
			Entry entry = new Entry();
			entry.Id = id;
			entry.CreationTime = XmlRepositoryDocument.ReadCreationTime(navigator);
			entry.ModificationTime = XmlRepositoryDocument.ReadModificationTime(navigator);
			entry.ReadOnly = Serializer.DecodeBoolean(XmlHelper.ReadString(navigator, xpaths["readonly"]));
			entry.LastContentVersion = Serializer.DecodeInt32(XmlHelper.ReadString(navigator, xpaths["last-content-version"]));
			// Inside an entry, each content child is a reference holding a refid, not a full
			// content record like the ones at the root. References with id 0 are skipped.
			foreach (object contentNavigatorObject in navigator.Select(xpaths["content"]))
			{
				XPathNavigator contentNavigator = (XPathNavigator)contentNavigatorObject;
				long contentId = XmlHelper.ReadRefIdAttribute(contentNavigator);
				if (contentId != 0)
				{
					entry.ContentIds.Add(contentId);
				}
			}
			foreach (object referencedNodeNavigatorObject in navigator.Select(xpaths["ref-node"]))
			{
				XPathNavigator referencedNodeNavigator = (XPathNavigator)referencedNodeNavigatorObject;
				long referencedNodeId = XmlHelper.ReadRefIdAttribute(referencedNodeNavigator);
				if (referencedNodeId != 0)
				{
					entry.ReferencedNodeIds.Add(referencedNodeId);
				}
			}
			return entry;
		}

		private static INode ReadNodeInner(XPathNavigator navigator)
		{
			long id = XmlHelper.ReadIdAttribute(navigator);
			if (id == 0)
			{
				return null;
			}
			INode node = null;
			// The type is decoded once and used twice: first to pick the concrete class, then,
			// after the shared fields are set, to fill the fields that belong only to that class.
			NodeType nodeType = Serializer.DecodeEnum<NodeType>(XmlHelper.ReadString(navigator, xpaths["type"]));
			switch (nodeType)
			{
			case NodeType.Entry:
				node = new EntryNode();
				break;
			}
			// Only NodeType.Entry produces a node, so a node element of any other type is dropped
			// during Load and will not be written on the next Save.
			if (node == null)
			{
				return null;
			}
			node.Id = id;
			node.Location = XmlRepositoryDocument.ReadVector(navigator, xpaths["location"]);
			node.ContainingPageId = XmlHelper.ReadRefId(navigator, xpaths["ref-page"]);
			switch (nodeType)
			{
			case NodeType.Entry:
				EntryNode entryNode = node as EntryNode;
				if (entryNode != null)
				{
					entryNode.EntryId = XmlHelper.ReadRefId(navigator, xpaths["entry"]);
					entryNode.ContentId = XmlHelper.ReadRefId(navigator, xpaths["content"]);
					// A missing or empty style element falls back to EntryNode.DefaultStyle. This
					// is the counterpart of WriteNode, which leaves the default style out.
					entryNode.Style = Serializer.DecodeEnumNullable<EntryNodeStyle>(XmlHelper.ReadString(navigator, xpaths["style"])) ?? EntryNode.DefaultStyle;
				}
				break;
			}
			return node;
		}

		private static Page ReadPageInner(XPathNavigator navigator)
		{
			long id = XmlHelper.ReadIdAttribute(navigator);
			if (id == 0)
			{
				return null;
			}
			Page page = new Page();
			page.Id = id;
			page.CreationTime = XmlRepositoryDocument.ReadCreationTime(navigator);
			page.ModificationTime = XmlRepositoryDocument.ReadModificationTime(navigator);
			// Readonly and pinned are only written when true, so an absent element has to decode
			// to false here for the value to survive a round trip.
			page.ReadOnly = Serializer.DecodeBoolean(XmlHelper.ReadString(navigator, xpaths["readonly"]));
			page.Name = XmlHelper.ReadString(navigator, xpaths["name"]);
			page.Pinned = Serializer.DecodeBoolean(XmlHelper.ReadString(navigator, xpaths["pinned"]));
			foreach (object nodeNavigatorObject in navigator.Select(xpaths["node"]))
			{
				XPathNavigator nodeNavigator = (XPathNavigator)nodeNavigatorObject;
				long nodeId = XmlHelper.ReadRefIdAttribute(nodeNavigator);
				if (nodeId != 0)
				{
					page.NodeIds.Add(nodeId);
				}
			}
			return page;
		}

		private static void WriteCreationTime(XmlWriter writer, DateTime? value)
		{
			XmlHelper.WriteString(writer, "time-created", Serializer.EncodeDateTimeUtc(value));
		}

		private static void WriteModificationTime(XmlWriter writer, DateTime? value)
		{
			XmlHelper.WriteString(writer, "time-modified", Serializer.EncodeDateTimeUtc(value));
		}

		private static void WriteVector(XmlWriter writer, string localName, Vector2I value)
		{
			// A zero vector writes no element at all. Otherwise each axis goes through
			// EncodeInt32, so (3, 0) writes x as "3" and y as an empty element.
			if (value.IsZero)
			{
				return;
			}
			writer.WriteStartElement(localName);
			XmlHelper.WriteString(writer, "x", EncodeInt32(value.X));
			XmlHelper.WriteString(writer, "y", EncodeInt32(value.Y));
			writer.WriteEndElement();
		}

		private static void WriteRepositoryEntry(XmlWriter writer, RepositoryEntry entry)
		{
			writer.WriteStartElement("repository");
			XmlHelper.WriteIdAttribute(writer, entry.Id);
			
			WriteCreationTime(writer, entry.CreationTime);
			XmlHelper.WriteString(writer, "name", entry.Name);
			
			writer.WriteEndElement();
		}

		private static void WriteContent(XmlWriter writer, Content content)
		{
			writer.WriteStartElement("content");
			XmlHelper.WriteIdAttribute(writer, content.Id);
			
			WriteCreationTime(writer, content.CreationTime);
			XmlHelper.WriteString(writer, "version", EncodeInt32(content.Version));
			XmlHelper.WriteString(writer, "body", content.Body);
			XmlHelper.WriteRefId(writer, "ref-entry", content.ContainingEntryId);
			
			writer.WriteEndElement();
		}

		private static void WriteEntry(XmlWriter writer, Entry entry)
		{
			writer.WriteStartElement("entry");
			XmlHelper.WriteIdAttribute(writer, entry.Id);
			
			WriteCreationTime(writer, entry.CreationTime);
			WriteModificationTime(writer, entry.ModificationTime);
			// The readonly flag is written only when set, which keeps the default false out of the
			// file.
			if (entry.ReadOnly)
			{
				XmlHelper.WriteString(writer, "readonly", EncodeBoolean(entry.ReadOnly));
			}
			XmlHelper.WriteString(writer, "last-content-version", EncodeInt32(entry.LastContentVersion));
			// Each content id becomes a content child carrying a reference; ReadEntryInner reads
			// these back from the refid.
			foreach (long contentId in entry.ContentIds)
			{
				XmlHelper.WriteRefId(writer, "content", contentId);
			}
			foreach (long referencedNodeId in entry.ReferencedNodeIds)
			{
				XmlHelper.WriteRefId(writer, "ref-node", referencedNodeId);
			}
			
			writer.WriteEndElement();
		}

		private static void WriteNode(XmlWriter writer, INode node)
		{
			writer.WriteStartElement("node");
			XmlHelper.WriteIdAttribute(writer, node.Id);
			
			XmlHelper.WriteString(writer, "type", Serializer.EncodeEnum(node.NodeType));
			WriteVector(writer, "location", node.Location);
			XmlHelper.WriteRefId(writer, "ref-page", node.ContainingPageId);
			switch (node.NodeType)
			{
			case NodeType.Entry:
				EntryNode entryNode = node as EntryNode;
				if (entryNode != null)
				{
					XmlHelper.WriteRefId(writer, "entry", entryNode.EntryId);
					XmlHelper.WriteRefId(writer, "content", entryNode.ContentId);
					// The style is left out both when it is Unknown and when it equals the
					// default, because the reader restores the default whenever the element is
					// missing.
					if (entryNode.Style != EntryNodeStyle.Unknown && entryNode.Style != EntryNode.DefaultStyle)
					{
						XmlHelper.WriteString(writer, "style", Serializer.EncodeEnum(entryNode.Style));
					}
				}
				break;
			}
			
			writer.WriteEndElement();
		}

		private static void WritePage(XmlWriter writer, Page page)
		{
			writer.WriteStartElement("page");
			XmlHelper.WriteIdAttribute(writer, page.Id);
			
			WriteCreationTime(writer, page.CreationTime);
			WriteModificationTime(writer, page.ModificationTime);
			if (page.ReadOnly)
			{
				XmlHelper.WriteString(writer, "readonly", EncodeBoolean(page.ReadOnly));
			}
			XmlHelper.WriteString(writer, "name", page.Name);
			if (page.Pinned)
			{
				XmlHelper.WriteString(writer, "pinned", EncodeBoolean(page.Pinned));
			}
			
			foreach (long nodeId in page.NodeIds)
			{
				XmlHelper.WriteRefId(writer, "node", nodeId);
			}
			
			writer.WriteEndElement();
		}

		/// <summary>
		/// Records are selected by relative paths from the root, so only direct children of
		/// moem-document are read. If more than one repository element has a nonzero id, the last
		/// one wins. The read order of contents, entries, nodes and pages does not affect results,
		/// because links between records stay as ids.
		/// </summary>
		private void ReadRootInner(XPathNavigator navigator)
		{
			foreach (object repositoryNavigatorObject in navigator.Select(xpaths["repository"]))
			{
				XPathNavigator repositoryNavigator = (XPathNavigator)repositoryNavigatorObject;
				RepositoryEntry repositoryEntry = XmlRepositoryDocument.ReadRepositoryEntryInner(repositoryNavigator);
				if (repositoryEntry != null)
				{
					// Overwrites any repository entry found earlier in the same document.
					this.RepositoryEntry = repositoryEntry;
				}
			}
			
			foreach (object contentNavigatorObject in navigator.Select(xpaths["content"]))
			{
				XPathNavigator contentNavigator = (XPathNavigator)contentNavigatorObject;
				Content content = XmlRepositoryDocument.ReadContentInner(contentNavigator);
				if (content != null)
				{
					this.Contents.Add(content);
				}
			}
			foreach (object entryNavigatorObject in navigator.Select(xpaths["entry"]))
			{
				XPathNavigator entryNavigator = (XPathNavigator)entryNavigatorObject;
				Entry entry = XmlRepositoryDocument.ReadEntryInner(entryNavigator);
				if (entry != null)
				{
					this.Entries.Add(entry);
				}
			}
			foreach (object nodeNavigatorObject in navigator.Select(xpaths["node"]))
			{
				XPathNavigator nodeNavigator = (XPathNavigator)nodeNavigatorObject;
				INode node = XmlRepositoryDocument.ReadNodeInner(nodeNavigator);
				if (node != null)
				{
					this.Nodes.Add(node);
				}
			}
			foreach (object pageNavigatorObject in navigator.Select(xpaths["page"]))
			{
				XPathNavigator pageNavigator = (XPathNavigator)pageNavigatorObject;
				Page page = XmlRepositoryDocument.ReadPageInner(pageNavigator);
				if (page != null)
				{
					this.Pages.Add(page);
				}
			}
		}

		private void WriteRoot(XmlWriter writer)
		{
			writer.WriteStartElement("moem-document");
			
			// Without a repository entry, no repository element is written at all, and the next
			// Load will leave RepositoryEntry null.
			if (this.RepositoryEntry != null)
			{
				WriteRepositoryEntry(writer, this.RepositoryEntry);
			}
			
			// Null items are filtered out of each list so that the Write* methods never receive
			// null. The element order matches the order ReadRootInner selects them in.
			foreach (Content content in CollectionHelper.FindAll(this.Contents, delegate (Content candidate) { return candidate != null; }))
			{
				WriteContent(writer, content);
			}
			foreach (Entry entry in CollectionHelper.FindAll(this.Entries, delegate (Entry candidate) { return candidate != null; }))
			{
				WriteEntry(writer, entry);
			}
			foreach (INode node in CollectionHelper.FindAll(this.Nodes, delegate (INode candidate) { return candidate != null; }))
			{
				WriteNode(writer, node);
			}
			foreach (Page page in CollectionHelper.FindAll(this.Pages, delegate (Page candidate) { return candidate != null; }))
			{
				WritePage(writer, page);
			}
			
			writer.WriteEndElement();
		}

		/// <summary>
		/// Expressions are compiled once and shared by all instances. Each key equals its XPath
		/// text. Asking for a key that is not listed throws KeyNotFoundException, so any new
		/// element name read by this class needs an entry here.
		/// </summary>
		static readonly IDictionary<string, XPathExpression> xpaths = new Dictionary<string, XPathExpression>
		{
			{ "/", XPathExpression.Compile("/moem-document") },
			{ "@id", XPathExpression.Compile("@id") },
			{ "@refid", XPathExpression.Compile("@refid") },
			{ "body", XPathExpression.Compile("body") },
			{ "category", XPathExpression.Compile("category") },
			{ "comment", XPathExpression.Compile("comment") },
			{ "content", XPathExpression.Compile("content") },
			{ "entry", XPathExpression.Compile("entry") },
			{ "label", XPathExpression.Compile("label") },
			{ "last-content-version", XPathExpression.Compile("last-content-version") },
			{ "link", XPathExpression.Compile("link") },
			{ "location", XPathExpression.Compile("location") },
			{ "name", XPathExpression.Compile("name") },
			{ "node", XPathExpression.Compile("node") },
			{ "page", XPathExpression.Compile("page") },
			{ "pinned", XPathExpression.Compile("pinned") },
			{ "readonly", XPathExpression.Compile("readonly") },
			{ "ref-entry", XPathExpression.Compile("ref-entry") },
			{ "ref-node", XPathExpression.Compile("ref-node") },
			{ "ref-page", XPathExpression.Compile("ref-page") },
			{ "repository", XPathExpression.Compile("repository") },
			{ "size", XPathExpression.Compile("size") },
			{ "source", XPathExpression.Compile("source") },
			{ "style", XPathExpression.Compile("style") },
			{ "tag", XPathExpression.Compile("tag") },
			{ "target", XPathExpression.Compile("target") },
			{ "time-created", XPathExpression.Compile("time-created") },
			{ "time-modified", XPathExpression.Compile("time-modified") },
			{ "title", XPathExpression.Compile("title") },
			{ "type", XPathExpression.Compile("type") },
			{ "version", XPathExpression.Compile("version") },
			{ "x", XPathExpression.Compile("x") },
			{ "y", XPathExpression.Compile("y") },
		};
	}
}
