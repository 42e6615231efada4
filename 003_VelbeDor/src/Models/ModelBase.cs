/*
 * Base for bindable models: derived classes raise PropertyChanged through OnPropertyChanged, which
 * does nothing when nobody is subscribed.
 */
using System.ComponentModel;

namespace VelbeDor.Models
{
    public  class ModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;

        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }
    }
}
