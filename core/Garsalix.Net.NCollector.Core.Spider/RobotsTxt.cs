using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// The Allow and Disallow rules of a robots.txt that apply to the crawler: those of the "*"
    /// groups and of the groups whose agent name occurs in the project's user agent. The longest
    /// matching rule decides ("*" matches anything, a final "$" the end); on a tie Allow wins.
    /// </summary>
    internal class RobotsTxt
    {
        private readonly List<Tuple<Regex, int, bool>> _rules = new List<Tuple<Regex, int, bool>>();

        public RobotsTxt(string text, string userAgent)
        {
            var agents = new List<string>();
            var inRules = false;
            foreach (var rawLine in (text ?? string.Empty).Split('\n'))
            {
                var line = rawLine.Split('#')[0].Trim();
                var colon = line.IndexOf(':');
                if (colon <= 0)
                {
                    continue;
                }
                var field = line.Substring(0, colon).Trim().ToLowerInvariant();
                var value = line.Substring(colon + 1).Trim();
                if (field == "user-agent")
                {
                    if (inRules)
                    {
                        agents.Clear();
                        inRules = false;
                    }
                    agents.Add(value);
                }
                else if (field == "allow" || field == "disallow")
                {
                    inRules = true;
                    if (value.Length > 0 && agents.Any(agent => agent == "*" || (!string.IsNullOrEmpty(userAgent) && userAgent.IndexOf(agent, StringComparison.OrdinalIgnoreCase) >= 0)))
                    {
                        var pattern = "^" + Regex.Escape(value).Replace(@"\*", ".*");
                        pattern = pattern.EndsWith(@"\$") ? pattern.Substring(0, pattern.Length - 2) + "$" : pattern;
                        _rules.Add(Tuple.Create(new Regex(pattern), value.Length, field == "allow"));
                    }
                }
            }
        }

        public bool IsAllowed(Uri uri)
        {
            var rule = _rules.Where(r => r.Item1.IsMatch(uri.PathAndQuery))
                .OrderByDescending(r => r.Item2).ThenByDescending(r => r.Item3).FirstOrDefault();
            return rule == null || rule.Item3;
        }
    }
}
