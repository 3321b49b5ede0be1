using ixrinia.Fields;

namespace ixrinia.WpfControls
{
    /// <summary>
    /// Control view model of one field type: Field is typed, so subclasses read the members of
    /// their field interface directly.
    /// </summary>
    public abstract class ControlViewModel<TField> : ControlViewModel where TField : IField
    {
        protected ControlViewModel(FormViewModel form, TField field) : base(form, field)
        {
        }

        public new TField Field => (TField)base.Field;
    }
}
