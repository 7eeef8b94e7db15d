/*
 * Draws the printer routing map as a WPF window: a cashier node, a column of printers, then a
 * column of departments (groups), joined left to right by curved arrow links. On load it seeds
 * legacy routing and builds view models from the non-deleted groups and the installed printers
 * through PrinterRouting. Drawing the links is queued on the dispatcher so node positions are
 * known by then. Each node template registers its element in _nodeVisual through Node_Loaded, and
 * RedrawLinks uses that map to find anchor points. Hover fades unrelated links, zoom and hand
 * panning act on GraphScroller, and every binding change saves, invalidates the routing cache,
 * rebuilds the models and redraws.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using QuateFen.Helper;
using QuateFen.Model;
using Colors = System.Windows.Media.Colors;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using Ellipse = System.Windows.Shapes.Ellipse;
using Path = System.Windows.Shapes.Path;
using Polygon = System.Windows.Shapes.Polygon;
using Shape = System.Windows.Shapes.Shape;

namespace QuateFen.Windows.Printers
{
    /// <summary>
    /// خريطة الطابعات والأقسام: [الكاشير] ─▸ [الطابعة] ─▸ [القسم]
    /// الطابعات في عمود، والأقسام في عمود بعدها، والخطوط تُرسم يسار ← يمين.
    /// </summary>
    public partial class PrinterRoutingWindow : Window
    {
        /// <summary>خط مرسوم بين عقدتين مع كل أجزائه المرسومة.</summary>
        public sealed class LinkVisual
        {
            /// <summary>
            /// Each end is compared by reference in IsRelated: From is either the CashierNode
            /// element or a PrinterNodeVm, and To is a PrinterNodeVm or a DeptNodeVm.
            /// </summary>
            public object From;
            public object To;
            /// <summary>
            /// This is a resource key, resolved through SetResourceReference, so a theme swap
            /// recolours the link without a redraw.
            /// </summary>
            public string ColorKey;
            public bool Dashed;
            public Path Line;
            public Polygon Arrow;
            /// <summary>
            /// Holds the line, the arrow and the exit dot, so ApplyHighlight can set one opacity on
            /// all the shapes of a link together.
            /// </summary>
            public List<Shape> Parts = new List<Shape>();
        }

        /// <summary>
        /// SetZoom clamps every request to these bounds, and UpdateZoomUi disables the matching
        /// button once a bound is reached.
        /// </summary>
        public const double MinZoom = 0.4;
        public const double MaxZoom = 2.0;
        public const double ZoomStep = 0.1;

        public RoutingGraphVm Vm { get; } = new RoutingGraphVm();
        public IReadOnlyList<LinkVisual> Links => _links;
        public double Zoom => _zoom;

        /// <summary>
        /// Maps a node's data context to its rendered element. Node_Loaded fills it, and
        /// Node_Unloaded and RebuildViewModel empty it. RedrawLinks skips any node missing from it.
        /// </summary>
        private readonly Dictionary<object, FrameworkElement> _nodeVisual = new Dictionary<object, FrameworkElement>();
        private readonly List<LinkVisual> _links = new List<LinkVisual>();
        /// <summary>
        /// Collapses many ScheduleRedraw calls made in one layout pass into a single queued redraw.
        /// </summary>
        private bool _redrawPending;
        private double _zoom = 1.0;
        /// <summary>
        /// The printer whose bind popup is open. BindPopupDone_Click reads it and then clears it.
        /// </summary>
        private PrinterNodeVm _popupPrinter;

        // العقدة قيد التمرير (الكاشير أو طابعة أو قسم)
        private object _hover;

        // ملاءمة أول رسم مرة واحدة، وألا تُلغيها إعادة بناء لاحقة
        private bool _autoFitDone;

        // سحب الرسم باليد من الخلفية
        private bool _panning;
        /// <summary>
        /// The mouse position and scroll offsets at drag start. Each move computes offsets from
        /// these absolute values rather than adding small steps.
        /// </summary>
        private Point _panStart;
        private double _panH;
        private double _panV;

        public PrinterRoutingWindow()
        {
            InitializeComponent();
            DataContext = Vm;
            StrictModeCheck.IsChecked = PrinterRoutingStrictSelector.Current;
            ApplyCanvasDotGrid();
            Loaded += PrinterRoutingWindow_Loaded;
            // Any resize moves the node anchors, so the links have to be redrawn.
            SizeChanged += (s, e) => ScheduleRedraw();
            PreviewKeyDown += PrinterRoutingWindow_PreviewKeyDown;
            UpdateZoomUi();
        }

        /// <summary>شبكة نقاط لمساحة اللوحة، تتبع لون القالب التابع للوحة.</summary>
        private void ApplyCanvasDotGrid()
        {
            try
            {
                // Gray is the fallback when the resource is missing or is not a plain
                // SolidColorBrush.
                Color seed = Colors.Gray;
                if (TryFindResource("TextSecondary") is SolidColorBrush secondary)
                    seed = secondary.Color;
                var dot = new SolidColorBrush(seed) { Opacity = 0.35 };
                // Draws one dot of radius 1.4 in the corner of a 22×22 tile. Repeating that tile
                // places a dot every 22 units in both directions.
                var pattern = new GeometryDrawing(dot, null,
                    new EllipseGeometry(new Point(1.4, 1.4), 1.4, 1.4));
                var brush = new DrawingBrush(pattern)
                {
                    TileMode = TileMode.Tile,
                    Viewbox = new Rect(0, 0, 22, 22),
                    ViewboxUnits = BrushMappingMode.Absolute,
                    Stretch = Stretch.None,
                    Viewport = new Rect(0, 0, 22, 22),
                    ViewportUnits = BrushMappingMode.Absolute
                };
                // The brush never changes after this point, so it is frozen before being assigned.
                brush.Freeze();
                GraphHost.Background = brush;
            }
            catch { /* الخلفية زينة فقط */ }
        }

        private void PrinterRoutingWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Legacy settings are seeded before the first build so that ResolveForGroup and
            // UsesLegacyFallback can see them. The groups are read first: opened from Settings or
            // the printer setup, nothing else has loaded them.
            try { My.Entities.Groups.Load(); PrinterRouting.SeedFromLegacy(); } catch { }
            // The models are built first and the links drawn later, because links need the node
            // elements that the item templates create from these models.
            RebuildViewModel();
            ScheduleRedraw();
        }

        /// <summary>مفتاح لون الطابعة رقم index في الموارد، أو لون الخطر للطابعة غير المثبتة.</summary>
        public static string SeriesKeyFor(int index, bool installed)
        {
            // The colour key cycles through the series, for example index 0 gives Series1 and
            // index 9 gives 9 % 8 + 1 = Series2. An uninstalled printer always gets DangerRed,
            // whatever its index.
            if (!installed) return "DangerRed";
            return "Series" + (index % SeriesCount + 1);
        }

        /// <summary>عدد ألوان السلاسل في الموارد.</summary>
        private const int SeriesCount = 8;

        /// <summary>طول رأس السهم عند مدخل العقدة.</summary>
        private const double ArrowLength = 11;

        /// <summary>بناء نماذج العرض من الأقسام المُوجَّهة والطابعات المُسجَّلة.</summary>
        private void RebuildViewModel()
        {
            // The old elements and view models are discarded here, so the map and the hover
            // reference would otherwise point at stale objects.
            _nodeVisual.Clear();
            _hover = null;
            Vm.Printers.Clear();
            Vm.Departments.Clear();

            List<string> installed = PrinterRouting.InstalledPrinters();
            string windowsDefault = PrinterRouting.WindowsDefaultPrinter();

            // Local holds the groups Loaded read from the database, with any added since.
            List<Group> groups = My.Entities.Groups.Local
                .Where(g => !g.Deleted)
                .OrderBy(g => g.Type_Group)
                .ToList();

            // ── الأقسام غير المحذوفة مع الطابعات التي توجَّه إليها ───────────
            var deptVms = new List<DeptNodeVm>();
            // Every department keeps its resolved printer list. IsLegacyOnly records whether that
            // routing came only from the legacy fallback.
            foreach (Group g in groups)
            {
                List<string> resolved = PrinterRouting.ResolveForGroup(g);
                var vm = new DeptNodeVm
                {
                    GroupId = g.ID,
                    Group = g,
                    Name = g.Type_Group,
                    Section = g.Section,
                    IsLegacyOnly = PrinterRouting.UsesLegacyFallback(g.ID)
                };
                foreach (string p in resolved)
                    vm.Printers.Add(p);
                deptVms.Add(vm);
            }

            // ── الطابعات: المثبتة أولاً، ثم ما نُسب إلى قسم وليس مثبتاً ───────
            var allPrinters = new List<string>(installed);
            // Printers named by a department but not installed are appended after the installed
            // ones, with names deduplicated case-insensitively.
            foreach (DeptNodeVm d in deptVms)
                foreach (string p in d.Printers)
                    if (!allPrinters.Any(n => string.Equals(n, p, StringComparison.OrdinalIgnoreCase)))
                        allPrinters.Add(p);

            // المربوطة بقسم أولاً ثم غير المربوطة، مع الحفاظ على الترتيب داخل كل مجموعة
            Func<string, bool> isBound = name => deptVms.Any(d =>
                d.Printers.Any(p => string.Equals(p, name, StringComparison.OrdinalIgnoreCase)));
            // This is a stable partition: bound printers come first, and each group keeps its
            // prior order. For example, installed [A, B, C] with only C bound gives [C, A, B].
            List<string> printerOrder = allPrinters
                .Select((n, i) => new { n, i, bound = isBound(n) })
                .OrderBy(x => x.bound ? 0 : 1)
                .ThenBy(x => x.i)
                .Select(x => x.n)
                .ToList();

            // ── الأقسام: حسب أول طابعة لها في العمود، ثم الأقل طابعات ───────
            Func<DeptNodeVm, int> firstPrinterIndex = d =>
            {
                // A department with no printers keeps int.MaxValue, which sorts it after every
                // routed department.
                int best = int.MaxValue;
                foreach (string p in d.Printers)
                {
                    int idx = printerOrder.FindIndex(x => string.Equals(x, p, StringComparison.OrdinalIgnoreCase));
                    if (idx >= 0 && idx < best) best = idx;
                }
                return best;
            };
            // Departments sort by the column position of their first printer, then by fewer
            // printers, then by their original name order. For example, X printing on [A] and Y
            // printing on [A, B] both have key 0, so X comes first.
            List<DeptNodeVm> ordered = deptVms
                .Select((d, i) => new { d, i, k = firstPrinterIndex(d) })
                .OrderBy(x => x.k)
                .ThenBy(x => x.d.Printers.Count)
                .ThenBy(x => x.i)
                .Select(x => x.d)
                .ToList();

            foreach (DeptNodeVm d in ordered)
                Vm.Departments.Add(d);

            // The counter advances only for installed printers, so uninstalled ones use no series
            // colour. Installed A and B around an uninstalled Z get Series1 and Series2.
            int printerIndex = 0;
            foreach (string pname in printerOrder)
            {
                bool installedNow = installed.Any(n =>
                    string.Equals(n, pname, StringComparison.OrdinalIgnoreCase));
                var pvm = new PrinterNodeVm
                {
                    Name = pname,
                    IsInstalled = installedNow,
                    IsWindowsDefault = !string.IsNullOrEmpty(windowsDefault) &&
                                        string.Equals(pname, windowsDefault, StringComparison.OrdinalIgnoreCase),
                    SeriesKey = SeriesKeyFor(printerIndex, installedNow)
                };
                if (installedNow) printerIndex++;

                // Chips are added in department column order, which keeps each printer's chip list
                // in line with the right-hand column.
                foreach (DeptNodeVm d in ordered)
                {
                    if (d.Printers.Any(p => string.Equals(p, pname, StringComparison.OrdinalIgnoreCase)))
                        pvm.Departments.Add(new DeptChipVm { Department = d, PrinterName = pname });
                }
                Vm.Printers.Add(pvm);
            }

            // Counts departments whose HasNoPrinter is true. The unrouted part of the summary is
            // appended only when this count is above zero.
            int unrouted = Vm.Departments.Count(d => d.HasNoPrinter);
            SummaryText.Text = Loc.F("Printers.Routing.Summary", Vm.Printers.Count, Vm.Departments.Count) +
                               (unrouted > 0 ? " · " + Loc.F("Printers.Routing.SummaryUnrouted", unrouted) : "");

            // بطاقات الإحصاء في الأعلى
            StatPrinters.Content = Vm.Printers.Count;
            StatGroups.Content = Vm.Departments.Count;
            StatUnrouted.Content = unrouted;
        }

        // ── تثبيت الألوان من الموارد ──────────────────────────────────────────
        private void Node_Loaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement fe) || fe.DataContext == null) return;
            // The indexer overwrites, so a reloaded element for the same data context replaces the
            // earlier mapping.
            _nodeVisual[fe.DataContext] = fe;

            if (fe.DataContext is PrinterNodeVm pv)
            {
                // لون السلسلة كمرجع مورد حتى يتبع تبديل القالب
                foreach (Border sw in Descendants<Border>(fe).Where(b =>
                    (b.Tag as string) == "series"))
                {
                    // A resource reference, not a copied brush, so a theme change updates the
                    // swatch colour.
                    sw.SetResourceReference(Border.BackgroundProperty, pv.SeriesKey);
                }
            }
            // Every node load requests a redraw. The pending flag merges these into one.
            ScheduleRedraw();
        }

        private void Node_Unloaded(object sender, RoutedEventArgs e)
        {
            if (!(sender is FrameworkElement fe) || fe.DataContext == null) return;
            _nodeVisual.Remove(fe.DataContext);
        }

        /// <summary>كل الأبناء من النوع المطلوب في شجرة العرض.</summary>
        private static IEnumerable<T> Descendants<T>(DependencyObject root) where T : DependencyObject
        {
            // Walks the tree depth-first in pre-order, yielding each match before its descendants.
            int n = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < n; i++)
            {
                DependencyObject c = VisualTreeHelper.GetChild(root, i);
                if (c is T hit) yield return hit;
                foreach (T deeper in Descendants<T>(c))
                    yield return deeper;
            }
        }

        // ── رسم الروابط بعد اكتمال التخطيط ────────────────────────────────────
        private void ScheduleRedraw()
        {
            // A redraw is already queued, and it will see this change too.
            if (_redrawPending) return;
            _redrawPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is reset before drawing, so a request made during RedrawLinks queues a
                // fresh pass.
                _redrawPending = false;
                RedrawLinks();
            }), System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public void RedrawLinks()
        {
            try
            {
                LinkCanvas.Children.Clear();
                _links.Clear();
                // A zero width means layout has not run yet. Nothing is drawn, and a later
                // SizeChanged or Node_Loaded triggers another attempt.
                if (LinkCanvas.ActualWidth <= 0) return;

                FrameworkElement cashierAnchor = CashierNode;

                // كم طابعة تطبع كل قسم، وكم خطاً رُسم إليه حتى الآن — لتفريق نقاط الدخول
                var deptPrinterCount = new Dictionary<DeptNodeVm, int>();
                // Counts the incoming links of each department, with TryGetValue supplying 0 on
                // first sight. RedrawLinks uses this total and the running seen count to space the
                // entry points.
                var deptLinksSeen = new Dictionary<DeptNodeVm, int>();
                foreach (PrinterNodeVm p in Vm.Printers)
                    foreach (DeptChipVm c in p.Departments)
                    {
                        if (c.Department == null) continue;
                        deptPrinterCount.TryGetValue(c.Department, out int n0);
                        deptPrinterCount[c.Department] = n0 + 1;
                    }

                // Only printers with a visual are counted, so the spread on the cashier's edge
                // matches the number of links actually drawn.
                int pCount = Vm.Printers.Count(p => _nodeVisual.ContainsKey(p));
                int pArt = 0;
                foreach (PrinterNodeVm pv in Vm.Printers)
                {
                    if (!_nodeVisual.TryGetValue(pv, out FrameworkElement pfe)) continue;
                    // كل خط يخرج من نقطة مختلفة على حافة الكاشير
                    Point a = AnchorEnd(cashierAnchor, Spread(pArt++, pCount, 10));

                    // الكاشير → طابعة
                    DrawLink(a, AnchorStart(pfe, 0), pv.SeriesKey, !pv.IsInstalled, CashierNode, pv);

                    // طابعة → الأقسام التي تطبعها
                    foreach (DeptChipVm chip in pv.Departments)
                    {
                        if (chip.Department == null) continue;
                        if (!_nodeVisual.TryGetValue(chip.Department, out FrameworkElement dfe)) continue;
                        int dCount = deptPrinterCount[chip.Department];
                        deptLinksSeen.TryGetValue(chip.Department, out int seen);
                        deptLinksSeen[chip.Department] = seen + 1;
                        // Every printer leaves from the middle of its right edge. Each
                        // department's entry points are spread by 9, so a department printed by
                        // two printers receives links at -4.5 and +4.5.
                        DrawLink(AnchorEnd(pfe, 0), AnchorStart(dfe, Spread(seen, dCount, 9)),
                            pv.SeriesKey, !pv.IsInstalled, pv, chip.Department);
                    }
                }

                // New shapes start fully opaque, so the current hover state must be applied again
                // after a rebuild.
                ApplyHighlight();

                // أول رسم فقط: ملاءمة الخريطة لمساحة العرض
                if (!_autoFitDone && _links.Count > 0)
                {
                    // Fitting runs once and only after links exist. It is queued at Loaded
                    // priority so GraphRoot's size has settled, and later rebuilds leave the
                    // user's zoom alone.
                    _autoFitDone = true;
                    Dispatcher.BeginInvoke(new Action(FitToView),
                        System.Windows.Threading.DispatcherPriority.Loaded);
                }
            }
            catch { /* الرسم زينة فقط */ }
        }

        /// <summary>إزاحة رأسية متناظرة حول المنتصف لنقطة رقم i من count.</summary>
        private static double Spread(int i, int count, double gap)
            => count > 1 ? (i - (count - 1) / 2.0) * gap : 0;

        /// <summary>
        /// Returns the middle of the element's right edge, shifted by dy and mapped into LinkCanvas
        /// coordinates. AnchorStart does the same for the left edge.
        /// </summary>
        private Point AnchorEnd(FrameworkElement fe, double dy) =>
            fe.TransformToVisual(LinkCanvas).Transform(new Point(fe.ActualWidth, fe.ActualHeight / 2.0 + dy));

        private Point AnchorStart(FrameworkElement fe, double dy) =>
            fe.TransformToVisual(LinkCanvas).Transform(new Point(0, fe.ActualHeight / 2.0 + dy));

        private void DrawLink(Point a, Point b, string strokeKey, bool dashed, object from, object to)
        {
            // رأس السهم عند مدخل العقدة، والمنحنى ينتهي عند قاعدته
            var head = b;
            // The curve stops ArrowLength - 1 short of the tip, so it runs one unit into the
            // arrow's base and leaves no visible gap.
            Point target = new Point(b.X - ArrowLength + 1, b.Y);
            // Both control points sit half the horizontal distance in, giving an S-curve, with a
            // minimum of 40 when nodes are close or reversed. For example, a.X = 100 and target.X
            // = 400 give a bend of 150, so both control points lie at X = 250.
            double bend = Math.Max(40, (target.X - a.X) * 0.5);
            var figure = new PathFigure { StartPoint = a, IsClosed = false };
            figure.Segments.Add(new BezierSegment(
                new Point(a.X + bend, a.Y), new Point(target.X - bend, target.Y), target, true));
            PathGeometry geo = new PathGeometry();
            geo.Figures.Add(figure);
            geo.Freeze();

            var link = new LinkVisual { From = from, To = to, ColorKey = strokeKey, Dashed = dashed };
            var line = new Path
            {
                Data = geo,
                StrokeThickness = 2.5,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Flat
            };
            line.SetResourceReference(Shape.StrokeProperty, strokeKey);
            if (dashed)
                line.StrokeDashArray = new DoubleCollection { 4, 3 };
            LinkCanvas.Children.Add(line);
            link.Line = line;
            link.Parts.Add(line);

            // A right-pointing triangle with its tip at the node's edge, ArrowLength long and
            // ArrowLength high.
            var arrow = new Polygon
            {
                Points = new PointCollection
                {
                    head,
                    new Point(head.X - ArrowLength, head.Y - ArrowLength / 2),
                    new Point(head.X - ArrowLength, head.Y + ArrowLength / 2)
                }
            };
            arrow.SetResourceReference(Shape.FillProperty, strokeKey);
            LinkCanvas.Children.Add(arrow);
            link.Arrow = arrow;
            link.Parts.Add(arrow);

            // دائرة عند نقطة خروج الخط
            var dot = new Ellipse { Width = 10, Height = 10, StrokeThickness = 2 };
            // The card colour fills the dot while the link colour rings it. The ring is centred on
            // the exit point by offsetting half of the 10-unit size.
            dot.SetResourceReference(Shape.FillProperty, "CardBackground");
            dot.SetResourceReference(Shape.StrokeProperty, strokeKey);
            Canvas.SetLeft(dot, a.X - 5);
            Canvas.SetTop(dot, a.Y - 5);
            LinkCanvas.Children.Add(dot);
            link.Parts.Add(dot);

            _links.Add(link);
        }

        /// <summary>تمييز خطوط العقدة تحت التمرير.</summary>
        private void Node_MouseEnter(object sender, MouseEventArgs e)
        {
            var fe = sender as FrameworkElement;
            // For the cashier, the element itself is the hover key, because cashier links store
            // CashierNode as From. Other nodes use their view model.
            _hover = fe == CashierNode ? CashierNode : fe?.DataContext;
            ApplyHighlight();
        }

        private void Node_MouseLeave(object sender, MouseEventArgs e)
        {
            _hover = null;
            ApplyHighlight();
        }

        /// <summary>هل الخط مرتبط بالعقدة قيد التمرير؟</summary>
        public bool IsRelated(LinkVisual l, object node)
        {
            // Example: hovering department D, which printer P prints, keeps P→D through To. It
            // also keeps cashier→P through the name check below, while cashier→Q for a printer Q
            // that does not print D fades.
            if (node == null) return true;           // بلا تمرير: كل الخطوط طبيعية
            if (l.From == node || l.To == node) return true;
            // عند تمرير قسم: خط الكاشير إلى كل طابعة تطبع هذا القسم مرتبط به أيضاً
            if (node is DeptNodeVm dNode && l.To is PrinterNodeVm pv &&
                l.From == (object)CashierNode)
                return dNode.Printers.Any(p =>
                    string.Equals(p, pv.Name, StringComparison.OrdinalIgnoreCase));
            return false;
        }

        /// <summary>تعيين العقدة المُظلَّلة من خارج النافذة.</summary>
        public void SetHover(object node)
        {
            // Lets outside code drive the same highlighting as a mouse hover, and null restores
            // all links.
            _hover = node;
            ApplyHighlight();
        }

        /// <summary>تخفيت الخطوط غير المرتبطة وتعريض المرتبطة.</summary>
        private void ApplyHighlight()
        {
            foreach (LinkVisual l in _links)
            {
                bool rel = IsRelated(l, _hover);
                // Unrelated links fade to 0.12. Related links grow thicker and rise to z-index 2
                // only while something is hovered, so with no hover every link is 2.5 thick at
                // z-index 1.
                double opacity = rel ? 1.0 : 0.12;
                foreach (Shape part in l.Parts)
                    part.Opacity = opacity;
                l.Line.StrokeThickness = rel && _hover != null ? 3.5 : 2.5;
                Panel.SetZIndex(l.Line, rel && _hover != null ? 2 : 1);
            }
        }

        // ── التكبير ───────────────────────────────────────────────────────────

        /// <summary>تكبير/تصغير الخريطة مع الإبقاء على النقطة تحت المؤشر في موضعها.</summary>
        public void SetZoom(double z, Point? anchor = null)
        {
            // Clamps to the bounds and rounds to two decimals, so repeated 0.1 steps do not drift.
            // If the value is unchanged, only the labels and buttons are refreshed.
            z = Math.Round(Math.Max(MinZoom, Math.Min(MaxZoom, z)), 2);
            if (Math.Abs(z - _zoom) < 0.001)
            {
                UpdateZoomUi();
                return;
            }

            // The anchor defaults to the viewport centre. It is converted to unscaled content
            // coordinates using the old zoom. For example, offset 100 plus a.X 200 at zoom 1 gives
            // contentX 300, and at zoom 1.5 the new offset is 450 - 200 = 250, which keeps that
            // point under the cursor.
            Point a = anchor ?? new Point(GraphScroller.ViewportWidth / 2, GraphScroller.ViewportHeight / 2);
            double contentX = (GraphScroller.HorizontalOffset + a.X) / _zoom;
            double contentY = (GraphScroller.VerticalOffset + a.Y) / _zoom;

            _zoom = z;
            GraphScale.ScaleX = z;
            GraphScale.ScaleY = z;

            // Layout is forced so the scroll extent reflects the new scale. Otherwise the offsets
            // below could be clamped to the old extent.
            GraphScroller.UpdateLayout();
            GraphScroller.ScrollToHorizontalOffset(Math.Max(0, contentX * z - a.X));
            GraphScroller.ScrollToVerticalOffset(Math.Max(0, contentY * z - a.Y));
            UpdateZoomUi();
        }

        public void FitToView()
        {
            try
            {
                // الملاءمة تصغّر فقط ولا تكبّر فوق 100%
                double w = GraphRoot.ActualWidth + GraphRoot.Margin.Left + GraphRoot.Margin.Right;
                double h = GraphRoot.ActualHeight + GraphRoot.Margin.Top + GraphRoot.Margin.Bottom;
                double vw = GraphScroller.ViewportWidth;
                double vh = GraphScroller.ViewportHeight;
                // Any unmeasured size means layout is not done, so fitting is skipped.
                if (w <= 0 || h <= 0 || vw <= 0 || vh <= 0) return;

                double z = Math.Min(1.0, Math.Min(vw / w, vh / h));
                SetZoom(Math.Floor(z * 100) / 100);
                GraphScroller.ScrollToHome();
            }
            catch { }
        }

        private void UpdateZoomUi()
        {
            // Buttons are disabled within 0.001 of a bound, which absorbs rounding left over from
            // SetZoom.
            ZoomText.Text = Math.Round(_zoom * 100) + "%";
            ZoomOutBtn.IsEnabled = _zoom > MinZoom + 0.001;
            ZoomInBtn.IsEnabled = _zoom < MaxZoom - 0.001;
        }

        private void ZoomIn_Click(object sender, RoutedEventArgs e) => SetZoom(_zoom + ZoomStep);
        private void ZoomOut_Click(object sender, RoutedEventArgs e) => SetZoom(_zoom - ZoomStep);
        private void ZoomFit_Click(object sender, RoutedEventArgs e) => FitToView();
        private void Zoom100_Click(object sender, RoutedEventArgs e) => SetZoom(1.0);

        /// <summary>‎Ctrl+عجلة الماوس = تكبير/تصغير، العجلة العادية = تمرير.</summary>
        private void GraphScroller_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl the event is left unhandled, so the scroller scrolls normally.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
            e.Handled = true;
            // Only the sign of Delta matters, so each notch is one ZoomStep, anchored at the mouse
            // position inside the scroller.
            SetZoom(_zoom + (e.Delta > 0 ? ZoomStep : -ZoomStep), e.GetPosition(GraphScroller));
        }

        /// <summary>‎Ctrl+‎+ تكبير، Ctrl+‎- تصغير، Ctrl+0 حجم مائة بالمئة.</summary>
        private void PrinterRoutingWindow_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0) return;
            // Both the main-row keys and the numeric keypad keys are accepted.
            if (e.Key == Key.OemPlus || e.Key == Key.Add)
            {
                SetZoom(_zoom + ZoomStep);
                e.Handled = true;
            }
            else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
            {
                SetZoom(_zoom - ZoomStep);
                e.Handled = true;
            }
            else if (e.Key == Key.D0 || e.Key == Key.NumPad0)
            {
                SetZoom(1.0);
                e.Handled = true;
            }
        }

        // ── سحب الرسم باليد ───────────────────────────────────────────────────

        /// <summary>هل الضغطة على خلفية الرسم لا على كرت أو زر أو شريط تمرير؟</summary>
        private bool IsOnBackground(object source)
        {
            // Walks up from the clicked element to GraphScroller. Controls and node cards end the
            // walk with false. The visual parent is used for visuals and the logical parent
            // otherwise, as for text elements.
            DependencyObject d = source as DependencyObject;
            while (d != null && d != GraphScroller)
            {
                if (d is ButtonBase || d is TextBoxBase || d is ScrollBar || d is Thumb)
                    return false;
                if (d is FrameworkElement fe && (fe == CashierNode || fe.DataContext is PrinterNodeVm ||
                    fe.DataContext is DeptNodeVm || fe.DataContext is DeptChipVm))
                    return false;
                d = (d is Visual || d is System.Windows.Media.Media3D.Visual3D)
                    ? VisualTreeHelper.GetParent(d) : LogicalTreeHelper.GetParent(d);
            }
            // True only when the walk reached GraphScroller. A chain that ends before it yields
            // false.
            return d != null;
        }

        private void GraphScroller_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Clicks on controls and cards are left alone, so only empty background starts a drag.
            if (!IsOnBackground(e.OriginalSource)) return;
            _panning = true;
            _panStart = e.GetPosition(GraphScroller);
            _panH = GraphScroller.HorizontalOffset;
            _panV = GraphScroller.VerticalOffset;
            // Mouse capture keeps moves and the release arriving even when the pointer leaves the
            // scroller.
            GraphScroller.CaptureMouse();
            GraphScroller.Cursor = Cursors.SizeAll;
            e.Handled = true;
        }

        private void GraphScroller_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (!_panning) return;
            Point now = e.GetPosition(GraphScroller);
            // Dragging right lowers the offset, so the content follows the hand. For example,
            // start offset 300 with a 50-unit drag gives 250.
            GraphScroller.ScrollToHorizontalOffset(_panH - (now.X - _panStart.X));
            GraphScroller.ScrollToVerticalOffset(_panV - (now.Y - _panStart.Y));
        }

        private void GraphScroller_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (!_panning) return;
            _panning = false;
            GraphScroller.ReleaseMouseCapture();
            // Setting Cursor to null restores the inherited cursor.
            GraphScroller.Cursor = null;
        }

        // ── ربط القسم بطابعة/طابعات ───────────────────────────────────────────

        private void BindDepartments_Click(object sender, RoutedEventArgs e)
        {
            var fe = sender as FrameworkElement;
            if (!(fe?.DataContext is PrinterNodeVm pv)) return;

            _popupPrinter = pv;
            // Every department appears in the popup, pre-checked when this printer already has a
            // chip for its group.
            var boundNow = new HashSet<int>(pv.Departments.Select(c => c.Department.GroupId));
            var list = Vm.Departments.Select(d => new DeptCheckVm
            {
                Department = d,
                IsChecked = boundNow.Contains(d.GroupId)
            }).ToList();

            BindPopupList.ItemsSource = list;
            BindPopup.PlacementTarget = fe;
            BindPopup.IsOpen = true;
        }

        private void BindPopupDone_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!(BindPopupList.ItemsSource is IEnumerable<DeptCheckVm> rows) || _popupPrinter == null) return;

                // Every row calls either Bind or Unbind, including unchanged rows, so the final
                // checkbox state is written for every department.
                foreach (DeptCheckVm r in rows)
                {
                    if (r.Department?.Group == null) continue;
                    if (r.IsChecked)
                    {
                        PrinterRouting.Bind(r.Department.Group, _popupPrinter.Name);
                    }
                    else
                    {
                        PrinterRouting.Unbind(r.Department.Group, _popupPrinter.Name);
                    }
                }
                // The cache is invalidated after saving, so later routing lookups see the new
                // bindings.
                My.Entities.TrySaveChangesWithMessageBox("توجيه الطابعات");
                PrinterRouting.InvalidateCache();
            }
            catch { }
            finally
            {
                // This runs on success or after a swallowed failure, so the popup always closes
                // and the map always reflects what PrinterRouting now reports.
                BindPopup.IsOpen = false;
                _popupPrinter = null;
                RebuildViewModel();
                ScheduleRedraw();
            }
        }

        private void UnbindChip_Click(object sender, RoutedEventArgs e)
        {
            var chip = (sender as FrameworkElement)?.DataContext as DeptChipVm;
            // A chip without a group or printer name has nothing to unbind.
            if (chip?.Department?.Group == null || string.IsNullOrEmpty(chip.PrinterName)) return;
            try
            {
                // Only this one printer–department pair is removed, and the department's other
                // printers stay.
                PrinterRouting.Unbind(chip.Department.Group, chip.PrinterName);
                My.Entities.TrySaveChangesWithMessageBox("توجيه الطابعات");
                PrinterRouting.InvalidateCache();
            }
            catch { }
            finally
            {
                // The map is rebuilt even when unbinding or saving failed.
                RebuildViewModel();
                ScheduleRedraw();
            }
        }

        private void TestPrint_Click(object sender, RoutedEventArgs e)
        {
            var pv = (sender as FrameworkElement)?.DataContext as PrinterNodeVm;
            if (pv == null) return;
            // The name is passed as shown, including for printers that are not installed.
            PrinterRouting.TestPrint(pv.Name);
        }

        private void RefreshBtn_Click(object sender, RoutedEventArgs e)
        {
            // Rebuilds from the in-memory Local groups and fresh printer lists, without reloading
            // groups from the database. Because _autoFitDone stays set, the current zoom is kept.
            RebuildViewModel();
            ScheduleRedraw();
        }

        private void StrictModeCheck_Changed(object sender, RoutedEventArgs e)
        {
            // An indeterminate checkbox (null) is stored as false.
            PrinterRoutingStrictSelector.Set(StrictModeCheck.IsChecked == true);
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e) => Close();
    }
}
