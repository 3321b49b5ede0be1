/*
 * Presents one COM method as a System.Reflection.MethodInfo, so reflection-style callers can read
 * its name, return type and parameters and can invoke it. Invocation is late-bound through
 * Type.InvokeMember on the COM object captured at construction. Only Name, ReturnType,
 * GetParameters and Invoke have implementations; the other members throw NotImplementedException
 * when used.
 */
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;

namespace ixrinia.Utilities.COM
{
    public class ComMethodInfo : MethodInfo
    {
        public ComParameterInfo[] ComParameterInfos { get; set; }

        VarEnum m_ComReturnType;

        public object ComObject { get; private set; }

        public ComMethodInfo(
            string name,
            System.Type returnType,
            VarEnum vtReturnType,
            object comObject,
            System.Attribute[] attributes)
        {
            this.ReturnType = returnType;
            m_ComReturnType = vtReturnType;

            ComObject = comObject;
            Name = name;
        }

        public override MethodAttributes Attributes => throw new System.NotImplementedException();

        public override System.Type DeclaringType => throw new System.NotImplementedException();

        public override System.RuntimeMethodHandle MethodHandle => throw new System.NotImplementedException();

        public override string Name { get; }

        public override System.Type ReflectedType => throw new System.NotImplementedException();

        public override System.Type ReturnType { get; }

        public override ICustomAttributeProvider ReturnTypeCustomAttributes => throw new System.NotImplementedException();

        public override MethodInfo GetBaseDefinition()
        {
            throw new System.NotImplementedException();
        }

        public override object[] GetCustomAttributes(bool inherit)
        {
            throw new System.NotImplementedException();
        }

        public override object[] GetCustomAttributes(System.Type attributeType, bool inherit)
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// ComParameterInfos must be set before this call. The entries are copied one by one into a
        /// new ParameterInfo array, so null slots stay null.
        /// </summary>
        public override ParameterInfo[] GetParameters()
        {
            ParameterInfo[] result = new ParameterInfo[ComParameterInfos.Length];
            for (int i = 0; i < ComParameterInfos.Length; i++)
            {
                result[i] = ComParameterInfos[i];
            }

            return result;
        }

        public override MethodImplAttributes GetMethodImplementationFlags()
        {
            throw new System.NotImplementedException();
        }

        /// <summary>
        /// The call always targets the captured ComObject. InvokeMember needs an access flag, so
        /// InvokeMethod is added when none of the listed flags is given. For example,
        /// BindingFlags.Public alone becomes Public plus InvokeMethod.
        /// </summary>
        public override object Invoke(object obj, BindingFlags bindingFlags, Binder binder, object[] parameters, CultureInfo culture)
        {
            if ((bindingFlags & (BindingFlags.InvokeMethod | BindingFlags.CreateInstance | BindingFlags.GetField | BindingFlags.SetField | BindingFlags.GetProperty | BindingFlags.SetProperty | BindingFlags.PutDispProperty | BindingFlags.PutRefDispProperty)) == 0)
                bindingFlags |= BindingFlags.InvokeMethod;
            return ComObject.GetType().InvokeMember(this.Name, bindingFlags, binder, ComObject, parameters, culture);
        }

        public override bool IsDefined(System.Type attributeType, bool inherit)
        {
            throw new System.NotImplementedException();
        }
    }
}
