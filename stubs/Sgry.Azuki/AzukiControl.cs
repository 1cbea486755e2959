// Stands in for the Azuki editor control (Sgry.Azuki): only what Moem's callers use.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Sgry.Azuki.Windows
{
    /// <summary>
    /// Text editor on a multi-line TextBox, with key bindings and an undo history of its own.
    /// </summary>
    public class AzukiControl : Control, IUserInterface
    {
        private readonly EditorTextBox textBox;
        private readonly Document document;
        private readonly Dictionary<Keys, ActionProc> keyBinds = new Dictionary<Keys, ActionProc>();
        private readonly Stack<string> undoStack = new Stack<string>();
        private readonly Stack<string> redoStack = new Stack<string>();
        /// <summary>
        /// The text before the latest change, pushed on the undo stack when the text changes.
        /// </summary>
        private string lastText = String.Empty;
        /// <summary>
        /// Set while Undo or Redo puts back a text, so that change is not recorded again.
        /// </summary>
        private bool restoring;
        private ViewType viewType = ViewType.WrappedProportional;

        public AzukiControl()
        {
            textBox = new EditorTextBox(this);
            textBox.Multiline     = true;
            textBox.AcceptsReturn = true;
            textBox.AcceptsTab    = true;
            textBox.WordWrap      = true;
            textBox.ScrollBars    = ScrollBars.Vertical;
            textBox.Dock          = DockStyle.Fill;
            textBox.TextChanged += textBox_TextChanged;
            Controls.Add(textBox);

            document = new Document(textBox);

            // The editor's own undo keys, so the TextBox's undo never runs.
            SetKeyBind(Keys.Control | Keys.Z, ui => Undo());
            SetKeyBind(Keys.Control | Keys.Y, ui => Redo());
        }

        /// <summary>
        /// Gets or sets whether Return inserts a line break when it has no binding.
        /// </summary>
        public bool AcceptsReturn
        {
            get { return textBox.AcceptsReturn; }
            set { textBox.AcceptsReturn = value; }
        }

        public bool CanUndo
        {
            get { return undoStack.Count > 0; }
        }

        public bool CanRedo
        {
            get { return redoStack.Count > 0; }
        }

        public Document Document
        {
            get { return document; }
        }

        /// <summary>
        /// Kept only: the TextBox draws no marks.
        /// </summary>
        public DrawingOption DrawingOption { get; set; }

        /// <summary>
        /// Kept only: the TextBox scrolls itself.
        /// </summary>
        public int FirstVisibleLine { get; set; }

        public bool ShowsHScrollBar
        {
            get { return textBox.ScrollBars == ScrollBars.Both; }
            set { textBox.ScrollBars = value ? ScrollBars.Both : ScrollBars.Vertical; }
        }

        /// <summary>
        /// Kept only: the TextBox has no line numbers.
        /// </summary>
        public bool ShowsLineNumber { get; set; }

        /// <summary>
        /// Kept only: the TextBox keeps its own tab stops.
        /// </summary>
        public int TabWidth { get; set; }

        /// <summary>
        /// Setting the text always counts as a change, even when the text stays the same, so what
        /// follows ContentChanged is brought up to date with the new text.
        /// </summary>
        public override string Text
        {
            get { return textBox.Text; }
            set
            {
                if ( textBox.Text == ( value ?? String.Empty ) )
                {
                    document.OnContentChanged();
                }
                textBox.Text = value;
                // The caret starts at the end of the new text, with nothing selected.
                textBox.Select(textBox.TextLength, 0);
            }
        }

        public int TextLength
        {
            get { return textBox.TextLength; }
        }

        public ViewType ViewType
        {
            get { return viewType; }
            set
            {
                viewType         = value;
                textBox.WordWrap = ( value == ViewType.WrappedProportional );
            }
        }

        /// <summary>
        /// Kept only: the TextBox wraps at its own width.
        /// </summary>
        public int ViewWidth { get; set; }

        public void Undo()
        {
            if ( CanUndo )
            {
                redoStack.Push(textBox.Text);
                Restore(undoStack.Pop());
            }
        }

        public void Redo()
        {
            if ( CanRedo )
            {
                undoStack.Push(textBox.Text);
                Restore(redoStack.Pop());
            }
        }

        /// <summary>
        /// Forgets every undo and redo step, e.g. after a new text is loaded.
        /// </summary>
        public void ClearHistory()
        {
            undoStack.Clear();
            redoStack.Clear();
        }

        public void Cut()
        {
            textBox.Cut();
        }

        public void Copy()
        {
            textBox.Copy();
        }

        public void Paste()
        {
            textBox.Paste();
        }

        public void GetSelection(out int begin, out int end)
        {
            begin = textBox.SelectionStart;
            end   = textBox.SelectionStart + textBox.SelectionLength;
        }

        /// <summary>
        /// Binds a key, with its modifiers, to an action that runs instead of the key's default
        /// handling. A null action removes the binding.
        /// </summary>
        public void SetKeyBind(Keys keyCode, ActionProc action)
        {
            if ( action == null )
            {
                keyBinds.Remove(keyCode);
            }
            else
            {
                keyBinds[keyCode] = action;
            }
        }

        /// <summary>
        /// Lays the TextBox out again once its window exists: mono fits a new TextBox to the height
        /// of one line.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            PerformLayout();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            textBox.Focus();
        }

        /// <summary>
        /// The given menu replaces the TextBox's own, whose Undo would bypass the editor's history.
        /// </summary>
        protected override void OnContextMenuStripChanged(EventArgs e)
        {
            base.OnContextMenuStripChanged(e);
            textBox.ContextMenu      = null;
            textBox.ContextMenuStrip = ContextMenuStrip;
        }

        /// <summary>
        /// Puts back a text and places the caret after the part that differs from the current text.
        /// </summary>
        private void Restore(string text)
        {
            string current = textBox.Text;
            int    prefix  = 0;
            while ( prefix < text.Length && prefix < current.Length && text[prefix] == current[prefix] )
            {
                prefix++;
            }
            int suffix = 0;
            while ( suffix < text.Length - prefix && suffix < current.Length - prefix
                    && text[text.Length - 1 - suffix] == current[current.Length - 1 - suffix] )
            {
                suffix++;
            }

            restoring = true;
            try
            {
                textBox.Text = text;
            }
            finally
            {
                restoring = false;
            }
            textBox.Select(text.Length - suffix, 0);
            textBox.ScrollToCaret();
        }

        private void textBox_TextChanged(object sender, EventArgs e)
        {
            if ( !restoring )
            {
                undoStack.Push(lastText);
                redoStack.Clear();
            }
            lastText = textBox.Text;
            document.OnContentChanged();
        }

        /// <summary>
        /// Looks the key bindings up in ProcessCmdKey, which sees a key before the TextBox and the
        /// dialog handle it.
        /// </summary>
        private class EditorTextBox : TextBox
        {
            private readonly AzukiControl owner;

            public EditorTextBox(AzukiControl owner)
            {
                this.owner = owner;
            }

            protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
            {
                ActionProc action;
                if ( owner.keyBinds.TryGetValue(keyData, out action) )
                {
                    action(owner);
                    return true;
                }
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }
    }
}
