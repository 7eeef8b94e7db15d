/*
 * Plain settings row for the Configs table; unlike the other models it derives from no base class,
 * so its auto-properties raise no change notifications.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace QuateFen.Model
{
    [Table("Configs")]
    public class Config
    {
        /// <summary>
        /// ID has no Key attribute, so Entity Framework's naming convention is what makes it the
        /// key.
        /// </summary>
        public int ID { set; get; }
        public string CompanyName { set; get; }
        public string CompanyTelephone { set; get; }
        public string CompanyAddress { set; get; }
        public string CompanyOwners { set; get; }
        public int TableNum { set; get; }
        public decimal Service { set; get; }
        public decimal VAT { set; get; }
        public decimal ServiceDelivery { set; get; }
        public int Count_PE_Bill { set; get; }
        public int Count_AddWating_Bill { set; get; }
        public int Count_AddWating_Delivery_Bill { set; get; }
        public int Active_Delivery { set; get; }
        public decimal PointTorvirel { set; get; }
        public string TargetResolution { set; get; }


        public string BusinessType { set; get; }
    }
}
