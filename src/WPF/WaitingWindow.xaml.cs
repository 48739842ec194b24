/*
 * The small window shown while a command builds its dialog; the command closes it before the
 * dialog opens.
 */
using System.Windows;

namespace LanvoRo.WPF;

public partial class WaitingWindow : Window
{
    public WaitingWindow()
    {
        InitializeComponent();
    }
}
