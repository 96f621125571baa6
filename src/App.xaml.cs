using System.Windows;

namespace TalraTro
{
    public partial class App : Application
    {
        /// <summary>
        /// 启动: "minimize" starts the window hidden in the tray.
        /// </summary>
        private void App_OnStartup(object sender, StartupEventArgs e)
        {
            MainWindow window = new MainWindow(e.Args);
            window.Show();
            if (window.WindowState == WindowState.Minimized)
            {
                window.Hide();
            }
        }
    }
}
