/*
 * Lets a live HwndHost be swapped for a still bitmap of itself and back again. With snapshot mode
 * on, the host's drawing is rendered into a RenderTargetBitmap and shown in an Image in the host's
 * parent Grid, and the host is then hidden. Turning the mode off shows the host again and hides
 * that Image. Most snapshots are deferred: a BackgroundWorker waits a second and then queues the
 * capture on the UI thread at idle priority, and each new request cancels the pending one. A
 * resize while snapshotting first reshows the host and then takes a new capture.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
    public class LookHwndHostContainer : Control
    {
        /// <summary>
        /// Set in OnApplyTemplate from the visual tree. It stays null before the template is
        /// applied or when the template has no HwndHost; the snapshot methods search the tree again
        /// themselves rather than relying on it.
        /// </summary>
        public HwndHost HwndHost { get; private set; }

        /// <summary>
        /// Defaults to Visible. A value set before the template is applied is not lost, because
        /// OnApplyTemplate copies the current value onto the host once it is found.
        /// </summary>
        public static readonly DependencyProperty HwndHostVisibilityProperty = DependencyProperty.Register(nameof(HwndHostVisibility),
                                                                                                           typeof(Visibility),
                                                                                                           typeof(LookHwndHostContainer),
                                                                                                           new FrameworkPropertyMetadata(Visibility.Visible,
                                                                                                                                         OnHwndHostVisibilityPropertyChanged));

        public Visibility HwndHostVisibility
        {
            get => (Visibility)GetValue(HwndHostVisibilityProperty);
            set => SetValue(HwndHostVisibilityProperty, value);
        }

        private static void OnHwndHostVisibilityPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // Before the template is applied there is no host, so the change is only stored here
            // and applied later by OnApplyTemplate.
            if (sender is LookHwndHostContainer container && container.HwndHost != null)
            {
                container.HwndHost.Visibility = (Visibility)e.NewValue;
            }
        }

        /// <summary>
        /// Switches the display between the live host (false) and its bitmap snapshot (true).
        /// </summary>
        public static readonly DependencyProperty IsSnapshotEnabledProperty = DependencyProperty.Register("IsSnapShotEnabled",
                                                                                                           typeof(Boolean),
                                                                                                           typeof(LookHwndHostContainer),
                                                                                                           new FrameworkPropertyMetadata(false,
                                                                                                                                         OnIsSnapshotEnabledPropertyChanged));

        public Boolean IsSnapshotEnabled
        {
            get => (Boolean)GetValue(IsSnapshotEnabledProperty);
            set => SetValue(IsSnapshotEnabledProperty, value);
        }

        private static void OnIsSnapshotEnabledPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            // While DataContext is null the new value is only stored. The display catches up on
            // the next resize or on becoming visible, because both of those paths read
            // IsSnapshotEnabled.
            if (sender is LookHwndHostContainer container && container.DataContext != null)
            {
                if ((Boolean)e.NewValue == false)
                {
                    container.ReshowHwndHost();
                }
                else
                {
                    // This capture runs at once on the UI thread, without the one-second worker
                    // delay.
                    container.SaveHwndHostToImage();
                }
            }
        }

        /// <summary>
        /// Worker for the most recent snapshot request; each SnapShotHwndHost call replaces it.
        /// </summary>
        private BackgroundWorker m_BackgroundWorker;

        public LookHwndHostContainer()
        {
            // Subscribed in the constructor rather than in OnApplyTemplate, so the handler looks
            // the host up itself instead of using the HwndHost property.
            IsVisibleChanged += OnIsVisibleChanged;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            HwndHost = VisualHelper.FindVisualChild<HwndHost>(this);

            if (HwndHost != null)
            {
                HwndHost.Visibility = HwndHostVisibility;

                // Because of this handler, resizing the host while snapshot mode is on throws away
                // the old bitmap and takes a new one.
                HwndHost.SizeChanged += OnHwndHostSizeChanged;
            }
        }

        private void OnHwndHostSizeChanged(Object sender,
                                           SizeChangedEventArgs e)
        {
            if (IsSnapshotEnabled)
            {
                // The host must be shown first. SaveHwndHostToImage returns early for a host that
                // is not Visible, and the earlier snapshot left it Hidden.
                ReshowHwndHost();
                SnapShotHwndHost();
            }
        }

        private void OnIsVisibleChanged(Object sender,
                                        DependencyPropertyChangedEventArgs e)
        {
            if ((Boolean)e.NewValue)
            {
                HwndHost hwndHost = VisualHelper.FindVisualChild<HwndHost>(this);

                if (hwndHost != null)
                {
                    // An existing sibling Image means a capture was already made, so a snapshot
                    // starts only the first time. IsSnapshotEnabled is checked later, in
                    // SaveHwndHostToImage.
                    Image image = VisualHelper.FindSibling<Image>(hwndHost);
                    if (image == null)
                    {
                        SnapShotHwndHost();
                    }
                }
            }
        }

        protected void SnapShotHwndHost()
        {
            // CancelAsync only sets CancellationPending. The old worker still sleeps, then sees
            // the flag and exits without queuing a save, so a burst of requests ends in a single
            // capture.
            if (m_BackgroundWorker != null)
            {
                m_BackgroundWorker.CancelAsync();
            }

            m_BackgroundWorker = new BackgroundWorker();
            m_BackgroundWorker.WorkerSupportsCancellation = true;
            m_BackgroundWorker.DoWork += OnBackgroundWorker_DoWork;
            // The worker passes itself as the argument so that DoWork checks its own cancellation
            // flag, not that of whatever worker m_BackgroundWorker holds by then.
            m_BackgroundWorker.RunWorkerAsync(m_BackgroundWorker);
        }

        private void OnBackgroundWorker_DoWork(Object sender,
                                               DoWorkEventArgs e)
        {
            // Runs on a thread-pool thread and delays the capture by one second after the latest
            // request.
            Thread.Sleep(1000);

            BackgroundWorker worker = e.Argument as BackgroundWorker;

            if (worker != null && worker.CancellationPending)
            {
                return;
            }

            // Visuals may only be touched on the UI thread. ApplicationIdle priority waits until
            // layout, render and input work queued at higher priority has run.
            Dispatcher.InvokeAsync(SaveHwndHostToImage, DispatcherPriority.ApplicationIdle);
        }

        private void SaveHwndHostToImage()
        {
            // Checked again because the mode may have been turned off during the delay.
            if (!IsSnapshotEnabled)
            {
                return;
            }

            HwndHost hwndHost = VisualHelper.FindVisualChild<HwndHost>(this);

            if (hwndHost == null)
            {
                return;
            }

            if (hwndHost.Visibility != Visibility.Visible)
            {
                return;
            }

            // IsVisible is also false when an ancestor is hidden or the element is not in a
            // presentation source, none of which the local Visibility check detects.
            if (!hwndHost.IsVisible)
            {
                return;
            }

            // The snapshot Image is added to this Grid with default cell placement, so the host's
            // parent has to be a Grid.
            Grid grid = hwndHost.Parent as Grid;

            if (grid == null)
            {
                throw new Exception("HwndHost must be within a Grid");
            }

            // Flushes pending layout and moves the native window to its current position, so that
            // ActualWidth and ActualHeight are up to date for the capture.
            hwndHost.UpdateLayout();
            hwndHost.UpdateWindowPos();

            ImageSource imageSource = CopyHwndHostWindowToBitmap(hwndHost);

            if (imageSource == null)
            {
                return;
            }

            // A sibling Image left from an earlier capture is reused, so the Grid gains at most
            // one Image from this method.
            Image image = VisualHelper.FindSibling<Image>(hwndHost);

            if (image == null)
            {
                image = new System.Windows.Controls.Image
                {
                    Stretch = Stretch.Fill,
                    Opacity = 1
                };

                grid.Children.Add(image);
            }

            image.Source = imageSource;
            image.Visibility = Visibility.Visible;

            // Hiding the host is posted at Background priority so the new image source is applied
            // first. The image is forced Visible again before the host is hidden, in case its
            // visibility changed in between.
            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Background, new SendOrPostCallback(delegate
            {
                if (image.Visibility != Visibility.Visible)
                {
                    image.Visibility = Visibility.Visible;
                }

                // Hidden rather than Collapsed keeps the host's layout slot, so it keeps its size
                // and later SizeChanged events still arrive.
                hwndHost.Visibility = Visibility.Hidden;
            }), null);
        }

        /// <summary>
        /// Reverses a snapshot: the host is shown and the Image is hidden. The Image keeps its
        /// Source and stays in the Grid, so OnIsVisibleChanged still finds it and does not start
        /// another capture.
        /// </summary>
        protected void ReshowHwndHost()
        {
            HwndHost hwndHost = VisualHelper.FindVisualChild<HwndHost>(this);

            if (hwndHost == null)
            {
                return;
            }

            hwndHost.Visibility = Visibility.Visible;

            Image image = VisualHelper.FindSibling<Image>(hwndHost);

            if (image != null)
            {
                image.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns null for an empty size; the caller then leaves the display unchanged.
        /// </summary>
        private ImageSource CopyHwndHostWindowToBitmap(HwndHost hwndHost)
        {
            DrawingVisual rv = new DrawingVisual();
            DrawingImage di = new DrawingImage(VisualTreeHelper.GetDrawing(hwndHost));

            // The casts truncate toward zero. For example, a host 300.7 by 200.2 gives a 300 by
            // 200 bitmap, and any dimension below 1 gives 0, which returns null.
            int width = (Int32)hwndHost.ActualWidth;
            int height = (Int32)hwndHost.ActualHeight;

            if (width == 0 || height == 0)
            {
                return null;
            }

            using (DrawingContext dc = rv.RenderOpen())
            {
                Rect imageCoords = new Rect()
                {
                    X = 0,
                    Y = 0,
                    Width = width,
                    Height = height
                };

                // The white fill shows through wherever the host's drawing leaves the rectangle
                // uncovered.
                dc.DrawRectangle(Brushes.White, null, imageCoords);
                dc.DrawImage(di, imageCoords);
            }

            // At 96 DPI one device-independent unit is one pixel, so the bitmap matches the
            // rectangle drawn above.
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Default);
            bitmap.Render(rv);

            return bitmap;
        }
    }
}
