using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Example;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FormPlugIns.Tests
{
    /// <summary>Drives forms as the example does: a runner over data given as JSON.</summary>
    public static class Play
    {
        public static Runner With(string json) => new Runner(JObject.Parse(json.Replace('`', '"')));

        /// <summary>Runs the steps and returns the log lines they added.</summary>
        public static List<string> Steps(this Runner runner, params string[] steps) => steps.SelectMany(s => runner.Step(s.Replace('`', '"'))).ToList();

        /// <summary>Runs the action under the named culture, then puts the current one back.</summary>
        public static void InCulture(string name, Action action)
        {
            var culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }
    }
}
