/*
 * Subclasses call RaisePropertyChangedEvent to notify PropertyChanged subscribers, such as WPF
 * bindings.
 */
using System.ComponentModel;

namespace PokerShowdown_WPF
{
    public class ObservableObject : INotifyPropertyChanged
    {
        protected void RaisePropertyChangedEvent(string propertyName)
        {
            // The local copy keeps the null check and the invocation on one delegate.
            PropertyChangedEventHandler temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
