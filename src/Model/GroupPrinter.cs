/*
 * A row in the GroupPrinters table that holds a group id, a printer name, a copy count and a
 * Deleted flag, each stored through SetWithNotif.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("GroupPrinters")]
    public class GroupPrinter : NotifyBase
    {
        private int m_ID;
        /// <summary>
        /// Table's key field
        /// </summary>
        [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                this.SetWithNotif(ref m_ID, value);
            }
        }
        /// <summary>
        /// Group_ID is a plain integer with no Group navigation, so this class does not verify that
        /// the group exists or that it is not marked Deleted.
        /// </summary>
        private int m_Group_ID;


        public int Group_ID
        {
            get { return m_Group_ID; }
            set
            {
                this.SetWithNotif(ref m_Group_ID, value);
            }
        }

        private string m_PrinterName;


        public string PrinterName
        {
            get { return m_PrinterName; }
            set
            {
                this.SetWithNotif(ref m_PrinterName, value);
            }
        }
        /// <summary>
        /// Copies has no bounds check here, so zero or negative values are stored as given.
        /// </summary>
        private int m_Copies;


        public int Copies
        {
            get { return m_Copies; }
            set
            {
                this.SetWithNotif(ref m_Copies, value);
            }
        }
        /// <summary>
        /// Deleted is only a stored flag, and setting it does nothing else in this class.
        /// </summary>
        private bool m_Deleted;


        public bool Deleted
        {
            get { return m_Deleted; }
            set
            {
                this.SetWithNotif(ref m_Deleted, value);
            }
        }
    }
}
