using System;
using System.Collections.Generic;

namespace CysaTor.Text {
    /// <summary>
    /// Reads options written as <c>-name</c> or <c>-name value</c>: an option takes the argument
    /// after it as its value unless that argument is an option itself. Names ignore case;
    /// arguments that are not options are skipped.
    /// </summary>
    public class CommandLineParser {
        private Dictionary<string, string> options;

        private CommandLineParser() {
            options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Parses the specified arguments.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        /// <returns>The parsed options.</returns>
        /// <exception cref="ArgumentNullException">args is a null reference.</exception>
        public static CommandLineParser Create(string[] args) {
            if (args == null) {
                throw new ArgumentNullException("args");
            }
            var parser = new CommandLineParser();
            for (int i = 0; i < args.Length; i++) {
                if (IsOption(args[i])) {
                    string name = args[i].Substring(1);
                    string value = String.Empty;
                    if (i + 1 < args.Length && !IsOption(args[i + 1])) {
                        i++;
                        value = args[i];
                    }
                    // A repeated option keeps its last value.
                    parser.options[name] = value;
                }
            }
            return parser;
        }

        /// <summary>
        /// Gets the value of the specified option: null when the option is absent, empty when it
        /// has no value.
        /// </summary>
        public string GetOptionValue(string name) {
            string value;
            return options.TryGetValue(name, out value) ? value : null;
        }

        /// <summary>
        /// Tests whether the specified option is given, with or without a value.
        /// </summary>
        public bool HasOption(string name) {
            return options.ContainsKey(name);
        }

        private static bool IsOption(string arg) {
            return arg.Length > 1 && arg[0] == '-';
        }
    }
}
