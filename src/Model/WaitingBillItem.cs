/*
 * One line of a WaitingBill, holding a quantity, unit price, optional percentage discount, a
 * product id and connector, a customer name and a menu entry. Total and Profit are computed on
 * every read. The constructor pairs their inputs with them through RegisterRelation: Price, Amount
 * and Discount each with Total, then Total with Profit. Profit reaches through
 * SelectedConnector.Product for the unit cost, so both references must be set before Profit is
 * read.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class WaitingBillItem : NotifyBase
    {
        public WaitingBillItem()
        {
            // The three source names are exactly the properties Total reads. They are written as
            // string literals, so renaming Price, Amount or Discount also requires changing the
            // matching string here.
            this.RegisterRelation("Price", this, nameof(WaitingBillItem.Total));
            this.RegisterRelation("Amount", this, nameof(WaitingBillItem.Total));
            this.RegisterRelation("Discount", this, nameof(WaitingBillItem.Total));

            // Profit is linked only through Total. Neither the connector nor its product cost is
            // registered as a source here.
            this.RegisterRelation(nameof(WaitingBillItem.Total), this, nameof(WaitingBillItem.Profit));

        }
        private int m_ID;
        /// <summary>
        /// Table's key field
        /// </summary>
        [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                this.SetWithNotif(ref m_ID, value);
            }
        }


        /// <summary>
        /// ProductID is nullable and separate from SelectedConnector, and nothing here keeps the
        /// two in agreement.
        /// </summary>
        private int? m_ProductID;


        public int? ProductID
        {
            get { return m_ProductID; }
            set
            {
                this.SetWithNotif(ref m_ProductID, value);
            }
        }
        private decimal m_Amount;


        public decimal Amount
        {
            get { return m_Amount; }
            set
            {
                this.SetWithNotif(ref m_Amount, value);
            }
        }

        private string m_Name;


        public string Name
        {
            get { return m_Name; }
            set
            {
                this.SetWithNotif(ref m_Name, value);
            }
        }
        
        private decimal m_Price;


        public decimal Price
        {
            get { return m_Price; }
            set
            {
                this.SetWithNotif(ref m_Price, value);
            }
        }

        /// <summary>
        /// The item's own FullExport is a stored value that Profit does not read; Profit takes its
        /// cost from SelectedConnector.Product.FullExport instead.
        /// </summary>
        private decimal m_FullExport;


        public decimal FullExport
        {
            get { return m_FullExport; }
            set
            {
                this.SetWithNotif(ref m_FullExport, value);
            }
        }
        private decimal m_qtyinqty;


        public decimal qtyinqty
        {
            get { return m_qtyinqty; }
            set
            {
                this.SetWithNotif(ref m_qtyinqty, value);
            }
        }
        private string m_NameCust;


        public string NameCust
        {
            get { return m_NameCust; }
            set
            {
                this.SetWithNotif(ref m_NameCust, value);
            }
        }
        /// <summary>
        /// Profit = Total − product FullExport × Amount. For example, Total 24, FullExport 5 and
        /// Amount 3 give 24 − 15 = 9. Reading Profit while SelectedConnector or its Product is null
        /// throws a NullReferenceException.
        /// </summary>
        public decimal Profit => this.Total - this.SelectedConnector.Product.FullExport * this.Amount;

        private decimal? m_Discount;


        public decimal? Discount
        {
            get { return m_Discount; }
            set
            {
                this.SetWithNotif(ref m_Discount, value);
            }
        }
        private string m_xElmo3tr;


        public string xElmo3tr
        {
            get { return m_xElmo3tr; }
            set
            {
                this.SetWithNotif(ref m_xElmo3tr, value);
            }
        }
        /// <summary>
        /// Marka and Section are auto-properties that bypass SetWithNotif.
        /// </summary>
        public string Marka { get; set; }
        /// <summary>
        /// Total = Price × Amount × (1 − Discount/100), with a null Discount counted as 0. For
        /// example, Price 10, Amount 3 and Discount 20 give 30 × 0.8 = 24.
        /// </summary>
        public decimal Total => decimal.Multiply(decimal.Multiply(this.Price, this.Amount), decimal.Subtract(1, this.Discount.GetValueOrDefault() / 100));
        private WaitingBill m_OwnerBill;


        public virtual WaitingBill OwnerBill
        {
            get { return m_OwnerBill; }
            set
            {
                this.SetWithNotif(ref m_OwnerBill, value);
            }
        }
        private Store_Product_Connector m_SelectedConnector;


        public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }
            set
            {
                this.SetWithNotif(ref m_SelectedConnector, value);
            }
        }

        public string Section { get; set; }
        private TheMenu menu;


        public virtual TheMenu TheMenu
        {
            get { return menu; }
            set
            {
                SetWithNotif(ref menu, value);
            }
        }

    }
}
