using System;
using System.Collections.Generic;
using System.Reflection;

namespace CysaTor {
    /// <summary>
    /// Provides encapsulated event handler management.
    /// </summary>
    public class EventHandlerManager {
        /// <summary>
        /// Created on the first attach; null means no handlers. Keys are matched by Equals and
        /// GetHashCode.
        /// </summary>
        private Dictionary<object, Delegate> handlers;
        
        /// <summary>
        /// Determines whether a keyed event has a bound handler.
        /// </summary>
        /// <param name="key">The key to search for.</param>
        /// <returns>
        /// <c>true</c> if <paramref name="key"/> has a bound handler; otherwise,
        /// <c>false</c>.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is a null reference.
        /// </exception>
        public bool HasHandler(object key) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            return (handlers == null ? false : handlers.ContainsKey(key));
        }
        
        /// <summary>
        /// Associates a key with an event handler.
        /// </summary>
        /// <param name="key">The event key to bind.</param>
        /// <param name="value">The event handler.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is a null reference.
        ///	-or- <paramref name="value"/> is a null reference.
        /// </exception>
        public void AttachHandler(object key, Delegate value) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            
            if (handlers == null) {
                // The dictionary is never released; after the last detach it stays allocated and
                // empty.
                handlers = new Dictionary<object, Delegate>();
            }

            Delegate handler;
            if (handlers.TryGetValue(key, out handler)) {
                // Delegate.Combine throws ArgumentException when the delegate types differ, so all
                // handlers under one key must share a type.
                handlers[key] = Delegate.Combine(handler, value);
            }
            else {
                handlers.Add(key, value);
            }
        }
        
        /// <summary>
        /// Removes the binding between a key and an event handler.
        /// </summary>
        /// <param name="key">The key to the event.</param>
        /// <param name="value">The event handler to disassociate.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is a null reference.
        /// -or- <paramref name="value"/> is a null reference.
        /// </exception>
        public void DetachHandler(object key, Delegate value) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            if (value == null) {
                throw new ArgumentNullException("value");
            }
            if (handlers == null) {
                return;
            }

            Delegate handler;
            if (handlers.TryGetValue(key, out handler)) {
                // Delegate.Remove removes the last matching occurrence. When the list becomes
                // empty the key is dropped, so HasHandler then returns false.
                var newHandler = Delegate.Remove(handler, value);
                if (newHandler == null) {
                    handlers.Remove(key);
                }
                else {
                    handlers[key] = newHandler;
                }
            }
        }
        
        /// <summary>
        /// Invokes the event handler for a specified key.
        /// </summary>
        /// <param name="key">The keyed event to invoke.</param>
        /// <param name="args">The arguments to send to the event.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is a null reference.
        ///	</exception>
        /// <exception cref="System.Exception">
        /// <paramref name="key"/> invoked an event handler that threw an
        /// exception that was not handled by the event handler.
        /// </exception>
        public void Invoke(object key, params object[] args) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            if (handlers == null) {
                return;
            }
            
            Delegate handler;
            if (handlers.TryGetValue(key, out handler)) {
                try {
                    // The args must match the delegate's parameters in count and type, or
                    // DynamicInvoke throws before any handler runs.
                    handler.DynamicInvoke(args);
                }
                catch (TargetInvocationException exc) {
                    // The reflection wrapper is removed so that callers see the handler's own
                    // exception type.
                    throw exc.InnerException;
                }
            }
        }
        
        /// <summary>
        /// Invokes the event handler for an event with a keyed event data
        /// delegate.
        /// </summary>
        /// <param name="key">The keyed event to invoke.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments to send to the event.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is a null reference.
        ///	</exception>
        /// <exception cref="System.Exception">
        /// <paramref name="key"/> invoked an event handler that threw an
        /// exception that was not handled by the event handler.
        /// </exception>
        public void Invoke(object key, object sender, EventArgs args) {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            if (handlers == null) {
                return;
            }
            
            Delegate handler;
            if (handlers.TryGetValue(key, out handler)) {
                // Only plain EventHandler delegates are called. Any other delegate type stored
                // under this key is skipped without an error.
                var callback = handler as EventHandler;
                if (callback != null) {
                    callback(sender, args);
                }
            }
        }
        
        /// <summary>
        /// Invokes the event handler for an event with a keyed event data
        /// delegate.
        /// </summary>
        /// <param name="key">The keyed event to invoke.</param>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="args">The arguments to send to the event.</param>
        /// <exception cref="ArgumentNullException">
        /// <paramref name="key"/> is a null reference.
        ///	</exception>
        /// <exception cref="System.Exception">
        /// <paramref name="key"/> invoked an event handler that threw an
        /// exception that was not handled by the event handler.
        /// </exception>
        public void Invoke<TEventArgs>(object key, object sender, TEventArgs args) where TEventArgs : EventArgs {
            if (key == null) {
                throw new ArgumentNullException("key");
            }
            if (handlers == null) {
                return;
            }
            
            Delegate handler;
            if (handlers.TryGetValue(key, out handler)) {
                // A stored delegate that is not an EventHandler<TEventArgs> is skipped without an
                // error.
                var callback = handler as EventHandler<TEventArgs>;
                if (callback != null) {
                    callback(sender, args);
                }
            }
        }
    }
}
