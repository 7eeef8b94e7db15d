/*
 * Entity row for the DaftarToDays table recording one money movement. It holds amount, paid,
 * profit, VAT, service and discount figures, the NameX, XCode and NameMandoub texts, a store, and
 * the OldRased and RasedNow balance snapshots, and it links to the issuing Accountant and a Shift.
 * Most properties store into private fields through SetWithNotif; the five sales and delivery
 * totals at the end are plain auto-properties. The class derives nothing, so every figure is
 * whatever the caller assigned.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("DaftarToDays")]
    public class DaftarToDay : NotifyBase
    {
        private int m_ID;
        /// <summary>
        /// Bill_ID is nullable, so a row may exist with no bill at all; it is an int? here, while
        /// AddRecallMoshtryat keeps Bill_ID as a string.
        /// </summary>
        private int? m_Bill_ID;
        private string m_Type_Sand;
        private string m_Type;
        private decimal m_Amount;
        private decimal m_Paid;
        private decimal m_Profit;
        private decimal m_TotalVat;
        private decimal m_TotalService;
        private string m_Description;
        private string m_NameX;
        private string m_XCode;
        private string m_NameMandoub;
        private DateTime m_Time;
        private Accountant m_Issuer;
        private Shift m_Shift;

        // جديد:
        private int m_ID_Store;
        private string m_NameStore;
        private decimal m_TotalDisLE;
        /// <summary>
        /// OldRased and RasedNow are set by the caller; nothing here ties RasedNow to OldRased plus
        /// Amount.
        /// </summary>
        private decimal m_OldRased;
        private decimal m_RasedNow;

        [Key] 
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }
        public int? Bill_ID { get => m_Bill_ID; set => SetWithNotif(ref m_Bill_ID, value); }
        /// <summary>
        /// Type_Sand and Type are separate free-text columns with no value set enforced here.
        /// </summary>
        public string Type_Sand { get => m_Type_Sand; set => SetWithNotif<string>(ref m_Type_Sand, value); }
        public string Type { get => m_Type; set => SetWithNotif(ref m_Type, value); }
        /// <summary>
        /// Amount and Paid are stored independently; no remaining balance is computed from them in
        /// this class.
        /// </summary>
        public decimal Amount { get => m_Amount; set => SetWithNotif(ref m_Amount, value); }
        public decimal Paid { get => m_Paid; set => SetWithNotif(ref m_Paid, value); }
        public decimal Profit { get => m_Profit; set => SetWithNotif(ref m_Profit, value); }
        public decimal TotalVat { get => m_TotalVat; set => SetWithNotif(ref m_TotalVat, value); }
        public decimal TotalService { get => m_TotalService; set => SetWithNotif(ref m_TotalService, value); }
        public string Description { get => m_Description; set => SetWithNotif(ref m_Description, value); }
        public string NameX { get => m_NameX; set => SetWithNotif(ref m_NameX, value); }
        public string XCode { get => m_XCode; set => SetWithNotif(ref m_XCode, value); }
        public string NameMandoub { get => m_NameMandoub; set => SetWithNotif(ref m_NameMandoub, value); }
        public DateTime Time { get => m_Time; set => SetWithNotif(ref m_Time, value); }

        /// <summary>
        /// Virtual so an Entity Framework proxy can override the navigation.
        /// </summary>
        public virtual Accountant Issuer { get => m_Issuer; set => SetWithNotif(ref m_Issuer, value); }
        public virtual Shift Shift { get => m_Shift; set => SetWithNotif(ref m_Shift, value); }

        // --- مجالات جديدة ---
        public int ID_Store { get => m_ID_Store; set => SetWithNotif(ref m_ID_Store, value); }
        public string NameStore { get => m_NameStore; set => SetWithNotif(ref m_NameStore, value); }

        /// <summary>خصم بالجنيه</summary>
        public decimal TotalDisLE { get => m_TotalDisLE; set => SetWithNotif(ref m_TotalDisLE, value); }

        /// <summary>رصيد الخزنة وقت عمل الفاتورة</summary>
        public decimal OldRased { get => m_OldRased; set => SetWithNotif(ref m_OldRased, value); }

        /// <summary>رصيد الخزنة وقت عمل الرصيد الحالي</summary>
        public decimal RasedNow { get => m_RasedNow; set => SetWithNotif(ref m_RasedNow, value); }
        
        /// <summary>
        /// These five totals are auto-properties, so their assignments bypass SetWithNotif, unlike
        /// the fields above. They are public read-write decimals without [NotMapped], so Entity
        /// Framework conventions still treat them as columns.
        /// </summary>
        public decimal ResturantSales { get; set; }
        public decimal CafeSales { get; set; }
        public decimal KidsSales { get; set; }
        public decimal PlayingSales { get; set; }
        public decimal Delievery { get; set; }
    }
}
