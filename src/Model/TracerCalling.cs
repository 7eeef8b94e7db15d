/*
 * Entity row for the TracerCallings table recording one call with a customer's name, phone and
 * address and free-text fields for call type, order, Elnshat, description and page message. It
 * also stores call start, end and call dates and minute and second timer strings, linked to the
 * issuing Accountant. Every setter goes through SetWithNotif, and nothing here computes one field
 * from another.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("TracerCallings")]
    public class TracerCalling : NotifyBase
    {
        public TracerCalling() { }

        private int m_ID;
        [Key] public int ID { get => m_ID; set => SetWithNotif<int>(ref m_ID,value); }

        private string m_NameCust;
        public string NameCust { get => m_NameCust; set => SetWithNotif<string>(ref m_NameCust,value); }

        private string m_PhoneCust;
        public string PhoneCust { get => m_PhoneCust; set => SetWithNotif<string>(ref m_PhoneCust,value); }
        
        
        /// <summary>
        /// TypeCall is free text; no set of call types is enforced here.
        /// </summary>
        private string m_TypeCall;
        public string TypeCall { get => m_TypeCall; set => SetWithNotif<string>(ref m_TypeCall,value); }

        
        private string m_Order;
        public string Order { get => m_Order; set => SetWithNotif<string>(ref m_Order,value); }

        private string m_AddressCust;
        public string AddressCust { get => m_AddressCust; set => SetWithNotif<string>(ref m_AddressCust,value); }

        private string m_Elnshat;
        public string Elnshat { get => m_Elnshat; set => SetWithNotif<string>(ref m_Elnshat,value); }

        
        private string m_Description;
        public string Description { get => m_Description; set => SetWithNotif<string>(ref m_Description,value); }

        
        /// <summary>
        /// DateTime fields are non-nullable, so an unset date reads as DateTime.MinValue.
        /// </summary>
        private DateTime m_DateCall;
        public DateTime DateCall { get => m_DateCall; set => SetWithNotif<DateTime>(ref m_DateCall,value); }

        
        private string m_PageMessage;
        public string PageMessage { get => m_PageMessage; set => SetWithNotif<string>(ref m_PageMessage,value); }

        /// <summary>
        /// DateStartCall and DateEndCall are stored separately; no duration is computed from them
        /// here.
        /// </summary>
        private DateTime m_DateStartCall;
        public DateTime DateStartCall { get => m_DateStartCall; set => SetWithNotif<DateTime>(ref m_DateStartCall,value); }

        
        private DateTime m_DateEndCall;
        public DateTime DateEndCall { get => m_DateEndCall; set => SetWithNotif<DateTime>(ref m_DateEndCall,value); }

        
        /// <summary>
        /// TimerSec and TimerMin are strings set by the caller and are not derived from the start
        /// and end dates.
        /// </summary>
        private string m_TimerSec;
        public string TimerSec { get => m_TimerSec; set => SetWithNotif<string>(ref m_TimerSec,value); }

        
        private string m_TimerMin;
        public string TimerMin { get => m_TimerMin; set => SetWithNotif<string>(ref m_TimerMin,value); }
        
        
        
        private Accountant m_Issuer;
        /// <summary>
        /// Virtual so an Entity Framework proxy can override the navigation.
        /// </summary>
        public virtual Accountant Issuer { get => m_Issuer;
            set => SetWithNotif<Accountant>(ref m_Issuer,value);
        }
    }
}
