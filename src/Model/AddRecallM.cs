/*
 * Holds one row of the AddRecallMs table: a description, a quantity, an item name, a time, store
 * and supplier names as plain text, and the Accountant who issued it. Each property keeps its
 * value in a private field and hands every write to SetWithNotif from NotifyBase, along with a
 * lambda naming the property, so no setter has logic of its own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("AddRecallMs")]
    public class AddRecallM : NotifyBase
    {
        int m_ID;
       /// <summary>
       /// [Key] marks ID as the primary key. An unsaved instance holds 0, the int default.
       /// </summary>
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

        /// <summary>
        /// Store and supplier are kept as names only, and nothing here ties them to a store or
        /// supplier row.
        /// </summary>
        string m_Store_Name;
        public string Store_Name
        {
            get { return m_Store_Name; }
            set
            {
                SetWithNotif(ref m_Store_Name, value, () => Store_Name);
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


        Accountant m_Issuer;
        /// <summary>
        /// Virtual reference to the issuing Accountant, null until set.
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
