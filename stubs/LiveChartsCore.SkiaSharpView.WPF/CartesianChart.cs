// Stand-in for the LiveChartsCore.SkiaSharpView.WPF package (not served here), with only the members the program uses.
// It draws through the served LiveChartsCore.SkiaSharpView: its SKCartesianChart renders the chart to an image.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView.SKCharts;
using SkiaSharp;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// A Cartesian chart of its series and axes. This stand-in hands them and its size to an
    /// <see cref="SKCartesianChart"/> and shows the image it renders; it renders again when they,
    /// a series' or axis' properties (new values, labels) or its size change.
    /// </summary>
    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty =
            DependencyProperty.Register(nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, OnChartChanged));

        public static readonly DependencyProperty XAxesProperty =
            DependencyProperty.Register(nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, OnChartChanged));

        public static readonly DependencyProperty YAxesProperty =
            DependencyProperty.Register(nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart),
                new FrameworkPropertyMetadata(null, OnChartChanged));

        private SKCartesianChart _chart;
        private ImageSource _image;
        private bool _redrawQueued;

        public IEnumerable<ISeries> Series
        {
            get => (IEnumerable<ISeries>)GetValue(SeriesProperty);
            set => SetValue(SeriesProperty, value);
        }

        public IEnumerable<ICartesianAxis> XAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty);
            set => SetValue(XAxesProperty, value);
        }

        public IEnumerable<ICartesianAxis> YAxes
        {
            get => (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty);
            set => SetValue(YAxesProperty, value);
        }

        private static void OnChartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var chart = (CartesianChart)d;
            // Only the series and axis objects are watched for PropertyChanged, not the collection
            // that holds them, so adding or removing a series in an ObservableCollection shows
            // nothing new here until another change; the LiveCharts control observes those
            // collections too.
            foreach (var old in e.OldValue as System.Collections.IEnumerable ?? new object[0])
                if (old is INotifyPropertyChanged n) n.PropertyChanged -= chart.OnPartChanged;
            foreach (var part in e.NewValue as System.Collections.IEnumerable ?? new object[0])
                if (part is INotifyPropertyChanged n) n.PropertyChanged += chart.OnPartChanged;
            chart.QueueRedraw();
        }

        private void OnPartChanged(object sender, PropertyChangedEventArgs e) => QueueRedraw();

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            QueueRedraw();
        }

        // Several changes in a row (three series' values, the labels) give one rendering.
        private void QueueRedraw()
        {
            if (_redrawQueued) return;
            _redrawQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Render, new Action(Redraw));
        }

        private void Redraw()
        {
            _redrawQueued = false;
            _image = null;
            int width = (int)ActualWidth, height = (int)ActualHeight;
            if (Series != null && width > 0 && height > 0)
            {
                _chart = _chart ?? new SKCartesianChart { Background = SKColors.Transparent };
                _chart.Series = Series;
                _chart.XAxes = XAxes ?? new ICartesianAxis[] { new Axis() };
                _chart.YAxes = YAxes ?? new ICartesianAxis[] { new Axis() };
                _chart.Width = width;
                _chart.Height = height;
                // The chart is drawn once into a still PNG image, so unlike the LiveCharts control
                // there are no tooltips, zooming, panning or animations.
                using (var image = _chart.GetImage())
                using (var png = image.Encode(SKEncodedImageFormat.Png, 100))
                using (var stream = new MemoryStream(png.ToArray()))
                    _image = BitmapFrame.Create(stream, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (_image != null)
                drawingContext.DrawImage(_image, new Rect(0, 0, ActualWidth, ActualHeight));
        }
    }
}
