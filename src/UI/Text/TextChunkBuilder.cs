using System;
using System.Collections.Generic;
using CysaTor.Geometry;
using CysaTor.Media.Imaging.Text;
using CysaTor.Text;

namespace CysaTor.UI.Text {
    /// <summary>
    /// Splits text into words, runs of spaces and tabs, measured in pixels with Font and wrapped
    /// to a width.
    /// </summary>
    public class TextChunkBuilder {
        /// <summary>
        /// Tab stops are this many space widths apart.
        /// </summary>
        private const int TabSpaceCount=4;

        public TextChunkBuilder() {
            DotsPerInch=new Vector2I(96, 96);
        }

        public IFont Font { get; set; }
        public Vector2I DotsPerInch { get; private set; }

        /// <summary>
        /// PhysicalLineIndex counts rows over the whole text: each source line starts a new row,
        /// and so does each wrap. Only words wrap: spaces and tabs stay on their row even past the
        /// width. A word wider than the width is broken between characters, at least one character
        /// a row. An empty line yields one empty Whitespace chunk, so its row is not lost.
        /// </summary>
        public IEnumerable<TextChunk> ReadChunks(string source, int width) {
            if(source==null) {
                throw new ArgumentNullException("source");
            }
            var font=Font;
            if(font==null) {
                throw new InvalidOperationException("Font property value must be a non-null object.");
            }
            var physicalLineIndex=0;
            var lineIndex=0;
            foreach(var line in LineHelper.ReadLines(source)) {
                var left=0;
                if(line.IsEmpty) {
                    yield return CreateChunk(source, TextChunkType.Whitespace, line.StartIndex, line.StartIndex, lineIndex, physicalLineIndex, left, 0);
                }
                var index=line.StartIndex;
                var lineEnd=line.StartIndex+line.Length;
                while(index<lineEnd) {
                    var start=index;
                    var chunkType=GetChunkType(source[index]);
                    if(chunkType==TextChunkType.Tab) {
                        ++index;
                        var tabWidth=MeasureWidth(font, ' ')*TabSpaceCount;
                        var chunkWidth=tabWidth>0?tabWidth-(left%tabWidth):0;
                        yield return CreateChunk(source, chunkType, start, index, lineIndex, physicalLineIndex, left, chunkWidth);
                        left+=chunkWidth;
                        continue;
                    }
                    var runWidth=0;
                    while(index<lineEnd&&GetChunkType(source[index])==chunkType) {
                        runWidth+=MeasureWidth(font, source[index]);
                        ++index;
                    }
                    if(chunkType==TextChunkType.Whitespace) {
                        yield return CreateChunk(source, chunkType, start, index, lineIndex, physicalLineIndex, left, runWidth);
                        left+=runWidth;
                        continue;
                    }
                    //--- a word that does not fit after something goes to the next row
                    if(left>0&&left+runWidth>width) {
                        ++physicalLineIndex;
                        left=0;
                    }
                    var pieceStart=start;
                    var pieceWidth=0;
                    for(var i=start; i<index; ++i) {
                        var charWidth=MeasureWidth(font, source[i]);
                        if(pieceWidth>0&&left+pieceWidth+charWidth>width) {
                            yield return CreateChunk(source, chunkType, pieceStart, i, lineIndex, physicalLineIndex, left, pieceWidth);
                            ++physicalLineIndex;
                            left=0;
                            pieceStart=i;
                            pieceWidth=0;
                        }
                        pieceWidth+=charWidth;
                    }
                    yield return CreateChunk(source, chunkType, pieceStart, index, lineIndex, physicalLineIndex, left, pieceWidth);
                    left+=pieceWidth;
                }
                ++physicalLineIndex;
                ++lineIndex;
            }
        }

        private static TextChunkType GetChunkType(char value) {
            if(value=='\t') {
                return TextChunkType.Tab;
            }
            return char.IsWhiteSpace(value)?TextChunkType.Whitespace:TextChunkType.Word;
        }

        /// <summary>
        /// Each glyph is rounded up on its own, as TextBlockBuilder measures a block.
        /// </summary>
        private int MeasureWidth(IFont font, char value) {
            return (int)Math.Ceiling(UnitConverter.PointsToPixels(FontGlyphSizeCache.Instance.MeasureWidth(font, value), DotsPerInch.X));
        }

        private static TextChunk CreateChunk(string source, TextChunkType chunkType, int startIndex, int endIndex, int lineIndex, int physicalLineIndex, int left, int width) {
            return new TextChunk {
                Source=source,
                Body=new TextSegment(startIndex, endIndex-startIndex),
                ChunkType=chunkType,
                LineIndex=lineIndex,
                PhysicalLineIndex=physicalLineIndex,
                Left=left,
                Width=width,
            };
        }
    } // class
} // ns
