// Stand-in for OfficeSuite.TagManager's setup variables: what the container's rules are evaluated against.
using System.Collections.Generic;

namespace OfficeSuite.TagManager.MsTagManager.Types
{
    /// <summary>
    /// The installation's own values (application, build, permile bucket, start date, referrer) that the
    /// container's rules test.
    /// </summary>
    public class SetupVariables
    {
        /// <summary>
        /// Variable name of the application id in a rule's "when" object.
        /// </summary>
        internal const string AppIdName = "appId";

        /// <summary>
        /// Variable name of the build number in a rule's "when" object.
        /// </summary>
        internal const string BuildNumberName = "buildNumber";

        /// <summary>
        /// Variable name of the start date in a rule's "when" object.
        /// </summary>
        internal const string StartDateName = "startDate";

        /// <summary>
        /// Variable name of the referrer in a rule's "when" object.
        /// </summary>
        internal const string ReferrerName = "referrer";

        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        /// <summary>
        /// Creates the variables of one installation; <paramref name="permile"/> is its bucket, 0 to 999.
        /// </summary>
        public SetupVariables(string appId, string buildNumber, int permile)
        {
            values[AppIdName] = appId;
            values[BuildNumberName] = buildNumber;
            Permile = permile;
        }

        /// <summary>
        /// The installation's bucket, 0 to 999, that "permileBelow" rules split on.
        /// </summary>
        internal int Permile { get; }

        /// <summary>
        /// Adds the date the installation started.
        /// </summary>
        public SetupVariables AddStartDate(string startDate)
        {
            values[StartDateName] = startDate;
            return this;
        }

        /// <summary>
        /// Adds the referrer the installer was downloaded through.
        /// </summary>
        public SetupVariables AddReferrer(string referrer)
        {
            values[ReferrerName] = referrer;
            return this;
        }

        /// <summary>
        /// Looks up a variable by its rule name; false when it was never set.
        /// </summary>
        internal bool TryGet(string name, out string value)
        {
            return values.TryGetValue(name, out value);
        }
    }
}
