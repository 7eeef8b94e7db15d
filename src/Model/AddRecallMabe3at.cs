/*
 * Holds one row of the AddRecallMabe3ats table. It has the same item, quantity, time, store and
 * supplier fields as AddRecallM, plus Store_ID, TypeR, Price, Total, Rebh, a customer name, a
 * Bill_ID and a Shift. Every property is a private field written through NotifyBase.SetWithNotif
 * with a lambda naming the property, and none of the amounts is computed here.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
   [Table("AddRecallMabe3ats")]
   public class AddRecallMabe3at : NotifyBase
    {
        int m_ID;
       [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                SetWithNotif(ref m_ID, value, () => ID);
            }
        }

        string m_Description;
        public string Description
        {
            get { return m_Description; }
            set
            {
                SetWithNotif(ref m_Description, value, () => Description);
            }
        }

        decimal m_QTY;
        public decimal QTY
        {
            get { return m_QTY; }
            set
            {
                SetWithNotif(ref m_QTY, value, () => QTY);
            }
        }

        string m_Name_Item;
        public string Name_Item
        {
            get { return m_Name_Item; }
            set
            {
                SetWithNotif(ref m_Name_Item, value, () => Name_Item);
            }
        }
        
        DateTime m_Time;
        public DateTime Time
        {
            get { return m_Time; }
            set
            {
                SetWithNotif(ref m_Time, value, () => Time);
            }
        }

        string m_Store_Name;
        public string Store_Name
        {
            get { return m_Store_Name; }
            set
            {
                SetWithNotif(ref m_Store_Name, value, () => Store_Name);
            }
        }

        int m_Store_ID;
       /// <summary>
       /// Store_ID sits beside Store_Name, and nothing in this class keeps the two in agreement, so
       /// code that changes the store must set both.
       /// </summary>
       public int Store_ID
        {
            get { return m_Store_ID; }
            set
            {
                SetWithNotif(ref m_Store_ID, value, () => Store_ID);
            }
        }

       string m_Supplier_Name;
        public string Supplier_Name
        {
            get { return m_Supplier_Name; }
            set
            {
                SetWithNotif(ref m_Supplier_Name, value, () => Supplier_Name);
            }
        }

       string m_TypeR;
        public string TypeR
        {
            get { return m_TypeR; }
            set
            {
                SetWithNotif(ref m_TypeR, value, () => TypeR);
            }
        }

        decimal m_Price;
        public decimal Price
        {
            get { return m_Price; }
            set
            {
                SetWithNotif(ref m_Price, value, () => Price);
            }
        }

        decimal m_Total;
        /// <summary>
        /// Total is stored, not derived. With QTY 3 and Price 10, this class leaves Total at
        /// whatever was last written, so a caller that wants 30 there must set it itself.
        /// </summary>
        public decimal Total
        {
            get { return m_Total; }
            set
            {
                SetWithNotif(ref m_Total, value, () => Total);
            }
        }

        decimal m_Rebh;
        /// <summary>
        /// Rebh is likewise a stored decimal that nothing here calculates from Price or Total.
        /// </summary>
        public decimal Rebh
        {
            get { return m_Rebh; }
            set
            {
                SetWithNotif(ref m_Rebh, value, () => Rebh);
            }
        }

        string m_Name_Cust;
        public string Name_Cust
        {
            get { return m_Name_Cust; }
            set
            {
                SetWithNotif(ref m_Name_Cust, value, () => Name_Cust);
            }
        }


        string m_Bill_ID;
        /// <summary>
        /// Bill_ID is a string rather than a reference, so it is kept as text with no navigation to
        /// a bill.
        /// </summary>
        public string Bill_ID
        {
            get { return m_Bill_ID; }
            set
            {
                SetWithNotif(ref m_Bill_ID, value, () => Bill_ID);
            }
        }

        Shift m_Shift;
        /// <summary>
        /// Shift declares no collection of AddRecallMabe3at, so this link is navigable only from
        /// this side. It stays null until set.
        /// </summary>
        public virtual Shift Shift
        {
            get { return m_Shift; }
            set
            {
                SetWithNotif(ref m_Shift, value, () => Shift);
            }
        }

        Accountant m_Issuer;
        /// <summary>
        /// The Accountant behind the row, null until set.
        /// </summary>
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set
            {
                SetWithNotif(ref m_Issuer, value, () => Issuer);
            }
        }

    }
}
