using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media.Animation;

namespace ixrinia.Controls
{
    /// <summary>
    /// An invisible element placed in a template that plays Frames on the named elements of that
    /// template: each frame's setters take effect at its KeyTime and hold until the next frame
    /// sets the same property; the whole runs for Duration and repeats.
    /// </summary>
    public class FrameBasedAnimation : FrameworkElement
    {
        private readonly List<Tuple<DependencyObject, DependencyProperty>> m_Running = new List<Tuple<DependencyObject, DependencyProperty>>();

        public FrameBasedAnimation()
        {
            Visibility = Visibility.Collapsed;
            Unloaded += (sender, e) => Stop();
        }

        public AnimationFrameCollection Frames { get; } = new AnimationFrameCollection();

        public Duration Duration { get; set; } = new Duration(TimeSpan.FromSeconds(1));

        /// <summary>
        /// Builds one key-frame animation per target element and property from Frames and starts
        /// them, replacing what ran before.
        /// </summary>
        public void Render()
        {
            Stop();

            var tracks = new Dictionary<ObjectPropertyPair, ObjectAnimationUsingKeyFrames>();
            foreach (var frame in Frames)
            {
                foreach (var setter in frame)
                {
                    var pair = new ObjectPropertyPair(setter.TargetName, setter.Property);
                    if (!tracks.TryGetValue(pair, out var track))
                    {
                        track = new ObjectAnimationUsingKeyFrames { Duration = Duration, RepeatBehavior = RepeatBehavior.Forever };
                        tracks.Add(pair, track);
                    }
                    track.KeyFrames.Add(new DiscreteObjectKeyFrame(ConvertValue(setter.Property, setter.Value), frame.KeyTime));
                }
            }

            foreach (var entry in tracks)
            {
                if (FindTarget(entry.Key.TargetName) is IAnimatable target && target is DependencyObject element)
                {
                    target.BeginAnimation(entry.Key.TargetProperty, entry.Value);
                    m_Running.Add(Tuple.Create(element, entry.Key.TargetProperty));
                }
            }
        }

        /// <summary>
        /// Stops the running animations; the targets return to their own values.
        /// </summary>
        public void Stop()
        {
            foreach (var running in m_Running)
            {
                ((IAnimatable)running.Item1).BeginAnimation(running.Item2, null);
            }
            m_Running.Clear();
        }

        private object FindTarget(string name)
        {
            if (String.IsNullOrEmpty(name))
                return null;

            // Names resolve in the template this element belongs to, else in its own name scope.
            if (TemplatedParent is FrameworkElement owner && owner is System.Windows.Controls.Control control && control.Template != null)
            {
                var target = control.Template.FindName(name, owner);
                if (target != null)
                    return target;
            }
            return FindName(name);
        }

        /// <summary>
        /// Setter values written as text ("0.2") are converted to the property's type.
        /// </summary>
        private static object ConvertValue(DependencyProperty property, object value)
        {
            if (value is string text && property.PropertyType != typeof(string) && property.PropertyType != typeof(object))
            {
                return TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(text);
            }
            return value;
        }
    }
}
