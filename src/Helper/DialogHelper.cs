using Garsalix.Net.NCollector.ConfigurationRepository;

namespace NCollector.Helper
{
    /// <summary>
    /// Class for accessing file dialog boxes
    /// </summary>
    public static class DialogHelper
    {
        #region Private methods

        /// <summary>
        /// Gets the project extension.
        /// </summary>
        /// <returns></returns>
        private static string GetProjectExtension()
        {
            // Includes the leading dot because GetSaveProjectDialog appends it directly to the
            // bare name, so "MyRip" becomes "MyRip.wrp"; it also serves as DefaultExt.
            return ".wrp";
        }

        /// <summary>
        /// Gets the default project filter.
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultProjectFilter()
        {
            // A filter is a "label|pattern" pair; the pattern must stay in step with
            // GetProjectExtension.
            return "NCollector project (*.wrp)|*.wrp";
        }

        /// <summary>
        /// Gets the default import filter
        /// </summary>
        /// <returns></returns>
        private static string GetDefaultImportFilter()
        {
            // Every further format adds another "label|pattern" pair after a pipe, so import
            // accepts both .wrp and .ndprj files.
            return "NCollector project (*.wrp)|*.wrp" + "|NeoDownloader project (*.ndprj)|*.ndprj";
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the open project dialog.
        /// </summary>
        /// <returns></returns>
        public static Microsoft.Win32.OpenFileDialog GetOpenProjectDialog()
        {
            // The dialog is returned unshown; the caller runs ShowDialog and reads FileName.
            var dialog = new Microsoft.Win32.OpenFileDialog
                             {
                                 InitialDirectory = WebripperConfiguration.Instance.ProjectsFolder,
                                 Filter = GetDefaultProjectFilter()
                             };
            return dialog;
        }

        /// <summary>
        /// Gets the import project dialog.
        /// </summary>
        /// <returns></returns>
        public static Microsoft.Win32.OpenFileDialog GetImportProjectDialog()
        {
            var dialog = new Microsoft.Win32.OpenFileDialog
            {
                InitialDirectory = WebripperConfiguration.Instance.ProjectsFolder,
                Filter = GetDefaultImportFilter()
            };
            return dialog;
        }

        /// <summary>
        /// Gets the save project dialog.
        /// </summary>
        /// <returns></returns>
        public static Microsoft.Win32.SaveFileDialog GetSaveProjectDialog(string defaultFileNameExcludingExtension)
        {
            var dialog = new Microsoft.Win32.SaveFileDialog
                             {
                                 InitialDirectory = WebripperConfiguration.Instance.ProjectsFolder,
                                 FileName = defaultFileNameExcludingExtension + GetProjectExtension(),
                                 Filter = GetDefaultProjectFilter(),
                                 DefaultExt = GetProjectExtension()
                             };
            return dialog;
        }
        #endregion
    }
}
