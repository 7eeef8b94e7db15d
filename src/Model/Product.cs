/*
 * Entity for the Products table with name, barcode, several price fields, dates and a demand
 * limit, each of which raises change notifications through SetWithNotif. Amount is not a field; it
 * is the sum of the stock held in this product's store connectors. The constructor supplies a
 * NotifyCollectionBase and registers an item relation from each connector's Amount to this
 * product's Amount, so bound stock totals can follow changes in the connectors.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace QuateFen.Model
{
    [Table("Products")]
    public class Product : NotifyBase
    {
        private int m_ID;
        private string m_Barcode;
        private string m_Name;
        private string m_Name2;
        private decimal m_Price;
        private decimal m_HalfExport;
        private decimal m_FullExport;
        private decimal m_PriceGomla;
        private decimal m_PriceCash;
        private decimal m_PriceGomlaAgel;
        /// <summary>
        /// Nullable, unlike the other prices, so a missing discount stays distinct from a zero
        /// discount.
        /// </summary>
        private decimal? m_Discount;
        private string m_Marka;
        private string m_Type_QTY;
        private decimal m_qtyinqty;
        private DateTime m_DateAdd;
        private DateTime m_DateEnd;
        private int m_Demandlimit;
        /// <summary>
        /// Backing field for the navigation collection, first set by the constructor.
        /// </summary>
        private ICollection<Store_Product_Connector> m_StoreConnectors;

        public Product()
        {
            var sp = new NotifyCollectionBase<Store_Product_Connector>();
            sp.RegisterItemRelation("Amount", this, "Amount");
            // Assigned through the setter, so the property raises its change notification during
            // construction, before any outside handler can subscribe.
            this.StoreConnectors = sp;
        }

        [Key]
        public int ID { get => m_ID; set => SetWithNotif(ref m_ID, value); }
        public string Barcode { get => m_Barcode; set => SetWithNotif(ref m_Barcode, value); }
        public string Name { get => m_Name; set => SetWithNotif(ref m_Name, value); }
        public string Name2 { get => m_Name2; set => SetWithNotif(ref m_Name2, value); }
        public decimal Price { get => m_Price; set => SetWithNotif(ref m_Price, value); }
        public decimal HalfExport { get => m_HalfExport; set => SetWithNotif(ref m_HalfExport, value); }
        public decimal FullExport { get => m_FullExport; set => SetWithNotif(ref m_FullExport, value); }
        public decimal PriceGomla { get => m_PriceGomla; set => SetWithNotif(ref m_PriceGomla, value); }
        public decimal PriceCash { get => m_PriceCash; set => SetWithNotif(ref m_PriceCash, value); }
        public decimal PriceGomlaAgel { get => m_PriceGomlaAgel; set => SetWithNotif(ref m_PriceGomlaAgel, value); }
        public decimal? Discount { get => m_Discount; set => SetWithNotif(ref m_Discount, value); }
        public string Marka { get => m_Marka; set => SetWithNotif(ref m_Marka, value); }
        public string Type_QTY { get => m_Type_QTY; set => SetWithNotif(ref m_Type_QTY, value); }
        public decimal qtyinqty { get => m_qtyinqty; set => SetWithNotif(ref m_qtyinqty, value); }
        public DateTime DateAdd { get => m_DateAdd; set => SetWithNotif(ref m_DateAdd, value); }
        public DateTime DateEnd { get => m_DateEnd; set => SetWithNotif(ref m_DateEnd, value); }
        public int Demandlimit { get => m_Demandlimit; set => SetWithNotif(ref m_Demandlimit, value); }
        /// <summary>
        /// Computed on each read from every connector. An empty collection gives 0, and two
        /// connectors holding 5 and 7.5 give 12.5.
        /// </summary>
        public decimal Amount => StoreConnectors.Sum(x => x.Amount);


        /// <summary>
        /// متغيرات التنقل
        /// </summary>
        public virtual ICollection<Store_Product_Connector> StoreConnectors { get => m_StoreConnectors; set => SetWithNotif(ref m_StoreConnectors, value); }       
    }
}
