/*
 * TrackProduct is a plain record of one product's quantities against a Shift and a
 * Store_Product_Connector.
 */
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    public class TrackProduct
    {
        
     
       public int Id { get; set; }
        public int ProId { get; set; }
        public string ProName { get; set; }
        public decimal Amount { get; set; }
        public decimal preAmount { get; set; }
        public decimal AfterAmount { get; set; }
        /// <summary>
        /// preAmount 50 and AfterAmount 42 give 8.
        /// </summary>
        public decimal UsesAmount => preAmount - AfterAmount;
        public Shift Shift { get; set; }
        public Store_Product_Connector Connector { get; set; }
    }
}
