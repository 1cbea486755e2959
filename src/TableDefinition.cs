/*
 * Describes an SQLite table as an ordered column list plus table-level primary key and unique
 * constraints, and renders it as a CREATE TABLE statement. The constraint lists hold references to
 * columns that were already appended, which the Append methods enforce. CreateCopy clones the
 * columns and rebuilds both constraint lists so they point at the clones by position. Each
 * column's type and flags are rendered by BuildColumnSqlText, and the table constraints follow all
 * the columns.
 */
using System;
using System. Collections. Generic;
using System. Text;
using System. Reflection;

using CysaTor. Collections;

namespace CysaTor. Data. SQLite. Storage
{
    public class TableDefinition: ICloneable<TableDefinition>
    {
        public TableDefinition ()
        {
            primaryKeyColumns = new List<ColumnDefinition>();
            uniqueConstraints = new List<List<ColumnDefinition>>();
            columns = new List<ColumnDefinition>();
            Columns = new System. Collections. ObjectModel. ReadOnlyCollection
                <ColumnDefinition>(columns);
        }

        public string Name
        {
            get {
                // A null name reads as empty here, but CreateTableCommandText and CompareByName
                // use the raw field.
                return name ?? string. Empty;
            }

            set {
                name = value;
            }
        }

        public System. Collections. ObjectModel. ReadOnlyCollection<ColumnDefinition> Columns
        {
            get;
            private set;
        }

        public ColumnDefinition PrimaryKey
        {
            get {
                // Checks each column's own PrimaryKey flag, not the table-level key list, and
                // returns the first such column or null.
                return columns. Find (column => column. PrimaryKey);
            }
        }

        public string CreateTableCommandText
        {
            get {
                // Without a name or without any columns, no statement is built and the result is
                // empty.
                if (string. IsNullOrEmpty (name))
                    return string. Empty;
                if (columns. IsNullOrEmpty ())
                    return string. Empty;

                StringBuilder command = new StringBuilder ();
                command.Append ("CREATE TABLE");
                command.Append (' ');
                command.Append (name);
                command.Append ('(');

                // Every column is followed by ", ". That separator either leads into the table
                // constraints or is trimmed at the end.
                foreach (ColumnDefinition i in columns) {
                    command.Append (BuildColumnSqlText (i));
                    command.Append (',');
                    command.Append (' ');
                }

                if (primaryKeyColumns. Count > 0) {
                    command.Append ("PRIMARY KEY");
                    command.Append ('(');

                    foreach (ColumnDefinition i in primaryKeyColumns) {
                        command.Append (i. Name);
                        command.Append (',');
                        command.Append (' ');
                    }

                    // Trims the last ", " inside the key list; the Count check above guarantees
                    // there is one, giving for example PRIMARY KEY(a, b).
                    command.Length -= 2;
                    command.Append (')');
                }

                if (uniqueConstraints. Count > 0) {
                    // Unique constraints are separated from the key and from each other by a
                    // space, and the trailing space is trimmed after the loop, as in "PRIMARY
                    // KEY(a) UNIQUE(b, c) UNIQUE(d)".
                    if (primaryKeyColumns. Count > 0) {
                        command.Append (' ');
                    }

                    foreach (List<ColumnDefinition> constraint in uniqueConstraints) {
                        command.Append ("UNIQUE");
                        command.Append ('(');

                        foreach (ColumnDefinition i in constraint) {
                            command.Append (i. Name);
                            command.Append (',');
                            command.Append (' ');
                        }

                        command.Length -= 2;
                        command.Append (')');
                        command.Append (' ');
                    }

                    command.Length -= 1;
                }

                // With no table constraints, the trailing ", " of the last column is removed
                // instead. For example, columns a (Integer, primary key) and b (Text) in table t
                // give "CREATE TABLE t(a INTEGER PRIMARY KEY, b TEXT);".
                if (primaryKeyColumns. IsNullOrEmpty () &&
                    uniqueConstraints. IsNullOrEmpty ()) {
                    command.Length -= 2;
                }

                command.Append (')');
                command.Append (';');

                return command.ToString ();
            }
        }

        public RowActivator RowActivator
        {
            get;
            set;
        }

        public static int CompareByName (TableDefinition item1, TableDefinition item2)
        {
            int r;

            // When CompareObjectReference returns true, its result settles the comparison.
            // Otherwise the raw names are compared ordinally, and string.CompareOrdinal orders
            // null before any string.
            if (ComparisonHelper. CompareObjectReference (item1, item2, out r))
                return r;

            return string. CompareOrdinal (item1.name, item2. name);
        }

        public TableDefinition CreateCopy ()
        {
            TableDefinition result = new TableDefinition () {
                name = name,
                RowActivator = this.RowActivator
            };

            // The columns are cloned into the copy in the same order, which the index lookups
            // below rely on.
            CollectionHelper. CopyTo (result. columns, CloneableHelper. CreateCopies (this. columns));

            foreach (ColumnDefinition i in primaryKeyColumns) {
                // IndexOf finds the source column's position, and the clone at that position takes
                // its place, so the copy's constraints never point at this table's columns.
                result. primaryKeyColumns. Add (result. columns[columns. IndexOf (i)]);
            }

            foreach (List<ColumnDefinition> constraint in uniqueConstraints) {
                List<ColumnDefinition> buffer = new List<ColumnDefinition>(constraint. Count);

                foreach (ColumnDefinition i in constraint) {
                    buffer. Add (result. columns[this. columns. IndexOf (i)]);
                }

                result. uniqueConstraints. Add (buffer);
            }

            return result;
        }

        public ColumnDefinition FindColumn (string name)
        {
            if (name == null)
                throw new ArgumentNullException ("name");

            // Matches names ordinally; when names repeat the first column wins, and the result is
            // null when none matches.
            return this. columns. Find (column => string. Equals (column. Name, name, StringComparison. Ordinal));
        }

        public void AppendColumn (ColumnDefinition column)
        {
            if (column == null)
                throw new ArgumentNullException ("column");

            // Names are not checked here, so two columns with the same name can be appended.
            columns. Add (column);
        }

        public void AppendPrimaryKeyConstraint (ColumnDefinition column)
        {
            if (column == null)
                throw new ArgumentNullException ("column");
            if (! this. columns. Contains (column))
                throw new ArgumentException ("The column is unknown.", "column");
            if (primaryKeyColumns. Contains (column))
                throw new ArgumentException ("The column already added in primary key constraint.", "column");

            // The order of these calls sets the column order in the PRIMARY KEY clause.
            primaryKeyColumns.Add (column);
        }

        public void AppendUniqueConstraint (params ColumnDefinition[] columns)
        {
            // The cast selects the IEnumerable overload. Without it, the array argument would bind
            // back to this same overload and recurse.
            AppendUniqueConstraint ((IEnumerable<ColumnDefinition>)columns);
        }

        public void AppendUniqueConstraint (IEnumerable<ColumnDefinition> columns)
        {
            if (columns == null)
                throw new ArgumentNullException ("columns");

            List<ColumnDefinition> buffer = new List<ColumnDefinition>();

            foreach (ColumnDefinition i in columns) {
                if (i == null)
                    throw new ArgumentException ("The column must be a non-null object.", "columns");
                if (! this.columns. Contains (i))
                    throw new ArgumentException ("The column is unknown.", "columns");

                buffer. Add (i);
            }

            // The list is added only after every column has passed the checks, so a failing call
            // leaves no partial constraint behind.
            uniqueConstraints. Add (buffer);
        }

        static string BuildColumnSqlText (ColumnDefinition column)
        {
            StringBuilder result = new StringBuilder ();

            result. Append (column. Name);

            string constraint = BuildColumnConstraintSqlText (column);

            if (! string. IsNullOrEmpty (constraint)) {
                result. Append (' ');
                result. Append (constraint);
            }

            return result. ToString ();
        }

        static string BuildColumnConstraintSqlText (ColumnDefinition column)
        {
            StringBuilder result = new StringBuilder ();

            // Boolean is stored as INTEGER. A value type outside these cases yields an empty
            // string, which also suppresses every flag below because each one is gated on
            // result.Length, leaving only the column name.
            switch (column. ValueType) {
                case ColumnValueType. Boolean:
                case ColumnValueType. Integer: {
                        result. Append ("INTEGER");
                        break;
                    }

                case ColumnValueType. Real: {
                        result. Append ("REAL");
                        break;
                    }

                case ColumnValueType. Text: {
                        result. Append ("TEXT");
                        break;
                    }

                case ColumnValueType. Blob: {
                        result. Append ("BLOB");
                        break;
                    }
            }

            if (result. Length > 0 &&
                column. NotNull) {
                result. Append (' ');
                result. Append ("NOT NULL");
            }

            if (result. Length > 0 &&
                column. PrimaryKey) {
                result. Append (' ');
                result. Append ("PRIMARY KEY");
            }

            // AUTOINCREMENT is written only together with PRIMARY KEY, as in "id INTEGER NOT NULL
            // PRIMARY KEY AUTOINCREMENT".
            if (result. Length > 0 &&
                column. PrimaryKey &&
                column. AutoIncrement) {
                result. Append (' ');
                result. Append ("AUTOINCREMENT");
            }

            if (result. Length > 0 &&
                column. Unique) {
                result. Append (' ');
                result. Append ("UNIQUE");
            }

            return result. ToString ();
        }

        string name;
        List<ColumnDefinition> columns;
        List<ColumnDefinition> primaryKeyColumns;
        /// <summary>
        /// Each inner list becomes one UNIQUE clause, in the order it was appended.
        /// </summary>
        List<List<ColumnDefinition>> uniqueConstraints;
    }
}
