using System.Collections.Generic;
using System.ComponentModel;

namespace QuateFen.Model
{
    /// <summary>
    /// A model that tells of its property changes, before and after; NotifyCollectionBase lists
    /// only such items.
    /// </summary>
    public interface INotifyBase : INotifyPropertyChanged, INotifyPropertyChanging { }

    public delegate void ListedItemPropertyChangingEventHandler<T>(IList<T> sourceList, T item, PropertyChangingEventArgs e);
    public delegate void ListedItemPropertyChangedEventHandler<T>(IList<T> sourceList, T item, PropertyChangedEventArgs e);
}
