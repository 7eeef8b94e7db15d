/*
 * Lists pending WhatsApp orders, lets an operator correct their details and link each item to a
 * menu entry, then confirms or rejects them. On load it fills the orders grid from OrdersDb,
 * subscribes to the orchestrator's OrderAdded event so new pending orders appear live, and starts
 * the order service and the AI reply engine; on close it unsubscribes and disposes the database.
 * Selecting a row copies that order into the detail boxes and into _selectedItems, and changes to
 * that collection drive UpdateTotal. Confirming writes the edits back into _selectedOrder, passes
 * it to WhatsAppOrderConfirmer, stores the resulting status and reloads the list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using QuateFen.Helper;
using QuateFen.Model;

namespace QuateFen.Windows.WhatsApp
{
    public partial class WhatsAppOrdersWindow : Window
    {
        /// <summary>
        /// Single database object used for every list, lookup and status update in this window; it
        /// is created in the constructor and disposed in the Closed handler.
        /// </summary>
        private OrdersDb _db;
        /// <summary>
        /// Bound once to OrdersDG, so later updates mutate this collection instead of replacing it;
        /// live arrivals are inserted at index 0.
        /// </summary>
        private ObservableCollection<WhatsAppOrder> _orders
            = new ObservableCollection<WhatsAppOrder>();
        /// <summary>
        /// Bound to ItemsDG as the editable item list of the selected order; it is copied back into
        /// the order's Items only when the order is confirmed.
        /// </summary>
        private ObservableCollection<WhatsAppOrderItem> _selectedItems
            = new ObservableCollection<WhatsAppOrderItem>();
        /// <summary>
        /// Order whose details are on screen, or null when nothing is selected; the confirm and
        /// reject handlers return early on null.
        /// </summary>
        private WhatsAppOrder _selectedOrder;
        /// <summary>
        /// Kept in a field so the Closed handler can remove the same delegate instance from the
        /// singleton's event; a new lambda there would not unsubscribe anything.
        /// </summary>
        private Action<WhatsAppOrder> _orderAddedHandler;

        public WhatsAppOrdersWindow()
        {
            InitializeComponent();
            // A failure to apply the screen override is swallowed, so the window still opens with
            // its default placement.
            try { App.ApplyScreenOverride(this); } catch { }
            _db = new OrdersDb();
            // Both grids bind before any data is loaded; RefreshList and the selection handler
            // fill the collections later, and the bindings follow those changes.
            OrdersDG.ItemsSource = _orders;
            ItemsDG.ItemsSource = _selectedItems;

            // اعادة تحديث الاجمالي عند تغيير البنود
            _selectedItems.CollectionChanged += (s, e) =>
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)UpdateTotal);

            // مؤشر النمط الحالي
            ModeCombo.SelectedIndex = (int)WhatsAppModeSelector.Current;

            // Setting ModeCombo.SelectedIndex above runs before this point, while IsLoaded is
            // still false, so ModeCombo_SelectionChanged ignores it and no service restart happens
            // during construction.
            Loaded += (s, e) =>
            {
                RefreshList();
                UpdateStatusIndicators();

                // Live notification when the orchestrator adds a new order.
                _orderAddedHandler = order =>
                    Dispatcher.BeginInvoke(
                        System.Windows.Threading.DispatcherPriority.Background,
                        (Action)(() => { OnOrderAddedLive(order); UpdateStatusIndicators(); }));
                // The event may be raised off the UI thread, which is why the handler marshals
                // through Dispatcher.BeginInvoke before touching the collection or any control.
                OrdersOrchestrator.Instance.OrderAdded += _orderAddedHandler;

                // Orders and AI replies flow from here on; they keep running after the hub closes.
                // Both starts do nothing when already running; the engine itself skips every
                // message while the AI strategy is Off.
                try
                {
                    WhatsAppOrdersService.Initialize();
                    AiReplyEngine.Instance.Start();
                }
                catch (Exception ex)
                {
                    // A start failure only shows in the status bar; stored orders can still be
                    // reviewed, confirmed and rejected.
                    StatusText.Text = QuateFen.Helper.Loc.F("Ui.WhatsAppOrdersWindow.StartServiceFailed", ex.Message);
                }
            };

            Closed += (s, e) =>
            {
                // The handler is assigned only inside Loaded, so a window closed before loading
                // has nothing to unsubscribe.
                if (_orderAddedHandler != null)
                    OrdersOrchestrator.Instance.OrderAdded -= _orderAddedHandler;
                try { _db?.Dispose(); } catch { }
            };
        }

        /// <summary>
        /// Runs on the UI thread via the dispatcher. Only Pending orders are added, because the
        /// grid shows nothing else; the record is re-read by Id, and the event's own object is used
        /// if that read returns null. The new row is not selected, so the current detail pane stays
        /// put. Any exception is swallowed so a bad notification cannot break the window.
        /// </summary>
        private void OnOrderAddedLive(WhatsAppOrder order)
        {
            try
            {
                if (order == null || order.Status != WhatsAppOrderStatus.Pending) return;
                // re-read so we have the full record
                var fresh = _db.GetById(order.Id) ?? order;
                _orders.Insert(0, fresh);
                // The badge is the count of rows now in the grid, matching how RefreshList and
                // UpdateStatusIndicators set it.
                PendingBadge.Text = _orders.Count.ToString();
                StatusText.Text = QuateFen.Helper.Loc.F(
                    "Ui.WhatsAppOrdersWindow.NewOrderFrom",
                    fresh.CustomerName ?? fresh.PhoneNumber, _orders.Count);
            }
            catch { }
        }

        // ─── احصائيات المؤشرات ───
        public void UpdateStatusIndicators()
        {
            // Recomputes the connection, mode, AI and badge indicators from current settings each
            // time it is called. It runs after load, after each live order and after the settings
            // and test dialogs, and any error leaves the indicators as they were.
            try
            {
                // اتصال الواتساب حسب النمط
                bool waConnected;
                string waLabel;
                MaterialDesignThemes.Wpf.PackIconKind waIcon;

                // The connection source depends on the mode: in Vps mode, "connected" means the
                // cloud client is enabled; otherwise the session manager's connection state is
                // used.
                if (WhatsAppModeSelector.Current == WhatsAppMode.Vps)
                {
                    waConnected = CloudApiClient.Instance.IsEnabled;
                    waLabel = waConnected
                        ? QuateFen.Helper.Loc.T("Ui.WhatsAppOrdersWindow.ZowofConfigured")
                        : QuateFen.Helper.Loc.T("Ui.WhatsAppOrdersWindow.ZowofNoCloudCfg");
                    waIcon = MaterialDesignThemes.Wpf.PackIconKind.Cloud;
                }
                else
                {
                    waConnected = WhatsAppSessionManager.IsConnected;
                    waLabel = "Humanlike";
                    waIcon = MaterialDesignThemes.Wpf.PackIconKind.Whatsapp;
                }

                // A new brush is created on each call, with one colour for connected and another
                // for not connected.
                ConnDot.Fill = waConnected
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(239, 68, 68));
                ConnStatusText.Text = waConnected
                    ? QuateFen.Helper.Loc.T("Msg.WhatsApp.StatusConnected")
                    : QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Stat.NotConnected");
                ModeStatusText.Text = waLabel;
                ModeStatusIcon.Kind = waIcon;

                // AI status
                var aiCfg = AiSettings.Load();
                // AI counts as on only when all three hold. For example, Strategy AiPrimary with a
                // provider but an empty ApiKey still shows the AI-off text and the grey dot.
                bool aiOn = aiCfg.Strategy != AiStrategy.Off
                           && !string.IsNullOrEmpty(aiCfg.Provider)
                           && !string.IsNullOrEmpty(aiCfg.ApiKey);
                AiDot.Fill = aiOn
                    ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(16, 185, 129))
                    : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(156, 163, 175));
                if (aiOn)
                {
                    // The "Off" branch cannot be reached here, because aiOn already excludes
                    // AiStrategy.Off.
                    string strat = aiCfg.Strategy == AiStrategy.AiPrimary ? "AI أساسي"
                                  : aiCfg.Strategy == AiStrategy.AiFallback ? "AI fallback" : "Off";
                    AiStatusText.Text = $"{aiCfg.Provider} ({strat})";
                }
                else
                {
                    AiStatusText.Text = QuateFen.Helper.Loc.T("WhatsApp.WhatsAppOrdersWindow.Stat.AiOff");
                }

                // Pending badge
                PendingBadge.Text = _orders.Count.ToString();

                // AiRepliesBadge — today's AI reply count
                try
                {
                    // This has its own try block, so if AiDb fails only the reply badge keeps its
                    // old value and the other indicators still update.
                    using (var aiDb = new AiDb())
                    {
                        int todayCount = aiDb.CountToday();
                        AiRepliesBadge.Text = todayCount.ToString();
                    }
                }
                catch { }
            }
            catch { }
        }

        // ─── الازرار العلوية ───
        private void HideQuickStart_Click(object sender, RoutedEventArgs e)
        {
            // Only hides the panel for this window instance; nothing is saved.
            QuickStartPanel.Visibility = Visibility.Collapsed;
        }

        private void OpenConnection_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // يفتح النافذة الصحيحة حسب النمط الحالي
                if (WhatsAppModeSelector.Current == WhatsAppMode.Vps)
                {
                    // Opened non-modally with Show and no Owner, so the hub stays usable and the
                    // connection window can outlive it.
                    var win = new ZowofConnectWindow();
                    win.Show();
                    StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.OpenZowofConnectTip");
                }
                else
                {
                    var win = new ConnectionWindow();
                    win.Show();
                    StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.OpenConnectionWindowTip");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenConnectionFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenBulkSender_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new WhatsAppSender();
                win.Show();
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.OpenSenderTip");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenBulkSenderFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OpenQuickSend_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Modal with this window as Owner, so the hub is blocked until the quick-send
                // dialog closes.
                var win = new QuickSendWindow { Owner = this };
                win.ShowDialog();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenQuickSendFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void RepliesManager_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The replies manager receives its own new DatabaseHelper rather than this
                // window's OrdersDb.
                var win = new RepliesManagerWindow(new DatabaseHelper());
                win.Show();
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.AutoRepliesTip");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenRepliesFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AiSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new AiSettingsWindow { Owner = this };
                dlg.ShowDialog();
                // Indicators are refreshed after the dialog closes, whatever its result, so a
                // changed strategy or key shows at once.
                UpdateStatusIndicators();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenAiSettingsFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AiCampaignHelper_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new AiCampaignHelperDialog { Owner = this };
                dlg.ShowDialog();
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.GenerateOfferTip");
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenOfferGeneratorFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void TestPush_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new TestPushDialog { Owner = this };
                dlg.ShowDialog();
                RefreshList();  // في حال تم حفظ طلب اعتماد
                // Also refreshes the badges, since a test push can add an AI reply or a pending
                // order.
                UpdateStatusIndicators();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenTestDialogFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void AiStats_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The dashboard type is looked up by name at run time; when Type.GetType returns
                // null, an information box is shown instead of failing.
                var statsType = Type.GetType("QuateFen.Windows.WhatsApp.AiStatsDashboard");
                if (statsType != null)
                {
                    // The cast assumes the resolved type derives from Window; an exception from
                    // CreateInstance or the cast goes to the error box below.
                    var win = (Window)Activator.CreateInstance(statsType);
                    win.Owner = this;
                    win.ShowDialog();
                }
                else
                {
                    MessageBox.Show(
                        QuateFen.Helper.Loc.T("Msg.WhatsApp.StatsScreenNotBuilt"),
                        QuateFen.Helper.Loc.T("Common.Unavailable"),
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenStatsFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        // ─── تحميل الطلبات المعلقة ───
        private void RefreshList()
        {
            try
            {
                // At most 200 pending orders are loaded; the collection is cleared and refilled,
                // so rows added live are replaced by the database view.
                var list = _db.ListByStatus(WhatsAppOrderStatus.Pending, 200);
                _orders.Clear();
                foreach (var o in list) _orders.Add(o);
                PendingBadge.Text = list.Count.ToString();
                StatusText.Text = list.Count == 0
                    ? QuateFen.Helper.Loc.T("Ui.WhatsAppOrdersWindow.NoPendingOrders")
                    : QuateFen.Helper.Loc.F("Ui.WhatsAppOrdersWindow.PendingCount", list.Count);
                // Selecting index 0 raises OrdersDG_SelectionChanged, which fills the detail pane;
                // an empty list clears it directly, because there is no selection change to do
                // that.
                if (list.Count > 0) OrdersDG.SelectedIndex = 0;
                else ClearDetail();
            }
            catch (Exception ex)
            {
                StatusText.Text = QuateFen.Helper.Loc.F("Ui.WhatsAppOrdersWindow.ReadError", ex.Message);
            }
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e) => RefreshList();

        private void AiSettingsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new AiSettingsWindow { Owner = this };
                // The engine restarts only when the dialog returns true. Stop comes first because
                // Start does nothing while the engine is already running, so the new settings
                // would not load otherwise.
                if (dlg.ShowDialog() == true)
                {
                    AiReplyEngine.Instance.Stop();
                    AiReplyEngine.Instance.Start();
                    // Settings are reloaded here to show the strategy that was actually saved.
                    StatusText.Text = "✓ تم تطبيق إعدادات AI الجديدة — Strategy=" + AiSettings.Load().Strategy;
                }
            }
            catch (Exception ex) { StatusText.Text = "خطأ في فتح إعدادات AI: " + ex.Message; }
        }

        private void AiCampaignBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dlg = new AiCampaignHelperDialog { Owner = this };
                dlg.ShowDialog();
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.CampaignSendTip");
            }
            catch (Exception ex) { StatusText.Text = "خطأ في فتح مولّد العروض: " + ex.Message; }
        }

        private void AiStatsBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike AiStats_Click, this refers to AiStatsDashboard directly, and errors go to
                // the status bar instead of a message box.
                var dlg = new AiStatsDashboard { Owner = this };
                dlg.ShowDialog();
            }
            catch (Exception ex) { StatusText.Text = "خطأ في فتح الإحصائيات: " + ex.Message; }
        }

        private void ReloadParserBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The status text changes only if ReloadParser returns without throwing.
                WhatsAppOrdersService.ReloadParser();
                StatusText.Text = QuateFen.Helper.Loc.T("Msg.WhatsApp.ParserUpdated");
            }
            catch (Exception ex)
            {
                StatusText.Text = "خطأ في تحديث الـ parser: " + ex.Message;
            }
        }

        private void TestPushBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The service is started first if needed, so the test dialog has a running
                // pipeline to push messages into.
                if (!WhatsAppOrdersService.IsRunning)
                    WhatsAppOrdersService.Initialize(null);

                var dlg = new TestPushDialog { Owner = this };
                dlg.ShowDialog();
                // Reloads the list in case the test produced a new pending order.
                RefreshList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.OpenTestScreenFailed", ex.Message),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void OrdersDG_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Runs on every selection change, including the one triggered by RefreshList; a null
            // selection clears all detail fields.
            _selectedOrder = OrdersDG.SelectedItem as WhatsAppOrder;
            if (_selectedOrder == null) { ClearDetail(); return; }
            CustNameBox.Text = _selectedOrder.CustomerName ?? "";
            PhoneBox.Text = _selectedOrder.PhoneNumber ?? "";
            AddressBox.Text = _selectedOrder.Address ?? "";
            RawMessageBox.Text = _selectedOrder.RawMessage ?? "";

            // ── Fill name from registered Customer by Numper_Phone ──
            // Match against local cache (fast, no DB hit). Compare digit-strings only.
            try
            {
                // A matching registered customer's name overrides the name parsed from the
                // message; lookup errors are swallowed, so the parsed name stays.
                if (!string.IsNullOrEmpty(_selectedOrder.PhoneNumber))
                {
                    var phone = LookupCustomerByPhone(_selectedOrder.PhoneNumber);
                    if (phone != null && !string.IsNullOrWhiteSpace(phone.Name))
                    {
                        CustNameBox.Text = phone.Name;
                        StatusText.Text = QuateFen.Helper.Loc.F(
                            "Ui.WhatsAppOrdersWindow.RegisteredCustomer", phone.Name);
                    }
                }
            }
            catch { }

            // تسعير التوصيل من الاعدادات (تلقائي)
            try
            {
                // Reads the locally tracked config first to avoid a query, and falls back to the
                // first stored config.
                var cfg = My.Entities.Configs.Local.FirstOrDefault()
                          ?? My.Entities.Configs.FirstOrDefault();
                // Formatted with two decimals, so a ServiceDelivery of 5 shows as "5.00"; with no
                // config the price is "0.00".
                DeliveryPriceBox.Text = cfg != null ? cfg.ServiceDelivery.ToString("F2") : "0.00";
            }
            catch { DeliveryPriceBox.Text = "0.00"; }
            // The delivery man is cleared on each selection, so a name typed for one order does
            // not carry over to the next.
            DeliveryManBox.Text = "";

            // تحميل البنود في الجدول القابل للتحرير
            _selectedItems.Clear();
            // An order with null Items leaves the grid empty, and ConfirmBtn_Click will then
            // refuse it.
            if (_selectedOrder.Items != null)
                foreach (var it in _selectedOrder.Items) _selectedItems.Add(it);
            // Called directly as well, because the CollectionChanged handler only runs later at
            // Background priority.
            UpdateTotal();
        }

        /// <summary>
        /// Find a registered Customer whose Numper_Phone matches the incoming phone
        /// (exact, digit-only, then last-9-digits comparison).
        /// </summary>
        private static Customer LookupCustomerByPhone(string phone)
        {
            // Returns null for blank input, for a number with no digits, or when no customers are
            // loaded locally; only the tracked cache is searched, never the database.
            if (string.IsNullOrWhiteSpace(phone)) return null;
            string digits = new string(phone.Where(char.IsDigit).ToArray());
            if (digits.Length == 0) return null;

            var cache = My.Entities.Customers.Local;
            if (cache == null || cache.Count == 0) return null;

            // First pass: exact match (handles already-digit phones)
            var hit = cache.FirstOrDefault(c => c != null && c.Numper_Phone == phone);
            // The first pass compares the raw text, so a stored number with the same spaces and
            // signs matches.
            if (hit != null) return hit;

            // Second pass: digit-only compare
            hit = cache.FirstOrDefault(c =>
                c != null && c.Numper_Phone == digits);
            // The second pass compares the incoming digits with the stored value as written, so it
            // matches only stored numbers that are already digits only.
            if (hit != null) return hit;

            // Third pass: suffix-compare (last 9 digits)
            if (digits.Length >= 9)
            {
                // The third pass compares the last nine digits. For example, "+966 55 123 4567"
                // gives digits "966551234567" and suffix "551234567", which matches a stored
                // "0551234567". Stored values shorter than nine characters are skipped.
                string suffix = digits.Substring(digits.Length - 9);
                hit = cache.FirstOrDefault(c =>
                    c != null &&
                    !string.IsNullOrEmpty(c.Numper_Phone) &&
                    c.Numper_Phone.Length >= 9 &&
                    new string(c.Numper_Phone.Where(char.IsDigit).ToArray()).EndsWith(suffix, StringComparison.Ordinal));
            }
            return hit;
        }

        /// <summary>
        /// Resets _selectedOrder as well as the fields, so the confirm and reject handlers do
        /// nothing until a row is selected again.
        /// </summary>
        private void ClearDetail()
        {
            _selectedOrder = null;
            CustNameBox.Text = PhoneBox.Text = AddressBox.Text = RawMessageBox.Text = "";
            DeliveryPriceBox.Text = "0.00";
            DeliveryManBox.Text = "";
            _selectedItems.Clear();
            TotalDisplay.Text = "0.00";
        }

        // ─── حساب الاجمالي ───
        private void UpdateTotal()
        {
            // Sums each item's LineTotal; an empty list shows "0.00".
            decimal sum = 0;
            foreach (var it in _selectedItems)
            {
                sum += it.LineTotal;
            }
            TotalDisplay.Text = sum.ToString("F2");
        }

        // ─── ربط بند بصنف من المنيو ───
        private void LinkMenuBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button sits inside an ItemsDG row, so its DataContext is that row's item;
            // anything else exits quietly.
            var btn = sender as Button;
            var item = btn?.DataContext as WhatsAppOrderItem;
            if (item == null) return;
            var dlg = new MenuPickerDialog(item);
            dlg.Owner = this;
            if (dlg.ShowDialog() == true && dlg.SelectedMenu != null)
            {
                item.MenuId = dlg.SelectedMenu.ID;
                item.DisplayName = dlg.SelectedMenu.Name;
                // A positive price already on the item is kept; the menu price is used only when
                // the price is missing or zero or below.
                if (!item.UnitPrice.HasValue || item.UnitPrice.Value <= 0)
                    item.UnitPrice = dlg.SelectedMenu.Price;

                // اعادة رسم الصف
                try
                {
                    // Pending cell and row edits are committed first; a failure there is ignored.
                    ItemsDG.CommitEdit(DataGridEditingUnit.Cell, exitEditingMode: true);
                    ItemsDG.CommitEdit(DataGridEditingUnit.Row, exitEditingMode: true);
                }
                catch { }
                // The refresh is queued at Background priority so it runs after the commit has
                // finished; if the refresh throws, the total is still recalculated.
                Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                    (Action)(() =>
                    {
                        try { ItemsDG.Items.Refresh(); UpdateTotal(); }
                        catch { try { UpdateTotal(); } catch { } }
                    }));
            }
        }

        // ─── تغيير النمط ───
        private void ModeCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes before load, including the SelectedIndex set in the constructor.
            if (!IsLoaded) return;
            var item = ModeCombo.SelectedItem as ComboBoxItem;
            if (item == null) return;
            int tagVal;
            // A missing or non-numeric Tag parses to 0, which is cast to WhatsAppMode.
            int.TryParse(item.Tag?.ToString() ?? "0", out tagVal);
            WhatsAppMode newMode = (WhatsAppMode)tagVal;
            // Choosing the mode that is already active does nothing, so the service is not
            // restarted.
            if (newMode == WhatsAppModeSelector.Current) return;

            WhatsAppModeSelector.Set(newMode);

            // أعد تهيئة الخدمة بالنمط الجديد
            try
            {
                // The service is shut down and initialized again so it picks up the mode just
                // saved.
                WhatsAppOrdersService.Shutdown();
                WhatsAppOrdersService.Initialize(null);
                string modeName = newMode == WhatsAppMode.Vps ? "Zowof (VPS)" : "Humanlike (Selenium)";
                StatusText.Text = QuateFen.Helper.Loc.F(
                    "Ui.WhatsAppOrdersWindow.ModeSwitchedTo", modeName);
            }
            catch (Exception ex)
            {
                StatusText.Text = QuateFen.Helper.Loc.F(
                    "Ui.WhatsAppOrdersWindow.ModeSwitchError", ex.Message);
            }
        }

        // ── إعادة رسم الجدول بعد تعديل الكمية في DataGrid ──
        private void ItemsDG_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // Cancelled edits are ignored. On commit, the refresh and total are queued because the
            // edited value has not yet been written to the item when this event fires.
            if (e.EditAction != DataGridEditAction.Commit) return;
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                (Action)(() =>
                {
                    try { ItemsDG.Items.Refresh(); UpdateTotal(); } catch { }
                }));
        }

        // ─── اعتماد الطلب ───
        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in order — selection, open shift, logged-in account, at least one item,
            // every item linked — and the first failure returns.
            if (_selectedOrder == null) return;

            // تحقق الوردية
            if (My.CurrentShift == null)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.T("Msg.WhatsAppOrdersWindow.OpenShiftFirst"),
                    QuateFen.Helper.Loc.T("Msg.WhatsApp.ShiftNotOpenTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (My.Account == null)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.T("Msg.WhatsApp.NoLoggedInUser"),
                    QuateFen.Helper.Loc.T("Common.Error"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // استلام التعديلات من الحقول
            _selectedOrder.CustomerName = CustNameBox.Text?.Trim();
            _selectedOrder.PhoneNumber = PhoneBox.Text?.Trim();
            _selectedOrder.Address = AddressBox.Text?.Trim();
            // The edits are copied into the order before the item checks, so the order object
            // keeps them even when confirmation stops at a warning.
            _selectedOrder.Items = _selectedItems.ToList();

            if (_selectedItems.Count == 0)
            {
                MessageBox.Show(
                    QuateFen.Helper.Loc.T("Msg.WhatsApp.NoItemsInOrder"),
                    QuateFen.Helper.Loc.T("Common.Warning"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // تحقق هل هناك بنود غير مرتبطة بأصناف
            var missing = _selectedItems.Where(i => i.MenuId == null).ToList();
            // Lists the unlinked items by raw text, then display name, then "?", joined with a
            // newline and a bullet.
            if (missing.Count > 0)
            {
                var names = string.Join("\n• ", missing.Select(u => u.RawText ?? u.DisplayName ?? "?"));
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.ItemsNotLinked", names),
                    QuateFen.Helper.Loc.T("Msg.WhatsApp.IncompleteLinkTitle"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // If the delivery text cannot be parsed under the current culture, TryParse leaves
            // delivery at 0, so a bad entry confirms with no delivery charge.
            decimal delivery; decimal.TryParse(DeliveryPriceBox.Text?.Trim(), out delivery);
            string dman = DeliveryManBox.Text?.Trim();

            var result = WhatsAppOrderConfirmer.Confirm(_selectedOrder, delivery, dman);

            if (!result.Success)
            {
                // A failed confirmation is stored as Failed with the error text, so the order
                // leaves the pending list after the refresh below.
                _db.UpdateStatus(_selectedOrder.Id, WhatsAppOrderStatus.Failed, null, result.Error);
                MessageBox.Show(
                    QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.ConfirmFailed", result.Error),
                    QuateFen.Helper.Loc.T("Common.Error"), MessageBoxButton.OK, MessageBoxImage.Error);
                RefreshList();
                return;
            }

            // On success the order is marked Confirmed together with the waiting-bill id that the
            // confirmer returned.
            _db.UpdateStatus(_selectedOrder.Id, WhatsAppOrderStatus.Confirmed,
                             result.WaitingBillId, null);

            // Warnings do not block confirmation; they are added to the success message, joined
            // with a newline and a bullet.
            string extra = result.Warnings.Count > 0
                ? "\n\n" + QuateFen.Helper.Loc.F(
                    "Msg.WhatsAppOrdersWindow.WarningsBlock",
                    string.Join("\n• ", result.Warnings))
                : "";
            MessageBox.Show(
                QuateFen.Helper.Loc.F("Msg.WhatsAppOrdersWindow.ConfirmedAddedToDelivery",
                    result.WaitingBillId) + extra,
                QuateFen.Helper.Loc.T("Msg.WhatsApp.ConfirmedTitle"),
                MessageBoxButton.OK, MessageBoxImage.Information);
            RefreshList();
        }

        private void RejectBtn_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedOrder == null) return;
            if (MessageBox.Show(
                    QuateFen.Helper.Loc.T("Msg.WhatsApp.ConfirmRejectOrder"),
                    QuateFen.Helper.Loc.T("WhatsApp.AiStatsDashboard.Filter.Refusal"),
                    MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                return;

            // Rejection happens only after the user answers Yes; the order is marked Rejected with
            // no bill id or error, and the reload removes it from the list.
            _db.UpdateStatus(_selectedOrder.Id, WhatsAppOrderStatus.Rejected, null, null);
            RefreshList();
        }
    }
}
