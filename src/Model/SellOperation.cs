/*
 * Groups bills under a named sell operation stored in the SellOperations table.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("SellOperations")]
    public class SellOperation : NotifyBase
    {
        #region Key
        private int m_ID;

        [Key]
        public int ID { get => m_ID; set => this.SetWithNotif(ref m_ID, value, nameof(ID)); }
        #endregion
        #region Name
        private string m_Name;
        public string Name { get => m_Name; set => this.SetWithNotif(ref m_Name, value, nameof(Name)); }
        #endregion
        #region Bills
        private ICollection<Bill> m_Bills;
        public ICollection<Bill> Bills { get => m_Bills; set => this.SetWithNotif(ref m_Bills, value, nameof(Bills)); }
        #endregion

        /// <summary>
        /// Starts every instance with an empty NotifyCollectionBase&lt;Bill&gt;, which requires
        /// Bill to implement INotifyBase. Unlike the navigation properties of the other models,
        /// Bills is not virtual, and any collection assigned later replaces this one.
        /// </summary>
        public SellOperation()
        {
            Bills = new NotifyCollectionBase<Bill>();
        }
    }
}
