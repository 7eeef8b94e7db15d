/*
 * Entity mapped to the AccSocialMedias table holding one social media account record. It stores
 * the user name, password, description, date of birth, current and account type, the time recorded
 * and the issuing accountant. Each setter goes through SetWithNotif with its property name as a
 * literal string.
 */
using System;
using System.Data.Entity.Design;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;
namespace QuateFen.Model
{
    [Table("AccSocialMedias")]
    public class AccSocialMedia : NotifyBase
    {
        private int m_ID;

        #region DB_Field
        private string m_UserNameAcc;
        private string m_PassWord;
        private string m_Description;
        /// <summary>
        /// The date of birth is kept as text, so nothing here parses or checks it; any date
        /// comparison needs the caller to parse the string first.
        /// </summary>
        private string m_DateofBirth;
        private string m_TypeNow;
        private string m_TypeAccSMedia;
        private DateTime m_Time;
        private Accountant m_Issuer;
        #endregion DB_Field

        [Key]
        public int ID
        {
            get { return m_ID; }
            set { this.SetWithNotif(ref this.m_ID, value, "ID"); }
        }
        public string UserNameAcc
        {
            get { return m_UserNameAcc; }
            set { this.SetWithNotif(ref this.m_UserNameAcc, value, "UserNameAcc"); }
        }
        /// <summary>
        /// Stored exactly as assigned; this class does nothing to the value besides passing it to
        /// SetWithNotif.
        /// </summary>
        public string PassWord
        {
            get { return m_PassWord; }
            set { this.SetWithNotif(ref this.m_PassWord, value, "PassWord"); }
        }
        public string Description
        {
            get { return m_Description; }
            set { this.SetWithNotif(ref this.m_Description, value, "Description"); }
        }
        public string DateofBirth
        {
            get { return m_DateofBirth; }
            set { this.SetWithNotif(ref this.m_DateofBirth, value, "DateofBirth"); }
        }
        public string TypeNow
        {
            get { return m_TypeNow; }
            set { this.SetWithNotif(ref this.m_TypeNow, value, "TypeNow"); }
        }
        public string TypeAccSMedia
        {
            get { return m_TypeAccSMedia; }
            set { this.SetWithNotif(ref this.m_TypeAccSMedia, value, "TypeAccSMedia"); }
        }
        public DateTime Time
        {
            get { return m_Time; }
            set { this.SetWithNotif(ref this.m_Time, value, "Time"); }
        }
        /// <summary>
        /// Virtual so a derived proxy can override the link to the issuing accountant.
        /// </summary>
        public virtual Accountant Issuer
        {
            get { return m_Issuer; }
            set { this.SetWithNotif(ref this.m_Issuer, value, "Issuer"); }
        }
    }
}
