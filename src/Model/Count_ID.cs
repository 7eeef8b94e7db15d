using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// One row per issued bill number; the table's AUTOINCREMENT key is the counter.
    /// </summary>
    [Table("Count_IDs")]
    public class Count_ID
    {
        [Key]
        public int ID { get; set; }
    }
}
