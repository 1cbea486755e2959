namespace CysaTor.UI.Framework.Widgets {
    using System;

    /// <summary>
    /// Provides data for <see cref="ListViewColumnHeader" /> events.
    /// </summary>
    public class ListViewColumnHeaderEventArgs : EventArgs {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewColumnHeaderEventArgs" /> class.
        /// </summary>
        /// <param name="columnIndex">The index of the column to which the event pertains.</param>
        public ListViewColumnHeaderEventArgs(int columnIndex) {
            // Negative indices are rejected; zero is allowed.
            if (columnIndex < 0) {
                throw new ArgumentOutOfRangeException("columnIndex");
            }
            this.ColumnIndex = columnIndex;
        }

        /// <summary>
        /// Gets the index of the <see cref="ListViewColumnHeader" /> to which the event pertains.
        /// </summary>
        public int ColumnIndex {
            get;
            // Set once in the constructor and read-only to callers.
            private set;
        }
    }

    /// <summary>
    /// Represents a column header of a list view.
    /// </summary>
    public class ListViewColumnHeader {
        string text;
        HorizontalAlignment textAlignment;

        /// <summary>
        /// Initializes a new instance of the <see cref="ListViewColumnHeader" /> class.
        /// </summary>
        public ListViewColumnHeader() {
        }

        /// <summary>
        /// Occurs when the <see cref="Text" /> property has changed.
        /// </summary>
        public event EventHandler TextChanged;

        /// <summary>
        /// Occurs when the <see cref="TextAlignment" /> property has changed.
        /// </summary>
        public event EventHandler TextAlignmentChanged;

        /// <summary>
        /// Gets or sets the text to be displayed in the column header.
        /// </summary>
        /// <value>The text to be displayed in the column header. The default value is an empty
        /// string.</value>
        public string Text {
            get {
                return this.text ?? string.Empty;
            }
            set {
                // Compared against the Text getter, so setting null while the text is empty is not
                // a change and raises no event.
                if (!string.Equals(value, this.Text, StringComparison.Ordinal)) {
                    this.text = value;
                    this.OnTextChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the horizontal alignment of column header text.
        /// </summary>
        /// <value>The horizontal alignment of column header text.</value>
        public HorizontalAlignment TextAlignment {
            get {
                return this.textAlignment;
            }
            set {
                // The default alignment is the enum's zero value; the event is raised only on a
                // real change.
                if (value != this.textAlignment) {
                    this.textAlignment = value;
                    this.OnTextAlignmentChanged(EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="TextChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs" /> that provides the event data.</param>
        protected virtual void OnTextChanged(EventArgs e) {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a null reference.
            EventHandler eh = this.TextChanged;
            if (eh != null) {
                eh(this, e);
            }
        }

        /// <summary>
        /// Raises the <see cref="TextAlignmentChanged" /> event.
        /// </summary>
        /// <param name="e">An <see cref="EventArgs" /> that provides the event data.</param>
        protected virtual void OnTextAlignmentChanged(EventArgs e) {
            EventHandler eh = this.TextAlignmentChanged;
            if (eh != null) {
                eh(this, e);
            }
        }
    }
}
