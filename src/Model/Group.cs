/*
 * A record in the Groups table that holds a color, a type text, a section, a printer name, a
 * Deleted flag and a list of PartGroup entries.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Groups")]
    public  class Group : NotifyBase
    {
        /// <summary>
        /// PartGroups starts as an empty List, so items can be added to a new Group without a null
        /// check.
        /// </summary>
        public ICollection<PartGroup> PartGroups { get; set; } = new List<PartGroup>();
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
        /// Color, Section and Printer are auto-properties that bypass SetWithNotif, unlike
        /// Type_Group and Deleted.
        /// </summary>
        public string Color { get; set; }
        public string Type_Group { get => m_Type_Group;
            set
            {
                this.SetWithNotif(ref m_Type_Group, value);
            }
        }
        public string Section { get; set; }
        public string Printer { get; set; }

        private string m_Type_Group;
        private bool deleted;
        public bool Deleted { get => deleted;
            set
            {
                SetWithNotif(ref deleted, value);
            }
        }
    }
}
