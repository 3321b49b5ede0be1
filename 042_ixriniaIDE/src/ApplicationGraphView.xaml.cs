/*
 * A WPF user control that keeps two bindable settings, a side panel width and a zoom scale, in
 * step with a layout grid column and a slider. On load the stored values are pushed into the
 * column and slider. After that, slider and splitter changes are written back to the properties.
 * Mouse wheel and plus/minus keys zoom by moving the slider, whose change handler then updates
 * ScaleFactor.
 */
using ixrinia.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;

namespace ixrinia.IDE
{
  ///////////////////////////////////////////////////////////////////////////
  //
  // Interaction logic for ApplicationGraphView.xaml
  //
  ///////////////////////////////////////////////////////////////////////////
  public partial class ApplicationGraphView : UserControl
  {
    #region ** dependency properties

    #region > SidePanelWidth

    [System.ComponentModel.Bindable(true)]
    public int SidePanelWidth
    {
      get { return (int)GetValue(SidePanelWidthProperty); }
      set { SetValue(SidePanelWidthProperty, value); }
    }
    /// <summary>
    /// Defaults to 300 and binds two-way by default, so a width dragged by the user flows back to
    /// the bound source.
    /// </summary>
    public static readonly DependencyProperty SidePanelWidthProperty =
        DependencyProperty.Register("SidePanelWidth", typeof(int), typeof(ApplicationGraphView),
        new FrameworkPropertyMetadata(300, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    #endregion

    #region > ScaleFactor

    [System.ComponentModel.Bindable(true)]
    public double ScaleFactor
    {
      get { return (double)GetValue(ScaleFactorProperty); }
      set { SetValue(ScaleFactorProperty, value); }
    }
    public static readonly DependencyProperty ScaleFactorProperty =
        DependencyProperty.Register("ScaleFactor", typeof(double), typeof(ApplicationGraphView),
        new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

    #endregion

    #endregion

    #region * constructor/destructor

    //---------------------------------------------------------------------------
    public ApplicationGraphView()
    {
      InitializeComponent();

      // Stored values are applied once, on Loaded, after bound values have arrived.
      Loaded += OnLoaded;

      ScalingSlider.ValueChanged += OnScalingSliderValueChanged;
      SidePanelSplitter.DragCompleted += OnSplitterDragCompleted;
    }

    #endregion

    #region * events

    //---------------------------------------------------------------------------
    void OnLoaded(object sender, RoutedEventArgs e)
    {
      // Column 1 is the side panel, and its width is read back from this same column after a
      // splitter drag.
      RootGrid.ColumnDefinitions[1].Width = new GridLength(SidePanelWidth);

      ScalingSlider.Value = ScaleFactor;

      Graph.Focus();
    }

    //---------------------------------------------------------------------------
    protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
    {
      // Each wheel event moves the slider by 0.05 in the wheel's direction, whatever the size of
      // Delta, so Delta 120 gives +0.05 and -240 gives -0.05.
      double unit = Math.Sign(e.Delta) * 0.05;

      ScalingSlider.Value += unit;
      e.Handled = true;
    }

    //---------------------------------------------------------------------------
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      switch (e.Key)
      {
      case Key.Return:
      case Key.Escape:
        // Return and Escape move focus from the search box to the graph, and they are swallowed
        // even when the search box lacks focus.
        if (SearchBox.IsKeyboardFocusWithin)
          Graph.Focus();
        e.Handled = true;
        break;
      case Key.Add:
      case Key.OemPlus:
        // Keyboard zoom steps by the slider's TickFrequency, unlike the wheel's fixed 0.05.
        ScalingSlider.Value += ScalingSlider.TickFrequency;
        e.Handled = true;
        break;
      case Key.Subtract:
      case Key.OemMinus:
        ScalingSlider.Value -= ScalingSlider.TickFrequency;
        e.Handled = true;
        break;
      }
    }

    //---------------------------------------------------------------------------
    void OnFormImageDoubleClick(object sender, MouseButtonEventArgs e)
    {
      var node = Graph.SelectedNode;

      // Nothing happens with no selection; otherwise the selected node raises its own opened
      // event.
      if (node != null)
        node.RaiseEvent(new RoutedEventArgs(GraphNodeControl.NodeOpenedEvent, node));
    }

    //---------------------------------------------------------------------------
    void OnScalingSliderValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
      // SetCurrentValue keeps any binding on ScaleFactor in place, so the two-way binding still
      // carries the new value to its source.
      SetCurrentValue(ScaleFactorProperty, e.NewValue);
    }

    //---------------------------------------------------------------------------
    void OnSplitterDragCompleted(object sender, DragCompletedEventArgs e)
    {
      // The cast truncates the pixel width, so 312.7 is stored as 312.
      if (sender == SidePanelSplitter)
        SetCurrentValue(SidePanelWidthProperty, (int)RootGrid.ColumnDefinitions[1].Width.Value);
    }

    #endregion
  }
}
