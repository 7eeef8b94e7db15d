using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    /// <summary>
    /// One row per issued bill number; the table's AUTOINCREMENT key is the counter.
    /// </summary>
    public class Count_ID
    {
        [Key]
        public int ID { get; set; }
    }
}
