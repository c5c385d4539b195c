namespace NCollectorStudio.ProjectSchema.v01
{
    /// <summary>
    /// Whether a rule keeps only the links it matches or drops them.
    /// </summary>
    public enum IncludeExclude
    {
        Include,
        Exclude
    }

    /// <summary>
    /// The links a keyword filter applies to: every link, links to pages that are scanned, or
    /// links to files that are saved.
    /// </summary>
    public enum UrlMode
    {
        All,
        Page,
        File
    }

    /// <summary>
    /// The part of a link's address that a keyword filter is matched against.
    /// </summary>
    public enum UrlFragment
    {
        Full,
        Host,
        Path,
        Query
    }

    /// <summary>
    /// What an HTML filter does on the pages of its levels: with ProcessParsing only the links
    /// inside the nodes its XPath selects are taken from the page.
    /// </summary>
    public enum HtmlFilterTarget
    {
        ProcessParsing
    }
}
