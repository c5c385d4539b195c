using System;
using System.IO;

namespace Garsalix.Utils.Security
{
    public static class CurrentUserPermissions
    {
        /// <summary>
        /// True when the current user can create and delete a file in the folder; tried with a
        /// temporary file, so every kind of denial (rights, read-only media, absent folder) counts.
        /// </summary>
        public static bool HasCurrentUserWritePermissionsToFolder(string folder)
        {
            try
            {
                var path = Path.Combine(folder, Path.GetRandomFileName());
                using (new FileStream(path, FileMode.CreateNew, FileAccess.Write))
                {
                }
                File.Delete(path);
                return true;
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException)
            {
                return false;
            }
        }
    }
}
