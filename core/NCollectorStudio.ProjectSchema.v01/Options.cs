/*
 * Holds the options a project keeps for saving files, reading links and rewriting pages for
 * offline use, which ProjectSchema's XmlSerializer writes as parts of the project file.
 * DownloaderOptions owns the extension list and the optional size and image-dimension limits; both
 * limit classes build their readable text through one shared Summary routine. The parser and
 * translator options create their HTML, CSS, JavaScript and RSS parts in their constructors, so a
 * new object has no null part, and their flags are written as XML attributes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace NCollectorStudio.ProjectSchema.v01
{
    /// <summary>
    /// What is saved and how.
    /// </summary>
    public class DownloaderOptions
    {
        public DownloaderOptions()
        {
            // The list is created here so AddExtension can add to a new object without a null
            // check.
            Extensions = new List<Extension>();
        }

        public bool FlatFolderStructure { get; set; }
        public bool UseInlineBrowserDownloader { get; set; }
        public bool UseRobotsTxt { get; set; }
        public bool IgnoreLevelLimitForMatchingExtensions { get; set; }
        public List<Extension> Extensions { get; set; }
        /// <summary>
        /// Both limits stay null until set; ProjectSchema's setters put null back when no bound is
        /// given.
        /// </summary>
        public SizeRestriction SizeRestriction { get; set; }
        public ImageDimensionRestriction ImageDimensionRestriction { get; set; }

        /// <summary>
        /// The level expression is parsed before anything is added, so text such as "a-b" throws
        /// FormatException and leaves the list unchanged; a null or empty expression gives every
        /// level.
        /// </summary>
        public void AddExtension(string name, string levelExpression)
        {
            Extensions.Add(new Extension { Name = name, Level = LevelRange.Parse(levelExpression) });
        }

        public bool HasExtensions()
        {
            // Also checks for null, because the public setter can replace the list with null.
            return Extensions != null && Extensions.Any();
        }
    }

    /// <summary>
    /// The file sizes, in bytes, that are kept; an absent bound is no limit.
    /// </summary>
    public class SizeRestriction
    {
        public long? MinimumBytes { get; set; }
        public long? MaximumBytes { get; set; }

        /// <summary>
        /// A readable summary, for instance "Minimum size: 2048 bytes, maximum size: 4096 bytes".
        /// </summary>
        public string Dump()
        {
            return Summary("size", MinimumBytes, MaximumBytes, " bytes");
        }

        /// <summary>
        /// With minimum 2048 and no maximum this gives "Minimum size: 2048 bytes"; with only
        /// maximum 4096 it gives "Maximum size: 4096 bytes", the capital chosen because nothing was
        /// appended before it; with neither bound it gives an empty string.
        /// </summary>
        internal static string Summary(string what, long? minimum, long? maximum, string unit)
        {
            var sb = new StringBuilder();
            if (minimum != null)
            {
                sb.Append("Minimum " + what + ": " + minimum + unit);
            }
            if (maximum != null)
            {
                sb.Append((sb.Length > 0 ? ", maximum " : "Maximum ") + what + ": " + maximum + unit);
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The image widths and heights, in pixels, that are kept; an absent bound is no limit.
    /// </summary>
    public class ImageDimensionRestriction
    {
        public int? MinimumWidth { get; set; }
        public int? MinimumHeight { get; set; }
        public int? MaximumWidth { get; set; }
        public int? MaximumHeight { get; set; }

        /// <summary>
        /// A readable summary, for instance "Minimum width: 300 pixels\nMinimum height: 300 pixels".
        /// </summary>
        public string Dump()
        {
            var width = SizeRestriction.Summary("width", MinimumWidth, MaximumWidth, " pixels");
            var height = SizeRestriction.Summary("height", MinimumHeight, MaximumHeight, " pixels");
            // Empty summaries are dropped so a dimension without bounds leaves no blank line; with
            // no bounds at all the result is empty.
            return string.Join("\n", new[] { width, height }.Where(s => s.Length > 0));
        }
    }

    /// <summary>
    /// Which links are read from which kinds of content.
    /// </summary>
    public class ParserOptions
    {
        public ParserOptions()
        {
            // Every part exists from the start, so callers can read a flag such as
            // Html.IgnoreFrameLinks without a null check; each flag starts false.
            Html = new HtmlParserOptions();
            Css = new ParseOption();
            Javascript = new ParseOption();
            Rss = new ParseOption();
        }

        public HtmlParserOptions Html { get; set; }
        public ParseOption Css { get; set; }
        public ParseOption Javascript { get; set; }
        public ParseOption Rss { get; set; }
    }

    public class ParseOption
    {
        /// <summary>
        /// Written as an attribute of the option's element, for instance Parse="true", not as a
        /// child element.
        /// </summary>
        [XmlAttribute]
        public bool Parse { get; set; }
    }

    public class HtmlParserOptions
    {
        [XmlAttribute]
        public bool ParseEmbeddedCss { get; set; }
        [XmlAttribute]
        public bool ParseEmbeddedJavascript { get; set; }
        [XmlAttribute]
        public bool IgnoreFrameLinks { get; set; }
        [XmlAttribute]
        public bool IgnoreScriptLinks { get; set; }
    }

    /// <summary>
    /// How saved pages are rewritten to work offline.
    /// </summary>
    public class TranslatorOptions
    {
        public TranslatorOptions()
        {
            Html = new HtmlTranslatorOptions();
            Css = new TranslateOption();
            Javascript = new TranslateOption();
            Rss = new TranslateOption();
        }

        public HtmlTranslatorOptions Html { get; set; }
        public TranslateOption Css { get; set; }
        public TranslateOption Javascript { get; set; }
        public TranslateOption Rss { get; set; }
    }

    public class TranslateOption
    {
        [XmlAttribute]
        public bool Translate { get; set; }
    }

    /// <summary>
    /// Inherits Translate, so the HTML element carries that flag as well as its two removal flags.
    /// </summary>
    public class HtmlTranslatorOptions : TranslateOption
    {
        [XmlAttribute]
        public bool RemoveFrames { get; set; }
        [XmlAttribute]
        public bool RemoveJavascript { get; set; }
    }
}
