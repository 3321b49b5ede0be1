/*
 * Presents one Border model to the IDE as editable text. Each of the eight edge and corner
 * characters appears as a one-character string, and edits are turned back into a char on the
 * model. The setters raise no change notification themselves. The view learns of a change only
 * when the model reports a property and OnModelPropertyChanged relays it under the same name,
 * before handing the event to the base class.
 */
using System.ComponentModel;
using ixrinia.RuntimeClient;
using ixrinia.Repository;

namespace ixrinia.IDE
{
    public class BorderViewModel : DbItemViewModel<Border>
    {
        /// <summary>
        /// This is the same object passed to the base constructor, kept here typed as Border so the
        /// properties below can read it.
        /// </summary>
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

        /// <summary>
        /// Each corner and edge property below follows the same pattern. The getter turns the
        /// stored char into a one-character string, and the setter writes only when the text
        /// differs, keeping just the first character. For example, typing "#|" stores '#', after
        /// which the getter returns "#".
        /// </summary>
        public string TopLeftCharacter
        {
            get { return Border.TopLeftCharacter.ToString(); }
            set
            {
                // The comparison is on text, so an empty value against a stored space still
                // differs and writes ' ' again.
                if (value != TopLeftCharacter)
                    Border.TopLeftCharacter = ToCharacter(value);
            }
        }

        public string TopMiddleCharacter
        {
            get { return Border.TopMiddleCharacter.ToString(); }
            set
            {
                if (value != TopMiddleCharacter)
                    Border.TopMiddleCharacter = ToCharacter(value);
            }
        }

        public string TopRightCharacter
        {
            get { return Border.TopRightCharacter.ToString(); }
            set
            {
                if (value != TopRightCharacter)
                    Border.TopRightCharacter = ToCharacter(value);
            }
        }

        public string MiddleLeftCharacter
        {
            get { return Border.MiddleLeftCharacter.ToString(); }
            set
            {
                if (value != MiddleLeftCharacter)
                    Border.MiddleLeftCharacter = ToCharacter(value);
            }
        }

        public string MiddleRightCharacter
        {
            get { return Border.MiddleRightCharacter.ToString(); }
            set
            {
                if (value != MiddleRightCharacter)
                    Border.MiddleRightCharacter = ToCharacter(value);
            }
        }

        public string BottomLeftCharacter
        {
            get { return Border.BottomLeftCharacter.ToString(); }
            set
            {
                if (value != BottomLeftCharacter)
                    Border.BottomLeftCharacter = ToCharacter(value);
            }
        }

        public string BottomMiddleCharacter
        {
            get { return Border.BottomMiddleCharacter.ToString(); }
            set
            {
                if (value != BottomMiddleCharacter)
                    Border.BottomMiddleCharacter = ToCharacter(value);
            }
        }

        public string BottomRightCharacter
        {
            get { return Border.BottomRightCharacter.ToString(); }
            set
            {
                if (value != BottomRightCharacter)
                    Border.BottomRightCharacter = ToCharacter(value);
            }
        }

        /// <summary>
        /// The border holds single characters; an empty text stands for a space.
        /// </summary>
        private static char ToCharacter(string value)
        {
            return string.IsNullOrEmpty(value) ? ' ' : value[0];
        }

        /// <summary>
        /// Relays each listed model property under the identical view-model name, so bindings on
        /// Characters, DisplayCharacters or any of the eight character properties refresh. A model
        /// property without a case here reaches only the base handler.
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

            // Runs after the relay for every property name, including those the switch ignores.
            base.OnModelPropertyChanged(sender, e);
        }
    }
}
