/*
 * Modal picker for the tables screen layout, built like LayoutChooser but with seven cards. It
 * caps its own size to the screen's work area, starts from TablesLayoutSelector.Current, and moves
 * a highlight as cards are clicked. Confirm hands the pending choice to the caller through
 * SelectedLayout with DialogResult true. Cancel or Close leave it null with DialogResult false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using QuateFen.Helper;
using System.Windows.Controls;

namespace QuateFen.Windows
{
    public partial class TablesLayoutChooser : Window
    {
        /// <summary>
        /// Null unless Confirm was clicked.
        /// </summary>
        public TablesLayout? SelectedLayout { get; private set; }
        private TablesLayout _temporarySelection;

        public TablesLayoutChooser()
        {
            InitializeComponent();
            // Clamp the 7-card dialog to the visible work area so its px size
            // still fits on small screens (1366x768). WorkArea already excludes
            // the Windows taskbar. The 12px subtraction leaves a little breathing
            // room on every edge.
            double maxW = SystemParameters.WorkArea.Width - 24;
            double maxH = SystemParameters.WorkArea.Height - 24;
            // The caps only shrink the XAML size and run after InitializeComponent has set it.
            // With a 1366 by 728 work area, for example, maxW is 1342 and maxH is 704, so a taller
            // dialog is cut to 704.
            if (this.Width > maxW) this.Width = maxW;
            if (this.Height > maxH) this.Height = maxH;
            _temporarySelection = TablesLayoutSelector.Current;
            UpdateSelectionVisual();
        }

        /// <summary>
        /// Each card click only changes the pending choice and redraws; nothing is kept until
        /// Confirm.
        /// </summary>
        private void CardT1_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T1; UpdateSelectionVisual(); }
        private void CardT2_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T2; UpdateSelectionVisual(); }
        private void CardT3_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T3; UpdateSelectionVisual(); }
        private void CardT4_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T4; UpdateSelectionVisual(); }
        private void CardT5_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T5; UpdateSelectionVisual(); }
        private void CardT6_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T6; UpdateSelectionVisual(); }
        private void CardT7_Click(object sender, MouseButtonEventArgs e) { _temporarySelection = TablesLayout.T7; UpdateSelectionVisual(); }

        private void UpdateSelectionVisual()
        {
            // All seven cards return to the BorderCol, thickness-2 look before one is highlighted
            // again.
            ResetCard(CardT1); ResetCard(CardT2); ResetCard(CardT3);
            ResetCard(CardT4); ResetCard(CardT5); ResetCard(CardT6);
            ResetCard(CardT7);

            Border target = null;
            string label = "";
            // Labels mix fixed text with Loc.T lookups; a value without a case leaves no card
            // highlighted and an empty label.
            switch (_temporarySelection)
            {
                case TablesLayout.T1: target = CardT1; label = "T1 — Grid Pastel"; break;
                case TablesLayout.T2: target = CardT2; label = "T2 — " + Loc.T("Layout.TablesLayoutChooser.T2Title"); break;
                case TablesLayout.T3: target = CardT3; label = "T3 — Modern Stacked Cards"; break;
                case TablesLayout.T4: target = CardT4; label = "T4 — Enterprise Floor Plan"; break;
                case TablesLayout.T5: target = CardT5; label = "T5 — Status Board Pro"; break;
                case TablesLayout.T6: target = CardT6; label = Loc.T("Ui.TablesLayoutChooser.T6Label"); break;
                case TablesLayout.T7: target = CardT7; label = Loc.T("Ui.TablesLayoutChooser.T7Label"); break;
            }
            if (target != null)
            {
                // FindResource throws if AccentBlue or BorderCol cannot be found.
                target.BorderBrush = (System.Windows.Media.Brush)FindResource("AccentBlue");
                target.BorderThickness = new Thickness(3);
            }
            if (txtSelected != null)
                txtSelected.Text = label;
        }

        private void ResetCard(Border card)
        {
            if (card == null) return;
            card.BorderBrush = (System.Windows.Media.Brush)FindResource("BorderCol");
            card.BorderThickness = new Thickness(2);
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            SelectedLayout = _temporarySelection;
            // DialogResult can only be set when the dialog was opened with ShowDialog.
            DialogResult = true;
            Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            SelectedLayout = null;
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// The close button counts as a cancel, so SelectedLayout is null afterwards.
        /// </summary>
        private void Close_Click(object sender, RoutedEventArgs e) { Cancel_Click(sender, e); }
        private void Minimize_Click(object sender, RoutedEventArgs e) { WindowState = WindowState.Minimized; }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is released before it runs; that exception is
            // discarded.
            if (e.ChangedButton == MouseButton.Left) { try { DragMove(); } catch (Exception) { } }
        }
    }
}
