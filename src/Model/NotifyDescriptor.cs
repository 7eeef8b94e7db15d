/*
 * Pairs a NotifyBase owner with one of its property names, so that property can be handled as a
 * value. Its events forward subscriptions to the owner's own events, and its Raise methods ask the
 * owner to announce that single property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace QuateFen.Model
{
    public struct NotifyDescriptor : IEquatable<NotifyDescriptor>
    {
        #region Factory
        /// <summary>
        /// Builds one descriptor per name, in argument order. Duplicate names are kept, and an
        /// empty props array yields an empty array.
        /// </summary>
        public static NotifyDescriptor[] GetDescriptors(NotifyBase Sender, params string[] props)
        {
            List<NotifyDescriptor> descriptors = new List<NotifyDescriptor>();

            foreach (string p in props)
                descriptors.Add(new NotifyDescriptor(Sender, p));


            return descriptors.ToArray();

        }
        #endregion
        #region Ctor
        public NotifyDescriptor(NotifyBase Owner, string Prop)
        {
            this.Owner = Owner;
            PropertyName = Prop;
        }
        #endregion
        #region Properties
        public NotifyBase Owner { get; }

        public string PropertyName { get; }
        #endregion
        #region Events
        /// <summary>
        /// Add and remove go straight to Owner. On a default-constructed descriptor, where Owner is
        /// null, subscribing throws a NullReferenceException.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            add => Owner.PropertyChanged += value;
            remove => Owner.PropertyChanged -= value;
        }

        public event PropertyChangingEventHandler PropertyChanging
        {
            add => Owner.PropertyChanging += value;
            remove => Owner.PropertyChanging -= value;
        }
        #endregion
        #region Ops
        /// <summary>
        /// The null-conditional call makes both Raise methods do nothing when Owner is null.
        /// </summary>
        public void RaiseChanging() => Owner?.RaisePropertyChanging(PropertyName);
        public void RaiseChanged() => Owner?.OPC(PropertyName);
        #endregion
        #region Equality
        /// <summary>
        /// Owners match only when they are the same instance, since both are cast to object. Names
        /// are compared ordinally with string ==.
        /// </summary>
        public bool Equals(NotifyDescriptor other) => (object)other.Owner == (object)Owner && other.PropertyName == PropertyName;

        #endregion
    }
}
