using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using SQLite.CodeFirst;
using QuateFen.Helper;
using System.Data.SQLite;
using System.Data.Entity.Infrastructure;
using QuateFen.Windows;

namespace QuateFen.Model
{
    /// <summary>
    /// An EF6 context over a local SQLite file. One compiled model is shared across the whole
    /// process, and each instance opens its own connection.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class MatrixEntities : DbContext
    {
        /// <summary>
        /// Per-process cache of the compiled model. Built on the first constructor
        /// call of MatrixEntities (which may be on any thread), then reused by every
        /// subsequent context.
        /// </summary>
        static readonly object __inProcessModelLock = new object();
        /// <summary>
        /// Written only while the lock is held and never reset, so once it is set every later
        /// context uses the same model.
        /// </summary>
        static DbCompiledModel __inProcessModel;

        /// <summary>
        /// Builds a fresh SQLiteConnection every time the context is constructed,
        /// giving a dedicated connection per context instance.
        /// </summary>
        private static SQLiteConnection NewConnection()
            => new SQLiteConnection("Data Source=QuateFen.db;");

        /// <summary>
        /// ResolveModel runs before the base constructor, so the model is ready before the first
        /// context is built.
        /// </summary>
        public MatrixEntities()
            : base(NewConnection(), ResolveModel(), contextOwnsConnection: true)
        {
            ApplyPerfPragmas();
        }

        /// <summary>
        /// Ensures EF6 uses the same compiled model across every thread
        /// for the lifetime of the process. Only the first thread to construct a
        /// context builds the model; the rest reuse the in-process cache.
        /// </summary>
        static DbCompiledModel ResolveModel()
        {
            // Fast path without lock — reads are atomic for reference types in CLR
            if (__inProcessModel != null) return __inProcessModel;

            lock (__inProcessModelLock)
            {
                // Second check inside the lock: a thread that waited here must not build the model
                // a second time.
                if (__inProcessModel != null) return __inProcessModel;

                DbCompiledModel chosen;
                // A file that already has a schema tries the cached EDMX first and falls back to a
                // full build if loading returns null.
                if (EfModelCache.DbFileHasSchema())
                {
                    // Warm path: rebuild the DB-matching model from the persisted Edmx.
                    // The file already has the schema, so no schema creation is needed.
                    chosen = EfModelCache.TryLoad() ?? BuildModelForFirstLaunchOfThisBuild();
                }
                else
                {
                    // No schema yet — let SQLite-CodeFirst provision it using
                    // its StatementGenerator.
                    chosen = BuildModelForFirstLaunchOfThisBuild();
                }

                __inProcessModel = chosen;
                return chosen;
            }
        }

        /// <summary>
        /// This overload passes no compiled model, so EF runs OnModelCreating and the initializer
        /// here. That is the only path where the schema can be created.
        /// </summary>
        private MatrixEntities(bool __modelExtractionOnly)
            : base(NewConnection(), contextOwnsConnection: true)
        {
            // First-launch path: still runs the code-first discovery and let SQLite Code-First
            // generate the DB schema via its StatementGenerator.
            try
            {
                // force: false lets the initializer create tables only when the database does not
                // exist yet.
                Database.Initialize(force: false);
            }
            catch (System.Exception)
            {
                throw;
            }
            ApplyPerfPragmas();
        }

        static DbCompiledModel BuildModelForFirstLaunchOfThisBuild()
        {
            // Build a context purely to extract its EDM model.
            using (var discovery = new MatrixEntities(__modelExtractionOnly: true))
            {
                // Touch the metadata workspace so the model is fully built before we
                // serialise the EDMX.
                var _ = ((IObjectContextAdapter)discovery).ObjectContext.MetadataWorkspace;

                // Serialise the model EF actually used → an Edmx the next launch can
                // feed back through EdmxReader to rebuild the same model.
                using (var ms = new System.IO.MemoryStream())
                {
                    // CloseOutput = false keeps the stream open after the writer is disposed, so
                    // ToArray can still read the bytes.
                    using (var writer = System.Xml.XmlWriter.Create(ms, new System.Xml.XmlWriterSettings { CloseOutput = false }))
                    {
                        EdmxWriter.WriteEdmx(discovery, writer);
                    }
                    var bytes = ms.ToArray();
                    // The EDMX is saved for the next launch. Whatever TrySaveEdmxBytes does on
                    // failure, the model is still returned from the same bytes.
                    EfModelCache.TrySaveEdmxBytes(bytes);

                    using (var readIn = new System.IO.MemoryStream(bytes))
                    using (var reader = System.Xml.XmlReader.Create(readIn))
                    {
                        // The model is read back from the EDMX rather than reused from the
                        // discovery context, so first launch and warm launches build the model the
                        // same way.
                        return EdmxReader.Read(reader, null);
                    }
                }
            }
        }

        /// <summary>
        /// Runtime performance tuning applied to every new connection.
        /// </summary>
        void ApplyPerfPragmas()
        {
            try
            {
                var sqliteConn = (SQLiteConnection)Database.Connection;
                if (sqliteConn.State != System.Data.ConnectionState.Open)
                    sqliteConn.Open();

                using (var cmd = sqliteConn.CreateCommand())
                {
                    // cache_size is negative, so it is read as kibibytes; -20000 is about 20 MB.
                    // mmap_size 268435456 is 256 MiB.
                    cmd.CommandText =
                        "PRAGMA journal_mode=WAL;" +      // readers don't block writers
                        "PRAGMA synchronous=NORMAL;" +
                        "PRAGMA cache_size=-20000;" +     // 20 MB page cache per connection
                        "PRAGMA temp_store=MEMORY;" +     // ORDER BY / GROUP BY spill stays off disk
                        "PRAGMA mmap_size=268435456;" +   // 256 MB mmap of the SQLite file
                        "PRAGMA foreign_keys=ON;";        // enforce FK constraints
                    cmd.ExecuteNonQuery();
                }
            }
            catch (System.Exception)
            {
                // PRAGMAs are an optimization, not a requirement — never fail the app over them
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // The initializer needs this modelBuilder to generate the SQLite schema. It runs only
            // where OnModelCreating runs, which is the discovery context.
            Database.SetInitializer(new QuateFenSeededInitializer(modelBuilder));
        }

        /// <summary>
        /// Override DbContext.SaveChanges so we run <c>ChangeTracker.DetectChanges()</c>
        /// exactly once per call, then save with AutoDetect disabled.
        /// </summary>
        public override int SaveChanges()
        {
            bool prev = Configuration.AutoDetectChangesEnabled;
            try
            {
                // Changes are detected once up front, so stamping and saving see the current state
                // without EF scanning again.
                ChangeTracker.DetectChanges();
                Configuration.AutoDetectChangesEnabled = false;
                return SaveChangesCore(stampStock: true);
            }
            finally
            {
                // The previous setting is restored even when the save throws.
                Configuration.AutoDetectChangesEnabled = prev;
            }
        }

        /// <summary>
        /// Save without re-running change detection and without stock stamping.
        /// For very high-throughput batch imports where the caller has already detected state.
        /// </summary>
        public int SaveChangesSkippingDetect()
        {
            bool prev = Configuration.AutoDetectChangesEnabled;
            try
            {
                Configuration.AutoDetectChangesEnabled = false;
                return SaveChangesCore(stampStock: false);
            }
            finally
            {
                Configuration.AutoDetectChangesEnabled = prev;
            }
        }

        int SaveChangesCore(bool stampStock)
        {
            // User attribution for the BillChanges audit rows — stamp EditedBy on any
            // BillChanges entity that's about to be inserted and hasn't already been tagged.
            // Wrapped in try/catch so we never block the save just because audit
            // attribution failed.
            try
            {
                foreach (var __ent in ChangeTracker.Entries<BillChanges>())
                {
                    if (__ent.State == System.Data.Entity.EntityState.Added &&
                        string.IsNullOrEmpty(__ent.Entity.EditedBy))
                    {
                        // This runs only for added rows with no EditedBy yet, so a name the caller
                        // set is kept. If there is no account, EditedBy stays null.
                        __ent.Entity.EditedBy = global::QuateFen.My.Account?.Username;
                    }
                }
            }
            catch (System.Exception) { }

            System.Collections.Generic.List<Product_Log> stampedProductLogs = null;
            if (stampStock)
            {
                // Before persisting, stamp stock balances on entities about to be inserted,
                // so the stamped values go into the same save.
                stampedProductLogs = StockBalanceStamper.Stamp(this);
            }
            try
            {
                return base.SaveChanges();
            }
            catch (System.Exception __ex)
            {
                if (stampStock)
                {
                    // The stamp is reverted only when it was applied, so the tracked entities do
                    // not keep stamped values after a failed save.
                    StockBalanceStamper.Undo(this, stampedProductLogs);
                }
                ErrorLog.Write(__ex, "SaveChanges");
                // The exception is logged and then rethrown as is, so callers still see the
                // failure.
                throw;
            }
        }

        public DbSet<TrackProduct> TrackProducts { get; set; }


        #region Added Section
        public DbSet<WorkerLogs> WorkerLogs  { get; set; }
        public DbSet<TheMenu> Menus { get; set; }
        public DbSet<RelatedItems> RelatedItems { get; set; }

        public DbSet<PartGroup> PartGroups { get; set; }

        public DbSet<FixedAssets> FixedAssetss { get; set; }

        public DbSet<Loan> Loans { get; set; }
        public DbSet<LoanInstallment> LoanInstallments { get; set; }

        public DbSet<BankAccount> bankAccounts { get; set; }

        public DbSet<BankDeposit> bankDeposits { get; set; }
        
        public DbSet<BankPull> bankPulls { get; set; }

        
        public DbSet<Workers> Workerss { get; set; }

        public DbSet<TRWorkers> TRWorkerss { get; set; }

        public DbSet<Discount> Discounts { get; set; }

        public DbSet<Reward> Rewards { get; set; }

        public DbSet<Borrow> Borrows { get; set; }

        public DbSet<SalesRatio> SalesRatios { get; set; }

        public DbSet<RepairRatio> RepairRatios { get; set; }

        public DbSet<WorkerHistory> WorkerHistories { get; set; }

        public DbSet<Controller> controllers { get; set; }

        public DbSet<Absent> Absents { get; set; }
        #endregion



        public DbSet<Accountant> Accountants { get; set; }

        public DbSet<Shift> Shifts { get; set; }

        public DbSet<Product> Products { get; set; }
        public DbSet<Store> Stores { get; set; }

        public DbSet<Store_Product_Connector> Stores_Products { get; set; }

        public DbSet<PeriodicInstallment> PeriodicInstallments { get; set; }

        public DbSet<Config> Configs { get; set; }

        public DbSet<Supplier> Suppliers { get; set; }

        public DbSet<Bill> Bills { get; set; }
        public DbSet<BillChanges> BillChanges { get; set; }

        public DbSet<ImportBill> ImportBills { get; set; }
        public DbSet<WaitingBill> WaitingBills { get; set; }
        public DbSet<WaitingBillItem> WaitingBillItems { get; set; }

        public DbSet<BillItem> BillItems { get; set; }

        public DbSet<ImportBillItem> ImportBillItems { get; set; }

        public DbSet<Customer> Customers { get; set; }

        public DbSet<Expense> Expenses { get; set; }

        public DbSet<Payment> Payments { get; set; }

        public DbSet<PaidMoward> PaidMowards { get; set; }
        public DbSet<Type_Bill> Type_Bills { get; set; }

        public DbSet<Unit> Units { get; set; }

        public DbSet<Recallsales> Recallsaless { get; set; }

        public DbSet<AddRecallM> AddRecallMs { get; set; }

        public DbSet<RasedE> RasedEs { get; set; }

        public DbSet<CashDraw> CashDraws { get; set; }

        public DbSet<MangmetCust> MangmetCusts { get; set; }

        public DbSet<AddRecallMabe3at> AddRecallMabe3ats { get; set; }

        public DbSet<Group> Groups { get; set; }
        public DbSet<GroupPrinter> GroupPrinters { get; set; }

        public DbSet<AddRasedToCashDrawe> AddRasedToCashDrawes { get; set; }
        public DbSet<BillItemKas3ar> BillItemKas3ars { get; set; }

        public DbSet<BillK> BillKs { get; set; }

        public DbSet<PeriodicInstallmentSuplier> PeriodicInstallmentSupliers { get; set; }
        public DbSet<PaymentSuplier> PaymentSupliers { get; set; }
        public DbSet<BillSuplier> BillSupliers { get; set; }
        public DbSet<BillItemSuplier> BillItemSupliers { get; set; }
        public DbSet<WaitingBillItemSuplier> WaitingBillItemSupliers { get; set; }
        public DbSet<WaitingBillSuplier> WaitingBillSupliers { get; set; }
        public DbSet<PeriodicInstallmentPriceD> PeriodicInstallmentPriceDs { get; set; }
        public DbSet<PaymentPriceD> PaymentPriceDs { get; set; }
        public DbSet<BillPriceD> BillPriceDs { get; set; }
        public DbSet<BillItemPriceD> BillItemPriceDs { get; set; }
        public DbSet<WaitingBillItemPriceD> WaitingBillItemPriceDs { get; set; }
        public DbSet<WaitingBillPriceD> WaitingBillPriceDs { get; set; }

        public DbSet<AddRecallMoshtryat> AddRecallMoshtryats { get; set; }

        public DbSet<SalaryMangment> SalaryMangments { get; set; }

        public DbSet<TracerCusmer> TracerCusmers { get; set; }
        public DbSet<TracerCalling> TracerCallings { get; set; }

        public DbSet<DiscountSallary> DiscountSallarys { get; set; }

        public DbSet<DaftarToDay> DaftarToDays { get; set; }
        public DbSet<AccSocialMedia> AccSocialMedias { get; set; }

        public DbSet<MCoupon> MCoupons { get; set; }

        #region Returns
        public DbSet<BillSalesReturns> BillSalesReturnss { get; set; }
        public DbSet<BillItemSalesReturns> BillItemSalesReturnss { get; set; }
        public DbSet<PaymentSalesReturns> PaymentSalesReturnss { get; set; }
        public DbSet<PeriodicInstallmentSalesReturns> PeriodicInstallmentSalesReturnss { get; set; }

        public DbSet<BillSuplierReturns> BillSuplierReturnss { get; set; }
        public DbSet<BillItemSuplierReturnes> BillItemSupplierReturnss { get; set; }
        public DbSet<BillPuReturns> BillPuReturnss { get; set; }
        public DbSet<BillItemPuReturns> BillItemPuReturnss { get; set; }
        public DbSet<PaymentPuReturns> PaymentPuReturnss { get; set; }
        public DbSet<CahsierCustomerData> CahsierCustomerData { get; set; }

        public DbSet<Product_Log> Product_Log { get; set; }

        public DbSet<BillItemReturned> BillItemReturned { get; set; }

        #endregion
        public DbSet<Tables> Tabless { get; set; }

        public DbSet<AccRequestSMoney> AccRequestSMoneys { get; set; }

        public DbSet<Count_ID> Count_IDs { get; set; }

        public DbSet<SavedSoldProduct_B_Sales> SavedSoldProduct_B_Saless { get; set; }

        /// <summary>
        /// Playstation (gaming-center) session ledger rows.
        /// </summary>
        public DbSet<PlayStationSession> PlayStationSessions { get; set; }

        /// <summary>
        /// Audit ledger for WhatsApp campaign sends.
        /// </summary>
        public DbSet<WhatsAppCampaignLog> WhatsAppCampaignLogs { get; set; }

        /// <summary>
        /// File mapping rows.
        /// </summary>
        public DbSet<FileMapping> FileMappings { get; set; }
    }

    /// <summary>
    /// Creates the SQLite schema only when the database file does not exist. Seed adds nothing
    /// beyond the base behaviour.
    /// </summary>
    internal sealed class QuateFenSeededInitializer : SqliteCreateDatabaseIfNotExists<MatrixEntities>
    {
        public QuateFenSeededInitializer(DbModelBuilder modelBuilder)
            : base(modelBuilder)
        {
        }

        protected override void Seed(MatrixEntities context)
        {
            base.Seed(context);
        }
    }
}
