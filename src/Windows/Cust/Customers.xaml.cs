/*
 * Shows the customers not flagged as deleted in a searchable grid and lets the user pick one,
 * leaving the pick in the public cust field for whoever opened the window. The constructor loads
 * customers into the shared My.Entities context, wraps that query in the default collection view
 * and attaches Debtors_Filter. Setting DebtorsFilterString, or switching between the Byid and
 * Byname radio buttons, refreshes the view so the filter runs again over every customer.
 */
using System;
using System.ComponentModel;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using QuateFen.Model;

namespace QuateFen.Windows.Cust
{
    /// <summary>
    /// Interaction logic for Customers.xaml
    /// </summary>
    public partial class Customers : Window
    {
        /// <summary>
        /// Stays null unless a customer is picked; CustomerSelected sets it right before closing,
        /// so the caller reads it once the window has closed.
        /// </summary>
        public QuateFen.Model.Customer cust;
        public Customers()
        {
            InitializeComponent();
            this.DataContext = this;
            // Load pulls the customers into the context's Local cache, which the next line
            // queries; without it only customers already tracked would appear.
            My.Entities.Customers.Load();
            MyDebtorsCollection = CollectionViewSource.GetDefaultView(My.Entities.Customers.Local.Where(i => i.Deleted == false));
            MyDebtorsCollection.Filter = Debtors_Filter;
            _Debtors.ItemsSource = MyDebtorsCollection;
        }

        void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
                collection.Refresh();
        }
        public ICollectionView MyDebtorsCollection { get; set; }

        string _DebtorsFilterString;
        public string DebtorsFilterString
        {
            get { return _DebtorsFilterString; }
            set
            {
                _DebtorsFilterString = value;
                FilterCollection(MyDebtorsCollection);
            }
        }

        /// <summary>
        /// Returns true to keep an item. With empty search text every customer is kept. In id mode
        /// the untrimmed text must appear inside CodeCust as text, so "12" matches 12, 120 and 312.
        /// Otherwise the text is trimmed, lowercased and searched in "Name Phone Company Code ID",
        /// so "ali 05" can match across the name and the phone. Customers with a null Name are
        /// always kept, and non-customers are dropped.
        /// </summary>
        public bool Debtors_Filter(object obj)
        {
            var customer = obj as Customer;
            if (customer != null)
            {
                if (!String.IsNullOrEmpty(DebtorsFilterString))
                {
                    if (Byid.IsChecked.GetValueOrDefault()) return customer.CodeCust.ToString().Contains(DebtorsFilterString);
                    else if (customer.Name != null) return String.Format("{0} {1} {2} {3} {4}", customer.Name, customer.Numper_Phone, customer.Company, customer.CodeCust, customer.ID).ToLower().Contains(DebtorsFilterString.Trim().ToLower());
                }
                return true;
            }
            else return false;
        }
        /// <summary>
        /// Shared by both radio buttons: it unchecks the other one and refilters only when there is
        /// search text, since an empty search keeps everything anyway.
        /// </summary>
        private void Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            System.Windows.Controls.RadioButton rb = (System.Windows.Controls.RadioButton)sender;
            if (rb != null)
            {
                if (rb.Name == "Byname")
                {
                    if (Byid != null) Byid.IsChecked = false;
                }
                else
                {
                    if (Byname != null) Byname.IsChecked = false;
                }
                if (!String.IsNullOrEmpty(DebtorsFilterString)) FilterCollection(MyDebtorsCollection);
            }
        }
        /// <summary>
        /// Ignores clicks that leave no customer selected, so the window stays open until a real
        /// choice is made.
        /// </summary>
        private void CustomerSelected(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            QuateFen.Model.Customer customer = _Debtors.SelectedItem as QuateFen.Model.Customer;
            if (customer == null) return;

            // إعطاء العميل المختار خاصية لهذه النافذة
            cust = customer;

            Close();
        }


    }
}
