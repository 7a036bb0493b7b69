using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Xeam.VisualInstaller;

namespace InstallerCommon.Ui.Utils
{
    /// <summary>
    /// Hands the setup's KEY=VALUE command-line arguments to the bundle as variables, e.g.
    /// <c>PdfExtraSetup.exe REFERRER=web LANGUAGE=de</c>. Switches such as <c>/quiet</c> or Burn's own
    /// <c>-burn.*</c> arguments are left alone.
    /// </summary>
    public class CommandLineParser
    {
        /// <summary>
        /// A variable name: a letter or underscore, then letters, digits, '_' or '.'.
        /// </summary>
        private static readonly Regex Assignment = new Regex(@"^(?<name>[A-Za-z_][A-Za-z0-9_.]*)=(?<value>.*)$", RegexOptions.Singleline);

        /// <summary>
        /// Writes every KEY=VALUE argument of this process to the bundle, unformatted, and logs each.
        /// </summary>
        public void WriteToBundle(MainWindowViewModel mainVm)
        {
            foreach (KeyValuePair<string, string> pair in Parse(Environment.GetCommandLineArgs()))
            {
                mainVm.Model.Logger.Log($"Command line: setting bundle variable {pair.Key}.");
                mainVm.WriteVariableToBundle(pair.Key, pair.Value, false);
            }
        }

        /// <summary>
        /// The value of the KEY=VALUE argument named <paramref name="name"/> (letter case ignored) on this
        /// process's command line; the last one wins. Null when there is none.
        /// </summary>
        internal static string Find(string name)
        {
            string found = null;
            foreach (KeyValuePair<string, string> pair in Parse(Environment.GetCommandLineArgs()))
            {
                if (string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase))
                {
                    found = pair.Value;
                }
            }

            return found;
        }

        /// <summary>
        /// The KEY=VALUE pairs of <paramref name="args"/>, the first element (the program) skipped. Surrounding
        /// quotes left on a value are removed.
        /// </summary>
        internal static IEnumerable<KeyValuePair<string, string>> Parse(string[] args)
        {
            for (int i = 1; i < (args?.Length ?? 0); i++)
            {
                Match match = Assignment.Match(args[i] ?? string.Empty);
                if (match.Success)
                {
                    string value = match.Groups["value"].Value;
                    if (value.Length >= 2 && value[0] == '"' && value[value.Length - 1] == '"')
                    {
                        value = value.Substring(1, value.Length - 2);
                    }

                    yield return new KeyValuePair<string, string>(match.Groups["name"].Value, value);
                }
            }
        }
    }
}
