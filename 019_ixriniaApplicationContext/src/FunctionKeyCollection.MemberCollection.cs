/*
 * Enumerates the screen's function keys as FunctionKey members. Each field passes through
 * ControlCollection.Filter, and an FKeys field is skipped when its host name fails
 * MemberName.Exists. The rest are wrapped in new FunctionKey objects and yielded only when they
 * have a value for their default property. Unlike ControlCollection, Prompt fields are not skipped
 * here.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ixrinia.ApplicationContext
{
    using Collections.Enumerable;
    using Fields;

    [DebuggerDisplay("Count = {Count}")]
    public class FunctionKeyCollection : MemberCollection<FunctionKey>, IFunctionKeyCollection
    {
        /// <summary>
        /// A null screen is rejected here, so enumeration can read Screen.Fields without a check.
        /// </summary>
        public FunctionKeyCollection(Screen screen)
        {
            if (screen == null)
                throw new ArgumentNullException("screen");

            Screen = screen;
        }

        public Screen Screen
        {
            get;
            private set;
        }

        public virtual IEnumerator<IFunctionKey> GetEnumerator()
        {
            foreach (Field field in Screen.Fields)
            {
                if (ControlCollection.Filter(field))
                    continue;

                switch (field.HostField.Type)
                {
                    case FieldType.FKeys:
                        if (!MemberName.Exists(field.HostField.Name))
                            continue;
                        break;
                }

                FunctionKey functionKey = new FunctionKey(field);
                if (!functionKey.HasPropertyValue(functionKey.ObjectMetaInfo.DefaultProperty.Name))
                    continue;

                yield return functionKey;
            }
        }
    }
}
