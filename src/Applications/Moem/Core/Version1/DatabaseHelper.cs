/*
 * Defines six table schemas (entity, repository, content, entry, entry_node and page) on a
 * Database, then opens it and sets its user version to 1. Each schema pairs a row activator with
 * column definitions whose getter and setter delegates cast the untyped row object to one row
 * class and copy one property. Lists of ids on entry and page rows are stored as blob columns.
 * EncodeIds packs them eight little-endian bytes per id, and DecodeIds unpacks them before the
 * setter refills the row's existing list.
 */
#region Using directives

using System;
using System.Collections;
using System.Collections.Generic;
using CysaTor.Collections;
using CysaTor.Data.SQLite;
using CysaTor.Data.SQLite.Storage;

#endregion

namespace CysaTor.Applications.Moem.Core.Version1 {
	/// <summary>
	/// Helper methods for setting up a database.
	/// </summary>
	public static class DatabaseHelper {

		/// <summary>
		/// Opens a database connection and prepares it for storing Moem repositories.
		/// </summary>
		/// <param name="database">The database connection to set up.</param>
		/// <exception cref="ArgumentNullException"><paramref name="database"/> is null.</exception>
		public static void Open(Database database) {
			// The argument is checked before any table is appended, so a null call leaves nothing
			// half-registered.
			if (database == null) {
				throw new ArgumentNullException("database");
			}

			// All definitions are appended before Open is called, so every schema is in place by
			// the time the connection opens.
			database.AppendTableDefinition(CreateEntityTableDefinition());
			database.AppendTableDefinition(CreateRepositoryTableDefinition());
			database.AppendTableDefinition(CreateContentTableDefinition());
			database.AppendTableDefinition(CreateEntryTableDefinition());
			database.AppendTableDefinition(CreateEntryNodeTableDefinition());
			database.AppendTableDefinition(CreatePageTableDefinition());

			database.Open();
			// The user version is assigned only after Open, and it is set to 1 on every call
			// whatever value it held before.
			database.UserVersion = 1;
		}

		#region Helper methods

		/// <summary>
		/// Packs ids into a flat byte array, eight bytes per id in list order. For example, [1,
		/// 258] becomes 16 bytes: 01 00 00 00 00 00 00 00 then 02 01 00 00 00 00 00 00.
		/// </summary>
		private static byte[] EncodeIds(IList<long> source) {
			// A null or empty list yields a zero-length array rather than null, so the getter
			// always hands the column a byte array.
			if (CollectionHelper.IsNullOrEmpty(source)) {
				return new byte[0];
			}

			byte[] bytes = new byte[source.Count * sizeof(long)];
			for (int offset = 0; offset < source.Count; offset++) {
				// The loop variable counts elements, not bytes, so the write position is the index
				// times eight.
				BitConverter.Write(bytes, offset * sizeof(long), source[offset], ByteOrder.LittleEndian);
			}
			return bytes;
		}

		/// <summary>
		/// Reverses EncodeIds by reading consecutive eight-byte little-endian values in order.
		/// </summary>
		private static IList<long> DecodeIds(byte[] source) {
			// A null or empty blob decodes to an empty array, so the setter gets an empty sequence
			// instead of null.
			if (CollectionHelper.IsNullOrEmpty(source)) {
				return new long[0];
			}

			// Integer division drops any trailing bytes that do not make a full id. For example, a
			// 20-byte blob gives 2 ids, and its last 4 bytes are ignored.
			int count = source.Length / sizeof(long);
			List<long> ids = new List<long>(count);
			for (int offset = 0; offset < count; offset++) {
				ids.Add(BitConverter.ReadInt64(source, offset * sizeof(long), ByteOrder.LittleEndian));
			}
			return ids;
		}

		#endregion
		#region Table definition methods

		private static TableDefinition CreateEntityTableDefinition() {
			// The activator creates an empty EntityRow. Every column delegate below casts its
			// object argument to that same type, so activator and columns must agree on the row
			// class.
			TableDefinition table = new TableDefinition() {
				Name = "entity",
				RowActivator = delegate() {
					return new EntityRow();
				},
			};

			// In the shown code, this is the only id column with AutoIncrement set. The other
			// tables mark id as a non-null primary key only.
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "id",
					NotNull = true,
					PrimaryKey = true,
					AutoIncrement = true,
					ValueGetter = delegate(object row) {
						// A row of any other class makes this cast throw InvalidCastException.
						return ((EntityRow)row).Id;
					},
					ValueSetter = delegate(object row, long value) {
						((EntityRow)row).Id = value;
					},
				}
			);
			// The type column is required, unlike most text columns in the other tables, which set
			// no NotNull.
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "type",
					NotNull = true,
					ValueGetter = delegate(object row) {
						return ((EntityRow)row).TypeName;
					},
					ValueSetter = delegate(object row, string value) {
						((EntityRow)row).TypeName = value;
					},
				}
			);
			return table;
		}

		private static TableDefinition CreateRepositoryTableDefinition() {
			// Repository rows carry only an id, a creation time and a name, and both text columns
			// allow null.
			TableDefinition table = new TableDefinition() {
				Name = "repository",
				RowActivator = delegate() {
					return new RepositoryRow();
				},
			};

			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "id",
					NotNull = true,
					PrimaryKey = true,
					ValueGetter = delegate(object row) {
						return ((RepositoryRow)row).Id;
					},
					ValueSetter = delegate(object row, long value) {
						((RepositoryRow)row).Id = value;
					},
				}
			);
			// The creation time is kept as a string end to end, and no date parsing or formatting
			// happens here.
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "time_created",
					ValueGetter = delegate(object row) {
						return ((RepositoryRow)row).CreationTime;
					},
					ValueSetter = delegate(object row, string value) {
						((RepositoryRow)row).CreationTime = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "name",
					ValueGetter = delegate(object row) {
						return ((RepositoryRow)row).Name;
					},
					ValueSetter = delegate(object row, string value) {
						((RepositoryRow)row).Name = value;
					},
				}
			);

			return table;
		}

		private static TableDefinition CreateContentTableDefinition() {
			// A content row stores a body text with a creation time and an integer version number.
			TableDefinition table = new TableDefinition() {
				Name = "content",
				RowActivator = delegate() {
					return new ContentRow();
				},
			};

			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "id",
					NotNull = true,
					PrimaryKey = true,
					ValueGetter = delegate(object row) {
						return ((ContentRow)row).Id;
					},
					ValueSetter = delegate(object row, long value) {
						((ContentRow)row).Id = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "time_created",
					ValueGetter = delegate(object row) {
						return ((ContentRow)row).CreationTime;
					},
					ValueSetter = delegate(object row, string value) {
						((ContentRow)row).CreationTime = value;
					},
				}
			);
			// The version is a plain nullable integer column with no key or constraint on it.
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "version",
					ValueGetter = delegate(object row) {
						return ((ContentRow)row).Version;
					},
					ValueSetter = delegate(object row, long value) {
						((ContentRow)row).Version = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "body",
					ValueGetter = delegate(object row) {
						return ((ContentRow)row).Body;
					},
					ValueSetter = delegate(object row, string value) {
						((ContentRow)row).Body = value;
					},
				}
			);

			return table;
		}

		private static TableDefinition CreateEntryTableDefinition() {
			// Entry rows combine timestamps, a read-only flag, the last content version and three
			// id lists, each stored as a blob.
			TableDefinition table = new TableDefinition() {
				Name = "entry",
				RowActivator = delegate() {
					return new EntryRow();
				},
			};

			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "id",
					NotNull = true,
					PrimaryKey = true,
					ValueGetter = delegate(object row) {
						return ((EntryRow)row).Id;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryRow)row).Id = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "time_created",
					ValueGetter = delegate(object row) {
						return ((EntryRow)row).CreationTime;
					},
					ValueSetter = delegate(object row, string value) {
						((EntryRow)row).CreationTime = value;
					},
				}
			);
			// The modification time is stored as text, the same as the creation time.
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "time_modified",
					ValueGetter = delegate(object row) {
						return ((EntryRow)row).ModificationTime;
					},
					ValueSetter = delegate(object row, string value) {
						((EntryRow)row).ModificationTime = value;
					},
				}
			);
			// The read-only flag uses a boolean column definition mapped straight to the row's
			// ReadOnly property.
			table.AppendColumn(
				new BooleanColumnDefinition() {
					Name = "readonly",
					ValueGetter = delegate(object row) {
						return ((EntryRow)row).ReadOnly;
					},
					ValueSetter = delegate(object row, bool value) {
						((EntryRow)row).ReadOnly = value;
					},
				}
			);
			// The last content version is stored as its own integer, separate from the content ids
			// list below.
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "last_content_version",
					ValueGetter = delegate(object row) {
						return ((EntryRow)row).LastContentVersion;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryRow)row).LastContentVersion = value;
					},
				}
			);
			// The row's ContentIds list is serialized through EncodeIds on every read of the
			// column value.
			table.AppendColumn(
				new BlobColumnDefinition() {
					Name = "content_ids",
					ValueGetter = delegate(object row) {
						return EncodeIds(((EntryRow)row).ContentIds);
					},
					ValueSetter = delegate(object row, byte[] value) {
						// The decoded ids go to CollectionHelper.Reset together with the row's
						// existing ContentIds list, so the list instance on the row is not
						// reassigned.
						CollectionHelper.Reset(((EntryRow)row).ContentIds, DecodeIds(value));
					},
				}
			);
			table.AppendColumn(
				new BlobColumnDefinition() {
					Name = "label_ids",
					ValueGetter = delegate(object row) {
						return EncodeIds(((EntryRow)row).LabelIds);
					},
					ValueSetter = delegate(object row, byte[] value) {
						// Labels use the same encode and decode path as content ids.
						CollectionHelper.Reset(((EntryRow)row).LabelIds, DecodeIds(value));
					},
				}
			);
			table.AppendColumn(
				new BlobColumnDefinition() {
					Name = "ref_node_ids",
					ValueGetter = delegate(object row) {
						return EncodeIds(((EntryRow)row).ReferencedNodeIds);
					},
					ValueSetter = delegate(object row, byte[] value) {
						// The blob column name ref_node_ids maps to the ReferencedNodeIds
						// property.
						CollectionHelper.Reset(((EntryRow)row).ReferencedNodeIds, DecodeIds(value));
					},
				}
			);

			return table;
		}

		private static TableDefinition CreateEntryNodeTableDefinition() {
			// Node rows hold x and y coordinates plus single integer references to a page, an
			// entry and a content record, and a style string.
			TableDefinition table = new TableDefinition() {
				Name = "entry_node",
				RowActivator = delegate() {
					return new EntryNodeRow();
				},
			};

			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "id",
					NotNull = true,
					PrimaryKey = true,
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).Id;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryNodeRow)row).Id = value;
					},
				}
			);
			// The coordinates are integers, so any fractional position must be rounded before it
			// reaches this column.
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "x",
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).X;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryNodeRow)row).X = value;
					},
				}
			);
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "y",
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).Y;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryNodeRow)row).Y = value;
					},
				}
			);
			// The column name ref_page_id differs from the property it maps to, ContainingPageId.
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "ref_page_id",
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).ContainingPageId;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryNodeRow)row).ContainingPageId = value;
					},
				}
			);
			// The entry and content references are single integers here, not blob-encoded lists
			// like those on the entry table.
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "entry_id",
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).EntryId;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryNodeRow)row).EntryId = value;
					},
				}
			);
			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "content_id",
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).ContentId;
					},
					ValueSetter = delegate(object row, long value) {
						((EntryNodeRow)row).ContentId = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "style",
					ValueGetter = delegate(object row) {
						return ((EntryNodeRow)row).Style;
					},
					ValueSetter = delegate(object row, string value) {
						((EntryNodeRow)row).Style = value;
					},
				}
			);

			return table;
		}

		private static TableDefinition CreatePageTableDefinition() {
			// Page rows carry timestamps, read-only and pinned flags, a name and a title, plus two
			// blob-encoded id lists.
			TableDefinition table = new TableDefinition() {
				Name = "page",
				RowActivator = delegate() {
					return new PageRow();
				},
			};

			table.AppendColumn(
				new IntegerColumnDefinition() {
					Name = "id",
					NotNull = true,
					PrimaryKey = true,
					ValueGetter = delegate(object row) {
						return ((PageRow)row).Id;
					},
					ValueSetter = delegate(object row, long value) {
						((PageRow)row).Id = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "time_created",
					ValueGetter = delegate(object row) {
						return ((PageRow)row).CreationTime;
					},
					ValueSetter = delegate(object row, string value) {
						((PageRow)row).CreationTime = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "time_modified",
					ValueGetter = delegate(object row) {
						return ((PageRow)row).ModificationTime;
					},
					ValueSetter = delegate(object row, string value) {
						((PageRow)row).ModificationTime = value;
					},
				}
			);
			table.AppendColumn(
				new BooleanColumnDefinition() {
					Name = "readonly",
					ValueGetter = delegate(object row) {
						return ((PageRow)row).ReadOnly;
					},
					ValueSetter = delegate(object row, bool value) {
						((PageRow)row).ReadOnly = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "name",
					ValueGetter = delegate(object row) {
						return ((PageRow)row).Name;
					},
					ValueSetter = delegate(object row, string value) {
						((PageRow)row).Name = value;
					},
				}
			);
			table.AppendColumn(
				new TextColumnDefinition() {
					Name = "title",
					ValueGetter = delegate(object row) {
						return ((PageRow)row).Title;
					},
					ValueSetter = delegate(object row, string value) {
						((PageRow)row).Title = value;
					},
				}
			);
			// The pinned flag uses the same boolean column definition as readonly.
			table.AppendColumn(
				new BooleanColumnDefinition() {
					Name = "pinned",
					ValueGetter = delegate(object row) {
						return ((PageRow)row).Pinned;
					},
					ValueSetter = delegate(object row, bool value) {
						((PageRow)row).Pinned = value;
					},
				}
			);
			// The node ids are stored with EncodeIds, in the order the row's NodeIds list holds
			// them.
			table.AppendColumn(
				new BlobColumnDefinition() {
					Name = "node_ids",
					ValueGetter = delegate(object row) {
						return EncodeIds(((PageRow)row).NodeIds);
					},
					ValueSetter = delegate(object row, byte[] value) {
						// Reset receives the page's existing NodeIds list, so the decoded ids
						// refill that list in place.
						CollectionHelper.Reset(((PageRow)row).NodeIds, DecodeIds(value));
					},
				}
			);
			table.AppendColumn(
				new BlobColumnDefinition() {
					Name = "category_ids",
					ValueGetter = delegate(object row) {
						return EncodeIds(((PageRow)row).CategoryIds);
					},
					ValueSetter = delegate(object row, byte[] value) {
						// Category ids follow the same encode and reset pattern as node ids.
						CollectionHelper.Reset(((PageRow)row).CategoryIds, DecodeIds(value));
					},
				}
			);

			return table;
		}

		#endregion
	}
}
