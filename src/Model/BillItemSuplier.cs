/*
 * Models one supplier-bill line, stored in the BillItemSupliers table, with the same Total and
 * Profit arithmetic as the other bill lines. The constructor links Price, Amount and Discount to
 * Total, and Total to Profit, so a change to an input raises both derived values in turn. Name and
 * Profit both read through SelectedConnector.Product. NameStore and ID_Store are kept only as
 * plain notifying fields.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SQLite;

namespace QuateFen.Model
{

    [Table("BillItemSupliers")]
    public class BillItemSuplier : NotifyBase
    {
        public BillItemSuplier()
        {
            // The derived properties have no setters. These relations are the only thing that
            // raises their notifications when Price, Amount or Discount changes.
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
            get { return Convert.ToDecimal(m_Price); }
            set { SetWithNotif(ref m_Price, value); }
        }

        /// <summary>
        /// SelectedConnector and its Product must be set before this is read. For example, Total
        /// 90, FullExport 20 and Amount 4 give 90 − 80 = 10.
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

        private string m_NameStore;
        public string NameStore
        {
            get => m_NameStore;
            set => SetWithNotif(ref m_NameStore, value);
        }
        private int m_ID_Store;
        public int ID_Store
        {
            get => m_ID_Store;
            set => SetWithNotif(ref m_ID_Store, value);
        }

        /// <summary>
        /// Evaluated on every read and not stored. It throws if SelectedConnector or its Product is
        /// null.
        /// </summary>
        public string Name => SelectedConnector.Product.Name;


        /// <summary>
        /// Discount is a percentage, and null means 0. For example, Price 30, Amount 3 and Discount
        /// 0 give 90, while Discount 25 gives 67.5.
        /// </summary>
        public decimal Total => Price * Amount * (decimal.One - (this.Discount ?? 0) / 100);

        private BillSuplier m_OwnerBill;
        public virtual BillSuplier OwnerBill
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
