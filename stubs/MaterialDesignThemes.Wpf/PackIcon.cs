// Stand-in for the MaterialDesignThemes package (not served here), with only the members the program uses.
// It draws its icon from the served Material.Icons package, which holds the same icon set's path data.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Material.Icons;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// An icon chosen by <see cref="Kind"/>: the path of the Material.Icons icon of the same name,
    /// drawn in <see cref="Control.Foreground"/> on the icon set's 24x24 square scaled to fit the
    /// control (16x16 unless set, as in the real package). A kind that Material.Icons lacks draws
    /// nothing.
    /// </summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty =
            DependencyProperty.Register(nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
                new FrameworkPropertyMetadata(default(PackIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

        private static readonly Dictionary<PackIconKind, Geometry> Geometries = new Dictionary<PackIconKind, Geometry>();

        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16d));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16d));
            ForegroundProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(SystemColors.ControlTextBrush,
                FrameworkPropertyMetadataOptions.Inherits | FrameworkPropertyMetadataOptions.AffectsRender));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            var geometry = GeometryOf(Kind);
            double size = Math.Min(ActualWidth, ActualHeight);
            if (geometry == null || size <= 0) return;
            drawingContext.PushTransform(new MatrixTransform(size / 24, 0, 0, size / 24,
                (ActualWidth - size) / 2, (ActualHeight - size) / 2));
            drawingContext.DrawGeometry(Foreground, null, geometry);
            drawingContext.Pop();
        }

        private static Geometry GeometryOf(PackIconKind kind)
        {
            if (!Geometries.TryGetValue(kind, out var geometry))
            {
                string name = kind.ToString();
                if (Enum.IsDefined(typeof(MaterialIconKind), name))
                {
                    geometry = Geometry.Parse(MaterialIconDataProvider.GetData((MaterialIconKind)Enum.Parse(typeof(MaterialIconKind), name)));
                    geometry.Freeze();
                }
                Geometries[kind] = geometry;
            }
            return geometry;
        }
    }
}
