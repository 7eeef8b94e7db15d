/*
 * A list that reports changes both to itself and to its items. Add, Insert, Remove, RemoveAt and
 * Clear raise changing notices for "Item[]" and Count, edit the inner List, raise changed notices,
 * and then fire CollectionChanged. The class's own CollectionChanged handler hooks incoming items,
 * unhooks outgoing ones and raises every registered relation. Each hooked item's property change
 * returns through ItemPropertyChanged. That handler raises the relations and the action registered
 * under that property name, plus a path name such as "Item[2].Total".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Threading;

namespace QuateFen.Model
{
    [Serializable]
    [NotMapped]
    public class NotifyCollectionBase<T> : NotifyBase, IList<T>, IList, IReadOnlyList<T>, System.Collections.Specialized.INotifyCollectionChanged where T : INotifyBase
    {
        /// <summary>
        /// Same indexer property name that ObservableCollection raises, so bindings to the indexer
        /// refresh.
        /// </summary>
        private const string IndexerName = "Item[]";
        #region Relations
        [NotMapped]
        public Dictionary<string, List<NotifyDescriptor>> RelatedItemProps
        {
            get;
        } = new Dictionary<string, List<NotifyDescriptor>>();
        [NotMapped]
        public Dictionary<string, Action<T>> RelatedItemActions
        {
            get;
        } = new Dictionary<string, Action<T>>();
        private string CollectionChangedName = "@ANY@";
        public void RegisterItemRelation(string origin, NotifyBase obj = null, params string[] related)
        {
            if (string.IsNullOrWhiteSpace(origin)) origin = CollectionChangedName;
            if (!RelatedItemProps.TryGetValue(origin, out var list))
                RelatedItemProps[origin] = list = new List<NotifyDescriptor>();
            foreach (var desc in NotifyDescriptor.GetDescriptors(obj ?? this, related))
                if (!list.Contains(desc))
                    list.Add(desc);
        }

        /// <summary>
        /// Removes only descriptors whose Owner is the given obj and whose PropertyName appears in
        /// prop; an unknown origin is ignored.
        /// </summary>
        public void RemoveItemRelation(string origin, NotifyBase obj = null, params string[] prop)
        {
            if (string.IsNullOrWhiteSpace(origin)) origin = CollectionChangedName;
            if (RelatedItemProps.TryGetValue(origin, out var list))
                list.RemoveAll(x => x.Owner == obj && prop.Contains(x.PropertyName));
        }

        /// <summary>
        /// Keeps one action per origin, overwriting any earlier one rather than chaining them.
        /// </summary>
        public void RegisterItemActionRelation(string origin, Action<T> act)
        {
            if (string.IsNullOrWhiteSpace(origin)) origin = CollectionChangedName;
            RelatedItemActions[origin] = act;
        }

        /// <summary>
        /// Stores null instead of removing the key; both handlers call act?.Invoke, so the null
        /// entry is skipped.
        /// </summary>
        public void RemoveItemActionRelation(string origin)
        {
            if (string.IsNullOrWhiteSpace(origin)) origin = CollectionChangedName;
            RelatedItemActions[origin] = null;
        }
        #endregion
        [field: NonSerialized]
        public event ListedItemPropertyChangingEventHandler<T> ItemPropertyChanging;
        [field: NonSerialized]
        public event ListedItemPropertyChangedEventHandler<T> ItemPropertyChanged;
        [NotMapped]
        private List<T> Items = new List<T>();
        /// <summary>
        /// Wiring its own handlers to its own events is what makes item hooking automatic: each
        /// CollectionChanged runs NotifyCollectionBase_CollectionChanged, and each forwarded item
        /// event reaches the relation handlers. Count is linked to HasItems through
        /// RegisterRelation.
        /// </summary>
        public NotifyCollectionBase()
        {

            CollectionChanged += NotifyCollectionBase_CollectionChanged;
            ItemPropertyChanging += NotifyCollectionBase_ItemPropertyChanging;
            ItemPropertyChanged += NotifyCollectionBase_ItemPropertyChanged;
            this.RegisterRelation(nameof(Count), this, nameof(HasItems));
        }

        /// <summary>
        /// Raises the descriptors registered under the changed property name, runs its action, then
        /// calls OPC with a path built from the item's first index. For example, Total changing on
        /// the item at index 2 gives "Item[2].Total". A null property name skips both lookups but
        /// still reaches OPC.
        /// </summary>
        private void NotifyCollectionBase_ItemPropertyChanged(System.Collections.Generic.IList<T> SourceList, T Item, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && RelatedItemProps.TryGetValue(e.PropertyName, out var list))
                foreach (var x in list)
                    x.RaiseChanged();
            if (e.PropertyName != null && RelatedItemActions.TryGetValue(e.PropertyName, out var act))
                act?.Invoke(Item);
            OPC($"Item[{IndexOf(Item)}].{e.PropertyName}");
        }

        /// <summary>
        /// The descriptors' changing side and the "Item[i].Name" changing path are raised only when
        /// some relation is registered under that property name.
        /// </summary>
        private void NotifyCollectionBase_ItemPropertyChanging(System.Collections.Generic.IList<T> SourceList, T Item, PropertyChangingEventArgs e)
        {
            if (RelatedItemProps.TryGetValue(e.PropertyName, out var list))
            {
                foreach (var x in list)
                    x.RaiseChanging();
                this.RaisePropertyChanging($"Item[{IndexOf(Item)}].{e.PropertyName}");
            }
        }

        /// <summary>
        /// Each item is unhooked before being hooked, so an item added again keeps a single
        /// subscription. Move is excluded from relation raising. Descriptors from all keys are
        /// raised once each via Distinct. Each distinct action then runs once per new item, or once
        /// with default(T) when NewItems is null (Remove, Reset), so actions must accept
        /// default(T).
        /// </summary>
        private void NotifyCollectionBase_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    if (item is INotifyPropertyChanged npc)
                    {
                        npc.PropertyChanged -= Item_PropertyChanged;
                        npc.PropertyChanged += Item_PropertyChanged;
                    }
                    if (item is INotifyPropertyChanging pc)
                    {
                        pc.PropertyChanging -= Item_PropertyChanging;
                        pc.PropertyChanging += Item_PropertyChanging;
                    }
                }
            }
            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    if (item is INotifyPropertyChanged npc)
                        npc.PropertyChanged -= Item_PropertyChanged;
                    if (item is INotifyPropertyChanging pc)
                        pc.PropertyChanging -= Item_PropertyChanging;
                }
            }
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                if (RelatedItemProps.Count > 0)
                    foreach (var x in RelatedItemProps.SelectMany(x => x.Value).Distinct())
                        x.RaiseChanged();
                if (RelatedItemActions.Count > 0)
                    foreach (var act in RelatedItemActions.Values.Distinct())
                    {
                        if (e.NewItems != null)
                            foreach (var item in e.NewItems)
                                act?.Invoke((T)item);
                        else
                            act?.Invoke(default(T));
                    }
            }
        }

        /// <summary>
        /// Both forwarders cast the sender to T; they are attached only by the collection-changed
        /// handler and by nothing else.
        /// </summary>
        private void Item_PropertyChanging(object sender, PropertyChangingEventArgs e)
        {
            ItemPropertyChanging?.Invoke(this, (T)sender, e);
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ItemPropertyChanged?.Invoke(this, (T)sender, e);
        }

        public void RaiseCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs args)
        {
            CollectionChanged?.Invoke(this, args);
        }

        [NotMapped]
        public int Count => Items.Count;

        [NotMapped]
        public bool IsReadOnly => false;

        [NotMapped]
        public bool IsFixedSize => false;

        /// <summary>
        /// Adds straight to Items without raising any event, so items added here get no property
        /// hooks and trigger no relations.
        /// </summary>
        private void CopyFrom(IEnumerable<T> collection)
        {
            if (collection != null)
            {
                foreach (T item in collection) Items.Add(item);
            }
        }

        /// <summary>
        /// Raises only the indexer name, not Count, since the size is unchanged; the Move arguments
        /// pass newIndex before oldIndex, matching that constructor's parameter order.
        /// </summary>
        public void MoveItem(int oldIndex, int newIndex)
        {
            var i = this[oldIndex];
            RaisePropertyChanging(IndexerName);
            Items.Remove(i);
            Items.Insert(newIndex, i);
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Move, i, newIndex, oldIndex));
        }


        [NonSerialized]
        private object _syncRoot;

        /// <summary>
        /// The inner List&lt;T&gt; implements ICollection, so the first call takes its SyncRoot;
        /// the Interlocked branch covers a store without one.
        /// </summary>
        [NotMapped]
        public object SyncRoot
        {
            get
            {
                if (_syncRoot == null)
                {
                    if (Items is ICollection collection)
                        _syncRoot = collection.SyncRoot;
                    else
                        Interlocked.CompareExchange(ref _syncRoot, new object(), null);
                }
                return _syncRoot;
            }
        }

        [NotMapped]
        public bool IsSynchronized => true;

        [NotMapped]
        int ICollection<T>.Count => Count;

        [NotMapped]
        bool ICollection<T>.IsReadOnly => IsReadOnly;

        [NotMapped]
        T IReadOnlyList<T>.this[int index] => GetItemByIndex(index);

        [NotMapped]
        object IList.this[int index] { get => GetItemByIndex(index); set => SetItemByIndex(index, (T)value); }

        [NotMapped]
        T IList<T>.this[int index] { get => GetItemByIndex(index); set => SetItemByIndex(index, value); }

        private T GetItemByIndex(int index)
        {
            return Items[index];
        }
        /// <summary>
        /// A Replace notification carries both the new and the old item, so the handler hooks the
        /// new one and unhooks the old; Count is not raised.
        /// </summary>
        private void SetItemByIndex(int index, T item)
        {
            RaisePropertyChanging(IndexerName);
            var old = Items[index];
            Items[index] = item;
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Replace, item, old, index));
        }
        [field: NonSerialized]
        public event System.Collections.Specialized.NotifyCollectionChangedEventHandler CollectionChanged;

        [NotMapped]
        public T this[int index] { get => GetItemByIndex(index); set => SetItemByIndex(index, value); }

        /// <summary>
        /// Changing notices go out before the edit and changed notices after it; CollectionChanged
        /// comes last, when the new item already sits at Count - 1.
        /// </summary>
        public void Add(T item)
        {
            RaisePropertyChanging(IndexerName);
            RaisePropertyChanging(nameof(Count));
            Items.Add(item);
            OPC(nameof(Count));
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, item, Count - 1));
        }

        /// <summary>
        /// A Reset carries no OldItems, so the handler cannot unhook anything; this loop does it
        /// before the list is emptied, and each action then runs once with default(T).
        /// </summary>
        public void Clear()
        {
            RaisePropertyChanging(IndexerName);
            RaisePropertyChanging(nameof(Count));
            foreach (T item in Items)
            {
                if (item is INotifyPropertyChanged npc)
                    npc.PropertyChanged -= Item_PropertyChanged;
                if (item is INotifyPropertyChanging pc)
                    pc.PropertyChanging -= Item_PropertyChanging;
            }
            Items.Clear();
            OPC(nameof(Count));
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Reset));
        }

        public bool Contains(T item) => Items.Contains(item);

        public void CopyTo(T[] array, int arrayIndex) => Items.CopyTo(array, arrayIndex);

        /// <summary>
        /// Only the first equal item is removed; when none is found, no event is raised and false
        /// is returned.
        /// </summary>
        public bool Remove(T item)
        {
            var index = Items.IndexOf(item);
            if (index >= 0)
            {
                RaisePropertyChanging(IndexerName);
                RaisePropertyChanging(nameof(Count));
                Items.RemoveAt(index);
                OPC(nameof(Count));
                OPC(IndexerName);
                RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, item, index));
                return true;
            }
            return false;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        public int IndexOf(T item)
        {
            return Items.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            RaisePropertyChanging(IndexerName);
            RaisePropertyChanging(nameof(Count));
            Items.Insert(index, item);
            OPC(nameof(Count));
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, item, index));
        }

        public void RemoveAt(int index)
        {
            RaisePropertyChanging(IndexerName);
            RaisePropertyChanging(nameof(Count));
            var item = this[index];
            Items.RemoveAt(index);
            OPC(nameof(Count));
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, item, index));
        }

        /// <summary>
        /// The cast throws InvalidCastException for a value that is not a T; returns the new item's
        /// index, Count - 1.
        /// </summary>
        public int Add(object value)
        {
            RaisePropertyChanging(IndexerName);
            RaisePropertyChanging(nameof(Count));
            Items.Add((T)value);
            OPC(nameof(Count));
            OPC(IndexerName);
            RaiseCollectionChanged(new System.Collections.Specialized.NotifyCollectionChangedEventArgs(System.Collections.Specialized.NotifyCollectionChangedAction.Add, value, Count - 1));
            return Count - 1;
        }

        public bool Contains(object value)
        {
            return Items.Contains((T)value);
        }

        public int IndexOf(object value)
        {
            return IndexOf((T)value);
        }

        public void Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        public void Remove(object value)
        {
            Remove((T)value);
        }

        /// <summary>
        /// Copies element by element with Array.SetValue, so the array needs room from index onward
        /// and an element type that accepts T.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < Items.Count; i++)
                array.SetValue(Items[i], index + i);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// Linked to Count in the constructor, so every Count change is also reported for HasItems.
        /// </summary>
        public bool HasItems => Count > 0;

        /// <summary>
        /// Two collections are equal only when they share the same inner list, because
        /// List&lt;T&gt;.Equals compares references; GetHashCode likewise uses the inner list's
        /// hash.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is NotifyCollectionBase<T> x
                ? x.Items.Equals(Items)
                : base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Items.GetHashCode();
        }
    }
}
