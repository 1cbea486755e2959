using System;
using System.Collections.Generic;
using System.IO;

namespace CysaTor.Applications.Moem.Core
{
    /// <summary>
    /// Represents a document that is used with Moem repositories. This implementation allows for loading
    /// leveled text documents.
    /// </summary>
    public class LeveledTextRepositoryDocument : IRepositoryDocument
    {
        #region Fields
        private string levelMarker;
        #endregion

        #region Construction
        /// <summary>
        /// Initializes a new instance of the <see cref="LeveledTextRepositoryDocument"/> class.
        /// </summary>
        public LeveledTextRepositoryDocument()
        {
            // All four lists are created once and cleared on each Load, so references taken by
            // callers stay valid across reloads.
            Contents = new List<Content>();
            Entries = new List<Entry>();
            Nodes = new List<INode>();
            Pages = new List<Page>();
            // Tab is the default indent marker; setting LevelMarker to null makes the getter
            // report an empty string while the field itself stays null.
            levelMarker = "\t";
        }
        #endregion

        #region IRepositoryDocument members
        /// <summary>
        /// Gets or sets the entry that represents the repository.
        /// </summary>
        /// <see cref="IRepositoryDocument.RepositoryEntry" />
        public RepositoryEntry RepositoryEntry
        {
            get;
            set;
        }

        /// <summary>
        /// Gets the content instances for this document.
        /// </summary>
        /// <see cref="IRepositoryDocument.Contents" />
        public IList<Content> Contents
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the entries for this document.
        /// </summary>
        /// <see cref="IRepositoryDocument.Entries" />
        public IList<Entry> Entries
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the entry nodes for this document.
        /// </summary>
        /// <see cref="IRepositoryDocument.Nodes" />
        public IList<INode> Nodes
        {
            get;
            private set;
        }

        /// <summary>
        /// Gets the pages for this repository document.
        /// </summary>
        /// <see cref="IRepositoryDocument.Pages" />
        public IList<Page> Pages
        {
            get;
            private set;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the level marker.
        /// </summary>
        /// <value>
        /// The level marker.
        /// </value>
        public string LevelMarker
        {
            get
            {
                return levelMarker ?? String.Empty;
            }
            set
            {
                levelMarker = value;
            }
        }

        /// <summary>
        /// Gets or sets the creation time. Defaults to <see langword="null"/>.
        /// </summary>
        public DateTime? CreationTime
        {
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the modification time. Defaults to <see langword="null"/>.
        /// </summary>
        public DateTime? ModificationTime
        {
            get;
            set;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Loads the specified document.
        /// </summary>
        /// <param name="sourceReader">
        /// The stream that holds the document.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// The <paramref name="sourceReader"/> parameter is <see langword="null"/>.
        /// </para>
        /// </exception>
        public void Load(TextReader sourceReader)
        {
            if (sourceReader == null)
            {
                throw new ArgumentNullException("sourceReader");
            }

            RepositoryEntry = null; // Doesn't matter for this document format.
            Contents.Clear();
            Entries.Clear();
            Nodes.Clear();
            Pages.Clear();

            // One counter hands out ids to the page, contents, entries and nodes alike, so ids are
            // unique across all kinds; the page always gets 1.
            long sequence = 0;

            sequence++;

            // There's only one page in this document format,
            // so create it now.
            var page = new Page
            {
                Id = sequence,
                CreationTime = CreationTime,
                ModificationTime = ModificationTime
            };
            Pages.Add(page);

            // Used to check for existing entries based on content.
            var entryTable = new Dictionary<string, Entry>();

            string line;
            int lineIndex = 0;
            string levelMarker = LevelMarker;

            while ((line = sourceReader.ReadLine()) != null)
            {
                // Skip empty lines.
                if (!String.IsNullOrEmpty(line))
                {
                    // For example, with a tab marker the line "\t\tTask" gives a level count of 2
                    // and the value "Task".
                    int levelCount = GetLevelCount(line, levelMarker);

                    // Ignore lines that consist only of the level marker.
                    var value = line.Substring(levelMarker.Length * levelCount);

                    // A value equal to the marker is dropped, which covers a trailing marker that
                    // GetLevelCount does not count.
                    if (!String.IsNullOrEmpty(value) && !value.Equals(levelMarker, StringComparison.Ordinal))
                    {
                        Entry entry;

                        // Lines with identical text after the indent share one entry and content,
                        // and each line still gets its own node.
                        if (!entryTable.TryGetValue(value, out entry))
                        {
                            sequence++;
                            // The content takes the modification time when one is set, and the
                            // creation time otherwise.
                            var content = new Content
                            {
                                Id = sequence,
                                CreationTime = ModificationTime ?? CreationTime,
                                Version = 1,
                                Body = value
                            };
                            Contents.Add(content);

                            sequence++;
                            entry = new Entry
                            {
                                Id = sequence,
                                CreationTime = CreationTime,
                                ModificationTime = ModificationTime,
                                LastContentVersion = 1
                            };
                            entry.ContentIds.Add(content.Id);
                            Entries.Add(entry);
                            content.ContainingEntryId = entry.Id;

                            entryTable.Add(value, entry);
                        }

                        sequence++;
                        var node = new EntryNode
                        {
                            Id = sequence,
                            LineIndex = lineIndex,
                            IndentLevel = levelCount,
                            EntryId = entry.Id,
                            ContainingPageId = page.Id
                        };

                        Nodes.Add(node);
                        entry.ReferencedNodeIds.Add(node.Id);
                        page.NodeIds.Add(node.Id);
                    }
                }

                // The line index advances for skipped lines too, so it always matches the line's
                // position in the source text.
                lineIndex++;
            }
        }

        /// <summary>
        /// Saves the document as leveled text.
        /// </summary>
        /// <param name="outputWriter">
        /// The writer that receives the document.
        /// </param>
        /// <exception cref="ArgumentNullException">
        /// <para>
        /// The <paramref name="outputWriter"/> parameter is <see langword="null"/>.
        /// </para>
        /// </exception>
        public void Save(TextWriter outputWriter)
        {
            if (outputWriter == null)
            {
                throw new ArgumentNullException("outputWriter");
            }

            var contentTable = new Dictionary<long, Content>();
            foreach (Content content in Contents)
            {
                contentTable[content.Id] = content;
            }

            var entryTable = new Dictionary<long, Entry>();
            foreach (Entry entry in Entries)
            {
                entryTable[entry.Id] = entry;
            }

            var nodeList = new List<INode>(Nodes);
            nodeList.Sort(NodeHelper.CompareByLocation);

            int lineIndex = 0;

            foreach (EntryNode node in nodeList.FindAll(item => item is EntryNode))
            {
                // Blank lines fill the gaps, so each node keeps its line index.
                for (; lineIndex < node.LineIndex; lineIndex++)
                {
                    outputWriter.WriteLine();
                }

                // A node shows its own content when it has one, and its entry's latest otherwise.
                Content content;
                Entry entry;
                if (!contentTable.TryGetValue(node.ContentId, out content)
                    && entryTable.TryGetValue(node.EntryId, out entry) && entry.ContentIds.Count > 0)
                {
                    contentTable.TryGetValue(entry.ContentIds[entry.ContentIds.Count - 1], out content);
                }

                for (int i = 0; i < node.IndentLevel; i++)
                {
                    outputWriter.Write(LevelMarker);
                }
                outputWriter.WriteLine(content != null ? content.Body : String.Empty);
                lineIndex++;
            }
        }

        /// <summary>
        /// Gets the number of levels for <paramref name="source" />.
        /// </summary>
        /// <param name="source">
        /// The source text.
        /// </param>
        /// <param name="levelMarker">
        /// The level marker.
        /// </param>
        /// <returns>
        /// The number of times <paramref name="source" /> begins with <paramref name="levelMarker" />.
        /// </returns>
        private static int GetLevelCount(string source, string levelMarker)
        {
            // An empty marker would never advance the loop below, so every line is treated as
            // level 0.
            if (levelMarker.Length == 0)
            {
                return 0;
            }

            int levelCount = 0;
            // Counting stops at the first position that does not hold the marker, so only leading
            // markers are counted.
            for (int i = 0; i < source.Length; i += levelMarker.Length)
            {
                if (!IsMarker(source, i, levelMarker))
                {
                    break;
                }
                levelCount++;
            }

            return levelCount;
        }

        /// <summary>
        /// Determines whether <paramref name="source" /> contains <paramref name="marker" />, starting at <paramref name="index" />.
        /// </summary>
        /// <param name="source">
        /// The source.
        /// </param>
        /// <param name="index">
        /// The index.
        /// </param>
        /// <param name="marker">
        /// The marker.
        /// </param>
        /// <returns>
        /// <see langword="true" /> if <paramref name="source" /> contains <paramref name="marker" />,
        /// starting at <paramref name="index" />; otherwise, <see langword="false" />.
        /// </returns>
        private static bool IsMarker(string source, int index, string marker)
        {
            // The strict comparison rejects a marker that ends exactly at the end of the string.
            // For example, with a tab marker "\t\t" counts as one level, not two, and the
            // remaining "\t" is then dropped by Load.
            if (index + marker.Length < source.Length)
            {
                for (int i = 0; i < marker.Length; i++)
                {
                    if (source[index + i] != marker[i])
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }
        #endregion
    }
}
