using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CysaTor {
    /// <summary>
    /// Provides information about an application executable.
    /// </summary>
    public class AppInfo {
        private string title;
        private Version version;
        private string caption;
        private string copyright;
        
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="AppInfo"/> class.
        /// </summary>
        public AppInfo() {
            // GetEntryAssembly can return null when the process was not started from a managed
            // entry point. InitializeInfo must run after this line because it tests Assembly for
            // null.
            Assembly = Assembly.GetEntryAssembly();
            InitializeInfo();
        }
        
        /// <summary>
        /// Gets the base name of the assembly.
        /// </summary>
        public string BaseName { get; private set; }
        
        /// <summary>
        /// Gets the product title.
        /// </summary>
        public string Title {
            // Never null: this is empty when the assembly has no title attribute or no managed
            // entry assembly.
            get { return title ?? string.Empty; }
        }

        /// <summary>
        /// Gets the product version,
        /// </summary>
        public Version Version {
            // Never null: the fallback is version 0.0.
            get { return version ?? new Version(); }
        }

        /// <summary>
        /// Gets the application caption.
        /// </summary>
        public string Caption {
            // The caption is set only when both a title and a version were found. Otherwise it
            // falls back to Title, which may be empty.
            get { return caption ?? Title; }
        }
        
        /// <summary>
        /// Gets the copyright notice.
        /// </summary>
        public string Copyright {
            get { return copyright ?? string.Empty; }
        }
        
        /// <summary>
        /// Gets the product date.
        /// </summary>
        public DateTime? ProductDate { get; private set; }
        
        /// <summary>
        /// Gets the product URI.
        /// </summary>
        public Uri ProductUri { get; private set; }
        
        /// <summary>
        /// Gets the runtime version when the image was created.
        /// </summary>
        public string ImageRuntimeVersion { get; private set; }
        
        /// <summary>
        /// Gets the current runtime version.
        /// </summary>
        public string CurrentRuntimeVersion { get; private set; }

        /// <summary>
        /// Gets the current application assembly.
        /// </summary>
        protected Assembly Assembly { get; private set; }
        
        /// <summary>
        /// Fills every property from the entry assembly. Fields left null here are replaced by
        /// defaults in their getters.
        /// </summary>
        private void InitializeInfo() {
            // Abort if this is a native application.
            if (Assembly == null) {
                // These string properties have no fallback getter, so they are set to empty here
                // to keep them non-null. ProductDate and ProductUri stay null.
                BaseName = string.Empty;
                ImageRuntimeVersion = string.Empty;
                CurrentRuntimeVersion = string.Empty;
                return;
            }
            
            // Get the image runtime version, executing runtime version, and
            // default assembly information.
            var name = Assembly.GetName(false);
            // The version comes from the assembly name, not from the file or informational version
            // attributes.
            BaseName = name.Name;
            version = name.Version;
            ImageRuntimeVersion = Assembly.ImageRuntimeVersion;
            // This is the runtime actually executing, which can differ from the runtime the image
            // was built against.
            CurrentRuntimeVersion = RuntimeEnvironment.GetSystemVersion();
            
            // Check each assembly custom attribute.
            foreach (var obj in Assembly.GetCustomAttributes(false)) {
                // Skip non-attribute data.
                var attr = obj as Attribute;
                // Attribute constructors run while GetCustomAttributes enumerates them, so a
                // ProductDate or ProductUri attribute with null or empty text throws out of this
                // constructor.
                if (attr != null) {
                    // Get the title of this application.
                    if (string.IsNullOrEmpty(title)) {
                        // The first non-empty title wins, so later title attributes are ignored.
                        var titleAttr = attr as AssemblyTitleAttribute;
                        if (titleAttr != null) {
                            title = titleAttr.Title;
                        }
                    }
                    
                    // Get the product release date.
                    var dateAttr = attr as ProductDateAttribute;
                    // ProductDateAttribute allows multiple instances. Each one is checked, not
                    // just the first.
                    if (dateAttr != null) {
                        // Select the latest release date.
                        var date = dateAttr.Date;
                        // The HasValue test is needed because a lifted comparison with a null
                        // ProductDate is always false, so the first date would never be stored. A
                        // date that failed to parse is DateTime.MinValue: it is kept only when no
                        // parsed date is present.
                        if (!ProductDate.HasValue || ProductDate < date) {
                            ProductDate = date;
                        }
                    }
                    
                    // Get the URI of this product.
                    if (ProductUri == null) {
                        // Only the first attribute carrying a URI is used. An attribute whose text
                        // was not an absolute URI carries null, which leaves ProductUri null.
                        var uriAttr = attr as ProductUriAttribute;
                        if (uriAttr != null) {
                            ProductUri = uriAttr.Uri;
                        }
                    }
                    
                    // Get the copyright notice.
                    if (string.IsNullOrEmpty(copyright)) {
                        var crightAttr = attr as AssemblyCopyrightAttribute;
                        if (crightAttr != null) {
                            copyright = crightAttr.Copyright;
                        }
                    }
                }
            }

            // If a title and version were found, form the application caption.            
            if (!string.IsNullOrEmpty(title) && version != null) {
                caption = string.Join(' '.ToString(), title, version.ToString());
            }
        }
    }
}
