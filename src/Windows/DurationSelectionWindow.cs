/*
 * Dialog that turns a combo-box choice into an integer SelectedDuration and confirms with a true
 * dialog result. The selection handler compares the chosen item's text exactly against five fixed
 * labels, and each label sets its own value. Any other text leaves the previous value, which
 * starts at zero.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace QuateFen.Windows
{
    public partial class DurationSelectionWindow : Window, IComponentConnector
    {
        public decimal Amount;
        public int SelectedDuration { get; set; }
        public bool saved;
        public bool printing = true;
        public DurationSelectionWindow()
        {
            InitializeComponent();
        }

        private void TimeSelectionComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (timeSelectionComboBox.SelectedItem is ComboBoxItem selectedItem)
            {
                string selectedValue = selectedItem.Content.ToString();

                // Matching uses display text, so renaming an item in the markup without changing
                // these labels stops that option from updating the value.
                switch (selectedValue)
                {
                    case "1 ساعة":
                        SelectedDuration = 60;
                        break;
                    case "2 ساعات":
                        SelectedDuration = 120;
                        break;
                    case "نصف ساعة":
                        SelectedDuration = 30;
                        break;
                    case "ربع ساعة":
                        SelectedDuration = 15;
                        break;
                    case "مفتوح":
                        SelectedDuration = 360;
                        break;
                }
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
            // In a modal ShowDialog call this returns true, and confirming with no selection
            // leaves SelectedDuration at zero.
            this.DialogResult = true;
            this.Close();
        }
    }
}
