using System.IO;
using System.Linq;

namespace Garsalix.Utils
{
    public static class FileUtils
    {
        /// <summary>
        /// Replaces every character that a file name cannot hold with "_", so "a/b:c" gives
        /// "a_b_c".
        /// </summary>
        public static string ToSafePath(string name)
        {
            var invalid = Path.GetInvalidFileNameChars().Concat(new[] { '\\', '/', ':', '*', '?', '"', '<', '>', '|' }).ToArray();
            return new string((name ?? string.Empty).Select(c => invalid.Contains(c) ? '_' : c).ToArray());
        }
    }
}
