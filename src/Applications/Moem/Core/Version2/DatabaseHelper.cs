/*
 * Declares the seven-table schema that a Database uses for this data version and then opens it.
 * Open appends one TableDefinition per table, then opens the database and sets its user version to
 * 2. Each definition pairs a table name with a RowActivator that creates an empty row object of
 * the matching type. Each column carries a getter and setter delegate that move a value between
 * the row object and the column. Three list-valued row properties are stored as byte blobs through
 * VarIntEncoding, and every other value maps directly to an integer, text or boolean column.
 */
using System;

using CysaTor.Data.SQLite.Storage;
using CysaTor.IO.Encodings;

namespace CysaTor.Applications.Moem.Core.Version2
{
    /// <summary>
    /// Stateless helper: every call to a Create method builds a fresh TableDefinition, so no
    /// definition object is shared between Database instances or between tables.
    /// </summary>
    public static class DatabaseHelper
    {

        /// <summary>
        /// Prepares the given database with all seven table definitions, opens it, and then stamps
        /// UserVersion with 2; the definitions must be appended before Open, because they are not
        /// touched again after it.
        /// </summary>
        public static void Open(Database database)
        {
            // Rejects a null database before any definition is built, so nothing is
            // half-registered when the argument is missing.
            if (database == null) throw new ArgumentNullException("database");
            // Appends in a fixed order of entity_type, entity, repository, content, entry,
            // entry_node, page; each call builds a new definition object, so the seven tables
            // never share column or delegate instances.
            database.AppendTableDefinition(CreateEntityTypeTableDefinition());
            database.AppendTableDefinition(CreateEntityTableDefinition());
            database.AppendTableDefinition(CreateRepositoryTableDefinition());
            database.AppendTableDefinition(CreateContentTableDefinition());
            database.AppendTableDefinition(CreateEntryTableDefinition());
            database.AppendTableDefinition(CreateEntryNodeTableDefinition());
            database.AppendTableDefinition(CreatePageTableDefinition());
            // Open runs only after all seven definitions are in place, so the database sees the
            // complete schema when it opens.
            database.Open();
            // Assigned only after Open returns, so if Open throws, the user version is never
            // written.
            database.UserVersion = 2;
        }

        #region TABLE DEFINITIONS

        /// <summary>
        /// Builds the entity_type table, which has two columns: an Int64 primary key id and a text
        /// name that must be unique across rows.
        /// </summary>
        private static TableDefinition CreateEntityTypeTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "entity_type";
            // The activator hands the storage layer an empty EntityTypeRow to fill through the
            // column setters below; every delegate in this table casts to that same type.
            table.RowActivator = new RowActivator(delegate() { return new EntityTypeRow(); });

            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            // The getter and setter use an as-cast, so a row object of any other type becomes null
            // and the property access throws NullReferenceException rather than an
            // InvalidCastException.
            idColumn.ValueGetter = delegate(Object row) { return (row as EntityTypeRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntityTypeRow).Id = value; };
            table.AppendColumn(idColumn);

            TextColumnDefinition nameColumn = new TextColumnDefinition();
            // Unique is set only on this name column, so entity_type is the one table in this
            // schema where two rows cannot share a text value.
            nameColumn.Name = "name"; nameColumn.Unique = true;
            nameColumn.ValueGetter = delegate(Object row) { return (row as EntityTypeRow).Name; };
            nameColumn.ValueSetter = delegate(Object row, String value) { (row as EntityTypeRow).Name = value; };
            table.AppendColumn(nameColumn);

            return table;
        }

        /// <summary>
        /// Builds the entity table: an Int64 primary key id plus type_id, which holds an id in the
        /// same Int64 form as entity_type.id.
        /// </summary>
        private static TableDefinition CreateEntityTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "entity";
            table.RowActivator = new RowActivator(delegate() { return new EntityRow(); });

            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            idColumn.ValueGetter = delegate(Object row) { return (row as EntityRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntityRow).Id = value; };
            table.AppendColumn(idColumn);

            // type_id is a plain integer column with no key or uniqueness flag set here, so this
            // definition does not itself tie the value to an existing entity_type row.
            IntegerColumnDefinition typeIdColumn = new IntegerColumnDefinition();
            typeIdColumn.Name = "type_id";
            typeIdColumn.ValueGetter = delegate(Object row) { return (row as EntityRow).TypeId; };
            typeIdColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntityRow).TypeId = value; };
            table.AppendColumn(typeIdColumn);

            return table;
        }

        /// <summary>
        /// Builds the repository table with an id primary key and two text columns, time_created
        /// and name; name has no Unique flag, unlike entity_type.name.
        /// </summary>
        private static TableDefinition CreateRepositoryTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "repository";
            table.RowActivator = new RowActivator(delegate() { return new RepositoryRow(); });

            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            idColumn.ValueGetter = delegate(Object row) { return (row as RepositoryRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as RepositoryRow).Id = value; };
            table.AppendColumn(idColumn);

            // Creation times pass through as strings in both directions, so whatever text format
            // the row holds is exactly what is stored and read back.
            TextColumnDefinition creationTimeColumn = new TextColumnDefinition();
            creationTimeColumn.Name = "time_created";
            creationTimeColumn.ValueGetter = delegate(Object row) { return (row as RepositoryRow).CreationTime; };
            creationTimeColumn.ValueSetter = delegate(Object row, String value) { (row as RepositoryRow).CreationTime = value; };
            table.AppendColumn(creationTimeColumn);

            TextColumnDefinition nameColumn = new TextColumnDefinition();
            nameColumn.Name = "name";
            nameColumn.ValueGetter = delegate(Object row) { return (row as RepositoryRow).Name; };
            nameColumn.ValueSetter = delegate(Object row, String value) { (row as RepositoryRow).Name = value; };
            table.AppendColumn(nameColumn);

            return table;
        }

        /// <summary>
        /// Builds the content table, where each row is one versioned body of text linked to an
        /// entry through ref_entry_id.
        /// </summary>
        private static TableDefinition CreateContentTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "content";
            table.RowActivator = new RowActivator(delegate() { return new ContentRow(); });

            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            idColumn.ValueGetter = delegate(Object row) { return (row as ContentRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as ContentRow).Id = value; };
            table.AppendColumn(idColumn);

            TextColumnDefinition creationTimeColumn = new TextColumnDefinition();
            creationTimeColumn.Name = "time_created";
            creationTimeColumn.ValueGetter = delegate(Object row) { return (row as ContentRow).CreationTime; };
            creationTimeColumn.ValueSetter = delegate(Object row, String value) { (row as ContentRow).CreationTime = value; };
            table.AppendColumn(creationTimeColumn);

            // version is stored as an Int64 alongside the body; the entry table keeps a separate
            // last_content_version integer for each entry.
            IntegerColumnDefinition versionColumn = new IntegerColumnDefinition();
            versionColumn.Name = "version";
            versionColumn.ValueGetter = delegate(Object row) { return (row as ContentRow).Version; };
            versionColumn.ValueSetter = delegate(Object row, Int64 value) { (row as ContentRow).Version = value; };
            table.AppendColumn(versionColumn);

            // The body is a text column, read and written as the whole string held in
            // ContentRow.Body.
            TextColumnDefinition bodyColumn = new TextColumnDefinition();
            bodyColumn.Name = "body";
            bodyColumn.ValueGetter = delegate(Object row) { return (row as ContentRow).Body; };
            bodyColumn.ValueSetter = delegate(Object row, String value) { (row as ContentRow).Body = value; };
            table.AppendColumn(bodyColumn);

            // Column name ref_entry_id maps to the ContainingEntryId property; this integer column
            // carries no key flag, so the link to entry.id is not enforced by this definition.
            IntegerColumnDefinition entryIdColumn = new IntegerColumnDefinition();
            entryIdColumn.Name = "ref_entry_id";
            entryIdColumn.ValueGetter = delegate(Object row) { return (row as ContentRow).ContainingEntryId; };
            entryIdColumn.ValueSetter = delegate(Object row, Int64 value) { (row as ContentRow).ContainingEntryId = value; };
            table.AppendColumn(entryIdColumn);

            return table;
        }

        /// <summary>
        /// Builds the entry table, the widest here, with seven columns: id, two text timestamps, a
        /// readonly flag, last_content_version, and two varint-encoded id lists.
        /// </summary>
        private static TableDefinition CreateEntryTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "entry";
            table.RowActivator = new RowActivator(delegate() { return new EntryRow(); });

            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            idColumn.ValueGetter = delegate(Object row) { return (row as EntryRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryRow).Id = value; };
            table.AppendColumn(idColumn);

            TextColumnDefinition creationTimeColumn = new TextColumnDefinition();
            creationTimeColumn.Name = "time_created";
            creationTimeColumn.ValueGetter = delegate(Object row) { return (row as EntryRow).CreationTime; };
            creationTimeColumn.ValueSetter = delegate(Object row, String value) { (row as EntryRow).CreationTime = value; };
            table.AppendColumn(creationTimeColumn);

            TextColumnDefinition modificationTimeColumn = new TextColumnDefinition();
            modificationTimeColumn.Name = "time_modified";
            modificationTimeColumn.ValueGetter = delegate(Object row) { return (row as EntryRow).ModificationTime; };
            modificationTimeColumn.ValueSetter = delegate(Object row, String value) { (row as EntryRow).ModificationTime = value; };
            table.AppendColumn(modificationTimeColumn);

            // BooleanColumnDefinition moves a Boolean directly between the column and
            // EntryRow.ReadOnly, with no conversion in these delegates.
            BooleanColumnDefinition readOnlyColumn = new BooleanColumnDefinition();
            readOnlyColumn.Name = "readonly";
            readOnlyColumn.ValueGetter = delegate(Object row) { return (row as EntryRow).ReadOnly; };
            readOnlyColumn.ValueSetter = delegate(Object row, Boolean value) { (row as EntryRow).ReadOnly = value; };
            table.AppendColumn(readOnlyColumn);

            // last_content_version is a separate Int64 kept on the entry row; nothing in this
            // definition derives it from the content rows.
            IntegerColumnDefinition lastContentVersionColumn = new IntegerColumnDefinition();
            lastContentVersionColumn.Name = "last_content_version";
            lastContentVersionColumn.ValueGetter = delegate(Object row) { return (row as EntryRow).LastContentVersion; };
            lastContentVersionColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryRow).LastContentVersion = value; };
            table.AppendColumn(lastContentVersionColumn);

            // The ContentIds collection is turned into a single byte array on every write by
            // VarIntEncoding.Encode, so the whole list is rewritten whenever the row is saved.
            BlobColumnDefinition contentIdsColumn = new BlobColumnDefinition();
            contentIdsColumn.Name = "content_ids";
            contentIdsColumn.ValueGetter = delegate(Object row) { return VarIntEncoding.Encode((row as EntryRow).ContentIds); };
            // Decode is handed the row's existing ContentIds collection rather than returning a
            // new one, so this setter relies on the activator-created EntryRow already holding
            // that collection.
            contentIdsColumn.ValueSetter = delegate(Object row, Byte[] value) { VarIntEncoding.Decode((row as EntryRow).ContentIds, value); };
            table.AppendColumn(contentIdsColumn);

            // Column name ref_node_ids maps to ReferencedNodeIds and uses the same Encode-on-read
            // and Decode-into-existing-collection pattern as content_ids.
            BlobColumnDefinition referencedNodeIdsColumn = new BlobColumnDefinition();
            referencedNodeIdsColumn.Name = "ref_node_ids";
            referencedNodeIdsColumn.ValueGetter = delegate(Object row) { return VarIntEncoding.Encode((row as EntryRow).ReferencedNodeIds); };
            referencedNodeIdsColumn.ValueSetter = delegate(Object row, Byte[] value) { VarIntEncoding.Decode((row as EntryRow).ReferencedNodeIds, value); };
            table.AppendColumn(referencedNodeIdsColumn);

            return table;
        }

        /// <summary>
        /// Builds the entry_node table: one row per placement of an entry, with integer x and y
        /// coordinates, the containing page, the entry and content it shows, and a style string.
        /// </summary>
        private static TableDefinition CreateEntryNodeTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "entry_node";
            table.RowActivator = new RowActivator(delegate() { return new EntryNodeRow(); });

            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            idColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryNodeRow).Id = value; };
            table.AppendColumn(idColumn);

            // x and y are whole Int64 values; a fractional position would have to be converted
            // before it is stored here.
            IntegerColumnDefinition xColumn = new IntegerColumnDefinition();
            xColumn.Name = "x";
            xColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).X; };
            xColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryNodeRow).X = value; };
            table.AppendColumn(xColumn);

            IntegerColumnDefinition yColumn = new IntegerColumnDefinition();
            yColumn.Name = "y";
            yColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).Y; };
            yColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryNodeRow).Y = value; };
            table.AppendColumn(yColumn);

            // Column name ref_page_id maps to ContainingPageId, and page rows in turn list their
            // nodes in the node_ids blob, so the link is recorded from both sides.
            IntegerColumnDefinition pageIdColumn = new IntegerColumnDefinition();
            pageIdColumn.Name = "ref_page_id";
            pageIdColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).ContainingPageId; };
            pageIdColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryNodeRow).ContainingPageId = value; };
            table.AppendColumn(pageIdColumn);

            // entry_id and content_id are both plain integer columns; neither is flagged as a key,
            // so a node may hold any Int64 in them as far as this definition goes.
            IntegerColumnDefinition entryIdColumn = new IntegerColumnDefinition();
            entryIdColumn.Name = "entry_id";
            entryIdColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).EntryId; };
            entryIdColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryNodeRow).EntryId = value; };
            table.AppendColumn(entryIdColumn);

            IntegerColumnDefinition contentIdColumn = new IntegerColumnDefinition();
            contentIdColumn.Name = "content_id";
            contentIdColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).ContentId; };
            contentIdColumn.ValueSetter = delegate(Object row, Int64 value) { (row as EntryNodeRow).ContentId = value; };
            table.AppendColumn(contentIdColumn);

            // Style is stored as free text, taken unchanged from EntryNodeRow.Style.
            TextColumnDefinition styleColumn = new TextColumnDefinition();
            styleColumn.Name = "style";
            styleColumn.ValueGetter = delegate(Object row) { return (row as EntryNodeRow).Style; };
            styleColumn.ValueSetter = delegate(Object row, String value) { (row as EntryNodeRow).Style = value; };
            table.AppendColumn(styleColumn);

            return table;
        }

        /// <summary>
        /// Builds the page table with nine columns: id, two text timestamps, readonly and pinned
        /// flags, name and title text, and a node_ids blob.
        /// </summary>
        private static TableDefinition CreatePageTableDefinition()
        {
            TableDefinition table = new TableDefinition();
            table.Name = "page";
            table.RowActivator = new RowActivator(delegate() { return new PageRow(); });

            // As in every table here, the id column is the only one with PrimaryKey set, and it is
            // an Int64.
            IntegerColumnDefinition idColumn = new IntegerColumnDefinition();
            idColumn.Name = "id"; idColumn.PrimaryKey = true;
            idColumn.ValueGetter = delegate(Object row) { return (row as PageRow).Id; };
            idColumn.ValueSetter = delegate(Object row, Int64 value) { (row as PageRow).Id = value; };
            table.AppendColumn(idColumn);

            TextColumnDefinition creationTimeColumn = new TextColumnDefinition();
            creationTimeColumn.Name = "time_created";
            creationTimeColumn.ValueGetter = delegate(Object row) { return (row as PageRow).CreationTime; };
            creationTimeColumn.ValueSetter = delegate(Object row, String value) { (row as PageRow).CreationTime = value; };
            table.AppendColumn(creationTimeColumn);

            TextColumnDefinition modificationTimeColumn = new TextColumnDefinition();
            modificationTimeColumn.Name = "time_modified";
            modificationTimeColumn.ValueGetter = delegate(Object row) { return (row as PageRow).ModificationTime; };
            modificationTimeColumn.ValueSetter = delegate(Object row, String value) { (row as PageRow).ModificationTime = value; };
            table.AppendColumn(modificationTimeColumn);

            BooleanColumnDefinition readOnlyColumn = new BooleanColumnDefinition();
            readOnlyColumn.Name = "readonly";
            readOnlyColumn.ValueGetter = delegate(Object row) { return (row as PageRow).ReadOnly; };
            readOnlyColumn.ValueSetter = delegate(Object row, Boolean value) { (row as PageRow).ReadOnly = value; };
            table.AppendColumn(readOnlyColumn);

            // name and title are separate text columns, and unlike entity_type.name, neither is
            // marked Unique.
            TextColumnDefinition nameColumn = new TextColumnDefinition();
            nameColumn.Name = "name";
            nameColumn.ValueGetter = delegate(Object row) { return (row as PageRow).Name; };
            nameColumn.ValueSetter = delegate(Object row, String value) { (row as PageRow).Name = value; };
            table.AppendColumn(nameColumn);

            TextColumnDefinition titleColumn = new TextColumnDefinition();
            titleColumn.Name = "title";
            titleColumn.ValueGetter = delegate(Object row) { return (row as PageRow).Title; };
            titleColumn.ValueSetter = delegate(Object row, String value) { (row as PageRow).Title = value; };
            table.AppendColumn(titleColumn);

            // pinned is a second boolean column on page, stored the same way as readonly.
            BooleanColumnDefinition pinnedColumn = new BooleanColumnDefinition();
            pinnedColumn.Name = "pinned";
            pinnedColumn.ValueGetter = delegate(Object row) { return (row as PageRow).Pinned; };
            pinnedColumn.ValueSetter = delegate(Object row, Boolean value) { (row as PageRow).Pinned = value; };
            table.AppendColumn(pinnedColumn);

            // node_ids packs PageRow.NodeIds into a blob with VarIntEncoding, and the setter
            // decodes into the existing collection, so the activator-created PageRow must already
            // hold a NodeIds collection.
            BlobColumnDefinition nodeIdsColumn = new BlobColumnDefinition();
            nodeIdsColumn.Name = "node_ids";
            nodeIdsColumn.ValueGetter = delegate(Object row) { return VarIntEncoding.Encode((row as PageRow).NodeIds); };
            nodeIdsColumn.ValueSetter = delegate(Object row, Byte[] value) { VarIntEncoding.Decode((row as PageRow).NodeIds, value); };
            table.AppendColumn(nodeIdsColumn);

            return table;
        }

        #endregion
    }
}
