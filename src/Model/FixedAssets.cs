using System;
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    /// <summary>
    /// A fixed asset of the shop with its value and yearly depreciation rate (Nsba).
    /// </summary>
    public class FixedAssets : NotifyBase
    {
        [Key]
        public int ID { get; set; }
        public string NameItems { get; set; }
        public decimal Amount { get; set; }
        public decimal Nsba { get; set; }
        public string Type_Items { get; set; }
        public int Day_S { get; set; }
        public string DescriptionS { get; set; }
        public DateTime DateS { get; set; }
        public DateTime DateAdd { get; set; }
        public string UserAdd { get; set; }
    }
}
