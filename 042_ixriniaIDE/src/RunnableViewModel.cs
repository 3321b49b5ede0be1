/*
 * Wraps one repository runnable for the collection list, exposing its name and a properties view
 * model built over the same runnable. Validation adds a "Properties" error when the properties
 * view model fails its own validation. A change to the model's Name is raised again as this view
 * model's Name change, so bindings to Name update.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Dynamic;
using ixrinia.Runtime;
using ixrinia.Repository;
using ixrinia.Resources;
using ixrinia.RuntimeClient;
using ixrinia.Utilities.UI;
using ixrinia.Repository.Interfaces;

namespace ixrinia.IDE
{
    public class RunnableViewModel : DbItemViewModel<IDbRunnable>
    {
        public IDbRunnable Runnable { get; private set; }
        public RunnablePropertiesViewModel Properties { get; private set; }

        public RunnableViewModel(IDetailsPaneViewModel detailsPane, IRunnableManager runnableManager, IDbRunnable runnable) : base(runnable)
        {
            // The wrapped runnable is the same object that is passed to the base and to the
            // properties view model.
            this.Runnable = runnable;
            this.Properties = new RunnablePropertiesViewModel(detailsPane, runnableManager, runnable);
        }

        public string Name
        {
            get { return Runnable.Name; }
            set { Runnable.Name = value; }
        }

        protected override void InnerValidate(IDictionary<string, string> errors)
        {
            base.InnerValidate(errors);

            if (!Properties.Validate())
                errors.Add("Properties", "Properties are invalid.");
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnModelPropertyChanged(sender, args);

            var propertyName = args.PropertyName;

            // Only Name is forwarded; changes to any other model property go through the base
            // handler alone.
            switch (propertyName)
            {
                case "Name":
                    OnPropertyChanged("Name");
                    break;
                default:
                    break;
            }
        }

    }
}
