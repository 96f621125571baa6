/*
 * Shows a new version's number and description, and opens its update address when the link is
 * clicked.
 */
using System;
using System.Diagnostics;
using System.Windows;

namespace TalraTro
{
    /// <summary>
    /// 新版本提示
    /// </summary>
    public partial class UpdateWindow : Window
    {
        private string updateUrl;

        public UpdateWindow(string newVersion, string updateUrl, string description)
        {
            InitializeComponent();
            this.updateUrl = updateUrl;
            VersionText.Text = "New version: " + newVersion;
            DescriptionText.Text = description;
            UpdateLink.ToolTip = updateUrl;
        }

        private void UpdateLink_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // The address is handed to Process.Start; a failure to start it is shown in a
                // message box instead of escaping the click handler.
                Process.Start(updateUrl);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
    }
}
