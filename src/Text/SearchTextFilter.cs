using System;
using CysaTor.Collections;
using CysaTor.Text.LexicalAnalysis;

namespace CysaTor.Text {
    /// <summary>
    /// Matches text with parsed search terms.
    /// </summary>
    public class SearchTextFilter : ITextFilter
    {
        /// <summary>
        /// Gets a value indicating whether the search is case sensitive.
        /// </summary>
        /// <value><c>true</c> if the search is case sensitive; otherwise, <c>false</c>.</value>
        public bool CaseSensitive
        {
            get;
            set;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="SearchTextFilter"/> class.
        /// </summary>
        public SearchTextFilter()
        {
            // Starting with an empty term array keeps IsReady false and spares MatchesAnd a null
            // check.
            termSplitter = new TermSplitter();
            searchTerms = new string[0];
        }

        /// <summary>
        /// Gets a value indicating whether this filter is ready.
        /// </summary>
        /// <value><c>true</c> if this filter is ready; otherwise, <c>false</c>.</value>
        public bool IsReady
        {
            // With no terms the filter is not ready, and Matches returns false for every source,
            // so an empty search matches nothing.
            get { return !CollectionHelper.IsNullOrEmpty<string>(searchTerms); }
        }

        /// <summary>
        /// Gets or sets the search text.
        /// </summary>
        /// <value>The search text.</value>
        public string SearchText {
            get { return searchText ?? String.Empty; }
            set {
                // Re-split only on an ordinal change. The getter maps null to "", so the terms
                // always come from a non-null string.
                if (!String.Equals(value, SearchText, StringComparison.Ordinal)) {
                    searchText = value;
                    searchTerms = termSplitter.Split(SearchText);
                }
            }
        }

        /// <summary>
        /// Determines whether the specified source matches the search terms.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <returns>
        /// <c>true</c> if the <paramref name="source"/> matches the search terms; otherwise, <c>false</c>.
        /// </returns>
        public bool Matches(string source) {
            // Every term must occur as a substring, in any order (logical AND); CaseSensitive
            // selects Ordinal or OrdinalIgnoreCase.
            return !String.IsNullOrEmpty(source) && IsReady &&
                MatchesAnd(source, searchTerms, CaseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Determines whether the specified source matches a collection of terms using
        /// a logical AND.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="searchTerms">The search terms.</param>
        /// <param name="comparison">The comparison.</param>
        /// <returns>
        /// <c>true</c> if the <paramref name="source"/> matches the <paramref name="searchTerms"/>; otherwise, <c>false</c>.
        /// </returns>
        private static bool MatchesAnd(string source, string[] searchTerms, StringComparison comparison) {
            foreach (var searchTerm in searchTerms) {
                if (!Contains(source, searchTerm, comparison)) {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Determines whether the specified source contains the search term.
        /// </summary>
        /// <param name="source">The source.</param>
        /// <param name="searchTerm">The search term.</param>
        /// <param name="comparison">The comparison.</param>
        /// <returns>
        /// <c>true</c> if the <paramref name="source"/> contains the <paramref name="searchTerm"/>; otherwise, <c>false</c>.
        /// </returns>
        private static bool Contains(string source, string searchTerm, StringComparison comparison) {
            // An empty term, such as one from "" in the search text, is found at index 0 and so
            // matches any non-empty source.
            return source.IndexOf(searchTerm, comparison) >= 0;
        }

        /// <summary>
        /// The term splitter.
        /// </summary>
        private TermSplitter termSplitter;

        /// <summary>
        /// The search terms.
        /// </summary>
        private string[] searchTerms;

        /// <summary>
        /// The search text.
        /// </summary>
        private string searchText;
    }
}
