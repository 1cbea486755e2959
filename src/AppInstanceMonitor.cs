using System;
using System.IO;
using System.Reflection;
using System.Threading;
using CysaTor.Text;

namespace CysaTor {
    /// <summary>
    /// Monitors whether an application is the only running instance with the
    /// same name.
    /// </summary>
    public class AppInstanceMonitor : IDisposable {
        /// <summary>
        /// While this handle is open, the named mutex stays held. Keep the monitor referenced for
        /// as long as the single-instance guard should apply.
        /// </summary>
        private Mutex mutex;

        /// <summary>
        /// Off Windows, a named mutex is not shared between processes, so a lock on this file,
        /// held open until Dispose, guards against the other processes.
        /// </summary>
        private FileStream lockFile;
        
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="AppInstanceMonitor"/> class based on the current 
        /// assembly's name and public key token.
        /// </summary>
        public AppInstanceMonitor() {
            // The name is the simple assembly name followed by the encoded public key token. Two
            // assemblies with the same name but different signing keys therefore get different
            // mutexes.
            string mutexName = GetAssemblyMutexName(Assembly.GetEntryAssembly());
            if (string.IsNullOrEmpty(mutexName)) {
                throw new InvalidOperationException(
                    "Cannot create a mutex.");
            }
            // This is true only if this process took ownership of the mutex. A second copy gets
            // false but still keeps its own open handle.
            IsFirstInstance = OpenMutex(mutexName);
        }
        
        /// <summary>
        /// Initializes a new instance of the 
        /// <see cref="AppInstanceMonitor"/> class based on the specified name.
        /// </summary>
        /// <param name="name">The name of the mutex.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="name"/> is a null reference.
        /// </exception>
        /// <exception cref="System.ArgumentException">
        /// <paramref name="name"/> is a zero-length string.
        /// </exception>
        public AppInstanceMonitor(string name) {
            if (name == null) {
                throw new ArgumentNullException("name");
            }
            if (name.Length == 0) {
                throw new ArgumentException(
                    "Value must be a non-empty string.",
                    "name");
            }
            // The caller-supplied name is still passed through GetGlobalMutexName, so it may gain
            // the "Global\" prefix.
            IsFirstInstance = OpenMutex(name);
        }

        /// <summary>
        /// Gets a value indicating whether the current application is the first
        /// instance.
        /// </summary>
        public bool IsFirstInstance { get; private set; }

        /// <summary>
        /// Performs application-defined tasks associated with freeing,
        /// releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose() {
            // Dispose closes the mutex handle and ends this process's claim on the name. No
            // finalizer is declared here.
            Dispose(true);
        }
        
        /// <summary>
        /// Releases unmanaged resources controlled by this object.
        /// </summary>
        /// <param name="disposing">
        /// Whether the method is called from a virtual or interface method.
        /// </param>
        protected virtual void Dispose(bool disposing) {
            // The handle is closed only on the disposing path. Mutex is null if its constructor
            // threw inside OpenMutex.
            if (disposing && mutex != null) {
                mutex.Close();
            }
            if (disposing && lockFile != null) {
                lockFile.Close();
            }
        }

        /// <summary>
        /// Gets the name of the <see cref="AppInstanceMonitor"/>'s mutex from
        /// the specified assembly.
        /// </summary>
        /// <param name="assembly">The assembly to obtain a name from.</param>
        /// <returns>The name of the mutex.</returns>
        private static string GetAssemblyMutexName(Assembly assembly) {
            // Create the mutex name from the assembly's simply name with its
            // public key if it's signed.
            var assemblyName = assembly.GetName(false);
            // GetPublicKeyToken returns an empty array for an unsigned assembly, so the name then
            // depends only on the simple name.
            string token = Serializer.EncodeBytes(
                assemblyName.GetPublicKeyToken(),
                SerializerByteArrayFormat.Hexadecimal);
            // Plain concatenation: the name and the token are joined without a separator.
            string name = assemblyName.Name + token;
            return name;
        }
        
        /// <summary>
        /// Gets a name suitable for creating a globally-scoped mutex.
        /// </summary>
        /// <param name="name">The original name of the mutex.</param>
        /// <returns>
        /// The original name of the mutex, prepended to conditionally support
        /// Fast User Switching on compatible systems.
        /// </returns>
        private static string GetGlobalMutexName(string name) {
            // Get the current OS version number.
            var osinfo = Environment.OSVersion;
            
            // Win2k, XP and later support multiuser environments.
            if (osinfo.Platform == PlatformID.Win32NT && osinfo.Version.Major >= 5) {
                // The "Global\" prefix puts the mutex in the machine-wide namespace, so copies
                // running in other user sessions see the same mutex. NT version 5 and later accept
                // the prefix.
                return @"Global\" + name;
            }
            
            // Otherwise, no Fast User Switching is supported.
            return name;
        }
        
        /// <summary>
        /// Opens the mutex for the application with the specified name.
        /// </summary>
        /// <param name="name">The mutex name.</param>
        /// <returns>
        /// A value indicating whether a mutex was successfully opened.
        /// </returns>
        private bool OpenMutex(string name) {
            // Prepend "Global\" on systems that support multiple user sessions.
            string mutexName = GetGlobalMutexName(name);

            // Attempt to open the mutex.
            try {
                // Ownership is not requested here. Only the zero-timeout WaitOne below decides
                // first-instance status, whether or not the mutex already existed.
                mutex = new Mutex(false, mutexName);
            }
            catch (ApplicationException) {
                // Creation failures that derive from ApplicationException count as "not the first
                // instance" instead of propagating. Mutex stays null in this case.
                return false;
            }
            
            // Acquire exclusive rights with a zero timeout. No need to release
            // the mutex; it is released when the process is terminated.
            return mutex.WaitOne(0, false) && OpenLockFile(name); 
        }

        /// <summary>
        /// Locks a file named after the mutex in the temporary folder. The lock does not conflict
        /// within one process, which the mutex still guards.
        /// </summary>
        /// <param name="name">The mutex name.</param>
        /// <returns>
        /// A value indicating whether this process holds the lock.
        /// </returns>
        private bool OpenLockFile(string name) {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT) {
                return true;
            }
            lockFile = new FileStream(Path.Combine(Path.GetTempPath(), name + ".lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite);
            try {
                lockFile.Lock(0, 1);
                return true;
            }
            catch (IOException) {
                return false;
            }
        }
    }
}
