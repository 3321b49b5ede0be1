using System;
using System.Collections.Generic;
using System.ComponentModel;
using ixrinia.Repository.Interfaces;
using ixrinia.RuntimeClient;

namespace ixrinia.IDE
{
    /// <summary>
    /// The properties of a macro or script (name, author, dates) as the runnable views and lists
    /// show them. A name must be given and no other runnable of the solution may have it.
    /// </summary>
    public class RunnablePropertiesViewModel : PersistentViewBase
    {
        private readonly IRunnable m_Runnable;
        private readonly IRunnableManager m_RunnableManager;
        private bool m_UserShouldEditNameValueNow;

        public RunnablePropertiesViewModel(IDetailsPaneViewModel detailsPane, IRunnableManager runnableManager, IRunnable runnable)
            : base(runnable)
        {
            m_RunnableManager = runnableManager;
            m_Runnable = runnable;
        }

        public string Name => m_Runnable.Name;

        public string Author => m_Runnable.Author;

        public DateTime DateCreated => m_Runnable.DateCreated.ToLocalTime();

        public DateTime DateModified => m_Runnable.DateModified.ToLocalTime();

        /// <summary>
        /// Set for a new runnable that has never been saved: the view puts the user in the name
        /// box first, and the script editor does not take the focus away from it.
        /// </summary>
        public bool UserShouldEditNameValueNow
        {
            get { return m_UserShouldEditNameValueNow; }
            set
            {
                if (value != m_UserShouldEditNameValueNow)
                {
                    m_UserShouldEditNameValueNow = value;
                    OnPropertyChanged("UserShouldEditNameValueNow");
                }
            }
        }

        protected override void InnerValidate(IDictionary<string, string> errors)
        {
            base.InnerValidate(errors);

            if (string.IsNullOrWhiteSpace(m_Runnable.Name))
            {
                errors["Name"] = "A name is required.";
            }
            else if (m_RunnableManager != null)
            {
                var other = m_RunnableManager.Find(m_Runnable.Name);
                if (other != null && !ReferenceEquals(other, m_Runnable) && !string.Equals(other.Key, m_Runnable.Key, StringComparison.Ordinal))
                    errors["Name"] = "A macro or script named \"" + m_Runnable.Name + "\" already exists.";
            }
        }

        protected override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            base.OnModelPropertyChanged(sender, args);

            switch (args.PropertyName)
            {
                case "Name":
                case "Author":
                case "DateCreated":
                case "DateModified":
                    OnPropertyChanged(args.PropertyName);
                    break;
            }
        }
    }
}
