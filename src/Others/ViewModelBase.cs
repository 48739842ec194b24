/*
 * Base of the view models and grid rows: raises PropertyChanged for the bindings of the windows.
 */
using System.ComponentModel;

namespace LanvoRo.Others;

public class ViewModelBase : INotifyPropertyChanged
{
    public event PropertyChangedEventHandler PropertyChanged;

    protected void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
