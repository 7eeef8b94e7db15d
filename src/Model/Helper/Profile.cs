/*
 * Plain settings holder for name, contact details, image path, footer, currency, two printer names
 * and an Is8CM flag, with no logic of its own.
 */
namespace QuateFen.Model.Helper
{
    public class Profile
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Phone { get; set; }
        public string ImagePath { get; set; }
        public string PrinterName { get; set; }
        public string PrinterName8CM { get; set; }
        public bool Is8CM { get; set; }
        public string Footer { get; set; }
        public string NameC { get; set; }
        public string Currency { get; set; }
    }
}
