/*
 * Draws a window's title bar and drives the window that hosts it. On Loaded it finds and caches
 * that window and seeds the light/dark state from a choice saved per window type, falling back to
 * the global setting. It also follows the window's StateChanged and binds the title to the
 * window's Title unless a title was set directly. UpdateButtons decides which buttons show from
 * the Show* properties, the window's width and its ResizeMode, and most property-change callbacks
 * run it again. The mouse and button handlers drag, minimize, maximize/restore and close the
 * window. The theme button flips the state, applies it to this window only and saves it under the
 * window's type name.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;
using QuateFen.Helper;

namespace QuateFen.Controls
{
    /// <summary>
    /// شريط عنوان موحّد: أيقونة + عنوان + ثيم (فاتح/داكن) + تصغير + تكبير + إغلاق.
    /// زر «تبديل الثيم» يغيّر ثيم الشاشة لحظياً وبيتذكر عشان نفس الشاشة تفتح بنفس الثيم.
    /// ضعه داخل أي شاشة: &lt;uc:AppTitleBar TitleText="اسم الشاشة" IconKind="..." /&gt;
    /// </summary>
    public partial class AppTitleBar : UserControl
    {
        /// <summary>
        /// Seeded on every Loaded from the saved choice or the global theme, then flipped by
        /// ToggleTheme_Click; UpdateThemeIcon reads it to pick the icon.
        /// </summary>
        private bool _isDarkMode;   // الوضع الحالي للشاشة دي
        /// <summary>
        /// Cached on Loaded and null when the control is not inside a Window; the helpers fall back
        /// to Window.GetWindow(this) while it is null.
        /// </summary>
        private Window _window;
        /// <summary>
        /// A non-maximized window narrower than this counts as a small dialog, which hides the
        /// theme toggle and the automatic maximize button: Width 480 is small, Width 560 is not.
        /// </summary>
        private const double SmallDialogWidth = 560d;

        #region DependencyProperties

        public static readonly DependencyProperty TitleTextProperty =
            DependencyProperty.Register(nameof(TitleText), typeof(string), typeof(AppTitleBar),
                new PropertyMetadata(string.Empty));

        /// <summary>
        /// The callback re-runs UpdateButtons so SubtitleBlock collapses whenever the subtitle
        /// becomes null or empty.
        /// </summary>
        public static readonly DependencyProperty SubtitleProperty =
            DependencyProperty.Register(nameof(Subtitle), typeof(string), typeof(AppTitleBar),
                new PropertyMetadata(string.Empty, (d, e) => ((AppTitleBar)d).UpdateButtons()));

        public static readonly DependencyProperty IconKindProperty =
            DependencyProperty.Register(nameof(IconKind), typeof(PackIconKind), typeof(AppTitleBar),
                new PropertyMetadata(PackIconKind.Application));

        /// <summary>
        /// Default height of 45; no callback, so changes only reach what the XAML binds to it.
        /// </summary>
        public static readonly DependencyProperty BarHeightProperty =
            DependencyProperty.Register(nameof(BarHeight), typeof(double), typeof(AppTitleBar),
                new PropertyMetadata(45.0));

        public static readonly DependencyProperty ShowThemeToggleProperty =
            DependencyProperty.Register(nameof(ShowThemeToggle), typeof(bool), typeof(AppTitleBar),
                new PropertyMetadata(true, (d, e) => ((AppTitleBar)d).UpdateButtons()));

        public static readonly DependencyProperty ShowMinimizeProperty =
            DependencyProperty.Register(nameof(ShowMinimize), typeof(bool), typeof(AppTitleBar),
                new PropertyMetadata(true, (d, e) => ((AppTitleBar)d).UpdateButtons()));

        // null = تلقائي حسب نوع النافذة (مخفي للحوارات الصغيرة وغير القابلة للتكبير)
        public static readonly DependencyProperty ShowMaximizeProperty =
            DependencyProperty.Register(nameof(ShowMaximize), typeof(bool?), typeof(AppTitleBar),
                new PropertyMetadata(null, (d, e) => ((AppTitleBar)d).UpdateButtons()));

        public static readonly DependencyProperty ShowCloseProperty =
            DependencyProperty.Register(nameof(ShowClose), typeof(bool), typeof(AppTitleBar),
                new PropertyMetadata(true, (d, e) => ((AppTitleBar)d).UpdateButtons()));

        /// <summary>
        /// Holds any object for the XAML to present in the bar; no callback, so setting it does not
        /// touch button visibility.
        /// </summary>
        public static readonly DependencyProperty ExtraContentProperty =
            DependencyProperty.Register(nameof(ExtraContent), typeof(object), typeof(AppTitleBar),
                new PropertyMetadata(null));

        #endregion

        #region Properties

        public string TitleText
        {
            get { return (string)GetValue(TitleTextProperty); }
            set { SetValue(TitleTextProperty, value); }
        }

        public string Subtitle
        {
            get { return (string)GetValue(SubtitleProperty); }
            set { SetValue(SubtitleProperty, value); }
        }

        public PackIconKind IconKind
        {
            get { return (PackIconKind)GetValue(IconKindProperty); }
            set { SetValue(IconKindProperty, value); }
        }

        public double BarHeight
        {
            get { return (double)GetValue(BarHeightProperty); }
            set { SetValue(BarHeightProperty, value); }
        }

        public bool ShowThemeToggle
        {
            get { return (bool)GetValue(ShowThemeToggleProperty); }
            set { SetValue(ShowThemeToggleProperty, value); }
        }

        public bool ShowMinimize
        {
            get { return (bool)GetValue(ShowMinimizeProperty); }
            set { SetValue(ShowMinimizeProperty, value); }
        }

        public bool? ShowMaximize
        {
            get { return (bool?)GetValue(ShowMaximizeProperty); }
            set { SetValue(ShowMaximizeProperty, value); }
        }

        public bool ShowClose
        {
            get { return (bool)GetValue(ShowCloseProperty); }
            set { SetValue(ShowCloseProperty, value); }
        }

        public object ExtraContent
        {
            get { return GetValue(ExtraContentProperty); }
            set { SetValue(ExtraContentProperty, value); }
        }

        #endregion

        public AppTitleBar()
        {
            InitializeComponent();
            // Loaded can fire more than once for the same control, so the handler is written to be
            // repeatable.
            Loaded += AppTitleBar_Loaded;
            Unloaded += AppTitleBar_Unloaded;
        }

        private void AppTitleBar_Loaded(object sender, RoutedEventArgs e)
        {
            _window = Window.GetWindow(this);

            // اعرف الوضع الحالي للشاشة دي عشان زر التبديل يشتغل صح
            // (بنحدد الوضع من اختيارها المحفوظ، ولو مفيش بنرجع لثيم الإعدادات العام)
            var winName = _window?.GetType().FullName;
            bool? saved = winName == null ? null : ThemeOverrideStore.Get(winName);
            // An explicit saved choice wins even when it is false; with nothing saved, dark means
            // My.Theme equals 1 (for example, no entry and My.Theme 2 gives light).
            _isDarkMode = saved ?? My.Theme == 1;

            if (_window != null)
            {
                // Removing before adding keeps one StateChanged handler even when Loaded runs
                // again.
                _window.StateChanged -= Window_StateChanged;
                _window.StateChanged += Window_StateChanged;

                // Binds only when TitleText has no local value; once the binding is set it becomes
                // the local value, so later loads do not rebind it, and a title set in XAML is
                // never replaced.
                if (ReadLocalValue(TitleTextProperty) == DependencyProperty.UnsetValue)
                    SetBinding(TitleTextProperty, new System.Windows.Data.Binding("Title") { Source = _window });
            }

            // Both calls come after _window is assigned because the icon, the small-dialog test
            // and the maximize icon depend on it.
            UpdateThemeIcon();
            UpdateButtons();
        }

        private void AppTitleBar_Unloaded(object sender, RoutedEventArgs e)
        {
            // Only the event is detached; _window stays cached until the next Loaded replaces it.
            if (_window != null) _window.StateChanged -= Window_StateChanged;
        }

        private void Window_StateChanged(object sender, EventArgs e)
        {
            UpdateMaxIcon();
        }

        /// <summary>هل يظهر زر التكبير؟ تلقائياً: مخفي للحوارات الصغيرة وغير القابلة للتكبير.</summary>
        private bool CanMaximize
        {
            get
            {
                // An explicit true or false always wins. Otherwise the button shows only for a
                // resizable window that is not small. For example, a window with Width unset,
                // ActualWidth 800 and ResizeMode CanMinimize gives false.
                if (ShowMaximize.HasValue) return ShowMaximize.Value;
                var w = _window ?? Window.GetWindow(this);
                if (w == null || IsSmallDialog(w)) return false;
                return w.ResizeMode == ResizeMode.CanResize
                    || w.ResizeMode == ResizeMode.CanResizeWithGrip;
            }
        }

        private static bool IsSmallDialog(Window w)
        {
            // الحوارات والنوافذ الصغيرة (عرضها أقل من الحد) — النافذة المكبّرة مش بتتحسب صغيرة
            if (w.WindowState == WindowState.Maximized) return false;
            // Width is NaN when it was never set, so the laid-out width is used instead; a width
            // of 0 (not yet measured) is never treated as small.
            double width = !double.IsNaN(w.Width) ? w.Width : w.ActualWidth;
            return width > 0 && width < SmallDialogWidth;
        }

        private void UpdateButtons()
        {
            // الـtemplate ممكن يكون لسه متحمّلش لو الخصائص اتغيّرت قبل اكتمال التحميل
            if (ThemeToggleButton == null) return;

            // Only ThemeToggleButton is checked above; the other named elements are used on the
            // assumption that they exist along with it.
            var w = _window ?? Window.GetWindow(this);

            // حوارات صغيرة: مفيش زر ثيم مستقل فيها
            bool small = w != null && IsSmallDialog(w);
            // The theme toggle needs both ShowThemeToggle and a window that is not small; a
            // missing window does not hide it.
            ThemeToggleButton.Visibility = ShowThemeToggle && !small ? Visibility.Visible : Visibility.Collapsed;
            MinButton.Visibility   = ShowMinimize ? Visibility.Visible : Visibility.Collapsed;
            MaxButton.Visibility   = CanMaximize ? Visibility.Visible : Visibility.Collapsed;
            CloseButton.Visibility = ShowClose ? Visibility.Visible : Visibility.Collapsed;
            SubtitleBlock.Visibility = string.IsNullOrEmpty(Subtitle) ? Visibility.Collapsed : Visibility.Visible;
            // Refreshes the maximize icon and tooltip so they match the window state after
            // visibility changes.
            UpdateMaxIcon();
        }

        private void UpdateMaxIcon()
        {
            var w = _window ?? Window.GetWindow(this);
            // With no MaxIcon or no window nothing changes; the tooltip text comes from Loc.T by
            // key.
            if (MaxIcon != null && w != null)
            {
                bool max = w.WindowState == WindowState.Maximized;
                MaxIcon.Kind = max ? PackIconKind.WindowRestore : PackIconKind.WindowMaximize;
                MaxButton.ToolTip = Loc.T(max ? "TitleBar.Restore" : "TitleBar.Maximize");
            }
        }

        #region إزالة إطار الويندوز — تحريك + زر تكبير/استعادة

        /// <summary>
        /// سحب النافذة من شريط العنوان + تكبير/استعادة بالنقر المزدوج.
        /// </summary>
        private void TitleBar_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w == null) return;

            // A double-click maximizes or restores only when the maximize button would be allowed,
            // then returns so the second click does not start a drag.
            if (e.ClickCount == 2)
            {
                if (CanMaximize) ToggleMaximize(w);
                return;
            }
            // DragMove throws InvalidOperationException when the left button is not held; that
            // case is ignored here.
            if (e.ButtonState != MouseButtonState.Pressed) return;
            try { w.DragMove(); }
            catch (InvalidOperationException) { }
        }

        private static void ToggleMaximize(Window w)
        {
            // Maximized goes to Normal; any other state, including Minimized, goes to Maximized.
            w.WindowState = w.WindowState == WindowState.Maximized
                ? WindowState.Normal : WindowState.Maximized;
        }

        private void MinBtnClick(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w != null) w.WindowState = WindowState.Minimized;
        }

        private void MaxBtnClick(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            // This handler does not check CanMaximize itself; it relies on UpdateButtons hiding
            // the button.
            if (w != null) ToggleMaximize(w);
        }

        #endregion

        #region Theme Toggle

        /// <summary>
        /// يبدّل ثيم *الشاشة دي فقط* لحظياً (فاتح / داكن) ويفتكر الاختيار للمرة الجاية.
        /// </summary>
        private void ToggleTheme_Click(object sender, RoutedEventArgs e)
        {
            var w = Window.GetWindow(this);
            if (w == null) return;

            // Flipped before applying and storing. The store key is the window's full type name,
            // so all instances of one window class share a single saved choice.
            _isDarkMode = !_isDarkMode;

            App.ApplyThemeToWindow(w, _isDarkMode);
            ThemeOverrideStore.Set(w.GetType().FullName, _isDarkMode); // فاكر اختيار الشاشة دي

            UpdateThemeIcon();
        }

        #endregion

        #region Events

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when the control has no host window.
            Window.GetWindow(this)?.Close();
        }

        #endregion

        #region Helpers

        private void UpdateThemeIcon()
        {
            // Without the icon element the state still changes; only the picture is skipped.
            if (ThemeToggleIcon != null)
                // داكن حالياً ⇐ تظهر أيقونة الشمس للتحويل للفاتح، والعكس
                ThemeToggleIcon.Kind = _isDarkMode ? PackIconKind.WeatherSunny : PackIconKind.WeatherNight;
        }

        #endregion
    }
}
