/*
 * Holds one logical line as its index plus a read-only snapshot of its physical lines; the
 * constructor copies the given sequence, so later changes to the caller's list do not show here,
 * and it rejects a negative index or null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace CysaTor.UI.Framework.Widgets {
    public class TextBlockLine {
        public TextBlockLine(int index, IEnumerable<TextBlockPhysicalLine> physicalLines) {
            if(index<0) {
                throw new ArgumentOutOfRangeException("index");
            }
            if(physicalLines==null) {
                throw new ArgumentNullException("physicalLines");
            }
            Index=index;
            PhysicalLines=new ReadOnlyCollection<TextBlockPhysicalLine>(new List<TextBlockPhysicalLine>(physicalLines));
        }

        public int Index { get; private set; }
        public ReadOnlyCollection<TextBlockPhysicalLine> PhysicalLines { get; private set; }
    }
}
