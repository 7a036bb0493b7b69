// Stand-in for OfficeSuite.TagManager's proxy: answers value lookups from a downloaded container file.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OfficeSuite.TagManager.MsTagManager.Types;

namespace OfficeSuite.TagManager.MsTagManager
{
    /// <summary>
    /// Reads the container written by the downloader once, under its lock file, and evaluates its values for
    /// this installation's <see cref="SetupVariables"/>.
    /// Container format (the stand-in's own): a JSON object of key to value, where a value is either
    /// <list type="bullet">
    /// <item>a string, number or boolean: the value itself, as a string; or</item>
    /// <item>an array of rules <c>{"value": "...", "permileBelow": n, "when": {"variable": "expected"}}</c>:
    /// the first rule whose conditions all hold gives the value. <c>permileBelow</c> holds when the
    /// installation's permile is below n; <c>when</c> compares setup variables (appId, buildNumber,
    /// startDate, referrer) for equality. A rule without conditions always holds.</item>
    /// </list>
    /// Example: <c>{"abTestGroup": [{"permileBelow": 500, "value": "A"}, {"value": "B"}], "ga4MeasurementID": "G-1"}</c>.
    /// </summary>
    public class TagManagerProxy
    {
        private static readonly TimeSpan LockTimeout = TimeSpan.FromSeconds(10);

        private readonly ITagManagerDispatcher dispatcher;
        private readonly SetupVariables setup;
        private readonly ITagManagerMonitoring monitoring;
        private readonly ITagManagerLogger logger;
        private readonly JObject container;

        /// <summary>
        /// Loads the container named by <paramref name="config"/>. Throws when the file cannot be read or is not a
        /// JSON object.
        /// </summary>
        public TagManagerProxy(ProxyConfig config, ITagManagerDispatcher dispatcher, SetupVariables setup,
            ITagManagerMonitoring monitoring, ITagManagerLogger logger)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            this.dispatcher = dispatcher;
            this.setup = setup ?? throw new ArgumentNullException(nameof(setup));
            this.monitoring = monitoring;
            this.logger = logger;
            container = Load(config);
            logger?.Log($"Tag manager container loaded from {config.JsonFile} with {container.Count} value(s)");
        }

        /// <summary>
        /// Gives the value of <paramref name="key"/> for this installation. False, with a monitoring report,
        /// when the container lacks the key or no rule of it holds.
        /// </summary>
        public bool TryGetString(string key, out string value)
        {
            value = null;
            if (key == null || !container.TryGetValue(key, out JToken token))
            {
                Report(key, "the container has no such key");
                return false;
            }

            switch (token.Type)
            {
                case JTokenType.String:
                case JTokenType.Integer:
                case JTokenType.Float:
                case JTokenType.Boolean:
                    value = Convert.ToString(((JValue)token).Value, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                case JTokenType.Array:
                    return TryEvaluateRules(key, (JArray)token, out value);
                default:
                    Report(key, $"a {token.Type} value cannot be read as a string");
                    return false;
            }
        }

        private JObject Load(ProxyConfig config)
        {
            string text;
            try
            {
                using (ContainerFileLock.Acquire(config.LockFile, LockTimeout))
                {
                    text = File.ReadAllText(config.JsonFile, Encoding.UTF8);
                }
            }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            {
                logger?.LogError($"Cannot read tag manager container {config.JsonFile}: {e.Message}");
                throw;
            }

            try
            {
                return JObject.Parse(text);
            }
            catch (JsonException e)
            {
                logger?.LogError($"Tag manager container {config.JsonFile} is not a JSON object: {e.Message}");
                throw new InvalidDataException($"Tag manager container {config.JsonFile} is not a JSON object.", e);
            }
        }

        private bool TryEvaluateRules(string key, JArray rules, out string value)
        {
            foreach (JToken rule in rules)
            {
                if (!(rule is JObject ruleObject) || !(ruleObject["value"] is JValue ruleValue) || ruleValue.Value == null)
                {
                    Report(key, "a rule is not an object with a \"value\"");
                    continue;
                }

                if (Holds(ruleObject))
                {
                    value = Convert.ToString(ruleValue.Value, System.Globalization.CultureInfo.InvariantCulture);
                    return true;
                }
            }

            value = null;
            Report(key, "no rule holds for this installation");
            return false;
        }

        private bool Holds(JObject rule)
        {
            JToken permileBelow = rule["permileBelow"];
            if (permileBelow != null && permileBelow.Type == JTokenType.Integer && setup.Permile >= (long)permileBelow)
            {
                return false;
            }

            if (rule["when"] is JObject when)
            {
                foreach (KeyValuePair<string, JToken> condition in when)
                {
                    string expected = condition.Value.Type == JTokenType.Null ? null : condition.Value.ToString();
                    if (!setup.TryGet(condition.Key, out string actual) || !string.Equals(actual, expected, StringComparison.Ordinal))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Sends a failed evaluation to the monitoring on the host's thread.
        /// </summary>
        private void Report(string key, string reason)
        {
            if (monitoring == null)
            {
                return;
            }

            if (dispatcher != null)
            {
                dispatcher.BeginInvoke(() => monitoring.ReportFailedEvaluation(key, reason));
            }
            else
            {
                monitoring.ReportFailedEvaluation(key, reason);
            }
        }
    }
}
