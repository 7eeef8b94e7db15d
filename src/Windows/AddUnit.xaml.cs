/*
 * Adds units and lists existing ones through a filtered view over the units the context already
 * has loaded in memory. The constructor wraps `My.Entities.Units.Local` in its default collection
 * view, and the filter reads `UnitsFilterString`, whose setter refreshes that view.
 * `AddNewUnit_Click` checks the sale type and looks for a duplicate among the loaded units, then
 * adds the unit and saves at once. Two buttons switch between the add panel and the tracker panel.
 */
using System;
using System.Windows;
using QuateFen.Model;
using System.Windows.Controls;
using System.Linq;
using System.Data.Entity;
using System.ComponentModel;
using System.Windows.Threading;
using System.Management;
using System.Windows.Data;
using System.Runtime.CompilerServices;

namespace QuateFen.Windows
{
    /// <summary>
    /// Interaction logic for AddUnit.xaml
    /// </summary>
    public partial class AddUnit : Window
    {
       
        public AddUnit()
        {
            InitializeComponent();
            //***************Units***********//

            DataContext = this;

            // Because the view wraps `Local`, it shows only entities tracked by the context, and
            // units added through the context later appear without rebuilding the view.
            MyUnitsCollection = CollectionViewSource.GetDefaultView(My.Entities.Units.Local);
            // The view runs this predicate again for every item each time `Refresh` is called.
            MyUnitsCollection.Filter = (object objUnits) => Units_Filter(objUnits);
            Units.ItemsSource = MyUnitsCollection;
        }
        #region User
        private void FilterCollection(ICollectionView collection)
        {
            if (collection == null) return;
            collection.Refresh();
        }

        public ICollectionView MyUnitsCollection { get; set; }

        private string _UnitsFilterString;
        public string UnitsFilterString
        {
            get { return _UnitsFilterString; }
            set
            {
                _UnitsFilterString = value;
                // The value is stored before refreshing so that `Units_Filter` sees the new text.
                FilterCollection(MyUnitsCollection);
            }
        }

        public bool Units_Filter(object obj)
        {
            var unit = obj as global::QuateFen.Model.Unit;
            if (unit == null) return false;

            if (string.IsNullOrEmpty(UnitsFilterString)) return true;

            // Units with a null `Type_Unit` always pass. Otherwise type and ID are joined and
            // lower-cased, so type "Kg" with ID 3 gives "kg3", which the filter " KG " matches
            // after trimming.
            return (unit.Type_Unit == null) ||
              $"{unit.Type_Unit}{unit.ID}".ToLower().Contains(UnitsFilterString.Trim().ToLower());
        }
        #endregion
        #region Units
        private void SaveUnits_Click(object sender, RoutedEventArgs e)
        {
            // `SaveChanges` commits every pending change in the shared context, not only edits
            // made in this window.
            _ = My.Entities.SaveChanges();
            _ = MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddUnit.ItemsUpdated"));
        }

        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
            St_1_AddUnit.Visibility = Visibility.Visible;
            St_2_TrackerUnit.Visibility = Visibility.Collapsed;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            St_1_AddUnit.Visibility = Visibility.Collapsed;
            St_2_TrackerUnit.Visibility = Visibility.Visible;

        }
        private void AddNewUnit_Click(object sender, RoutedEventArgs e)
        {

            // Only the sale type is required; an empty `Type_Unit` is accepted.
            if (Type_Sales.Text == "")
            {
                _ = MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddUnit.SelectSaleUnit"));
                return;
            }
            Unit Unit = new Unit();
            Unit.Type_Unit = Type_Unit1.Text;
            Unit.Type_Sales = Type_Sales.Text;




            // Duplicates are found by exact, case-sensitive comparison against loaded units only,
            // so "Kg" and "kg" count as different.
            var duplicates = (My.Entities.Units.Local.Where(x => x.Type_Unit == Unit.Type_Unit).ToList());

            if (duplicates.Count != 0)
            {
                _ = MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddUnit.Duplicate"));
                return;
            }
            _ = My.Entities.Units.Add(Unit);
            _ = My.Entities.SaveChanges();
            _ = MessageBox.Show(QuateFen.Helper.Loc.T("Msg.AddUnit.Added"));
        }
        #endregion
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void MinBtnClick(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }
    }
}
