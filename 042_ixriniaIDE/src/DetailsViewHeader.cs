using System;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ixrinia.Utilities;
using ixrinia.Utilities.UI;

namespace ixrinia.IDE
{
  /// <summary>
  /// DetailsViewModel for a DetailsPane item. Is pierced to the Header property ok <see cref="DetailsViewModel.Header"/>.
  /// </summary>
  public class DetailsViewHeader : ObservableObject
  {
    #region Private Properties
    /// <summary>
    /// PropertyObserver for the View. Is used to notify when properties of the DetailsView have
    /// been changed, so that the head can can be update without explicitly calling every method.
    /// </summary>
    PropertyObserver<DetailsViewModel> ViewObserver { get; set; }
		#endregion

		#region Private Methods
		private string ShortenedTitle
		{
			get
			{
				string title = string.Empty;
				if (View.Title != null)
					title = string.Copy(View.Title);

				//Font used to measure the title
        Font tp_Typeface = SystemFonts.DefaultFont;
				// Calculate the (space) length of the tabname and shorten it with an ellipsis, if it's wider than 200 pixels
				TextRenderer.MeasureText(title, tp_Typeface, new Size(200, int.MaxValue), TextFormatFlags.EndEllipsis | TextFormatFlags.ModifyString);
        //The modified string is terminated by a NUL ('\0'); cut it off there
        int index = title.IndexOf('\0');
        // With no NUL found the text fitted and is returned whole; a 300-pixel title comes back as
        // its 200-pixel prefix ending in an ellipsis.
        if (index != -1)
          title = title.Substring(0, index);
				return title;
			}
		}
		#endregion

		#region Constructor
		/// <summary>
		/// Constructor. 
		/// </summary>
		/// <param name="view"></param>
		public DetailsViewHeader(DetailsViewModel view)
    {
      View = view;
      ViewObserver = new PropertyObserver<DetailsViewModel>(View);
      //Update the header text when the title of the DetailsView changes
      ViewObserver.RegisterHandler(p => p.Title, _ =>
      {
        OnPropertyChanged("DisplayTitle");
      });
      //Update the header lock/unlock state
      ViewObserver.RegisterHandler(p => p.RecordStateImage, _ =>
      {
        OnPropertyChanged("LockStateImage");
      });
			//Update the header text when the state of the DetailsView changes
			ViewObserver.RegisterHandler(p => p.ChangeState, _ =>
			{
				OnPropertyChanged("DisplayTitle");
			});
		}
    #endregion

    #region Public Functions
    /// <summary>
    /// DetailsView for which is this an header. Is pierced to the Header property.
    /// </summary>
    public DetailsViewModel View { get; private set; }

    /// <summary>
    /// Title to be displayed in the Tab of a DetailsPane item.
    /// Appends an "*" to the Title, if the DetailsView has unsaved changes. 
    /// </summary>
    public string DisplayTitle
    {
      get
      {
        // Any state other than HasNotChanged adds the unsaved mark, e.g. "Orders" becomes
        // "Orders*". The mark is added after shortening, so it is never cut off by the ellipsis.
        if (View.ChangeState == EnumChanged.HasNotChanged)
          return ShortenedTitle;
        else
          return string.Format("{0}*", ShortenedTitle);
      }
    }

    /// <summary>
    /// Image to be displayed in the Tab of a DetailsPane item.
    /// </summary>
    public ImageSource TabImage
    {
      get
      {
        if (string.IsNullOrEmpty(View.TabIconImagePath))
          return null;

        // A path starting with "{" is treated as a resource key; any other path is read as an
        // application pack URI, so it must begin with "/".
        if (View.TabIconImagePath.StartsWith("{", StringComparison.Ordinal))
          //Load a resource
          return ResourceHelper.LoadImage(View.TabIconImagePath, "lookDefaultImage");
        else
          return new BitmapImage(new Uri(string.Format("pack://application:,,,{0}", View.TabIconImagePath)));
      }
    }

    /// <summary>
    /// Image representing the lock state of the View.RecordSet associated with the View.
    /// In case of e.g. a GUI element being of type DropDownList, DropDownObject, or MultiChoiceList,
    /// the RecordSet's lock state must be observed. Returns null in case there is none.
    /// </summary>
    public ImageSource LockStateImage
    {
      get
      {
        return View.RecordStateImage;
      }
    }

    /// <summary>
    /// Is used for automation testing. Syntax example: 'ExampleTab'
    /// </summary>
    public string AutomationName
    {
      get
      {
        // Spaces are removed so the automation name is a single token: "Sales Report" gives
        // "SalesReportTab". A shortened title keeps its ellipsis in the name.
        string name = ShortenedTitle.Replace(" ", "");
        return name + "Tab";
      }
    }
    #endregion
  }
}
