/*
 * Base for model classes that raise PropertyChanging and PropertyChanged and pass them on to
 * dependent properties. Setters go through SetWithNotif, which raises changing, stores the value
 * and then raises changed. The constructor attaches handlers to those same events. They look up
 * the property name, re-raise the registered dependents through NotifyDescriptor, and, on changed,
 * run the one action registered for that name. Relations must be registered before values change
 * to have any effect.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
namespace QuateFen.Model
{
    [Serializable]
    public abstract class NotifyBase : INotifyBase, INotifyPropertyChanged, INotifyPropertyChanging
    {
        /// <summary>
        /// قاموس خصائص الصخصية ويرم تبعاتها
        /// </summary>
        [NotMapped]
        public Dictionary<string, List<NotifyDescriptor>> RelatedProps { get; } = new();

        [NotMapped]
        public Dictionary<string, System.Action> RelatedActions { get; } = new();

        public NotifyBase()
        {
            // These handlers are attached first, so they run before any subscriber added later,
            // because multicast delegates run in subscription order.
            PropertyChanging += NotifyBase_PropertyChanging;
            PropertyChanged += NotifyBase_PropertyChanged;
        }

        private void NotifyBase_PropertyChanging(object? sender, PropertyChangingEventArgs e)
        {
            if (RelatedProps.TryGetValue(e.PropertyName, out var l))
            {
                foreach (var item in l)
                {
                    item.RaiseChanging();
                }
            }
        }

        private void NotifyBase_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName != null && RelatedProps.TryGetValue(e.PropertyName, out var l))
            {
                foreach (var item in l)
                {
                    item.RaiseChanged();
                }
            }
            if (e.PropertyName != null && RelatedActions.TryGetValue(e.PropertyName, out var a) && a != null)
                a();
        }

        /// <summary>
        /// ربط متغير بمتغيرات أخرى بحيث أنه عند الاشارة
        /// إلى التغيير فيه تتم الاشارة إلى تغييرها
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="obj"></param>
        /// <param name="related"></param>
        public void RegisterRelation(string origin, NotifyBase? obj = null, params string[] related)
        {
            // A null obj means the related properties live on this object. For example, BillItem
            // registers ("Price", this, "Total").
            if (!RelatedProps.TryGetValue(origin, out var list))
            {
                list = new();
                RelatedProps[origin] = list;
            }

            foreach (var desc in NotifyDescriptor.GetDescriptors(obj ?? this, related))
            {
                // Duplicates are detected through NotifyDescriptor's equality, so registering the
                // same pair twice adds it only once.
                if (!list.Contains(desc))
                    list.Add(desc);
            }
        }
        public void RegisterActionRelation(string origin, System.Action OnChanged)
        {
            RelatedActions[origin] = OnChanged;
        }
        public void RegisterActionRelation(System.Action OnChanged, params string[] origin)
        {
            foreach (var item in origin)
                RelatedActions[item] = OnChanged;
        }
        
        public void RemoveRelation(string origin, NotifyBase? obj = null, params string[] prop)
        {
            if (RelatedProps.TryGetValue(origin, out var list))
            {
                // Owner is compared with obj exactly as given. Here obj is not replaced by this,
                // so pass the same object that was used when registering.
                list.RemoveAll(x => x.Owner == obj && prop.Contains(x.PropertyName));
            }
        }
        public void RemoveActionRelation(string origin)
        {
            // Sets the entry to null instead of removing it; the changed handler then skips the
            // null action.
            RelatedActions[origin] = null!;
        }
        public void OPC([CallerMemberName] string prop = null!)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }
        public void RaisePropertyChanging([CallerMemberName] string prop = null!)
        {
            PropertyChanging?.Invoke(this, new PropertyChangingEventArgs(prop));
        }
        public void SetWithNotif<T>(ref T field, T val, [CallerMemberName] string prop = null)
        {
            // Blank names and values equal by object.Equals are ignored, so setting the same value
            // again raises nothing.
            if (!string.IsNullOrWhiteSpace(prop) && !Equals(field, val))
            {
                // Changing is raised before the field is written, so its handlers still see the
                // old value.
                RaisePropertyChanging(prop!);
                field = val;
                OPC(prop);
            }
        }     

        /// <summary>
        /// The same, naming the property by a lambda such as <c>() => Amount</c>.
        /// </summary>
        public void SetWithNotif<T>(ref T field, T val, System.Linq.Expressions.Expression<Func<T>> prop)
            => SetWithNotif(ref field, val, (prop?.Body as System.Linq.Expressions.MemberExpression)?.Member.Name);

        /// <summary>
        /// Event fields are excluded from serialization, so subscribers are not serialized with the
        /// model.
        /// </summary>
        [field: NonSerialized]          
        public event PropertyChangingEventHandler? PropertyChanging;
        [field: NonSerialized]
        public event PropertyChangedEventHandler? PropertyChanged;
    }
}
