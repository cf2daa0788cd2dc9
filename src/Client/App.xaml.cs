using System.IO;
using System.Windows;

namespace DataMover.Client
{
    /// <summary>
    /// Opens the licence screen, with the import field filled from the licence file named as the
    /// first argument, when there is one.
    /// </summary>
    public partial class App : Application
    {
        private void OnStartup(object sender, StartupEventArgs e)
        {
            new ActivationWindow
            {
                Prefill = e.Args.Length > 0 ? File.ReadAllText(e.Args[0]).Trim() : null
            }.Show();
        }
    }
}
