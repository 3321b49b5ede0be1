// Stand-in for SharpVectors.Converters.FileSvgReader (SharpVectors package, not served here): only
// the members ixrinia calls. It draws the basic SVG shapes (path, rect, circle, ellipse, line,
// polyline, polygon, nested g/svg) with solid fill and stroke, opacity and transforms; text,
// gradients, patterns, filters and references (use) are not drawn.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media;
using System.Xml.Linq;
using SharpVectors.Renderers.Wpf;

namespace SharpVectors.Converters
{
    public sealed class FileSvgReader : IDisposable
    {
        private readonly WpfDrawingSettings m_Settings;

        public FileSvgReader(WpfDrawingSettings settings, bool isEmbedded = false)
        {
            m_Settings = settings ?? new WpfDrawingSettings();
        }

        /// <summary>
        /// The drawing of the last file read.
        /// </summary>
        public DrawingGroup Drawing { get; private set; }

        public DrawingGroup Read(string svgFileName)
        {
            return Read(XDocument.Load(svgFileName));
        }

        public DrawingGroup Read(Uri svgUri)
        {
            if (svgUri.IsFile)
            {
                return Read(svgUri.LocalPath);
            }

            using (var client = new WebClient())
            {
                return Read(XDocument.Parse(client.DownloadString(svgUri)));
            }
        }

        public void Dispose()
        {
        }

        private DrawingGroup Read(XDocument document)
        {
            XElement root = document.Root ?? throw new InvalidDataException("The SVG document is empty.");
            var drawing = new DrawingGroup();

            Rect? viewBox = ParseViewBox((string)root.Attribute("viewBox"));
            double width = ParseLength((string)root.Attribute("width"), viewBox?.Width ?? 0);
            double height = ParseLength((string)root.Attribute("height"), viewBox?.Height ?? 0);

            if (viewBox.HasValue && width > 0 && height > 0 && viewBox.Value.Width > 0 && viewBox.Value.Height > 0)
            {
                var transform = new TransformGroup();
                transform.Children.Add(new TranslateTransform(-viewBox.Value.X, -viewBox.Value.Y));
                // Scales x and y separately, so a width-to-height ratio unlike the viewBox's
                // stretches the drawing. SVG's default preserveAspectRatio keeps the ratio and
                // centres the content. Example: a 100x50 viewBox at width 200 and height 200
                // scales x by 2 and y by 4 here.
                transform.Children.Add(new ScaleTransform(width / viewBox.Value.Width, height / viewBox.Value.Height));
                drawing.Transform = transform;
            }

            if (m_Settings.EnsureViewboxSize && (viewBox.HasValue || (width > 0 && height > 0)))
            {
                Rect area = viewBox ?? new Rect(0, 0, width, height);
                drawing.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(area)));
            }

            DrawChildren(root, drawing, new Style());
            drawing.Freeze();
            Drawing = drawing;
            return drawing;
        }

        private sealed class Style
        {
            public string Fill = "black";
            public string Stroke = "none";
            public double StrokeWidth = 1;
            public double FillOpacity = 1;
            public double StrokeOpacity = 1;
            public FillRule FillRule = FillRule.Nonzero;

            public Style Inherit(XElement element)
            {
                var style = (Style)MemberwiseClone();
                var values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (XAttribute attribute in element.Attributes())
                {
                    values[attribute.Name.LocalName] = attribute.Value.Trim();
                }

                foreach (string declaration in ((string)element.Attribute("style") ?? string.Empty).Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon > 0)
                    {
                        values[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim();
                    }
                }

                if (values.TryGetValue("fill", out string fill)) style.Fill = fill;
                if (values.TryGetValue("stroke", out string stroke)) style.Stroke = stroke;
                if (values.TryGetValue("stroke-width", out string strokeWidth)) style.StrokeWidth = ParseLength(strokeWidth, 1);
                if (values.TryGetValue("fill-opacity", out string fillOpacity)) style.FillOpacity = ParseNumber(fillOpacity, 1);
                if (values.TryGetValue("stroke-opacity", out string strokeOpacity)) style.StrokeOpacity = ParseNumber(strokeOpacity, 1);
                if (values.TryGetValue("fill-rule", out string fillRule)) style.FillRule = fillRule == "evenodd" ? FillRule.EvenOdd : FillRule.Nonzero;
                return style;
            }
        }

        private static void DrawChildren(XElement parent, DrawingGroup target, Style parentStyle)
        {
            foreach (XElement element in parent.Elements())
            {
                // Only the display attribute is checked here. An element whose style attribute
                // holds display:none is still drawn, although SVG hides it.
                if (string.Equals((string)element.Attribute("display"), "none", StringComparison.Ordinal))
                {
                    continue;
                }

                Style style = parentStyle.Inherit(element);
                Transform transform = ParseTransform((string)element.Attribute("transform"));
                // Opacity is read from the attribute only; opacity given inside style is ignored
                // here, although SVG accepts it there.
                double opacity = ParseNumber((string)element.Attribute("opacity"), 1);

                Drawing drawing;
                switch (element.Name.LocalName)
                {
                    case "g":
                    // A nested svg is treated as a plain group here, so its x, y, width, height
                    // and viewBox are ignored. SVG gives it its own viewport.
                    case "svg":
                    case "a":
                        var group = new DrawingGroup();
                        DrawChildren(element, group, style);
                        drawing = group;
                        break;
                    default:
                        Geometry geometry = CreateGeometry(element, style);
                        drawing = geometry == null ? null : CreateShape(geometry, style);
                        break;
                }

                if (drawing == null)
                {
                    continue;
                }

                if (transform != null || opacity < 1)
                {
                    var wrapper = new DrawingGroup { Transform = transform, Opacity = opacity };
                    wrapper.Children.Add(drawing);
                    drawing = wrapper;
                }

                target.Children.Add(drawing);
            }
        }

        private static Geometry CreateGeometry(XElement element, Style style)
        {
            double Attr(string name) => ParseLength((string)element.Attribute(name), 0);

            try
            {
                switch (element.Name.LocalName)
                {
                    case "path":
                        string data = (string)element.Attribute("d");
                        if (string.IsNullOrWhiteSpace(data)) return null;
                        var path = PathGeometry.CreateFromGeometry(Geometry.Parse(data));
                        path.FillRule = style.FillRule;
                        return path;
                    case "rect":
                        double rx = Attr("rx"), ry = Attr("ry");
                        if (rx == 0) rx = ry;
                        if (ry == 0) ry = rx;
                        return new RectangleGeometry(new Rect(Attr("x"), Attr("y"), Attr("width"), Attr("height")), rx, ry);
                    case "circle":
                        return new EllipseGeometry(new Point(Attr("cx"), Attr("cy")), Attr("r"), Attr("r"));
                    case "ellipse":
                        return new EllipseGeometry(new Point(Attr("cx"), Attr("cy")), Attr("rx"), Attr("ry"));
                    case "line":
                        return new LineGeometry(new Point(Attr("x1"), Attr("y1")), new Point(Attr("x2"), Attr("y2")));
                    case "polyline":
                    case "polygon":
                        double[] numbers = ParseNumbers((string)element.Attribute("points"));
                        if (numbers.Length < 4) return null;
                        var figure = new PathFigure { StartPoint = new Point(numbers[0], numbers[1]), IsClosed = element.Name.LocalName == "polygon" };
                        for (int i = 2; i + 1 < numbers.Length; i += 2)
                        {
                            figure.Segments.Add(new LineSegment(new Point(numbers[i], numbers[i + 1]), true));
                        }
                        var polygon = new PathGeometry(new[] { figure }) { FillRule = style.FillRule };
                        return polygon;
                    default:
                        return null;
                }
            }
            catch (FormatException)
            {
                // Path data this parser does not read is left out.
                return null;
            }
        }

        private static Drawing CreateShape(Geometry geometry, Style style)
        {
            Brush fill = CreateBrush(style.Fill, style.FillOpacity);
            Brush strokeBrush = CreateBrush(style.Stroke, style.StrokeOpacity);
            // stroke-linecap, stroke-linejoin, stroke-dasharray and stroke-miterlimit are not
            // read, so the Pen keeps WPF's defaults. Flat caps and miter joins agree with SVG's
            // butt and miter, but WPF's default miter limit is 10, where SVG's is 4.
            Pen stroke = strokeBrush == null || style.StrokeWidth <= 0 ? null : new Pen(strokeBrush, style.StrokeWidth);
            return fill == null && stroke == null ? null : new GeometryDrawing(fill, stroke, geometry);
        }

        private static Brush CreateBrush(string paint, double opacity)
        {
            if (string.IsNullOrEmpty(paint) || paint == "none" || paint.StartsWith("url(", StringComparison.Ordinal))
            {
                return null;
            }

            Color color;
            Match rgb = Regex.Match(paint, @"^rgb\(\s*([\d.]+%?)\s*,\s*([\d.]+%?)\s*,\s*([\d.]+%?)\s*\)$");
            if (rgb.Success)
            {
                byte Channel(string value) => (byte)Math.Max(0, Math.Min(255, value.EndsWith("%") ? ParseNumber(value.TrimEnd('%'), 0) * 2.55 : ParseNumber(value, 0)));
                color = Color.FromRgb(Channel(rgb.Groups[1].Value), Channel(rgb.Groups[2].Value), Channel(rgb.Groups[3].Value));
            }
            else if (paint == "currentColor")
            {
                // currentColor always gives black here, while SVG takes it from the element's
                // color property.
                color = Colors.Black;
            }
            else
            {
                try
                {
                    // WPF's ColorConverter reads eight hex digits as #AARRGGBB. The CSS colours
                    // that SVG uses put alpha last (#RRGGBBAA), so such colours come out with
                    // their channels shifted.
                    color = (Color)ColorConverter.ConvertFromString(paint);
                }
                catch (FormatException)
                {
                    return null;
                }
            }

            return new SolidColorBrush(color) { Opacity = opacity };
        }

        private static Transform ParseTransform(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }

            var result = new List<Transform>();
            foreach (Match match in Regex.Matches(text, @"(matrix|translate|scale|rotate|skewX|skewY)\s*\(([^)]*)\)"))
            {
                double[] v = ParseNumbers(match.Groups[2].Value);
                double At(int i, double fallback) => i < v.Length ? v[i] : fallback;
                switch (match.Groups[1].Value)
                {
                    case "matrix":
                        if (v.Length == 6) result.Add(new MatrixTransform(v[0], v[1], v[2], v[3], v[4], v[5]));
                        break;
                    case "translate":
                        result.Add(new TranslateTransform(At(0, 0), At(1, 0)));
                        break;
                    case "scale":
                        result.Add(new ScaleTransform(At(0, 1), At(1, At(0, 1))));
                        break;
                    case "rotate":
                        result.Add(new RotateTransform(At(0, 0), At(1, 0), At(2, 0)));
                        break;
                    case "skewX":
                        result.Add(new SkewTransform(At(0, 0), 0));
                        break;
                    case "skewY":
                        result.Add(new SkewTransform(0, At(0, 0)));
                        break;
                }
            }

            // SVG applies the listed transforms right to left.
            var ordered = new TransformGroup();
            for (int i = result.Count - 1; i >= 0; i--)
            {
                ordered.Children.Add(result[i]);
            }

            return ordered;
        }

        private static Rect? ParseViewBox(string text)
        {
            double[] v = ParseNumbers(text);
            return v.Length == 4 ? new Rect(v[0], v[1], Math.Max(0, v[2]), Math.Max(0, v[3])) : (Rect?)null;
        }

        /// <summary>
        /// A length in user units; px, pt, mm, cm and in are converted, a percentage gives the
        /// fallback.
        /// </summary>
        private static double ParseLength(string text, double fallback)
        {
            if (string.IsNullOrWhiteSpace(text) || text.EndsWith("%", StringComparison.Ordinal))
            {
                return fallback;
            }

            // em, ex and pc units do not match this pattern and give the fallback, while SVG
            // converts them.
            Match match = Regex.Match(text.Trim(), @"^([-+]?[\d.]+(?:[eE][-+]?\d+)?)\s*(px|pt|mm|cm|in)?$");
            if (!match.Success)
            {
                return fallback;
            }

            double value = ParseNumber(match.Groups[1].Value, fallback);
            switch (match.Groups[2].Value)
            {
                case "pt": return value * 96 / 72;
                case "mm": return value * 96 / 25.4;
                case "cm": return value * 96 / 2.54;
                case "in": return value * 96;
                default: return value;
            }
        }

        private static double ParseNumber(string text, double fallback)
        {
            return double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double value) ? value : fallback;
        }

        private static double[] ParseNumbers(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return new double[0];
            }

            return Regex.Matches(text, @"[-+]?(?:\d+\.?\d*|\.\d+)(?:[eE][-+]?\d+)?")
                        .Cast<Match>()
                        .Select(m => ParseNumber(m.Value, 0))
                        .ToArray();
        }
    }
}
