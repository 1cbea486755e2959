/*
 * Static helpers that order nodes by position, build an indent-based tree from a flat list of
 * nodes, and export nodes as plain text or XML. CompareByLocation is the shared ordering:
 * CreateOutline, CreateNodeRuns and WriteBody sort with it before walking the nodes.
 * CreateNodeRuns and GetBlankLineCount search the tree that CreateOutline returns. The minimum and
 * maximum helpers feed OffsetLocations and WriteBody, which measure positions from the top-left of
 * a node set. Null entries in node sequences are filtered out before use, while null arguments
 * throw ArgumentNullException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Text;

namespace CysaTor.Applications.Moem.Core
{
	public static class NodeHelper
	{
		// NOTE: This sorts by line index then indent level.
		public static int CompareByLocation(INode node1, INode node2)
		{
			int result;

			// When CompareObjectReference reports that it decided the order from the references
			// alone, its result is returned as is; only otherwise are the locations compared.
			if (ComparisonHelper.CompareObjectReference(node1, node2, out result))
			{
				return result;
			}

			Vector2I location1 = node1.Location;
			Vector2I location2 = node2.Location;

			if (location1.Y < location2.Y)
			{
				return -1;
			}
			else if (location1.Y > location2.Y)
			{
				return +1;
			}

			if (location1.X < location2.X)
			{
				return -1;
			}
			else if (location1.X > location2.X)
			{
				return +1;
			}

			return 0;
		}

		/// <summary>
		/// Each node becomes a child of the nearest earlier node with a smaller indent, or of the
		/// returned root if there is none; the root's Data is null. Returns null when no non-null
		/// node remains.
		/// </summary>
		public static TreeNode<INode> CreateOutline(IEnumerable<INode> nodes)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			List<INode> nodeList = new List<INode>(
				CollectionHelper.FindAll(nodes, delegate (INode node) { return node != null; }));

			if (CollectionHelper.IsNullOrEmpty(nodeList))
			{
				return null;
			}

			nodeList.Sort(CompareByLocation);

			TreeNode<INode> root = new TreeNode<INode>();
			TreeNode<INode> lastNode = null;

			foreach (INode node in nodeList)
			{
				TreeNode<INode> item = new TreeNode<INode>()
				{
					Data = node
				};

				TreeNode<INode> parent = lastNode;

				// Climb from the previous node past every ancestor at the same or deeper indent.
				// For example, indents 0, 2, 4, 2 put B under A and C under B, then D climbs past
				// C (4) and B (2) and lands under A.
				while (parent != null && parent.Data != null && parent.Data.IndentLevel >= node.IndentLevel)
				{
					parent = parent.Parent;
				}

				(parent != null ? parent.Children : root.Children).Add(item);

				lastNode = item;
			}

			return root;
		}

		// NOTE: This only works for 'entry' nodes, otherwise returns 0.
		public static int GetTotalNodeCount(Repository repository, INode node)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			switch (node.NodeType)
			{
				case NodeType.Entry:
					EntryNode entryNode = node as EntryNode;

					if (entryNode != null)
					{
						// Returns 0 as well when no entry with this id is found.
						Entry entry = repository.FindEntity<Entry>(entryNode.EntryId);

						if (entry != null)
						{
							return entry.ReferencedNodeIds.Count;
						}
					}
					break;
			}

			return 0;
		}

		/// <summary>
		/// Keeps only the given nodes that are listed on the page and splits them into runs. After
		/// sorting, a node continues the current run only if it is the Next of the previous
		/// selected node in the page's outline; otherwise it starts a new run. Returns null if none
		/// of the nodes is on the page.
		/// </summary>
		public static IList<IList<INode>> CreateNodeRuns(Repository repository, Page page, IEnumerable<INode> nodes)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			if (page == null)
			{
				throw new ArgumentNullException("page");
			}

			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			List<INode> pageNodes = new List<INode>(
				repository.FindEntities<INode>(page.NodeIds));

			TreeNode<INode> outline = CreateOutline(pageNodes);

			List<INode> nodeList = new List<INode>(
				CollectionHelper.FindAll(nodes,
					delegate (INode node) { return node != null && page.NodeIds.Contains(node.Id); }));

			if (CollectionHelper.IsNullOrEmpty(nodeList))
			{
				return null;
			}

			nodeList.Sort(CompareByLocation);

			List<IList<INode>> runs = new List<IList<INode>>();

			List<INode> run = new List<INode>();

			run.Add(nodeList[0]);

			Predicate<INode> nodeMatchesSelection = null;

			for (int i = 1; i < nodeList.Count; i++)
			{
				INode node = nodeList[i];

				TreeNode<INode> outlineNode =
					(outline.Find(nodeMatchesSelection ?? (nodeMatchesSelection = delegate (INode item) { return item == nodeList[i - 1]; })));

				if (node == outlineNode.Next.Data)
				{
					run.Add(node);
				}
				else
				{
					runs.Add(run);

					run = new List<INode>();

					run.Add(node);
				}
			}

			runs.Add(run);

			return runs;
		}

		public static string ConvertToText(Repository repository, IEnumerable<INode> nodes)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			StringBuilder text = new StringBuilder();

			WriteBody(text, repository, nodes);

			return text.ToString();
		}

		public static string ConvertToXml(Repository repository, IEnumerable<INode> nodes)
		{
			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			// Create a list of all nodes to convert to XML.

			List<INode> nodeList = new List<INode>(CollectionHelper.FindAll(nodes,
				delegate (INode node)
				{
					return node != null && node.NodeType == NodeType.Entry;
				}));

			// Look up all the Entry and Content objects referenced by those
			// nodes.  Note that multiple nodes can refer to a single Entry,
			// so there may be some duplicated effort here.

			List<Content> contentList = new List<Content>();
			// Keyed by entry id, so an entry shared by several nodes is fetched, and its contents
			// added, only once. An entry that isn't found is never stored, so it is looked up
			// again for each further node that names it.
			Dictionary<long, Entry> entryMap = new Dictionary<long, Entry>();

			foreach (INode node in nodeList)
			{
				EntryNode entryNode = node as EntryNode;

				if (!entryMap.ContainsKey(entryNode.EntryId))
				{
					Entry entry = repository.FindEntity<Entry>(entryNode.EntryId);

					if (entry != null)
					{
						entryMap.Add(entry.Id, entry);
						contentList.AddRange(repository.FindEntities<Content>(entry.ContentIds));
					}
				}
			}

			// Get the entry list from the map and sort both lists by ID.

			List<Entry> entryList = new List<Entry>(entryMap.Values);

			contentList.Sort(EntityHelper.CompareById);
			entryList.Sort(EntityHelper.CompareById);
			nodeList.Sort(EntityHelper.CompareById);

			// Create an XmlRepositoryDocument to write out the three lists
			// then return the resulting XML as a string.

			XmlRepositoryDocument document = new XmlRepositoryDocument();

			CollectionHelper.CopyTo(document.Contents, contentList);
			CollectionHelper.CopyTo(document.Entries, entryList);
			CollectionHelper.CopyTo(document.Nodes, nodeList);

			StringBuilder xml = new StringBuilder();

			using (StringWriter writer = new StringWriter(xml))
			{
				document.Save(writer);
			}

			return xml.ToString();
		}

		/// <summary>
		/// Returns int.MaxValue when there are no non-null nodes.
		/// </summary>
		public static int GetMinimumIndentLevel(IEnumerable<INode> nodes)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			int indentLevel = int.MaxValue;

			foreach (INode node in CollectionHelper.FindAll(nodes, delegate (INode item) { return item != null; }))
			{
				indentLevel = Math.Min(indentLevel, node.IndentLevel);
			}

			return indentLevel;
		}

		public static int GetMaximumLineIndex(IEnumerable<INode> nodes)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			int lineIndex = 0;

			foreach (INode node in CollectionHelper.FindAll(nodes, delegate (INode item) { return item != null; }))
			{
				lineIndex = Math.Max(node.LineIndex, lineIndex);
			}

			return lineIndex;
		}

		/// <summary>
		/// Returns int.MaxValue for an empty set, as GetMinimumIndentLevel does.
		/// </summary>
		public static int GetMinimumLineIndex(IEnumerable<INode> nodes)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			int lineIndex = int.MaxValue;

			foreach (INode node in CollectionHelper.FindAll(nodes, delegate (INode item) { return item != null; }))
			{
				lineIndex = Math.Min(node.LineIndex, lineIndex);
			}

			return lineIndex;
		}

		public static int GetBlankLineCount(IEnumerable<INode> nodes, int lineIndex)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			TreeNode<INode> outline = CreateOutline(nodes);
			TreeNode<INode> nextNode;

			if (outline != null)
			{
				nextNode = outline.Find(delegate (INode node) { return node != null && node.LineIndex >= lineIndex; });

				if (nextNode != null && nextNode.Data != null)
				{
					return nextNode.Data.LineIndex - lineIndex;
				}
			}

			return 0;
		}

		/// <summary>
		/// Moves the set as one block so that its minimum indent and minimum line land on location.
		/// For example, nodes at (2,5) and (3,6) moved to (0,10) get the offset (-2,5) and end at
		/// (0,10) and (1,11).
		/// </summary>
		public static void OffsetLocations(IEnumerable<INode> nodes, Vector2I location)
		{
			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			int indentLevel = GetMinimumIndentLevel(nodes);
			int lineIndex = GetMinimumLineIndex(nodes);

			Vector2I offset = location - new Vector2I(indentLevel, lineIndex);

			foreach (INode node in CollectionHelper.FindAll(nodes, delegate (INode item) { return item != null; }))
			{
				node.Location += offset;
			}
		}

		[SuppressMessage("Microsoft.Globalization", "CA1303",
			Justification = "We're not using constant string directly!")]
		public static void WriteBody(StringBuilder output, Repository repository, IEnumerable<INode> nodes)
		{
			if (output == null)
			{
				throw new ArgumentNullException("output");
			}

			if (repository == null)
			{
				throw new ArgumentNullException("repository");
			}

			if (nodes == null)
			{
				throw new ArgumentNullException("nodes");
			}

			List<INode> nodeList = new List<INode>(CollectionHelper.FindAll(nodes,
				delegate (INode node) { return node != null; }));

			nodeList.Sort(CompareByLocation);

			int indent = GetMinimumIndentLevel(nodeList);
			int lineIndex = GetMinimumLineIndex(nodeList);

			foreach (INode node in nodeList)
			{
				EntryNode entryNode = node as EntryNode;
				Content content = (entryNode != null ? repository.FindSourceContent(entryNode) : null);
				string text = (content != null ? content.Body : string.Empty);

				// Insert enough blank lines to keep the body positioned in
				// the same spot as it would be in the outline view.

				for (int i = node.LineIndex - lineIndex; i > 1; i--)
				{
					output.AppendLine();
				}

				// Remembers the previous node's line so that the next gap is measured from it.
				lineIndex = node.LineIndex;

				if (!string.IsNullOrEmpty(text))
				{
					// Output the body text with enough white space to
					// preserve the indentation when viewed in the outline.

					int indentAmount = node.IndentLevel - indent;

					foreach (TextSegment line in LineHelper.ReadLines(text))
					{
						// Every line of a multi-line body, empty ones included, gets the same
						// tabs, so continuation lines stay at the node's indent.
						for (int i = indentAmount; i > 0; i--)
						{
							output.Append("\t");
						}

						if (line.IsEmpty)
						{
							output.AppendLine();
						}
						else
						{
							output.AppendLine(line.GetSubstring(text));
						}
					}
				}
				else
				{
					// A node with no content or an empty body still takes one line, so the lines
					// after it stay aligned.
					output.AppendLine();
				}
			}

			// Skipped when the output is shorter than one newline.
			if (output.Length >= Environment.NewLine.Length)
			{
				// Remove the last trailing new-line since many programs that
				// accept text input can't deal with it sensibly.

				output.Length -= Environment.NewLine.Length;
			}
		}
	} // NodeHelper
} // CysaTor.Applications.Moem.Core
