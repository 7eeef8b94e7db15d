/*
 * Fills sample customer messages and pushes one through WhatsAppOrdersService.PushManual, to check
 * order detection without real WhatsApp traffic. PushBtn_Click starts the service if needed and
 * subscribes a one-shot OrderAdded handler. It then sends the message and, at Background
 * dispatcher priority, reports either the captured order or that no order was detected.
 */
using System;
using System.Windows;
using QuateFen.Helper;
using static QuateFen.My;

namespace QuateFen.Windows.WhatsApp
{
    /// <summary>
    /// حوار مساعد ليدوياً لتجربة dedup والـ parser بدون أي دفع واتساب فعلي.
    /// قالب رسائل جاهز + الدفع عبر WhatsAppOrdersService.PushManual.
    /// </summary>
    public partial class TestPushDialog : Window
    {
        public TestPushDialog()
        {
            InitializeComponent();
            // تطبيق الشاشة المُختارة
            try { App.ApplyScreenOverride(this); } catch (Exception) { }
        }

        private void TemplateOrder_Click(object sender, RoutedEventArgs e)
        {
            BodyBox.Text =
                "السلام عليكم" + "\n"
                + "عاوز:" + "\n"
                + "3 برجر دبل" + "\n"
                + "2 بطاطس" + "\n"
                + "1 كولا" + "\n"
                + "العنوان: 14 شارع التحرير، الدور 3 شقة 8";
            NameBox.Text = "محمد علي";
        }

        private void TemplateQuestion_Click(object sender, RoutedEventArgs e)
        {
            BodyBox.Text =
                "صباح الخير" + "\n"
                + "محتاج اعرف هل المطعم بيفتح يوم الجمعة الصبح ولا الظهر؟" + "\n"
                + "وشكراً";
            NameBox.Text = "زبون استفسار";
        }

        /// <summary>
        /// This sample uses Arabic-Indic digits for quantities and the address, unlike the Western
        /// digits in TemplateOrder_Click.
        /// </summary>
        private void TemplateArabicDigits_Click(object sender, RoutedEventArgs e)
        {
            BodyBox.Text =
                "عاوز اطلب:" + "\n"
                + "٢ برجر" + "\n"
                + "١ بطاطس" + "\n"
                + "العنوان: ٥ شارع الجمهورية";
            NameBox.Text = "عميل أرقام عربية";
        }

        private void PushBtn_Click(object sender, RoutedEventArgs e)
        {
            var mobile = (PhoneBox.Text ?? "").Trim();
            var name = (NameBox.Text ?? "").Trim();
            var body = BodyBox.Text ?? "";

            // Only the trimmed mobile and the body are required, and a blank name is still pushed.
            // The body is passed untrimmed.
            if (string.IsNullOrEmpty(mobile) || string.IsNullOrWhiteSpace(body))
            {
                ResultText.Text = Loc.T("Msg.WhatsApp.FillMobileAndMessage");
                ResultText.Foreground = System.Windows.Media.Brushes.Orange;
                return;
            }

            var fromStr = mobile.Contains("@") ? mobile : (mobile + "@c.us");

            try
            {
                // الحوار نفسه يضمن تهيئة WhatsAppOrdersService لو الخدمة متوقفة.
                if (!WhatsAppOrdersService.IsRunning)
                {
                    WhatsAppOrdersService.Initialize();
                }

                // نستقبل أي إضافة جديدة يفعلها الـ Orchestrator ونعرض ملخصها (ID + عدد الأصناف + الثقة).
                WhatsAppOrder captured = null;
                Action<WhatsAppOrder> handler = null;
                // The handler detaches itself on the first OrderAdded, so only the first order
                // raised after subscribing is captured.
                handler = order =>
                {
                    captured = order;
                    OrdersOrchestrator.Instance.OrderAdded -= handler;
                };
                OrdersOrchestrator.Instance.OrderAdded += handler;

                WhatsAppOrdersService.PushManual(fromStr, name, body);

                // نعرض النتيجة بعد ما الـ Dispatcher يخلص الشغل الحالي، بدون blocking thread تبع الـ UI
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new Action(() =>
                {
                    // Detaching again here covers the case where no order was raised, so the
                    // handler does not outlive this push. Only an order raised before this
                    // background callback runs is reported.
                    OrdersOrchestrator.Instance.OrderAdded -= handler;
                    if (captured != null)
                    {
                        ResultText.Text = Loc.F("Ui.TestPushDialog.OrderCreated", captured.Id, captured.Items.Count, captured.ParserConfidence);
                        ResultText.Foreground = System.Windows.Media.Brushes.LightGreen;
                    }
                    else
                    {
                        ResultText.Text = Loc.T("Msg.WhatsApp.NotDetectedAsOrder");
                        ResultText.Foreground = System.Windows.Media.Brushes.Orange;
                    }
                }));
            }
            catch (Exception ex)
            {
                // Failures from Initialize or PushManual are shown in red in the dialog instead of
                // propagating.
                ResultText.Text = Loc.F("Ui.TestPushDialog.ErrorPrefix", ex.Message);
                ResultText.Foreground = System.Windows.Media.Brushes.Red;
            }
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            // Closing always reports DialogResult true, whether or not anything was pushed.
            DialogResult = true;
            Close();
        }
    }
}
