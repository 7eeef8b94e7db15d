/*
 * Models one line of an import bill: quantity, unit price and an optional percentage discount,
 * plus a Total computed from them. It also holds a link to its owning ImportBill and to a selected
 * Store_Product_Connector. The constructor registers Total as related to Price, Amount and
 * Discount through RegisterRelation, and the owning bill's collection listens for Total.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace QuateFen.Model
{
    [Table("ImportBillItem")]
    public class ImportBillItem : NotifyBase
    {
        #region Id
        private int m_ID;
        public int ID { get => m_ID; set => this.SetWithNotif(ref m_ID, value, nameof(ID)); }
        #endregion

        #region Amount
        private decimal m_Amount;

        public decimal Amount { get => m_Amount; set => this.SetWithNotif(ref m_Amount, value, nameof(Amount)); }
        #endregion

        #region Price
        private decimal m_Price;

        public decimal Price { get => m_Price; set => this.SetWithNotif(ref m_Price, value, nameof(Price)); }
        #endregion

        #region Discount
        private decimal? m_Discount;
        public decimal? Discount { get => m_Discount; set => this.SetWithNotif(ref m_Discount, value, nameof(Discount)); }
        #endregion

        #region Total
        /// <summary>
        /// Price 20, Amount 3 and Discount 25 give 20 × 3 × 0.75 = 45; a null Discount counts as 0,
        /// leaving Price × Amount.
        /// </summary>
        public decimal Total => Price * Amount * (1 - (Discount ?? 0) / 100);
        #endregion

        #region OwnerBill
        private ImportBill m_OwnerBill;
        public virtual ImportBill OwnerBill { get => m_OwnerBill; set => this.SetWithNotif(ref m_OwnerBill, value, nameof(OwnerBill)); }
        #endregion

        #region SelectedConnector
        private Store_Product_Connector m_SelectedConnector;
        public virtual Store_Product_Connector SelectedConnector { get => m_SelectedConnector; set => this.SetWithNotif(ref m_SelectedConnector, value, nameof(SelectedConnector)); }
        #endregion

        public ImportBillItem()
        {
            RegisterRelation(nameof(Price), this, nameof(Total));
            RegisterRelation(nameof(Amount), this, nameof(Total));
            RegisterRelation(nameof(Discount), this, nameof(Total));
        }
    }
}
