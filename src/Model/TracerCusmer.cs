/*
 * Entity row for the TracerCusmers table tracking one customer with name, phone and address and
 * free-text order type, order, Elnshat, description and page message. It also keeps several dates
 * (added, first call, latest call, DateEidtTagel) and a UserNow name, linked to the issuing
 * Accountant. Every setter goes through SetWithNotif, and the class enforces no order among the
 * dates.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("TracerCusmers")]
    public class TracerCusmer : NotifyBase
    {
        public TracerCusmer() { }

        private int m_ID;
        [Key] public int ID { get => m_ID; set => SetWithNotif<int>(ref m_ID,value); }

        private string m_NameCust;
        public string NameCust { get => m_NameCust; set => SetWithNotif<string>(ref m_NameCust,value); }

        private string m_PhoneCust;
        public string PhoneCust { get => m_PhoneCust; set => SetWithNotif<string>(ref m_PhoneCust,value); }
        
        
        private string m_Type_Order;
        /// <summary>
        /// Type_Order is free text; no fixed set of values is enforced here.
        /// </summary>
        public string Type_Order { get => m_Type_Order; set => SetWithNotif<string>(ref m_Type_Order,value); }

        
        private string m_Order;
        public string Order { get => m_Order; set => SetWithNotif<string>(ref m_Order,value); }

        private string m_AddressCust;
        public string AddressCust { get => m_AddressCust; set => SetWithNotif<string>(ref m_AddressCust,value); }

        private string m_Elnshat;
        public string Elnshat { get => m_Elnshat; set => SetWithNotif<string>(ref m_Elnshat,value); }

        
        private string m_Description;
        public string Description { get => m_Description; set => SetWithNotif<string>(ref m_Description,value); }

        
        private DateTime m_DateAdd;
        /// <summary>
        /// All dates here are non-nullable DateTime, so one never set reads as DateTime.MinValue
        /// instead of null.
        /// </summary>
        public DateTime DateAdd { get => m_DateAdd; set => SetWithNotif<DateTime>(ref m_DateAdd,value); }

        
        private DateTime m_DateFirstCall;
        /// <summary>
        /// DateFirstCall and DateCall are independent columns; nothing here keeps DateFirstCall
        /// earlier than DateCall.
        /// </summary>
        public DateTime DateFirstCall { get => m_DateFirstCall; set => SetWithNotif<DateTime>(ref m_DateFirstCall,value); }

        
        private DateTime m_DateCall;
        public DateTime DateCall { get => m_DateCall; set => SetWithNotif<DateTime>(ref m_DateCall,value); }

        
        private string m_UserNow;
        /// <summary>
        /// UserNow is plain text with no navigation to a user or Accountant entity.
        /// </summary>
        public string UserNow { get => m_UserNow; set => SetWithNotif<string>(ref m_UserNow,value); }

        private DateTime m_DateEidtTagel;
        public DateTime DateEidtTagel { get => m_DateEidtTagel; set => SetWithNotif<DateTime>(ref m_DateEidtTagel,value); }

        
        private string m_PageMessage;
        public string PageMessage { get => m_PageMessage; set => SetWithNotif<string>(ref m_PageMessage,value); }
        
        
        
        private Accountant m_Issuer;
        /// <summary>
        /// Virtual so an Entity Framework proxy can override the navigation.
        /// </summary>
        public virtual Accountant Issuer { get => m_Issuer;
            set => SetWithNotif<Accountant>(ref m_Issuer,value);
        }
    }
}
