using System;
using System.Collections.Generic;

namespace CysaTor.Applications.Moem.Core.Version1 {
    
    /// <summary>
    /// Wrapper/container class for a row of the Entities table.
    /// </summary>
    public class EntityRow {
        
        /// <summary>
        /// Unique ID of &amp; key to this entity row instance.
        /// </summary>
        public long Id;
        
        /// <summary>
        /// Name of the type that provides the overarching type for
        /// rows of the Entities table. Must be either &quot;entry&quot;
        /// or &quot;page&quot;.
        /// </summary>
        public string TypeName;
    }
    
    /// <summary>
    /// Wrapper/container class for a row of the EntryNodes table.
    /// </summary>
    public class EntryNodeRow {
        
        /// <summary>
        /// The node&apos;s row ID.
        /// </summary>
        public long Id;
        
        /// <summary>
        /// X location of the node. Coordinates origin at top-left corner.
        /// </summary>
        public long X;
        
        /// <summary>
        /// Y location of the node. Coordinates origin at top-left corner.
        /// </summary>
        public long Y;
        
        /// <summary>
        /// ID of the row of the Pages table that contains this node.
        /// </summary>
        public long ContainingPageId;
        
        /// <summary>
        /// ID of the Entry row that this node&apos;s row references.
        /// </summary>
        public long EntryId;
        
        /// <summary>
        /// ID of the Content row that is the display content of this node.
        /// </summary>
        public long ContentId;
        
        /// <summary>
        /// Name of the protocol by which this node styles the display
        /// context supplied by its node&apos;s content.
        /// </summary>
        public string Style;
    }
    
    /// <summary>
    /// Wrapper/container class for a row of the Entries table.
    /// </summary>
    public class EntryRow {
        
        /// <summary>
        /// Unique ID of this row.
        /// </summary>
        public long Id;
        
        /// <summary>
        /// Timestamp of the original creation of this entry.
        /// </summary>
        public string CreationTime;
        
        /// <summary>
        /// Timestamp of the last modification of this entry.
        /// </summary>
        public string ModificationTime;
        
        /// <summary>
        /// If true, then no changes are allowed to this row.
        /// </summary>
        public bool ReadOnly;
        
        /// <summary>
        /// Version number of the most recent version of any of this
        /// entry&apos;s contents.
        /// </summary>
        public long LastContentVersion;
        
        /// <summary>
        /// The set of IDs of the rows of the Contents table that
        /// corresponds to the entry row.
        /// </summary>
        public List<long> ContentIds;
        
        /// <summary>
        /// The set of IDs of the rows of the Labels table that are
        /// labels of this entry.
        /// </summary>
        public List<long> LabelIds;
        
        /// <summary>
        /// The set of IDs of the rows of the EntryNodes table that are
        /// the nodes that reference this entry.
        /// </summary>
        public List<long> ReferencedNodeIds;
        
        /// <summary>
        /// Creating all three lists here means a freshly built entry reads as having no contents,
        /// labels or referencing nodes, so callers can add or count ids without checking for null
        /// first. A loader that reassigns any of these fields to null brings that check back.
        /// </summary>
        public EntryRow() {
            // Holds only row ids, not the content rows themselves, so the version of each content
            // has to be read from its Contents row; LastContentVersion is kept as a separate field
            // alongside.
            this.ContentIds = new List<long>();
            this.LabelIds = new List<long>();
            // These ids point back from the EntryNodes table, so the same relationship is stored
            // on both sides: EntryNodeRow.EntryId on the node and this list on the entry. Adding
            // or removing a node without updating both leaves them disagreeing.
            this.ReferencedNodeIds = new List<long>();
        }
    }
    
    /// <summary>
    /// Wrapper/container class for a row of the Pages table. A page lays out entries through
    /// EntryNodes rows, each carrying its own X and Y position, so one entry can appear on several
    /// pages or several times on one page.
    /// </summary>
    public class PageRow {
        
        /// <summary>
        /// The page&apos;s row ID
        /// </summary>
        public long Id;
        
        /// <summary>
        /// Timestamp of the page&apos;s original creation
        /// </summary>
        public string CreationTime;
        
        /// <summary>
        /// Timestamp of the page&apos;s most recent modification
        /// </summary>
        public string ModificationTime;
        
        /// <summary>
        /// If true, the page is read-only, and no changes can be made.
        /// </summary>
        public bool ReadOnly;
        
        /// <summary>
        /// The name of the page.
        /// </summary>
        public string Name;
        
        /// <summary>
        /// The page&apos;s title.
        /// </summary>
        public string Title;
        
        /// <summary>
        /// Pinned pages are listed separately from unpinned pages.
        /// </summary>
        public bool Pinned;
        
        /// <summary>
        /// The set of IDs of the rows of the EntryNodes table that
        /// reference this page row.
        /// </summary>
        public List<long> NodeIds;
        
        /// <summary>
        /// The set of IDs of the rows of the Entries table that are
        /// the categories associated with this page.
        /// </summary>
        public List<long> CategoryIds;
        
        /// <summary>
        /// As with EntryRow, the lists start empty rather than null, so a page with no nodes or
        /// categories still has usable, enumerable lists.
        /// </summary>
        public PageRow() {
            // Mirrors EntryNodeRow.ContainingPageId on each node; both sides have to be kept in
            // step when a node moves between pages or is deleted.
            this.NodeIds = new List<long>();
            // Category ids point into the Entries table, not a separate categories table, so a
            // category is itself an entry row.
            this.CategoryIds = new List<long>();
        }
    }
    
    /// <summary>
    /// Wrapper/container class for a row of the Repositories table.
    /// </summary>
    public class RepositoryRow {
        
        /// <summary>
        /// The unique ID of this row.
        /// </summary>
        public long Id;
        
        /// <summary>
        /// The timestamp at which the repository associated with this
        /// was created.
        /// </summary>
        public string CreationTime;
        
        /// <summary>
        /// The optional user-assigned name of the repository. Normally
        /// these are expected to be unique, but uniqueness is not
        /// enforced, and there is no confirmation that a repository name
        /// is valid.
        /// </summary>
        public string Name;
    }
}
