using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ixrinia.Controls
{
    /// <summary>
    /// An Image that plays an animated GIF: AnimatedUri names the file, IsAnimating starts and
    /// stops it. Frames are laid over the previous ones at their offsets (a frame whose disposal
    /// is "restore background" clears its area first) and shown for their own delays.
    /// </summary>
    public class AnimatedImage : Image
    {
        public static readonly DependencyProperty AnimatedUriProperty = DependencyProperty.Register("AnimatedUri", typeof(Uri), typeof(AnimatedImage),
            new FrameworkPropertyMetadata(null, OnAnimationChanged));

        public static readonly DependencyProperty IsAnimatingProperty = DependencyProperty.Register("IsAnimating", typeof(bool), typeof(AnimatedImage),
            new FrameworkPropertyMetadata(false, OnAnimationChanged));

        private ObjectAnimationUsingKeyFrames m_Animation;

        public Uri AnimatedUri
        {
            get => (Uri)GetValue(AnimatedUriProperty);
            set => SetValue(AnimatedUriProperty, value);
        }

        public bool IsAnimating
        {
            get => (bool)GetValue(IsAnimatingProperty);
            set => SetValue(IsAnimatingProperty, value);
        }

        private static void OnAnimationChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var image = (AnimatedImage)d;
            if (e.Property == AnimatedUriProperty)
                image.m_Animation = null;
            image.UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            if (AnimatedUri == null)
            {
                // Removing the running animation first matters: while it runs, its value hides the
                // local Source set below.
                BeginAnimation(SourceProperty, null);
                Source = null;
                return;
            }

            if (m_Animation == null)
                m_Animation = CreateAnimation(AnimatedUri);

            if (IsAnimating && m_Animation.KeyFrames.Count > 1)
            {
                BeginAnimation(SourceProperty, m_Animation);
            }
            else
            {
                BeginAnimation(SourceProperty, null);
                // Stopped, or with a single frame, the first composed frame shows as a still; a
                // file with no frames shows nothing.
                Source = m_Animation.KeyFrames.Count > 0 ? (ImageSource)m_Animation.KeyFrames[0].Value : null;
            }
        }

        private static ObjectAnimationUsingKeyFrames CreateAnimation(Uri uri)
        {
            var decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            if (decoder.Frames.Count == 0)
                return animation;

            // The canvas is the first frame's size, widened to the logical screen size when that
            // is larger, e.g. a 100x80 first frame on a 120x80 screen gives 120x80.
            int width = decoder.Frames[0].PixelWidth, height = decoder.Frames[0].PixelHeight;
            var metadata = decoder.Metadata as BitmapMetadata;
            if (metadata != null)
            {
                width = Math.Max(width, ReadUShort(metadata, "/logscrdesc/Width", width));
                height = Math.Max(height, ReadUShort(metadata, "/logscrdesc/Height", height));
            }

            var time = TimeSpan.Zero;
            BitmapSource previous = null;
            foreach (var frame in decoder.Frames)
            {
                var frameMetadata = frame.Metadata as BitmapMetadata;
                int left = ReadUShort(frameMetadata, "/imgdesc/Left", 0);
                int top = ReadUShort(frameMetadata, "/imgdesc/Top", 0);
                int delay = ReadUShort(frameMetadata, "/grctlext/Delay", 10);
                int disposal = ReadUShort(frameMetadata, "/grctlext/Disposal", 0);

                var visual = new DrawingVisual();
                using (var context = visual.RenderOpen())
                {
                    if (previous != null)
                        context.DrawImage(previous, new Rect(0, 0, width, height));
                    context.DrawImage(frame, new Rect(left, top, frame.PixelWidth, frame.PixelHeight));
                }
                // At 96 dpi one pixel is one device-independent unit, so the pixel rectangles
                // above land exactly.
                var composed = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                composed.Render(visual);
                composed.Freeze();

                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(composed, KeyTime.FromTimeSpan(time)));

                // Disposal 2 restores the background: the next frame starts from nothing.
                previous = disposal == 2 ? null : composed;
                // Delays are in hundredths of a second; browsers treat 0 as 0.1 s, and so does this.
                time += TimeSpan.FromMilliseconds((delay <= 0 ? 10 : delay) * 10);
            }
            // The loop length is the sum of the delays, e.g. delays 5, 0 and 20 give 50 + 100 +
            // 200 = 350 ms.
            animation.Duration = time;
            return animation;
        }

        private static int ReadUShort(BitmapMetadata metadata, string query, int fallback)
        {
            // Missing metadata, a missing query, or a value that is neither ushort nor byte all
            // give the fallback.
            if (metadata == null || !metadata.ContainsQuery(query))
                return fallback;

            object value = metadata.GetQuery(query);
            return value is ushort word ? word : value is byte small ? small : fallback;
        }
    }
}
