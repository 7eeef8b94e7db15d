/*
 * Four returned-bill line-item classes, each mapped by Table to its own table with ID as its Key,
 * and each storing every property through NotifyBase.SetWithNotif with that property's name. They
 * share one pricing rule: Total is Price times Amount reduced by Discount read as a percentage,
 * and Profit subtracts from Total the FullExport of SelectedConnector.Product for each unit of
 * Amount. Computed properties never pass through SetWithNotif, so each constructor calls
 * RegisterRelation to pair the input names with Total, and Total with Profit. The classes differ
 * in their owning bill type and in extra fields, and only BillItemReturned keeps its own Name,
 * FullExport and QtyinQty.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
   /// <summary>
   /// Line item of a returned Bill, and the only class here that keeps its own FullExport and
   /// QtyinQty, so TotalProfit and TotalQUnit can be worked out without reading the connector.
   /// </summary>
   [System.ComponentModel.DataAnnotations.Schema.Table("BillItemReturned")]
    public class  BillItemReturned: NotifyBase
   
    {
        int m_ID;
        decimal m_Amount;
        string m_Name;
        decimal m_Price;
        decimal m_FullExport;
        decimal m_QtyinQty;
        DateTime m_Time;
        /// <summary>
        /// Null means no discount, because Total reads it as 0 through ?? before dividing by 100.
        /// </summary>
        decimal? m_Discount;
        string m_xElmo3tr; public string xElmo3tr
        {
            get { return m_xElmo3tr; }

            set { this.SetWithNotif(ref m_xElmo3tr, value, "xElmo3tr"); }
        }
        string m_NameMandob; public string NameMandob
        {
            get { return m_NameMandob; }

            set { this.SetWithNotif(ref m_NameMandob, value, "NameMandob"); }
        }
        
        string m_NameStore; public string NameStore
        {
            get { return m_NameStore; }

            set { this.SetWithNotif(ref m_NameStore, value, "NameStore"); }
        }

        int m_ID_Store; public int ID_Store
        {
            get { return m_ID_Store; }
            set { this.SetWithNotif(ref m_ID_Store, value, "ID_Store"); }
        }

        #region Identity

        /// <summary>
        /// Key marks ID as the primary key of the BillItemReturned table.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Key]
         public int ID
        {
            
            get { return m_ID; }

            set { this.SetWithNotif(ref m_ID, value, "ID"); }

        }

        public decimal Amount
        {
            get { return m_Amount; }

            set { this.SetWithNotif(ref m_Amount, value, "Amount"); }

        }

        public string Name
        {
            get { return m_Name; }

            set { this.SetWithNotif(ref m_Name, value, "Name"); }

        }

        public decimal Price
        {
            get { return m_Price; }

            set { this.SetWithNotif(ref m_Price, value, "Price"); }

        }
        /// <summary>
        /// Per-unit cost held on the item itself. TotalProfit reads this value, while Profit reads
        /// the connector product's FullExport instead, so the two results can differ.
        /// </summary>
        public decimal FullExport
        {
            get { return m_FullExport; }

            set { this.SetWithNotif(ref m_FullExport, value, "FullExport"); }

        }
        /// <summary>
        /// Per-unit quantity factor held on the item, which TotalQUnit multiplies by Amount.
        /// </summary>
        public decimal QtyinQty
        {
            get { return m_QtyinQty; }

            set { this.SetWithNotif(ref m_QtyinQty, value, "QtyinQty"); }

        }
        public DateTime Time
        {
            get { return m_Time; }

            set { this.SetWithNotif(ref m_Time, value, "Time"); }

        }
        /// <summary>
        /// Dereferences SelectedConnector and its Product with no null check, so both must be set
        /// before this is read or a NullReferenceException is thrown. With Total 54, product
        /// FullExport 15 and Amount 3 the result is 54 - 45 = 9.
        /// </summary>
        public decimal Profit => Total - this.SelectedConnector.Product.FullExport * Amount;
        /// <summary>
        /// Unit count taken from the connector product's qtyinqty rather than from the item's
        /// QtyinQty. Amount 3 with qtyinqty 12 gives 36, and SelectedConnector and its Product must
        /// be set.
        /// </summary>
        public decimal TotalQqUnit => Amount * this.SelectedConnector.Product.qtyinqty;

    

        /// <summary>
        /// Percentage off the line, so 10 means ten percent and 100 brings Total to zero.
        /// </summary>
        public decimal? Discount
        {
            get { return m_Discount; }

            set { this.SetWithNotif(ref m_Discount, value, "Discount"); }

        }

        #endregion
        /// <summary>
        /// Each call passes a source property name, this object and a computed property name. The
        /// first three calls tie Total to every value its formula reads.
        /// </summary>
        public BillItemReturned()
        {
            this.RegisterRelation(nameof(Price), this, nameof(Total));
            this.RegisterRelation(nameof(Amount), this, nameof(Total));
            this.RegisterRelation(nameof(Discount), this, nameof(Total));
            // Profit has no direct Price, Amount or Discount entries and is paired only with Total
            // here.
            this.RegisterRelation(nameof(Total), this, nameof(Profit));
            // TotalQUnit is paired with both factors it multiplies, Amount and QtyinQty.
            this.RegisterRelation(nameof(this.Amount), this, nameof(TotalQUnit));
            this.RegisterRelation(nameof(this.QtyinQty), this, nameof(TotalQUnit));
        }
        /// <summary>
        /// Decimal arithmetic keeps percentage rates exact. Price 20, Amount 3 and Discount 10 give
        /// 20 * 3 * (1 - 0.1) = 54, and with Discount null the same line gives 60.
        /// </summary>
        public decimal Total => Price * Amount * (1 - ((Discount ??0)/100));
        /// <summary>
        /// QtyinQty 12 and Amount 3 give 36 units.
        /// </summary>
        public decimal TotalQUnit => this.QtyinQty * this.Amount;
        /// <summary>
        /// Same shape as Profit but uses the item's own FullExport, so it needs no connector. Total
        /// 54, FullExport 15 and Amount 3 give 9.
        /// </summary>
        public decimal TotalProfit => (Total - FullExport * Amount);
        /// <summary>
        /// Owning bill. This class belongs to Bill, while the other three point to BillPuReturns,
        /// BillSalesReturns and BillSuplier.
        /// </summary>
        Bill m_OwnerBill; public virtual Bill OwnerBill
        {
            get { return m_OwnerBill; }

            set { this.SetWithNotif(ref m_OwnerBill, value, "OwnerBill"); }

        }
      
        /// <summary>
        /// Link to the stored product, whose Product is read by Profit and TotalQqUnit.
        /// </summary>
        Store_Product_Connector m_SelectedConnector; public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }

            set { this.SetWithNotif(ref m_SelectedConnector, value, "SelectedConnector"); }

        }

    }
    /// <summary>
    /// Returned line item owned by a BillPuReturns. It has the same Total, Profit and relation
    /// setup as BillItemReturned but no per-item name, cost, quantity factor or time.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("BillItemPuReturnss")]
    public class BillItemPuReturns : NotifyBase

    {
        int m_ID;
        decimal m_Amount;
        decimal m_Price;
        decimal? m_Discount;
        string m_xElmo3tr; public string xElmo3tr
        {
            get { return m_xElmo3tr; }

            set { this.SetWithNotif(ref m_xElmo3tr, value, "xElmo3tr"); }
        }
        

        string m_NameStore; public string NameStore
        {
            get { return m_NameStore; }

            set { this.SetWithNotif(ref m_NameStore, value, "NameStore"); }
        }

        int m_ID_Store; public int ID_Store
        {
            get { return m_ID_Store; }

            set { this.SetWithNotif(ref m_ID_Store, value, "ID_Store"); }
        }

        #region Identity

        [System.ComponentModel.DataAnnotations.Key]
        public int ID
        {

            get { return m_ID; }

            set { this.SetWithNotif(ref m_ID, value, "ID"); }

        }

        public decimal Amount
        {
            get { return m_Amount; }

            set { this.SetWithNotif(ref m_Amount, value, "Amount"); }
        }



        public decimal Price
        {
            get { return m_Price; }

            set { this.SetWithNotif(ref m_Price, value, "Price"); }

        }

        /// <summary>
        /// Needs SelectedConnector and its Product to be set, otherwise reading it throws
        /// NullReferenceException.
        /// </summary>
        public decimal Profit => Total - this.SelectedConnector.Product.FullExport * Amount;

        public decimal? Discount
        {
            get { return m_Discount; }

            set { this.SetWithNotif(ref m_Discount, value, "Discount"); }

        }

        #endregion
        public BillItemPuReturns()
        {
            this.RegisterRelation(nameof(Price), this, nameof(Total));
            this.RegisterRelation(nameof(Amount), this, nameof(Total));
            this.RegisterRelation(nameof(Discount), this, nameof(Total));
            this.RegisterRelation(nameof(Total), this, nameof(Profit));
        }
        /// <summary>
        /// Same rule as BillItemReturned.Total, with a null Discount counted as 0.
        /// </summary>
        public decimal Total => Price * Amount * (1 - ((Discount ?? 0) / 100 ));
        BillPuReturns m_OwnerBill; public virtual BillPuReturns OwnerBill
        {
            get { return m_OwnerBill; }

            set { this.SetWithNotif(ref m_OwnerBill, value, "OwnerBill"); }

        }

        Store_Product_Connector m_SelectedConnector; public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }

            set { this.SetWithNotif(ref m_SelectedConnector, value, "SelectedConnector"); }

        }

    }
    /// <summary>
    /// Returned line item owned by a BillSalesReturns. It matches BillItemPuReturns field for field
    /// apart from the owner type and table name.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("BillItemSalesReturnss")]
    public class BillItemSalesReturns : NotifyBase

    {
        int m_ID;
        decimal m_Amount;
        decimal m_Price;
        decimal? m_Discount;
        string m_xElmo3tr; public string xElmo3tr
        {
            get { return m_xElmo3tr; }

            set { this.SetWithNotif(ref m_xElmo3tr, value, "xElmo3tr"); }
        }


        string m_NameStore; public string NameStore
        {
            get { return m_NameStore; }

            set { this.SetWithNotif(ref m_NameStore, value, "NameStore"); }
        }

        int m_ID_Store; public int ID_Store
        {
            get { return m_ID_Store; }

            set { this.SetWithNotif(ref m_ID_Store, value, "ID_Store"); }
        }

        #region Identity

        [System.ComponentModel.DataAnnotations.Key]
        public int ID
        {

            get { return m_ID; }

            set { this.SetWithNotif(ref m_ID, value, "ID"); }

        }

        public decimal Amount
        {
            get { return m_Amount; }

            set { this.SetWithNotif(ref m_Amount, value, "Amount"); }
        }



        public decimal Price
        {
            get { return m_Price; }

            set { this.SetWithNotif(ref m_Price, value, "Price"); }

        }

        /// <summary>
        /// Needs SelectedConnector and its Product to be set, as in the other classes.
        /// </summary>
        public decimal Profit => Total - this.SelectedConnector.Product.FullExport * Amount;

        public decimal? Discount
        {
            get { return m_Discount; }

            set { this.SetWithNotif(ref m_Discount, value, "Discount"); }

        }

        #endregion
        public BillItemSalesReturns()
        {
            this.RegisterRelation(nameof(Price), this, nameof(Total));
            this.RegisterRelation(nameof(Amount), this, nameof(Total));
            this.RegisterRelation(nameof(Discount), this, nameof(Total));
            this.RegisterRelation(nameof(Total), this, nameof(Profit));
        }
        public decimal Total => Price * Amount * (1 - ((Discount ?? 0) / 100));
        BillSalesReturns m_OwnerBill; public virtual BillSalesReturns OwnerBill
        {
            get { return m_OwnerBill; }

            set { this.SetWithNotif(ref m_OwnerBill, value, "OwnerBill"); }

        }

        Store_Product_Connector m_SelectedConnector; public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }

            set { this.SetWithNotif(ref m_SelectedConnector, value, "SelectedConnector"); }

        }

    }
    /// <summary>
    /// Returned line item owned by a BillSuplier, like BillItemPuReturns but with a Time field as
    /// well.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.Table("BillItemSuplierReturnes")]
    public class  BillItemSuplierReturnes: NotifyBase
   
    {
        int m_ID;
        decimal m_Amount;
        decimal m_Price;
        DateTime m_Time;
        decimal? m_Discount;
        string m_xElmo3tr; public string xElmo3tr
        {
            get { return m_xElmo3tr; }

            set { this.SetWithNotif(ref m_xElmo3tr, value, "xElmo3tr"); }
        }


        string m_NameStore; public string NameStore
        {
            get { return m_NameStore; }

            set { this.SetWithNotif(ref m_NameStore, value, "NameStore"); }
        }

        int m_ID_Store; public int ID_Store
        {
            get { return m_ID_Store; }

            set { this.SetWithNotif(ref m_ID_Store, value, "ID_Store"); }
        }

        #region Identity

        [System.ComponentModel.DataAnnotations.Key]
        public int ID
        {

            get { return m_ID; }

            set { this.SetWithNotif(ref m_ID, value, "ID"); }

        }

        public decimal Amount
        {
            get { return m_Amount; }

            set { this.SetWithNotif(ref m_Amount, value, "Amount"); }

        }

       

        public decimal Price
        {
            get { return m_Price; }

            set { this.SetWithNotif(ref m_Price, value, "Price"); }

        }
        public DateTime Time
        {
            get { return m_Time; }

            set { this.SetWithNotif(ref m_Time, value, "Time"); }

        }
        /// <summary>
        /// Cost comes from the connector product and not from any field on this item, since this
        /// class stores no FullExport of its own.
        /// </summary>
        public decimal Profit => Total - this.SelectedConnector.Product.FullExport * Amount;
      

        public decimal? Discount
        {
            get { return m_Discount; }

            set { this.SetWithNotif(ref m_Discount, value, "Discount"); }

        }

        #endregion
        public BillItemSuplierReturnes()
        {
            this.RegisterRelation(nameof(Price), this, nameof(Total));
            this.RegisterRelation(nameof(Amount), this, nameof(Total));
            this.RegisterRelation(nameof(Discount), this, nameof(Total));
            this.RegisterRelation(nameof(Total), this, nameof(Profit));
        }
        public decimal Total => Price * Amount * (1 - ((Discount ?? 0) / 100));
        BillSuplier m_OwnerBill; public virtual BillSuplier OwnerBill
        {
            get { return m_OwnerBill; }

            set { this.SetWithNotif(ref m_OwnerBill, value, "OwnerBill"); }

        }

        Store_Product_Connector m_SelectedConnector; public virtual Store_Product_Connector SelectedConnector
        {
            get { return m_SelectedConnector; }

            set { this.SetWithNotif(ref m_SelectedConnector, value, "SelectedConnector"); }

        }

    }
}
