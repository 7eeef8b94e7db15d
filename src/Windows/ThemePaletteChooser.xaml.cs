/*
 * Lets the user preview colour palettes and a light or dark mode on the whole running application
 * before committing the choice. The starting palette and mode are captured when the window opens.
 * Every card or mode click applies the preview app-wide at once. Cancel and Close restore the
 * captured values, while Confirm stores the previewed palette and mode through
 * ThemePaletteSelector and My.Theme. Selection highlighting is drawn by searching each generated
 * card's visual tree for named borders.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using QuateFen.Helper;

namespace QuateFen.Windows
{
    public partial class ThemePaletteChooser : Window
    {
        /// <summary>
        /// The initial values are kept unchanged so that RevertPreview can restore them; the
        /// preview fields track the current choice.
        /// </summary>
        private readonly ThemePalette _initialPalette;
        private readonly bool _initialIsDark;
        private ThemePalette _previewPalette;
        private bool _previewIsDark;

        public ThemePaletteChooser()
        {
            InitializeComponent();

            _initialPalette = ThemePaletteSelector.Current;
            _initialIsDark = My.Theme == 1;
            _previewPalette = _initialPalette;
            _previewIsDark = _initialIsDark;

            PalettesGrid.ItemsSource = ThemePaletteManager.All;

            // Card containers exist only after layout, so highlighting and mode buttons are first
            // drawn on Loaded rather than in the constructor.
            Loaded += (_, _) =>
            {
                RefreshSelectionUi();
                UpdateModeButtonsUi();
            };
        }

        private void Header_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            RevertPreview();
            Close();
        }

        private void Minimize_Click(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Card_Click(object sender, MouseButtonEventArgs e)
        {
            // Ignores clicks from anything other than a Border whose Tag holds a ThemePalette.
            if (sender is not Border border || border.Tag is not ThemePalette p) return;
            _previewPalette = p;
            ApplyPreview();
            RefreshSelectionUi();
        }

        private void ModeLight_Click(object sender, RoutedEventArgs e)
        {
            _previewIsDark = false;
            ApplyPreview();
            UpdateModeButtonsUi();
        }

        private void ModeDark_Click(object sender, RoutedEventArgs e)
        {
            _previewIsDark = true;
            ApplyPreview();
            UpdateModeButtonsUi();
        }

        /// <summary>
        /// Applies to the whole application, not only this window, which is why closing without
        /// confirming must call RevertPreview.
        /// </summary>
        private void ApplyPreview()
        {
            ThemePaletteManager.ApplyToApp(ThemePaletteManager.Get(_previewPalette), _previewIsDark);
        }

        private void RevertPreview()
        {
            ThemePaletteManager.ApplyToApp(ThemePaletteManager.Get(_initialPalette), _initialIsDark);
        }

        private void RefreshSelectionUi()
        {
            var info = ThemePaletteManager.Get(_previewPalette);
            txtSelected.Text = info.NameAr + " · " + (_previewIsDark ? Loc.T("Ui.ThemePaletteChooser.Dark") : Loc.T("Ui.ThemePaletteChooser.Light"));

            // Containers that have not been generated yet are skipped and keep their previous
            // look.
            for (int i = 0; i < PalettesGrid.Items.Count; i++)
            {
                if (PalettesGrid.ItemContainerGenerator.ContainerFromIndex(i) is not ContentPresenter presenter) continue;
                // Applying the template first makes the named Card and SelIndicator borders exist
                // inside the presenter before the search.
                presenter.ApplyTemplate();
                var card = FindVisualChild<Border>(presenter, "Card");
                var ind = FindVisualChild<Border>(presenter, "SelIndicator");
                if (card == null || ind == null) continue;

                bool selected = card.Tag is ThemePalette p && p == _previewPalette;
                ind.Visibility = selected ? Visibility.Visible : Visibility.Collapsed;
                // The selected card gets a 3-pixel AccentGreen border and a visible indicator; all
                // other cards go back to a 2-pixel BorderCol border.
                card.BorderBrush = selected ? (Brush)FindResource("AccentGreen") : (Brush)FindResource("BorderCol");
                card.BorderThickness = selected ? new Thickness(3) : new Thickness(2);
            }
        }

        private void UpdateModeButtonsUi()
        {
            if (_previewIsDark)
            {
                btnModeDark.Background = (Brush)FindResource("AccentBlue");
                btnModeDark.Foreground = Brushes.White;

                btnModeLight.Background = (Brush)FindResource("BgCard");
                btnModeLight.Foreground = (Brush)FindResource("TextPri");
            }
            else
            {
                btnModeLight.Background = (Brush)FindResource("AccentBlue");
                btnModeLight.Foreground = Brushes.White;

                btnModeDark.Background = (Brush)FindResource("BgCard");
                btnModeDark.Foreground = (Brush)FindResource("TextPri");
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            RevertPreview();
            Close();
        }

        private void Confirm_Click(object sender, RoutedEventArgs e)
        {
            ThemePaletteSelector.Set(_previewPalette);
            // Theme is stored as 1 for dark and 0 for light, the same encoding the constructor
            // reads.
            My.Theme = (byte)(_previewIsDark ? 1 : 0);

            ApplyPreview();
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Searches depth-first, descending into each child before its next sibling, and returns
        /// the first element of type T with the given name, or null when none matches.
        /// </summary>
        private static T FindVisualChild<T>(DependencyObject parent, string name)
            where T : FrameworkElement
        {
            if (parent == null) return default;
            int count = VisualTreeHelper.GetChildrenCount(parent);
            for (int i = 0; i < count; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T fe && fe.Name == name) return fe;
                var found = FindVisualChild<T>(child, name);
                if (found != null) return found;
            }
            return default;
        }
    }
}
