/*
 * One line of a WaitingBillSuplier, holding a quantity, unit price, optional percentage discount,
 * an xElmo3tr text and a product connector. Total and Profit are derived on every read. The
 * constructor registers the three properties Total reads against Total, then registers Total
 * against Profit.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class WaitingBillItemSuplier: NotifyBase
    {
        

        public WaitingBillItemSuplier()
        {
            // Price, Amount and Discount are named by string literals that must stay identical to
            // the property names Total reads.
            this.RegisterRelation("Price", this, nameof(WaitingBillItemSuplier.Total));
            this.RegisterRelation("Amount", this, nameof(WaitingBillItemSuplier.Total));
            this.RegisterRelation("Discount", this, nameof(WaitingBillItemSuplier.Total));
            // Profit depends on Total, so this last relation chains a change in any Total input on
            // to Profit.
            this.RegisterRelation(nameof(WaitingBillItemSuplier.Total), this, nameof(WaitingBillItemSuplier.Profit));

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

        private decimal m_Amount;


        public decimal Amount
        {
            get { return m_Amount; }
            set
            {
                this.SetWithNotif(ref m_Amount, value);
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
        /// Profit = Total − SelectedConnector.Product.FullExport × Amount, so it requires the
        /// connector and its product to be set. For example, Total 45, FullExport 10 and Amount 4
        /// give 45 − 40 = 5.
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
        /// Total = Price × Amount × (1 − Discount/100), with a null Discount read as 0. For
        /// example, Price 12.50, Amount 4 and Discount 10 give 50 × 0.9 = 45.
        /// </summary>
        public decimal Total => decimal.Multiply(decimal.Multiply(this.Price, this.Amount), decimal.Subtract(1, this.Discount.GetValueOrDefault() / 100));
        private WaitingBillSuplier m_OwnerBill;


        /// <summary>
        /// OwnerBill is the WaitingBillSuplier whose Amount sums this line's Total.
        /// </summary>
        public virtual WaitingBillSuplier OwnerBill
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
    }
}
