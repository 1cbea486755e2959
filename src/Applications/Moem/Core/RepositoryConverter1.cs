/*
 * Migrates a repository directory from the version 1 database layout to version 2 by reading the
 * tables of Main.sqlite3 and writing converted rows into a fresh NewMain.sqlite3. Entity type rows
 * are created first so their ids can replace the old type names. Then repositories, entries,
 * contents, entry nodes, pages and finally entities are copied in that order, because contents
 * depend on the entry lookup built while copying entries, and entities depend on the removal set
 * built from both. Entries with no referenced nodes, and contents not claimed by a kept entry, are
 * dropped along with their entity rows. After both databases are saved, the old file becomes
 * Main.sqlite3.bak and the new file takes its name.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;

using CysaTor.Collections;
using CysaTor.Data.SQLite.Storage;
using CysaTor.Applications.Moem.Core.Version1;
using CysaTor.Applications.Moem.Core.Version2;

namespace CysaTor.Applications.Moem.Core
{
    /// <summary>
    /// Converts a repository from version 1 to version 2.
    /// </summary>
    public class RepositoryConverter1 : IRepositoryConverter
    {
        /// <see cref="IRepositoryConverter.OldVersion"/>
        public int OldVersion
        {
            get
            {
                return 1;
            }
        }

        /// <see cref="IRepositoryConverter.NewVersion"/>
        public int NewVersion
        {
            get
            {
                return 2;
            }
        }

        /// <see cref="IRepositoryConverter.Execute" />
        public void Execute(string directory)
        {
            if (directory == null)
            {
                throw new ArgumentNullException("directory");
            }

            var mainPath = Path.Combine(directory, "Main.sqlite3");
            var newMainPath = Path.Combine(directory, "NewMain.sqlite3");

            // A directory with no main database is left untouched, including any Version.txt, and
            // no NewMain.sqlite3 is created.
            if (!File.Exists(mainPath))
            {
                return; // Nothing to do.
            }

            using (var mainDb = new Database { FileName = mainPath })
            using (var newMainDb = new Database { FileName = newMainPath })
            {
                Version1.DatabaseHelper.Open(mainDb);
                Version2.DatabaseHelper.Open(newMainDb);

                var repositoryType = new Version2.EntityTypeRow { Name = "Repository" };
                var contentType = new Version2.EntityTypeRow { Name = "Content" };
                var entryType = new Version2.EntityTypeRow { Name = "Entry" };
                var entryNodeType = new Version2.EntityTypeRow { Name = "EntryNode" };
                var pageType = new Version2.EntityTypeRow { Name = "Page" };

                // The lookup below reads each row's Id only after CreateRow, so these calls must
                // come before it is built.
                newMainDb.CreateRow("entity_type", repositoryType);
                newMainDb.CreateRow("entity_type", contentType);
                newMainDb.CreateRow("entity_type", entryType);
                newMainDb.CreateRow("entity_type", entryNodeType);
                newMainDb.CreateRow("entity_type", pageType);

                // Keys are the version 1 type names compared ordinally, so case must match
                // exactly; the old name RepositoryEntry maps to the type row named Repository.
                // Entities whose type name is not one of these five keys are not copied.
                var entityTypeLookup = new Dictionary<string, long>(StringComparer.Ordinal);
                entityTypeLookup.Add("RepositoryEntry", repositoryType.Id);
                entityTypeLookup.Add("Content", contentType.Id);
                entityTypeLookup.Add("Entry", entryType.Id);
                entityTypeLookup.Add("EntryNode", entryNodeType.Id);
                entityTypeLookup.Add("Page", pageType.Id);

                // entryLookup maps a content id to the kept entry that lists it.
                // oldEntriesToRemove is used as a set (key equals value) of entry and content ids
                // whose entity rows must be skipped.
                var entryLookup = new Dictionary<long, Version2.EntryRow>();
                var oldEntriesToRemove = new Dictionary<long, long>();

                foreach (var oldRepository in mainDb.SelectAllRows<Version1.RepositoryRow>("repository"))
                {
                    var newRepository = new Version2.RepositoryRow
                    {
                        Id = oldRepository.Id,
                        CreationTime = oldRepository.CreationTime,
                        Name = oldRepository.Name
                    };

                    newMainDb.InsertRow("repository", newRepository);
                }

                foreach (var oldEntry in mainDb.SelectAllRows<Version1.EntryRow>("entry"))
                {
                    // Only entries referenced by at least one node survive. For example, an entry
                    // with an empty ReferencedNodeIds goes to the removal set instead, and its
                    // contents then find no owner below.
                    if (oldEntry.ReferencedNodeIds.Count > 0)
                    {
                        var newEntry = new Version2.EntryRow
                        {
                            Id = oldEntry.Id,
                            CreationTime = oldEntry.CreationTime,
                            ModificationTime = oldEntry.ModificationTime,
                            ReadOnly = oldEntry.ReadOnly,
                            LastContentVersion = oldEntry.LastContentVersion
                        };
                        CollectionHelper.Reset(newEntry.ContentIds, oldEntry.ContentIds);
                        CollectionHelper.Reset(newEntry.ReferencedNodeIds, oldEntry.ReferencedNodeIds);
                        newMainDb.InsertRow("entry", newEntry);

                        // When two kept entries list the same content id, the first one read keeps
                        // it, because later ones fail the ContainsKey check.
                        foreach (var contentId in newEntry.ContentIds)
                        {
                            if (!entryLookup.ContainsKey(contentId))
                            {
                                entryLookup.Add(contentId, newEntry);
                            }
                        }
                    }
                    else if (!oldEntriesToRemove.ContainsKey(oldEntry.Id))
                    {
                        oldEntriesToRemove.Add(oldEntry.Id, oldEntry.Id);
                    }
                }

                foreach (var oldContent in mainDb.SelectAllRows<Version1.ContentRow>("content"))
                {
                    Version2.EntryRow containingEntry;

                    // A content row's owner comes from entryLookup rather than from the old row.
                    // Content not listed by any kept entry is therefore dropped, and its id is
                    // queued for removal.
                    if (entryLookup.TryGetValue(oldContent.Id, out containingEntry))
                    {
                        var newContent = new Version2.ContentRow
                        {
                            Id = oldContent.Id,
                            CreationTime = oldContent.CreationTime,
                            Version = oldContent.Version,
                            Body = oldContent.Body,
                            ContainingEntryId = containingEntry.Id
                        };

                        // Content with no creation time inherits the creation time of its
                        // containing entry.
                        if (String.IsNullOrEmpty(newContent.CreationTime))
                        {
                            newContent.CreationTime = containingEntry.CreationTime;
                        }

                        newMainDb.InsertRow("content", newContent);
                    }
                    else if (!oldEntriesToRemove.ContainsKey(oldContent.Id))
                    {
                        oldEntriesToRemove.Add(oldContent.Id, oldContent.Id);
                    }
                }

                // Entry nodes and pages are copied field for field with no filtering.
                foreach (var oldEntryNode in mainDb.SelectAllRows<Version1.EntryNodeRow>("entry_node"))
                {
                    var newEntryNode = new Version2.EntryNodeRow
                    {
                        Id = oldEntryNode.Id,
                        X = oldEntryNode.X,
                        Y = oldEntryNode.Y,
                        ContainingPageId = oldEntryNode.ContainingPageId,
                        EntryId = oldEntryNode.EntryId,
                        ContentId = oldEntryNode.ContentId,
                        Style = oldEntryNode.Style
                    };

                    newMainDb.InsertRow("entry_node", newEntryNode);
                }

                foreach (var oldPage in mainDb.SelectAllRows<Version1.PageRow>("page"))
                {
                    var newPage = new Version2.PageRow
                    {
                        Id = oldPage.Id,
                        CreationTime = oldPage.CreationTime,
                        ModificationTime = oldPage.ModificationTime,
                        ReadOnly = oldPage.ReadOnly,
                        Name = oldPage.Name,
                        Title = oldPage.Title,
                        Pinned = oldPage.Pinned
                    };
                    CollectionHelper.Reset(newPage.NodeIds, oldPage.NodeIds);

                    newMainDb.InsertRow("page", newPage);
                }

                foreach (var oldEntity in mainDb.SelectAllRows<Version1.EntityRow>("entity"))
                {
                	long entityTypeId;

                    // An entity row is kept only when its type name is one of the known keys and
                    // its id was not collected as a dropped entry or content.
                    if (entityTypeLookup.TryGetValue(oldEntity.TypeName, out entityTypeId) && !oldEntriesToRemove.ContainsKey(oldEntity.Id))
                    {
                        var newEntity = new Version2.EntityRow
                        {
                            Id = oldEntity.Id,
                            TypeId = entityTypeId
                        };

                        newMainDb.InsertRow("entity", newEntity);
                    }
                }

                // Both databases are saved inside the using block. The file swap below runs only
                // after it, once both have been disposed.
                mainDb.SaveChanges();
                newMainDb.SaveChanges();
            }

            // Move the old file out of the way and then move the new one in its place.
            // Make sure the version file is removed to prevent Moem from trying to do this again.
            var backupPath = Path.Combine(directory, "Main.sqlite3.bak");
            // Deleting any earlier backup first keeps File.Move from failing on an existing
            // destination. File.Delete does nothing when the file is absent.
            File.Delete(backupPath);
            File.Move(mainPath, backupPath);
            File.Move(newMainPath, mainPath);
            File.Delete(Path.Combine(directory, "Version.txt"));
        }
    }
}
