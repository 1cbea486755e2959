using System;

namespace CysaTor.Applications.Moem.Core.Version2 {
    /// <summary>
    /// Wrapper/container class for a row of the Contents table.
    /// </summary>
    public class ContentRow {
        
        /// <summary>
        /// The unique ID of this row.
        /// </summary>
        public long Id;
        
        /// <summary>
        /// The timestamp of the creation of this row.
        /// </summary>
        public string CreationTime;
        
        /// <summary>
        /// The version of this content.
        /// </summary>
        public long Version;
        
        /// <summary>
        /// The body of the content.
        /// </summary>
        public string Body;
        
        /// <summary>
        /// The ID of the Entries row of the entry to which this content
        /// belongs.
        /// </summary>
        public long ContainingEntryId;
    }
}
