using System;
using System.Windows.Controls;
using NCollector.Wizard.ViewModels;

namespace NCollector.Wizard.Views
{
    /// <summary>
    /// Sign-in dialog: an embedded browser for cookie sign-in, or HTTP user name and password.
    /// </summary>
    public partial class AuthenticationBrowserView : UserControl
    {
        public AuthenticationBrowserView()
        {
            InitializeComponent();
        }

        private void OnDocumentReady(object sender, EventArgs e)
        {
            ((AuthenticationBrowserViewModel)DataContext).DocumentIsReady();
        }
    }
}
