/*
 * Turns source text into positioned text-block boxes. A caller-supplied activator creates each
 * box, and the chunk builder supplies the font, resolution and wrapped chunks. UpdateBlock sizes
 * one box to the first line of the text. CreateLines lazily walks the chunks, gathering word boxes
 * into physical lines and physical lines into logical lines. Both fall back to the font's ascent
 * plus descent, converted to pixels, when LineHeight is zero or negative, and both need
 * TextBlockActivator set first.
 */
using System;
using System.Collections.Generic;
using CysaTor.Collections;
using CysaTor.Geometry;
using CysaTor.Media.Imaging.Text;
using CysaTor.Text;
using CysaTor.UI.Text;

namespace CysaTor.UI.Framework.Widgets {
    public class TextBlockBuilder {
        public TextBlockActivator TextBlockActivator { get; set; }
        public TextChunkBuilder ChunkBuilder { get; set; }
        public int LineHeight { get; set; }

        public TextBlockBoxBase CreateBlock(string source) {
            var activator=AssertTextBlockActivatorIsNotNull();
            // If the activator returns null, that null is returned without being filled.
            var block=activator();
            if(block!=null) {
                UpdateBlock(block, source);
            }
            return block;
        }

        public void UpdateBlock(TextBlockBoxBase box, string source) {
            if(box==null) {
                throw new ArgumentNullException("box");
            }
            // Empty text, a missing chunk builder or a missing font each leave the box reset
            // rather than half filled.
            if(string.IsNullOrEmpty(source)) {
                box.Reset();
                return;
            }
            var chunkBuilder=ChunkBuilder;
            if(chunkBuilder==null) {
                box.Reset();
                return;
            }
            var font=chunkBuilder.Font;
            if(font==null) {
                box.Reset();
                return;
            }
            // Only the first line of the source is measured and referenced; the rest is stored but
            // not sized.
            var line=LineHelper.ReadLines(source).GetFirst();
            var body=line.GetSubstring(source);
            //--- compute width by summing each character's width
            var width=0;
            // Each character's width is rounded up on its own, so two glyphs of 6.2 pixels add up
            // to 14, not 13.
            foreach(var c in body) {
                width+=(int)Math.Ceiling(UnitConverter.PointsToPixels(FontGlyphSizeCache.Instance.MeasureWidth(font, c), chunkBuilder.DotsPerInch.Y));
            }
            //--- compute block height
            var height=LineHeight>0?LineHeight:(int)Math.Ceiling(UnitConverter.PointsToPixels(font.Ascent+font.Descent, chunkBuilder.DotsPerInch.Y));
            box.Bounds=new Rectangle2I(width, height);
            box.TextSource=source;
            box.TextSegment=new TextSegment(0, body.Length);
            box.Font=font;
        }

        /// <summary>
        /// Because this is an iterator, the width check and every check below run only when
        /// enumeration starts, not at the call. With no chunks at all, the final pass still emits
        /// one line holding one empty physical line.
        /// </summary>
        public IEnumerable<TextBlockLine> CreateLines(string source, int width) {
            if(width<=0) {
                throw new ArgumentOutOfRangeException("width");
            }
            if(string.IsNullOrEmpty(source)) {
                yield break;
            }
            var blockActivator=AssertTextBlockActivatorIsNotNull();
            var chunkBuilder=ChunkBuilder;
            if(chunkBuilder==null) {
                yield break;
            }
            var font=chunkBuilder.Font;
            if(font==null) {
                yield break;
            }
            var lineHeight=LineHeight>0?LineHeight:(int)Math.Ceiling(UnitConverter.PointsToPixels(font.Ascent+font.Descent, chunkBuilder.DotsPerInch.Y));
            var top=0;
            var pLines=new List<TextBlockPhysicalLine>();
            var pBlocks=new List<TextBlockBoxBase>();
            var lineIndex=0;
            var pLineIndex=0;
            // Doubles as the loop flag: once MoveNext fails, one last pass runs with a null chunk
            // to flush what is pending.
            var isLastChunkRead=true;
            using(var chunks=chunkBuilder.ReadChunks(source, width).GetEnumerator()) {
                while(isLastChunkRead) {
                    isLastChunkRead=chunks.MoveNext();
                    var chunk=isLastChunkRead?chunks.Current:null;
                    //--- if pLineIndex has changed
                    if(chunk==null||chunk.PhysicalLineIndex!=pLineIndex) {
                        // The constructor copies pBlocks, so clearing it afterwards leaves the
                        // stored row intact; the index counts rows within the current logical
                        // line.
                        pLines.Add(new TextBlockPhysicalLine(pLines.Count, pBlocks));
                        pBlocks.Clear();
                        if(chunk!=null) {
                            top+=lineHeight;
                            pLineIndex=chunk.PhysicalLineIndex;
                        }
                    }
                    //--- if chunk==null OR (line index has changed AND there are physical lines)
                    if(chunk!=null&&chunk.LineIndex==lineIndex) {
                        //--- do nothing just proceed to creating this chunk's text block
                    } else if(pLines.Count>0) {
                        // Yields under the previous lineIndex, which is only updated below;
                        // TextBlockLine copies pLines, so the list can be reused.
                        yield return new TextBlockLine(lineIndex, pLines);
                        //--- start computation of a new set of of pLines
                        pLines.Clear();
                    }
                    if(chunk!=null) {
                        lineIndex=chunk.LineIndex;
                    }
                    // Only word chunks become boxes; other chunk types still advance the line and
                    // row tracking.
                    if(chunk!=null&&chunk.ChunkType==TextChunkType.Word) {
                        var textBlock=blockActivator();
                        if(textBlock!=null) {
                            textBlock.Bounds=new Rectangle2I(chunk.Left, top, chunk.Width, lineHeight);
                            // Box line numbers are one-based, while chunk indices are zero-based.
                            textBlock.LineNumber=chunk.LineIndex+1;
                            textBlock.PhysicalLineNumber=chunk.PhysicalLineIndex+1;
                            textBlock.TextSource=source;
                            textBlock.TextSegment=chunk.Body;
                            textBlock.Font=font;
                        }
                        if(textBlock!=null) {
                            pBlocks.Add(textBlock);
                        }
                    }
                }
            }
        }

        private TextBlockActivator AssertTextBlockActivatorIsNotNull() {
            var result=TextBlockActivator;
            if(result==null) {
                throw new InvalidOperationException("TextBlockActivator property value must be a non-null object.");
            }
            return result;
        }
    }
}
