/*
 * Join entity in the Stores_Products table that links a product, a store and a supplier and
 * records the stock amount held for that link.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Stores_Products")]
    public class Store_Product_Connector : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }

        private decimal m_Amount;
        public decimal Amount { get => m_Amount; set => SetWithNotif(ref m_Amount, value); }
        /// <summary>
        /// Requires Product to be set. Example: Amount 4 with FullExport 2.5 gives 10. No relation
        /// is registered for it, so changing Amount raises no notification for ItemRased.
        /// </summary>
        public decimal ItemRased => Amount * Product.FullExport;

        /// <summary>
        /// متغيرات التنقل
        /// </summary>
        private Product m_Product;
        private Store m_Store;
        private Supplier m_Supplier;
        public virtual Product Product { get => m_Product; set => SetWithNotif(ref m_Product, value); }
        public virtual Store Store { get => m_Store; set => SetWithNotif(ref m_Store, value); }
        public virtual Supplier Supplier { get => m_Supplier; set => SetWithNotif(ref m_Supplier, value); }

    }
}
