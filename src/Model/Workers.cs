/*
 * Holds one worker: contact and job details, salary settings, a Deleted flag, and child
 * collections of TRWorkers, Absent, Reward, Discount, Borrow, SalesRatio, RepairRatio and
 * WorkerHistory entries. Stored fields go through NotifyBase.SetWithNotif. The read-only
 * properties derive counts and sums from the collections on every read, and remainSalary combines
 * those sums with Salary. The constructor creates no collections, so on a new instance all of them
 * are null until assigned, and each count and sum property then returns 0 rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace QuateFen.Model
{
    /// <summary>
    /// The table name is given explicitly as "Workerss", so the class maps to that table and not to
    /// one named by convention.
    /// </summary>
    [Table("Workerss")]
    public class Workers : NotifyBase
    {
        public Workers()
        {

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

        string m_Name;
        public string Name
        {
            get { return m_Name; }
            set
            {
                SetWithNotif(ref m_Name, value, () => Name);
            }
        }

        string m_Code;
        public string Code
        {
            get { return m_Code; }
            set
            {
                SetWithNotif(ref m_Code, value, () => Code);
            }
        }

        string m_Phone;
        public string Phone
        {
            get { return m_Phone; }
            set
            {
                SetWithNotif(ref m_Phone, value, () => Phone);
            }
        }
        string m_Address;
        public string Address
        {
            get { return m_Address; }
            set
            {
                SetWithNotif(ref m_Address, value, () => Address);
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

        string m_Occupation;
        public string Occupation
        {
            get { return m_Occupation; }
            set
            {
                SetWithNotif(ref m_Occupation, value, () => Occupation);
            }
        }

        string m_Type_Salary;
        public string Type_Salary
        {
            get { return m_Type_Salary; }
            set
            {
                SetWithNotif(ref m_Type_Salary, value, () => Type_Salary);
            }
        }

        decimal m_Salary;
        /// <summary>
        /// Salary is the base that remainSalary starts from. Type_Salary beside it is free text
        /// that no calculation here reads.
        /// </summary>
        public decimal Salary
        {
            get { return m_Salary; }
            set
            {
                SetWithNotif(ref m_Salary, value, () => Salary);
            }
        }

        DateTime m_DateAdd;
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set
            {
                SetWithNotif(ref m_DateAdd, value, () => DateAdd);
            }
        }

        DateTime m_DateSallary;
        public DateTime DateSallary
        {
            get { return m_DateSallary; }
            set
            {
                SetWithNotif(ref m_DateSallary, value, () => DateSallary);
            }
        }

        int m_workdays;
        /// <summary>
        /// workdays is a stored count, independent of workingDays below, which counts TRWorkers
        /// entries, so changing one does not change the other.
        /// </summary>
        public int workdays
        {
            get { return m_workdays; }
            set
            {
                SetWithNotif(ref m_workdays, value, () => workdays);
            }
        }

        bool deleted = false;
        /// <summary>
        /// Deleted defaults to false. The class only stores the flag, and no collection or total
        /// here filters on it.
        /// </summary>
        public bool Deleted
        {
            get { return deleted; }
            set { SetWithNotif(ref deleted, value, () => Deleted); }
        }

        /// <summary>
        /// Counts Absents plus TRWorkers, but returns 0 if either is null. With 3 absences and
        /// TRWorkers null it gives 0, while absentDays gives 3.
        /// </summary>
        public int days
        {
            get
            {
                if (Absents == null||TRWorkers==null) return 0;
                return Absents.Count + TRWorkers.Count;
            }
        }

        public int absentDays
        {
            get
            {
                if (Absents != null) return Absents.Count;
                return 0;
            }
        }
        public int workingDays
        {
            get
            {
                if (TRWorkers != null) return TRWorkers.Count;
                return 0;
            }
        }

        ICollection<TRWorkers> m_TRWorkers;
        /// <summary>
        /// TRWorkers entries are what workingDays counts, as Absents entries are what absentDays
        /// counts, and both are null until assigned.
        /// </summary>
        public virtual ICollection<TRWorkers> TRWorkers
        {
            get { return m_TRWorkers; }
            set
            {
                SetWithNotif(ref m_TRWorkers, value, () => TRWorkers);
            }
        }

        ICollection<Absent> absent;
        public virtual ICollection<Absent> Absents
        {
            get { return absent; }
            set
            {
                SetWithNotif(ref absent, value, () => Absents);
            }
        }

        ICollection<Reward> rewards;
        public virtual ICollection<Reward> Rewards
        {
            get { return rewards; }
            set
            {
                SetWithNotif(ref rewards, value, () => Rewards);
            }
        }

        /// <summary>
        /// Sums Amount over Rewards on each read, giving 0 for a null or empty collection.
        /// totalDiscount, totalBorrows, totalSalesRatio and totalRepairRatio below follow the same
        /// pattern.
        /// </summary>
        public decimal totalRewards
        {
            get
            {
                if (Rewards != null) return Rewards.Sum(i => i.Amount);
                return 0;
            }
        }

        ICollection<Discount> discounts;
        public virtual ICollection<Discount> Discounts
        {
            get { return discounts; }
            set
            {
                SetWithNotif(ref discounts, value, () => Discounts);
            }
        }

        public decimal totalDiscount
        {
            get
            {
                if (Discounts != null) return Discounts.Sum(i => i.Amount);
                return 0;
            }
        }

        ICollection<Borrow> borrows;
        public virtual ICollection<Borrow> Borrows
        {
            get { return borrows; }
            set
            {
                SetWithNotif(ref borrows, value, () => Borrows);
            }
        }

        public decimal totalBorrows
        {
            get
            {
                if (Borrows != null) return Borrows.Sum(i => i.Amount);
                return 0;
            }
        }

        ICollection<SalesRatio> salesRatios;
        public virtual ICollection<SalesRatio> SalesRatios
        {
            get { return salesRatios; }
            set
            {
                SetWithNotif(ref salesRatios, value, () => SalesRatios);
            }
        }

        public decimal totalSalesRatio
        {
            get
            {
                if (SalesRatios != null) return SalesRatios.Sum(i => i.Amount);
                return 0;
            }
        }

        ICollection<RepairRatio> repairRatios;
        public virtual ICollection<RepairRatio> RepairRatios
        {
            get { return repairRatios; }
            set
            {
                SetWithNotif(ref repairRatios, value, () => RepairRatios);
            }
        }

        public decimal totalRepairRatio
        {
            get
            {
                if (RepairRatios != null) return RepairRatios.Sum(i => i.Amount);
                return 0;
            }
        }

        /// <summary>
        /// Adds Salary, sales ratios, repair ratios and rewards, then subtracts discounts and
        /// borrows. With Salary 3000, ratios 200 and 100, rewards 50, discounts 80 and borrows 500,
        /// it gives 2770. Null collections add 0, so with none assigned it equals Salary. Every
        /// read re-sums all five collections.
        /// </summary>
        public decimal remainSalary
        {
            get
            {
                return Salary + totalSalesRatio + totalRepairRatio + totalRewards - totalDiscount - totalBorrows;
            }
        }

        ICollection<WorkerHistory> histories;
        /// <summary>
        /// Histories is not used by any computed property here and is null on a new instance.
        /// </summary>
        public virtual ICollection<WorkerHistory> Histories
        {
            get { return histories; }
            set
            {
                SetWithNotif(ref histories, value, () => Histories);
            }
        }
    }
}
