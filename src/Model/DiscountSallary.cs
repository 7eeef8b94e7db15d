/*
 * Entity row for the DiscountSallarys table holding one Amount with a description, a user name,
 * TimerA text, a Type_Masrof label and a time, linked to the Accountant who issued it. Every
 * setter passes through SetWithNotif with an explicit type argument.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("DiscountSallarys")]
    public class DiscountSallary : NotifyBase
    {
        private int m_ID;
        private string m_Description;
        private string m_NameUser;
        /// <summary>
        /// TimerA is kept as text rather than a TimeSpan or DateTime, so nothing here parses or
        /// validates it.
        /// </summary>
        private string m_TimerA;
        private string m_Type_Masrof;
        private decimal m_Amount;
        private DateTime m_Time;
        private Accountant m_Issuer;

        [Key] public int ID { get => m_ID; set=> SetWithNotif<int>(ref m_ID,value); }
        public string Description { get => m_Description; set=> SetWithNotif<string>(ref m_Description,value); }
        public string NameUser { get => m_NameUser; set=> SetWithNotif<string>(ref m_NameUser,value); }
        public string TimerA { get => m_TimerA; set=> SetWithNotif<string>(ref m_TimerA,value); }
        public string Type_Masrof { get => m_Type_Masrof; set=> SetWithNotif<string>(ref m_Type_Masrof,value); }
        /// <summary>
        /// Amount is a plain decimal with no sign rule, so the class itself does not force it to be
        /// a deduction.
        /// </summary>
        public decimal Amount { get => m_Amount; set=> SetWithNotif<decimal>(ref m_Amount,value); }
        public DateTime Time { get => m_Time; set=> SetWithNotif<DateTime>(ref m_Time,value); }

        /// <summary>
        /// Virtual so an Entity Framework proxy can override the navigation.
        /// </summary>
        public virtual Accountant Issuer { get => m_Issuer; set=> SetWithNotif<Accountant>(ref m_Issuer,value); }
    }
}
