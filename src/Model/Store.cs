/*
 * Entity for the Stores table with name, phone and address fields and a collection of links to the
 * products stocked there. Every property setter raises change notifications through SetWithNotif.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Stores")]
    public class Store : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }
        private string m_Name;
        public string Name { get => m_Name; set => SetWithNotif(ref m_Name, value); }
        private string m_NameS;
        public string NameS { get => m_NameS; set => SetWithNotif(ref m_NameS, value); }
        private string m_Phone;
        public string Phone { get => m_Phone; set => SetWithNotif(ref m_Phone, value); }
        private string m_Address;
        public string Address { get => m_Address; set => SetWithNotif(ref m_Address, value); }

        /// <summary>
        /// متغيرات التنقل
        /// </summary>
        private System.Collections.Generic.ICollection<Store_Product_Connector> m_Product_Connectors;
        /// <summary>
        /// Starts with an empty NotifyCollectionBase, so a new store has a usable collection.
        /// Unlike Product, it registers no item relations.
        /// </summary>
        public Store()
        {
            Product_Connectors = new NotifyCollectionBase<Store_Product_Connector>();
        }
        public virtual System.Collections.Generic.ICollection<Store_Product_Connector> Product_Connectors
        { get => m_Product_Connectors; set => SetWithNotif(ref m_Product_Connectors, value); }

    }
}
