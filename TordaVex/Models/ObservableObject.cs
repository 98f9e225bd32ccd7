using System.ComponentModel;

namespace TordaVex.Models
{
    /// <summary>
    /// Можно использовать для реализации в качестве базового класса для ViewModel WPF. 
    /// Предоставляет всего лишь фунционал сообщения.
    /// </summary>
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// propName must match the property name exactly. With no subscribers, nothing is raised.
        /// </summary>
        protected void NotifyPropertyChanged(string propName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propName));
        }
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
