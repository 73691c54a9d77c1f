/*
 * Gives derived models one helper for raising INotifyPropertyChanged with a property name.
 */
using System.ComponentModel;

namespace ArduinoVP.Utils
{
    public abstract class AbstractModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
