/*
 * Imports the non-null contents, entries, nodes and pages of a document into a repository as new
 * entities, and removes them on undo. Execute first creates a repository entity for each imported
 * item and records document-to-repository and repository-to-document id maps. It then rewrites
 * every cross reference through the first map and writes each item back under its new id. Undo
 * deletes those entities and rewrites references through the reverse map, so the same in-memory
 * objects return to their document ids.
 */
using System;
using System.Collections.Generic;
using CysaTor.Applications.Moem.Core;
using CysaTor.Collections;
using CysaTor.Entities;
using CysaTor.Entities.Operations;

namespace CysaTor.Applications.Moem.Core
{
  public class ImportDocumentOperation: UndoableOperationBase
  {
    /// <summary>
    /// oldIds maps a repository id to a document id and newIds the reverse; both are rebuilt on
    /// every execution.
    /// </summary>
    private Dictionary<long, long> oldIds;
    private Dictionary<long, long> newIds;

    private List<Content> contents;
    private List<Entry> entries;
    private List<INode> nodes;
    private List<Page> pages;

    public ImportDocumentOperation(Repository repository,
      IRepositoryDocument document)
    {
      if (repository == null) throw new ArgumentNullException("repository");
      if (document == null) throw new ArgumentNullException("document");

      Repository = repository;
      ImportDocument(document);
    }

    public Repository Repository { get; private set; }

    protected override void ExecuteImpl(IDocumentContext context)
    {
      oldIds = new Dictionary<long, long>();
      newIds = new Dictionary<long, long>();

      foreach (var content in contents)
      {
        SaveIds(content, Repository.CreateContent());
      }

      foreach (var entry in entries)
      {
        SaveIds(entry, Repository.CreateEntry());
      }

      foreach (var node in nodes)
      {
        // Only entry nodes get a repository entity, and only they are later updated and deleted.
        switch (node.NodeType)
        {
          case NodeType.Entry:
            SaveIds(node, Repository.CreateEntryNode());
            break;
        }
      }

      foreach (var page in pages)
      {
        SaveIds(page, Repository.CreatePage());
      }

      // References are rewritten only after all entities exist, because an item may point at one
      // later in the lists: a content with ContainingEntryId 5 needs entry 5's new id.
      UpdateIds(newIds);

      foreach (var content in contents)
      {
        UpdateEntity(content);
      }

      foreach (var entry in entries)
      {
        UpdateEntity(entry);
      }

      foreach (var node in nodes)
      {
        if (node.NodeType == NodeType.Entry)
        {
          UpdateEntity(node);
        }
      }

      foreach (var page in pages)
      {
        // The title is computed after the nodes are stored, since it is built from the page's
        // nodes as found in the repository.
        page.Title = Repository.UI.MakePageTitle(page);
        UpdateEntity(page);
      }
    }

    protected override void UndoImpl(IDocumentContext context)
    {
      foreach (var content in contents)
      {
        DeleteEntity(content);
      }

      foreach (var entry in entries)
      {
        DeleteEntity(entry);
      }

      foreach (var node in nodes)
      {
        if (node.NodeType == NodeType.Entry)
        {
          DeleteEntity(node);
        }
      }

      foreach (var page in pages)
      {
        DeleteEntity(page);
      }

      // Entities are deleted while they still carry repository ids; afterwards the ids they
      // reference are mapped back too.
      UpdateIds(oldIds);
    }

    private static void UpdateContentContainingEntryId(Content content,
      IDictionary<long, long> ids)
    {
      long newId;
      if (ids.TryGetValue(content.ContainingEntryId, out newId))
      {
        content.ContainingEntryId = newId;
      }
    }

    private static void UpdateNodeContainingPageId(INode node,
      IDictionary<long, long> ids)
    {
      long newId;
      if (ids.TryGetValue(node.ContainingPageId, out newId))
      {
        node.ContainingPageId = newId;
      }
    }

    private static void UpdateEntryNodeEntryId(EntryNode node,
      IDictionary<long, long> ids)
    {
      long newId;
      if (ids.TryGetValue(node.EntryId, out newId))
      {
        node.EntryId = newId;
      }
    }

    private static void UpdateEntryNodeContentId(EntryNode node,
      IDictionary<long, long> ids)
    {
      long newId;
      // A ContentId of zero is never remapped, even if the map holds a key 0.
      if (node.ContentId != 0 && ids.TryGetValue(node.ContentId, out newId))
      {
        node.ContentId = newId;
      }
    }

    /// <summary>
    /// Ids with no key in the map are kept unchanged, and the list is edited in place.
    /// </summary>
    private static void UpdateEntityIdList(IList<long> list,
      IDictionary<long, long> ids)
    {
      for (var i = 0; i < list.Count; i++)
      {
        long newId;
        if (ids.TryGetValue(list[i], out newId))
        {
          list[i] = newId;
        }
      }
    }

    private void ImportDocument(IRepositoryDocument document)
    {
      contents = new List<Content> ();
      contents.AddRange(CollectionHelper.FindAll(document.Contents,
        content => content != null));
      entries = new List<Entry>();
      entries.AddRange(CollectionHelper.FindAll(document.Entries,
        entry => entry != null));
      nodes = new List<INode>();
      nodes.AddRange(CollectionHelper.FindAll(document.Nodes,
        node => node != null));
      pages = new List<Page>();
      pages.AddRange(CollectionHelper.FindAll(document.Pages,
        page => page != null));
    }

    private void SaveIds<TEntity>(TEntity oldEntity, TEntity newEntity)
      where TEntity: class, IEntity
    {
      // Both maps are shared by all four kinds, so Add throws if two imported items of any kind
      // carry the same document id.
      oldIds.Add(newEntity.Id, oldEntity.Id);
      newIds.Add(oldEntity.Id, newEntity.Id);
    }

    private void UpdateIds(IDictionary<long, long> ids)
    {
      foreach (var content in contents)
      {
        UpdateContentContainingEntryId(content, ids);
      }

      foreach (var entry in entries)
      {
        UpdateEntityIdList(entry.ContentIds, ids);
        UpdateEntityIdList(entry.ReferencedNodeIds, ids);
      }

      foreach (var node in nodes)
      {
        UpdateNodeContainingPageId(node, ids);
        switch (node.NodeType)
        {
          case NodeType.Entry:
            var entryNode = node as EntryNode;
            if (entryNode != null)
            {
              UpdateEntryNodeEntryId(entryNode, ids);
              UpdateEntryNodeContentId(entryNode, ids);
            }
            break;
        }
      }

      foreach (var page in pages)
      {
        UpdateEntityIdList(page.NodeIds, ids);
      }
    }

    private void UpdateEntity(IRepositoryEntity entity)
    {
      var oldId = entity.Id;
      // Throws KeyNotFoundException for an entity that SaveIds did not record in this execution.
      var newId = newIds[oldId];
      entity.Id = newId;
      Repository.UpdateEntity(entity);
    }

    private void DeleteEntity(IRepositoryEntity entity)
    {
      var newId = entity.Id;
      var oldId = oldIds[newId];
      Repository.DeleteEntity(entity);
      entity.Id = oldId;
    }
  }
}
