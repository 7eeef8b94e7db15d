/*
 * Adds units and edits the loaded ones in a filterable grid. The grid is bound to a default view
 * over the context's Local units. That view re-runs Units_Filter whenever UnitsFilterString is
 * set. Edits are saved through a confirm-then-save toggle on the save button, and closing the
 * window discards unsaved changes.
 */
using QuateFen.Helper;
using QuateFen.Model;
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace QuateFen.Windows.Units
{
    public partial class AddUnits : Window
    {
        private string _UnitsFilterString;

        public AddUnits()
        {
            InitializeComponent();

            // Lets the window's bindings resolve against its own properties, such as
            // UnitsFilterString.
            DataContext = this;



            Units.ItemsSource = My.Entities.Units.Local;
            MyUnitsCollection = CollectionViewSource.GetDefaultView(My.Entities.Units.Local);

            MyUnitsCollection.Filter = Units_Filter;

            Units.ItemsSource = MyUnitsCollection;
        }


        protected override void OnClosed(EventArgs e)
        {
            // Modified entries are rolled back to their original values. Added units are
            // detached and deleted units are restored; other screens' added or deleted entries
            // keep their state in the shared context.
            foreach (var entity in My.Entities.ChangeTracker.Entries().Where(x => x.State != EntityState.Unchanged).ToList())
            {
                if (entity.State == EntityState.Modified)
                {
                    entity.CurrentValues.SetValues(entity.OriginalValues);
                    entity.State = EntityState.Unchanged;
                }
                else if (entity.State == EntityState.Added && entity.Entity is Unit)
                {
                    entity.State = EntityState.Detached;
                }
                else if (entity.State == EntityState.Deleted && entity.Entity is Unit)
                {
                    entity.State = EntityState.Unchanged;
                }
            }

            base.OnClosed(e);
        }

        /// <summary>
        /// Toggle keyed on the button text. When the text is the same literal the else branch sets,
        /// the grid is in edit mode, and this click asks for confirmation. On Yes it marks every
        /// row in the filtered Items as Modified, saves and reloads. Either way the grid returns to
        /// read-only.
        /// </summary>
        private void Stores_BeginEdit(object sender, RoutedEventArgs e)
        {
            if (saveBtn.Content.ToString().Equals("حفظ البيانات"))
            {

                if (System.Windows.Forms.MessageBox.Show(Loc.T("Msg.Common.ConfirmSaveIrreversible"), Loc.T("Msg.Common.Warning"),
         System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question) == System.Windows.Forms.DialogResult.Yes)
                {
                    for (int i = 0; i < Units.Items.Count; i++)
                    {
                        My.Entities.Entry(Units.Items[i]).State = EntityState.Modified;
                    }
                    My.Entities.SaveChanges();
                    My.Entities.Units.Load();
                }

                Units.IsReadOnly = true;
                saveBtn.Content = Loc.T("Ui.AddUnits.EnableEditData");
            }
            else
            {
                saveBtn.Content = "حفظ البيانات";
                Units.IsReadOnly = false;
            }
        }

        #region Filter

        private void FilterCollection(ICollectionView collection)
        {
            if (collection != null)
            {
                collection.Refresh();
            }
        }
        public ICollectionView MyUnitsCollection { get; set; }
        public string UnitsFilterString
        {
            get { return _UnitsFilterString; }
            set { _UnitsFilterString = value; FilterCollection(MyUnitsCollection); }
        }
        /// <summary>
        /// Shows a unit when the filter is empty, when Type_Unit is null, or when Type_Unit
        /// followed by ID contains the trimmed filter, ignoring case. Example: "Box" with ID 12
        /// gives "box12", which matches " OX1". A filter of only spaces trims to empty and matches
        /// every unit.
        /// </summary>
        public bool Units_Filter(object obj)
        {
            if (!(obj is Unit p))
            {
                return false;
            }

            bool matchesSearch = string.IsNullOrEmpty(UnitsFilterString) ||
                                (p.Type_Unit == null || $"{p.Type_Unit}{p.ID}".ToLower().Contains(UnitsFilterString.Trim().ToLower()));

            return matchesSearch;
        }

        #endregion

        /// <summary>
        /// Only the sales type is required. The unit name is compared exactly against loaded units
        /// to reject duplicates before the new unit is saved.
        /// </summary>
        private void Btn_SaveUnits(object sender, RoutedEventArgs e)
        {
            if (Type_Sales.Text == "")
            {
                MessageBox.Show(Loc.T("Msg.AddUnits.SelectSalesType"));
                return;
            }
            Unit Unit = new Unit()
            {
                Type_Unit = txt_nameUnits.Text,
                Type_Sales = Type_Sales.Text,
            };

            if (My.Entities.Units.Local.Any(x => x.Type_Unit == Unit.Type_Unit))
            {
                MessageBox.Show(Loc.T("Msg.AddUnits.NameExists"));
                return;
            }
            Units.ItemsSource = My.Entities.Units.Local;
            My.Entities.Units.Add(Unit);
            My.Entities.SaveChanges();

            MessageBox.Show(Loc.T("Msg.AddUnits.Added"));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closing runs OnClosed, which discards unsaved grid edits.
            Close();
        }
    }
}
