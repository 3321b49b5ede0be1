// Stand-in for WpfAnimatedGif.ImageBehavior (WpfAnimatedGif package, not served here): only the
// AnimatedSource attached property ixrinia sets. A GIF with several frames is played in a loop on
// the Image (each frame drawn over the previous ones at its offset, for its delay); any other
// source is shown as it is.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace WpfAnimatedGif
{
    public static class ImageBehavior
    {
        public static readonly DependencyProperty AnimatedSourceProperty = DependencyProperty.RegisterAttached(
            "AnimatedSource", typeof(ImageSource), typeof(ImageBehavior), new PropertyMetadata(null, OnAnimatedSourceChanged));

        public static ImageSource GetAnimatedSource(Image image)
        {
            return (ImageSource)image.GetValue(AnimatedSourceProperty);
        }

        public static void SetAnimatedSource(Image image, ImageSource value)
        {
            image.SetValue(AnimatedSourceProperty, value);
        }

        private static void OnAnimatedSourceChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(sender is Image image))
            {
                return;
            }

            // Stop any animation of an earlier source.
            image.BeginAnimation(Image.SourceProperty, null);

            var source = e.NewValue as ImageSource;
            var animation = source == null ? null : CreateAnimation(source);
            if (animation == null)
            {
                image.Source = source;
                return;
            }

            image.Source = source;
            image.BeginAnimation(Image.SourceProperty, animation);
        }

        /// <summary>
        /// The frame animation of a GIF with more than one frame, else null.
        /// </summary>
        private static ObjectAnimationUsingKeyFrames CreateAnimation(ImageSource source)
        {
            BitmapDecoder decoder = null;
            try
            {
                if (source is BitmapFrame frame)
                {
                    decoder = frame.Decoder;
                }
                else if (source is BitmapImage bitmap)
                {
                    if (bitmap.UriSource != null)
                    {
                        Uri uri = bitmap.BaseUri != null && !bitmap.UriSource.IsAbsoluteUri ? new Uri(bitmap.BaseUri, bitmap.UriSource) : bitmap.UriSource;
                        decoder = BitmapDecoder.Create(uri, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    }
                    else if (bitmap.StreamSource != null && bitmap.StreamSource.CanSeek)
                    {
                        bitmap.StreamSource.Position = 0;
                        decoder = BitmapDecoder.Create(bitmap.StreamSource, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

            if (!(decoder is GifBitmapDecoder) || decoder.Frames.Count < 2)
            {
                return null;
            }

            int width = decoder.Frames[0].PixelWidth;
            int height = decoder.Frames[0].PixelHeight;
            ushort logicalWidth = GetMetadata<ushort>(decoder.Metadata, "/logscrdesc/Width");
            ushort logicalHeight = GetMetadata<ushort>(decoder.Metadata, "/logscrdesc/Height");
            if (logicalWidth > 0 && logicalHeight > 0)
            {
                width = logicalWidth;
                height = logicalHeight;
            }

            // RepeatBehavior is fixed to Forever in this stub. The library by default repeats as
            // often as the GIF's own loop count says, and lets its RepeatBehavior attached
            // property override that.
            var animation = new ObjectAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever };
            var composed = new List<(BitmapSource Frame, Rect Area)>();
            TimeSpan time = TimeSpan.Zero;

            foreach (BitmapFrame frame in decoder.Frames)
            {
                var metadata = frame.Metadata as BitmapMetadata;
                double left = GetMetadata<ushort>(metadata, "/imgdesc/Left");
                double top = GetMetadata<ushort>(metadata, "/imgdesc/Top");
                // Delay in 1/100 s; 0 is taken as 1/10 s, as browsers do.
                int delay = GetMetadata<ushort>(metadata, "/grctlext/Delay");
                byte disposal = GetMetadata<byte>(metadata, "/grctlext/Disposal");

                composed.Add((frame, new Rect(left, top, frame.PixelWidth, frame.PixelHeight)));

                var visual = new DrawingVisual();
                using (DrawingContext context = visual.RenderOpen())
                {
                    foreach (var part in composed)
                    {
                        context.DrawImage(part.Frame, part.Area);
                    }
                }

                var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                bitmap.Render(visual);
                bitmap.Freeze();

                animation.KeyFrames.Add(new DiscreteObjectKeyFrame(bitmap, KeyTime.FromTimeSpan(time)));
                time += TimeSpan.FromMilliseconds((delay > 0 ? delay : 10) * 10);

                // Disposal 2 (restore to background) clears what was drawn for the next frame.
                if (disposal == 2)
                {
                    // On disposal 2 this stub drops every frame drawn so far, while the library
                    // clears only the area of the frame being disposed. Disposal 3 (restore
                    // previous) is not handled here at all, unlike the library.
                    composed.Clear();
                }
            }

            animation.Duration = time;
            animation.Freeze();
            return animation;
        }

        private static T GetMetadata<T>(ImageMetadata metadata, string query)
        {
            try
            {
                if (metadata is BitmapMetadata bitmapMetadata && bitmapMetadata.ContainsQuery(query) && bitmapMetadata.GetQuery(query) is T value)
                {
                    return value;
                }
            }
            catch (Exception)
            {
                // Not all GIF writers store every entry.
            }

            return default(T);
        }
    }
}
