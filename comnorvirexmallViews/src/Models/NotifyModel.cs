using System.ComponentModel;

namespace com.norvirex.mall.Models
{
    /// <summary>
    /// A model whose properties the pages change after the list is on screen: the view follows each change.
    /// </summary>
    public abstract class NotifyModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
