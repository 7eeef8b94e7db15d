/*
 * Entity for the BillItems table holding one bill line: quantity, unit price, optional percentage
 * discount and links to the bill, menu entry, store connector and group. Total and Profit are
 * computed on each read. The constructor links Price, Amount and Discount to Total, and Total to
 * Profit, so that setting an input through SetWithNotif also announces the computed values to
 * bindings.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("BillItems")]
    public class BillItem : NotifyBase
    {
        public BillItem()
        {
            RegisterRelation("Price", this, "Total");
            RegisterRelation("Amount", this, "Total");
            RegisterRelation("Discount", this, "Total");
            RegisterRelation("Total", this, "Profit");
        }
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }

        private decimal m_Amount;
        public decimal Amount { get => m_Amount; set => SetWithNotif(ref m_Amount, value); }

        private string m_Name;
        public string Name { get => m_Name; set => SetWithNotif(ref m_Name, value); }

        private string m_Marka;
        public string Marka { get => m_Marka; set => SetWithNotif(ref m_Marka, value); }

        private int m_ShiftID;
        public int ShiftID { get => m_ShiftID; set => SetWithNotif(ref m_ShiftID, value); }

        private decimal m_Price;
        public decimal Price { get => m_Price; set => SetWithNotif(ref m_Price, value); }

        /// <summary>
        /// Uses the undiscounted Price minus the menu's BuyPrice, so Discount has no effect here
        /// and TheMenu must be set. Example: Price 10, BuyPrice 6 and Amount 3 give 12.
        /// </summary>
        public decimal Profit => ((Price - TheMenu.BuyPrice) * Amount);

        private decimal? m_Discount;
        public decimal? Discount { get => m_Discount; set => SetWithNotif(ref m_Discount, value); }

        private string m_xElmo3tr;
        public string xElmo3tr
        {
            get => m_xElmo3tr;
            set => SetWithNotif(ref m_xElmo3tr, value);
        }
        private DateTime m_TimeA;
        public DateTime TimeA
        {
            get => m_TimeA;
            set => SetWithNotif(ref m_TimeA, value);
        }

        /// <summary>
        /// Discount is a percentage, and null counts as 0. Example: Price 10, Amount 3 and Discount
        /// 20 give 30 × 0.8 = 24.
        /// </summary>
        public decimal Total => Price * Amount * (1 - ((Discount ?? 0) / 100));

        /// <summary>
        /// متغيرات التنقل
        /// </summary>
        private Bill m_OwnerBill;
        public virtual Bill OwnerBill { get => m_OwnerBill; set => SetWithNotif(ref m_OwnerBill, value); }

        private Store_Product_Connector m_SelectedConnector;
        public virtual Store_Product_Connector SelectedConnector { get => m_SelectedConnector; set => SetWithNotif(ref m_SelectedConnector, value); }

        private Group m_SelectedConnectorGroup;
        public virtual Group SelectedConnectorGroup { get => m_SelectedConnectorGroup; set => SetWithNotif(ref m_SelectedConnectorGroup, value); }

        private TheMenu menu;
        public virtual TheMenu TheMenu { get => menu; set => SetWithNotif(ref menu, value); }

        /// <summary>
        /// Section is a plain auto-property, so changing it raises no notification. The three
        /// properties below are [NotMapped] and are not stored in the table.
        /// </summary>
        public string Section { get; set; }
        [NotMapped]
        public string Printer { get; set; }
        [NotMapped]
        public string Group { get; set; }
        [NotMapped]
        public string SubGroup { get; set; }
    }
}
