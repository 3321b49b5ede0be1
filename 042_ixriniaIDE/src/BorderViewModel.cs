using System.ComponentModel;
using ixrinia.RuntimeClient;
using ixrinia.Repository;

namespace ixrinia.IDE
{
    /// <summary>
    /// Wraps one border and forwards its eight edge and corner characters.
    /// </summary>
    public class BorderViewModel : DbItemViewModel<Border>
    {
        public Border Border { get; private set; }

        public BorderViewModel(Border border) : base(border)
        {
            Border = border;
        }

        public string Characters
        {
            get { return Border.Characters; }
        }

        public string DisplayCharacters
        {
            get { return Border.DisplayCharacters; }
        }

        public string TopLeftCharacter
        {
            get { return Border.TopLeftCharacter; }
            set
            {
                // The value is written only when it differs, so setting the same character does
                // not change the model.
                if (value != Border.TopLeftCharacter)
                    Border.TopLeftCharacter = value;
            }
        }

        public string TopMiddleCharacter
        {
            get { return Border.TopMiddleCharacter; }
            set
            {
                if (value != Border.TopMiddleCharacter)
                    Border.TopMiddleCharacter = value;
            }
        }

        public string TopRightCharacter
        {
            get { return Border.TopRightCharacter; }
            set
            {
                if (value != Border.TopRightCharacter)
                    Border.TopRightCharacter = value;
            }
        }

        public string MiddleLeftCharacter
        {
            get { return Border.MiddleLeftCharacter; }
            set
            {
                if (value != Border.MiddleLeftCharacter)
                    Border.MiddleLeftCharacter = value;
            }
        }

        public string MiddleRightCharacter
        {
            get { return Border.MiddleRightCharacter; }
            set
            {
                if (value != Border.MiddleRightCharacter)
                    Border.MiddleRightCharacter = value;
            }
        }

        public string BottomLeftCharacter
        {
            get { return Border.BottomLeftCharacter; }
            set
            {
                if (value != Border.BottomLeftCharacter)
                    Border.BottomLeftCharacter = value;
            }
        }

        public string BottomMiddleCharacter
        {
            get { return Border.BottomMiddleCharacter; }
            set
            {
                if (value != Border.BottomMiddleCharacter)
                    Border.BottomMiddleCharacter = value;
            }
        }

        public string BottomRightCharacter
        {
            get { return Border.BottomRightCharacter; }
            set
            {
                if (value != Border.BottomRightCharacter)
                    Border.BottomRightCharacter = value;
            }
        }

        /// <summary>
        /// Forwards each border property change as a view model change with the same name, so
        /// bindings to these properties refresh. All other names go only to the base handler.
        /// </summary>
        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case ("DisplayCharacters"):
                    OnPropertyChanged("DisplayCharacters");
                    break;
                case ("Characters"):
                    OnPropertyChanged("Characters");
                    break;
                case ("TopLeftCharacter"):
                    OnPropertyChanged("TopLeftCharacter");
                    break;
                case ("TopMiddleCharacter"):
                    OnPropertyChanged("TopMiddleCharacter");
                    break;
                case ("TopRightCharacter"):
                    OnPropertyChanged("TopRightCharacter");
                    break;
                case ("MiddleLeftCharacter"):
                    OnPropertyChanged("MiddleLeftCharacter");
                    break;
                case ("MiddleRightCharacter"):
                    OnPropertyChanged("MiddleRightCharacter");
                    break;
                case ("BottomLeftCharacter"):
                    OnPropertyChanged("BottomLeftCharacter");
                    break;
                case ("BottomMiddleCharacter"):
                    OnPropertyChanged("BottomMiddleCharacter");
                    break;
                case ("BottomRightCharacter"):
                    OnPropertyChanged("BottomRightCharacter");
                    break;
            }

            // The base handler runs for every name, including the ones forwarded above.
            base.OnModelPropertyChanged(sender, e);
        }
    }
}
