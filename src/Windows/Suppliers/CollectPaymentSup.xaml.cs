/*
 * Displays the non-deleted suppliers held in My.Entities.Suppliers.Local in a grid, filtered by
 * search text and a pair of id/name radio buttons. Payment buttons open an amount dialog, change
 * the selected supplier's CurrentWallet, add a DaftarToDay ledger row and save, undoing both in
 * memory if the save fails. After each successful change the suppliers are reloaded and
 * MyDebtorsCollection is refreshed so the grid shows current balances. Other handlers print
 * receipts and balance reports through RDLC files, allow inline grid edits with duplicate checks,
 * apply permission-based button enabling and soft-delete suppliers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using Microsoft.Reporting.WinForms;
using QuateFen;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Model.Helper;
using QuateFen.Reports;
using MaterialDesignThemes.Wpf;
using Methods = QuateFen.Methods;

namespace QuateFen.Windows.Suppliers;

public partial class CollectPaymentSup : Page
{
	/// <summary>
	/// Backing field for the search text; null or empty means no text filtering.
	/// </summary>
	private string _DebtorsFilterString;

	/// <summary>
	/// View over the non-deleted suppliers that the grid shows; Debtors_Filter decides which rows
	/// it yields.
	/// </summary>
	public ICollectionView MyDebtorsCollection { get; set; }

	public string DebtorsFilterString
	{
		get
		{
			return _DebtorsFilterString;
		}
		set
		{
			// The value is stored before the refresh so the filter reads the new text.
			_DebtorsFilterString = value;
			FilterCollection(MyDebtorsCollection);
		}
	}

	public CollectPaymentSup()
	{
		InitializeComponent();
		// Bindings on the page resolve against the page's own properties, such as
		// DebtorsFilterString.
		base.DataContext = this;
		MyDebtorsCollection = CollectionViewSource.GetDefaultView(My.Entities.Suppliers.Local.Where((QuateFen.Model.Supplier i) => !i.Deleted));
		MyDebtorsCollection.Filter = Debtors_Filter;
		_Debtors.ItemsSource = MyDebtorsCollection;
	}

	private void FilterCollection(ICollectionView collection)
	{
		if (collection != null)
		{
			collection.Refresh();
		}
	}

	/// <summary>
	/// Filter predicate for MyDebtorsCollection: objects that are not suppliers are hidden, and
	/// every supplier is shown while the search text is null or empty.
	/// </summary>
	public bool Debtors_Filter(object obj)
	{
		if (obj is QuateFen.Model.Supplier supplier)
		{
			string debtorsFilterString = DebtorsFilterString;
			if (debtorsFilterString != null && !string.IsNullOrEmpty(debtorsFilterString))
			{
				// With the id option checked, only CodeSup is matched, without trimming or case
				// folding.
				RadioButton radioButton = Byid;
				if (radioButton != null && radioButton.IsChecked == true)
				{
					return supplier.CodeSup.ToString().Contains(DebtorsFilterString);
				}
				// Name search matches across name, phone, company, code and ID, ignoring case and
				// outer spaces. Example: the text " ali " matches a supplier named "Ali Hassan"
				// because "ali hassan ..." contains "ali".
				if (supplier.Name != null)
				{
					return $"{supplier.Name} {supplier.Numper_Phone} {supplier.Company} {supplier.CodeSup} {supplier.ID}".ToLower().Contains(DebtorsFilterString.Trim().ToLower());
				}
			}
			// Also reached when Name is null, so such suppliers stay visible whatever the text.
			return true;
		}
		return false;
	}

	private void Btn_Perview_ST_AddStores_Click(object sender, RoutedEventArgs e)
	{
		ST_AllItems.Visibility = Visibility.Hidden;
	}

	private void btn_Perv_All_Store_Click(object sender, RoutedEventArgs e)
	{
		ST_AllItems.Visibility = Visibility.Visible;
	}

	private void MakePayment(decimal amount, QuateFen.Model.Supplier c, out decimal rem)
	{
		rem = amount;
		if (amount == 0m)
		{
			return;
		}
		if (c.Bills != null && c.Bills.Count((BillSuplier q) => q.RemainingPrice > 0m) != 0)
		{
			foreach (BillSuplier i in from x in c.Bills.Where((BillSuplier q) => q.RemainingPrice > 0m)
				orderby x.Time
				select x)
			{
				QuateFen.Model.PaymentSuplier item;
				if (rem != 0m)
				{
					item = new QuateFen.Model.PaymentSuplier
					{
						Amount = Math.Min(rem, i.RemainingPrice),
						Shift = My.CurrentShift,
						PaidPill = i,
						Time = DateTime.Now
					};
					rem -= Math.Min(rem, i.RemainingPrice);
					My.Entities.PaymentSupliers.Add(item);
				}
				if (rem == 0m)
				{
					My.Entities.SaveChanges();
					MyDebtorsCollection.Refresh();
					return;
				}
			}
		}
		My.Entities.SaveChanges();
		MyDebtorsCollection.Refresh();
	}

	private void GetPayment(decimal amount, QuateFen.Model.Supplier c, out decimal rem)
	{
		rem = amount;
		if (amount == 0m)
		{
			return;
		}
		if (c.Bills != null && c.Bills.Count((BillSuplier q) => q.RemainingPrice < 0m) != 0)
		{
			foreach (BillSuplier i in from x in c.Bills.Where((BillSuplier q) => q.RemainingPrice < 0m)
				orderby x.Time
				select x)
			{
				if (rem != 0m)
				{
					decimal a = Math.Max(rem, i.RemainingPrice);
					QuateFen.Model.PaymentSuplier item = new QuateFen.Model.PaymentSuplier
					{
						Amount = 0m - a,
						Shift = My.CurrentShift,
						PaidPill = i,
						Time = DateTime.Now
					};
					rem += a;
					My.Entities.PaymentSupliers.Add(item);
				}
				if (rem == 0m)
				{
					return;
				}
			}
		}
		My.Entities.SaveChanges();
		MyDebtorsCollection.Refresh();
	}

	/// <summary>
	/// Pays an amount to the selected supplier; requires the permission, a selection and a
	/// confirmed dialog, in that order.
	/// </summary>
	private void MakePaySupplierPaymentButton_Click(object sender, RoutedEventArgs e)
	{
		if (!PayoutGuard.RequirePermission(PermissionGate.Fields.Perm_MSup, this))
		{
			return;
		}
		if (!(_Debtors.SelectedItem is QuateFen.Model.Supplier sup))
		{
			return;
		}
		// Captured before the wallet changes, so the receipt can show the balance text from before
		// the payment.
		string currentWalletRep = sup.CurrentWalletRep;
		AmountEntryWindow amountEntryWindow = new AmountEntryWindow(null, sup);
		amountEntryWindow.ShowDialog();
		if (!amountEntryWindow.saved)
		{
			return;
		}
		decimal amount = amountEntryWindow.Amount;
		// The amount must be positive and pass the balance check against sup.ToStore; otherwise
		// nothing changes.
		if (PayoutGuard.RequirePositiveAmount(amount, this) && PayoutGuard.RequireWithinBalance(amount, sup.ToStore, sup.Name, this))
		{
			// The previous wallet value is kept so a failed save can restore it.
			decimal currentWallet = sup.CurrentWallet;
			// Paying the supplier raises CurrentWallet. Example: a wallet of -500 with a payment
			// of 200 becomes -300.
			sup.CurrentWallet += amount;
			DaftarToDay daftarToDay = new DaftarToDay
			{
				Type_Sand = "تسديد دفعة للمورد",
				Bill_ID = 0,
				Amount = amountEntryWindow.Amount,
				Paid = amountEntryWindow.Amount,
				NameX = sup.Name,
				XCode = sup.CodeSup,
				Description = "دفعات",
				Time = DateTime.Now,
				Issuer = My.Account,
				Shift = My.CurrentShift,
				NameStore = My.CurrentShift.Name_Store,
				ID_Store = My.Account.ID_Store
			};
			My.Entities.DaftarToDays.Add(daftarToDay);
			// On failure the wallet is restored, and the ledger row is detached and removed from
			// Local so a later SaveChanges does not write it.
			if (!My.Entities.TrySaveChangesWithMessageBox("تسديد دفعة للمورد"))
			{
				sup.CurrentWallet = currentWallet;
				My.Entities.Entry(daftarToDay).State = EntityState.Detached;
				My.Entities.DaftarToDays.Local.Remove(daftarToDay);
				MyDebtorsCollection.Refresh();
			}
			else
			{
				// Reloading pulls the saved supplier rows back from the database before the grid
				// refreshes.
				My.Entities.Suppliers.Load();
				MyDebtorsCollection.Refresh();
				_Debtors.ItemsSource = MyDebtorsCollection;
				// The receipt is printed only after a successful save, on A4 or the small layout
				// depending on the dialog's A4 option.
				if (amountEntryWindow.printing)
				{
					Print(currentWalletRep, sup, amount, amountEntryWindow.A4.IsChecked.Value);
				}
			}
		}
	}

	/// <summary>
	/// Collects an amount from the selected supplier, with the same steps and rollback as the
	/// payment handler.
	/// </summary>
	private void GetPaySupplierPaymentButton_Click(object sender, RoutedEventArgs e)
	{
		if (!PayoutGuard.RequirePermission(PermissionGate.Fields.Perm_MSup, this))
		{
			return;
		}
		if (!(_Debtors.SelectedItem is QuateFen.Model.Supplier sup))
		{
			return;
		}
		string currentWalletRep = sup.CurrentWalletRep;
		AmountEntryWindow amountEntryWindow = new AmountEntryWindow(null, sup);
		amountEntryWindow.ShowDialog();
		if (!amountEntryWindow.saved)
		{
			return;
		}
		decimal amount = amountEntryWindow.Amount;
		// Only a positive amount is required here; there is no balance check.
		if (PayoutGuard.RequirePositiveAmount(amount, this))
		{
			decimal currentWallet = sup.CurrentWallet;
			// Collecting lowers CurrentWallet, the opposite direction to the payment handler.
			sup.CurrentWallet -= amount;
			DaftarToDay daftarToDay = new DaftarToDay
			{
				Type_Sand = "تحصيل دفعة من المورد",
				Bill_ID = 0,
				Amount = amountEntryWindow.Amount,
				Paid = amountEntryWindow.Amount,
				NameX = sup.Name,
				XCode = sup.CodeSup,
				Description = "دفعات",
				Time = DateTime.Now,
				Issuer = My.Account,
				Shift = My.CurrentShift,
				NameStore = My.CurrentShift.Name_Store,
				ID_Store = My.Account.ID_Store
			};
			My.Entities.DaftarToDays.Add(daftarToDay);
			if (!My.Entities.TrySaveChangesWithMessageBox("تحصيل دفعة من المورد"))
			{
				sup.CurrentWallet = currentWallet;
				My.Entities.Entry(daftarToDay).State = EntityState.Detached;
				My.Entities.DaftarToDays.Local.Remove(daftarToDay);
				MyDebtorsCollection.Refresh();
			}
			else
			{
				My.Entities.Suppliers.Load();
				MyDebtorsCollection.Refresh();
				_Debtors.ItemsSource = MyDebtorsCollection;
				if (amountEntryWindow.printing)
				{
					Print(currentWalletRep, sup, amount, amountEntryWindow.A4.IsChecked.Value);
				}
			}
		}
	}

	/// <summary>
	/// Prints a single payment receipt; stops with an error message when no profile has been set
	/// up.
	/// </summary>
	private void Print(string preWallet, QuateFen.Model.Supplier sup, decimal paid, bool A4)
	{
		QuateFen.Model.Helper.Profile profile = ProfileManagment.Load_My();
		if (profile == null)
		{
			System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			return;
		}
		// The values are passed under the parameter names the report expects: Code carries the
		// wallet text captured before the change, Cmp_City the text after it, and To_Address the
		// current username.
		ReportParameter[] parameters = new ReportParameter[9]
		{
			new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
			new ReportParameter("TaxNum", sup.ID.ToString()),
			new ReportParameter("Date", DateTime.Now.ToString()),
			new ReportParameter("To_Name", sup.Name.ToString()),
			new ReportParameter("To_Address", My.Account.Username.ToString()),
			new ReportParameter("To_Phone", sup.Numper_Phone.ToString()),
			new ReportParameter("Code", preWallet),
			new ReportParameter("Paid", paid.ToString()),
			new ReportParameter("Cmp_City", sup.CurrentWalletRep.ToString())
		};
		// The receipt takes all of its data from parameters, so the "Sales" data source is an
		// empty bill list.
		new RDCLDirectPrint(A4 ? "PaymentA4.rdlc" : "Payment.rdlc", "Sales", new List<Bill>(), parameters).Print();
	}

	/// <summary>
	/// Rejects any typed text containing a non-digit, so "5" is accepted while "5." or "-" is
	/// refused.
	/// </summary>
	private void NumberValidationTextBox(object sender, TextCompositionEventArgs e)
	{
		e.Handled = new Regex("[^0-9]+").IsMatch(e.Text);
	}

	/// <summary>
	/// Keeps the two search-mode radio buttons mutually exclusive. The null checks cover Checked
	/// firing while the XAML is still loading, before the other button's field is set.
	/// </summary>
	private void Checked(object sender, RoutedEventArgs e)
	{
		if (sender is RadioButton radioButton)
		{
			if (radioButton.Name == "Byname")
			{
				if (Byid != null)
				{
					Byid.IsChecked = false;
				}
			}
			else if (Byname != null)
			{
				Byname.IsChecked = false;
			}
			// Filtering again is only needed when there is search text, because empty text already
			// shows every supplier.
			if (!string.IsNullOrEmpty(DebtorsFilterString))
			{
				FilterCollection(MyDebtorsCollection);
			}
		}
	}

	private void Sample1_DialogHost_OnDialogClosing(object sender, DialogClosingEventArgs eventArgs)
	{
	}

	/// <summary>
	/// Acts as a toggle: the first click unlocks the grid for editing, and the next click asks for
	/// confirmation and saves.
	/// </summary>
	private void EditAndSave(object sender, RoutedEventArgs e)
	{
		if (_Debtors.IsReadOnly)
		{
			_Debtors.IsReadOnly = false;
			return;
		}
		if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
		{
			// Only rows currently in the grid (after filtering) are marked Modified, so every
			// column of those rows is written.
			for (int i = 0; i < _Debtors.Items.Count; i++)
			{
				My.Entities.Entry(_Debtors.Items[i]).State = EntityState.Modified;
			}
			My.Entities.SaveChanges();
		}
		// The grid is locked again whether or not the save was confirmed; edited values stay on
		// the in-memory objects.
		_Debtors.IsReadOnly = true;
	}

	/// <summary>
	/// Rejects a grid edit whose new name (column 2) or code (column 3) already exists on any
	/// supplier in Local, including soft-deleted ones.
	/// </summary>
	private void CellEditDG(object sender, DataGridCellEditEndingEventArgs e)
	{
		int index = e.Row.GetIndex();
		int num = e.Column.DisplayIndex;
		if (num == 2)
		{
			string cellValue = Methods.GetCellValue(_Debtors, index, num);
			if (My.Entities.Suppliers.Local.Any((QuateFen.Model.Supplier x) => x.Name == cellValue))
			{
				e.Cancel = true;
				System.Windows.MessageBox.Show(Loc.T("Msg.AddSuppliers.NameExists"));
				// Clearing and reassigning ItemsSource redraws the grid, so the rejected text is
				// no longer shown.
				_Debtors.ItemsSource = null;
				_Debtors.ItemsSource = MyDebtorsCollection;
				return;
			}
		}
		if (e.Column.DisplayIndex == 3)
		{
			string cellValue2 = Methods.GetCellValue(_Debtors, e.Row.GetIndex(), e.Column.DisplayIndex);
			if (My.Entities.Suppliers.Local.Any((QuateFen.Model.Supplier x) => x.CodeSup == cellValue2))
			{
				e.Cancel = true;
				System.Windows.MessageBox.Show(Loc.T("Msg.A_Sup.CodeExists"));
				_Debtors.ItemsSource = null;
				_Debtors.ItemsSource = MyDebtorsCollection;
			}
		}
	}

	/// <summary>
	/// Enables each button whose name matches an allowed permission's FieldName, then makes sure a
	/// Config row exists and assigns it to My.Config.
	/// </summary>
	private void Window_Loaded(object sender, RoutedEventArgs e)
	{
		foreach (QuateFen.Model.PermissionEntity item in My.Account.Permissions.Where((QuateFen.Model.PermissionEntity q) => q.IsAllowed && q.FieldName != ""))
		{
			if (base.FindName(item.FieldName) is Button button)
			{
				button.IsEnabled = true;
			}
		}
		// When the Configs table is empty, a placeholder row is saved first so My.Config has a
		// value.
		if (!My.Entities.Configs.Any())
		{
			My.Entities.Configs.Add(new Config
			{
				CompanyAddress = "Sample City",
				CompanyName = "Sample Software Services",
				CompanyOwners = "Sample Owner",
				CompanyTelephone = "+10000000000"
			});
			My.Entities.SaveChanges();
		}
		My.Config = My.Entities.Configs.Local.FirstOrDefault();
	}

	/// <summary>
	/// Toggles between the media panel and the supplier list; hiding the panel closes both media
	/// elements, and showing it starts both.
	/// </summary>
	private void btn_Show_Click(object sender, RoutedEventArgs e)
	{
		if (st_Media.Visibility == Visibility.Visible)
		{
			st_Media.Visibility = Visibility.Hidden;
			btn_Hie.Visibility = Visibility.Hidden;
			ST_AllItems.Visibility = Visibility.Visible;
			btn_Show.Visibility = Visibility.Visible;
			btn_Ta.Visibility = Visibility.Visible;
			myMediaElement.Close();
			myMediaElement2.Close();
		}
		else
		{
			st_Media.Visibility = Visibility.Visible;
			btn_Hie.Visibility = Visibility.Visible;
			ST_AllItems.Visibility = Visibility.Hidden;
			btn_Show.Visibility = Visibility.Hidden;
			btn_Ta.Visibility = Visibility.Hidden;
			myMediaElement.Play();
			myMediaElement2.Play();
		}
	}

	private void media_MediaEnded(object sender, RoutedEventArgs e)
	{
	}

	private void btn_Hie_Click(object sender, RoutedEventArgs e)
	{
		st_Media.Visibility = Visibility.Hidden;
		btn_Hie.Visibility = Visibility.Hidden;
		ST_AllItems.Visibility = Visibility.Visible;
		btn_Show.Visibility = Visibility.Visible;
		btn_Ta.Visibility = Visibility.Visible;
	}

	/// <summary>
	/// After the edit dialog closes, suppliers are reloaded and the view is refreshed so the
	/// changes appear in the grid.
	/// </summary>
	private void EditSupBtnClick(object sender, RoutedEventArgs e)
	{
		if (_Debtors.SelectedItem is QuateFen.Model.Supplier editingSupplier)
		{
			WindowHelpers.ShowDialogOwned(new UpdateSup(editingSupplier), this);
			My.Entities.Suppliers.Load();
			MyDebtorsCollection.Refresh();
		}
	}

	/// <summary>
	/// Prints a balance report of the suppliers currently visible in the grid, so the active filter
	/// limits both the rows and the total.
	/// </summary>
	private void PrintBtnClick(object sender, RoutedEventArgs e)
	{
		IEnumerable<QuateFen.Model.Supplier> collection = _Debtors.Items.OfType<QuateFen.Model.Supplier>();
		if (collection.Count() == 0)
		{
			return;
		}
		if (printbillA4.IsChecked != true && printbill.IsChecked != true)
		{
			System.Windows.MessageBox.Show(Loc.T("Common.ChoosePrintSize"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			return;
		}
		QuateFen.Model.Helper.Profile profile = ProfileManagment.Load_My();
		if (profile == null)
		{
			System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Settings.SetupProfileFirst"), Loc.T("Msg.Common.Error"), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
			return;
		}
		// The sum keeps its sign. Example: 120 becomes "120.0" with the positive suffix, -45.5
		// becomes "-45.5" with the negative suffix, and 0 prints the net label on its own.
		decimal num = collection.Sum((QuateFen.Model.Supplier i) => i.CurrentWallet);
		string value = ((num > 0m) ? "لنا" : "لهم");
		value = ((num != 0m) ? (num.ToString("F1") + value) : "صافي");
		ReportParameter[] parameters = new ReportParameter[11]
		{
			new ReportParameter("Title", Loc.P("Print.Title.Suppliers")),
			new ReportParameter("Cmp_Name", profile.Name),
			new ReportParameter("ImagePath", "file:///" + profile.ImagePath),
			new ReportParameter("Cmp_Address", profile.Address),
			new ReportParameter("Cmp_City", ""),
			new ReportParameter("Cmp_Phone", profile.Phone),
			new ReportParameter("Date", DateTime.Now.ToShortDateString()),
			new ReportParameter("BarCode", " "),
			new ReportParameter("To_Address", My.Account.Username.ToString()),
			new ReportParameter("Total", value),
			new ReportParameter("Footer", profile.Footer)
		};
		// Both layouts are printed when both size options are checked.
		if (printbillA4.IsChecked == true)
		{
			new RDCLDirectPrint("RasedA4.rdlc", "DataSet1", collection, parameters).Print();
		}
		if (printbill.IsChecked == true)
		{
			new RDCLDirectPrint("Rased8Cm.rdlc", "DataSet1", collection, parameters).Print();
		}
	}

	/// <summary>
	/// Soft-deletes the selected supplier after confirmation.
	/// </summary>
	private void DeleteSupBtnClick(object sender, RoutedEventArgs e)
	{
		if (!(_Debtors.SelectedItem is QuateFen.Model.Supplier supplier) || System.Windows.MessageBox.Show(Loc.T("Msg.Suppliers.ConfirmDelete"), Loc.T("Common.Warning"), MessageBoxButton.YesNo, MessageBoxImage.Asterisk) != MessageBoxResult.Yes)
		{
			return;
		}
		// A supplier with any nonzero balance, positive or negative, cannot be deleted.
		if (supplier.CurrentWallet != 0m)
		{
			System.Windows.MessageBox.Show(Loc.T("Msg.Customers.CannotDeleteWithTransactions"), Loc.T("Common.Warning"), MessageBoxButton.OK, MessageBoxImage.Exclamation);
			return;
		}
		// The row stays in the database and in Local with Deleted set.
		supplier.Deleted = true;
		My.Entities.SaveChanges();
		// The grid is bound to a new view of the non-deleted suppliers, with the search filter
		// applied again.
		MyDebtorsCollection = CollectionViewSource.GetDefaultView(My.Entities.Suppliers.Local.Where((QuateFen.Model.Supplier i) => !i.Deleted));
		MyDebtorsCollection.Filter = Debtors_Filter;
		_Debtors.ItemsSource = MyDebtorsCollection;
	}
}
