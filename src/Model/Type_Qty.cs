/*
 * Maps the Type_Qtys lookup table: a primary key ID and one Type_QTY text, each written through
 * NotifyBase.SetWithNotif.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Type_Qtys")]
   public class Type_Qty : NotifyBase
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

        string m_Type_QTY;
        /// <summary>
        /// Stored as given, and no list of allowed values is enforced here.
        /// </summary>
        public string Type_QTY
        {
            get { return m_Type_QTY; }
            set
            {
                SetWithNotif(ref m_Type_QTY, value, () => Type_QTY);
            }
        }


    }
}
