using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    /// <summary>
    /// A size or part of a menu group (Group.PartGroups).
    /// </summary>
    public class PartGroup : NotifyBase
    {
        [Key]
        public int ID { get; set; }
        public string Name { get; set; }
    }
}
