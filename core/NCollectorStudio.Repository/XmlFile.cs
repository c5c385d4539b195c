using System.IO;
using System.Xml.Serialization;

namespace NCollectorStudio.Repository
{
    /// <summary>
    /// Writes a repository file through a temporary file, so a run killed while saving never
    /// leaves a cut-off file behind.
    /// </summary>
    internal static class XmlFile
    {
        public static void Save(XmlSerializer serializer, object value, string path)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var temporary = path + ".tmp";
            using (var stream = File.Create(temporary))
            {
                serializer.Serialize(stream, value);
            }
            if (File.Exists(path))
            {
                File.Delete(path);
            }
            File.Move(temporary, path);
        }
    }
}
