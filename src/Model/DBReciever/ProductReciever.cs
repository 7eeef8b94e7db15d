/*
 * Plain data carrier with product, store and supplier IDs and an amount; it has no logic or
 * notification.
 */
namespace QuateFen.Model.DBReciever
{
    public class ProductReciever
    {
        public int ID { get; set; }
        public int Product_ID { get; set; }
        public int Store_ID { get; set; }
        public int Supplier_ID { get; set; }
        public decimal Amount { get; set; }
        public string TRIAL152 { get; set; }
    }
}
