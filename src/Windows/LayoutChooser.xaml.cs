/*
 * Modal picker for the main window layout. It starts from LayoutSelector.Current, lets the user
 * click one of three cards to change a pending choice, and redraws the highlight after every
 * click. Nothing is applied here. Confirm copies the pending value into SelectedLayout and sets
 * DialogResult to true. Cancel or Close leave SelectedLayout null with DialogResult false, and the
 * caller reads both after ShowDialog returns.
 */
using System;
using System.Windows;
using System.Windows.Input;
using QuateFen.Helper;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    public partial class LayoutChooser : Window
    {
        /// <summary>
        /// Null unless Confirm was clicked; closing the dialog any other way leaves the default
        /// null.
        /// </summary>
        public MainLayout? SelectedLayout { get; private set; }
        /// <summary>
        /// Pending choice changed by card clicks; callers only see it once Confirm copies it into
        /// SelectedLayout.
        /// </summary>
        private MainLayout _temporarySelection;

        public LayoutChooser()
        {
            InitializeComponent();
            
            _temporarySelection = LayoutSelector.Current;
            // Highlights the current layout's card before the dialog is shown.
            UpdateSelectionVisual();
        }

        private void CardA_Click(object sender, MouseButtonEventArgs e)
        {
            _temporarySelection = MainLayout.A;
            UpdateSelectionVisual();
        }

        private void CardB_Click(object sender, MouseButtonEventArgs e)
        {
            _temporarySelection = MainLayout.B;
            UpdateSelectionVisual();
        }

        private void CardC_Click(object sender, MouseButtonEventArgs e)
        {
            _temporarySelection = MainLayout.C;
            UpdateSelectionVisual();
        }

        private void UpdateSelectionVisual()
        {
            // Every card is reset first, so only the card matching the pending choice ends up
            // highlighted.
            ResetCard(CardA);
            ResetCard(CardB);
            ResetCard(CardC);

            Border target = null;
            string label = "";

            // A value with no case here leaves target null and the label empty, so no card is
            // highlighted.
            switch (_temporarySelection)
            {
                case MainLayout.A:
                    target = CardA;
                    label = "A — " + Loc.T("Layout.LayoutChooser.ClassicTitle");
                    break;
                case MainLayout.B:
                    target = CardB;
                    label = "B — SOL Dashboard";
                    break;
                case MainLayout.C:
                    target = CardC;
                    label = "C — Launchpad";
                    break;
            }

            if (target != null)
            {
                // The selected card gets AccentBlue at thickness 3, against BorderCol at thickness
                // 2 from ResetCard; FindResource throws if either key cannot be found.
                target.BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBlue");
                target.BorderThickness = new Thickness(3);
            }

            if (txtSelected != null)
                txtSelected.Text = label;
        }

        private void ResetCard(Border card)
        {
            if (card == null) 
                return;
            
            card.BorderBrush = (System.Windows.Media.Brush)FindResource("BorderCol");
            card.BorderThickness = new Thickness(2);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            SelectedLayout = _temporarySelection;
            // Setting DialogResult only works on a window opened with ShowDialog, as MainLayoutC
            // opens it.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedLayout = null;
            DialogResult = false;
            Close();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            Cancel_Click(sender, e);
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) 
            { 
                try 
                { 
                    // DragMove throws when the left button is already released, so that exception
                    // is ignored.
                    DragMove(); 
                } 
                catch (Exception) { } 
            }
        }
    }
}
