using System.IO;
using System.Xml.Serialization;
using NCollectorStudio.Repository.Core;

namespace NCollectorStudio.Repository
{
    /// <summary>
    /// The figures of a project's runs, kept in a plain XML file in the project's target folder.
    /// </summary>
    public class ProjectStateRepository
    {
        /// <summary>
        /// The name of the file in the target folder.
        /// </summary>
        public const string FileName = "project-state.xml";

        private static readonly XmlSerializer _serializer = new XmlSerializer(typeof(ProjectState));
        private readonly string _targetFolder;

        public ProjectStateRepository(string targetFolder)
        {
            _targetFolder = targetFolder;
        }

        /// <summary>
        /// The saved state, or null when the folder holds none yet.
        /// </summary>
        public ProjectState Load()
        {
            var path = Path.Combine(_targetFolder, FileName);
            if (!File.Exists(path))
            {
                return null;
            }
            using (var stream = File.OpenRead(path))
            {
                return (ProjectState)_serializer.Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the state to a temporary file first, so a run killed mid-write leaves no truncated state.
        /// </summary>
        public void Save(ProjectState state)
        {
            XmlFile.Save(_serializer, state, Path.Combine(_targetFolder, FileName));
        }
    }
}
