/*
 * Stores a name and phone pair under an integer key in the CahsierCustomerData table; it has no
 * relations or computed values, and each setter routes through SetWithNotif.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Policy;


namespace QuateFen.Model
{
    [Table("CahsierCustomerData")]
    public class CahsierCustomerData : NotifyBase
    {
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }
        private string m_Name;
        public string Name { get => m_Name; set => SetWithNotif(ref m_Name, value); }
        private string m_Phone;
        public string Phone { get => m_Phone; set => SetWithNotif(ref m_Phone, value); }
    }
}
