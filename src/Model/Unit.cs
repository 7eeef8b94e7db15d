/*
 * Maps the Units table: an ID key plus two descriptive strings, Type_Unit and Type_Sales, each
 * written through NotifyBase.SetWithNotif.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    ///  النوع (كرتونة=12// كرتونة=24//علبة=6//)
    /// </summary>
    [Table("Units")]
    public class Unit : NotifyBase
    {
        public Unit()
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

        string m_Type_Unit;
        /// <summary>
        /// Kept as one string, and nothing here parses the text into separate name and count
        /// values.
        /// </summary>
        public string Type_Unit   //  كرتونة=12// كرتونة=24// كرتونة= 30// كرتونة = 60// علبة=6//
        {
            get { return m_Type_Unit; }
            set
            {
                SetWithNotif(ref m_Type_Unit, value, () => Type_Unit);
            }
        }

        string m_Type_Sales;
        /// <summary>
        /// Also plain text, and this class stores whatever value it is given, including null.
        /// </summary>
        public string Type_Sales   //(جمله2// تجزئه1)
        {
            get { return m_Type_Sales; }
            set
            {
                SetWithNotif(ref m_Type_Sales, value, () => Type_Sales);
            }
        }
    }
}
