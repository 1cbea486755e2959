using System;
using System.Collections;
using System.Collections.Generic;

namespace CysaTor {
    /// <summary>
    /// Provides extensions for resource disposal.
    /// </summary>
    public static class DisposableHelper {
        /// <summary>
        /// Invokes the <see cref="Dispose"/> method on a resource.
        /// </summary>
        /// <param name="resource">The resource to dispose.</param>
        /// <remarks>
        /// If <paramref name="resource"/> is <c>null</c>, this method effects
        /// no change.
        /// </remarks>
        public static void Dispose(IDisposable resource) {
            // A null resource is ignored.
            if (resource != null) {
                resource.Dispose();
            }
        }
        
        /// <summary>
        /// Invokes the <see cref="Dispose"/> method on each item in a sequence.
        /// </summary>
        /// <param name="resources">The resources to dispose.</param>
        /// <remarks>
        /// If <paramref name="resources"/> is <c>null</c>, this method effects
        /// no change.
        /// </remarks>
        public static void DisposeAll(IEnumerable resources) {
            if (resources != null) {
                foreach (object resource in resources) {
                    // Items that do not implement IDisposable become null here and are skipped.
                    Dispose(resource as IDisposable);
                }
            }
        }

        /// <summary>
        /// Invokes the <see cref="Dispose"/> method on each item in a sequence.
        /// </summary>
        /// <typeparam name="T">
        /// The type of items in <paramref name="resources"/>.
        /// </typeparam>
        /// <param name="resources">The resources to dispose.</param>
        /// <remarks>
        /// If <paramref name="resources"/> is <c>null</c>, this method effects
        /// no change.
        /// </remarks>
        public static void DisposeAll<T>(IEnumerable<T> resources) where T : IDisposable {
            if (resources != null) {
                foreach (T resource in resources) {
                    // A value-type T is boxed when it is passed as IDisposable, so Dispose runs on
                    // a copy of the element.
                    Dispose(resource);
                }
            }
        }

        /// <summary>
        /// Invokes the <see cref="Dispose"/> method on each item in a collection
        /// and removes each item from the collection.
        /// </summary>
        /// <typeparam name="T">
        /// The type of items in <paramref name="resources"/>.
        /// </typeparam>
        /// <param name="resources">The resources to dispose.</param>
        /// <remarks>
        /// If <paramref name="resources"/> is <c>null</c>, this method effects
        /// no change.
        /// </remarks>
        public static void Clear<T>(ICollection<T> resources) where T : IDisposable {
            if (resources != null) {
                // Items are disposed before the collection is cleared. If any Dispose throws, the
                // later items are not disposed and the collection keeps every item.
                DisposeAll(resources);
                resources.Clear();
            }
        }
        
        /// <summary>
        /// Invokes the <see cref="Dispose"/> method on each item in a dictionary
        /// and removes each item from the dictionary.
        /// </summary>
        /// <typeparam name="TKey">
        /// The key type in <paramref name="resources"/>.
        /// </typeparam>
        /// <typeparam name="TValue">
        /// The value type in <paramref name="resources"/>.
        /// </typeparam>
        /// <param name="resources">The resources to dispose.</param>
        /// <remarks>
        /// If <paramref name="resources"/> is <c>null</c>, this method effects
        /// no change.
        /// </remarks>
        public static void Clear<TKey, TValue>(IDictionary<TKey, TValue> resources) where TValue : IDisposable {
            if (resources != null) {
                // Only the values are disposed. Keys are removed without being disposed.
                DisposeAll(resources.Values);
                resources.Clear();
            }
        }
        
        /// <summary>
        /// Invokes the <see cref="Dispose"/> method on a resource and resets 
        /// its value to <c>null</c>.
        /// </summary>
        /// <typeparam name="T">The type of resource.</typeparam>
        /// <param name="resource">The resource to dispose and reset.</param>
        /// <remarks>
        /// If the resource is <c>null</c>, this method effects
        /// no change.
        /// </remarks>
        public static void Null<T>(ref T resource) where T : class, IDisposable {
            // The ref parameter clears the caller's own variable, so a repeated call becomes a
            // no-op.
            Dispose(resource);
            resource = null;
        }
    }
}
