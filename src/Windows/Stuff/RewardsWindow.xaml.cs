/*
 * Records one money entry of a chosen kind against a single worker, then logs it. The constructor
 * stores the worker and a numeric type and sets the title from that type. AddButtonClick parses
 * the amount into the shared Total field and dispatches on the same type to one add method. Each
 * add method builds an entity from the picked date, Total, the reason text and the worker, adds it
 * to My.Entities and writes a WorkerLogs row through InsertToWorkerLogs. An advance also writes a
 * daily ledger row. Total is only valid after a successful parse, so the add methods must run only
 * from the click handler.
 */
using System.Windows;
using QuateFen.Model;
using System;

namespace QuateFen.Windows.Stuff
{
    public partial class RewardsWindow : Window
    {
        /// <summary>
        /// Set only by the TryParse in AddButtonClick and read by every add method as the entry's
        /// amount.
        /// </summary>
        private decimal Total;
        private Workers worker;
        /// <summary>
        /// 1 gives a Reward, 2 a Borrow, 3 a SalesRatio and 4 a RepairRatio; any other value sets
        /// no title and records a Discount.
        /// </summary>
        private byte type;
        public RewardsWindow(Workers worker, byte type)
        {
            

            InitializeComponent();
            this.worker = worker;
            this.type = type;
            if (type == 1)
            {
                Title.Text = QuateFen.Helper.Loc.T("Msg.Staff.AddBonusTitle");
            }
            else if (type == 2)
            {
                Title.Text = QuateFen.Helper.Loc.T("Msg.Staff.AddAdvanceTitle");
            }
            else if (type == 3)
            {
                Title.Text = QuateFen.Helper.Loc.T("Msg.Staff.AddSalesPercentTitle");
            }
            else if (type == 4)
            {
                Title.Text = QuateFen.Helper.Loc.T("Msg.Staff.AddCommissionTitle");
            }
            // The add methods read Date.SelectedDate.Value, so this default supplies the date the
            // user has not changed.
            Date.SelectedDate = DateTime.Now;

        }
        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
            // A failed parse sets Total to 0, shows a message and saves nothing. Parsing uses the
            // current culture, so with a period as the decimal separator "12.5" becomes 12.5.
            if (!decimal.TryParse(Price.Text,out Total))
            {
                MessageBox.Show(QuateFen.Helper.Loc.T("Msg.Staff.InvalidAmount"));
                return;
            }
            if (type == 1)
            {
                addReward();
            }
            else if (type == 2)
            {
                addBorrow();
            }
            else if (type == 3)
            {
                addSalesRatio();
            }
            else if (type == 4)
            {
                addRepairRatio();
            }
            else
            {
                addDiscount();
            }

            // Shown only after the chosen add method returns, so an exception from SaveChanges
            // skips it and leaves the window open.
            MessageBox.Show(QuateFen.Helper.Loc.T("Common.Done"));
            Close();

        }
        private void addReward()
        {

            Reward reward = new Reward
            {
                DateAdd = Date.SelectedDate.Value,
                Amount = Total,
                Description = Reason.Text,
                Worker = worker

            };

            My.Entities.Rewards.Add(reward);
            // InsertToWorkerLogs calls SaveChanges itself, which also commits the pending reward.
            // The SaveChanges below then has nothing left to write.
            InsertToWorkerLogs(worker, "مكافة", "مكافة بقيمة " + Total);
            My.Entities.SaveChanges();
        }
        private void addDiscount()
        {

            Discount reward = new Discount
            {
                DateAdd = Date.SelectedDate.Value,
                Amount = Total,
                Description = Reason.Text,
                Worker = worker

            };

            My.Entities.Discounts.Add(reward);
            InsertToWorkerLogs(worker, "خصم", "خصم بقيمة " + Total);
            My.Entities.SaveChanges();
        }
        private void addBorrow()
        {

            Borrow brw = new Borrow
            {
                DateAdd = Date.SelectedDate.Value,
                Amount = Total,
                Description = Reason.Text,
                Worker = worker
            };
            // The borrow is saved before the ledger row is built, so its store-generated ID is
            // filled in when insertDaftarToDat copies it into Bill_ID.
            My.Entities.Borrows.Add(brw);
            My.Entities.SaveChanges();
            insertDaftarToDat(brw);
            InsertToWorkerLogs(worker, "سلفة", "سلفة بقيمة " + Total);
        }

        private void addSalesRatio()
        {
            SalesRatio ratio = new SalesRatio
            {
                DateAdd = Date.SelectedDate.Value,
                Amount = Total,
                Description = Reason.Text,
                Worker = worker
            };
            
            My.Entities.SalesRatios.Add(ratio);
            InsertToWorkerLogs(worker, "نسبة مبيعات", "نسبة مبيعات بقيمة " + Total);
            My.Entities.SaveChanges();
        }
        private void addRepairRatio()
        {
            RepairRatio ratio = new RepairRatio
            {
                DateAdd = Date.SelectedDate.Value,
                Amount = Total,
                Description = Reason.Text,
                Worker = worker
            };
            My.Entities.RepairRatios.Add(ratio);
            InsertToWorkerLogs(worker, "نسبة عمولة", "نسبة عمولة بقيمة " + Total);
            My.Entities.SaveChanges();
        }
        /// <summary>
        /// Builds a ledger row for an advance, with Amount and Paid both set to the advance and
        /// Profit, TotalDisLE and OldRased set to zero. The worker's name and code come through
        /// b.Worker, and the issuer, shift and store come from My. Time is the current moment, not
        /// the date picked in the window.
        /// </summary>
        private void insertDaftarToDat(Borrow b)
        {
            DateTime date = DateTime.Now;
            DaftarToDay daftarToDay = new DaftarToDay
            {
                Bill_ID = b.ID,
                Type_Sand = "سند مصروفات",
                Amount = b.Amount,
                Paid = b.Amount,
                Profit = 0,
                Description = "سلفة",
                NameX = b.Worker.Name,
                XCode = b.Worker.Code,
                NameMandoub = "",
                TotalDisLE = 0,
                OldRased = 0,
                Time = date,
                Issuer = My.Account,
                Shift = My.CurrentShift,
                NameStore = My.CurrentShift.Name_Store,
                ID_Store = My.Account.ID_Store

            };
            My.Entities.DaftarToDays.Add(daftarToDay);
            My.Entities.SaveChanges();
        }
        /// <summary>
        /// Saves at once, so any other changes still pending in My.Entities are committed with the
        /// log row.
        /// </summary>
        private void InsertToWorkerLogs(Workers worker, string type, string description)
        {
            WorkerLogs log = new WorkerLogs()
            {

                DateAdd = DateTime.Now,
                SanedType = type,
                Description = description,
                WorkerId = worker.ID,
                Name = worker.Name
            };
            My.Entities.WorkerLogs.Add(log);
            My.Entities.SaveChanges();
        }


    }
}
