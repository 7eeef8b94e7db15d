/*
 * A bill line that stores a quantity (Amount), a unit Price, an optional percentage Discount, a
 * name, a Marka, a description, a TimeA timestamp and an EditedBy text. Total is computed on every
 * read from Price, Amount and Discount rather than stored. The line links to its owning Bill, a
 * Store_Product_Connector and a TheMenu entry through virtual references. Unlike the waiting-bill
 * item classes, it registers no property relations in its constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    public class BillChanges : NotifyBase
    {
        public BillChanges()
        {
           
        }
         
       private int m_ID;
        /// <summary>
        /// Table's key field
        /// </summary>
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

        private string m_Name;

        public string Name
        {
            get { return m_Name; }
            set
            {
                this.SetWithNotif(ref m_Name, value);
            }
        }


        private string m_Marka;

        public string Marka
        {
            get { return m_Marka; }
            set
            {
                this.SetWithNotif(ref m_Marka, value);
            }
        }

        /// <summary>
        /// ShiftID is a bare integer with no Shift navigation, so this class does not check it
        /// against any shift.
        /// </summary>
        private int m_ShiftID;

        public int ShiftID
        {
            get { return m_ShiftID; }
            set
            {
                this.SetWithNotif(ref m_ShiftID, value);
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
        /// Discount is a percentage, and a null value counts as zero when Total is computed.
        /// </summary>
        private decimal? m_Discount;

        public decimal? Discount
        {
            get { return m_Discount; }
            set
            {
                this.SetWithNotif(ref m_Discount, value);
            }
        }
        private string description;
 

        public string Description
        {
            get { return description; }
            set
            {
                this.SetWithNotif(ref description, value);
                
            }
        }

        private DateTime m_TimeA;

        /// <summary>
        /// bill time a dafater
        /// </summary>
        public DateTime TimeA
        {
            get { return m_TimeA; }
            set
            {
                this.SetWithNotif(ref m_TimeA, value);
            }
        }

        private string m_EditedBy;

        public string EditedBy
        {
            get { return m_EditedBy; }
            set
            {
                this.SetWithNotif(ref m_EditedBy, value);
            }
        }


        
       
        /// <summary>
        /// Total = Price × Amount × (1 − Discount/100), with a null Discount read as 0. For
        /// example, Price 10, Amount 3 and Discount 20 give 30 × 0.8 = 24, and a null Discount
        /// gives 30. A Discount above 100 makes the result negative. decimal.Multiply throws
        /// OverflowException if the product leaves the decimal range.
        /// </summary>
        public decimal Total => decimal.Multiply(decimal.Multiply(this.Price, this.Amount), decimal.Subtract(1, this.Discount.GetValueOrDefault() / 100));
        private Bill m_OwnerBill;


        public virtual Bill OwnerBill

        {
            get { return m_OwnerBill; }
            set
            {
                this.SetWithNotif(ref m_OwnerBill, value);
            }
        }
        private Store_Product_Connector m_SelectedConnector;


        /// <summary>
        /// Total does not read SelectedConnector, so the line is priced from its own Price even
        /// when a connector is set.
        /// </summary>
        public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }
            set
            {
                this.SetWithNotif(ref m_SelectedConnector, value);
            }
        }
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
