using System;
using System.Diagnostics;

namespace CysaTor {
    /// <summary>
    /// Times tasks along horizontal boundaries while profiling.
    /// </summary>
    /// <example>
    /// The following example illustrates a condition where updates are suspended
    /// until completion, but the profiler still reports the time since it was
    /// last entered:
    /// 
    /// <code language="CS">
    /// // Update the interface for any changes in the document
    /// void Update() {
    ///     // suspend updates if the database object is still interacting with the 
    ///     // last request.
    ///     if (UpdateLocked || IsExclusiveActive) return;
    ///     try {
    ///         DocumentProfiler.EnterTask("DocumentQuery.Refresh");
    ///         PopulateRecords();
    ///     }
    ///     finally {
    ///         DocumentProfiler.ExitTask();
    ///     }
    /// }
    /// </code>
    /// </example>
    public class TaskProfiler {
        /// <summary>
        /// Created on the first EnterTask. Until then, ExitTask does nothing and leaves Message and
        /// Elapsed unchanged.
        /// </summary>
        private Stopwatch stopwatch;
        private string applicationTitle;
        private string taskLabel;

        /// <summary>
        /// Gets or sets the title of the application.
        /// </summary>
        /// <remarks>
        /// Outputs from the profiler are only pertinent when there is a known
        /// subject of source.
        /// </remarks>
        public string ApplicationTitle {
            get { return applicationTitle ?? string.Empty; }
            set { applicationTitle = value; }
        }
        
        /// <summary>
        /// Gets the label used to uniquely identify this task.
        /// </summary>
        public string TaskLabel {
            get { return taskLabel ?? string.Empty; }
            set { taskLabel = value; }
        }
        
        /// <summary>
        /// Gets or sets a value indicating whether task progress output is
        /// enabled.
        /// </summary>
        public bool OutputOnTrace { get; set; }
        
        /// <summary>
        /// Gets the latest task result message.
        /// </summary>
        public string Message {
            get; 
            private set;
        }
        
        /// <summary>
        /// Gets a <see cref="TimeSpan"/> object representing the time elapsed
        /// since the last task <see cref="EnterTask()"/> call occurred.
        /// </summary>
        public TimeSpan Elapsed {
            get;
            private set;
        }
        
        /// <summary>
        /// Starts the task timer.
        /// </summary>
        public void EnterTask() {
            if (stopwatch == null) {
                stopwatch = new Stopwatch();
            }

            // Reset before Start, so each task is timed from zero rather than adding to earlier
            // runs.
            stopwatch.Reset();
            stopwatch.Start();
        }
        
        /// <summary>
        /// Starts the task timer and defines a label for this task.
        /// </summary>
        /// <param name="label">
        /// The label of this task; occurs in any formatted output.
        /// </param>
        public void EnterTask(string label) {
            // The label is kept for later EnterTask calls that do not pass one.
            TaskLabel = label;
            EnterTask();
        }

        /// <summary>
        /// Stops the task timer.
        /// </summary>
        public void ExitTask() {
            if (stopwatch == null) {
                // Without a stopwatch there is nothing to measure, so the previous Message and
                // Elapsed stay.
                return;
            }
            
            // Stop the timer and report time elapsed.
            stopwatch.Stop();
            // A null provider formats the milliseconds with the current culture, so the decimal
            // separator in a result such as "Load (12.5 ms)" depends on the locale.
            Message = string.Format(
                null,
                "{0} ({1} ms)",
                TaskLabel,
                stopwatch.Elapsed.TotalMilliseconds);

            // This is read after Stop, so calling ExitTask again gives the same value.
            Elapsed = stopwatch.Elapsed;
        }
    }
}
