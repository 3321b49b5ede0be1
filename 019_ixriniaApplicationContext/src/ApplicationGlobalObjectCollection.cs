/*
 * Resolves script names and default objects against the running application. Named globals are
 * tried first, then the active form's focused control, the form itself, members of the form and
 * members of the application object. DefaultObject yields a chain that starts at the focused
 * object and climbs outward one step per call: a field goes to its screen and an accessor goes to
 * its parent. Each call reads the application object afresh through AppObject, so results follow
 * whatever form and control are active at that moment.
 */
using System;
using System.Linq;
using ixrinia.Fields;
using ixrinia.Fields.Interfaces;
using ixrinia.Objects;
using ixrinia.Runtime;

namespace ixrinia.ApplicationContext
{
	using ixrinia.Utilities;

	public class ApplicationGlobalObjectCollection : GlobalObjectCollection
	{
		public ApplicationGlobalObjectCollection(params Func<object>[] globalLoaderFunc) :
			base(globalLoaderFunc)
		{
		}

		#region implementation IGlobalObjectCollection
		
		public override object this[string name]
		{
			get
			{
				// The comparison is ordinal, so only the exact spelling "ThisSession" is special.
				// The result is the first held Session.ChildSessionObject, or null when none is
				// held; every other name falls through to the base lookup.
				if (String.Compare(name, "ThisSession", StringComparison.Ordinal) == 0)
				{
					return InternalObjects.FirstOrDefault(instance => instance is Session.ChildSessionObject);
				}
				return base[name];
			}
		}
		
		public override object FindObject(string objectName)
		{
			object instance = this[objectName];
			if (instance != null)
			{
				return instance;
			}

			IApplicationObject application = this.AppObject();
			if (application != null)
			{
				if (application.ActiveForm != null)
				{
					// Names match case-insensitively here, unlike the ordinal "ThisSession" test.
					// A name that matches both the focused control and the form returns the
					// control.
					if ((application.ActiveForm.ActiveControl != null) && application.ActiveForm.ActiveControl.Name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
					{
						return application.ActiveForm.ActiveControl;
					}
					if (application.ActiveForm.Name.Equals(objectName, StringComparison.OrdinalIgnoreCase))
					{
						return application.ActiveForm;
					}

					instance = ObjectMetaInfo.FindMemberObject(application.ActiveForm, objectName);
					if (instance != null)
					{
						return instance;
					}
				}

				instance = ObjectMetaInfo.FindMemberObject(application, objectName);
				if (instance != null)
				{
					return instance;
				}
			}

			return null;
		}
		
		public override object DefaultObject(object previousObject)
		{
			if (previousObject == null)
			{
				return GetFirstDefaultObject();
			}
			
			// IField is tested before IObjectAccessor, so an object that is both moves to its
			// Screen, not its Parent. Any other type ends the chain with null.
			IField field = previousObject as IField;
			if (field != null)
			{
				return field.Screen;
			}
			
			IObjectAccessor objectAccessor = previousObject as IObjectAccessor;
			if (objectAccessor != null)
			{
				return objectAccessor.Parent;
			}
			
			return null;
		}
		#endregion
		
		#region privates
		private Object GetFirstDefaultObject()
		{
			object application = this.AppObject();
			if (application == null)
			{
				return null;
			}
			object activeForm;
			// Properties are read by name through ObjectMetaInfo. A missing or null ActiveForm
			// stops at the application, and a missing or null ActiveControl stops at the form.
			if (!ObjectMetaInfo.TryGetProperty(application, "ActiveForm", out activeForm) || activeForm == null)
				return application;
			object activeControl;
			if (!ObjectMetaInfo.TryGetProperty(activeForm, "ActiveControl", out activeControl) || activeControl == null)
				return activeForm;

			return activeControl;
		}
		#endregion
	}
}
