/*
 * Maps the Type_Bills lookup table, which has an ID and one Type_bill text, with both writes
 * passing through NotifyBase.SetWithNotif.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// الدفعات المقدمه او تخفيض كمبيالات
    /// </summary>
    [Table("Type_Bills")]
    public class Type_Bill : NotifyBase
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

        string m_Type_bill;
        /// <summary>
        /// Free text that the class neither restricts nor trims.
        /// </summary>
        public string Type_bill
        {
            get { return m_Type_bill; }
            set
            {
                SetWithNotif(ref m_Type_bill, value, () => Type_bill);
            }
        }

        
    }
}
