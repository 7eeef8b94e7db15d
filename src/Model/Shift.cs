/*
 * Holds one row of the Shifts table: start and optional end times, a store, cash drawer balances
 * at start and end, a set of running totals and the Accountant who worked it. Six collections hold
 * the bills, supplier bills, returns, expenses and RasedE rows that point back to this shift, each
 * paired with the element's Shift property through [InverseProperty("Shift")]. The totals are
 * plain stored decimals that nothing in this class computes. ToString reads Accountant, so
 * Accountant must be set before the shift is printed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Collections.ObjectModel;

namespace QuateFen.Model
{
    [Table("Shifts")]
    public class Shift:NotifyBase
    {
        /// <summary>
        /// Creates only SoldBills, SoldBillSuplier and SoldSandExpenses. SoldBillSalesReturns,
        /// SoldSandRasedE and SoldBillPuReturns stay null on a new shift and must be assigned
        /// before anything is added to them.
        /// </summary>
        public Shift()
        {
            SoldBills = new ObservableCollection<Bill>();
            SoldBillSuplier = new ObservableCollection<BillSuplier>();
            SoldSandExpenses = new ObservableCollection<Expense>();
        }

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

        /// <summary>
        /// Nullable, so a shift can exist with no end time. The explicit null is the same as the
        /// default.
        /// </summary>
        DateTime? m_EndTime=null;
        public DateTime? EndTime
        {
            get { return m_EndTime; }
            set
            {
                SetWithNotif(ref m_EndTime, value, () => EndTime);
            }
        }

        DateTime m_StartTime;
        public DateTime StartTime
        {
            get { return m_StartTime; }
            set
            {
                SetWithNotif(ref m_StartTime, value, () => StartTime);
            }
        }

        string m_Name_Store;
        public string Name_Store
        {
            get { return m_Name_Store; }
            set
            {
                SetWithNotif(ref m_Name_Store, value, () => Name_Store);
            }
        }

        int m_ID_Store;
        public int ID_Store
        {
            get { return m_ID_Store; }
            set
            {
                SetWithNotif(ref m_ID_Store, value, () => ID_Store);
            }
        }

        decimal m_StartRasedCashDrawer;
        /// <summary>
        /// The start and end drawer amounts are stored separately, and the end value is not derived
        /// from the start value plus the totals below.
        /// </summary>
        public decimal StartRasedCashDrawer
        {
            get { return m_StartRasedCashDrawer; }
            set
            {
                SetWithNotif(ref m_StartRasedCashDrawer, value, () => StartRasedCashDrawer);
            }
        }
        decimal m_EndRasedCashDrawer;
        public decimal EndRasedCashDrawer
        {
            get { return m_EndRasedCashDrawer; }
            set
            {
                SetWithNotif(ref m_EndRasedCashDrawer, value, () => EndRasedCashDrawer);
            }
        }
       
        /// <summary>
        /// Unlike every other scalar here, EndRased is an auto-property, so its writes do not pass
        /// through SetWithNotif.
        /// </summary>
        public decimal EndRased { get; set; }

        decimal m_TotalSales;
        /// <summary>
        /// Like the totals that follow, TotalSales is set from outside, and adding a bill to
        /// SoldBills does not change it.
        /// </summary>
        public decimal TotalSales
        {
            get { return m_TotalSales; }
            set
            {
                SetWithNotif(ref m_TotalSales, value, () => TotalSales);
            }
        }
        decimal m_TotalPu;
        public decimal TotalPu
        {
            get { return m_TotalPu; }
            set
            {
                SetWithNotif(ref m_TotalPu, value, () => TotalPu);
            }
        }
        decimal m_TotalRecallSales;
        public decimal TotalRecallSales
        {
            get { return m_TotalRecallSales; }
            set
            {
                SetWithNotif(ref m_TotalRecallSales, value, () => TotalRecallSales);
            }
        }
        decimal m_TotalRecallPu;
        public decimal TotalRecallPu
        {
            get { return m_TotalRecallPu; }
            set
            {
                SetWithNotif(ref m_TotalRecallPu, value, () => TotalRecallPu);
            }
        }

        decimal m_TotalExpenses;
        public decimal TotalExpenses
        {
            get { return m_TotalExpenses; }
            set
            {
                SetWithNotif(ref m_TotalExpenses, value, () => TotalExpenses);
            }
        }

        decimal m_TotalSer;
        public decimal TotalSer
        {
            get { return m_TotalSer; }
            set
            {
                SetWithNotif(ref m_TotalSer, value, () => TotalSer);
            }
        }

        decimal m_TotalDisc;
        public decimal TotalDisc
        {
            get { return m_TotalDisc; }
            set
            {
                SetWithNotif(ref m_TotalDisc, value, () => TotalDisc);
            }
        }
        decimal m_TotalDelievery;
        public decimal TotalDelievery
        {
            get { return m_TotalDelievery; }
            set
            {
                SetWithNotif(ref m_TotalDelievery, value, () => TotalDelievery);
            }
        }

        decimal m_TotalConvertRasedToCas;
        public decimal TotalConvertRasedToCas
        {
            get { return m_TotalConvertRasedToCas; }
            set
            {
                SetWithNotif(ref m_TotalConvertRasedToCas, value, () => TotalConvertRasedToCas);
            }
        }


        Accountant m_Accountant;
        public virtual Accountant Accountant
        {
            get { return m_Accountant; }
            set
            {
                SetWithNotif(ref m_Accountant, value, () => Accountant);
            }
        }

        [InverseProperty("Shift")]
        public virtual ICollection<Bill> SoldBills { get; set; }

        [InverseProperty("Shift")]
        public virtual ICollection<BillSuplier> SoldBillSuplier { get; set; }

        [InverseProperty("Shift")]
        public virtual ICollection<BillSalesReturns> SoldBillSalesReturns { get; set; }


        [InverseProperty("Shift")]
        public virtual ICollection<Expense> SoldSandExpenses { get; set; }

        [InverseProperty("Shift")]
        public virtual ICollection<RasedE> SoldSandRasedE { get; set; }

        
        [InverseProperty("Shift")]
        public virtual ICollection<BillPuReturns> SoldBillPuReturns { get; set; }

        /// <summary>
        /// Formats ID and Accountant.Username into a fixed display text, so for ID 7 and Username
        /// "cashier1" both values appear in the result. A null Accountant makes it throw
        /// NullReferenceException.
        /// </summary>
        public override string ToString()
        {
            return $"رقم الوردية: {ID}، الموظف: {Accountant.Username}";
        }
    }
}
