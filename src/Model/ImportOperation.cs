/*
 * Models a named import operation, mapped to the ImportOperations table, that groups ImportBill
 * rows.
 */
using QuateFen.Helper;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("ImportOperations")]
    public class ImportOperation : NotifyBase
    {
        int m_ID;
        string m_Name;
        ICollection<ImportBill> m_Bills;

        /// <summary>
        /// Starts Bills as an empty notifying collection, so a new operation can take bills without
        /// a null check. A later assignment through the setter replaces it.
        /// </summary>
        public ImportOperation()
        {
            Bills = new NotifyCollectionBase<ImportBill>();

        }
        [Key]
        public int ID
        {
            get => m_ID;
            set => SetWithNotif(ref m_ID, value, nameof(ID));
        }
        public string Name
        {
            get => m_Name;
            set => SetWithNotif(ref m_Name, value, nameof(Name));
        }

        public virtual ICollection<ImportBill> Bills
        {
            get => m_Bills;
            set => SetWithNotif(ref m_Bills, value, nameof(Bills));
        }
    }
}
