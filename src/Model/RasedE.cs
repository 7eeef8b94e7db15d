/*
 * Holds one row of the RasedEs table: an amount with its description, a Type_Sand text, a time, a
 * store given by both name and ID, and links to a Shift and an issuing Accountant. All properties
 * store through NotifyBase.SetWithNotif. The Shift link is the one that Shift.SoldSandRasedE
 * collects.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("RasedEs")]
    public class RasedE : NotifyBase
    {
        /// <summary>
        /// Leaves all fields at their defaults, so Time starts at DateTime.MinValue until set.
        /// </summary>
        public RasedE()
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

        decimal m_Amount;
        public decimal Amount
        {
            get { return m_Amount; }
            set
            {
                SetWithNotif(ref m_Amount, value, () => Amount);
            }
        }

        string m_Descriptoin;
        public string Descriptoin
        {
            get { return m_Descriptoin; }
            set
            {
                SetWithNotif(ref m_Descriptoin, value, () => Descriptoin);
            }
        }

        string m_Type_Sand;
        /// <summary>
        /// Type_Sand is an unchecked string, and any value, including null, is stored as given.
        /// </summary>
        public string Type_Sand
        {
            get { return m_Type_Sand; }
            set
            {
                SetWithNotif(ref m_Type_Sand, value, () => Type_Sand);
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
 
        string m_NameStore;
        /// <summary>
        /// NameStore and ID_Store are independent fields, so both must be set together to describe
        /// the same store.
        /// </summary>
        public string NameStore
        {
            get { return m_NameStore; }
            set
            {
                SetWithNotif(ref m_NameStore, value, () => NameStore);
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

        Shift m_Shift;
        /// <summary>
        /// Paired with Shift.SoldSandRasedE through [InverseProperty("Shift")] on that side.
        /// Setting this reference and adding to that collection describe the same relation.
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
