/*
 * Wraps one SubMarker for editing and exposes its search text, match options, paging switches and
 * row and column ranges as properties that read and write the marker directly. Change events from
 * the marker are raised again under the same names before the base handler runs, and a change to
 * the search text also refreshes DisplayName. DisplayName shows the search text with an asterisk
 * on each side whose wildcard flag is set. The locales wrapper is created on first use and then
 * cached.
 */
using System.ComponentModel;
using System.Text;
using ixrinia.Repository;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
    public class SubfileMarkerViewModel : DbItemViewModel<SubMarker>
    {
        #region Helper Properties

        /// <summary>
        /// The wrapped marker, the same instance that was passed to the base constructor.
        /// </summary>
        internal SubMarker SubMarker { get; private set; }

        #endregion

        /// <summary>
        /// Cached locales wrapper, built lazily by the Locales getter.
        /// </summary>
        private LocalesViewModel m_Locales;
        
        #region DbItemViewModel<TDbItemType> Overrides

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                // DisplayName is built from SearchString, so both names are raised.
                case "SearchString":
                    OnPropertyChanged("SearchString");
                    OnPropertyChanged("DisplayName");
                    break;

                // These names are raised again unchanged; any other name goes only to the base
                // handler.
                case "MatchType":
                case "CaseSensitive":
                case "EnablePageUp":
                case "EnablePageDown":
                case "StartRow":
                case "EndRow":
                case "IsAllRows":
                case "IsSomeRows":
                case "StartColumn":
                case "EndColumn":
                case "IsAllColumns":
                case "IsSomeColumns":
                case "Locales":
                    OnPropertyChanged(args.PropertyName);
                    break;
            }

            // Unlike the rules view models, this one calls the base handler after raising its own
            // events.
            base.OnModelPropertyChanged(sender,args);
        }
        #endregion

        public override string DisplayName
        {
            get
            {
                var sb=new StringBuilder();

                // With the leading flag set, the trailing flag clear and search text "ABC", the
                // result is "*ABC"; with both flags set it is "*ABC*".
                if (SubMarker.LeadingWildCard)
                    sb.Append("*");

                sb.Append(SearchString);

                if (SubMarker.TrailingWildCard)
                    sb.Append("*");
            
                return sb.ToString();
            }
        }

        public string SearchString
        {
            get { return SubMarker.SearchString; }

            set { SubMarker.SearchString = value; }
        }

        public int MatchType
        {
            // The enum is exposed as its int value for binding, and the setter casts the int back
            // to MatchTypeOptions.
            get { return (int) SubMarker.MatchType; }

            set { SubMarker.MatchType = (MatchTypeOptions) value; }
        }

        public bool CaseSensitive
        {
            get { return SubMarker.CaseSensitive; }

            set { SubMarker.CaseSensitive = value; }
        }

        public bool EnablePageUp
        {
            get { return SubMarker.EnablePageUp; }

            set { SubMarker.EnablePageUp = value; }
        }

        public bool EnablePageDown
        {
            get { return SubMarker.EnablePageDown; }

            set { SubMarker.EnablePageDown = value; }
        }

        public int StartRow
        {
            get { return SubMarker.StartRow; }

            set { SubMarker.StartRow = value; }
        }

        public virtual int StartRowType
        {
            get { return SubMarker.StartRowType; }

            set { SubMarker.StartRowType = value; }
        }

        public int EndRow
        {
            get { return SubMarker.EndRow; }

            set { SubMarker.EndRow = value; }
        }

        public virtual int EndRowType
        {
            get { return SubMarker.EndRowType; }

            set { SubMarker.EndRowType = value; }
        }

        public bool IsAllRows
        {
            get { return SubMarker.IsAllRows; }

            set { SubMarker.IsAllRows = value; }
        }

        /// <summary>
        /// Read-only here; its change event comes from the marker and is raised again above.
        /// IsSomeColumns works the same way.
        /// </summary>
        public bool IsSomeRows
        {
            get { return SubMarker.IsSomeRows; }
        }

        public int StartColumn
        {
            get { return SubMarker.StartColumn; }

            set { SubMarker.StartColumn = value; }
        }

        public virtual int StartColumnType
        {
            get { return SubMarker.StartColumnType; }

            set { SubMarker.StartColumnType = value; }
        }

        public int EndColumn
        {
            get { return SubMarker.EndColumn; }

            set { SubMarker.EndColumn = value; }
        }

        public virtual int EndColumnType
        {
            get { return SubMarker.EndColumnType; }

            set { SubMarker.EndColumnType = value; }
        }

        public bool IsAllColumns
        {
            get { return SubMarker.IsAllColumns; }

            set { SubMarker.IsAllColumns = value; }
        }

        public bool IsSomeColumns
        {
            get { return SubMarker.IsSomeColumns; }
        }

        public LocalesViewModel Locales
        {
            get
            {
                // Created once, on the first read, around the marker's Locales, and reused after
                // that.
                return m_Locales ?? (m_Locales = new LocalesViewModel(SubMarker.Locales));
            }
        }

        #region Constructor

        public SubfileMarkerViewModel(SubMarker subMarker)
            : base(subMarker)
		{
            // Kept here so that the typed property wrappers above can reach the marker.
            SubMarker = subMarker;
		}

        #endregion
    }
}
