/*
 * Shows an exception's message and details. The window shows itself when it is made, so both
 * `new ShowError(e);` and `new ShowError(e).Show();` show it once.
 */
using System.Windows;

namespace LanvoRo.LanvoRoConnect;

public partial class ShowError : Window
{
    public ShowError(Exception exception)
    {
        InitializeComponent();
        Icon = AppConfig.Instance.IconWindow;
        ErrorMessage.Text = exception.Message;
        ErrorDetails.Text = exception.ToString();
        Show();
    }

    private void Close_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }
}
