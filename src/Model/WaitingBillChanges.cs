/*
 * WaitingBillChanges is a notifying line item owned by a WaitingBill and linked to a
 * Store_Product_Connector. It holds an amount, a price, an optional percentage discount, naming
 * fields, ShiftID, Description and TimeA. Its Total follows the same
 * price-times-amount-less-percentage rule as the returned-bill items. Its constructor registers no
 * relations, so nothing here pairs Price, Amount or Discount with Total.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    public class WaitingBillChanges : NotifyBase
    {
        int m_ID;
        decimal m_Amount;
        string m_Name;
        string m_Marka;
        int m_ShiftID;
        decimal m_Price;
        /// <summary>
        /// Null is read as no discount by Total.
        /// </summary>
        decimal? m_Discount;
        string description;
        System.DateTime m_TimeA;
      
        #region Identity
        /// <summary>
        /// Carries no Key attribute, unlike ID on the returned-bill items and TheMenu.
        /// </summary>
        public int ID
        {
            get { return m_ID; }

            set { this.SetWithNotif(ref m_ID, value, "ID"); }

        }

        public decimal Amount
        {
            get { return m_Amount; }

            set { this.SetWithNotif(ref m_Amount, value, "Amount"); }
        }

        public string Name
        {
            get { return m_Name; }

            set { this.SetWithNotif(ref m_Name, value, "Name"); }
        }

        public string Marka
        {
            get { return m_Marka; }

            set { this.SetWithNotif(ref m_Marka, value, "Marka"); }
        }

        public int ShiftID
        {
            get { return m_ShiftID; }

            set { this.SetWithNotif(ref m_ShiftID, value, "ShiftID"); }
        }

        public decimal Price
        {
            get { return m_Price; }

            set { this.SetWithNotif(ref m_Price, value, "Price"); }

        }

        public decimal? Discount
        {
            get { return m_Discount; }

            set { this.SetWithNotif(ref m_Discount, value, "Discount"); }

        }

        public string Description
        {
            get { return description; }

            set { this.SetWithNotif(ref description, value, "Description"); }

        }


        public DateTime TimeA
        {
            get { return m_TimeA; }

            set { this.SetWithNotif(ref m_TimeA, value, "TimeA"); }

        }

        #endregion

        /// <summary>
        /// Price 8, Amount 5 and Discount 25 give 8 * 5 * 0.75 = 30, and a null Discount gives 40.
        /// </summary>
        public decimal Total => Price * Amount * (1 - ((Discount ?? 0) / 100));


      public WaitingBillChanges()
        {
        

        }

        WaitingBill m_OwnerBill; public virtual WaitingBill OwnerBill
        {
            get { return m_OwnerBill; }

            set { this.SetWithNotif(ref m_OwnerBill, value, "OwnerBill"); }

        }
        /// <summary>
        /// Stored link to the product, which no computed property in this class reads.
        /// </summary>
        Store_Product_Connector m_SelectedConnector; public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }

            set { this.SetWithNotif(ref m_SelectedConnector, value, "SelectedConnector"); }

        }

    }
}
