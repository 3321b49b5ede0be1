/*
 * A busy indicator whose template supplies a Canvas of named Line shapes and a
 * FrameBasedAnimation. After the template is applied, one frame per line is built, one second
 * apart. Each frame holds Setters that brighten one line and dim two others. AnimationFrame is a
 * list of Setters tied to a KeyTime. ObjectPropertyPair is a key of target name and property with
 * value equality.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Animation;

namespace ixrinia.Controls
{
	public class AnimationFrame : System.Collections.ObjectModel.ObservableCollection<Setter>
	{
		public KeyTime KeyTime
		{
			get;
			set;
		}
	}

	public class AnimationFrameCollection : System.Collections.ObjectModel.ObservableCollection<AnimationFrame>
	{
	}

	internal class ObjectPropertyPair
	{
		public string TargetName
        {
			get;
			set;
        }

		public DependencyProperty TargetProperty
		{
			get;
			set;
		}

		public ObjectPropertyPair(string targetName, DependencyProperty targetProperty)
        {
			TargetName = targetName;
			TargetProperty = targetProperty;
		}

		public override bool Equals(object obj)
		{
			ObjectPropertyPair rhs = obj as ObjectPropertyPair;
			if (rhs == null)
				return false;

			// Equal when the names match and both refer to the same DependencyProperty. The hash
			// combines the same two values, consistent with this.
			return TargetName == rhs.TargetName && TargetProperty == rhs.TargetProperty;
		}

		public override int GetHashCode()
		{
			return TargetName.GetHashCode() ^ TargetProperty.GetHashCode();
		}
	}

	public class Throbber : UserControl
    {
		private Canvas m_Canvas;
		private FrameBasedAnimation m_Animation;

		static Throbber()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(Throbber), new FrameworkPropertyMetadata(typeof(Throbber)));
		}

		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public Throbber()
        {
        }

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			m_Canvas = GetTemplateChild("PART_Canvas") as Canvas;
			m_Animation = GetTemplateChild("PART_Animation") as FrameBasedAnimation;

			// Both parts are used without null checks, so the template must provide PART_Canvas
			// and PART_Animation.
			SetupAnimationFrames();
		}

		private void SetupAnimationFrames()
		{
			KeyTime keyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0));
			// One frame per line, and the total duration in seconds equals the line count.
			int duration = m_Canvas.Children.Count;
			m_Animation.Duration = new Duration(TimeSpan.FromSeconds(duration));
			for (int i = 0; i < duration; ++i)
			{
				AnimationFrame keyFrame = new AnimationFrame();
				m_Animation.Frames.Add(keyFrame);
				keyFrame.KeyTime = keyTime;
				keyTime = KeyTime.FromTimeSpan(keyTime.TimeSpan + TimeSpan.FromSeconds(1));

				keyFrame.Add(new Setter(Line.OpacityProperty, "0.2",
					((Line)m_Canvas.Children[(i + duration - 4) % duration]).Name));
				keyFrame.Add(new Setter(Line.OpacityProperty, "1",
					((Line)m_Canvas.Children[i % duration]).Name));
				keyFrame.Add(new Setter(Line.OpacityProperty, "0.2",
					((Line)m_Canvas.Children[(i + 1) % duration]).Name));
			}

			m_Animation.Render();
		}
	}
}
