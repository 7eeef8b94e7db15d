/*
 * One line of a WaitingBillPriceD, holding a quantity, unit price, optional percentage discount,
 * an xElmo3tr text and a product connector. It follows WaitingBillItem with fewer stored fields.
 * Total and Profit are computed on every read, and the constructor registers Price, Amount and
 * Discount against Total, then Total against Profit.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class WaitingBillItemPriceD : NotifyBase
    {
        public WaitingBillItemPriceD()
        {
            // These source names are string literals that match the properties Total reads, so
            // they must be updated if those properties are renamed.
            this.RegisterRelation("Price", this, nameof(WaitingBillItemPriceD.Total));
            this.RegisterRelation("Amount", this, nameof(WaitingBillItemPriceD.Total));
            this.RegisterRelation("Discount", this, nameof(WaitingBillItemPriceD.Total));

            this.RegisterRelation(nameof(WaitingBillItemPriceD.Total), this, nameof(WaitingBillItemPriceD.Profit));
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
        /// Profit subtracts Product.FullExport × Amount from Total, so SelectedConnector and its
        /// Product must be set before it is read. For example, Total 45, FullExport 8 and Amount 5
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
        /// The discount percentage is not clamped, so a Discount of 100 makes Total zero and a
        /// larger one makes it negative. For example, Price 9, Amount 5 and a null Discount give
        /// 45.
        /// </summary>
        public decimal Total => decimal.Multiply(decimal.Multiply(this.Price, this.Amount), decimal.Subtract(1, this.Discount.GetValueOrDefault() / 100));
        private WaitingBillPriceD m_OwnerBill;


        /// <summary>
        /// OwnerBill is the WaitingBillPriceD whose Amount sums this line's Total.
        /// </summary>
        public virtual WaitingBillPriceD OwnerBill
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
