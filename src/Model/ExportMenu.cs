/*
 * TheMenu is a notifying menu entry whose BuyPrice is built from its RelatedItems, each of which
 * links a Store_Product_Connector with an Amount. The constructor swaps the initial list for a
 * NotifyCollectionBase and calls RegisterItemRelation, so the items' Amount is paired with the
 * menu's BuyPrice name. ImagePath builds a file path under a ProductsImages folder below the
 * process's current directory. RelatedItems reads Name and Price back through its TheMenu, and
 * reads its own BuyPrice through its Connector.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuateFen.Model
{
    public class TheMenu :NotifyBase
    {
        int m_ID;
        /// <summary>
        /// Computed once per instance from Environment.CurrentDirectory when the object is created,
        /// so a later change of working directory does not move ImagePath for existing objects. The
        /// trailing slash lets ImagePath append a file name directly.
        /// </summary>
        string  DesPath = System.IO.Path.Combine(System.Environment.CurrentDirectory, "ProductsImages/");
        #region Identity
        [System.ComponentModel.DataAnnotations.Key]
        public int ID
        {
            get { return m_ID; }

            set { this.SetWithNotif(ref m_ID, value, "ID"); }

        }

        string m_Barcode; public string Barcode
        {
            get { return m_Barcode; }

            set { this.SetWithNotif(ref m_Barcode, value, "Barcode"); }

        }

        string m_Name; public string Name
        {
            get { return m_Name; }

            set { this.SetWithNotif(ref m_Name, value, "Name"); }

        }

        string m_Name2; public string Name2
        {
            get { return m_Name2; }

            set { this.SetWithNotif(ref m_Name2, value, "Name2"); }

        }

        decimal m_Price; public decimal Price
        {
            get { return m_Price; }

            set { this.SetWithNotif(ref m_Price, value, "Price"); }

        }

        decimal? m_Discount; public decimal? Discount
        {
            get { return m_Discount; }

            set { this.SetWithNotif(ref m_Discount, value, "Discount"); }

        }

        string m_Marka; public string Marka
        {
            get { return m_Marka; }

            set { this.SetWithNotif(ref m_Marka, value, "Marka"); }

        }

        bool deleted; public bool Deleted
        {
            get { return deleted; }

            set { this.SetWithNotif(ref deleted, value, "Deleted"); }

        }



        Group m_SelectedConnectorGroup; public virtual Group SelectedConnectorGroup
        {
            get { return m_SelectedConnectorGroup; }

            set { this.SetWithNotif(ref m_SelectedConnectorGroup, value, "SelectedConnectorGroup"); }

        }


        #endregion Identity
        /// <summary>
        /// Field initializers run before this body, so the List created for relatedItems is
        /// replaced here. Assigning through RelatedItemss sends the swap through SetWithNotif.
        /// </summary>
        public TheMenu()
        {
            var relatedCollection = new NotifyCollectionBase<RelatedItems>();
            relatedCollection.RegisterItemRelation(nameof(RelatedItems.Amount), this, nameof(BuyPrice));
            RelatedItemss = relatedCollection;
        }

        #region Image
        public string ImagePath
        {
            // A null Image falls back to default.jpg in the same folder. An Image of a.png gives
            // that folder followed by a.png.
            get { return Image==null?this.DesPath+"default.jpg": this.DesPath + Image; }
           
        }
        /// <summary>
        /// Plain auto-property, so setting it sends nothing through SetWithNotif for Image or
        /// ImagePath.
        /// </summary>
        public string Image { get; set; }
        #endregion

        #region Related Products
        ICollection<RelatedItems> relatedItems = new List<RelatedItems>(); public ICollection<RelatedItems> RelatedItemss
        {
            get => relatedItems; set => this.SetWithNotif(ref relatedItems, value, "RelatedItemss");
        }
        /// <summary>
        /// Items whose Connector or Product is null are skipped, and a null collection gives 0. An
        /// item with FullExport 5 and Amount 2 plus one with FullExport 3 and Amount 4 give 10 + 12
        /// = 22.
        /// </summary>
        public decimal BuyPrice => RelatedItemss != null ? RelatedItemss.Where(i => i.Connector != null && i.Connector.Product != null).Sum(i => i.Connector.Product.FullExport * i.Amount) : 0;
        #endregion
    }
    public class RelatedItems : NotifyBase
    {
        int m_ID;
        int productId;
        decimal amount;
        System.DateTime m_DateAdd;
        TheMenu theMenu;
        public RelatedItems()
        {

        }

        public int ID
        {
            get => m_ID; set => this.SetWithNotif(ref m_ID, value, "ID");
        }

        public int ProductId
        {
            get => productId; set => this.SetWithNotif(ref productId, value, "ProductId");
        }

        public decimal Amount
        {
            get => amount;
            set => this.SetWithNotif(ref amount, value, "Amount");
        }

        public System.DateTime DateAdd
        {
            get => m_DateAdd;
            set => this.SetWithNotif(ref m_DateAdd, value, "DateAdd");
        }

        /// <summary>
        /// Both properties read through TheMenu, which must be set before either is read.
        /// </summary>
        public string Name => TheMenu.Name;
        public decimal Price => TheMenu.Price;
        /// <summary>
        /// Unlike TheMenu.BuyPrice this filters nothing, so Connector and its Product must both be
        /// set.
        /// </summary>
        public decimal BuyPrice => Connector.Product.FullExport * Amount;

        public virtual TheMenu TheMenu
        {
            get => theMenu; set => this.SetWithNotif(ref theMenu, value, "TheMenu");
        }
        Store_Product_Connector m_SelectedConnector; public virtual Store_Product_Connector Connector
        {
            get => m_SelectedConnector; set => this.SetWithNotif(ref m_SelectedConnector, value, "Connector");
        }
    }
}
