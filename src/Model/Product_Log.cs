/*
 * Entity row for the Product_Log table capturing a product's name, barcode, type, prices, quantity
 * and brand at one moment. It links to the source Product, the Store and the Shift, and records
 * the issuer's username as text. Besides stored columns it derives Total and LineCost from Price
 * and QTY, and BalanceChangeText from the optional before and after balances. IsMenu,
 * BalanceBefore and BalanceAfter are auto-properties and bypass SetWithNotif.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace QuateFen.Model
{
    [Table("Product_Log")]
    public class Product_Log : NotifyBase
    {
        public Product_Log() { }

        private int m_ID;
        [Key] 
        public int ID { get => m_ID; set => SetWithNotif<int>(ref m_ID,value); }

        /// <summary>
        /// ProID sits beside the Product navigation with no [ForeignKey] attribute linking the two.
        /// </summary>
        private int m_ProID;
        /// <summary>مفتاح الصنف الأصلي.</summary>
        public int ProID { get => m_ProID; set => SetWithNotif<int>(ref m_ProID,value); }

        private string m_Name;
        /// <summary>اسم الصنف.</summary>
        public string Name { get => m_Name; set => SetWithNotif<string>(ref m_Name,value); }

        private string m_Barcode;
        /// <summary>باركود الصنف.</summary>
        public string Barcode { get => m_Barcode; set => SetWithNotif<string>(ref m_Barcode,value); }

        private string m_SanedType;
        /// <summary>نوع المنتج.</summary>
        public string SanedType { get => m_SanedType; set => SetWithNotif<string>(ref m_SanedType,value); }

        private decimal m_Price;
        /// <summary>سعر الصنف.</summary>
        public decimal Price { get => m_Price; set => SetWithNotif<decimal>(ref m_Price,value); }

        private decimal m_PriceCash;
        /// <summary>سعر الفاتورة.</summary>
        public decimal PriceCash { get => m_PriceCash; set => SetWithNotif<decimal>(ref m_PriceCash,value); }

        private decimal m_QTY;
        /// <summary>الكمية.</summary>
        public decimal QTY { get => m_QTY; set => SetWithNotif<decimal>(ref m_QTY, value); }

        private string m_Marka;
        /// <summary>الماركة.</summary>
        public string Marka { get => m_Marka; set => SetWithNotif<string>(ref m_Marka,value); }

        private DateTime m_DateAdd;
        /// <summary>تاريخ الإضافة.</summary>
        public DateTime DateAdd { get => m_DateAdd; set => SetWithNotif<DateTime>(ref m_DateAdd,value); }

        private Product m_Product;
        /// <summary>الرابط إلى الصنف الأصلي.</summary>
        public virtual Product Product { get => m_Product; set => SetWithNotif<Product>(ref m_Product,value); }

        private Store m_Store;
        /// <summary>الرابط إلى مكان التخزين.</summary>
        public virtual Store Store { get => m_Store; set => SetWithNotif<Store>(ref m_Store,value); }
        
        //جديد
        /// <summary>الإجمالي = السعر × الكمية</summary>
        public decimal Total => (Price * QTY);
        
        /// <summary>إجمالي التكلفة (سطر واحد)</summary>
        public decimal LineCost
        {
            // Chooses between a per-unit price times quantity and a flat price, depending on
            // IsMenu and SanedType.
            get
            {
                // Only a non-menu row whose SanedType equals the literal type string is costed at
                // Price once. For example, Price 5 and QTY 3 cost 15 normally but 5 for that type.
                // A null SanedType counts as different and takes the multiplied branch.
                if (this.IsMenu || SanedType != "توالف")
                    return this.Price * QTY;
                return this.Price;
            }
        }
        /// <summary>يشير إلى أن هذا السجل يمثل صنفاً من قائمة (Menu)</summary>
        public bool IsMenu { get; set; }
        /// <summary>
        /// Nullable so a row can lack either balance; BalanceChangeText then shows a dash.
        /// </summary>
        public decimal? BalanceBefore { get; set; }
        public decimal? BalanceAfter { get; set; }
        /// <summary>
        /// [NotMapped] keeps this display text out of the database.
        /// </summary>
        [NotMapped]
        public string BalanceChangeText {
            get {
                // Both balances are needed; with either one missing no difference is computed.
                if (BalanceBefore == null || BalanceAfter == null)
                    return "—";
                decimal diff = BalanceAfter.Value - BalanceBefore.Value;
                // Formats the magnitude with up to five decimals and no trailing zeros,
                // culture-independent. A difference of −2.50 becomes 2.5, and anything under
                // 0.000005 in size rounds to 0 yet keeps its sign prefix.
                string abs = Math.Abs(diff).ToString("0.#####",
                    System.Globalization.CultureInfo.InvariantCulture);
                // The U+200E left-to-right mark keeps the sign in front in right-to-left text; the
                // negative branch uses the U+2212 minus sign, not a hyphen.
                if (diff > 0)
                    return "\u200E+" + abs;
                if (diff < 0)
                    return "\u200E−" + abs;
                return "0";
            }
        }
               private Shift m_Shift;
        public virtual Shift Shift { get => m_Shift; set => SetWithNotif<Shift>(ref m_Shift,value); }

        /// <summary>
        /// The issuer is kept as a username string, not an Accountant navigation as in the other
        /// models here.
        /// </summary>
        private string m_Issuer_Username;
        public string Issuer_Username { get => m_Issuer_Username;
            set => SetWithNotif<string>(ref m_Issuer_Username,value); }  
        
        private string m_Description;
        /// <summary>وصف السعر.</summary>
        public string Description { get => m_Description; set => SetWithNotif<string>(ref m_Description,value); }
    }
}
