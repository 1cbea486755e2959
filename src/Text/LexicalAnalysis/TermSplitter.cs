using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using CysaTor.Text.LexicalAnalysis;

namespace CysaTor.Text.LexicalAnalysis {
    /// <summary>
    /// Splits a string into terms (words) and quoted terms (terms with spaces).
    /// </summary>
    public class TermSplitter
    {
        #region TokenKind
        /// <summary>
        /// Distinguishes the type of tokens.
        /// </summary>
        private enum TokenKind {
            /// <summary>
            /// An unknown kind.
            /// </summary>
            Unknown = 0,
            /// <summary>
            /// Spaces, including control characters that are above the space character.
            /// </summary>
            Space = 1,
            /// <summary>
            /// Double quotation mark delimiter.
            /// </summary>
            QuotationMark = 2,
            /// <summary>
            /// A word delimited by whitespace.
            /// </summary>
            Word = 3,
        }
        #endregion

        /// <summary>
        /// The text source.
        /// </summary>
        private TextSource textSource;

        /// <summary>
        /// The tokenizer.
        /// </summary>
        private Tokenizer tokenizer;

        /// <summary>
        /// A value indicating whether a quoted term is being parsed.
        /// </summary>
        private bool quotedTerm;

        /// <summary>
        /// String builder for the quoted term.
        /// </summary>
        private StringBuilder quotedTermBuilder;

        /// <summary>
        /// Initializes a new instance of the <see cref="TermSplitter"/> class.
        /// </summary>
        public TermSplitter() {
            // Starts on an empty reader; Split swaps in a new reader for each call.
            textSource = new TextSource(TextReader.Null);
            tokenizer = new Tokenizer() { Source = textSource };
            // The definitions, in order, cover spaces, the double quote, and a catch-all for
            // words.
            tokenizer.AppendDefinition(new TokenDefinition(TokenDefinition.GetRanges(' ')) { Kind = (int)TokenKind.Space });
            tokenizer.AppendDefinition(new TokenDefinition(TokenDefinition.GetRanges('"')) { Kind = (int)TokenKind.QuotationMark });
            tokenizer.AppendDefinition(new TokenDefinition() { Kind = (int)TokenKind.Word });
            quotedTermBuilder = new StringBuilder();
        }

        /// <summary>
        /// Splits a string into terms (words) and quoted terms (terms with spaces).
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>An array of terms.</returns>
        public string[] Split(string source) {
            if (String.IsNullOrEmpty(source)) {
                return new string[0];
            }

            List<string> terms = new List<string>();
            using (StringReader reader = new StringReader(source)) {
                // Split reuses these fields, so one instance must not split two strings at once.
                // The quote state and the tokenizer are reset at the start of every call.
                quotedTerm = false;
                textSource.BaseTextReader = reader;
                tokenizer.Reset();
                while (tokenizer.Read()) {
                    Token token = tokenizer.CurrentToken;
                    switch ((TokenKind)token.Kind) {
                        case TokenKind.QuotationMark:
                            // Each quote toggles the mode, and closing a quote stores the buffered
                            // term, so "" yields an empty term.
                            quotedTerm = !quotedTerm;
                            if (!quotedTerm) { // already flipped
                                AppendQuotedTerm(terms);
                            }
                            break;
                        default:
                            if (quotedTerm) {
                                // Inside quotes, spaces are kept as well as words, so the term
                                // keeps its inner spacing.
                                quotedTermBuilder.Append(token.Body);
                            } else if ((TokenKind)token.Kind == TokenKind.Word) {
                                terms.Add(token.Body);
                            }
                            break;
                    }
                }
                // An unclosed quote keeps the rest of the text as one term rather than dropping
                // it.
                if (quotedTerm) { // open ended quotations
                    AppendQuotedTerm(terms);
                }
            }

            return terms.ToArray();
        }

        /// <summary>
        /// Appends a buffered quoted term to the <paramref name="terms"/> collection.
        /// </summary>
        /// <param name="terms">The terms.</param>
        private void AppendQuotedTerm(IList<string> terms) {
            terms.Add(quotedTermBuilder.ToString());
            // A fresh builder makes sure the next quoted term starts empty.
            quotedTermBuilder = new StringBuilder();
        }
    }
}
