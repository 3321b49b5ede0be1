using System.Windows;
using System.Windows.Input;

namespace ixrinia.RuntimeClient
{
	/// <summary>
	/// Interaction logic for ConnectProgressView.xaml
	/// </summary>
	public partial class ConnectProgressView
	{
		/// <summary>
		/// Command run when the open or close storyboard finishes; null means nothing is notified.
		/// </summary>
		public static readonly DependencyProperty AnimationCompletedProperty = DependencyProperty.Register( nameof( AnimationCompleted ),
			typeof( ICommand ), typeof( ConnectProgressView ), new UIPropertyMetadata( null ) );

		/// <summary>
		/// Chooses the backwards storyboard instead of the forwards one; it is only read when the
		/// view loads or takes the next view model, so it must be set before then.
		/// </summary>
		public static readonly DependencyProperty IsAnimationReversedProperty = DependencyProperty.Register( nameof( IsAnimationReversed ),
			typeof( bool ), typeof( ConnectProgressView ), new UIPropertyMetadata( false ) );


		#region Public Properties

		public ICommand AnimationCompleted
		{
			get => (ICommand)GetValue( AnimationCompletedProperty );
			set => SetValue( AnimationCompletedProperty, value );
		}

		public bool IsAnimationReversed
		{
			get => (bool)GetValue( IsAnimationReversedProperty );
			set => SetValue( IsAnimationReversedProperty, value );
		}

		#endregion

		#region Constructor

		public ConnectProgressView()
		{
			InitializeComponent();
			SetBinding( AnimationCompletedProperty, nameof( AnimationCompleted ) );
			SetBinding( IsAnimationReversedProperty, nameof( IsAnimationReversed ) );

			Loaded += OnLoaded;
			// The overlay presenter keeps this view when the next progress view model replaces the
			// current one, so the storyboard starts again for it (after its bindings are updated).
			DataContextChanged += ( sender, e ) =>
			{
				if( IsLoaded && e.NewValue != null )
					Dispatcher.BeginInvoke( System.Windows.Threading.DispatcherPriority.Loaded, new System.Action( () => OnLoaded( this, null ) ) );
			};
		}

		#endregion

		#region Event Handlers

		private void OnLoaded( object sender, RoutedEventArgs e )
		{
			// FindResource throws rather than returning null when the key is missing, so both
			// storyboards must exist in the view's resources.
			var storyboard = (System.Windows.Media.Animation.Storyboard)FindResource(
				IsAnimationReversed ? "BackwardsStoryboard" : "ForwardsStoryboard" );
			if( storyboard != null )
				BeginStoryboard( storyboard );
		}

		/// <summary>
		/// Raised by the storyboard's Completed event and forwarded to the bound command with no
		/// parameter.
		/// </summary>
		public void OnAnimationCompleted(object sender, System.EventArgs e)
		{
			AnimationCompleted?.Execute(null);
		}

		#endregion
	}
}
