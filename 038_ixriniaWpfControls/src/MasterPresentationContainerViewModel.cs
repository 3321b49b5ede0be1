using ixrinia.Configuration;
using ixrinia.Fields;
using ixrinia.Utilities;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// View model for a master presentation container.
    /// </summary>
    public class MasterPresentationContainerViewModel : PresentationContainerViewModel
    {
        private IScreen m_MasterScreen;

        /// <summary>
        /// Initializes a new instance of the <see cref="MasterPresentationContainerViewModel"/> class.
        /// </summary>
        /// <param name="displaySettings">The settings.</param>
        /// <param name="hideFunctionKeyBar">if set to <c>true</c> [hide function key bar].</param>
        /// <param name="functionKeyBarBackColor">The function key bar back color.</param>
        public MasterPresentationContainerViewModel(IDisplaySettings displaySettings, bool hideFunctionKeyBar, LookColor functionKeyBarBackColor) :
            base(displaySettings, hideFunctionKeyBar, functionKeyBarBackColor)
        {
        }

        /// <summary>
        /// Gets the active control in the current display screen.
        /// </summary>
        public override ControlViewModelBase ActiveControl => DisplayForm?.ActiveControl ?? MasterForm?.ChildForm ?? MasterForm;

        /// <summary>
        /// Gets a view model representation of the display screen in display language.
        /// </summary>
        /// <value>The display form.</value>
        public override FormViewModel DisplayForm
        {
            get
            {
                if (m_MasterScreen == null)
                {
                    // Without a master screen this behaves like the base container; with one, the
                    // master form is shown and the real display form becomes its child.
                    return base.DisplayForm;
                }
                return MasterForm;
            }
        }

        /// <summary>
        /// Gets a view model representation of the master screen (if any).
        /// </summary>
        /// <value>The master form.</value>
        public FormViewModel MasterForm { get; set; }

        /// <summary>
        /// Gets or sets the display screen in display language.
        /// </summary>
        /// <value>The display screen.</value>
        public IScreen MasterScreen
        {
            get { return m_MasterScreen; }
            set
            {
                // Setting the same screen again keeps the current form.
                if (!Equals(value, m_MasterScreen))
                {
                    m_MasterScreen = value;
                    MasterForm = value != null ? new FormViewModel(value, false) : null;
                    if (MasterForm != null)
                    {
                        // This uses base.DisplayForm, the active screen form, because the override
                        // would return MasterForm itself.
                        MasterForm.ChildForm = base.DisplayForm;
                    }
                }
                else if (value == null)
                {
                    MasterForm = null;
                }

                // All of these derive from the master screen, so each is announced after every
                // assignment, even a repeated one.
                OnPropertyChanged(nameof(ActiveControl));
                OnPropertyChanged(nameof(MasterScreen));
                OnPropertyChanged(nameof(MasterForm));
                OnPropertyChanged(nameof(DisplayForm));
                OnPropertyChanged(nameof(FunctionKeyBar));
                OnPropertyChanged(nameof(BackgroundBrush));
                OnPropertyChanged(nameof(ScalingType));
                OnPropertyChanged(nameof(Message));
                OnPropertyChanged(nameof(Visible));
                OnPropertyChanged(nameof(CloseKey));
                OnPropertyChanged(nameof(IsCloseable));
            }
        }

        /// <summary>
        /// Gets the function key bar.
        /// </summary>
        public override FunctionKeyBarViewModel FunctionKeyBar
        {
            get
            {
                var baseFunctionKeyBar = base.FunctionKeyBar;
                // Taken from the base display form, meaning the active screen, not the master
                // form.
                var displayFunctionKeyBar = base.DisplayForm?.FunctionKeyBar;
                if (displayFunctionKeyBar == null)
                {
                    return baseFunctionKeyBar;
                }
                if (MasterScreen == null)
                {
                    return displayFunctionKeyBar;
                }

                // A new merged bar is built on every read. The keys of the display screen are
                // placed first and those of the base bar after them; the same child objects are
                // shared, not copied.
                var result = new FunctionKeyBarViewModel(MasterForm);
                // The constructor may add children of its own; they are cleared so that only the
                // two merged sets remain.
                result.Children.Clear();
                foreach (var child in displayFunctionKeyBar.Children)
                {
                    result.Children.Add(child);
                }

                foreach (var child in baseFunctionKeyBar.Children)
                {
                    result.Children.Add(child);
                }

                return result;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the field data uses zoom to fit the device screen resolution.
        /// </summary>
        /// <value><see cref="DisplayScalingType.None"/>, <see cref="DisplayScalingType.Fixed"/> or <see cref="DisplayScalingType.Resize"/>.</value>
        public override DisplayScalingType ScalingType
        {
            get
            {
                if (MasterForm != null)
                {
                    var scalingType = base.ScalingType;
                    // Resize keeps the base value; None and Fixed are reported as None because the
                    // master form carries out the scaling.
                    switch (scalingType)
                    {
                        case DisplayScalingType.None:
                        case DisplayScalingType.Fixed:
                            // Itembrowser or Zoom scaling will be handled by the MasterForm
                            return DisplayScalingType.None;
                    }
                }
                return base.ScalingType;
            }
        }

        /// <summary>
        /// Sets the active screen in the master model. The base model is based on
        /// the <see cref="MasterForm"/>.<see cref="FormViewModel.ChildForm"/> rather than the
        /// master screen itself.
        /// </summary>
        /// <param name="screen">The screen.</param>
        protected override void SetActiveScreen(IScreen screen)
        {
            // The base call sets the new active form first, and then that form is linked as the
            // master form's child so both stay in step.
            base.SetActiveScreen(screen);
            if (MasterForm != null)
            {
                MasterForm.ChildForm = base.DisplayForm;
            }
        }
    }
}
