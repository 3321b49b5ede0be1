/*
 * Displays a picture from either an ImageSource or a Picture path or URL. It handles local and
 * remote bitmaps, SVG files through SharpVectors and GIF animation through WpfAnimatedGif, and
 * shows resource brushes while loading or on failure. Changes to Picture, PictureSize or
 * PictureTile clear m_IsImageLoaded and call LoadImage once both template parts exist. LoadImage
 * picks a loader, and each loader ends in SetImage or LoadInvalidImage. SetImage records the
 * picture's natural size, applies alignment and scaling, and either tiles the picture as the grid
 * background or sets it on PART_Image. Measure and arrange then use that recorded size.
 */
using System;
using System.IO;
using System.Net.Cache;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ixrinia.Fields;
using ixrinia.Utilities;
using SharpVectors.Converters;
using SharpVectors.Renderers.Wpf;
using WpfAnimatedGif;
using Image = System.Windows.Controls.Image;

namespace ixrinia.WpfControls
{
    [TemplatePart(Name = "PART_Grid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_Image", Type = typeof(Image))]
    public class LookImage : Control
    {
        /// <summary>
        /// Shown by LoadImage only when Picture is empty.
        /// </summary>
        public static readonly DependencyProperty SourceProperty = DependencyProperty.Register("Source",
                                                                                               typeof(ImageSource),
                                                                                               typeof(LookImage),
                                                                                               new FrameworkPropertyMetadata(null,
                                                                                                                             FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                                                                                             OnSourcePropertyChanged)
                                                                                              );

        public ImageSource Source
        {
            get => (ImageSource)GetValue(SourceProperty);
            set => SetValue(SourceProperty, value);
        }

        private static void OnSourcePropertyChanged(DependencyObject sender,
                                                    DependencyPropertyChangedEventArgs e)
        {
            // A null value fails the pattern and is skipped, so clearing Source leaves the current
            // image in place. A non-null value is applied even when Picture is set, and it
            // replaces the picture until the next LoadImage.
            if (sender is LookImage control &&
                e.NewValue is ImageSource imageSource)
            {
                control.SetImage(imageSource);
            }
        }

        /// <summary>
        /// The string goes through DataPathResolver.RelativeToAbsolute and must then form an
        /// absolute Uri. A ".svg" ending selects the SVG loader, and a ".gif" ending enables
        /// animation.
        /// </summary>
        public static readonly DependencyProperty PictureProperty = DependencyProperty.Register("Picture",
                                                                                                typeof(String),
                                                                                                typeof(LookImage),
                                                                                                new FrameworkPropertyMetadata(String.Empty,
                                                                                                                              FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                                                                                              OnPicturePropertyChanged)
                                                                                               );

        public String Picture
        {
            get => (String)GetValue(PictureProperty);
            set => SetValue(PictureProperty, value);
        }

        private static void OnPicturePropertyChanged(DependencyObject sender,
                                                     DependencyPropertyChangedEventArgs e)
        {
            LookImage control = sender as LookImage;
            control.m_IsImageLoaded = false;

            // Before the template is applied only the flag is cleared; OnApplyTemplate later calls
            // LoadImage, which then runs in full.
            if (control.IsTemplateApplied)
            {
                control.LoadImage();
            }
        }

        /// <summary>
        /// Defaults to MiddleCenter. The callback clears the loaded flag but only reapplies
        /// alignment, so the next LoadImage call for any reason reloads the picture.
        /// </summary>
        public static readonly DependencyProperty PictureAlignmentProperty = DependencyProperty.Register("PictureAlignment",
                                                                                                         typeof(PictureAlignment),
                                                                                                         typeof(LookImage),
                                                                                                         new FrameworkPropertyMetadata(PictureAlignment.MiddleCenter,
                                                                                                                                       FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                                                                                                       OnPictureAlignmentPropertyChanged)
                                                                                                        );

        public PictureAlignment PictureAlignment
        {
            get => (PictureAlignment)GetValue(PictureAlignmentProperty);
            set => SetValue(PictureAlignmentProperty, value);
        }

        private static void OnPictureAlignmentPropertyChanged(DependencyObject sender,
                                                              DependencyPropertyChangedEventArgs e)
        {
            LookImage control = sender as LookImage;
            control.m_IsImageLoaded = false;

            if (control.IsTemplateApplied)
            {
                control.SetAlignment();
            }
        }

        public static readonly DependencyProperty PictureColorProperty = DependencyProperty.Register("PictureColor",
                                                                                                     typeof(PictureColor),
                                                                                                     typeof(LookImage),
                                                                                                     new PropertyMetadata(PictureColor.Automatical, OnPictureColorPropertyChanged));

        public PictureColor PictureColor
        {
            get => (PictureColor)GetValue(PictureColorProperty);
            set => SetValue(PictureColorProperty, value);
        }

        private static void OnPictureColorPropertyChanged(DependencyObject sender,
                                                          DependencyPropertyChangedEventArgs e)
        {
        }

        public static readonly DependencyProperty PictureQualityProperty = DependencyProperty.Register("PictureQuality",
                                                                                                       typeof(PictureQuality),
                                                                                                       typeof(LookImage),
                                                                                                       new PropertyMetadata(PictureQuality.Standard,
                                                                                                                            OnPictureQualityPropertyChanged)
                                                                                                      );

        public PictureQuality PictureQuality
        {
            get => (PictureQuality)GetValue(PictureQualityProperty);
            set => SetValue(PictureQualityProperty, value);
        }

        private static void OnPictureQualityPropertyChanged(DependencyObject sender,
                                                            DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Normal, Stretch and Zoom choose the Image's sizing in SetScaling; Tile paints the
        /// picture as a repeating grid background in SetImage.
        /// </summary>
        public static readonly DependencyProperty PictureSizeProperty = DependencyProperty.Register("PictureSize",
                                                                                                    typeof(PictureSize),
                                                                                                    typeof(LookImage),
                                                                                                    new FrameworkPropertyMetadata(PictureSize.Normal,
                                                                                                                                  FrameworkPropertyMetadataOptions.AffectsMeasure,
                                                                                                                                  OnPictureSizePropertyChanged)
                                                                                                   );

        public PictureSize PictureSize
        {
            get => (PictureSize)GetValue(PictureSizeProperty);
            set => SetValue(PictureSizeProperty, value);
        }

        private static void OnPictureSizePropertyChanged(DependencyObject sender,
                                                         DependencyPropertyChangedEventArgs e)
        {
            LookImage control = sender as LookImage;
            control.m_IsImageLoaded = false;

            if (control.IsTemplateApplied)
            {
                control.LoadImage();
            }
        }

        public static readonly DependencyProperty PictureTileProperty = DependencyProperty.Register("PictureTile",
                                                                                                    typeof(PictureTile),
                                                                                                    typeof(LookImage),
                                                                                                    new PropertyMetadata(PictureTile.All,
                                                                                                                         OnPictureTilePropertyChanged)
                                                                                                   );

        public PictureTile PictureTile
        {
            get => (PictureTile)GetValue(PictureTileProperty);
            set => SetValue(PictureTileProperty, value);
        }

        private static void OnPictureTilePropertyChanged(DependencyObject sender,
                                                         DependencyPropertyChangedEventArgs e)
        {
            LookImage control = sender as LookImage;
            control.m_IsImageLoaded = false;

            if (control.IsTemplateApplied)
            {
                control.LoadImage();
            }
        }

        /// <summary>
        /// PART_Grid. Its Background carries the loading brush, the failure brush or the tile
        /// brush, and its Margin is set in ArrangeOverride.
        /// </summary>
        private Grid m_Grid;

        private Image m_Image;

        /// <summary>
        /// The BitmapImage whose download is in progress. The download handlers treat any other
        /// sender as stale.
        /// </summary>
        private BitmapImage m_RemoteImage;

        /// <summary>
        /// Natural size from the last SetImage call, or 0 by 0 for no image. Measure, arrange,
        /// tiling and Normal scaling all use it.
        /// </summary>
        private Size m_Dimensions;

        /// <summary>
        /// True from LoadUrlImage until the download ends. While it is true, alignment is forced to
        /// TopLeft, size to Normal, and GIF animation is not used.
        /// </summary>
        private Boolean m_IsDownloading;

        /// <summary>
        /// Set to true at the start of each LoadImage and to false only by LoadInvalidImage. When
        /// it is false, SetAlignment, SetScaling and the GIF path behave as they do while
        /// downloading.
        /// </summary>
        private Boolean m_IsInvalidImageLoaded;

        /// <summary>
        /// Keeps repeated LoadImage calls from reloading the same picture; the property callbacks
        /// clear it.
        /// </summary>
        private Boolean m_IsImageLoaded;

        private Boolean IsTemplateApplied => m_Grid != null && m_Image != null;

        public LookImage()
        {
            DefaultStyleKey = typeof(LookImage);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            m_Grid = GetTemplateChild("PART_Grid") as Grid;
            m_Image = GetTemplateChild("PART_Image") as Image;

            // Runs the load on each template application; m_IsImageLoaded turns a second call into
            // a no-op unless a property changed in between.
            LoadImage();
        }

        protected override Size MeasureOverride(Size constraint)
        {
            Size desiredSize = base.MeasureOverride(constraint);

            // Used only when the template asks for no size in either direction. For example, a 64
            // by 48 bitmap with an empty desired size measures as 64 by 48.
            if (m_Image != null && desiredSize.Width <= 0 && desiredSize.Height <= 0)
            {
                desiredSize = new Size(m_Dimensions.Width, m_Dimensions.Height);
            }

            return desiredSize;
        }

        /// <summary>
        /// In Normal mode, a centered picture larger than the bounds is centered by giving the grid
        /// a negative margin of half the overflow on each side. For example, a 400-wide picture in
        /// 300-wide bounds gives x = -(max(0, 100) / 2) = -50, so the grid extends 50 past each
        /// edge. A smaller picture gives 0. Other modes reset the margin to 0.
        /// </summary>
        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            if (m_Image != null)
            {
                Double x = 0;
                Double y = 0;

                if (PictureSize == PictureSize.Normal)
                {
                    // With infinite bounds the overflow cannot be computed, so that axis keeps a
                    // zero offset.
                    if (!Double.IsInfinity(arrangeBounds.Width) &&
                        m_Image.HorizontalAlignment == HorizontalAlignment.Center)
                    {
                        x = -(Math.Max(0, m_Dimensions.Width - arrangeBounds.Width) / 2);
                    }

                    if (!Double.IsInfinity(arrangeBounds.Height) &&
                        m_Image.VerticalAlignment == VerticalAlignment.Center)
                    {
                        y = -(Math.Max(0, m_Dimensions.Height - arrangeBounds.Height) / 2);
                    }
                }

                m_Grid.Margin = new Thickness(x, y, x, y);
            }

            return base.ArrangeOverride(arrangeBounds);
        }

        private void OnDownloadCompleted(Object sender,
                                         EventArgs e)
        {
            // A sender that is not the current m_RemoteImage belongs to an earlier load; LoadImage
            // cleared the field when a new load started. It is only unsubscribed, so it cannot
            // overwrite the newer picture.
            if (!ReferenceEquals(sender, m_RemoteImage) && sender is BitmapImage staleImage)
            {
                staleImage.DownloadCompleted -= OnDownloadCompleted;
                staleImage.DownloadFailed -= OnDownloadFailed;
                return;
            }

            if (m_RemoteImage != null)
            {
                // Cleared before SetImage so the real alignment and size apply and a GIF can
                // animate.
                m_IsDownloading = false;

                SetImage(m_RemoteImage);

                m_RemoteImage.DownloadCompleted -= OnDownloadCompleted;
                m_RemoteImage.DownloadFailed -= OnDownloadFailed;
                // Clearing the field makes any later event from this image take the stale path.
                m_RemoteImage = null;
            }
        }

        private void OnDownloadFailed(Object sender,
                                      EventArgs e)
        {
            if (!ReferenceEquals(sender, m_RemoteImage) && sender is BitmapImage staleImage)
            {
                staleImage.DownloadCompleted -= OnDownloadCompleted;
                staleImage.DownloadFailed -= OnDownloadFailed;
                return;
            }

            if (m_RemoteImage != null)
            {
                m_IsDownloading = false;

                LoadInvalidImage();

                m_RemoteImage.DownloadCompleted -= OnDownloadCompleted;
                m_RemoteImage.DownloadFailed -= OnDownloadFailed;
                m_RemoteImage = null;
            }
        }

        /// <summary>
        /// Flags are reset before a loader is chosen, because each loader and SetImage read them.
        /// m_IsInvalidImageLoaded is set true first so that a successful load uses the real
        /// alignment; only LoadInvalidImage sets it false.
        /// </summary>
        private void LoadImage()
        {
            if (m_IsImageLoaded)
            {
                return;
            }

            m_IsDownloading = false;
            // A download still running for the previous picture is now stale.
            m_RemoteImage = null;
            m_IsInvalidImageLoaded = true;
            m_IsImageLoaded = true;

            if (String.IsNullOrEmpty(Picture))
            {
                // With no Picture, Source is shown. A null Source clears the image and sets the
                // dimensions to 0 by 0.
                SetImage(Source);
                return;
            }

            try
            {
                // A result that is not an absolute URI makes the Uri constructor throw, and the
                // catch below shows the failure brush.
                Uri uri = new Uri(DataPathResolver.RelativeToAbsolute(Picture), UriKind.Absolute);

                // A missing local file goes straight to the failure brush without attempting a
                // decode.
                if (uri.IsFile && !File.Exists(uri.LocalPath))
                {
                    LoadInvalidImage();
                    return;
                }

                // The test is on the Picture string itself. For example, "a.svg?x=1" does not end
                // in ".svg" and goes to the bitmap loader.
                if (Picture.EndsWith(".svg", StringComparison.OrdinalIgnoreCase))
                {
                    LoadSvgImage(uri);
                }
                else
                {
                    LoadBitmapImage(uri);
                }
            }
            catch (Exception)
            {
                // Any exception from path resolution, URI parsing or decoding is shown as the
                // failure brush.
                LoadInvalidImage();
            }
        }

        /// <summary>
        /// Local images are decoded within EndInit and shown at once, and a decode error there
        /// propagates to the catch in LoadImage. For remote images, IsDownloading is true after
        /// EndInit: the image is kept in m_RemoteImage, the loading brush is shown, and the
        /// download handlers finish the job.
        /// </summary>
        private void LoadBitmapImage(Uri uri)
        {
            BitmapImage bitmapImage = new BitmapImage();
            bitmapImage.BeginInit();
            // OnLoad caches the whole image in memory when it loads.
            bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
            bitmapImage.UriCachePolicy = new RequestCachePolicy(RequestCacheLevel.Default);
            // Handlers are attached before UriSource and EndInit, so an event raised once the
            // download starts is not missed.
            bitmapImage.DownloadCompleted += OnDownloadCompleted;
            bitmapImage.DownloadFailed += OnDownloadFailed;
            bitmapImage.UriSource = uri;
            bitmapImage.EndInit();

            if (bitmapImage.IsDownloading)
            {
                m_RemoteImage = bitmapImage;
                LoadUrlImage();
            }
            else
            {
                // Detached at once because a local image raises no download events that need
                // handling.
                bitmapImage.DownloadCompleted -= OnDownloadCompleted;
                bitmapImage.DownloadFailed -= OnDownloadFailed;

                SetImage(bitmapImage);
            }
        }

        /// <summary>
        /// Local SVG files are read and shown synchronously. Remote ones first show the loading
        /// brush and are then read in a callback at Background priority. That callback still runs
        /// on the UI thread, but after pending render work, so the loading brush can appear first.
        /// </summary>
        private void LoadSvgImage(Uri uri)
        {
            try
            {
                // TextAsGeometry draws SVG text as geometry.
                WpfDrawingSettings drawingSettings = new WpfDrawingSettings
                {
                    EnsureViewboxSize = true,
                    IncludeRuntime = false,
                    TextAsGeometry = true
                };

                if (uri.IsFile)
                {
                    using (FileSvgReader fileSvgReader = new FileSvgReader(drawingSettings, false))
                    {
                        fileSvgReader.Read(uri.LocalPath);

                        SetImage(new DrawingImage(fileSvgReader.Drawing));
                    }
                }
                else
                {
                    LoadUrlImage();

                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new SendOrPostCallback(delegate
                                                {
                                                    try
                                                    {
                                                        using (FileSvgReader fileSvgReader = new FileSvgReader(drawingSettings, false))
                                                        {
                                                            fileSvgReader.Read(uri);

                                                            // Cleared before SetImage so the real alignment and
                                                            // size apply to the finished drawing.
                                                            m_IsDownloading = false;

                                                            SetImage(new DrawingImage(fileSvgReader.Drawing));
                                                        }
                                                    }
                                                    catch (Exception)
                                                    {
                                                        // A read or parse error inside the deferred callback
                                                        // is caught here, because the outer catch has
                                                        // already returned.
                                                        LoadInvalidImage();
                                                    }
                                                }), null);
                }
            }
            catch (Exception)
            {
                LoadInvalidImage();
            }
        }

        /// <summary>
        /// Removes the current picture and shows the loading brush. If the resource is not found,
        /// TryFindResource returns null and the background is simply empty.
        /// </summary>
        private void LoadUrlImage()
        {
            m_IsDownloading = true;

            m_Image.Source = null;
            m_Grid.Background = TryFindResource("lookImageLoadingDrawingBrush") as DrawingBrush;
        }

        private void LoadInvalidImage()
        {
            // Stays false until the next LoadImage, so any SetImage before then, such as one from
            // a Source change, uses TopLeft alignment, Normal size and no GIF animation.
            m_IsInvalidImageLoaded = false;

            m_IsDownloading = false;

            m_Image.Source = null;
            m_Grid.Background = TryFindResource("lookImageFailedDrawingBrush") as DrawingBrush;
        }

        /// <summary>
        /// Does nothing before the template is applied. OnApplyTemplate then calls LoadImage, which
        /// shows the current picture.
        /// </summary>
        private void SetImage(ImageSource imageSource)
        {
            if (m_Image == null)
            {
                return;
            }

            ImageBrush imageBrush;

            if (imageSource == null)
            {
                m_Dimensions = new Size(0, 0);
            }
            else
            {
                BitmapImage bitmapImage = imageSource as BitmapImage;

                if (bitmapImage != null)
                {
                    // BitmapImage uses pixel size, while other sources use Width and Height in
                    // device-independent units. For example, a 200 by 100 pixel bitmap at 192 DPI
                    // records 200 by 100, whereas its Width and Height would be 100 by 50.
                    m_Dimensions = new Size(bitmapImage.PixelWidth, bitmapImage.PixelHeight);
                }
                else
                {
                    m_Dimensions = new Size(imageSource.Width, imageSource.Height);
                }
            }

            // Alignment and scaling are set before the source, so the first layout with the new
            // source already uses them.
            SetAlignment();
            SetScaling();

            if (PictureSize == PictureSize.Tile)
            {
                imageBrush = null;

                if (imageSource != null)
                {
                    // Tiles repeat at the natural size from the grid's top-left corner. For
                    // example, a 32 by 32 picture repeats every 32 units.
                    imageBrush = new ImageBrush(imageSource)
                    {
                        TileMode = TileMode.Tile,
                        Viewport = new Rect(new Point(0, 0), m_Dimensions),
                        ViewportUnits = BrushMappingMode.Absolute
                    };
                }

                // Hidden keeps the Image in layout while the grid background shows the tiles.
                m_Image.Visibility = Visibility.Hidden;
                m_Grid.Background = imageBrush;
            }
            else
            {
                // Animation is used only for a ".gif" Picture that is not downloading and not in
                // the failed state. The plain Source is cleared first, so that it and the animated
                // source are never set at the same time.
                if (Picture != null &&
                    Picture.EndsWith(".gif", StringComparison.OrdinalIgnoreCase) &&
                    !m_IsDownloading &&
                    m_IsInvalidImageLoaded)
                {
                    m_Image.Source = null;
                    ImageBehavior.SetAnimatedSource(m_Image, imageSource);
                }
                else
                {
                    // Clears any animated source left from an earlier GIF before setting the still
                    // source.
                    ImageBehavior.SetAnimatedSource(m_Image, null);
                    m_Image.Source = imageSource;
                }

                m_Image.Visibility = Visibility.Visible;
                // Removes any loading, failure or tile brush left on the grid.
                m_Grid.Background = null;
            }
        }

        /// <summary>
        /// Splits the nine-way PictureAlignment into a horizontal and a vertical alignment. For
        /// example, BottomCenter falls to the horizontal default, Center, and matches Bottom
        /// vertically. Values not listed fall to Center on both axes.
        /// </summary>
        private void SetAlignment()
        {
            if (m_Image == null)
            {
                return;
            }

            PictureAlignment pictureAlignment = PictureAlignment;

            // While downloading or after a failure, TopLeft is used whatever the property says.
            if (!m_IsInvalidImageLoaded || m_IsDownloading)
            {
                pictureAlignment = PictureAlignment.TopLeft;
            }

            switch (pictureAlignment)
            {
                case PictureAlignment.TopLeft:
                case PictureAlignment.MiddleLeft:
                case PictureAlignment.BottomLeft:
                    m_Image.HorizontalAlignment = HorizontalAlignment.Left;
                    break;
                case PictureAlignment.TopRight:
                case PictureAlignment.MiddleRight:
                case PictureAlignment.BottomRight:
                    m_Image.HorizontalAlignment = HorizontalAlignment.Right;
                    break;
                default:
                    m_Image.HorizontalAlignment = HorizontalAlignment.Center;
                    break;
            }

            switch (pictureAlignment)
            {
                case PictureAlignment.TopLeft:
                case PictureAlignment.TopCenter:
                case PictureAlignment.TopRight:
                    m_Image.VerticalAlignment = VerticalAlignment.Top;
                    break;
                case PictureAlignment.BottomLeft:
                case PictureAlignment.BottomCenter:
                case PictureAlignment.BottomRight:
                    m_Image.VerticalAlignment = VerticalAlignment.Bottom;
                    break;
                default:
                    m_Image.VerticalAlignment = VerticalAlignment.Center;
                    break;
            }
        }

        /// <summary>
        /// Returns without change when Picture is empty, so an image that comes only from Source
        /// keeps the size and stretch it already has. Tile has no case here, which leaves Stretch
        /// unchanged, and the picture is drawn by the grid brush instead.
        /// </summary>
        private void SetScaling()
        {
            if (m_Image == null)
            {
                return;
            }

            if (String.IsNullOrEmpty(Picture))
            {
                return;
            }

            PictureSize pictureSize = PictureSize;

            // While downloading or after a failure, Normal is used whatever the property says.
            if (!m_IsInvalidImageLoaded || m_IsDownloading)
            {
                pictureSize = PictureSize.Normal;
            }

            // Width and Height are reset to automatic on each call, so a fixed size from an
            // earlier Normal picture does not carry over to Stretch or Zoom.
            m_Image.Width = Double.NaN;
            m_Image.Height = Double.NaN;

            switch (pictureSize)
            {
                case PictureSize.Normal:
                    // Resize image depending on its size
                    if (m_Dimensions.Width > 0 && m_Dimensions.Height > 0)
                    {
                        // Fixes the Image to the picture's natural size; with unknown or zero
                        // dimensions it stays automatic.
                        m_Image.Width = m_Dimensions.Width;
                        m_Image.Height = m_Dimensions.Height;
                    }

                    m_Image.Stretch = Stretch.Fill;

                    m_Image.Measure(new Size(m_Image.Width, m_Image.Height));
                    break;
                case PictureSize.Stretch:
                    m_Image.Stretch = Stretch.Fill;
                    break;
                case PictureSize.Zoom:
                    m_Image.Stretch = Stretch.Uniform;
                    break;
            }

            if (pictureSize == PictureSize.Stretch ||
                pictureSize == PictureSize.Zoom)
            {
                // Stretch and Zoom rescale the picture, so the default scaling mode is used.
                // Normal and Tile draw at natural size and use nearest-neighbor sampling.
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.Unspecified);
            }
            else
            {
                RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
            }
        }
    }
}
