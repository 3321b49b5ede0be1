/*
 * Shows a rendered preview of a form in a WPF user control. When the screen record or the host
 * screen data changes, or the record's ScreenID reports IsChanged as false, the control cancels
 * any outstanding request and asks the FormImageGenerator for a new FormViewModel. A throbber is
 * shown over the placeholder while the request runs. The returned view model is put in a
 * FormScreenShotView, laid out off screen, rendered to a frozen bitmap and shown in the Image
 * element. Unloading the control cancels the pending request.
 */
using ixrinia.Communications;
using ixrinia.Configuration;
using ixrinia.Controls;
using ixrinia.Fields;
using ixrinia.Recognition;
using ixrinia.Repository;
using ixrinia.RuntimeClient.Interfaces;
using ixrinia.Utilities;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;
using ixrinia.WpfControls;

namespace ixrinia.IDE
{
  /// <summary>
  /// Interaction logic for FormImageView.xaml
  /// </summary>
  public partial class FormImageView : UserControl
  {
    public FormImageView()
    {
      InitializeComponent();

      Unloaded += (sender, args) =>
        {
          CancelRequest();
        };
    }

    public FormImageGenerator FormImageGenerator
    {
      get { return (FormImageGenerator)GetValue(FormImageGeneratorProperty); }
      set { SetValue(FormImageGeneratorProperty, value); }
    }

    /// <summary>
    /// Assigning a generator does not cancel anything. While an earlier request is still pending,
    /// no new request is issued.
    /// </summary>
    private static void OnFormImageGeneratorPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      var ctrl = sender as FormImageView;
      if (ctrl != null)
        ctrl.GenerateFormViewModelAsync();
    }

    #region ScreenRecord

    public Repository.ScreenRecord ScreenRecord
    {
      get { return (Repository.ScreenRecord)GetValue(ScreenRecordProperty); }
      set { SetValue(ScreenRecordProperty, value); }
    }

    public static readonly DependencyProperty ScreenRecordProperty = DependencyProperty.Register("ScreenRecord", typeof(ixrinia.Repository.ScreenRecord), typeof(FormImageView), 
      new FrameworkPropertyMetadata(null, OnScreenRecordPropertyChanged));
    /// <summary>
    /// Each new record gets a ScreenID PropertyChanged subscription through WeakEventHandler.Wrap,
    /// whose second argument removes the handler again. With a null record,
    /// GenerateFormViewModelAsync falls back to HostScreenData or to the unavailable image.
    /// </summary>
    private static void OnScreenRecordPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      var ctrl = sender as FormImageView;
      if (ctrl != null)
      {
        ctrl.CancelRequest();

        var newScreenRecord = args.NewValue as Repository.ScreenRecord;
        if (newScreenRecord != null)
        {
          newScreenRecord.ScreenID.PropertyChanged += WeakEventHandler.Wrap<PropertyChangedEventHandler>(ctrl.ScreenIDOnPropertyChanged,
            (eventHandler) => newScreenRecord.ScreenID.PropertyChanged -= eventHandler);
        }
        ctrl.GenerateFormViewModelAsync();
      }
    }

    /// <summary>
    /// Regenerates only when the ScreenID raises IsChanged and IsChanged is now false. Every
    /// property name is also written to the console.
    /// </summary>
    private void ScreenIDOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
      System.Console.WriteLine(propertyChangedEventArgs.PropertyName);

      var screenId = sender as ScreenID;
      if (null != screenId && propertyChangedEventArgs.PropertyName == "IsChanged" && !screenId.IsChanged)
      {
        CancelRequest();
        GenerateFormViewModelAsync();
      }
    }

    #endregion

    #region HostScreenData

    public HostScreenData HostScreenData
    {
      get { return (HostScreenData)GetValue(HostScreenDataProperty); }
      set { SetValue(HostScreenDataProperty, value); }
    }

    public static readonly DependencyProperty HostScreenDataProperty = DependencyProperty.Register("HostScreenData", typeof(HostScreenData), typeof(FormImageView), 
      new FrameworkPropertyMetadata(null, OnHostScreenDataPropertyChanged));
    /// <summary>
    /// Host screen data is only the fallback source, so changes to it are ignored while a
    /// ScreenRecord is set.
    /// </summary>
    private static void OnHostScreenDataPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
    {
      var ctrl = sender as FormImageView;
      if (ctrl != null && ctrl.ScreenRecord == null)
      {
        ctrl.CancelRequest();
        ctrl.GenerateFormViewModelAsync();
      }
    }

    #endregion

    /// <summary>
    /// Keeps at most one request outstanding per control: this does nothing while
    /// m_FormImageRequest is set or no generator is assigned. ScreenRecord takes precedence over
    /// HostScreenData. With neither, the unavailable image is shown and nothing is queued.
    /// </summary>
    private void GenerateFormViewModelAsync()
    {
      var requester = FormImageGenerator;
      var screenRecord = this.ScreenRecord;
      var hostScreenData = this.HostScreenData;

      if (m_FormImageRequest != null || requester == null)
        return;

      if (screenRecord == null && hostScreenData == null)
      {
        Image.Source = _UnavailableFormImage;
      }
      else if (screenRecord != null)
      {
        m_FormImageRequest = requester.RequestForm(screenRecord, RequestStarted, RequestFinished);
      }
      else
      {
        m_FormImageRequest = requester.RequestForm(HostScreenData, RequestStarted, RequestFinished);
      }
    }

    private void RequestStarted(WpfControls.FormViewModel formViewModel)
    {
      ShowThrobber();
    }

    /// <summary>
    /// Clearing m_FormImageRequest lets the next change issue a new request. Rendering is deferred
    /// to Background dispatcher priority, and a null view model from a failed build leaves
    /// Image.Source unchanged.
    /// </summary>
    private void RequestFinished(WpfControls.FormViewModel formViewModel)
    {
      HideThrobber();

      m_FormImageRequest = null;

      Dispatcher.BeginInvoke(DispatcherPriority.Background, new System.Threading.SendOrPostCallback((a) =>
      {
        if (formViewModel != null)
        {
          RenderFormImage(formViewModel);
        }
      }),null);
    }

    private void RenderFormImage(WpfControls.FormViewModel formViewModel)
    {
      var formContainer = new FormScreenShotView() { DataContext = formViewModel };
      var bitmap = RenderBitmapFrom(formContainer);
      Image.Source = bitmap;
    }

    /// <summary>
    /// Renders the form at its natural size. Measuring with infinite space makes DesiredSize the
    /// content's own size, and truncating it to whole pixels gives the bitmap size at 96 DPI. For
    /// example, 300.6 by 200.4 including the 1-pixel border gives 300 by 200. The Border sits in a
    /// throwaway Window that is closed afterwards, and the bitmap is frozen so it cannot change
    /// once assigned.
    /// </summary>
    private RenderTargetBitmap RenderBitmapFrom(FormScreenShotView formContainer)
    {
      // wrap the form in a border so it doesn't look as if it's overlapping the others
      var outerBorder = new System.Windows.Controls.Border
      {
        BorderBrush = new SolidColorBrush(Color.FromRgb(51, 153, 255)),
        BorderThickness = new Thickness(1, 1, 1, 1),
        Child = formContainer
      };

      var win = new Window
      {
        Content = outerBorder
      };

      outerBorder.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
      outerBorder.Arrange(new Rect(outerBorder.DesiredSize));
      outerBorder.UpdateLayout();

      var bitmap = new RenderTargetBitmap((int)outerBorder.DesiredSize.Width, (int)outerBorder.DesiredSize.Height, 96, 96, System.Windows.Media.PixelFormats.Pbgra32);
      bitmap.Render(outerBorder);

      bitmap.Freeze();
      win.Close();
      return bitmap;
    }

    /// <summary>
    /// Marks the pending request cancelled so the generator skips its remaining callbacks. It then
    /// restores the placeholder image and removes the throbber, and it does this even when no
    /// request is pending.
    /// </summary>
    public void CancelRequest()
    {
      if (m_FormImageRequest != null)
      {
        m_FormImageRequest.RequestCancelled = true;
        m_FormImageRequest = null;
      }
      Image.Source = _DefaultFormImage;
      HideThrobber();
    }

    /// <summary>
    /// Creating the throbber only once keeps repeated start callbacks from stacking animated images
    /// in the grid.
    /// </summary>
    private void ShowThrobber()
    {
      if (m_Throbber != null)
        return;

      var graphicsUri = new Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/Throbber.gif");
      m_Throbber = new AnimatedImage { AnimatedUri = graphicsUri, IsAnimating = true, Stretch = Stretch.None, VerticalAlignment = VerticalAlignment.Center, HorizontalAlignment = HorizontalAlignment.Center };
      grid.Children.Add(m_Throbber);
    }

    /// <summary>
    /// Stops the animation and drops the reference, so a later ShowThrobber creates a new throbber.
    /// </summary>
    private void HideThrobber()
    {
      if (m_Throbber == null)
        return;
      grid.Children.Remove(m_Throbber);
      m_Throbber.IsAnimating = false;
      m_Throbber = null;
    }

    private static readonly System.Uri _DefaultUri = new System.Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/ImagePlaceholder.png");
    private static readonly System.Uri _UnavailableUri = new System.Uri("pack://application:,,,/ixrinia.IDE.Resources;Component/Graphics/General/ImageUnavailable.png");
    public static System.Windows.Media.Imaging.BitmapImage _DefaultFormImage = new BitmapImage(_DefaultUri);
    private static System.Windows.Media.Imaging.BitmapImage _UnavailableFormImage = new BitmapImage(_UnavailableUri);
    public static readonly DependencyProperty FormImageGeneratorProperty = DependencyProperty.Register(nameof(FormImageGenerator), typeof(FormImageGenerator), typeof(FormImageView),
      new FrameworkPropertyMetadata(null, OnFormImageGeneratorPropertyChanged));

    private AnimatedImage m_Throbber;
    private FormImageGenerator.FormImageRequest m_FormImageRequest;
  }
}
