/*
 * A message that closes itself: the window is shown as a dialog and a timer closes it after the
 * given number of milliseconds, or the user closes it first.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace LanvoRo.LanvoRoMessageBox;

public class AutoClosingMessageBox
{
    public AutoClosingMessageBox(string text, string caption, int timeout)
    {
        var window = new Window
        {
            Title = caption,
            Content = new TextBlock { Text = text, Margin = new Thickness(20) },
            SizeToContent = SizeToContent.WidthAndHeight,
            ResizeMode = ResizeMode.NoResize,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = true
        };
        var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(timeout) };
        timer.Tick += (_, _) =>
        {
            timer.Stop();
            window.Close();
        };
        timer.Start();
        window.ShowDialog();
        timer.Stop();
    }
}
