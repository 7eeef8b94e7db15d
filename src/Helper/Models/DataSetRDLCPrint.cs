/*
 * Pairs a data-set name string with an untyped data object.
 */
namespace QuateFen.Helper.Models
{
    public class DataSetRDLCPrint
    {
        public string DSName { get; set; }
        public object Data { get; set; }
    }
}
