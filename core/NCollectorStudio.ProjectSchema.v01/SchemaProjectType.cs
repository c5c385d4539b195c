using System.ComponentModel;

namespace NCollectorStudio.ProjectSchema.v01
{
    /// <summary>
    /// The five kinds of project. The code names each kind under several names; the first name of
    /// each group is the one written to the project file and carries the description.
    /// </summary>
    public enum SchemaProjectType
    {
        [Description("FileRip")]
        FileRip = 0,
        DOWNLOADER = FileRip,
        Rip = FileRip,
        Simple = FileRip,

        [Description("Mirror")]
        Mirror = 1,
        MIRROR = Mirror,

        [Description("Offline Browse")]
        OfflineBrowse = 2,
        ReportBrowse = OfflineBrowse,
        OFFLINE = OfflineBrowse,

        [Description("Search")]
        Dynamic = 3,
        SEARCH = Dynamic,

        [Description("Search Provider")]
        Fixed = 4,
        SEARCHPROVIDER = Fixed
    }
}
