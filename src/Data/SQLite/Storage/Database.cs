/*
 * Maps registered table definitions onto a SQLite database and reads and writes rows as plain
 * objects through each definition's columns and row activator. Definitions must be appended while
 * the connection is closed. Open connects to the named file, or to an in-memory database when no
 * name is set, reads back the text encoding, and creates every table if the database has no schema
 * objects yet. Row methods open the connection on demand. Writes share one transaction that stays
 * pending until SaveChanges, Close or Dispose commits it. Prepared commands are cached per table,
 * or per table and key column, and refilled with new parameter values on each call.
 */
using System.Data;

namespace CysaTor.Data.SQLite.Storage
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SQLite;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Runtime.CompilerServices;
    using System.Text;

    using CysaTor.Collections;
    using CysaTor.Text;

    public class Database : IDisposable
    {
        /// <summary>
        /// SQLite treats this data source name as a database held only in memory. Open uses it when
        /// FileName is empty, and OpenConnection skips directory creation for it.
        /// </summary>
        private const string MemoryDatabaseFileName = ":memory:";

        /// <summary>
        /// Keys ignore case, so "Items" and "items" name the same registered table. The command
        /// caches below use ordinal keys instead.
        /// </summary>
        private Dictionary<string, TableDefinition> tableDefinitions;

        /// <summary>
        /// Null means closed. Open sets it, and Close releases it through DisposableHelper.Null
        /// after committing.
        /// </summary>
        private IDbConnection currentConnection;
        /// <summary>
        /// Non-null only between the first write after an Open or commit and the next SaveChanges
        /// or Close, which is what IsUnsaved reports.
        /// </summary>
        private IDbTransaction currentTransaction;

        /// <summary>
        /// Keyed by BuildCommandKey (table and column name), as is selectRowCommands. The four
        /// write caches below are keyed by the tableName argument exactly as the caller spelled it.
        /// </summary>
        private Dictionary<string, IDbCommand> queryContainsRowCommands;
        private Dictionary<string, IDbCommand> selectRowCommands;
        private Dictionary<string, IDbCommand> createRowCommands;
        private Dictionary<string, IDbCommand> insertRowCommands;
        private Dictionary<string, IDbCommand> updateRowCommands;
        private Dictionary<string, IDbCommand> deleteRowCommands;

        private string fileName;
        private Encoding encoding;

        /// <summary>
        /// Backing delegate for Closed. It is changed only inside the synchronized add and remove
        /// accessors and read once per raise in OnClosed.
        /// </summary>
        private EventHandler closedHandler;

        /// <summary>
        /// Initializes a new instance of the <see cref="Database"/> class.
        /// </summary>
        public Database()
        {
            // Only the table definitions are looked up case-insensitively. Command caches must
            // match exactly, so one table reached under two spellings gets two cached commands.
            tableDefinitions = new Dictionary<string, TableDefinition>(StringComparer.OrdinalIgnoreCase);

            queryContainsRowCommands = new Dictionary<string, IDbCommand>(StringComparer.Ordinal);
            selectRowCommands = new Dictionary<string, IDbCommand>(StringComparer.Ordinal);
            createRowCommands = new Dictionary<string, IDbCommand>(StringComparer.Ordinal);
            insertRowCommands = new Dictionary<string, IDbCommand>(StringComparer.Ordinal);
            updateRowCommands = new Dictionary<string, IDbCommand>(StringComparer.Ordinal);
            deleteRowCommands = new Dictionary<string, IDbCommand>(StringComparer.Ordinal);
        }

        /// <summary>
        /// Occurs when the database connection is closed.
        /// </summary>
        public event EventHandler Closed
        {
            // Synchronized locks the instance for the duration of add and remove, so concurrent
            // subscriptions do not lose each other's delegate.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { closedHandler += value; }

            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { closedHandler -= value; }
        }

        /// <summary>
        /// Gets or sets the database file name. If the database is currently open, the old database will be closed and all changes saved.
        /// </summary>
        public string FileName
        {
            // Never returns null. An empty name means Open will use the in-memory database.
            get { return fileName ?? string.Empty; }
            set
            {
                // Setting the same name again leaves the connection alone. A different name
                // commits pending writes and closes, but does not reopen. The next Open or row
                // call opens the new file.
                if (!string.Equals(value, fileName, StringComparison.Ordinal))
                {
                    Close();
                    fileName = value;
                }
            }
        }

        /// <summary>
        /// Gets or sets the text encoding. Unicode (UTF-16) or UTF-8 only.
        /// </summary>
        public Encoding Encoding
        {
            get { return encoding ?? Encoding.Unicode; }
            set
            {
                // The encoding only affects how a new connection is opened, so it may be changed
                // only while closed.
                AssertNotDisposed();
                AssertConnectionIsNotOpened();

                // Null is accepted and restores the default. UnicodeEncoding also covers
                // big-endian UTF-16, so any UTF-8 or UTF-16 instance passes.
                if ((value != null) && !(value is UTF8Encoding) && !(value is UnicodeEncoding))
                {
                    throw new ArgumentException(@"The value must be a Unicode encoding.", "value");
                }

                encoding = value;
            }
        }

        /// <summary>
        /// Gets or sets the user version number. The database file must be opened for this property to work.
        /// </summary>
        public int UserVersion
        {
            get
            {
                AssertNotDisposed();

                // Unlike the setter, the getter does not throw when closed and does not open the
                // connection; it reports 0 instead.
                if (currentConnection != null)
                {
                    using (IDbCommand command = currentConnection.CreateCommand())
                    {
                        command.CommandText = @"PRAGMA user_version;";
                        command.Transaction = currentTransaction;

                        object result = command.ExecuteScalar();

                        // SQLite returns integers as Int64, so the boxed value is unboxed as long
                        // before being narrowed to int.
                        return (result != null) && !Convert.IsDBNull(result) ? (int)(long)result : 0;
                    }
                }

                return 0;
            }
            set
            {
                AssertNotDisposed();

                // The setter needs a connection that is already open; it never calls Open itself.
                if (currentConnection == null)
                {
                    throw new InvalidOperationException(@"Cannot set the user version.");
                }

                using (IDbCommand command = currentConnection.CreateCommand())
                {
                    // The value is written into the SQL text through Serializer.EncodeInt32 rather
                    // than bound as a parameter. The statement runs inside any pending
                    // transaction.
                    command.CommandText = string.Format(null, @"PRAGMA user_version = {0};", Serializer.EncodeInt32(value));
                    command.Transaction = currentTransaction;
                    command.ExecuteNonQuery();
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the database has tables.
        /// </summary>
        public bool HasTables
        {
            get
            {
                AssertNotDisposed();

                if (currentConnection != null)
                {
                    using (IDbCommand command = currentConnection.CreateCommand())
                    {
                        // sqlite_master lists every schema object, including tables, indexes,
                        // views and triggers, so any one of them makes this true.
                        command.CommandText = @"SELECT EXISTS(SELECT * FROM sqlite_master);";
                        command.Transaction = currentTransaction;

                        object result = command.ExecuteScalar();

                        // EXISTS yields 0 or 1 as an Int64. A null or DBNull result counts as
                        // false.
                        return (result != null) && !Convert.IsDBNull(result) && ((long)result != 0);
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this database connection is closed.
        /// </summary>
        public bool IsClosed
        {
            // Row methods call Open themselves, so being closed does not stop them from working on
            // a database that has not been disposed.
            get { return currentConnection == null; }
        }

        /// <summary>
        /// Gets a value indicating whether the database has unsaved changes.
        /// </summary>
        public bool IsUnsaved
        {
            // Read methods never start a transaction. Only CreateRow, InsertRow, UpdateRow,
            // DeleteRow and table creation make this true.
            get { return currentTransaction != null; }
        }

        /// <summary>
        /// Null while closed. Each Open creates a new connection object, so a reference held across
        /// Close goes stale.
        /// </summary>
        public IDbConnection CurrentConnection
        {
            get { return currentConnection; }
        }

        /// <summary>
        /// Null when no writes are pending. Every command in this class assigns it before
        /// executing.
        /// </summary>
        public IDbTransaction CurrentTransaction
        {
            get { return currentTransaction; }
        }

        /// <summary>
        /// Lookup ignores case. The stored definition itself is never returned, only what its
        /// CreateCopy yields, and null means no such table is registered.
        /// </summary>
        public TableDefinition FindTableDefinition(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(@"name");
            }

            TableDefinition definition;
            // TryGetValue leaves definition null on a miss, and the null return below covers that
            // case.
            if (tableDefinitions.TryGetValue(name, out definition))
            {
                return definition.CreateCopy();
            }

            return null;
        }

        /// <summary>
        /// Argument checks run before the disposed and closed checks. A bad definition therefore
        /// throws ArgumentException even on a disposed instance.
        /// </summary>
        public void AppendTableDefinition(TableDefinition definition)
        {
            if (definition == null)
            {
                throw new ArgumentNullException(@"definition");
            }

            if (string.IsNullOrEmpty(definition.Name))
            {
                throw new ArgumentException(@"The table name must be a non-empty string.", "definition");
            }

            if (CollectionHelper.IsNullOrEmpty(definition.Columns))
            {
                throw new ArgumentException(@"The table must have one or more columns.", "definition");
            }

            foreach (ColumnDefinition column in definition.Columns)
            {
                if (string.IsNullOrEmpty(column.Name))
                {
                    throw new ArgumentException(@"The column name must be a non-empty string.", "definition");
                }
            }

            // Definitions must be registered while closed, because tables are created only in
            // Open.
            AssertNotDisposed();
            AssertConnectionIsNotOpened();

            // Duplicates are detected ignoring case, matching the dictionary's comparer.
            if (tableDefinitions.ContainsKey(definition.Name))
            {
                throw new ArgumentException(string.Format(null, @"The table name ({0}) already exists.", definition.Name), "definition");
            }

            // The dictionary keeps the CreateCopy result, so later changes to the caller's
            // instance are not the registered definition.
            tableDefinitions.Add(definition.Name, definition.CreateCopy());
        }

        /// <summary>
        /// Calling Open again while open does nothing. It does not recreate tables or refresh the
        /// encoding.
        /// </summary>
        public void Open()
        {
            AssertNotDisposed();

            if (currentConnection == null)
            {
                // utf16 is true when no encoding was chosen or a UnicodeEncoding was. A
                // UTF8Encoding opens with utf16 false.
                currentConnection = OpenConnection(string.IsNullOrEmpty(fileName) ? MemoryDatabaseFileName : fileName, (encoding == null) || (encoding is UnicodeEncoding));

                if (currentConnection != null)
                {
                    // OpenConnection always returns an opened connection or throws, so the
                    // encoding is re-read from the database on every successful open.
                    encoding = GetEncoding(currentConnection);
                }

                // If table creation throws, the connection stays assigned, and the instance
                // remains open with no tables created.
                CreateTables();
            }
        }

        /// <summary>
        /// Can be called while closed. It then only commits nothing and returns without raising
        /// Closed.
        /// </summary>
        public void Close()
        {
            // Commit comes first. If it throws, the exception leaves Close before the commands and
            // connection are released, and Closed is not raised.
            SaveChanges();

            if (currentConnection != null)
            {
                // Cached commands belong to this connection, so the caches are cleared before it
                // goes. The next Open starts with empty caches and rebuilds commands on demand.
                DisposableHelper.Clear(queryContainsRowCommands);
                DisposableHelper.Clear(selectRowCommands);
                DisposableHelper.Clear(createRowCommands);
                DisposableHelper.Clear(insertRowCommands);
                DisposableHelper.Clear(updateRowCommands);
                DisposableHelper.Clear(deleteRowCommands);

                // The transaction is already null after SaveChanges; this covers it regardless.
                DisposableHelper.Null(ref currentTransaction);
                DisposableHelper.Null(ref currentConnection);

                // Raised only when a connection was actually open.
                OnClosed(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Writes accumulate in one transaction until this commits them. Reads on this instance see
        /// uncommitted writes because they use the same connection and transaction.
        /// </summary>
        public void SaveChanges()
        {
            if (currentTransaction != null)
            {
                try
                {
                    // If Commit throws, the finally block still drops the transaction, so the next
                    // write starts a new one.
                    currentTransaction.Commit();
                }
                finally
                {
                    DisposableHelper.Null(ref currentTransaction);
                }
            }
        }

        /// <summary>
        /// Opens on demand and runs outside any new transaction. The SQL text uses the registered
        /// definition's name, not the caller's spelling.
        /// </summary>
        public long GetRowCount(string tableName)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);

            Open();

            using (IDbCommand command = currentConnection.CreateCommand())
            {
                // Example: a table registered as "Items" looked up as "items" produces "SELECT
                // count(*) FROM Items;".
                command.CommandText = string.Format(null, @"SELECT count(*) FROM {0};", table.Name);
                command.Transaction = currentTransaction;

                object result = command.ExecuteScalar();

                return (result != null) && !Convert.IsDBNull(result) ? (long)result : 0L;
            }
        }

        /// <summary>
        /// Looks up by rowid-style key, so the table needs a primary key whose value type is
        /// Integer.
        /// </summary>
        public bool ContainsRow(string tableName, long id)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);
            // Throws InvalidOperationException when the key is missing or not Integer, before any
            // connection is opened.
            ColumnDefinition column = AssertContainsIntegerPrimaryKey(table);

            return QueryContainsRow(table, column, id);
        }

        /// <summary>
        /// The named column must exist and be marked Unique, so at most one row can match the
        /// value.
        /// </summary>
        public bool ContainsRow<TValue>(string tableName, string columnName, TValue value)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            if (columnName == null)
            {
                throw new ArgumentNullException(@"columnName");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);
            // A non-unique column is rejected even if the query would work, which keeps this a
            // single-row existence check.
            ColumnDefinition column = AssertContainsUniqueColumn(table, columnName);

            return QueryContainsRow(table, column, value);
        }

        /// <summary>
        /// Any primary key type is accepted here, but the id is always bound as a long.
        /// </summary>
        public TRow SelectRow<TRow>(string tableName, long id)
            where TRow : class
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);
            // Throws when the table has no primary key, before the connection is opened.
            ColumnDefinition column = AssertContainsPrimaryKey(table);

            return SelectRowCore<TRow, long>(table, column, id);
        }

        public TRow SelectRow<TRow, TValue>(string tableName, string columnName, TValue value)
            where TRow : class
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            if (columnName == null)
            {
                throw new ArgumentNullException(@"columnName");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);
            ColumnDefinition column = AssertContainsUniqueColumn(table, columnName);

            return SelectRowCore<TRow, TValue>(table, column, value);
        }

        public IList<TRow> SelectAllRows<TRow>(string tableName)
            where TRow : class
        {
            return SelectAllRows<TRow>(tableName, null);
        }

        /// <summary>
        /// Returns every row whose primary key field is present and not NULL, in whatever order
        /// SQLite yields them. A supplied cache is only read. A cached object for a key is returned
        /// as-is, neither refreshed from the database nor added to the cache.
        /// </summary>
        public IList<TRow> SelectAllRows<TRow>(string tableName, IDictionary<long, TRow> cache)
            where TRow : class
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            AssertNotDisposed();

            // Get the table definition, primary key column, ordinal and row activator.
            TableDefinition table = AssertContainsTableDefinition(tableName);
            ColumnDefinition primaryKey = AssertContainsPrimaryKey(table);
            // Reader fields are matched to definition columns by position, so this index is also
            // the field index of the key in each row.
            int primaryKeyIndex = table.Columns.IndexOf(primaryKey);
            // The activator is required even when every row might come from the cache.
            RowActivator activator = AssertContainsRowActivator(table);

            Open();

            List<TRow> result = new List<TRow>();

            using (IDbCommand command = currentConnection.CreateCommand())
            {
                command.CommandText = string.Format(null, @"SELECT * FROM {0};", table.Name);
                command.Transaction = currentTransaction;

                using (IDataReader reader = command.ExecuteReader(CommandBehavior.SequentialAccess))
                {
                    while (reader.Read())
                    {
                        // Rows whose key is NULL, or whose key column lies beyond the returned
                        // fields, are skipped entirely.
                        if ((reader.FieldCount > primaryKeyIndex) && !reader.IsDBNull(primaryKeyIndex))
                        {
                            long key = reader.GetInt64(primaryKeyIndex);

                            // Is this row already cached?
                            TRow row = default(TRow);
                            bool cached = false;

                            // Without a cache, cached stays false and every row is built fresh.
                            if (cache != null)
                            {
                                cached = cache.TryGetValue(key, out row);
                            }

                            if (!cached)
                            {
                                // The activator returns object. A different type fails the cast
                                // with InvalidCastException, while a null result just drops the
                                // row.
                                row = (TRow)activator();
                            }

                            // Set the property/field values.
                            if (!cached && (row != null))
                            {
                                for (int columnIndex = 0; columnIndex < table.Columns.Count; columnIndex++)
                                {
                                    ColumnDefinition column = table.Columns[columnIndex];

                                    // NULL fields are not assigned, so the property keeps whatever
                                    // the activator set.
                                    if ((column != null) && (reader.FieldCount > columnIndex) && !reader.IsDBNull(columnIndex))
                                    {
                                        column.SetValue(row, reader.GetValue(columnIndex));
                                    }
                                }
                            }

                            // Add the row.
                            if (row != null)
                            {
                                result.Add(row);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Passing no row makes CreateRow insert all NULLs and build the object with the activator
        /// afterwards.
        /// </summary>
        public TRow CreateRow<TRow>(string tableName)
            where TRow : class
        {
            return CreateRow(tableName, default(TRow));
        }

        /// <summary>
        /// Inserts a row and returns it with the new rowid written into an Integer primary key.
        /// Returns null when no rowid comes back.
        /// </summary>
        public TRow CreateRow<TRow>(string tableName, TRow row)
            where TRow : class
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            AssertNotDisposed();

            // Get the table definition, primary key column and row activator.
            TableDefinition table = AssertContainsTableDefinition(tableName);
            ColumnDefinition primaryKey = AssertContainsPrimaryKey(table);
            // The activator is needed only when the caller supplies no row, so tables without one
            // can still use this overload with a row.
            RowActivator activator = row == null ? AssertContainsRowActivator(table) : null;

            Open();
            EnsureTransaction();

            // Get or create the insert command.
            IDbCommand command;
            // A command built on the first call per table name is reused, with only its
            // transaction and parameter values changed.
            if (!createRowCommands.TryGetValue(tableName, out command))
            {
                command = currentConnection.CreateCommand();
                // Two statements in one command: ExecuteScalar yields the result of the trailing
                // SELECT, which is the rowid just inserted. Example: columns Id and Name give
                // "INSERT INTO Items VALUES(@Id, @Name);" followed by the SELECT. Without a column
                // list, the definition's columns must match the table's count and order.
                command.CommandText = string.Format(null, @"INSERT INTO {0} VALUES({1});" + "\r\n" + @"SELECT last_insert_rowid();", table.Name, BuildColumnValuesSqlText(table.Columns));

                AppendColumnParameters(command, table.Columns);

                createRowCommands.Add(tableName, command);
            }

            // Prepare the command.
            command.Transaction = currentTransaction;

            // With no row supplied, every parameter is reset, so every column is inserted as
            // NULL and the primary key gets a new rowid.
            if (row != null)
            {
                UpdateColumnParameterValues(command, table, row);
            }
            else
            {
                foreach (IDataParameter parameter in command.Parameters)
                {
                    parameter.Value = null;
                }
            }

            // Execute the command.
            object result = command.ExecuteScalar();

            if ((result != null) && !Convert.IsDBNull(result))
            {
                // last_insert_rowid() comes back as Int64.
                long id = (long)result;

                if (row == null)
                {
                    row = (TRow)activator();
                }

                // Only Integer keys receive the rowid. For other key types the row keeps the key
                // value it was inserted with.
                if ((row != null) && (primaryKey.ValueType == ColumnValueType.Integer))
                {
                    primaryKey.SetValue(row, id);
                }

                return row;
            }

            return null;
        }

        /// <summary>
        /// Inserts the row's values as given and reports whether a row was written. Unlike
        /// CreateRow, the generated rowid is not written back, and no primary key is required.
        /// </summary>
        public bool InsertRow<TRow>(string tableName, TRow row)
            where TRow : class
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            if (row == null)
            {
                throw new ArgumentNullException(@"row");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);

            Open();
            EnsureTransaction();

            // Get or create the insert command.
            IDbCommand command;
            // Kept apart from createRowCommands because this text has no trailing SELECT.
            if (!insertRowCommands.TryGetValue(tableName, out command))
            {
                command = currentConnection.CreateCommand();
                // Example: columns Id and Name give "INSERT INTO Items VALUES(@Id, @Name);".
                command.CommandText = string.Format(null, @"INSERT INTO {0} VALUES({1});", table.Name, BuildColumnValuesSqlText(table.Columns));

                AppendColumnParameters(command, table.Columns);

                insertRowCommands.Add(tableName, command);
            }

            // Prepare the command.
            command.Transaction = currentTransaction;
            // An Integer primary key of 0 is sent as NULL, so SQLite assigns the rowid.
            UpdateColumnParameterValues(command, table, row);

            // Execute the command.
            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Writes every non-key column of the row matched by its primary key. Returns false when no
        /// row has that key, or when OR IGNORE skips the update because of a constraint conflict.
        /// </summary>
        public bool UpdateRow<TRow>(string tableName, TRow row)
            where TRow : class
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            if (row == null)
            {
                throw new ArgumentNullException(@"row");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);
            ColumnDefinition primaryKey = AssertContainsPrimaryKey(table);

            Open();
            EnsureTransaction();

            // Get or create the update command.
            IDbCommand command;
            if (!updateRowCommands.TryGetValue(tableName, out command))
            {
                command = currentConnection.CreateCommand();
                // Example: columns Id (key), Name and Size give "UPDATE OR IGNORE Items SET Name =
                // @Name, Size = @Size WHERE Id = @Id;". An Integer key of 0 becomes NULL, and "Id
                // = NULL" matches nothing, so the call returns false.
                command.CommandText = string.Format(null, @"UPDATE OR IGNORE {0} SET {2} WHERE {1} = @{1};", table.Name, primaryKey.Name, BuildColumnAssignmentsSqlText(table.Columns));

                // Parameters are appended for all columns, including the key.
                // UpdateColumnParameterValues fills them by index, so their count and order must
                // equal table.Columns.
                AppendColumnParameters(command, table.Columns);

                updateRowCommands.Add(tableName, command);
            }

            // Prepare the command.
            command.Transaction = currentTransaction;
            UpdateColumnParameterValues(command, table, row);

            // Execute the command.
            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Deletes by rowid-style key and reports whether a row was removed. An unknown id returns
        /// false and still starts a transaction.
        /// </summary>
        public bool DeleteRow(string tableName, long id)
        {
            if (tableName == null)
            {
                throw new ArgumentNullException(@"tableName");
            }

            AssertNotDisposed();

            TableDefinition table = AssertContainsTableDefinition(tableName);
            ColumnDefinition primaryKey = AssertContainsIntegerPrimaryKey(table);

            Open();
            EnsureTransaction();

            // Get or create the delete command.
            IDbCommand command;
            if (!deleteRowCommands.TryGetValue(tableName, out command))
            {
                command = currentConnection.CreateCommand();
                // Example: key column Id gives "DELETE FROM Items WHERE Id = @Id;".
                command.CommandText = string.Format(null, @"DELETE FROM {0} WHERE {1} = @{1};", table.Name, primaryKey.Name);

                AppendColumnParameter(command, primaryKey);

                deleteRowCommands.Add(tableName, command);
            }

            // Prepare the command.
            command.Transaction = currentTransaction;

            // The command carries only the key parameter, so it is fetched by name rather than
            // filled by index.
            IDataParameter parameter = command.Parameters[primaryKey.Name] as IDataParameter;
            parameter.Value = id;

            // Execute the command.
            return command.ExecuteNonQuery() > 0;
        }

        /// <summary>
        /// Raises the <see cref="Closed"/> event.
        /// </summary>
        /// <param name="e">A <see cref="EventArgs"/> that contains the event data.</param>
        protected virtual void OnClosed(EventArgs e)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null invocation.
            var handler = closedHandler;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// A bare file name has no directory part and is left to resolve against the current
        /// directory. CreateDirectory does nothing when the directory already exists.
        /// </summary>
        private static void EnsureDirectory(string fileName)
        {
            string directory = Path.GetDirectoryName(fileName);

            if (string.IsNullOrEmpty(directory))
            {
                return;
            }

            // Also creates missing parent directories along the path.
            Directory.CreateDirectory(directory);
        }

        [SuppressMessage(@"Microsoft.Reliability", @"CA2000:DisposeObjectsBeforeLosingScope", MessageId = @"connection")]
        private static IDbConnection OpenConnection(string fileName, bool utf16)
        {
            // Any other name is treated as a file path whose folder must exist before SQLite
            // creates the file.
            if (!fileName.Equals(MemoryDatabaseFileName, StringComparison.Ordinal))
            {
                EnsureDirectory(fileName);
            }

            // UseUTF16Encoding asks for UTF-16 text when a new database is created. GetEncoding
            // reports what the opened database actually uses.
            SQLiteConnectionStringBuilder builder = new SQLiteConnectionStringBuilder()
            {
                DataSource = fileName,
                LegacyFormat = false,
                UseUTF16Encoding = utf16
            };

            SQLiteConnection connection = new SQLiteConnection(builder.ConnectionString);
            connection.Open();
            return connection;
        }

        private static Encoding GetEncoding(IDbConnection connection)
        {
            using (IDbCommand command = connection.CreateCommand())
            {
                command.CommandText = @"PRAGMA encoding;";

                object result = command.ExecuteScalar();

                if ((result != null) && !Convert.IsDBNull(result))
                {
                    // Any other text, or a non-string result, falls through to null.
                    switch (result as string)
                    {
                        case @"UTF-8":
                            return Encoding.UTF8;

                        case @"UTF-16be":
                            return Encoding.BigEndianUnicode;

                        case @"UTF-16le":
                            return Encoding.Unicode;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Chooses the parameter type for each column value type.
        /// </summary>
        private static DbType GetDbType(ColumnValueType source)
        {
            switch (source)
            {
                // SQLite has no boolean storage class, so booleans are bound as 64-bit integers.
                case ColumnValueType.Boolean:
                case ColumnValueType.Integer:
                    return DbType.Int64;

                case ColumnValueType.Real:
                    return DbType.Double;

                case ColumnValueType.Text:
                    return DbType.String;

                case ColumnValueType.Blob:
                    return DbType.Binary;
            }

            return DbType.Object;
        }

        private static string BuildColumnValuesSqlText(IEnumerable<ColumnDefinition> columns)
        {
            StringBuilder builder = new StringBuilder();

            foreach (ColumnDefinition column in columns)
            {
                builder.Append('@');
                builder.Append(column.Name);
                builder.Append(',');
                builder.Append(' ');
            }

            // Strips the separator after the last column, leaving "@Id, @Name" from "@Id, @Name,
            // ".
            builder.Length -= 2; // Remove the last ", ".

            return builder.ToString();
        }

        private static string BuildColumnAssignmentsSqlText(IEnumerable<ColumnDefinition> columns)
        {
            StringBuilder builder = new StringBuilder();

            foreach (ColumnDefinition column in columns)
            {
                // Only non-key columns get assignments; the key parameter is still bound for the
                // WHERE clause.
                if (!column.PrimaryKey)
                {
                    builder.Append(column.Name);
                    builder.Append(' ');
                    builder.Append('=');
                    builder.Append(' ');
                    builder.Append('@');
                    builder.Append(column.Name);
                    builder.Append(',');
                    builder.Append(' ');
                }
            }

            // Strips the separator after the last assignment.
            builder.Length -= 2; // Remove the last ", ".

            return builder.ToString();
        }

        /// <summary>
        /// Throws InvalidOperationException rather than ArgumentException, since the registered
        /// definition itself lacks a key.
        /// </summary>
        private static ColumnDefinition AssertContainsPrimaryKey(TableDefinition table)
        {
            ColumnDefinition result = table.PrimaryKey;

            if (result == null)
            {
                throw new InvalidOperationException(@"The primary key column is missing.");
            }

            return result;
        }

        /// <summary>
        /// Used where the key is bound from a long id and compared against rowid-style values.
        /// </summary>
        private static ColumnDefinition AssertContainsIntegerPrimaryKey(TableDefinition table)
        {
            ColumnDefinition result = AssertContainsPrimaryKey(table);

            if (result.ValueType != ColumnValueType.Integer)
            {
                throw new InvalidOperationException(@"The primary key value type is not Integer.");
            }

            return result;
        }

        /// <summary>
        /// Requires both presence and the Unique flag. Either failure throws
        /// InvalidOperationException.
        /// </summary>
        private static ColumnDefinition AssertContainsUniqueColumn(TableDefinition table, string name)
        {
            ColumnDefinition result = table.FindColumn(name);

            if (result == null)
            {
                throw new InvalidOperationException(@"The column is missing.");
            }

            if (!result.Unique)
            {
                throw new InvalidOperationException(@"The column constraint is not Unique.");
            }

            return result;
        }

        /// <summary>
        /// Any method that builds row objects needs the activator and checks for it before opening
        /// the connection.
        /// </summary>
        private static RowActivator AssertContainsRowActivator(TableDefinition table)
        {
            RowActivator result = table.RowActivator;

            if (result == null)
            {
                throw new InvalidOperationException(@"The row activator is missing.");
            }

            return result;
        }

        private static void AppendColumnParameter(IDbCommand command, ColumnDefinition column)
        {
            IDbDataParameter parameter = command.CreateParameter();
            parameter.DbType = GetDbType(column.ValueType);
            // Lookups by name in DeleteRow, QueryContainsRow and SelectRowCore rely on this exact
            // name.
            parameter.ParameterName = column.Name;
            command.Parameters.Add(parameter);
        }

        /// <summary>
        /// Appends parameters in the definition's column order, which UpdateColumnParameterValues
        /// relies on when filling by index.
        /// </summary>
        private static void AppendColumnParameters(IDbCommand command, IEnumerable<ColumnDefinition> columns)
        {
            foreach (ColumnDefinition column in columns)
            {
                AppendColumnParameter(command, column);
            }
        }

        /// <summary>
        /// Pairs parameter i with table.Columns[i], so the command must hold one parameter per
        /// column in definition order, as the create, insert and update commands do.
        /// </summary>
        private static void UpdateColumnParameterValues(IDbCommand command, TableDefinition table, object row)
        {
            for (int index = 0; index < command.Parameters.Count; index++)
            {
                // The parameter collection is read through IList to reach items by position.
                IDataParameter parameter = ((IList)command.Parameters)[index] as IDataParameter;
                ColumnDefinition column = table.Columns[index];
                object value = column.GetValue(row);

                // Example: an Integer key of 0 is bound as NULL, while a key of 7 is bound as 7.
                // The value must then be a boxed long for the cast to succeed.
                if ((column.PrimaryKey) && (column.ValueType == ColumnValueType.Integer) && ((long)value == 0L))
                {
                    value = null; // Must be null, otherwise SQLite will update or insert the value as 0.
                }

                parameter.Value = value;
            }
        }

        /// <summary>
        /// Example: table "Items" and column "Name" give "Items+Name". The key uses the
        /// definitions' names, so the caller's spelling does not matter here.
        /// </summary>
        private static string BuildCommandKey(TableDefinition table, ColumnDefinition column)
        {
            return table.Name + '+' + column.Name;
        }

        /// <summary>
        /// Unlike the other checks, this throws ArgumentException naming tableName, since the
        /// caller passed an unknown table.
        /// </summary>
        private TableDefinition AssertContainsTableDefinition(string tableName)
        {
            TableDefinition result;
            tableDefinitions.TryGetValue(tableName, out result);

            if (result == null)
            {
                throw new ArgumentException(string.Format(null, @"The table definition ({0}) is missing.", tableName), @"tableName");
            }

            return result;
        }

        /// <summary>
        /// Guards settings that only take effect when a connection is created: Encoding and
        /// AppendTableDefinition.
        /// </summary>
        private void AssertConnectionIsNotOpened()
        {
            if (currentConnection != null)
            {
                throw new InvalidOperationException(@"The connection must be closed.");
            }
        }

        /// <summary>
        /// Every write path calls Open first, so a connection exists here. One transaction then
        /// serves all writes until the next commit.
        /// </summary>
        private void EnsureTransaction()
        {
            if ((currentConnection != null) && (currentTransaction == null))
            {
                currentTransaction = currentConnection.BeginTransaction();
            }
        }

        /// <summary>
        /// Runs the definition's own CreateTableCommandText inside the current transaction.
        /// </summary>
        private void CreateTable(TableDefinition definition)
        {
            using (IDbCommand command = currentConnection.CreateCommand())
            {
                command.CommandText = definition.CreateTableCommandText;
                command.Transaction = currentTransaction;
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Creates every registered table in one transaction, only when the database has no schema
        /// objects. A database that already holds anything gets no new tables, even for definitions
        /// added later.
        /// </summary>
        private void CreateTables()
        {
            if (currentConnection == null)
            {
                return;
            }

            // Checked through the public property, which queries sqlite_master on the current
            // connection.
            if (!HasTables)
            {
                EnsureTransaction();

                try
                {
                    // Sorting with CompareByName fixes the creation order regardless of dictionary
                    // order.
                    List<TableDefinition> sorted = new List<TableDefinition>(tableDefinitions.Values);
                    sorted.Sort(TableDefinition.CompareByName);

                    foreach (TableDefinition definition in sorted)
                    {
                        CreateTable(definition);
                    }
                }
                catch
                {
                    // Rolls back so a failure leaves no partial schema, drops the transaction even
                    // if Rollback throws, and then rethrows the original error.
                    if (currentTransaction != null)
                    {
                        try
                        {
                            currentTransaction.Rollback();
                        }
                        finally
                        {
                            DisposableHelper.Null(ref currentTransaction);
                        }
                    }

                    throw;
                }

                // Commits the new tables at once, so creating them does not leave the instance
                // unsaved.
                SaveChanges();
            }
        }

        /// <summary>
        /// Shared by both ContainsRow overloads. It reuses one cached EXISTS query per table and
        /// key column.
        /// </summary>
        private bool QueryContainsRow<TValue>(TableDefinition table, ColumnDefinition keyColumn, TValue key)
        {
            Open();

            // Example: table "Items" with key column "Id" uses cache key "Items+Id".
            string commandKey = BuildCommandKey(table, keyColumn);

            IDbCommand command;
            if (!queryContainsRowCommands.TryGetValue(commandKey, out command))
            {
                command = currentConnection.CreateCommand();
                command.CommandText = string.Format(null, @"SELECT EXISTS(SELECT * FROM {0} WHERE {1} = @{1});", table.Name, keyColumn.Name);

                AppendColumnParameter(command, keyColumn);

                queryContainsRowCommands.Add(commandKey, command);
            }

            command.Transaction = currentTransaction;

            IDataParameter parameter = command.Parameters[keyColumn.Name] as IDataParameter;
            parameter.Value = key;

            object result = command.ExecuteScalar();

            // EXISTS yields 1 when at least one row matches and 0 otherwise.
            return (result != null) && !Convert.IsDBNull(result) && ((long)result != 0);
        }

        /// <summary>
        /// Shared by both SelectRow overloads. It returns the first matching row built by the
        /// activator, or null when nothing matches or the activator returns null.
        /// </summary>
        private TRow SelectRowCore<TRow, TValue>(TableDefinition table, ColumnDefinition keyColumn, TValue key)
            where TRow : class
        {
            RowActivator activator = AssertContainsRowActivator(table);

            Open();

            // The cache key pairs table and column, so lookups by Id and by a unique Name on one
            // table get separate commands.
            string commandKey = BuildCommandKey(table, keyColumn);

            IDbCommand command;
            if (!selectRowCommands.TryGetValue(commandKey, out command))
            {
                command = currentConnection.CreateCommand();
                command.CommandText = string.Format(null, @"SELECT * FROM {0} WHERE {1} = @{1};", table.Name, keyColumn.Name);

                AppendColumnParameter(command, keyColumn);

                selectRowCommands.Add(commandKey, command);
            }

            command.Transaction = currentTransaction;

            IDataParameter parameter = command.Parameters[keyColumn.Name] as IDataParameter;
            parameter.Value = key;

            // SingleRow limits the read to the first result. The key column is a primary key or
            // Unique, so at most one row should match.
            using (IDataReader reader = command.ExecuteReader(CommandBehavior.SingleRow | CommandBehavior.SequentialAccess))
            {
                if (reader.Read())
                {
                    TRow row = (TRow)activator();

                    if (row != null)
                    {
                        for (int index = 0; index < table.Columns.Count; index++)
                        {
                            ColumnDefinition column = table.Columns[index];

                            // Fields map to definition columns by position, and NULL fields leave
                            // the activator's defaults in place.
                            if ((column != null) && (reader.FieldCount > index) && !reader.IsDBNull(index))
                            {
                                column.SetValue(row, reader.GetValue(index));
                            }
                        }

                        return row;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Commits pending writes and closes. The class has no finalizer, so nothing runs if
        /// Dispose is never called.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Releases all resources used by this instance.
        /// </summary>
        /// <param name="disposing">true to release all resources; otherwise, false.</param> 
        protected virtual void Dispose(bool disposing)
        {
            // Close runs only when disposing is true. Calling Dispose twice is harmless because
            // the second Close finds nothing open.
            if (disposing)
            {
                Close();
            }

            // Set even on the false path, so later calls that check AssertNotDisposed fail from
            // then on.
            disposed = true;
        }

        #region IDisposable Implementation
        /// <summary>
        /// Checked by most public members. Close, FileName and the event accessors do not check it.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Asserts that the object has not been disposed. If the object has been disposed, this method will throw an <see cref="ObjectDisposedException"/> exception.
        /// </summary>
        protected void AssertNotDisposed()
        {
            // No object name is passed, so the exception message does not name this instance.
            if (disposed)
            {
                throw new ObjectDisposedException(null);
            }
        }
        #endregion
    }
}
