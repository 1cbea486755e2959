/*
 * Describes one piece of wrapped text: the span of the source it covers, its kind, its logical and
 * physical line, and its horizontal position and width.
 */
using CysaTor.Diagnostics;
using CysaTor.Text;

namespace CysaTor.UI.Text {
    public class TextChunk {
        private string source;

        public string Source {
            get { return (source)??string.Empty; }
            set { source=value; }
        }
        public TextSegment Body { get; set; }
        public TextChunkType ChunkType { get; set; }
        public int LineIndex { get; set; }
        public int PhysicalLineIndex { get; set; }
        public int Left { get; set; }
        public int Width { get; set; }
    } // class
} // ns
