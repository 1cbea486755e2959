// Stands in for the Azuki editor control (Sgry.Azuki): only what Moem's callers use.
using System;
using System.Windows.Forms;

namespace Sgry.Azuki
{
    /// <summary>
    /// The text of an editor, kept in the editor's TextBox.
    /// </summary>
    public class Document
    {
        private readonly TextBox textBox;

        internal Document(TextBox textBox)
        {
            this.textBox = textBox;
        }

        /// <summary>
        /// Raised after every change of the text: typing, Replace, setting the text, undo and redo.
        /// </summary>
        public event ContentChangedEventHandler ContentChanged;

        /// <summary>
        /// Gets the number of lines; an empty text has one line. CR LF, LF and CR each end a line.
        /// </summary>
        public int LineCount
        {
            get
            {
                string text  = textBox.Text;
                int    count = 1;
                for ( int i = 0; i < text.Length; i++ )
                {
                    if ( text[i] == '\n' || ( text[i] == '\r' && ( i + 1 == text.Length || text[i + 1] != '\n' ) ) )
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        /// <summary>
        /// Replaces the characters from begin up to end with text, and puts the caret after it.
        /// </summary>
        public void Replace(string text, int begin, int end)
        {
            textBox.Select(begin, end - begin);
            textBox.SelectedText = text;
        }

        internal void OnContentChanged()
        {
            if ( ContentChanged != null )
            {
                ContentChanged(this, new ContentChangedEventArgs());
            }
        }
    }
}
