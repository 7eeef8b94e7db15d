/*
 * Entity Framework maps this entity to the AddRecallMoshtryats table. Each row holds an item name,
 * quantity, price, total and Rebh amounts, store and supplier identifiers and names, a customer
 * name and a Bill_ID. It also links to a Supplier, a Shift and the issuing Accountant. Each
 * property stores into its own private field and routes assignment through SetWithNotif from
 * NotifyBase. Nothing in the class computes Total or Rebh from QTY and Price, so callers fill
 * every figure themselves.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("AddRecallMoshtryats")]
    public class AddRecallMoshtryat : NotifyBase
    {
        private int m_ID;
        private string m_Description;
        private decimal m_QTY;
        private string m_Name_Item;
        private DateTime m_Time;
        private string m_Store_Name;
        /// <summary>
        /// Store_ID has no Store navigation, so Store_Name is its own column beside it and is not
        /// read through a relation.
        /// </summary>
        private int m_Store_ID;
        private string m_Supplier_Name;
        private string m_TypeR;
        private decimal m_Price;
        private decimal m_Total;
        private decimal m_Rebh;
        private string m_Name_Cust;
        /// <summary>
        /// Bill_ID is a string here, unlike the integer Store_ID and Supplier_ID.
        /// </summary>
        private string m_Bill_ID;
        private int m_Supplier_ID;
        /// <summary>
        /// Backing field for the Supplier navigation; the field is spelled m_Suplier while the
        /// property is Supplier.
        /// </summary>
        private Supplier m_Suplier;
        private Shift m_Shift;
        private Accountant m_Issuer;

        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }

        public string Description { get => m_Description; set => SetWithNotif(ref m_Description, value); }

        public decimal QTY { get => m_QTY; set => SetWithNotif(ref m_QTY, value); }

        public string Name_Item { get => m_Name_Item; set => SetWithNotif(ref m_Name_Item, value); }

        public DateTime Time { get => m_Time; set => SetWithNotif(ref m_Time, value); }

        public string Store_Name { get => m_Store_Name; set => SetWithNotif(ref m_Store_Name, value); }

        public int Store_ID { get => m_Store_ID; set => SetWithNotif(ref m_Store_ID, value); }

        public string Supplier_Name { get => m_Supplier_Name; set => SetWithNotif(ref m_Supplier_Name, value); }

        public string TypeR { get => m_TypeR; set => SetWithNotif(ref m_TypeR, value); }

        public decimal Price { get => m_Price; set => SetWithNotif(ref m_Price, value); }

        public decimal Total { get => m_Total; set => SetWithNotif(ref m_Total, value); }

        public decimal Rebh { get => m_Rebh; set => SetWithNotif(ref m_Rebh, value); }

        public string Name_Cust { get => m_Name_Cust; set => SetWithNotif(ref m_Name_Cust, value); }

        public string Bill_ID { get => m_Bill_ID; set => SetWithNotif(ref m_Bill_ID, value); }

        /// <summary>
        /// No [ForeignKey] attribute ties Supplier_ID to the Supplier navigation below.
        /// </summary>
        public int Supplier_ID { get => m_Supplier_ID; set => SetWithNotif(ref m_Supplier_ID, value); }

        /// <summary>
        /// Navigation properties are virtual so an Entity Framework proxy can override them.
        /// </summary>
        public virtual Supplier Supplier { get => m_Suplier; set => SetWithNotif(ref m_Suplier, value); }

        public virtual Shift Shift { get => m_Shift; set => SetWithNotif(ref m_Shift, value); }

        public virtual Accountant Issuer { get => m_Issuer; set => SetWithNotif(ref m_Issuer, value); }
    }
}
