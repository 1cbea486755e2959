using System;

namespace CysaTor.Data.SQLite.Storage
{
    /// <summary>
    /// Provides a base class of all column definition objects.
    /// </summary>
    public abstract class ColumnDefinition : ICloneable<ColumnDefinition>
    {
        string name;

        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public abstract ColumnDefinition CreateCopy();

        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        public abstract object GetValue(object row);
        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public abstract void SetValue(object row, object value);


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public abstract ColumnValueType ValueType { get; }

        /// <summary>
        /// The string name of the column.
        /// </summary>
        public string Name
        {
            // Name never returns null. An unset or null name reads as an empty string.
            get { return name ?? string.Empty; }
            set { name = value; }
        }
        /// <summary>
        /// True if the column cannot hold a NULL value, false if it can.
        /// </summary>
        public bool NotNull { get; set; }
        /// <summary>
        /// True if the column can only hold distinct values.
        /// </summary>
        public bool PrimaryKey { get; set; }
        /// <summary>
        /// True if the column will automatically generate unique values.
        /// </summary>
        public bool AutoIncrement { get; set; }
        /// <summary>
        /// True if the column's value is unique in the table.
        /// </summary>
        public bool Unique { get; set; }
    } // class ColumnDefinition ends


    /// <summary>
    /// Defines a column which can hold any value type.
    /// </summary>
    public class AnyTypeColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public override ColumnDefinition CreateCopy()
        {
            // The copy shares the same getter and setter delegates, so it reads and writes rows
            // exactly as the source does. Only the definition itself is duplicated.
            AnyTypeColumnDefinition def = new AnyTypeColumnDefinition()
            {
                Name = Name,
                NotNull = NotNull,
                PrimaryKey = PrimaryKey,
                AutoIncrement = AutoIncrement,
                Unique = Unique,
                ValueGetter = ValueGetter,
                ValueSetter = ValueSetter
            };

            return def;
        } // CreateCopy ends

        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        /// <exception cref="System.InvalidOperationException">The ValueGetter property value is null.</exception>
        public override object GetValue(object row)
        {
            // The getter is read once into a local, so the null check and the call use the same
            // delegate even if the property is reassigned in between.
            ColumnValueGetter<object> getter = ValueGetter;
            if (getter == null)
                throw new InvalidOperationException("The ValueGetter property value must be a non-null object.");

            // The getter's result is passed back unchanged, null included.
            return getter(row);
        } // GetValue ends

        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object row, object value)
        {
            // With no setter the value is silently dropped. GetValue throws instead when its
            // getter is missing.
            ColumnValueSetter<object> setter = ValueSetter;
            if (setter != null)
                setter(row, value);
        } // SetValue ends


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public override ColumnValueType ValueType { get { return ColumnValueType.Unknown; } }


        /// <summary>
        /// Gets or sets a function which retrieves a row's value for this column.
        /// </summary>
        public ColumnValueGetter<object> ValueGetter { get; set; }
        /// <summary>
        /// Gets or sets a function which sets a row's value for this column.
        /// </summary>
        public ColumnValueSetter<object> ValueSetter { get; set; }
    } // class AnyTypeColumnDefinition ends


    /// <summary>
    /// Defines a column that can hold blobs.
    /// </summary>
    public class BlobColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public override ColumnDefinition CreateCopy()
        {
            // The copy shares the source's delegates. Only the settings and the delegate
            // references are carried over.
            BlobColumnDefinition def = new BlobColumnDefinition()
            {
                Name = Name,
                NotNull = NotNull,
                PrimaryKey = PrimaryKey,
                AutoIncrement = AutoIncrement,
                Unique = Unique,
                ValueGetter = ValueGetter,
                ValueSetter = ValueSetter
            };

            return def;
        } // CreateCopy ends


        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        /// <exception cref="System.InvalidOperationException">The ValueGetter property value is null.</exception>
        public override object GetValue(object row)
        {
            // This is read once into a local so the check and the call use the same delegate.
            ColumnValueGetter<byte[]> getter = ValueGetter;
            if (getter == null)
                throw new InvalidOperationException("The ValueGetter property value must be a non-null object.");

            return getter(row);
        } // GetValue ends

        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object row, object value)
        {
            ColumnValueSetter<byte[]> setter = ValueSetter;
            if (setter != null)
                setter(row, (byte[])value);
        } // SetValue ends


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public override ColumnValueType ValueType { get { return ColumnValueType.Blob; } }


        /// <summary>
        /// Gets or sets a function which retrieves a row's value for this column.
        /// </summary>
        public ColumnValueGetter<byte[]> ValueGetter { get; set; }
        /// <summary>
        /// Gets or sets a function which sets a row's value for this column.
        /// </summary>
        public ColumnValueSetter<byte[]> ValueSetter { get; set; }
    } // class BlobColumnDefinition ends


    /// <summary>
    /// Defines a column that can hold boolean values.
    /// </summary>
    public class BooleanColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public override ColumnDefinition CreateCopy()
        {
            // The copy shares the source's delegates.
            BooleanColumnDefinition def = new BooleanColumnDefinition()
            {
                Name = Name,
                NotNull = NotNull,
                PrimaryKey = PrimaryKey,
                AutoIncrement = AutoIncrement,
                Unique = Unique,
                ValueGetter = ValueGetter,
                ValueSetter = ValueSetter
            };

            return def;
        } // CreateCopy ends


        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        /// <exception cref="System.InvalidOperationException">The ValueGetter property value is null.</exception>
        public override object GetValue(object row)
        {
            // This is read once into a local so the check and the call use the same delegate.
            ColumnValueGetter<bool> getter = ValueGetter;
            if (getter == null)
                throw new InvalidOperationException("The ValueGetter property value must be a non-null object.");

            // Booleans go out as 64-bit integers: true becomes 1L and false becomes 0L. SetValue
            // expects this same long form back.
            return (getter(row) ? 1L : 0L);
        } // GetValue ends

        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object row, object value)
        {
            // With no setter the value is dropped without error.
            ColumnValueSetter<bool> setter = ValueSetter;
            if (setter != null)
                setter(row, ((long)value != 0L));
        } // SetValue ends


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public override ColumnValueType ValueType { get { return ColumnValueType.Boolean; } }


        /// <summary>
        /// Gets or sets a function which retrieves a row's value for this column.
        /// </summary>
        public ColumnValueGetter<bool> ValueGetter { get; set; }
        /// <summary>
        /// Gets or sets a function which sets a row's value for this column.
        /// </summary>
        public ColumnValueSetter<bool> ValueSetter { get; set; }
    } // BooleanColumnDefinition ends


    /// <summary>
    /// Defines a column that can hold integers.
    /// </summary>
    public class IntegerColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public override ColumnDefinition CreateCopy()
        {
            // The copy shares the source's delegates.
            IntegerColumnDefinition def = new IntegerColumnDefinition()
            {
                Name = Name,
                NotNull = NotNull,
                PrimaryKey = PrimaryKey,
                AutoIncrement = AutoIncrement,
                Unique = Unique,
                ValueGetter = ValueGetter,
                ValueSetter = ValueSetter
            };

            return def;
        } // CreateCopy ends


        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        /// <exception cref="System.InvalidOperationException">The ValueGetter property value is null.</exception>
        public override object GetValue(object row)
        {
            // This is read once into a local so the check and the call use the same delegate.
            ColumnValueGetter<long> getter = ValueGetter;
            if (getter == null)
                throw new InvalidOperationException("The ValueGetter property value must be a non-null object.");

            // The long result comes back boxed as a long.
            return getter(row);
        } // GetValue ends

        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object row, object value)
        {
            // With no setter the value is dropped without error.
            ColumnValueSetter<long> setter = ValueSetter;
            if (setter != null)
                setter(row, (long)value);
        } // SetValue ends


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public override ColumnValueType ValueType { get { return ColumnValueType.Integer; } }


        /// <summary>
        /// Gets or sets a function which retrieves a row's value for this column.
        /// </summary>
        public ColumnValueGetter<long> ValueGetter { get; set; }
        /// <summary>
        /// Gets or sets a function which sets a row's value for this column.
        /// </summary>
        public ColumnValueSetter<long> ValueSetter { get; set; }
    } // IntegerColumnDefinition ends


    /// <summary>
    /// Defines a column that can hold real numbers.
    /// </summary>
    public class RealColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public override ColumnDefinition CreateCopy()
        {
            // The copy shares the source's delegates.
            RealColumnDefinition def = new RealColumnDefinition()
            {
                Name = Name,
                NotNull = NotNull,
                PrimaryKey = PrimaryKey,
                AutoIncrement = AutoIncrement,
                Unique = Unique,
                ValueGetter = ValueGetter,
                ValueSetter = ValueSetter
            };

            return def;
        } // CreateCopy ends


        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        /// <exception cref="System.InvalidOperationException">The ValueGetter property value is null.</exception>
        public override object GetValue(object row)
        {
            // This is read once into a local so the check and the call use the same delegate.
            ColumnValueGetter<double> getter = ValueGetter;
            if (getter == null)
                throw new InvalidOperationException("The ValueGetter property value must be a non-null object.");

            return getter(row);
        } // GetValue ends

        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object row, object value)
        {
            // With no setter the value is dropped without error.
            ColumnValueSetter<double> setter = ValueSetter;
            if (setter != null)
                setter(row, (double)value);
        } // SetValue ends


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public override ColumnValueType ValueType { get { return ColumnValueType.Real; } }


        /// <summary>
        /// Gets or sets a function which retrieves a row's value for this column.
        /// </summary>
        public ColumnValueGetter<double> ValueGetter { get; set; }
        /// <summary>
        /// Gets or sets a function which sets a row's value for this column.
        /// </summary>
        public ColumnValueSetter<double> ValueSetter { get; set; }
    } // class RealColumnDefinition ends


    /// <summary>
    /// Defines a column that can hold strings.
    /// </summary>
    public class TextColumnDefinition : ColumnDefinition
    {
        /// <summary>
        /// Creates a copy of this object.
        /// </summary>
        /// <returns>An object which contains the same members as this one.</returns>
        public override ColumnDefinition CreateCopy()
        {
            // The copy shares the source's delegates.
            TextColumnDefinition def = new TextColumnDefinition()
            {
                Name = Name,
                NotNull = NotNull,
                PrimaryKey = PrimaryKey,
                AutoIncrement = AutoIncrement,
                Unique = Unique,
                ValueGetter = ValueGetter,
                ValueSetter = ValueSetter
            };

            return def;
        } // CreateCopy ends


        /// <summary>
        /// Retrieves the value of the column from an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <returns>The value of the column.</returns>
        /// <exception cref="System.InvalidOperationException">The ValueGetter property value is null.</exception>
        public override object GetValue(object row)
        {
            // This is read once into a local so the check and the call use the same delegate.
            ColumnValueGetter<string> getter = ValueGetter;
            if (getter == null)
                throw new InvalidOperationException("The ValueGetter property value must be a non-null object.");

            return getter(row);
        } // GetValue ends

        /// <summary>
        /// Sets the value of the column to an object which represents a row.
        /// </summary>
        /// <param name="row">The object representing the row.</param>
        /// <param name="value">The value to set.</param>
        public override void SetValue(object row, object value)
        {
            // With no setter the value is dropped without error.
            ColumnValueSetter<string> setter = ValueSetter;
            if (setter != null)
                setter(row, (string)value);
        } // SetValue ends


        /// <summary>
        /// Gets the value type of this column.
        /// </summary>
        public override ColumnValueType ValueType { get { return ColumnValueType.Text; } }


        /// <summary>
        /// Gets or sets a function which retrieves a row's value for this column.
        /// </summary>
        public ColumnValueGetter<string> ValueGetter { get; set; }
        /// <summary>
        /// Gets or sets a function which sets a row's value for this column.
        /// </summary>
        public ColumnValueSetter<string> ValueSetter { get; set; }
    } // class TextColumnDefinition ends
}
