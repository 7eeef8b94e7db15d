/*
 * Records one maintenance job: the item type, the customer's name and phone, an amount, two dates,
 * a day count, a description and the user who added it, keyed by ID in the Maintenances table. All
 * values are stored as given: no property derives from another, and each setter goes through
 * SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.SqlClient;

namespace QuateFen.Model
{
    [Table("Maintenances")]
    public class Maintenance : NotifyBase
    {
        private int m_ID;

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { SetWithNotif(ref m_ID, value); }
        }

        private string m_Type_Items;
        public string Type_Items { get => m_Type_Items; set => SetWithNotif(ref m_Type_Items, value); }


        private string m_NameCust;
        public string NameCust { get => m_NameCust; set => SetWithNotif(ref m_NameCust, value); }

        private string m_Phone;
        public string Phone { get => m_Phone; set => SetWithNotif(ref m_Phone, value); }

        private decimal m_Amount;
        public decimal Amount { get => m_Amount; set => SetWithNotif(ref m_Amount, value); }

        /// <summary>
        /// DateS and DateAdd are separate non-nullable dates; an unset one reads as
        /// DateTime.MinValue.
        /// </summary>
        private DateTime m_DateS;
        public DateTime DateS { get => m_DateS; set => SetWithNotif(ref m_DateS, value); }

        private DateTime m_DateAdd;
        public DateTime DateAdd { get => m_DateAdd; set => SetWithNotif(ref m_DateAdd, value); }

        /// <summary>
        /// Day_S is its own integer; nothing here computes it from either date.
        /// </summary>
        private int m_Day_S;
        public int Day_S { get => m_Day_S; set => SetWithNotif(ref m_Day_S, value); }

        private string m_DescriptionS;
        public string DescriptionS { get => m_DescriptionS; set => SetWithNotif(ref m_DescriptionS, value); }

        private string m_UserAdd;
        public string UserAdd { get => m_UserAdd; set => SetWithNotif(ref m_UserAdd, value); }
    }
}
