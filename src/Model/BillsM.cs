/*
 * Holds one row of the BillsMs table as a bindable entity. Each property keeps its value in a
 * private backing field and assigns it through SetWithNotif from NotifyBase, passing its own name.
 * No property depends on another, and nothing runs at construction.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    /// <summary>
    /// The Table attribute maps this class to the BillsMs table, and the Key attribute on ID makes
    /// ID the primary key.
    /// </summary>
    [Table("BillsMs")]
    public class BillsM : NotifyBase
    {
        #region Key
        private int m_ID;
        [Key]
        public int ID { get => m_ID; set => this.SetWithNotif(ref m_ID, value, nameof(ID)); }
        #endregion

        #region Specs
        #region Barcode
        private string m_Barcode;
        public string Barcode
        {
            get => m_Barcode;
            set => this.SetWithNotif(ref m_Barcode, value, nameof(Barcode));
        }
        #endregion
        #region Name
        private string m_Name;
        public string Name
        {
            get => m_Name;
            set => this.SetWithNotif(ref m_Name, value, nameof(Name));
        }
        #endregion
        #region Price
        /// <summary>
        /// Price, HalfExport and FullExport are non-nullable decimals, so an instance created in
        /// code starts each of them at 0 rather than without a value.
        /// </summary>
        private decimal m_Price;
        public decimal Price
        {
            get => m_Price;
            set => this.SetWithNotif(ref m_Price, value, nameof(Price));
        }
        #endregion
        #region HalfExport
        private decimal m_HalfExport;
        public decimal HalfExport
        {
            get => m_HalfExport;
            set => this.SetWithNotif(ref m_HalfExport, value, nameof(HalfExport));
        }
        #endregion
        #region FullExport
        private decimal m_FullExport;
        public decimal FullExport
        {
            get => m_FullExport;
            set => this.SetWithNotif(ref m_FullExport, value, nameof(FullExport));
        }
        #endregion
        #region Discount
        /// <summary>
        /// Discount and M2as are decimal? unlike the other amounts, so a null (nothing stored)
        /// stays distinct from an explicit 0 both in code and in the mapped column.
        /// </summary>
        private decimal? m_Discount;
        public decimal? Discount
        {
            get => m_Discount;
            set => this.SetWithNotif(ref m_Discount, value, nameof(Discount));
        }
        #endregion
        #region M2as
        private decimal? m_M2as;
        public decimal? M2as
        {
            get => m_M2as;
            set => this.SetWithNotif(ref m_M2as, value, nameof(M2as));
        }
        #endregion
        #region Color
        private string m_Color;
        public string Color
        {
            get => m_Color;
            set => this.SetWithNotif(ref m_Color, value, nameof(Color));
        }
        #endregion
        #region Marka
        private string m_Marka;
        public string Marka
        {
            get => m_Marka;
            set => this.SetWithNotif(ref m_Marka, value, nameof(Marka));
        }
        #endregion
        #endregion

    }
}
