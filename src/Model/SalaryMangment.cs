/*
 * Entity row for the SalaryMangments table recording one Amount for a user known by NameUser and
 * CodeUser, with a description, a time and the issuing Accountant. Each setter goes through
 * SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("SalaryMangments")]
    public class SalaryMangment : NotifyBase
    {
        public SalaryMangment() { }

        private int m_ID;
        [Key] public int ID { get => m_ID; set => SetWithNotif<int>(ref m_ID,value); }

        private string m_NameUser;
        public string NameUser { get => m_NameUser; set => SetWithNotif<string>(ref m_NameUser,value); }

        /// <summary>
        /// CodeUser is text and there is no user navigation, so the user is identified only by
        /// these two strings.
        /// </summary>
        private string m_CodeUser;
        public string CodeUser { get => m_CodeUser; set => SetWithNotif<string>(ref m_CodeUser,value); }

        private decimal m_Amount;
        /// <summary>
        /// No sign rule is enforced on Amount.
        /// </summary>
        public decimal Amount { get => m_Amount; set => SetWithNotif<decimal>(ref m_Amount,value); }

        private string m_Description;
        public string Description { get => m_Description; set => SetWithNotif<string>(ref m_Description,value); }

        private DateTime m_Time;
        public DateTime Time { get => m_Time; set => SetWithNotif<DateTime>(ref m_Time,value); }

        private Accountant m_Issuer;
        /// <summary>
        /// Virtual so an Entity Framework proxy can override the navigation.
        /// </summary>
        public virtual Accountant Issuer { get => m_Issuer;
            set => SetWithNotif<Accountant>(ref m_Issuer,value);
        }
    }
}
