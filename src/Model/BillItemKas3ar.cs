/*
 * Models one sold line on a BillK and computes its discounted Total and its Profit on read from
 * price, quantity, discount and the linked product connector. The constructor's relations tie
 * Price, Amount and Discount to Total, and Total to Profit.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace QuateFen.Model
{
    [Table("BillItemKas3ars")]
    public class BillItemKas3ar : NotifyBase
    {
        private int m_ID;
        private decimal m_Amount;
        private decimal m_Price;
        /// <summary>
        /// A percentage; Total reads null as 0.
        /// </summary>
        private decimal? m_Discount;
        private string m_xElmo3tr;
        private BillK m_OwnerBill;
        private Store_Product_Connector m_SelectedConnector;

        public BillItemKas3ar()
        {
            RegisterRelation("Price", this, "Total");
            RegisterRelation("Amount", this, "Total");
            RegisterRelation("Discount", this, "Total");
            RegisterRelation("Total", this, "Profit");
        }

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        public decimal Amount
        {
            get { return m_Amount; }
            set { SetWithNotif(ref m_Amount, value); }
        }

        public decimal Price
        {
            get { return m_Price; }
            set { SetWithNotif(ref m_Price, value); }
        }
        /// <summary>
        /// Total minus the product's FullExport times Amount. SelectedConnector and its Product
        /// must be set, or reading this throws NullReferenceException.
        /// </summary>
        public decimal Profit { get { return Total - SelectedConnector.Product.FullExport * this.Amount; } }
        public decimal? Discount
        {
            get { return m_Discount; }
            set { SetWithNotif(ref m_Discount, value); }
        }
        public string xElmo3tr
        {
            get { return m_xElmo3tr; }
            set { SetWithNotif(ref m_xElmo3tr, value); }
        }
        /// <summary>
        /// Example: Price 50, Amount 3 and Discount 10 give 50*3*0.9 = 135.
        /// </summary>
        public decimal Total { get { return Price * Amount * (1 - (Discount ?? 0) / 100); } }

        public virtual BillK OwnerBill
        {
            get { return m_OwnerBill; }
            set { SetWithNotif(ref m_OwnerBill, value); }
        }

        public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }
            set { SetWithNotif(ref m_SelectedConnector, value); }
        }
    }
}
