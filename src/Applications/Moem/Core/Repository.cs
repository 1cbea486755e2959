/*
 * Keeps the pages, entry nodes, entries and contents of one SQLite file behind a single object.
 * Open builds the schema on first use, registers the five entity kinds and loads the settings row,
 * and the members that reach the database call AssertNotDisposed and Open first. Each entity takes
 * its Id from a shared entity table, has a row in its own table, and is kept in an Id-keyed cache
 * that FindEntity checks before any query. The typed Create, Insert, Update and Delete methods
 * change rows and the cache and then raise list and item events. The Build methods change nothing
 * themselves: they assemble undoable RepositoryOperation chains stamped with OperationTime, and
 * each one clears that value when it finishes.
 */
using System;
using System.Collections.Generic;

using CysaTor.Applications.Moem.Core.Version2;
using CysaTor.Collections;
using CysaTor.Data.SQLite.Storage;
using CysaTor.Entities.Operations;
using CysaTor.Geometry;
using CysaTor.Text;

namespace CysaTor.Applications.Moem.Core
{
    /// <summary>
    /// データベースにページやエントリノードなどの要素を格納するリポジトリを表します。
    /// </summary>
    public class Repository: IDisposable, IDocumentContext
    {
        /// <summary>
        /// Only allocates the lookup tables, the cache and the helper objects; no database is
        /// touched until Open runs, so a DatabaseFileName can be assigned first. View and UI both
        /// receive this instance. repositoryEntry is created once here and is later filled by Copy,
        /// never replaced.
        /// </summary>
        public Repository()
        {
            // Stays empty until Open fills it from the entity_type rows; before that, nothing can
            // be created, inserted or found by type.
            this.entityTypes        = new Dictionary<Int64, Type>();
            this.entityTypeIds      = new Dictionary<Type, Int64>();
            this.entityTableNames   = new Dictionary<Int64, String>();
            // One cache for every kind. Because it is keyed by Id alone, an Id maps to at most one
            // object, whatever that object's class.
            this.entityCache        = new Dictionary<Int64, Object>();
            // The same instance is handed out by Property for the whole life of the repository, so
            // it must only ever be updated in place.
            this.repositoryEntry    = new RepositoryEntry();
            this.View               = new RepositoryView(this);
            // Kept for the whole life of the repository; Close and a change of DatabaseFileName do
            // not reset it.
            this.OperationHistory   = new UndoableOperationHistory();
            this.UI                 = new RepositoryUI(this);
        }
        
        #region BasicEvent
        
        /// <summary>
        /// エントリのリストが変更されたときに発生します。
        /// </summary>
        public event EventHandler EntryListChanged;
        
        /// <summary>
        /// 新たにエントリが作成されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> EntryCreated;
        
        /// <summary>
        /// エントリが更新されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> EntryUpdated;
        
        /// <summary>
        /// エントリが削除されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> EntryDeleted;
        
        /// <summary>
        /// ノードのリストが変更されたときに発生します。
        /// </summary>
        public event EventHandler NodeListChanged;
        
        /// <summary>
        /// 新たにノードが作成されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> NodeCreated;
        
        /// <summary>
        /// ノードが更新されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> NodeUpdated;
        
        /// <summary>
        /// ノードが削除されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> NodeDeleted;
        
        /// <summary>
        /// ページのリストが変更されたときに発生します。
        /// </summary>
        public event EventHandler PageListChanged;
        
        /// <summary>
        /// 新たにページが作成されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> PageCreated;
        
        /// <summary>
        /// ページが更新されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> PageUpdated;
        
        /// <summary>
        /// ページが削除されたときに発生します。
        /// </summary>
        public event EventHandler<EntityEventArgs> PageDeleted;
        
        #endregion
        
        /// <summary>
        /// 現在のデータベースファイルの名前を取得、設定します。
        /// </summary>
        public String DatabaseFileName
        {
            // Callers never see null here: an unassigned name is reported as an empty string.
            get
            {
                return this.databaseFileName ?? String.Empty;
            }
            set
            {
                // The comparison is ordinal, so a name that differs only in letter case counts as
                // a change. On a change the current database is closed first, which saves pending
                // changes and empties the cache. The new file is not opened here; the next member
                // that calls Open opens it. Assigning the same name again does nothing.
                if (!String.Equals(value, this.databaseFileName, StringComparison.Ordinal)) {
                    this.Close();
                    this.databaseFileName = value;
                }
            }
        }
        
        /// <summary>
        /// リポジトリの設定を取得します。
        /// </summary>
        public RepositoryEntry Property
        {
            get
            {
                // Always the same object. Open and UpdateRepositoryEntry copy the stored values
                // into it, so a reference taken earlier stays current after a reopen or an update.
                return this.repositoryEntry;
            }
        }
        
        /// <summary>
        /// リポジトリ内のコンテンツの数を取得します。
        /// </summary>
        public Int64 ContentCount
        {
            get
            {
                // Like the other counters, this opens the database on demand and asks it for the
                // row count of the content table; it does not count the cache.
                AssertNotDisposed();
                Open();
                return this.database.GetRowCount("content");
            }
        }
        
        /// <summary>
        /// リポジトリ内のエントリの数を取得します。
        /// </summary>
        public Int64 EntryCount
        {
            get
            {
                AssertNotDisposed();
                Open();
                return this.database.GetRowCount("entry");
            }
        }
        
        /// <summary>
        /// リポジトリ内のノードの数を取得します。
        /// </summary>
        public Int64 NodeCount
        {
            get
            {
                // entry_node is the only node table in this schema, so the node count and the
                // entry node count are the same figure.
                return this.EntryNodeCount;
            }
        }
        
        /// <summary>
        /// リポジトリ内のエントリノードの数を取得します。
        /// </summary>
        public Int64 EntryNodeCount
        {
            get
            {
                AssertNotDisposed();
                Open();
                return this.database.GetRowCount("entry_node");
            }
        }
        
        /// <summary>
        /// リポジトリ内のページの数を取得します。
        /// </summary>
        public Int64 PageCount
        {
            get
            {
                AssertNotDisposed();
                Open();
                return this.database.GetRowCount("page");
            }
        }
        
        /// <summary>
        /// リポジトリをビューするクラスを取得します。
        /// </summary>
        public RepositoryView View
        {
            get;
            private set;
        }
        
        /// <summary>
        /// 実行された操作の履歴を管理するクラスを取得します。
        /// </summary>
        public UndoableOperationHistory OperationHistory
        {
            get;
            private set;
        }
        
        /// <summary>
        /// 操作を構築する際に使用する日時を取得、設定します。
        /// </summary>
        public DateTime? OperationTime
        {
            // Must be set before each Build method is called. The Build methods throw
            // InvalidOperationException while it is null and set it back to null in their finally
            // blocks, so every build needs a fresh value. The New helpers read it as the
            // modification time they record.
            get;
            set;
        }
        
        /// <summary>
        /// リポジトリと関連付けられた UI クラスを取得します。
        /// </summary>
        public RepositoryUI UI
        {
            get;
            private set;
        }
        
        /// <summary>
        /// DatabaseFileName プロパティが示すデータベースを開いて、リポジトリの初期化を行います。
        /// </summary>
        public void Open()
        {
            // Does nothing while an open database object exists. Otherwise it creates a new
            // Database for databaseFileName, registers the table definitions, opens the file,
            // stamps UserVersion 2 and rebuilds the type maps and the settings entry from what is
            // stored.
            AssertNotDisposed();
            // A database object that has been closed is replaced, not reopened.
            if (this.database == null || this.database.IsClosed) {
                this.database = new Database {
                    FileName = this.databaseFileName
                };
                // All seven table definitions are attached to the Database object before its Open
                // call. The two bookkeeping tables, entity_type and entity, come first, followed
                // by one table for each entity kind.
                this.database.AppendTableDefinition(CreateEntityTypeTableDefinition());
                this.database.AppendTableDefinition(CreateEntityTableDefinition());
                this.database.AppendTableDefinition(CreateRepositoryTableDefinition());
                this.database.AppendTableDefinition(CreateContentTableDefinition());
                this.database.AppendTableDefinition(CreateEntryTableDefinition());
                this.database.AppendTableDefinition(CreateEntryNodeTableDefinition());
                this.database.AppendTableDefinition(CreatePageTableDefinition());
                this.database.Open();
                // UserVersion is written as 2 on every open, whether the file is new or already
                // exists.
                this.database.UserVersion = 2;
                
                // entity_type テーブル
                IList<EntityTypeRow> types = this.database.SelectAllRows<EntityTypeRow>("entity_type");
                // An empty entity_type table means a fresh file. The five kind names are created
                // in a fixed order and are also added to the local list, so that the mapping below
                // can read their new Ids without a second query.
                if (CollectionHelper.IsNullOrEmpty(types)) {
                    EntityTypeRow repositoryType = new EntityTypeRow {
                        Name = "Repository"
                    };
                    EntityTypeRow contentType = new EntityTypeRow {
                        Name = "Content"
                    };
                    EntityTypeRow entryType = new EntityTypeRow {
                        Name = "Entry"
                    };
                    EntityTypeRow nodeType = new EntityTypeRow {
                        Name = "EntryNode"
                    };
                    EntityTypeRow pageType = new EntityTypeRow {
                        Name = "Page"
                    };
                    // The mapping below reads types[i].Id straight after these calls, so each
                    // CreateRow must leave the new row's Id on the object, and the rows must be
                    // created in this order.
                    this.database.CreateRow<EntityTypeRow>("entity_type", repositoryType);
                    this.database.CreateRow<EntityTypeRow>("entity_type", contentType);
                    this.database.CreateRow<EntityTypeRow>("entity_type", entryType);
                    this.database.CreateRow<EntityTypeRow>("entity_type", nodeType);
                    this.database.CreateRow<EntityTypeRow>("entity_type", pageType);
                    types.Add(repositoryType);
                    types.Add(contentType);
                    types.Add(entryType);
                    types.Add(nodeType);
                    types.Add(pageType);
                }
                // The mapping is positional: index 0 is Repository, 1 Content, 2 Entry, 3
                // EntryNode and 4 Page, matching the creation order above. Reordering either list
                // would tie stored type ids to the wrong classes and tables in files that already
                // exist. Clear runs first because a reopen calls Add again, and Dictionary.Add
                // would throw on a key left over from the previous open.
                this.entityTypes.Clear();
                this.entityTypes.Add(types[0].Id, typeof(RepositoryEntry));
                this.entityTypes.Add(types[1].Id, typeof(Content));
                this.entityTypes.Add(types[2].Id, typeof(Entry));
                this.entityTypes.Add(types[3].Id, typeof(EntryNode));
                this.entityTypes.Add(types[4].Id, typeof(Page));
                // The reverse map, from class to type id, is what CreateEntity, InsertEntity and
                // CacheAll use to stamp or select rows.
                this.entityTypeIds.Clear();
                this.entityTypeIds.Add(typeof(RepositoryEntry), types[0].Id);
                this.entityTypeIds.Add(typeof(Content), types[1].Id);
                this.entityTypeIds.Add(typeof(Entry), types[2].Id);
                this.entityTypeIds.Add(typeof(EntryNode), types[3].Id);
                this.entityTypeIds.Add(typeof(Page), types[4].Id);
                // Turns a stored type id into the table that holds that kind's columns. For
                // example, the Entry id maps to entry, which FindEntity then queries with the same
                // Id.
                this.entityTableNames.Clear();
                this.entityTableNames.Add(types[0].Id, "repository");
                this.entityTableNames.Add(types[1].Id, "content");
                this.entityTableNames.Add(types[2].Id, "entry");
                this.entityTableNames.Add(types[3].Id, "entry_node");
                this.entityTableNames.Add(types[4].Id, "page");
                
                // repository テーブル
                RepositoryEntry entry = CollectionHelper.GetFirst(this.database.SelectAllRows<RepositoryEntry>("repository"));
                if (entry == null) {
                    entry = this.CreateEntity<RepositoryEntry>("repository", new RepositoryEntry());
                }
                // The stored values are copied into the long-lived repositoryEntry, not assigned
                // to the field, so references obtained through Property stay valid across
                // reopening.
                this.repositoryEntry.Copy(entry);
            }
        }
        
        /// <summary>
        /// リポジトリをクローズして、リポジトリのリソースを解放します。
        /// </summary>
        public void Close()
        {
            // SaveChanges runs before the database is dropped, so pending changes reach the file.
            // The cache is cleared because its objects were read from the database being closed.
            // The field is then released through DisposableHelper.Null, and the next Open builds a
            // new Database object because the field is null.
            this.SaveChanges();
            this.ClearCache();
            DisposableHelper.Null(ref this.database);
        }
        
        /// <summary>
        /// 変更された全てのエンティティを保存します。
        /// </summary>
        public void SaveChanges()
        {
            // Nothing to save before the first Open or after Close; the call is then a no-op.
            if (this.database != null) {
                this.database.SaveChanges();
            }
        }
        
        /// <summary>
        /// データベースからのアクセスを最小にしてパフォーマンスを高めるために内部キャッシュに格納された全てのオブジェクトを解放します。
        /// </summary>
        public void ClearCache()
        {
            // Only drops the references held here. The next FindEntity reads the row again and
            // returns a new object, so code still holding an old instance no longer shares it with
            // the repository.
            this.entityCache.Clear();
        }
        
        /// <summary>
        /// 指定された型に一致する全てのリポジトリのエンティティを内部キャッシュに読み込んで、そのエンティティへの参照を含む一つのリストを返します。
        /// このメソッドは、FindEntity メソッドを複数回呼び出すより速いパフォーマンスを発揮します。
        /// </summary>
        public IList<TEntity> CacheAll<TEntity>()
            where TEntity: class, IRepositoryEntity
        {
            // Loads every row of the table registered for TEntity into the cache and returns them.
            // A TEntity without a registered type id gives an empty list. SearchEntryNodes calls
            // this before a run of FindEntity lookups so that those lookups are answered from the
            // cache.
            AssertNotDisposed();
            Open();
            
            List<TEntity> list = new List<TEntity>();
            Int64 typeId;
            String tableName;
            if (this.entityTypeIds.TryGetValue(typeof(TEntity), out typeId) && this.entityTableNames.TryGetValue(typeId, out tableName)) {
                // Builds a typed view of the cache (for example, every cached Entry when TEntity
                // is Entry) and passes it to SelectAllRows along with the table name.
                Dictionary<Int64, TEntity> cache = new Dictionary<Int64, TEntity>();
                foreach (KeyValuePair<Int64, Object> pair in this.entityCache) {
                    if (pair.Value is TEntity) {
                        cache.Add(pair.Key, pair.Value as TEntity);
                    }
                }
                // Null results are skipped. A row whose Id is not cached yet is added; an Id that
                // is already cached keeps its existing cache entry. Every non-null row that
                // SelectAllRows returned goes into the list.
                foreach (TEntity entity in this.database.SelectAllRows<TEntity>(tableName, cache)) {
                    if (entity != null) {
                        if (!this.entityCache.ContainsKey(entity.Id)) {
                            this.entityCache.Add(entity.Id, entity);
                        }
                        list.Add(entity);
                    }
                }
            }
            
            return list;
        }
        
        /// <summary>
        /// 新規のコンテンツをこのリポジトリ内に作成します。
        /// </summary>
        public Content CreateContent()
        {
            // Creating content raises no event; the class declares no content events.
            AssertNotDisposed();
            Open();
            
            Content newContent = this.CreateEntity<Content>("content", new Content());
            return newContent;
        }
        
        /// <summary>
        /// 新規のエントリをこのリポジトリ内に作成します。
        /// </summary>
        public Entry CreateEntry()
        {
            AssertNotDisposed();
            Open();
            
            // CreateEntity assigns the Id and caches the entry before the events fire, so a
            // handler can look the new entry up by the Id in EntityEventArgs. EntryListChanged
            // comes before EntryCreated, and the node and page methods keep the same order.
            Entry newEntry = this.CreateEntity<Entry>("entry", new Entry());
            this.OnEntryListChanged(EventArgs.Empty);
            this.OnEntryCreated(new EntityEventArgs(newEntry.Id));
            return newEntry;
        }
        
        /// <summary>
        /// 新規のエントリノードをこのリポジトリ内に作成します。
        /// </summary>
        public EntryNode CreateEntryNode()
        {
            AssertNotDisposed();
            Open();
            
            EntryNode newEntryNode = this.CreateEntity<EntryNode>("entry_node", new EntryNode());
            this.OnNodeListChanged(EventArgs.Empty);
            this.OnNodeCreated(new EntityEventArgs(newEntryNode.Id));
            return newEntryNode;
        }
        
        /// <summary>
        /// 新規のページをこのリポジトリ内に作成します。
        /// </summary>
        public Page CreatePage()
        {
            AssertNotDisposed();
            Open();
            
            Page newPage = this.CreateEntity<Page>("page", new Page());
            this.OnPageListChanged(EventArgs.Empty);
            this.OnPageCreated(new EntityEventArgs(newPage.Id));
            return newPage;
        }
        
        #region Create
        
        /// <summary>
        /// このリポジトリに IO.Operations.RepositoryEntity クラスから派生した要素を挿入します。
        /// </summary>
        public void InsertEntity(IRepositoryEntity entity)
        {
            // Calls the entity's own Insert with this repository as argument. Nothing is opened or
            // checked here beyond the null test.
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }
            
            entity.Insert(this);
        }
        
        /// <summary>
        /// このリポジトリにコンテンツを挿入します。
        /// </summary>
        public void InsertContent(Content content)
        {
            if (content == null) {
                throw new ArgumentNullException("content");
            }
            AssertNotDisposed();
            Open();
            
            // No event is raised for content, and the Boolean result of the insert is not passed
            // on.
            this.InsertEntity<Content>("content", content);
        }
        
        /// <summary>
        /// このリポジトリにエントリを挿入します。
        /// </summary>
        public void InsertEntry(Entry entry)
        {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            AssertNotDisposed();
            Open();
            
            // Events fire only when InsertEntity reports success, so an insert that fails raises
            // nothing.
            if (this.InsertEntity<Entry>("entry", entry)) {
                this.OnEntryListChanged(EventArgs.Empty);
                this.OnEntryCreated(new EntityEventArgs(entry.Id));
            }
        }
        
        /// <summary>
        /// このリポジトリにエントリノードを挿入します。
        /// </summary>
        public void InsertEntryNode(EntryNode node)
        {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            AssertNotDisposed();
            Open();
            
            // Same pattern as entries: NodeListChanged then NodeCreated, and only after a
            // successful insert.
            if (this.InsertEntity<EntryNode>("entry_node", node)) {
                this.OnNodeListChanged(EventArgs.Empty);
                this.OnNodeCreated(new EntityEventArgs(node.Id));
            }
        }
        
        /// <summary>
        /// このリポジトリにページを挿入します。
        /// </summary>
        public void InsertPage(Page page)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            AssertNotDisposed();
            Open();
            
            if (this.InsertEntity<Page>("page", page)) {
                this.OnPageListChanged(EventArgs.Empty);
                this.OnPageCreated(new EntityEventArgs(page.Id));
            }
        }
        
        #endregion
        
        #region Update
        
        /// <summary>
        /// このリポジトリ内に格納されている IO.Operations.RepositoryEntity クラスから派生した要素を、指定された情報で更新します。
        /// </summary>
        public void UpdateEntity(IRepositoryEntity entity)
        {
            // Calls the entity's own Update with this repository, with only a null check first.
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }
            
            entity.Update(this);
        }
        
        /// <summary>
        /// リポジトリの設定を更新します。
        /// </summary>
        public void UpdateRepositoryEntry(RepositoryEntry entry)
        {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            AssertNotDisposed();
            Open();
            
            // The cached settings object is refreshed only after the row update has succeeded, so
            // Property never shows values the database refused.
            if (this.UpdateEntity<RepositoryEntry>("repository", entry)) {
                this.repositoryEntry.Copy(entry);
            }
        }
        
        /// <summary>
        /// コンテンツを更新します。
        /// </summary>
        public void UpdateContent(Content content)
        {
            if (content == null) {
                throw new ArgumentNullException("content");
            }
            AssertNotDisposed();
            Open();
            
            this.UpdateEntity<Content>("content", content);
        }
        
        /// <summary>
        /// エントリを更新します。
        /// </summary>
        public void UpdateEntry(Entry entry)
        {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            AssertNotDisposed();
            Open();
            
            // Updates raise only the item event. The list event is left out because no entry was
            // added or removed.
            if (this.UpdateEntity<Entry>("entry", entry)) {
                this.OnEntryUpdated(new EntityEventArgs(entry.Id));
            }
        }
        
        /// <summary>
        /// エントリノードを更新します。
        /// </summary>
        public void UpdateEntryNode(EntryNode node)
        {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            AssertNotDisposed();
            Open();
            
            if (this.UpdateEntity<EntryNode>("entry_node", node)) {
                this.OnNodeUpdated(new EntityEventArgs(node.Id));
            }
        }
        
        /// <summary>
        /// ページを更新します。
        /// </summary>
        public void UpdatePage(Page page)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            AssertNotDisposed();
            Open();
            
            if (this.UpdateEntity<Page>("page", page)) {
                this.OnPageUpdated(new EntityEventArgs(page.Id));
            }
        }
        
        #endregion
        
        #region Delete
        
        /// <summary>
        /// このリポジトリ内から指定された IO.Operations.RepositoryEntity クラスから派生した要素へ、要素を削除してよいかどうか確認して削除します。
        /// </summary>
        public void DeleteEntity(IRepositoryEntity entity)
        {
            // Calls the entity's own Delete with this repository, with only a null check first.
            if (entity == null) {
                throw new ArgumentNullException("entity");
            }
            
            entity.Delete(this);
        }
        
        /// <summary>
        /// リポジトリ内からコンテンツを削除します。
        /// </summary>
        public void DeleteContent(Content content)
        {
            if (content == null) {
                throw new ArgumentNullException("content");
            }
            AssertNotDisposed();
            Open();
            
            // Content deletion raises no event.
            this.DeleteEntity<Content>("content", content);
        }
        
        /// <summary>
        /// リポジトリ内からエントリを削除します。
        /// </summary>
        public void DeleteEntry(Entry entry)
        {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            AssertNotDisposed();
            Open();
            
            // List and item events fire only when a row was actually removed from the entity
            // table.
            if (this.DeleteEntity<Entry>("entry", entry)) {
                this.OnEntryListChanged(EventArgs.Empty);
                this.OnEntryDeleted(new EntityEventArgs(entry.Id));
            }
        }
        
        /// <summary>
        /// リポジトリ内からエントリノードを削除します。
        /// </summary>
        public void DeleteEntryNode(EntryNode node)
        {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            AssertNotDisposed();
            Open();
            
            if (this.DeleteEntity<EntryNode>("entry_node", node)) {
                this.OnNodeListChanged(EventArgs.Empty);
                this.OnNodeDeleted(new EntityEventArgs(node.Id));
            }
        }
        
        /// <summary>
        /// リポジトリ内からページを削除します。
        /// </summary>
        public void DeletePage(Page page)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            AssertNotDisposed();
            Open();
            
            if (this.DeleteEntity<Page>("page", page)) {
                this.OnPageListChanged(EventArgs.Empty);
                this.OnPageDeleted(new EntityEventArgs(page.Id));
            }
        }
        
        #endregion
        
        /// <summary>
        /// リポジトリ内で指定した ID を持つ IO.Operations.RepositoryEntity クラスから派生した要素を格納しているかどうかを示す値を返します。
        /// </summary>
        public Boolean ContainsEntity(Int64 id)
        {
            // Checks the cache first and then the shared entity table, which holds one row for
            // each entity of every kind, so the answer does not depend on the entity's class.
            AssertNotDisposed();
            Open();
            
            return this.entityCache.ContainsKey(id) || this.database.ContainsRow("entity", id);
        }
        
        /// <summary>
        /// リポジトリから IO.Operations.RepositoryEntity クラスから派生した特定の型の要素を取得します。
        /// </summary>
        public TEntity FindEntity<TEntity>(Int64 id)
            where TEntity: class, IRepositoryEntity
        {
            AssertNotDisposed();
            Open();
            
            Object cacheEntity;
            // A cache hit returns at once. If the cached object is of another class, the result is
            // null and the database is not consulted.
            if (this.entityCache.TryGetValue(id, out cacheEntity)) {
                return cacheEntity as TEntity;
            }
            
            // On a miss, the entity table gives the stored type id, and that id must map to
            // TEntity or to a class assignable to it. For example, an EntryNode row satisfies
            // FindEntity<INode>, but a Page row does not.
            EntityRow entityRow = this.database.SelectRow<EntityRow>("entity", id);
            String tableName;
            if (entityRow != null && this.IsValidTypeId(entityRow.TypeId, typeof(TEntity)) && this.entityTableNames.TryGetValue(entityRow.TypeId, out tableName)) {
                TEntity entity = this.database.SelectRow<TEntity>(tableName, id);
                if (entity != null) {
                    // Only rows that were found are cached, so an Id that does not exist is
                    // queried again on every call.
                    this.entityCache.Add(id, entity);
                }
                return entity;   
            }
            
            return null;
        }
        
        /// <summary>
        /// リポジトリから IO.Operations.RepositoryEntity クラスから派生した特定の型の要素を列挙する列挙子を取得します。
        /// </summary>
        public IEnumerable<TEntity> FindEntities<TEntity>(IEnumerable<Int64> ids)
            where TEntity: class, IRepositoryEntity
        {
            // This is an iterator, so none of its body runs, including the null check and Open,
            // until the caller starts enumerating. Ids that do not resolve are skipped, so the
            // result can be shorter than ids.
            if (ids == null) {
                throw new ArgumentNullException("ids");
            }
            AssertNotDisposed();
            Open();
            
            foreach (Int64 id in ids) {
                TEntity entity = this.FindEntity<TEntity>(id);
                if (entity != null) {
                    yield return entity;
                }
            }
        }
        
        /// <summary>
        /// 指定したエントリノードに関連付けられた後で編集した最新のコンテンツが存在する場合は、その最新のコンテンツを返します。
        /// そのようなコンテンツが存在しない場合は、指定したノードに関連付けられたコンテンツを返します。
        /// </summary>
        public Content FindSourceContent(EntryNode node)
        {
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            AssertNotDisposed();
            Open();
            
            // A ContentId of 0 means the node follows its entry's newest content, which is the
            // last Id in ContentIds. A nonzero ContentId that cannot be found falls back to the
            // same rule. For example, ContentId 0 with ContentIds [4, 9] gives content 9, while
            // ContentId 4 gives content 4.
            Content content = null;
            Int64 contentId = node.ContentId;
            if (contentId != 0L) {
                content = this.FindEntity<Content>(contentId);
            }
            if (content == null) {
                Entry entry = this.FindEntity<Entry>(node.EntryId);
                // A missing entry, or an entry with no contents, leaves the result null.
                if (entry != null && entry.ContentIds.Count > 0) {
                    content = this.FindEntity<Content>(entry.ContentIds[entry.ContentIds.Count - 1]);
                }
            }
            
            return content;
        }
        
        /// <summary>
        /// 指定したノードに関連付けられたエントリを取得します。
        /// </summary>
        public IEnumerable<Entry> FindSourceEntries(IEnumerable<INode> nodes)
        {
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            AssertNotDisposed();
            Open();
            
            // Keyed by entry Id, so several nodes of one entry yield that entry only once. The
            // result is the dictionary's value collection in dictionary order, not a sorted list.
            Dictionary<Int64, Entry> table = new Dictionary<Int64, Entry>();
            // Nodes are filtered by NodeType before the cast, and the null check after the cast
            // also skips a node that reports Entry but is not an EntryNode instance.
            foreach (INode node in CollectionHelper.FindAll(nodes, delegate(INode node) { return node.NodeType == NodeType.Entry; })) {
                EntryNode entryNode = node as EntryNode;
                if (entryNode != null) {
                    if (!table.ContainsKey(entryNode.EntryId)) {
                        Entry entry = this.FindEntity<Entry>(entryNode.EntryId);
                        if (entry != null) {
                            table.Add(entry.Id, entry);
                        }
                    }
                }
            }
            
            return table.Values;
        }
        
        /// <summary>
        /// 指定したノードに関連付けられたエントリのうち、そのエントリの参照ノードが全て指定したノードである単一のノードから成るエントリを取得します。
        /// </summary>
        public IEnumerable<Entry> FindSingleCopiedSourceEntries(IEnumerable<INode> nodes)
        {
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            AssertNotDisposed();
            Open();
            
            // The Ids of all non-null nodes are sorted so that List.BinarySearch can test whether
            // each referenced node Id is in the given set.
            List<Int64> nodeIds = new List<Int64>(CollectionHelper.Convert(CollectionHelper.FindAll(nodes, delegate(INode node) { return node != null; }), delegate(INode node) { return node != null ? node.Id : 0L; }));
            nodeIds.Sort();
            Dictionary<Int64, Entry> copyTable = new Dictionary<Int64, Entry>();
            Dictionary<Int64, Entry> remainTable = new Dictionary<Int64, Entry>();
            foreach (INode node in CollectionHelper.FindAll(nodes, delegate(INode node) { return node != null; })) {
                if (node.NodeType == NodeType.Entry) {
                    EntryNode entryNode = node as EntryNode;
                    // Each entry is classified only once. copyTable holds entries whose referenced
                    // nodes are all in the given set. remainTable holds the others and serves only
                    // to stop an entry from being looked up and classified a second time.
                    if (entryNode != null && !copyTable.ContainsKey(entryNode.EntryId) && !remainTable.ContainsKey(entryNode.EntryId)) {
                        Entry entry = this.FindEntity<Entry>(entryNode.EntryId);
                        if (entry != null) {
                            IList<Int64> referencedNodeIds = entry.ReferencedNodeIds;
                            // Example: given nodes 3 and 7, an entry referencing [3, 7] goes to
                            // copyTable and one referencing [3, 12] goes to remainTable.
                            // NewNodeDeleteOperation deletes the first kind together with the
                            // nodes.
                            if (CollectionHelper.MatchesAll(referencedNodeIds, delegate(Int64 nodeId) { return nodeIds.BinarySearch(nodeId) >= 0; })) {
                                copyTable.Add(entry.Id, entry);
                            }
                            else {
                                remainTable.Add(entry.Id, entry);
                            }
                        }
                    }
                }
            }
            
            // Sorted by Id, so the order of the result does not depend on dictionary order.
            List<Entry> list = new List<Entry>(copyTable.Values);
            list.Sort(EntityHelper.CompareById);
            
            return list;
        }
        
        /// <summary>
        /// 指定したエントリを参照するノードを含むページのうち、重複のないものを列挙する列挙子を取得します。
        /// </summary>
        public IEnumerable<Page> FindReferencedPages(Entry entry)
        {
            if (entry == null) {
                throw new ArgumentNullException("entry");
            }
            AssertNotDisposed();
            Open();
            
            Dictionary<Int64, Page> table = new Dictionary<Int64, Page>();
            // FindEntities skips referenced node Ids that no longer resolve. Each page is looked
            // up once, however many of the entry's nodes it holds, and the pages are returned in
            // Id order.
            foreach (EntryNode node in this.FindEntities<EntryNode>(entry.ReferencedNodeIds)) {
                if (!table.ContainsKey(node.ContainingPageId)) {
                    Page page = this.FindEntity<Page>(node.ContainingPageId);
                    if (page != null) {
                        table.Add(page.Id, page);
                    }
                }
            }
            
            List<Page> list = new List<Page>(table.Values);
            list.Sort(EntityHelper.CompareById);
            
            return list;
        }
        
        /// <summary>
        /// 指定したノードリストに含まれるエントリノードを列挙する列挙子を取得します。
        /// </summary>
        public IEnumerable<EntryNode> SelectEntryNodes(IEnumerable<INode> nodes)
        {
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            
            // Filters the given sequence by class, lazily, without calling Open or touching the
            // database. As with any iterator, the null check runs only when enumeration starts.
            foreach (INode node in nodes) {
                EntryNode entryNode = node as EntryNode;
                if (entryNode != null) {
                    yield return entryNode;
                }
            }
        }
        
        /// <summary>
        /// 指定されたテキストフィルター順が条件に一致するような指定されたページに含まれるエントリノードのリストを取得します。
        /// </summary>
        public IList<EntryNode> SearchEntryNodes(IEnumerable<Page> pages, ITextFilter filter)
        {
            if (pages == null) {
                throw new ArgumentNullException("pages");
            }
            if (filter == null) {
                throw new ArgumentNullException("filter");
            }
            AssertNotDisposed();
            Open();
            
            // A filter that is not ready gives an empty array without reading any page.
            if (!filter.IsReady) {
                return new EntryNode[0];
            }
            
            // Node Ids of all non-null pages are gathered in page order; a node Id listed on two
            // pages is gathered twice.
            List<Int64> nodeIds = new List<Int64>();
            foreach (Page page in pages) {
                if (page != null) {
                    nodeIds.AddRange(page.NodeIds);
                }
            }
            // Every entry node is loaded in one pass, so the FindEntity calls in the loops below
            // are served from the cache and do not cost one query per Id. Entries and contents are
            // preloaded the same way further down.
            this.CacheAll<EntryNode>();
            Dictionary<Int64, Int64> entryIds = new Dictionary<Int64, Int64>();
            Dictionary<Int64, Int64> contentIds = new Dictionary<Int64, Int64>();
            foreach (Int64 nodeId in nodeIds) {
                EntryNode node = this.FindEntity<INode>(nodeId) as EntryNode;
                if (node != null) {
                    Int64 entryId = node.EntryId;
                    // Zero marks a node that has no entry; only distinct nonzero entry Ids are
                    // kept.
                    if (entryId != 0L && !entryIds.ContainsKey(entryId)) {
                        entryIds.Add(entryId, entryId);
                    }
                    Int64 contentId = node.ContentId;
                    if (contentId != 0L && !contentIds.ContainsKey(contentId)) {
                        contentIds.Add(contentId, contentId);
                    }
                }
            }
            this.CacheAll<Entry>();
            // For each collected entry, its newest content Id (the last in ContentIds) is recorded
            // too, which matches the fallback used by FindSourceContent.
            foreach (Int64 entryId in entryIds.Keys) {
                Entry entry = this.FindEntity<Entry>(entryId);
                if (entry != null && entry.ContentIds.Count > 0) {
                    Int64 contentId = entry.ContentIds[entry.ContentIds.Count - 1];
                    if (contentId != 0L && !contentIds.ContainsKey(contentId)) {
                        contentIds.Add(contentId, contentId);
                    }
                }
            }
            this.CacheAll<Content>();
            List<EntryNode> list = new List<EntryNode>();
            Dictionary<Int64, Content> idContents = new Dictionary<Int64, Content>();
            // The second pass walks the nodes in page order and tests each node's source content
            // against the filter. Once a content has matched, later nodes that show the same
            // content are added without calling Matches again. For example, nodes A and B both
            // showing content 9, whose Body matches, give [A, B] after one Matches call.
            foreach (Int64 nodeId in nodeIds) {
                EntryNode node = this.FindEntity<INode>(nodeId) as EntryNode;
                if (node != null) {
                    Content content = FindSourceContent(node);
                    if (content != null) {
                        Int64 contentId = content.Id;
                        if (idContents.ContainsKey(contentId)) {
                            list.Add(node);
                        }
                        else if (filter.Matches(content.Body)) {
                            list.Add(node);
                            idContents.Add(contentId, content);
                        }
                    }
                }
            }
            
            return list;
        }
        
        /// <summary>
        /// EntryListChanged イベントを発生させます。
        /// </summary>
        protected virtual void OnEntryListChanged(EventArgs e)
        {
            // The event is raised only when a handler is attached. The same pattern is used by
            // every On method below, and each is virtual so that a subclass can override how the
            // event is raised.
            if (this.EntryListChanged != null) {
                this.EntryListChanged(this, e);
            }
        }
        
        /// <summary>
        /// EntryCreated イベントを発生させます。
        /// </summary>
        protected virtual void OnEntryCreated(EntityEventArgs e)
        {
            if (this.EntryCreated != null) {
                this.EntryCreated(this, e);
            }
        }
        
        /// <summary>
        /// EntryUpdated イベントを発生させます。
        /// </summary>
        protected virtual void OnEntryUpdated(EntityEventArgs e)
        {
            if (this.EntryUpdated != null) {
                this.EntryUpdated(this, e);
            }
        }
        
        /// <summary>
        /// EntryDeleted イベントを発生させます。
        /// </summary>
        protected virtual void OnEntryDeleted(EntityEventArgs e)
        {
            if (this.EntryDeleted != null) {
                this.EntryDeleted(this, e);
            }
        }
        
        /// <summary>
        /// NodeListChanged イベントを発生させます。
        /// </summary>
        protected virtual void OnNodeListChanged(EventArgs e)
        {
            if (this.NodeListChanged != null) {
                this.NodeListChanged(this, e);
            }
        }
        
        /// <summary>
        /// NodeCreated イベントを発生させます。
        /// </summary>
        protected virtual void OnNodeCreated(EntityEventArgs e)
        {
            if (this.NodeCreated != null) {
                this.NodeCreated(this, e);
            }
        }
        
        /// <summary>
        /// NodeUpdated イベントを発生させます。
        /// </summary>
        protected virtual void OnNodeUpdated(EntityEventArgs e)
        {
            if (this.NodeUpdated != null) {
                this.NodeUpdated(this, e);
            }
        }
        
        /// <summary>
        /// NodeDeleted イベントを発生させます。
        /// </summary>
        protected virtual void OnNodeDeleted(EntityEventArgs e)
        {
            if (this.NodeDeleted != null) {
                this.NodeDeleted(this, e);
            }
        }
        
        /// <summary>
        /// PageListChanged イベントを発生させます。
        /// </summary>
        protected virtual void OnPageListChanged(EventArgs e)
        {
            if (this.PageListChanged != null) {
                this.PageListChanged(this, e);
            }
        }
        
        /// <summary>
        /// PageCreated イベントを発生させます。
        /// </summary>
        protected virtual void OnPageCreated(EntityEventArgs e)
        {
            if (this.PageCreated != null) {
                this.PageCreated(this, e);
            }
        }
        
        /// <summary>
        /// PageUpdated イベントを発生させます。
        /// </summary>
        protected virtual void OnPageUpdated(EntityEventArgs e)
        {
            if (this.PageUpdated != null) {
                this.PageUpdated(this, e);
            }
        }
        
        /// <summary>
        /// PageDeleted イベントを発生させます。
        /// </summary>
        protected virtual void OnPageDeleted(EntityEventArgs e)
        {
            if (this.PageDeleted != null) {
                this.PageDeleted(this, e);
            }
        }
        
        #region Version2
        
        /// <summary>
        /// Null before the first Open and after Close. Open replaces it whenever it is null or
        /// closed.
        /// </summary>
        private Database                                database;
        /// <summary>
        /// Filled only by Open from the entity_type rows. IsValidTypeId reads it to check a stored
        /// type id against the class a caller asked for.
        /// </summary>
        private Dictionary<Int64, Type>                 entityTypes;
        /// <summary>
        /// The reverse of entityTypes. A class that is not listed here cannot be created, inserted
        /// or bulk-loaded.
        /// </summary>
        private Dictionary<Type, Int64>                 entityTypeIds;
        /// <summary>
        /// Maps a type id to its table name; for example, the EntryNode id maps to entry_node.
        /// </summary>
        private Dictionary<Int64, String>               entityTableNames;
        /// <summary>
        /// Holds every entity that has been loaded or written since the last Close or ClearCache,
        /// whatever its class.
        /// </summary>
        private Dictionary<Int64, Object>               entityCache;
        /// <summary>
        /// Stays null until it is assigned; the DatabaseFileName getter reports that as an empty
        /// string.
        /// </summary>
        private String                                  databaseFileName;
        private RepositoryEntry                         repositoryEntry;
        
        /// <summary>
        /// Each column pairs a name with getter and setter delegates that cast the row object.
        /// Every row of this table must therefore be the EntityTypeRow that RowActivator creates.
        /// </summary>
        private static TableDefinition CreateEntityTypeTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "entity_type",
                RowActivator = delegate() {
                    return new EntityTypeRow();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((EntityTypeRow)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntityTypeRow)row).Id = value;
                }
            });
            // name is unique, so each of the five kind names can be stored only once.
            table.AppendColumn(new TextColumnDefinition {
                Name = "name",
                Unique = true,
                ValueGetter = delegate(Object row) {
                    return ((EntityTypeRow)row).Name;
                },
                ValueSetter = delegate(Object row, String value) {
                    ((EntityTypeRow)row).Name = value;
                }
            });
            return table;
        }
        
        /// <summary>
        /// One row for each entity of any kind. It supplies the shared Id space and the type id
        /// that leads to the kind's own table.
        /// </summary>
        private static TableDefinition CreateEntityTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "entity",
                RowActivator = delegate() {
                    return new EntityRow();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((EntityRow)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntityRow)row).Id = value;
                }
            });
            // type_id holds an Id from entity_type; IsValidTypeId checks it when an entity is
            // found by Id.
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "type_id",
                ValueGetter = delegate(Object row) {
                    return ((EntityRow)row).TypeId;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntityRow)row).TypeId = value;
                }
            });
            return table;
        }
        
        /// <summary>
        /// Holds the repository settings row that Open loads into repositoryEntry.
        /// </summary>
        private static TableDefinition CreateRepositoryTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "repository",
                RowActivator = delegate() {
                    return new RepositoryEntry();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((RepositoryEntry)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((RepositoryEntry)row).Id = value;
                }
            });
            // Times are stored as text: the getter encodes them through
            // Serializer.EncodeDateTimeUtc and the setter decodes them into the nullable
            // CreationTime.
            table.AppendColumn(new TextColumnDefinition {
                Name = "time_created",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeDateTimeUtc(((RepositoryEntry)row).CreationTime);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((RepositoryEntry)row).CreationTime = Serializer.DecodeDateTimeNullable(value);
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "name",
                ValueGetter = delegate(Object row) {
                    return ((RepositoryEntry)row).Name;
                },
                ValueSetter = delegate(Object row, String value) {
                    ((RepositoryEntry)row).Name = value;
                }
            });
            return table;
        }
        
        /// <summary>
        /// One row for each stored version of an entry's text.
        /// </summary>
        private static TableDefinition CreateContentTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "content",
                RowActivator = delegate() {
                    return new Content();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((Content)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((Content)row).Id = value;
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "time_created",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeDateTimeUtc(((Content)row).CreationTime);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Content)row).CreationTime = Serializer.DecodeDateTimeNullable(value);
                }
            });
            // version is written as a 64-bit integer and cast back to Int32 on read, as
            // LastContentVersion is in the entry table.
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "version",
                ValueGetter = delegate(Object row) {
                    return ((Content)row).Version;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((Content)row).Version = (Int32)value;
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "body",
                ValueGetter = delegate(Object row) {
                    return ((Content)row).Body;
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Content)row).Body = value;
                }
            });
            // ref_entry_id holds the Id of the entry that owns this content.
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "ref_entry_id",
                ValueGetter = delegate(Object row) {
                    return ((Content)row).ContainingEntryId;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((Content)row).ContainingEntryId = value;
                }
            });
            return table;
        }
        
        /// <summary>
        /// An entry's text history and the nodes that show it are kept as Id lists in this table,
        /// not as separate link tables.
        /// </summary>
        private static TableDefinition CreateEntryTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "entry",
                RowActivator = delegate() {
                    return new Entry();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((Entry)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((Entry)row).Id = value;
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "time_created",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeDateTimeUtc(((Entry)row).CreationTime);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Entry)row).CreationTime = Serializer.DecodeDateTimeNullable(value);
                }
            });
            // time_modified is the column that NewEntryUpdateModificationTimeOperation changes
            // when an entry's text is edited.
            table.AppendColumn(new TextColumnDefinition {
                Name = "time_modified",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeDateTimeUtc(((Entry)row).ModificationTime);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Entry)row).ModificationTime = Serializer.DecodeDateTimeNullable(value);
                }
            });
            table.AppendColumn(new BooleanColumnDefinition {
                Name = "readonly",
                ValueGetter = delegate(Object row) {
                    return ((Entry)row).ReadOnly;
                },
                ValueSetter = delegate(Object row, Boolean value) {
                    ((Entry)row).ReadOnly = value;
                }
            });
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "last_content_version",
                ValueGetter = delegate(Object row) {
                    return ((Entry)row).LastContentVersion;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((Entry)row).LastContentVersion = (Int32)value;
                }
            });
            // ContentIds and ReferencedNodeIds are packed into blobs with VarIntEncoding. On read,
            // Decode is given the entry's existing list to fill.
            table.AppendColumn(new BlobColumnDefinition {
                Name = "content_ids",
                ValueGetter = delegate(Object row) {
                    return IO.Encodings.VarIntEncoding.Encode(((Entry)row).ContentIds);
                },
                ValueSetter = delegate(Object row, Byte[] value) {
                    IO.Encodings.VarIntEncoding.Decode(((Entry)row).ContentIds, value);
                }
            });
            table.AppendColumn(new BlobColumnDefinition {
                Name = "ref_node_ids",
                ValueGetter = delegate(Object row) {
                    return IO.Encodings.VarIntEncoding.Encode(((Entry)row).ReferencedNodeIds);
                },
                ValueSetter = delegate(Object row, Byte[] value) {
                    IO.Encodings.VarIntEncoding.Decode(((Entry)row).ReferencedNodeIds, value);
                }
            });
            return table;
        }
        
        /// <summary>
        /// x and y store IndentLevel and LineIndex, the two parts that make up a node's Location,
        /// the Vector2I that the location-based Build methods read and write.
        /// </summary>
        private static TableDefinition CreateEntryNodeTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "entry_node",
                RowActivator = delegate() {
                    return new EntryNode();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((EntryNode)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntryNode)row).Id = value;
                }
            });
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "x",
                ValueGetter = delegate(Object row) {
                    return ((EntryNode)row).IndentLevel;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntryNode)row).IndentLevel = (Int32)value;
                }
            });
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "y",
                ValueGetter = delegate(Object row) {
                    return ((EntryNode)row).LineIndex;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntryNode)row).LineIndex = (Int32)value;
                }
            });
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "ref_page_id",
                ValueGetter = delegate(Object row) {
                    return ((EntryNode)row).ContainingPageId;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntryNode)row).ContainingPageId = value;
                }
            });
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "entry_id",
                ValueGetter = delegate(Object row) {
                    return ((EntryNode)row).EntryId;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntryNode)row).EntryId = value;
                }
            });
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "content_id",
                ValueGetter = delegate(Object row) {
                    return ((EntryNode)row).ContentId;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((EntryNode)row).ContentId = value;
                }
            });
            // The style is stored as text through Serializer.EncodeEnum and parsed back as
            // EntryNodeStyle.
            table.AppendColumn(new TextColumnDefinition {
                Name = "style",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeEnum(((EntryNode)row).Style);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((EntryNode)row).Style = Serializer.DecodeEnum<EntryNodeStyle>(value);
                }
            });
            return table;
        }
        
        /// <summary>
        /// A page's own columns plus the ordered list of its node Ids.
        /// </summary>
        private static TableDefinition CreatePageTableDefinition()
        {
            TableDefinition table = new TableDefinition {
                Name = "page",
                RowActivator = delegate() {
                    return new Page();
                }
            };
            table.AppendColumn(new IntegerColumnDefinition {
                Name = "id",
                PrimaryKey = true,
                ValueGetter = delegate(Object row) {
                    return ((Page)row).Id;
                },
                ValueSetter = delegate(Object row, Int64 value) {
                    ((Page)row).Id = value;
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "time_created",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeDateTimeUtc(((Page)row).CreationTime);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Page)row).CreationTime = Serializer.DecodeDateTimeNullable(value);
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "time_modified",
                ValueGetter = delegate(Object row) {
                    return Serializer.EncodeDateTimeUtc(((Page)row).ModificationTime);
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Page)row).ModificationTime = Serializer.DecodeDateTimeNullable(value);
                }
            });
            table.AppendColumn(new BooleanColumnDefinition {
                Name = "readonly",
                ValueGetter = delegate(Object row) {
                    return ((Page)row).ReadOnly;
                },
                ValueSetter = delegate(Object row, Boolean value) {
                    ((Page)row).ReadOnly = value;
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "name",
                ValueGetter = delegate(Object row) {
                    return ((Page)row).Name;
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Page)row).Name = value;
                }
            });
            table.AppendColumn(new TextColumnDefinition {
                Name = "title",
                ValueGetter = delegate(Object row) {
                    return ((Page)row).Title;
                },
                ValueSetter = delegate(Object row, String value) {
                    ((Page)row).Title = value;
                }
            });
            table.AppendColumn(new BooleanColumnDefinition {
                Name = "pinned",
                ValueGetter = delegate(Object row) {
                    return ((Page)row).Pinned;
                },
                ValueSetter = delegate(Object row, Boolean value) {
                    ((Page)row).Pinned = value;
                }
            });
            // node_ids keeps the page's node order as a VarInt blob, in the same encoding as the
            // entry lists.
            table.AppendColumn(new BlobColumnDefinition {
                Name = "node_ids",
                ValueGetter = delegate(Object row) {
                    return IO.Encodings.VarIntEncoding.Encode(((Page)row).NodeIds);
                },
                ValueSetter = delegate(Object row, Byte[] value) {
                    IO.Encodings.VarIntEncoding.Decode(((Page)row).NodeIds, value);
                }
            });
            return table;
        }
        
        /// <summary>
        /// True when typeId is registered and its class can be assigned to entityType. For example,
        /// the EntryNode id passes for INode and for EntryNode but fails for Page; an unregistered
        /// id always fails.
        /// </summary>
        private Boolean IsValidTypeId(Int64 typeId, Type entityType)
        {
            Type type;
            return this.entityTypes.TryGetValue(typeId, out type) && entityType.IsAssignableFrom(type);
        }
        
        /// <summary>
        /// Assigns the Id by creating an entity row stamped with the class's type id, copies that
        /// row's Id onto the entity, then inserts the entity into its own table under the same Id
        /// and caches it. Returns null when TEntity has no registered type id, which is the case
        /// before Open and for any class outside the five kinds.
        /// </summary>
        private TEntity CreateEntity<TEntity>(String tableName, TEntity entity)
            where TEntity : class, IRepositoryEntity
        {
            Int64 typeId;
            if (this.entityTypeIds.TryGetValue(typeof(TEntity), out typeId)) {
                EntityRow row = new EntityRow {
                    TypeId = typeId
                };
                this.database.CreateRow<EntityRow>("entity", row);
                entity.Id = row.Id;
                this.database.InsertRow<TEntity>(tableName, entity);
                this.entityCache.Add(entity.Id, entity);
                return entity;
            }
            return null;
        }
        
        private Boolean InsertEntity<TEntity>(String tableName, TEntity entity)
            where TEntity : class, IRepositoryEntity
        {
            // An Id of 0 means the object has never been stored, so it goes through CreateEntity.
            // Comparing the result with the same object turns CreateEntity's null into false.
            if (entity.Id == 0L) {
                return this.CreateEntity<TEntity>(tableName, entity) == entity;
            }
            
            Int64 typeId;
            if (this.entityTypeIds.TryGetValue(typeof(TEntity), out typeId)) {
                // A nonzero Id is reused as it stands for both the entity row and the typed row.
                EntityRow row = new EntityRow {
                    Id = entity.Id,
                    TypeId = typeId
                };
                // The cache entry is added only when both inserts report success. The Id must not
                // be cached already, since Dictionary.Add throws on a duplicate key.
                if (this.database.InsertRow<EntityRow>("entity", row) && this.database.InsertRow<TEntity>(tableName, entity)) {
                    this.entityCache.Add(entity.Id, entity);
                    return true;
                }
            }
            
            return false;
        }
        
        private Boolean UpdateEntity<TEntity>(String tableName, TEntity entity)
            where TEntity : class, IRepositoryEntity
        {
            // On success the given object becomes the cached instance for its Id, replacing any
            // other object cached under it, so later FindEntity calls return this one.
            if (this.database.UpdateRow<TEntity>(tableName, entity)) {
                if (this.entityCache.ContainsKey(entity.Id)) {
                    this.entityCache[entity.Id] = entity;
                }
                else {
                    this.entityCache.Add(entity.Id, entity);
                }
                return true;
            }
            return false;
        }
        
        private Boolean DeleteEntity<TEntity>(String tableName, TEntity entity)
            where TEntity : class, IRepositoryEntity
        {
            // Success depends on the entity row: the typed row is removed only after it, and that
            // second delete's result is not checked. The Id also leaves the cache.
            if (this.database.DeleteRow("entity", entity.Id)) {
                this.database.DeleteRow(tableName, entity.Id);
                this.entityCache.Remove(entity.Id);
                return true;
            }
            return false;
        }
        
        #endregion
        
        #region IDisposable
        
        /// <summary>
        /// このリポジトリが使用している全てのリソースを解放します。
        /// </summary>
        public void Dispose()
        {
            // Always takes the explicit path, which closes the database before the object is
            // marked disposed.
            this.Dispose(true);
        }
        
        /// <summary>
        /// マネージオブジェクトとアンマネージオブジェクトを必要に応じて解放します。
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // Close, which saves and drops the database, runs only for explicit disposal; disposed
            // is set either way. From then on, AssertNotDisposed throws.
            if (disposing) {
                this.Close();
            }
            this.disposed = true;
        }
        
        /// <summary>
        /// Called first by the members that reach the database and by every Build method. Close,
        /// SaveChanges, ClearCache and the DatabaseFileName setter do not call it.
        /// </summary>
        protected void AssertNotDisposed()
        {
            if (this.disposed) {
                throw new ObjectDisposedException(null);
            }
        }
        private Boolean disposed;
        
        #endregion
        
        #region OperationBuilder
        
        /// <summary>
        /// 操作の実行時に保存される実行回数を取得します。
        /// </summary>
        public Int32 OperationCount
        {
            // A plain counter with no bounds checking, changed only by the three methods below;
            // nothing else in this class reads it.
            get;
            private set;
        }
        
        /// <summary>
        /// 操作の実行時に保存される実行回数を 0 に設定します。
        /// </summary>
        public void ResetOperationCount()
        {
            this.OperationCount = 0;
        }
        
        /// <summary>
        /// 操作の実行時に保存される実行回数を 1 増加します。
        /// </summary>
        public void IncrementOperationCount()
        {
            ++this.OperationCount;
        }
        
        /// <summary>
        /// 操作の実行時に保存される実行回数を 1 減少します。
        /// </summary>
        public void DecrementOperationCount()
        {
            --this.OperationCount;
        }
        
        /// <summary>
        /// 指定した値へリポジトリ名を変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeNameOperation(String value)
        {
            // Every Build method follows the same frame: argument checks, AssertNotDisposed, the
            // OperationTime check and Open, then a try block whose finally clears OperationTime
            // whether the build returns an operation, returns null or throws.
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                // The change is made against the long-lived repositoryEntry, and its Next step
                // writes that entity back through the operation's context.
                operation.Append(this.NewRepositoryChangeNameOperation(operation.OperationContext, this.repositoryEntry, value));
                operation.OldView = this.View.CreateCopy();
                // Nothing here changes the view, so OldView and NewView share one copy.
                operation.NewView = operation.OldView;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定した値へエントリノードの読み取り専用状態を変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeEntryReadOnlyOperation(Page page, IEnumerable<EntryNode> nodes, Boolean value)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // Keeps the non-null nodes on this page, maps each to its entry, and drops nodes
                // whose entry is not found. An entry reached from two selected nodes appears twice
                // and gets two change operations. An empty result returns null.
                IList<Entry> entries = CollectionHelper.ToList(CollectionHelper.FindAll(CollectionHelper.Convert(CollectionHelper.FindAll(nodes, delegate(EntryNode node) { return node != null && node.ContainingPageId == page.Id; }), delegate(EntryNode node) { return this.FindEntity<Entry>(node.EntryId); }), delegate(Entry entry) { return entry != null; }));
                if (CollectionHelper.IsNullOrEmpty(entries)) {
                    return null;
                }
                RepositoryOperation operation = new RepositoryOperation(this);
                foreach (Entry entry in entries) {
                    operation.Append(this.NewEntryChangeReadOnlyOperation(operation.OperationContext, entry, value));
                }
                // The page's modification time is updated once, after all of the entry changes.
                operation.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = operation.OldView;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定した値へエントリノードの本文を最新のコンテンツを使用して変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeEntryBodyOperation(Page page, EntryNode node, Int32 version, String value)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (node == null) {
                throw new ArgumentNullException("node");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // The method returns null when the node is on another page, when its entry or
                // source content is missing, or when the new value equals the current body under
                // ordinal comparison. An edit that changes nothing therefore builds no operation.
                if (node.ContainingPageId != page.Id) {
                    return null;
                }
                Entry entry = this.FindEntity<Entry>(node.EntryId);
                if (entry == null) {
                    return null;
                }
                Content content = this.FindSourceContent(node);
                if (content == null || String.Equals(value, content.Body, StringComparison.Ordinal)) {
                    return null;
                }
                RepositoryOperation operation = new RepositoryOperation(this);
                // The new content takes the caller's version and OperationTime and belongs to the
                // entry; it still has Id 0 at this point.
                Content newContent = new Content {
                    CreationTime = this.OperationTime, Version = version, Body = value, ContainingEntryId = entry.Id
                };
                // The content is inserted and appended to the entry before the node is detached,
                // so the entry's last content is the new one by the time the node stops pointing
                // at its old one.
                operation.Append(new InsertEntityOperation(this, newContent));
                operation.Append(this.NewEntryUpdateModificationTimeOperation(operation.OperationContext, entry));
                operation.Append(this.NewEntryChangeLastContentVersionOperation(operation.OperationContext, entry, version));
                operation.Append(this.NewEntryInsertContentOperation(operation.OperationContext, entry, newContent));
                // Passing null as the new content detaches the node from any specific version, so
                // FindSourceContent falls back to the entry's last content, which is the one just
                // appended.
                operation.Append(this.NewEntryNodeChangeContentOperation(operation.OperationContext, node, null));
                // The follow-up operation updates the edited page's modification time and
                // refreshes the title of every page that holds a node of this entry, since one
                // entry can appear on several pages.
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                foreach (Page sourcePage in this.FindReferencedPages(entry)) {
                    next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, sourcePage));
                }
                operation.Next = next;
                operation.OldView = this.View.CreateCopy();
                operation.NewView = operation.OldView;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定した位置に指定したテキストを含むエントリを作成する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildCreateEntryNodeOperation(Page page, Vector2I location, String body)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                // A new text starts as content version 1 in an entry whose LastContentVersion is
                // also 1. The node sits at location on the page, and all three objects still have
                // Id 0.
                Content content = new Content {
                    CreationTime = this.OperationTime, Version = 1, Body = body
                };
                Entry entry = new Entry {
                    CreationTime = this.OperationTime, LastContentVersion = 1
                };
                EntryNode entryNode = new EntryNode {
                    Location = location, ContainingPageId = page.Id
                };
                // The three inserts come first and the links after them, because each link refers
                // to the new objects, which hold Id 0 until they are inserted.
                operation.Append(new InsertEntityOperation(this, content));
                operation.Append(new InsertEntityOperation(this, entry));
                operation.Append(new InsertEntityOperation(this, entryNode));
                operation.Append(this.NewContentChangeContainingEntryOperation(operation.OperationContext, content, entry));
                operation.Append(this.NewEntryInsertContentOperation(operation.OperationContext, entry, content));
                operation.Append(this.NewEntryInsertReferencedNodeOperation(operation.OperationContext, entry, entryNode));
                operation.Append(this.NewNodeChangeContainingPageOperation(operation.OperationContext, entryNode, page));
                operation.Append(this.NewEntryNodeChangeEntryOperation(operation.OperationContext, entryNode, entry));
                operation.Append(this.NewPageInsertNodeOperation(operation.OperationContext, page, entryNode));
                // Next updates the page's modification time and title. Its own Next then makes the
                // page current, makes the new node current and makes it the only selected node.
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                operation.OldView = this.View.CreateCopy();
                // NewView is a separate copy from OldView, so the view operations change only the
                // copy and OldView keeps the state from before the edit.
                operation.NewView = this.View.CreateCopy();
                MacroOperation subNext = new MacroOperation();
                subNext.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = page
                });
                subNext.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView) {
                    NewCurrentNode = entryNode
                });
                subNext.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView) {
                    NewSelectedNodes = new EntryNode[] {
                        entryNode
                    }
                });
                next.Next = subNext;
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// ページから指定したノードを削除する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildDeleteNodesOperation(Page page, IEnumerable<INode> nodes)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // Only non-null nodes on this page are deleted; if none is left, the method
                // returns null.
                IList<INode> targetNodes = CollectionHelper.ToList(CollectionHelper.FindAll(nodes, delegate(INode node) { return node != null && node.ContainingPageId == page.Id; }));
                if (CollectionHelper.IsNullOrEmpty(targetNodes)) {
                    return null;
                }
                
                RepositoryOperation operation = new RepositoryOperation(this);
                // Besides the nodes themselves, this also deletes each entry whose referencing
                // nodes are all among targetNodes, together with that entry's contents.
                operation.Append(this.NewNodeDeleteOperation(operation.OperationContext, targetNodes));
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation subNext = new MacroOperation();
                // If the current node is one of those being deleted, a current-node change without
                // NewCurrentNode is scheduled on NewView.
                if (CollectionHelper.MatchesAny(targetNodes, delegate(INode node) { return node != null && node.Id == operation.NewView.CurrentNodeId; })) {
                    subNext.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView));
                }
                // The selection is rebuilt from NewView's Ids, with unresolved Ids dropped by
                // FindEntities, and every deleted node is then removed from it by Id.
                List<INode> selectedNodes = new List<INode>(this.FindEntities<INode>(operation.NewView.SelectedNodeIds));
                foreach (INode node in targetNodes) {
                    selectedNodes.RemoveAll(delegate(INode item) { return item.Id == node.Id; });
                }
                subNext.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView) {
                    NewSelectedNodes = selectedNodes
                });
                next.Next = subNext;
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 先頭位置を指定した位置にして、ページに指定したノードを複製して挿入する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildDuplicateNodesOperation(Page page, Vector2I location, IEnumerable<INode> nodes)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // Only non-null nodes on this page are copied. The copies get Id 0 so that they
                // are inserted as new entities and the originals stay untouched.
                IList<INode> clipNodes = CollectionHelper.ToList(CollectionHelper.FindAll(nodes, delegate(INode node) { return node != null && node.ContainingPageId == page.Id; }));
                if (CollectionHelper.IsNullOrEmpty(clipNodes)) {
                    return null;
                }
                List<INode> insertNodes = new List<INode>(CloneableHelper.CreateCopies<INode>(clipNodes));
                foreach (INode node in insertNodes) {
                    node.Id = 0L;
                }
                insertNodes.Sort(NodeHelper.CompareByLocation);
                
                // The smallest indent is subtracted first, so the leftmost copy starts at indent
                // 0; indents 2 and 3 become 0 and 1.
                Int32 indentLevel = NodeHelper.GetMinimumIndentLevel(insertNodes);
                if (indentLevel > 0) {
                    foreach (INode node in insertNodes) {
                        node.IndentLevel -= indentLevel;
                    }
                }
                
                Int32 lineIndex = 0;
                foreach (INode node in insertNodes) {
                    node.LineIndex = lineIndex;
                    ++lineIndex;
                }
                foreach (INode node in insertNodes) {
                    // Each copy is shifted by location, and Vector2I.Max with Vector2I.Zero keeps
                    // both parts at 0 or above. With location (1, 5), a relative position of (0,
                    // 2) becomes (1, 7).
                    node.Location = Vector2I.Max(Vector2I.Zero, location + node.Location);
                }
                
                RepositoryOperation operation = new RepositoryOperation(this);
                operation.Append(this.NewNodeSlideDownOperation(operation.OperationContext, page, location.Y, NodeHelper.GetMaximumLineIndex(insertNodes) + 1));
                foreach (INode node in insertNodes) {
                    // Each NewNodeInsertOperation yields the insert, the page link, the entry
                    // reference for entry nodes, and the append to the page's node list.
                    operation.Append(this.NewNodeInsertOperation(operation.OperationContext, page, node));
                }
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation nextNext = new MacroOperation();
                // The copies become the selection in NewView, after the page's time and title have
                // been updated.
                nextNext.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView) {
                    NewSelectedNodes = insertNodes
                });
                next.Next = nextNext;
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 新規のページに指定したノードを複製して挿入する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildDuplicateNodesInNewPageOperation(Page page, IEnumerable<INode> nodes)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                IList<INode> clipNodes = CollectionHelper.ToList(CollectionHelper.FindAll(nodes, delegate(INode node) { return node != null && node.ContainingPageId == page.Id; }));
                if (CollectionHelper.IsNullOrEmpty(clipNodes)) {
                    return null;
                }
                Page newPage = new Page {
                    CreationTime = this.OperationTime
                };
                IList<INode> insertNodes = CollectionHelper.ToList(CloneableHelper.CreateCopies<INode>(clipNodes));
                foreach (INode node in insertNodes) {
                    node.Id = 0L;
                }
                Int32 lineIndex = NodeHelper.GetMinimumLineIndex(insertNodes);
                if (lineIndex > 0) {
                    foreach (INode node in insertNodes) {
                        node.LineIndex -= lineIndex;
                    }
                }
                
                RepositoryOperation operation = new RepositoryOperation(this);
                // The page is inserted before its nodes, and the node insert operations then link
                // to the new page object.
                operation.Append(new InsertEntityOperation(this, newPage));
                foreach (INode node in insertNodes) {
                    operation.Append(this.NewNodeInsertOperation(operation.OperationContext, newPage, node));
                }
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, newPage));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, newPage));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation subNext = new MacroOperation();
                // The new page becomes current, the current node is changed without a value, and
                // the copies become the selection.
                subNext.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = newPage
                });
                subNext.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView));
                subNext.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView) {
                    NewSelectedNodes = insertNodes
                });
                next.Next = subNext;
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// テキストファイルから読み込んだ情報を含むインスタンスを指定した位置にインポートする操作を構築します。
        /// </summary>
        public RepositoryOperation BuildImportNodesOperation(Page page, Vector2I location, IRepositoryDocument document)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (document == null) {
                throw new ArgumentNullException("document");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                
                // The document's contents, entries and nodes are indexed by Id, with later
                // duplicates winning. The three copy tables map each document object to the new
                // object that will be inserted in its place.
                Dictionary<Int64, Content> contentTable = ToDictionary(document.Contents);
                Dictionary<Int64, Entry> entryTable = ToDictionary(document.Entries);
                Dictionary<Int64, INode> nodeTable = ToDictionary(document.Nodes);
                Dictionary<Content, Content> contentCopyTable = new Dictionary<Content, Content>();
                Dictionary<Entry, Entry> entryCopyTable = new Dictionary<Entry, Entry>();
                Dictionary<INode, INode> nodeCopyTable = new Dictionary<INode, INode>();
                
                // コピーの作成
                foreach (Entry entry in CollectionHelper.FindAll(entryTable.Values, delegate(Entry entry) { return entry != null && !EntryEqualityComparer.Instance.Equals(entry, this.FindEntity<Entry>(entry.Id)); })) {
                    if (!entryCopyTable.ContainsKey(entry)) {
                        // Contents listed by a copied entry and present in the document are
                        // copied, each once. Contents of entries that are not copied are not
                        // copied either.
                        foreach (Int64 contentId in entry.ContentIds) {
                            Content content;
                            if (contentTable.TryGetValue(contentId, out content) && !contentCopyTable.ContainsKey(content)) {
                                Content contentCopy = content.CreateCopy();
                                contentCopy.Id = 0L;
                                contentCopyTable.Add(content, contentCopy);
                            }
                        }
                        Entry entryCopy = entry.CreateCopy();
                        entryCopy.Id = 0L;
                        // The entry copy starts with empty content and node lists. The append
                        // operations below refill them with references to the copies.
                        entryCopy.ContentIds.Clear();
                        entryCopy.ReferencedNodeIds.Clear();
                        entryCopyTable.Add(entry, entryCopy);
                    }
                }
                // Every non-null node in the document is copied, whichever entry it belongs to.
                foreach (INode node in CollectionHelper.FindAll(nodeTable.Values, delegate(INode node) { return node != null; })) {
                    if (!nodeCopyTable.ContainsKey(node)) {
                        INode nodeCopy = node.CreateCopy();
                        nodeCopy.Id = 0L;
                        nodeCopyTable.Add(node, nodeCopy);
                    }
                }
                
                // 新規の操作
                foreach (KeyValuePair<Content, Content> pair in contentCopyTable) {
                    operation.Append(new InsertEntityOperation(this, pair.Value));
                }
                foreach (KeyValuePair<Entry, Entry> pair in entryCopyTable) {
                    operation.Append(new InsertEntityOperation(this, pair.Value));
                }
                foreach (KeyValuePair<INode, INode> pair in nodeCopyTable) {
                    operation.Append(new InsertEntityOperation(this, pair.Value));
                }
                
                // 変更操作
                foreach (KeyValuePair<Content, Content> pair in contentCopyTable) {
                    Content content = pair.Key, contentCopy = pair.Value;
                    Entry containingEntry, containingEntryCopy;
                    // A content copy is attached to the copy of its owning entry only when that
                    // entry was copied as well.
                    if (entryTable.TryGetValue(content.ContainingEntryId, out containingEntry) && entryCopyTable.TryGetValue(containingEntry, out containingEntryCopy)) {
                        operation.Append(this.NewContentChangeContainingEntryOperation(operation.OperationContext, contentCopy, containingEntryCopy));
                    }
                }
                foreach (KeyValuePair<Entry, Entry> pair in entryCopyTable) {
                    Entry entry = pair.Key, entryCopy = pair.Value;
                    // Content references are appended in the original entry's ContentIds order, so
                    // the last one is still the newest, as FindSourceContent expects.
                    foreach (Int64 contentId in entry.ContentIds) {
                        Content content, contentCopy;
                        if (contentTable.TryGetValue(contentId, out content) && contentCopyTable.TryGetValue(content, out contentCopy)) {
                            operation.Append(this.NewEntryInsertContentOperation(operation.OperationContext, entryCopy, contentCopy));
                        }
                    }
                }
                foreach (KeyValuePair<INode, INode> pair in nodeCopyTable) {
                    INode node = pair.Key, nodeCopy = pair.Value;
                    switch (node.NodeType) {
                    case NodeType.Entry:
                        EntryNode entryNode = node as EntryNode, entryNodeCopy = nodeCopy as EntryNode;
                        if (entryNode != null && entryNodeCopy != null) {
                            Entry containingEntry, containingEntryCopy = null;
                            if (entryTable.TryGetValue(entryNode.EntryId, out containingEntry)) {
                                entryCopyTable.TryGetValue(containingEntry, out containingEntryCopy);
                            }
                            // A node whose entry was copied is pointed at the copy and added to
                            // its references. Otherwise, if the entry exists in the repository,
                            // the node copy is only added to that entry's references and keeps its
                            // EntryId, so it shows that stored entry's text.
                            if (containingEntryCopy != null) {
                                operation.Append(this.NewEntryNodeChangeEntryOperation(operation.OperationContext, entryNodeCopy, containingEntryCopy));
                                operation.Append(this.NewEntryInsertReferencedNodeOperation(operation.OperationContext, containingEntryCopy, entryNodeCopy));
                            }
                            else {
                                Entry copiedEntry = this.FindEntity<Entry>(entryNode.EntryId);
                                if (copiedEntry != null) {
                                    operation.Append(this.NewEntryInsertReferencedNodeOperation(operation.OperationContext, copiedEntry, entryNodeCopy));
                                }
                            }
                            Content content, contentCopy;
                            // The node copy is re-pointed at a pinned content only when that
                            // content was copied; otherwise its ContentId stays as it was copied
                            // from the document.
                            if (contentTable.TryGetValue(entryNode.ContentId, out content) && contentCopyTable.TryGetValue(content, out contentCopy)) {
                                operation.Append(this.NewEntryNodeChangeContentOperation(operation.OperationContext, entryNodeCopy, contentCopy));
                            }
                        }
                        break;
                    }
                }
                
                // The copies are offset by location before their line span is measured; the span
                // is the last line minus the first line, plus one.
                NodeHelper.OffsetLocations(nodeCopyTable.Values, location);
                Int32 copyLineLength = NodeHelper.GetMaximumLineIndex(nodeCopyTable.Values) - NodeHelper.GetMinimumLineIndex(nodeCopyTable.Values) + 1;
                Int32 blankLineCount = NodeHelper.GetBlankLineCount(this.FindEntities<INode>(page.NodeIds), location.Y);
                if (copyLineLength > blankLineCount) {
                    operation.Append(this.NewNodeSlideDownOperation(operation.OperationContext, page, location.Y, location.Y + copyLineLength - blankLineCount));
                }
                foreach (KeyValuePair<INode, INode> pair in nodeCopyTable) {
                    // Every copy is then linked to the page and appended to its node list,
                    // including copies that are not entry nodes.
                    operation.Append(this.NewNodeChangeContainingPageOperation(operation.OperationContext, pair.Value, page));
                    operation.Append(this.NewPageInsertNodeOperation(operation.OperationContext, page, pair.Value));
                }
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                operation.Next = next;
                operation.OldView = this.View.CreateCopy();
                // The view is not changed, so OldView and NewView share one copy.
                operation.NewView = operation.OldView;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// Skips null items. When two items share an Id, the later one replaces the earlier; for
        /// example, Ids [3, 5, 3] keep the second item with Id 3.
        /// </summary>
        private static Dictionary<Int64, TEntity> ToDictionary<TEntity>(IList<TEntity> entities) where TEntity: IEntity
        {
            Dictionary<Int64, TEntity> table = new Dictionary<Int64, TEntity>();
            foreach (TEntity entity in CollectionHelper.FindAll(entities, delegate(TEntity entity) { return entity != null; })) {
                if (table.ContainsKey(entity.Id)) {
                    table[entity.Id] = entity;
                }
                else {
                    table.Add(entity.Id, entity);
                }
            }
            return table;
        }
        
        /// <summary>
        /// 指定したノードの位置を変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeLocationOperation(Page page, IEnumerable<NodeMoveEventItem> items)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (items == null) {
                throw new ArgumentNullException("items");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // Items without a node, or for a node on another page, are ignored. Each remaining
                // item becomes one location change to item.NewLocation, in the order given.
                IList<NodeMoveEventItem> changedItems = CollectionHelper.ToList(CollectionHelper.FindAll(items, delegate(NodeMoveEventItem item) { return item != null && item.Node != null && item.Node.ContainingPageId == page.Id; }));
                if (CollectionHelper.IsNullOrEmpty(changedItems)) {
                    return null;
                }
                
                RepositoryOperation operation = new RepositoryOperation(this);
                foreach (NodeMoveEventItem item in changedItems) {
                    operation.Append(this.NewNodeChangeLocationOperation(operation.OperationContext, item.Node, item.NewLocation));
                }
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                operation.Next = next;
                operation.OldView = this.View.CreateCopy();
                operation.NewView = operation.OldView;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定したエントリノードのスタイルを変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeStyleOperation(Page page, IEnumerable<EntryNode> nodes, EntryNodeStyle value)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            if (nodes == null) {
                throw new ArgumentNullException("nodes");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // The page Id is read once and captured by the filter delegate.
                Int64 pageId = page.Id;
                IList<EntryNode> changedNodes = CollectionHelper.ToList(CollectionHelper.FindAll(nodes, delegate(EntryNode node) { return node != null && node.ContainingPageId == pageId; }));
                if (CollectionHelper.IsNullOrEmpty(changedNodes)) {
                    return null;
                }
                
                RepositoryOperation operation = new RepositoryOperation(this);
                foreach (EntryNode node in changedNodes) {
                    operation.Append(this.NewEntryNodeChangeStyleOperation(operation.OperationContext, node, value));
                }
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                operation.Next = next;
                operation.OldView = this.View.CreateCopy();
                operation.NewView = operation.OldView;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// ページを新規作成する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildCreatePageOperation()
        {
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // The new page is inserted. Next makes it current in NewView and changes the
                // current node and the selection through operations created without values.
                RepositoryOperation operation = new RepositoryOperation(this);
                Page newPage = new Page {
                    CreationTime = this.OperationTime
                };
                operation.Append(new InsertEntityOperation(this, newPage));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation next = new MacroOperation();
                next.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = newPage
                });
                next.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView));
                next.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView));
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// ページを削除する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildDeletePageOperation(Page page)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                // The page's nodes are resolved through FindEntity<INode>; Ids that do not resolve
                // give null, which NewNodeDeleteOperation filters out. The node deletions,
                // including entries left without nodes, come before the page's own delete.
                operation.Append(this.NewNodeDeleteOperation(operation.OperationContext, CollectionHelper.Convert(page.NodeIds, delegate(Int64 nodeId) { return this.FindEntity<INode>(nodeId); })));
                operation.Append(new DeleteEntityOperation(this, page));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation next = new MacroOperation();
                // All three view operations are created without new values.
                next.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView));
                next.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView));
                next.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView));
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定したページとそのノードを複製した新規のページを作成する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildDuplicatePageOperation(Page page)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // The copy gets Id 0, the current OperationTime as its creation time and an empty
                // node list, which the node insert operations refill.
                Page newPage = page.CreateCopy();
                newPage.Id = 0L;
                newPage.CreationTime = this.OperationTime;
                newPage.NodeIds.Clear();
                
                RepositoryOperation operation = new RepositoryOperation(this);
                operation.Append(new InsertEntityOperation(this, newPage));
                // Node copies keep their EntryId, so each one is added to the same entry's
                // references. The duplicated page shows the same entries rather than new copies of
                // them.
                foreach (INode node in CloneableHelper.CreateCopies<INode>(this.FindEntities<INode>(page.NodeIds))) {
                    node.Id = 0L;
                    operation.Append(this.NewNodeInsertOperation(operation.OperationContext, newPage, node));
                }
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation next = new MacroOperation();
                next.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = newPage
                });
                next.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView));
                next.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView));
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// テキストファイルから読み込んだ情報を含む新規のページを作成する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildImportPageOperation(LeveledTextRepositoryDocument document)
        {
            if (document == null) {
                throw new ArgumentNullException("document");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // The last page in the document is the one made current; if GetLast gives null, no
                // operation is built.
                Page newPage = CollectionHelper.GetLast(document.Pages);
                if (newPage == null) {
                    return null;
                }
                
                RepositoryOperation operation = new RepositoryOperation(this);
                // ImportDocumentOperation carries the document's entities; this method adds only
                // the title refresh and the view changes for the page taken from the document.
                operation.Append(new ImportDocumentOperation(this, document));
                MacroOperation next = new MacroOperation();
                next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, newPage));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation subNext = new MacroOperation();
                subNext.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = newPage
                });
                subNext.Append(new ChangeRepositoryViewCurrentNodeOperation(operation.NewView));
                subNext.Append(new ChangeRepositoryViewSelectedNodesOperation(operation.NewView));
                next.Next = subNext;
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定した値へページ名を変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeNameOperation(Page page, String value)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                // Renaming also updates the page's modification time. The read-only and pinned
                // changes below leave it alone.
                operation.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                operation.Append(this.NewPageChangeNameOperation(operation.OperationContext, page, value));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation next = new MacroOperation();
                next.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = page
                });
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定した値へページの読み取り専用状態を変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangeReadOnlyOperation(Page page, Boolean value)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                // Only the flag changes; the page is also made current in NewView so the change is
                // shown on it.
                operation.Append(this.NewPageChangeReadOnlyOperation(operation.OperationContext, page, value));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation next = new MacroOperation();
                next.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = page
                });
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// 指定した値へページの固定状態を変更する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildChangePinnedOperation(Page page, Boolean value)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                RepositoryOperation operation = new RepositoryOperation(this);
                // Same shape as the read-only change: one flag operation, then the page is made
                // current.
                operation.Append(this.NewPageChangePinnedOperation(operation.OperationContext, page, value));
                operation.OldView = this.View.CreateCopy();
                operation.NewView = this.View.CreateCopy();
                MacroOperation next = new MacroOperation();
                next.Append(new ChangeRepositoryViewCurrentPageOperation(operation.NewView) {
                    NewCurrentPage = page
                });
                operation.Next = next;
                return operation;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// ページ内の連続した空白行を整理する操作を構築します。
        /// </summary>
        public RepositoryOperation BuildEditBlankLinesOperation(Page page, Int32 minBlankLineCount, Int32 maxBlankLineCount)
        {
            if (page == null) {
                throw new ArgumentNullException("page");
            }
            // Both counts must be 0 or more and max must be at least min, so the Clamp range used
            // below is never empty.
            if (minBlankLineCount < 0) {
                throw new ArgumentOutOfRangeException("minBlankLineCount");
            }
            if (maxBlankLineCount < 0 || maxBlankLineCount < minBlankLineCount) {
                throw new ArgumentOutOfRangeException("maxBlankLineCount");
            }
            this.AssertNotDisposed();
            this.AssertOperationTimeNotIsNull();
            this.Open();
            try {
                // Ids that do not resolve are dropped; a page with no nodes gives null.
                List<INode> nodes = new List<INode>(CollectionHelper.FindAll(this.FindEntities<INode>(page.NodeIds), delegate(INode node) { return node != null; }));
                if (nodes.Count < 1) {
                    return null;
                }
                nodes.Sort(NodeHelper.CompareByLocation);
                
                Dictionary<INode, Vector2I> changes = new Dictionary<INode, Vector2I>();
                // lineIndex tracks the line where the previous node ends up; the first node never
                // moves.
                Int32 lineIndex = nodes[0].LineIndex;
                for (Int32 i = 1; i < nodes.Count; ++i) {
                    INode beforeNode = nodes[i - 1], node = nodes[i];
                    if (beforeNode != null && node != null) {
                        lineIndex += MathHelper.Clamp((node.LineIndex - beforeNode.LineIndex - 1), minBlankLineCount, maxBlankLineCount) + 1;
                        if (lineIndex != node.LineIndex) {
                            // Only nodes that actually move get a change, and each keeps its
                            // indent.
                            changes.Add(node, new Vector2I(node.IndentLevel, lineIndex));
                        }
                    }
                }
                // When no node moves, null is returned instead of an operation with nothing in it.
                if (changes.Count > 0) {
                    RepositoryOperation operation = new RepositoryOperation(this);
                    foreach (KeyValuePair<INode, Vector2I> pair in changes) {
                        operation.Append(this.NewNodeChangeLocationOperation(operation.OperationContext, pair.Key, pair.Value));
                    }
                    MacroOperation next = new MacroOperation();
                    next.Append(this.NewPageUpdateModificationTimeOperation(operation.OperationContext, page));
                    next.Append(this.NewPageUpdateTitleOperation(operation.OperationContext, page));
                    operation.Next = next;
                    operation.OldView = this.View.CreateCopy();
                    operation.NewView = operation.OldView;
                    return operation;
                }
                return null;
            }
            finally {
                this.OperationTime = null;
            }
        }
        
        /// <summary>
        /// Shared by every Build method: they rely on OperationTime being set, because the
        /// modification-time and creation-time values they record are read from it.
        /// </summary>
        private void AssertOperationTimeNotIsNull()
        {
            if (!this.OperationTime.HasValue) {
                throw new InvalidOperationException("OperationTime property value must be a non-null value.");
            }
        }
        
        /// <summary>
        /// Each property helper records the old value, the new value and a setter, and chains an
        /// UpdateEntityOperation as Next so that the change is followed by an update of that entity
        /// through the context.
        /// </summary>
        private IUndoableOperation NewRepositoryChangeNameOperation(RepositoryOperationContext context, RepositoryEntry entry, String newValue)
        {
            return new ChangeEntityPropertyOperation<RepositoryEntry, String>(this, entry) {
                Next = new UpdateEntityOperation(context, entry),
                OldValue = entry.Name,
                NewValue = newValue,
                Setter = delegate(RepositoryEntry entity, String value) { entity.Name = value; }
            };
        }
        
        /// <summary>
        /// Takes the entity, not its Id, because in the Build methods the target is often an object
        /// that still holds Id 0 when the operation is built.
        /// </summary>
        private IUndoableOperation NewContentChangeContainingEntryOperation(RepositoryOperationContext context, Content content, Entry containingEntry)
        {
            return new ChangeEntityReferencePropertyOperation<Content>(this, content) {
                Next = new UpdateEntityOperation(context, content),
                NewValueEntity = containingEntry,
                Setter = delegate(Content entity, Int64 value) { entity.ContainingEntryId = value; }
            };
        }
        
        /// <summary>
        /// Yields a delete for every content of the entry that can be found, and then one for the
        /// entry itself.
        /// </summary>
        private IEnumerable<IUndoableOperation> NewEntryDeleteOperation(RepositoryOperationContext context, Entry entry)
        {
            foreach (Content content in this.FindEntities<Content>(entry.ContentIds)) {
                yield return new DeleteEntityOperation(this, content);
            }
            yield return new DeleteEntityOperation(this, entry);
        }
        
        /// <summary>
        /// The new time is read from OperationTime when this helper is called, so it must be called
        /// inside a Build method, before the finally block clears the value.
        /// </summary>
        private IUndoableOperation NewEntryUpdateModificationTimeOperation(RepositoryOperationContext context, Entry entry)
        {
            return new ChangeEntityPropertyOperation<Entry, DateTime?>(this, entry) {
                Next = new UpdateEntityOperation(context, entry),
                OldValue = entry.ModificationTime,
                NewValue = this.OperationTime,
                Setter = delegate(Entry entity, DateTime? value) { entity.ModificationTime = value; }
            };
        }
        
        /// <summary>
        /// Records the current ReadOnly flag as the old value, so the flag can be restored later.
        /// </summary>
        private IUndoableOperation NewEntryChangeReadOnlyOperation(RepositoryOperationContext context, Entry entry, Boolean newValue)
        {
            return new ChangeEntityPropertyOperation<Entry, Boolean>(this, entry) {
                Next = new UpdateEntityOperation(context, entry),
                OldValue = entry.ReadOnly,
                NewValue = newValue,
                Setter = delegate(Entry entity, Boolean value) { entity.ReadOnly = value; }
            };
        }
        
        /// <summary>
        /// The new version number is the one the caller gave for the edited content, not one
        /// derived from the entry.
        /// </summary>
        private IUndoableOperation NewEntryChangeLastContentVersionOperation(RepositoryOperationContext context, Entry entry, Int32 newValue)
        {
            return new ChangeEntityPropertyOperation<Entry, Int32>(this, entry) {
                Next = new UpdateEntityOperation(context, entry),
                OldValue = entry.LastContentVersion,
                NewValue = newValue,
                Setter = delegate(Entry entity, Int32 value) { entity.LastContentVersion = value; }
            };
        }
        
        /// <summary>
        /// Appends the content to the entry's ContentIds through a list selector. The same
        /// operation class serves ContentIds, ReferencedNodeIds and page NodeIds, and a content
        /// appended here becomes the entry's newest.
        /// </summary>
        private IUndoableOperation NewEntryInsertContentOperation(RepositoryOperationContext context, Entry entry, Content content)
        {
            return new AppendEntityReferenceOperation<Entry> {
                Next = new UpdateEntityOperation(context, entry),
                Repository = this,
                Entity = entry,
                ListSelector = delegate(Entry entity) { return entity.ContentIds; },
                ItemEntity = content
            };
        }
        
        /// <summary>
        /// Adds the node to the entry's ReferencedNodeIds, the list that FindReferencedPages and
        /// FindSingleCopiedSourceEntries read.
        /// </summary>
        private IUndoableOperation NewEntryInsertReferencedNodeOperation(RepositoryOperationContext context, Entry entry, EntryNode node)
        {
            return new AppendEntityReferenceOperation<Entry> {
                Next = new UpdateEntityOperation(context, entry),
                Repository = this,
                Entity = entry,
                ListSelector = delegate(Entry entity) { return entity.ReferencedNodeIds; },
                ItemEntity = node
            };
        }
        
        /// <summary>
        /// Removes the node from the entry's ReferencedNodeIds; the entry itself stays, even if
        /// this leaves the list empty.
        /// </summary>
        private IUndoableOperation NewEntryDeleteReferencedNodeOperation(RepositoryOperationContext context, Entry entry, EntryNode node)
        {
            return new RemoveEntityReferenceOperation<Entry> {
                Next = new UpdateEntityOperation(context, entry),
                Repository = this,
                Entity = entry,
                ListSelector = delegate(Entry entity) { return entity.ReferencedNodeIds; },
                ItemEntity = node
            };
        }
        
        /// <summary>
        /// The steps are yielded in this order: insert the node, set its page, add it to its
        /// entry's references when the entry is found, then append it to the page's node list. The
        /// entry is looked up by the node's EntryId when the sequence is enumerated.
        /// </summary>
        private IEnumerable<IUndoableOperation> NewNodeInsertOperation(RepositoryOperationContext context, Page page, INode node)
        {
            yield return new InsertEntityOperation(this, node);
            yield return this.NewNodeChangeContainingPageOperation(context, node, page);
            switch (node.NodeType) {
            case NodeType.Entry:
                EntryNode entryNode = node as EntryNode;
                if (entryNode != null) {
                    Entry entry = this.FindEntity<Entry>(entryNode.EntryId);
                    if (entry != null) {
                        yield return this.NewEntryInsertReferencedNodeOperation(context, entry, entryNode);
                    }
                }
                break;
            }
            yield return this.NewPageInsertNodeOperation(context, page, node);
        }
        
        /// <summary>
        /// The reverse of the insert sequence: the node first leaves its entry's references, then
        /// it is deleted, then it leaves the page's node list.
        /// </summary>
        private IEnumerable<IUndoableOperation> NewNodeDeleteOperation(RepositoryOperationContext context, Page page, INode node)
        {
            switch (node.NodeType) {
            case NodeType.Entry:
                EntryNode entryNode = node as EntryNode;
                if (entryNode != null) {
                    Entry entry = this.FindEntity<Entry>(entryNode.EntryId);
                    if (entry != null) {
                        yield return this.NewEntryDeleteReferencedNodeOperation(context, entry, entryNode);
                    }
                }
                break;
            }
            yield return new DeleteEntityOperation(this, node);
            yield return this.NewPageDeleteNodeOperation(context, page, node);
        }
        
        /// <summary>
        /// Nodes whose page cannot be found produce no node steps, but they still count when the
        /// entries to delete are chosen. Every entry whose referencing nodes all lie in nodes is
        /// deleted with its contents after all the node steps.
        /// </summary>
        private IEnumerable<IUndoableOperation> NewNodeDeleteOperation(RepositoryOperationContext context, IEnumerable<INode> nodes)
        {
            foreach (INode node in CollectionHelper.FindAll(nodes, delegate(INode node) { return node != null; })) {
                Page page = this.FindEntity<Page>(node.ContainingPageId);
                if (page != null) {
                    foreach (IUndoableOperation operation in this.NewNodeDeleteOperation(context, page, node)) {
                        yield return operation;
                    }
                }
            }
            foreach (Entry entry in this.FindSingleCopiedSourceEntries(nodes)) {
                foreach (IUndoableOperation operation in this.NewEntryDeleteOperation(context, entry)) {
                    yield return operation;
                }
            }
        }
        
        /// <summary>
        /// Records the node's current Location as the old value, so a move can be reversed to the
        /// exact earlier position.
        /// </summary>
        private IUndoableOperation NewNodeChangeLocationOperation(RepositoryOperationContext context, INode node, Vector2I newValue)
        {
            return new ChangeEntityPropertyOperation<INode, Vector2I>(this, node) {
                Next = new UpdateEntityOperation(context, node),
                OldValue = node.Location,
                NewValue = newValue,
                Setter = delegate(INode entity, Vector2I value) { entity.Location = value; }
            };
        }
        
        private IEnumerable<IUndoableOperation> NewNodeSlideDownOperation(RepositoryOperationContext context, Page page, Int32 oldLineIndex, Int32 newLineIndex)
        {
            Vector2I offset = new Vector2I(0, newLineIndex - oldLineIndex);
            foreach (INode node in CollectionHelper.FindAll(this.FindEntities<INode>(page.NodeIds), delegate(INode node) { return node != null && node.LineIndex >= oldLineIndex; })) {
                yield return this.NewNodeChangeLocationOperation(context, node, node.Location + offset);
            }
        }
        
        /// <summary>
        /// The page is passed as an entity, as with the other reference helpers, because a new page
        /// still has Id 0 when this is built.
        /// </summary>
        private IUndoableOperation NewNodeChangeContainingPageOperation(RepositoryOperationContext context, INode node, Page containingPage)
        {
            return new ChangeEntityReferencePropertyOperation<INode>(this, node) {
                Next = new UpdateEntityOperation(context, node),
                NewValueEntity = containingPage,
                Setter = delegate(INode entity, Int64 value) { entity.ContainingPageId = value; }
            };
        }
        
        /// <summary>
        /// Unlike the content and page reference helpers, this one records the current EntryId as
        /// OldValue.
        /// </summary>
        private IUndoableOperation NewEntryNodeChangeEntryOperation(RepositoryOperationContext context, EntryNode node, Entry entry)
        {
            return new ChangeEntityReferencePropertyOperation<EntryNode>(this, node) {
                Next = new UpdateEntityOperation(context, node),
                OldValue = node.EntryId,
                NewValueEntity = entry,
                Setter = delegate(EntryNode entity, Int64 value) { entity.EntryId = value; }
            };
        }
        
        /// <summary>
        /// content may be null, as when BuildChangeEntryBodyOperation detaches a node from its
        /// pinned content; the current ContentId is kept as OldValue.
        /// </summary>
        private IUndoableOperation NewEntryNodeChangeContentOperation(RepositoryOperationContext context, EntryNode node, Content content)
        {
            return new ChangeEntityReferencePropertyOperation<EntryNode>(this, node) {
                Next = new UpdateEntityOperation(context, node),
                OldValue = node.ContentId,
                NewValueEntity = content,
                Setter = delegate(EntryNode entity, Int64 value) { entity.ContentId = value; }
            };
        }
        
        /// <summary>
        /// Records the current style as the old value; the style column stores it as text.
        /// </summary>
        private IUndoableOperation NewEntryNodeChangeStyleOperation(RepositoryOperationContext context, EntryNode node, EntryNodeStyle newValue)
        {
            return new ChangeEntityPropertyOperation<EntryNode, EntryNodeStyle>(this, node) {
                Next = new UpdateEntityOperation(context, node),
                OldValue = node.Style,
                NewValue = newValue,
                Setter = delegate(EntryNode entity, EntryNodeStyle value) { entity.Style = value; }
            };
        }
        
        /// <summary>
        /// Uses OperationTime as the new value, like the entry version above, so one build stamps
        /// the same time on every page and entry it touches.
        /// </summary>
        private IUndoableOperation NewPageUpdateModificationTimeOperation(RepositoryOperationContext context, Page page)
        {
            return new ChangeEntityPropertyOperation<Page, DateTime?>(this, page) {
                Next = new UpdateEntityOperation(context, page),
                OldValue = page.ModificationTime,
                NewValue = this.OperationTime,
                Setter = delegate(Page entity, DateTime? value) { entity.ModificationTime = value; }
            };
        }
        
        private IUndoableOperation NewPageChangeReadOnlyOperation(RepositoryOperationContext context, Page page, Boolean newValue)
        {
            return new ChangeEntityPropertyOperation<Page, Boolean>(this, page) {
                Next = new UpdateEntityOperation(context, page),
                OldValue = page.ReadOnly,
                NewValue = newValue,
                Setter = delegate(Page entity, Boolean value) { entity.ReadOnly = value; }
            };
        }
        
        private IUndoableOperation NewPageChangeNameOperation(RepositoryOperationContext context, Page page, String newValue)
        {
            return new ChangeEntityPropertyOperation<Page, String>(this, page) {
                Next = new UpdateEntityOperation(context, page),
                OldValue = page.Name,
                NewValue = newValue,
                Setter = delegate(Page entity, String value) { entity.Name = value; }
            };
        }
        
        /// <summary>
        /// Working out the title is left to UpdatePageTitleOperation; this helper only sets the
        /// follow-up update.
        /// </summary>
        private IUndoableOperation NewPageUpdateTitleOperation(RepositoryOperationContext context, Page page)
        {
            return new UpdatePageTitleOperation(this, page) {
                Next = new UpdateEntityOperation(context, page)
            };
        }
        
        /// <summary>
        /// Records the current Pinned flag as the old value.
        /// </summary>
        private IUndoableOperation NewPageChangePinnedOperation(RepositoryOperationContext context, Page page, Boolean newValue)
        {
            return new ChangeEntityPropertyOperation<Page, Boolean>(this, page) {
                Next = new UpdateEntityOperation(context, page),
                OldValue = page.Pinned,
                NewValue = newValue,
                Setter = delegate(Page entity, Boolean value) { entity.Pinned = value; }
            };
        }
        
        /// <summary>
        /// Appends the node to the page's NodeIds, which fixes the node's position in the page's
        /// list and in the node_ids column.
        /// </summary>
        private IUndoableOperation NewPageInsertNodeOperation(RepositoryOperationContext context, Page page, INode node)
        {
            return new AppendEntityReferenceOperation<Page> {
                Next = new UpdateEntityOperation(context, page),
                Repository = this,
                Entity = page,
                ListSelector = delegate(Page entity) { return entity.NodeIds; },
                ItemEntity = node
            };
        }
        
        /// <summary>
        /// Removes the node from the page's NodeIds; the node's own row is deleted by a separate
        /// step in NewNodeDeleteOperation.
        /// </summary>
        private IUndoableOperation NewPageDeleteNodeOperation(RepositoryOperationContext context, Page page, INode node)
        {
            return new RemoveEntityReferenceOperation<Page> {
                Next = new UpdateEntityOperation(context, page),
                Repository = this,
                Entity = page,
                ListSelector = delegate(Page entity) { return entity.NodeIds; },
                ItemEntity = node
            };
        }
        
        #endregion
    }
}
