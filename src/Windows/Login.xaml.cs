/*
 * Runs the login window: on an empty database it seeds a starting data set, then lists the
 * selectable users and signs one in. A successful login checks the password, switches the process
 * to en-US culture, and sets the signed-in user and open shift on the shared My state. If no open
 * shift matches the rules, it creates one. It then backs up the database and closes the window
 * with a positive DialogResult. Closing the window any other way shuts down the application. The
 * remaining helpers read the CPU ID and a volume serial through WMI to fill three serial fields.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using QuateFen.Helper;
using QuateFen.Model;
using Microsoft.Win32;

namespace QuateFen.Windows;

public partial class Login
{
    /// <summary>
    /// InitDB runs before the user list is bound, so on an empty database the seeded account is
    /// written before the list is built.
    /// </summary>
    public Login()
    {
        InitializeComponent();
        InitDB();
        using (new EfPerf.NoAutoDetect())
        {
            // Shows only accountants already tracked in the context's Local view, sorted by
            // username, and drops any whose TypeU equals the fixed marker string in the filter.
            Usernames.ItemsSource = My.Entities.Accountants.Local.OrderBy(i=>i.Username).Where(x=>x.TypeU!= "تم حذف المستخدم");
        }
        Usernames.DisplayMemberPath = "Username";

        Pass.Focus();
    }

    /// <summary>
    /// Reads the stored CREATE statement for Count_IDs from sqlite_master and rebuilds the table
    /// with an AUTOINCREMENT key if the table is missing or lacks one; every exception is
    /// swallowed, so a failure here never stops seeding.
    /// </summary>
    private void EnsureCountIdsAutoIncrement()
    {
        try
        {
            // فحص هل العمود INT PRIMARY KEY بدون AUTOINCREMENT؟
            string sqlCheck = "SELECT sql FROM sqlite_master WHERE type='table' AND name='Count_IDs';";
            string result =
                My.Entities.Database.SqlQuery<string>(sqlCheck).FirstOrDefault();

            // The result is null when the table does not exist; ToUpper makes the keyword match
            // case-insensitive.
            if (result == null || !result.ToUpper().Contains("AUTOINCREMENT"))
            {
                // Dropping discards any rows, but this path is reached only from InitDB when there
                // are no accountants yet.
                My.Entities.Database.ExecuteSqlCommand(@"DROP TABLE IF EXISTS Count_IDs");

                My.Entities.Database.ExecuteSqlCommand(@"
            CREATE TABLE Count_IDs (
                ID INTEGER PRIMARY KEY AUTOINCREMENT
            );");
            }
        }
        catch
        {
            // في أسوأ الحالات لا يجب إسقاط الجدول نفسه لتجنب مشاكل النظام
        }
    }
    /// <summary>
    /// Seeds only when the Accountants table is empty, so it runs once per new database and never
    /// touches existing data.
    /// </summary>
    private void InitDB()
    {
        if (!My.Entities.Accountants.Any())
        {
            // The first account is granted every value of PermissionFields, with IsAllowed set to
            // true for each one.
            var permissions = Enum.GetValues(typeof(PermissionFields))
                .Cast<PermissionFields>()
                .ToList();
            EnsureCountIdsAutoIncrement();
            var accountant = new Accountant
            {
                Username = "مدير",
                Password = "1",
                ID_Store = 1,
                Name_Store = "الفرع الرئيسي",
                TypeU = "مدير"
            };
            My.Entities.Accountants.Add(accountant);
            foreach (var field in permissions)
            {
                accountant.Permissions.Add(new PermissionEntity
                {
                    Field = field,
                    User = accountant,
                    IsAllowed = true 
                });
            }


            // Lookup rows get fixed IDs, for example bill types 1 and 2 and customer 1, because
            // the IDs are set explicitly rather than generated.
            My.Entities.Type_Bills.Add(new Type_Bill { ID = 1, Type_bill = "نقدي" });
            My.Entities.Type_Bills.Add(new Type_Bill { ID = 2, Type_bill = "اجل" });

            My.Entities.Count_IDs.Add(new Count_ID { ID = 1 });
            My.Entities.Units.Add(new Unit { ID = 1, Type_Unit = "كيلو", Type_Sales = "الوحدة" });
            My.Entities.Units.Add(new Unit { ID = 2, Type_Unit = "قطعة", Type_Sales = "الوحدة" });
            My.Entities.Stores.Add(new Store { ID = 2, Name = "مخزن المنتجات" });
            My.Entities.Groups.Add(new Group { ID = 1, Type_Group = "المنتجات" });


            My.Entities.Customers.Add(new Customer { ID = 1, Name = "عميل نقدي", Numper_Phone = "0", CodeCust = "0", Company = "0",InitialWallet = 0});

            My.Entities.Suppliers.Add(new Supplier { ID = 1, Name = "بدون اسم", Numper_Phone = "0",CodeSup = "0", Company = "0" , InitialWallet = 0});

            // Fifty tables are created, each with Status 1 and Color Green, but only if no table
            // rows exist yet.
            if (!My.Entities.Tabless.Any())
            {
                for (int i = 0; i < 50; i++)
                {
                    My.Entities.Tabless.Add(new Tables { Status = 1, Color = "Green" });
                }
            }


            // One SaveChanges writes the whole seed set together, so an exception here leaves none
            // of the staged rows saved.
            My.Entities.SaveChanges();
        }

    }

    private void ButtonBase_OnClick(object sender, RoutedEventArgs e)
    {

        // SelectedValue is null when nothing is selected, and the cast also gives null for any
        // non-Accountant item.
        var acc = Usernames.SelectedValue as Accountant;

        // Checks run in order: a selected user, then the password through PasswordHasher, and only
        // then the session setup.
        if (acc == null)
        {
            MessageBox.Show(Loc.T("Msg.Users.SelectUsername"));
        }
        else if (!PasswordHasher.VerifyOrLegacyPlaintext(Pass.Password, acc.Password))
        {
            MessageBox.Show(Loc.T("Msg.Login.WrongPassword"));
        }
        else
        {
            // Sets en-US as the default culture for new threads and for the current thread, so
            // number and date formatting is the same across the whole app.
            var ci = new CultureInfo("en-US");
            ci.NumberFormat = new CultureInfo("en-US").NumberFormat;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentUICulture = ci;
            Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.DefaultThreadCurrentUICulture;

            bool exists;
            ObservableCollection<Shift> localShifts;
            using (new EfPerf.NoAutoDetect())
            {
                // If a product with ID 10000 is among the tracked products, login stops with a
                // contact-support message and no session state is set.
                exists = My.Entities.Products.Local.Any(x => x.ID == 10000);
            }
            if (exists)
            {
                MessageBox.Show(Loc.T("Msg.AddItem.ContactSupport"));
                return;
            }
            My.UserName = acc.Username;
            My.Account  = acc;
            // Loading the Shifts fills the Local collection, so localShifts below contains every
            // shift, including closed ones.
            My.Entities.Shifts.Load();
            My.Entities.Stores.Load();

            using (new EfPerf.NoAutoDetect())
            {
                localShifts = My.Entities.Shifts.Local;
            }
            // With showShift on, the user gets their own latest open shift; otherwise they get the
            // latest open shift of any user.
            if (Variables.showShift)
            {
                My.CurrentShift = acc.Shifts.Where(x=>x.Accountant.Username == acc.Username && x.EndTime == null).OrderByDescending(x => x.StartTime).FirstOrDefault();

            }
            else
            {
                My.CurrentShift = My.Entities.Shifts.Where(x=> x.EndTime == null).OrderByDescending(x => x.StartTime).FirstOrDefault();
            }

            // A user whose TypeU equals the manager marker always takes the latest open shift of
            // any user, overriding the choice above.
            if (My.Account.TypeU == "مدير")
            {
                My.CurrentShift = My.Entities.Shifts.Where(x => x.EndTime == null).OrderByDescending(x => x.StartTime).FirstOrDefault();
            }
            // A user left without an open shift by the rules above gets a new one, every total at
            // zero; the drawer starts at what the last closed shift left in it (0 on a new database).
            if (My.CurrentShift == null)
            {
                // The latest closed shift is picked by EndTime, not StartTime, so the most
                // recently closed drawer balance carries over.
                var lastClosed = localShifts.Where(x => x.EndTime != null).OrderByDescending(x => x.EndTime).FirstOrDefault();
                My.CurrentShift = My.Entities.Shifts.Add(new Shift
                {
                    StartTime = DateTime.Now,
                    EndTime = null,
                    Name_Store = My.Account.Name_Store,
                    ID_Store = My.Account.ID_Store,
                    StartRasedCashDrawer = lastClosed != null ? lastClosed.EndRasedCashDrawer : 0.0m,
                    EndRasedCashDrawer = 0.0m,
                    TotalSales = 0.0m,
                    TotalPu = 0.0m,
                    TotalRecallSales = 0.0m,
                    TotalRecallPu = 0.0m,
                    TotalExpenses = 0.0m,
                    TotalConvertRasedToCas = 0.0m,
                    Accountant = My.Account
                });

                My.Entities.SaveChanges();
            }

            My.Account.LastLogin = DateTime.Now;
            // A true DialogResult tells OnClosed not to shut the application down.
            DialogResult = true;
            BackUps.BackupDB("QuateFen.db");


            Close();
        }
    }

    protected override void OnClosed(EventArgs e)
    {

        // Without a successful login, for example when the user closes the window, the whole
        // application exits.
        if (DialogResult != true)
        {
            Application.Current.Shutdown();
        }
        base.OnClosed(e);
    }


    /// <summary>
    /// Expects a bare drive letter such as C, which it turns into the WMI device ID C: and from
    /// which it reads VolumeSerialNumber.
    /// </summary>
    private string getVolumeSeriall(string drive)
    {
        // create manangememnt combject using the following query
        ManagementObject managementObject = new ManagementObject(string.Concat("win32_logicaldisk.deviceid=\"", drive, ":\""));
        // object require get command tor getiub the properties
        managementObject.Get();
        string value = managementObject["VolumeSerialNumber"].ToString();
        managementObject.Dispose();
        return value;
    }

    string getCPUIDD()
    {
        string cpuID = "";
        {
            // Only the first processor instance is read; if there are none, the method returns an
            // empty string.
            ManagementClass managementObjectSearcher = new ManagementClass("win32_processor");

            foreach (ManagementObject managementObject in managementObjectSearcher.GetInstances())
            {
                if (cpuID == "")
                {
                    // get only the fiest proccces id
                    cpuID = managementObject.Properties["processorID"].Value.ToString();
                    break;
                }
            }
        }

        return cpuID;
    }


    private string getUniqueIDC(string drive)
    {
        // An empty argument takes the first ready drive, whose root directory reads like C:\ and
        // is trimmed below.
        if (drive == string.Empty)
        {
            //loop throw all the aviable divrce to get the letter of the divier
            foreach (DriveInfo driveInfo in DriveInfo.GetDrives())
            {
                if (driveInfo.IsReady)
                {
                    //return the home divere letter
                    drive = driveInfo.RootDirectory.ToString();
                    break;
                }
            }
        }
        //clean the drive letter
        if (drive.EndsWith(":\\"))
        {
            // Removes the trailing two characters, so C:\ becomes C, the form getVolumeSeriall
            // needs.
            drive = drive.Substring(0, drive.Length - 2);
        }

        //return cpu and partion infotamtion
        string volumeSerial = getVolumeSeriall(drive);
        // The result joins the CPU ID from index 13 to its end, its characters 1–4, the volume
        // serial, then its characters 4–7; for a 16-character ID ABCDEFGHIJKLMNOP and serial S
        // this gives NOPBCDESEFGH, and an ID shorter than 13 characters throws.
        string cpuID = getCPUIDD();

        //return the new indtofacror sentate
        return cpuID.Substring(13) + cpuID.Substring(1, 4) + volumeSerial + cpuID.Substring(4, 4);
    }

    void btnSerial()
    {
        // Fields are filled in order, so an exception stops at the first failing call and leaves
        // the later fields unchanged; the empty catch hides it.
        try
        {
            serialProcess.Text = getUniqueIDC("C");



            string cpuID = getCPUIDD();
            Serial2.Text = cpuID;




            Serial3.Text = getVolumeSeriall("C");
        }
        catch
        {
        }
    }

    private void btnSerial_Click(object sender, RoutedEventArgs e)
    {
        btnSerial();

    }


    private void Pass_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == Key.Return || e.Key == System.Windows.Input.Key.Return)
        {
            e.Handled = true;
            // Enter reuses the login handler, which ignores its sender and event arguments, so
            // passing null is harmless.
            ButtonBase_OnClick(null, null);
        }
    }

    private void btn_getSerial(object sender, RoutedEventArgs e)
    {
    }

    private void btn_Update(object sender, RoutedEventArgs e)
    {
    }
}
