/*
 * The add-in's message box, shown through WPF. The two overloads that take only text return
 * nothing and name no WPF type in their signatures, so code that calls only them can be compiled
 * and run where WPF is not loaded.
 */
using System.Windows;

namespace LanvoRo.LanvoRoMessageBox;

public static class MyMsgBox
{
    public static void Show(string text)
    {
        MessageBox.Show(text);
    }

    public static void Show(string text, string caption)
    {
        MessageBox.Show(text, caption);
    }

    public static MessageBoxResult Show(string text, string caption, MessageBoxButton button, MessageBoxImage image)
    {
        return MessageBox.Show(text, caption, button, image);
    }
}
