using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using CysaTor.Collections;
using CysaTor.Text;
using CysaTor.UI;

namespace CysaTor.Applications.Moem.Core
{
  /// <summary>
  /// Provides many functions for working with Moem's user interface.
  /// </summary>
  public class RepositoryUI
  {
    //----------
    #region Fields
    //--------------------

    /// <summary>
    /// The string that delimits parts of a page title.
    /// </summary>
    private const string PageTitleDelimiter = " » ";

    //--------------------
    #endregion

    //----------
    #region Initialization
    //--------------------

    /// <summary>
    /// Initializes a new <see cref="RepositoryUI"/> object.
    /// </summary>
    public RepositoryUI(Repository repository)
    {
      if (repository == null) throw new ArgumentNullException("repository");

      Repository = repository;
      DateTimeText = new DateTimeText()
      {
        FormatProvider = DateTimeFormatInfo.CurrentInfo
      };
    }

    //--------------------
    #endregion

    //----------
    #region Properties
    //--------------------

    /// <summary>
    /// Gets the <see cref="Repository"/> managed by this object.
    /// </summary>
    public Repository Repository { get; private set; }

    /// <summary>
    /// Gets a <see cref="DateTimeText"/> engine for formatting human-readable
    /// text.
    /// </summary>
    public DateTimeText DateTimeText { get; private set; }

    //--------------------
    #endregion

    //----------
    #region Methods
    //--------------------

    /// <summary>
    /// Converts a date and time to user-readable text.
    /// </summary>
    /// <param name="value">The date and time to convert to text.</param>
    /// <returns>A user-readable immutable date and time.</returns>
    /// <remarks>This method converts a date and time to a fixed string format.
    /// Use the <see cref="GetText(DateTime?)"/> methods to get a
    /// variable string format.</remarks>
    public static string GetDateTimeText(DateTime? value)
    {
      // A null value still gives the same fixed-width layout, with dashes in place of the digits.
      return (value != null) ?
        Serializer.EncodeDateTime(value, "yyyy/MM/dd HH:mm:ss") :
        "----/--/-- --:--:--";
    }

    /// <summary>
    /// Gets the title of a page.
    /// </summary>
    /// <param name="page">The page whose title to get.</param>
    /// <returns>The name or title of the <paramref name="page"/>.</returns>
    /// <remarks>If the page name is <see langword="null"/> or empty then the
    /// page title is returned. Otherwise the name is returned.</remarks>
    public static string GetPageTitle(Page page)
    {
      if (page != null)
      {
        var name = page.Name;

        // A user-given name wins; the generated title is only a fallback.
        if (String.IsNullOrEmpty(name))
        {
          return page.Title;
        }
        else
        {
          return name;
        }
      }
      else
      {
        return String.Empty;
      }
    }

    /// <summary>
    /// Converts a date and time to user-readable text.
    /// </summary>
    /// <param name="value">The date and time to convert to text.</param>
    /// <returns>A user-readable variable relative date and time text.</returns>
    public string GetText(DateTime? value)
    {
      return GetText(value, false);
    }

    /// <summary>
    /// Converts a date and time to user-readable text.
    /// </summary>
    /// <param name="value">The date and time to convert to text.</param>
    /// <param name="showsYear">
    /// If true, the year is always included in the text.
    /// </param>
    /// <returns>
    /// A user-readable relative date and time text with or without the year.
    /// </returns>
    public string GetText(DateTime? value, bool showsYear)
    {
      // Null gives "n/a" and leaves the shared formatter untouched.
      if (value == null) return "n/a";

      // The formatter is shared, so both settings are set again on every call.
      DateTimeText.ShowsYear = showsYear;
      // The text is relative to the current time.
      DateTimeText.Now = DateTime.Now;
      return DateTimeText.GetText(value);
    }

    /// <summary>
    /// Generates text for the title of a <see cref="Page"/>.
    /// </summary>
    /// <param name="page">The page to make the title for.</param>
    /// <returns>The auto-generated title of the <paramref name="page"/>.
    /// </returns>
    /// <remarks>This method examines all title nodes of a page and
    /// concatenates their appropriate content with a delimiter.</remarks>
    public string MakePageTitle(Page page)
    {
      // Builds the title from the first non-empty trimmed line of each selected node's content,
      // joined by the delimiter.
      if (page == null) throw new ArgumentNullException("page");

      var entryNodes = Repository.SelectEntryNodes(
        Repository.FindEntities<INode>(page.NodeIds));
      // A page without entry nodes gets an empty title.
      if (CollectionHelper.IsNullOrEmpty(entryNodes)) return String.Empty;

      // Make the page title.
      var output = new StringBuilder();
      foreach (var node in SelectPageTitleNodes(entryNodes))
      {
        // Get the content.
        var content = Repository.FindSourceContent(node);

        if (content != null)
        {
          var body = content.Body;
          foreach (var line in LineHelper.ReadLines(body))
          {
            // Blank and whitespace-only lines are skipped, so the first line with text is used.
            if (line.IsEmpty) continue;

            var word = line.GetSubstring(body).Trim();
            if (!String.IsNullOrEmpty(word))
            {
              output.Append(word);
              break;
            }
          }
        }

        // Append the delimiter.
        output.Append(PageTitleDelimiter);
      }

      // Remove the last delimiter.
      if (output.Length >= PageTitleDelimiter.Length)
      {
        output.Length -= PageTitleDelimiter.Length;
      }

      return output.ToString();
    }

    /// <summary>
    /// Selects all nodes that contribute to a page's title.
    /// </summary>
    /// <param name="source">The source of page title nodes.</param>
    /// <returns>A read-only collection of <see cref="INode"/> objects.</returns>
    /// <exception cref="ArgumentNullException">
    /// <para><paramref name="source"/> is null.</para>
    /// </exception>
    public IEnumerable<EntryNode> SelectPageTitleNodes(IEnumerable<EntryNode> source)
    {
      // Walks the outline in order and selects the leading run of title nodes.
      if (source == null) throw new ArgumentNullException("source");

      var tree = NodeHelper.CreateOutline(CollectionHelper.Convert(source,
        node => (INode)node));
      if (tree == null) yield break;
      // Assumes the outline root has at least one child.
      TreeNode<INode> top = tree.Children[0];
      foreach (TreeNode<INode> child in tree.TraverseDescendants())
      {
        var entryNode = child.Data as EntryNode;
        // Every node came from an entry node, so the cast is expected to succeed.
        if (entryNode.IsTitle)
        {
          // The first title node is always part of the title.
          // If this title node has no following titles then it is the last
          // title and thus must be included in the title.
          if (child == top || child.NextSibling == null)
          {
            // Example: titles A, B, C are siblings. A is the top and is yielded; B has a next
            // sibling, so the walk stops at B and C is never reached.
            yield return entryNode;
          }

          // A title node with a younger sibling ends the selection.
          if (child.NextSibling != null) yield break;
        }
        else
        {
          if (child == top)
          {
            // A non-title in the first position indicates there are no
            // title nodes.
            yield return entryNode;
          }

          // The first non-title node always ends the selection.
          yield break;
        }
      }
    }

    //--------------------
    #endregion

  }
}
