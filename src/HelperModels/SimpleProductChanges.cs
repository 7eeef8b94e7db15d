/*
 * Carries an ID with an old and a new decimal amount; it holds no logic.
 */
namespace QuateFen.HelperModels
{
    public class SimpleProductChanges
    {
        public int ID { get; set; }
        public decimal OldAmount { get; set; }
        public decimal NewAmount { get; set; }
    }
}
