using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using NCollectorStudio.ProjectSchema.v01;

namespace Garsalix.Net.NCollector.Core.Spider
{
    /// <summary>
    /// Meets every link in HTML, CSS, JavaScript and RSS/Atom text. The visitor gets the link as
    /// written and whether it is an embedded resource, and returns what to write instead, or null
    /// to leave it; so the same walk finds the links of a page and rewrites a saved copy.
    /// </summary>
    internal static class LinkParser
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// Elements and attributes that hold an address, and whether it is an embedded resource.
        /// Frames are followed like links; a link element is embedded when it is a style sheet
        /// or an icon.
        /// </summary>
        private static readonly Tuple<string, string, bool>[] _attributes =
        {
            Tuple.Create("a", "href", false), Tuple.Create("area", "href", false), Tuple.Create("link", "href", false),
            Tuple.Create("frame", "src", false), Tuple.Create("iframe", "src", false),
            Tuple.Create("img", "src", true), Tuple.Create("script", "src", true), Tuple.Create("embed", "src", true),
            Tuple.Create("source", "src", true), Tuple.Create("audio", "src", true), Tuple.Create("video", "src", true),
            Tuple.Create("video", "poster", true), Tuple.Create("track", "src", true), Tuple.Create("input", "src", true),
            Tuple.Create("object", "data", true), Tuple.Create("body", "background", true),
            Tuple.Create("table", "background", true), Tuple.Create("td", "background", true), Tuple.Create("th", "background", true)
        };

        private static readonly Regex _css = new Regex(@"url\(\s*(['""]?)(?<u>[^'""()\s]+)\1\s*\)|@import\s+(['""])(?<u>[^'""]+)\2", Options);
        private static readonly Regex _javascript = new Regex(@"(?<q>['""])(?<u>(?:https?:)?//[^'""\s<>]+|[^'""\s<>(){}\[\]\\,;+*=!?:]+\.[a-z0-9]{2,5}(?:[?#][^'""\s<>]*)?|/[^'""\s<>/*][^'""\s<>]*)\k<q>", Options);
        private static readonly Regex _rss = new Regex(@"<link>\s*(?<u>[^<\s]+)\s*</link>|<(?:link|enclosure|media:content|media:thumbnail)\b[^>]*?\b(?:href|url)\s*=\s*(['""])(?<u>[^'""]+)\1", Options);

        public static string VisitCss(string text, Func<string, bool, string> visitor)
        {
            return Visit(_css, text, url => visitor(url, true));
        }

        public static string VisitJavascript(string text, Func<string, bool, string> visitor)
        {
            return Visit(_javascript, text, url => visitor(url, false));
        }

        public static string VisitRss(string text, Func<string, bool, string> visitor)
        {
            return Visit(_rss, text, url => visitor(url, false));
        }

        /// <summary>
        /// Visits the links of the page inside the scope nodes (the whole page when scope is null):
        /// address attributes; with ParseEmbeddedCss style elements and attributes; with
        /// ParseEmbeddedJavascript script blocks; javascript: links are read as script unless
        /// IgnoreScriptLinks, and frames are skipped with IgnoreFrameLinks (given to frameVisitor, when there is one).
        /// </summary>
        public static void VisitHtml(HtmlDocument document, HtmlParserOptions options, IEnumerable<HtmlNode> scope, Func<string, bool, string> visitor,
            Func<string, string> frameVisitor = null)
        {
            var nodes = (scope ?? new[] { document.DocumentNode }).SelectMany(node => node.DescendantsAndSelf()).Distinct().ToList();
            foreach (var node in nodes)
            {
                if (node.NodeType == HtmlNodeType.Text && node.ParentNode != null)
                {
                    var parent = node.ParentNode.Name;
                    var textNode = (HtmlTextNode)node;
                    if (parent == "style" && options.ParseEmbeddedCss)
                    {
                        textNode.Text = VisitCss(textNode.Text, visitor);
                    }
                    else if (parent == "script" && options.ParseEmbeddedJavascript && node.ParentNode.Attributes["src"] == null)
                    {
                        textNode.Text = VisitJavascript(textNode.Text, visitor);
                    }
                    continue;
                }
                if (node.NodeType != HtmlNodeType.Element)
                {
                    continue;
                }
                foreach (var entry in _attributes.Where(entry => entry.Item1 == node.Name))
                {
                    var attribute = node.Attributes[entry.Item2];
                    if (attribute == null || ((node.Name == "frame" || node.Name == "iframe") && options.IgnoreFrameLinks))
                    {
                        continue;
                    }
                    var value = HtmlEntity.DeEntitize(attribute.Value ?? string.Empty).Trim();
                    if (value.StartsWith("javascript:", StringComparison.OrdinalIgnoreCase))
                    {
                        if (!options.IgnoreScriptLinks)
                        {
                            Replace(attribute, value, "javascript:" + VisitJavascript(value.Substring(11), visitor));
                        }
                        continue;
                    }
                    var rel = node.GetAttributeValue("rel", string.Empty).ToLowerInvariant();
                    var embedded = entry.Item3 || (node.Name == "link" && (rel.Contains("stylesheet") || rel.Contains("icon")));
                    var frame = frameVisitor != null && (node.Name == "frame" || node.Name == "iframe");
                    Replace(attribute, value, value.Length == 0 ? null : frame ? frameVisitor(value) : visitor(value, embedded));
                }
                var style = node.Attributes["style"];
                if (style != null && options.ParseEmbeddedCss)
                {
                    var value = HtmlEntity.DeEntitize(style.Value ?? string.Empty);
                    Replace(style, value, VisitCss(value, visitor));
                }
            }
        }

        private static void Replace(HtmlAttribute attribute, string value, string replacement)
        {
            if (replacement != null && replacement != value)
            {
                attribute.Value = replacement;
            }
        }

        private static string Visit(Regex regex, string text, Func<string, string> visitor)
        {
            return regex.Replace(text ?? string.Empty, match =>
            {
                var group = match.Groups["u"];
                var replacement = visitor(group.Value.Trim());
                if (replacement == null)
                {
                    return match.Value;
                }
                var start = group.Index - match.Index;
                return match.Value.Substring(0, start) + replacement + match.Value.Substring(start + group.Length);
            });
        }
    }
}
