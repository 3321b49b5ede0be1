/*
 * Exposes an ActiveX field to WPF bindings by passing the class ID, COM object, error text and tab
 * stop straight through to the field. The error text also decides the error title, which of the
 * error panel or window host is visible, and which image is shown. When the field reports an Error
 * change, every property derived from it is re-announced so the bound views switch together.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using ixrinia.Fields;
using ixrinia.Utilities.UI;

namespace ixrinia.WpfControls
{
	public class ActiveXViewModel : ControlViewModel<IActiveXField>
	{
		public ActiveXViewModel(FormViewModel form, IActiveXField field) : base(form, field)
		{
		}

		public Brush BackColor
		{
			get { return Brushes.White; }
		}

		public string CLSID
		{
			get { return Field.CLSID; }
		}

		public object ComObject
		{
			get { return Field.ComObject; }
			set { Field.ComObject = value; }
		}

		public bool Enabled
		{
			get
			{
				// In the designer the control is always reported as disabled, whatever the field
				// says.
				if (IsDesigner)
				{
					return false;
				}
				return Field.Enabled;
			}
		}

		public string Error
		{
			get { return Field.Error; }
			set { Field.Error = value; }
		}

		/// <summary>
		/// A non-empty Error gives the failure title; null or empty gives the neutral title.
		/// </summary>
		public string ErrorTitle
		{
			get
			{
				if (!string.IsNullOrEmpty(this.Error))
				{
					return "Unable to create ActiveX control.";
				}
				return "ActiveX Control";
			}
		}

		public Visibility ErrorVisibility
		{
			get
			{
				if (!string.IsNullOrEmpty(Error))
				{
					return Visibility.Visible;
				}
				return Visibility.Collapsed;
			}
		}

		/// <summary>
		/// This is the exact complement of ErrorVisibility, so only one of the error panel and the
		/// window host is ever visible.
		/// </summary>
		public Visibility HwndHostVisibility
		{
			get
			{
				if (!string.IsNullOrEmpty(Error))
				{
					return Visibility.Collapsed;
				}
				return Visibility.Visible;
			}
		}

		public Brush ForeColor
		{
			get { return Brushes.Black; }
		}

		public ImageSource Image
		{
			get
			{
				ImageSource imageSrc;
				// Without an error the image is loaded through ResourceHelper from two resource
				// keys; with an error a fixed packaged image is used instead.
				if (string.IsNullOrEmpty(Error))
				{
					imageSrc = ResourceHelper.LoadImage("lookActiveXImage", "lookUnknownImage");
				}
				else
				{
					imageSrc = new BitmapImage(new Uri("pack://application:,,,/ixrinia.WpfControls;component/Resources/NoImage.png"));
				}
				return imageSrc;
			}
		}

		public override bool IsWindowedControl
		{
			get { return true; }
		}

		public bool TabStop
		{
			get { return Field.TabStop; }
		}

		protected override void OnFieldPropertyChanged(object sender, PropertyChangedEventArgs args)
		{
			base.OnFieldPropertyChanged(sender, args);

			// Error, ErrorTitle, ErrorVisibility, HwndHostVisibility and Image all derive from the
			// field's Error, so all five are raised here; skipping one would leave that binding
			// showing stale error state.
			if (args.PropertyName == nameof(IActiveXField.Error))
			{
				this.OnPropertyChanged(nameof(Error));
				this.OnPropertyChanged(nameof(ErrorTitle));
				this.OnPropertyChanged(nameof(ErrorVisibility));
				this.OnPropertyChanged(nameof(HwndHostVisibility));
				this.OnPropertyChanged(nameof(Image));
			}
		}
	}
}
