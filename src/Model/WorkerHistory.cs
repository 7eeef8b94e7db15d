/*
 * Records one history entry for a Workers row: working and absent day counts, reward, discount,
 * borrow, sales-ratio and repair-ratio amounts, and the salary with its remaining part. All of
 * these are stored values, and the only computed member is days, the sum of the two day counts.
 * The money fields are public, so they can be written directly without passing through
 * SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    public class WorkerHistory : NotifyBase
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

        DateTime m_DateAdd;
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set
            {
                SetWithNotif(ref m_DateAdd, value, () => DateAdd);
            }
        }

        int workingDays;
        public int WorkingDays
        {
            get { return workingDays; }
            set
            {
                SetWithNotif(ref workingDays, value, () => WorkingDays);
            }
        }

        int absentDays;
        public int AbsentDays
        {
            get { return absentDays; }
            set
            {
                SetWithNotif(ref absentDays, value, () => AbsentDays);
            }
        }

        /// <summary>
        /// Adds the stored counts, so 22 working days and 3 absent days give 25. It has no setter
        /// and no field of its own.
        /// </summary>
        public int days
        {
            get
            {
                return workingDays + absentDays;
            }
        }

        /// <summary>
        /// These fields start at 0, so an entry with no values set reads as all zeros.
        /// </summary>
        public decimal rewards = 0;
        public decimal Rewards
        {
            get { return rewards; }
            set
            {
                SetWithNotif(ref rewards, value, () => Rewards);
            }
        }

        public decimal discounts = 0;
        public decimal Discounts
        {
            get { return discounts; }
            set
            {
                SetWithNotif(ref discounts, value, () => Discounts);
            }
        }



        public decimal borrows = 0;
        public decimal Borrows
        {
            get { return borrows; }
            set
            {
                SetWithNotif(ref borrows, value, () => Borrows);
            }
        }
        public decimal salesRatio = 0;
        public decimal SalesRatios
        {
            get { return salesRatio; }
            set
            {
                SetWithNotif(ref salesRatio, value, () => SalesRatios);
            }
        }

        public decimal repairRatio = 0;
        public decimal RepairRatios
        {
            get { return repairRatio; }
            set
            {
                SetWithNotif(ref repairRatio, value, () => RepairRatios);
            }
        }

        public decimal salary = 0;
        public decimal Salary
        {
            get { return salary; }
            set
            {
                SetWithNotif(ref salary, value, () => Salary);
            }
        }

        public decimal remainSalary = 0;
        /// <summary>
        /// RemainSalary is stored as given. Unlike Workers.remainSalary, nothing here computes it
        /// from Salary and the other amounts.
        /// </summary>
        public decimal RemainSalary
        {
            get { return remainSalary; }
            set
            {
                SetWithNotif(ref remainSalary, value, () => RemainSalary);
            }
        }

        Workers m_Worker;
        /// <summary>
        /// Virtual link to the worker this entry belongs to, null until set.
        /// </summary>
        public virtual Workers Worker
        {
            get { return m_Worker; }
            set
            {
                SetWithNotif(ref m_Worker, value, () => Worker);
            }
        }
    }
}
