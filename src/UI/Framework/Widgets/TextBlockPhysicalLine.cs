/*
 * Holds one wrapped row as its index and a read-only snapshot of the text-block boxes on it,
 * copying the given sequence so the caller may clear and reuse its list; a negative index or null
 * is rejected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CysaTor.UI.Framework.Widgets {
    public class TextBlockPhysicalLine {
        public TextBlockPhysicalLine(int index, IEnumerable<TextBlockBoxBase> textBlocks) {
            if(index<0) {
                throw new ArgumentOutOfRangeException("index");
            }
            if(textBlocks==null) {
                throw new ArgumentNullException("textBlocks");
            }
            Index=index;
            TextBlocks=new ReadOnlyCollection<TextBlockBoxBase>(new List<TextBlockBoxBase>(textBlocks));
        }

        public int Index { get; private set; }
        public ReadOnlyCollection<TextBlockBoxBase> TextBlocks { get; private set; }
    }
}
