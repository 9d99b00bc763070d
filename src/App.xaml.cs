/*
 * Loads the playlist stored beside the executable, shows the main window and passes it the first
 * command-line argument; on exit it saves user settings and writes the playlist back to the same
 * file.
 */
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Reflection;
namespace myPlayer
{
  /// <summary>
  /// Interaction logic for App.xaml
  /// </summary>
  public partial class App : Application
  {
    protected override void OnStartup(StartupEventArgs e)
    {
      string appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      // Load replaces the shared item collection, so it runs before the window is built.
      Player.MediaList.Load(Path.Combine(appDir, "Playlist.mpp"));

      MainWindow mw = new MainWindow();
      this.MainWindow = mw;
      mw.Show();

      if (e.Args.Length > 0)
      {
        mw.Load(e.Args[0]);
      }
    }

    protected override void OnExit(ExitEventArgs e)
    {
      myPlayer.Properties.Settings.Default.Save();

      string appDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
      Player.MediaList.Save(Path.Combine(appDir, "Playlist.mpp"));
    }
  }
}
