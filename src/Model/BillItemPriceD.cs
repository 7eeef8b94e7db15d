/*
 * Models one bill line, stored in the BillItemPriceDs table, that computes Total and Profit from
 * its stored Price, Amount and Discount. The constructor links these inputs so that a change to
 * any of them also raises Total, and a change to Total also raises Profit. Profit gets its unit
 * cost through SelectedConnector.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("BillItemPriceDs")]
    public class BillItemPriceD : NotifyBase
    {


        public BillItemPriceD()
        {

            // Total and Profit have no backing field and are computed on every read. Without these
            // registrations, listeners would not be told to read them again when an input changes.
            RegisterRelation(nameof(Price), this, nameof(Total));
            RegisterRelation(nameof(Amount), this, nameof(Total));
            RegisterRelation(nameof(Discount), this, nameof(Total));

            RegisterRelation(nameof(Total), this, nameof(Profit));

        }

        private int m_ID;
        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        private decimal m_Amount;
        public decimal Amount
        {
            get { return m_Amount; }
            set { SetWithNotif(ref m_Amount, value); }
        }

        private decimal m_Price;
        public decimal Price
        {
            get { return m_Price; }
            set { SetWithNotif(ref m_Price, value); }
        }

        /// <summary>
        /// Reads SelectedConnector.Product.FullExport, so the connector and its Product must be set
        /// first. For example, Total 54, FullExport 15 and Amount 3 give 54 − 45 = 9.
        /// </summary>
        public decimal Profit => this.Total - SelectedConnector.Product.FullExport * Amount;

        private decimal? m_Discount;
        public decimal? Discount
        {
            get { return m_Discount; }
            set { SetWithNotif(ref m_Discount, value); }
        }

        private string m_xElmo3tr;
        public string xElmo3tr
        {
            get => m_xElmo3tr;
            set => SetWithNotif(ref m_xElmo3tr, value);
        }

        /// <summary>
        /// Discount is a percentage, and null counts as 0. For example, Price 20, Amount 3 and
        /// Discount 10 give 60 × 0.9 = 54, while a null Discount gives 60.
        /// </summary>
        public decimal Total => Price * Amount * (decimal.One - (this.Discount ?? 0) / 100);

        private BillPriceD m_OwnerBill;
        public virtual BillPriceD OwnerBill
        {
            get { return m_OwnerBill; }
            set { SetWithNotif(ref m_OwnerBill, value); }
        }

        private Store_Product_Connector m_SelectedConnector;
        public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }
            set { SetWithNotif(ref m_SelectedConnector, value); }
        }
    }
}
