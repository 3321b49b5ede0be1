/*
 * Runs the Call action: looks a procedure up by name in the runtime's Libraries and calls it
 * through a static platform invoke method emitted into one shared dynamic module. The declared
 * argument text is turned into a Signature once per Procedure object and kept in a
 * ConditionalWeakTable. ExecuteCall checks the argument count against that Signature and evaluates
 * each argument, ByRef ones as variables. It converts them with NativeParameter.ToNative, invokes,
 * then writes ByRef results and the return value back with FromNative. Records travel as unmanaged
 * buffers laid out by RecordSize, WriteRecord and ReadRecord, and buffers held in the argument
 * array are freed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using ixrinia.Actions;
using ixrinia.ApplicationContext;
using ixrinia.Objects;
using ixrinia.Resources;
using ixrinia.Runtime;
using Action = ixrinia.Runtime.Action;
using ValueType = ixrinia.Objects.ValueType;

namespace ixrinia.NativeActions
{
    /// <summary>
    /// The Call action: calls a procedure of an external library that a Declare action entered in
    /// the runtime's Libraries. The declared argument list ("[ByVal|ByRef] name [As] Type", ByRef
    /// when not given) fixes how each argument is passed; the call goes through a platform invoke
    /// built once per declaration.
    /// </summary>
    public static class ACall
    {
        /// <summary>
        /// Parameters: 0 the procedure name, 1 the arguments (expressions, or variables for ByRef
        /// arguments, separated by commas), 2 the variable that receives the return value.
        /// </summary>
        public static void ExecuteCall(MacroRuntime runtime, Macro macro, Action action)
        {
            string name = runtime.CalculateText(action.Parameters[0].Value, 0);
            // When the environment is not an IApplicationRuntimeEnvironment, libraries is null, so
            // procedure stays null and the call fails as an unknown procedure.
            var libraries = (runtime.RuntimeEnvironment as IApplicationRuntimeEnvironment)?.Libraries;
            var procedure = libraries?.Find(name);
            if (procedure == null)
            {
                throw new ActionException(RuntimeErrors.UNKNOWN_PROCEDURE, name ?? string.Empty);
            }

            // Built on the first call of a given Procedure object and reused afterwards; a
            // declaration error thrown by the constructor leaves no entry, so it is thrown again
            // on every call.
            var signature = s_Signatures.GetValue(procedure, p => new Signature(p, libraries.UserTypes));
            var texts = SplitArguments(action.Parameters[1].Value);
            // The count must match exactly: two declared parameters with argument text "x" give
            // one piece and NOT_ENOUGH_PARAMS, while empty argument text gives zero pieces and
            // fits a procedure declared without parameters.
            if (texts.Count > signature.Parameters.Length)
            {
                throw new ActionException(RuntimeErrors.TOO_MANY_PARAMS, name);
            }
            if (texts.Count < signature.Parameters.Length)
            {
                throw new ActionException(RuntimeErrors.NOT_ENOUGH_PARAMS, name);
            }

            LValue[] returns;
            try
            {
                returns = WebHelper.CalculateReturnArgs(runtime, action.Parameters[2].Value);
            }
            catch (ArgumentException ex)
            {
                throw new ActionException(RuntimeErrors.INVALID_ARG, ex, ex.Message);
            }
            // Zero return variables is allowed and discards the result; more than one is rejected
            // before any argument is evaluated.
            if (returns.Length > 1)
            {
                throw new ActionException(RuntimeErrors.RETURNED_TOO_MANY_ARGUMENTS, name);
            }

            var args = new object[texts.Count];
            // Stays null at ByVal positions, which the write-back loop then skips.
            var targets = new LValue[texts.Count];
            try
            {
                for (int i = 0; i < texts.Count; i++)
                {
                    var parameter = signature.Parameters[i];
                    Value value;
                    try
                    {
                        if (parameter.ByRef)
                        {
                            // A ByRef argument must name a variable; its current value is sent in,
                            // and the same LValue receives the output after the call.
                            targets[i] = runtime.CalculateLValue(texts[i], i, true);
                            value = targets[i].Get();
                        }
                        else
                        {
                            value = runtime.CalculateExpression(texts[i], i);
                        }
                        // For a record this allocates an unmanaged buffer, stored in args at once
                        // so the finally block can free it.
                        args[i] = parameter.ToNative(value);
                    }
                    catch (ActionParserException ex)
                    {
                        // Positions in error messages are 1-based, so a failure in the third
                        // argument reports "3".
                        throw new ActionException(RuntimeErrors.INCOMPLETE_PARAM_LIST, ex, name, Convert.ToString(i + 1));
                    }
                    catch (Exception ex) when (ex is InvalidCastException || ex is FormatException || ex is OverflowException || ex is ArgumentException)
                    {
                        throw new ActionException(RuntimeErrors.INVALID_ARG, ex, name, Convert.ToString(i + 1));
                    }
                }

                object result;
                try
                {
                    // Reflection copies ByRef outputs back into args, which is where the
                    // write-back loop reads them; StringBuilder and record buffers are filled in
                    // place.
                    result = signature.Method.Invoke(null, args);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is DllNotFoundException || ex.InnerException is EntryPointNotFoundException || ex.InnerException is BadImageFormatException)
                {
                    // Library and entry point are bound when the emitted method is first invoked,
                    // so a missing library or name only shows up here and is reported with both.
                    throw new ActionException(RuntimeErrors.LOADDLLFAIL, ex.InnerException, procedure.Library, procedure.Name);
                }
                catch (TargetInvocationException ex) when (ex.InnerException is MarshalDirectiveException)
                {
                    throw new ActionException(RuntimeErrors.CALLDLLFAIL, ex.InnerException, name);
                }
                catch (TargetInvocationException ex)
                {
                    throw new ActionException(RuntimeErrors.CALLDLLEXCEPTION, ex.InnerException ?? ex, name);
                }

                // A record is read back into the record it was given (targets[i].Get()), so the
                // variable keeps the same record object.
                for (int i = 0; i < targets.Length; i++)
                {
                    targets[i]?.Set(signature.Parameters[i].FromNative(args[i], targets[i].Get()));
                }
                // A return variable given for a procedure declared with a Blank return type is
                // left unchanged.
                if (returns.Length == 1 && signature.Returns != null)
                {
                    returns[0].Set(signature.Returns.FromNative(result, default(Value)));
                }
            }
            finally
            {
                // Runs after the write-back, so ReadRecord has already copied each buffer out
                // before it is freed, and also runs when the call threw.
                foreach (var arg in args)
                {
                    if (arg is IntPtr buffer && buffer != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
        }

        /// <summary>
        /// Splits the argument text at the commas outside quotes and parentheses.
        /// </summary>
        private static List<string> SplitArguments(string text)
        {
            var result = new List<string>();
            // Empty or whitespace text means no arguments at all.
            if (string.IsNullOrWhiteSpace(text))
            {
                return result;
            }
            int depth = 0, start = 0;
            bool quoted = false;
            // The loop runs one past the end and treats that position as a comma, so the last
            // piece is added without a separate step; "a, f(b, c), \"x,y\"" gives "a", "f(b, c)"
            // and "\"x,y\"".
            for (int i = 0; i <= text.Length; i++)
            {
                char c = i < text.Length ? text[i] : ',';
                // Parentheses inside quotes do not count, and depth <= 0 lets a stray ")" still
                // split.
                if (c == '"') quoted = !quoted;
                else if (!quoted && c == '(') depth++;
                else if (!quoted && c == ')') depth--;
                else if (!quoted && depth <= 0 && c == ',')
                {
                    // Pieces are trimmed and empty ones are kept, so "a,,b" counts three
                    // arguments.
                    result.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            return result;
        }

        /// <summary>
        /// Keyed weakly by the Procedure object, so a signature lives as long as its procedure.
        /// </summary>
        private static readonly ConditionalWeakTable<Libraries.Procedure, Signature> s_Signatures = new ConditionalWeakTable<Libraries.Procedure, Signature>();
        /// <summary>
        /// One run-only dynamic assembly shared by every signature; emitted types stay loaded for
        /// the life of the process.
        /// </summary>
        private static readonly ModuleBuilder s_Module = AssemblyBuilder.DefineDynamicAssembly(new AssemblyName("ixrinia.NativeActions.Calls"), AssemblyBuilderAccess.Run).DefineDynamicModule("Calls");
        /// <summary>
        /// Gives each emitted type a unique name; only changed under the lock on s_Module.
        /// </summary>
        private static int s_TypeCount;

        /// <summary>
        /// A declaration read into its parameters and the platform invoke method that calls it.
        /// </summary>
        private class Signature
        {
            public Signature(Libraries.Procedure procedure, UserTypes userTypes)
            {
                var parameters = new List<NativeParameter>();
                // Uses the same splitter as the call text, so each comma-separated piece is one
                // declared parameter.
                var declarations = SplitArguments(procedure.Arguments);
                for (int i = 0; i < declarations.Count; i++)
                {
                    parameters.Add(NativeParameter.Parse(declarations[i], userTypes)
                        ?? throw new ActionException(RuntimeErrors.CANNOT_DECLARE_ARGUMENT, procedure.CallName, Convert.ToString(i + 1)));
                }
                Parameters = parameters.ToArray();
                var returnType = (ValueType)procedure.ReturnType;
                // A Blank return type means the procedure returns nothing and the emitted method
                // returns void.
                Returns = returnType == ValueType.Blank ? null : new NativeParameter(returnType, null, false);
                // A return type without a CLR mapping is rejected before anything is emitted.
                if (Returns != null && Returns.ClrType == null)
                {
                    throw new ActionException(RuntimeErrors.CANNOT_DECLARE_PROC, procedure.CallName);
                }
                // Must come last, because Build reads Parameters and Returns.
                Method = Build(procedure);
            }

            public NativeParameter[] Parameters { get; }

            public NativeParameter Returns { get; }

            public MethodInfo Method { get; }

            private MethodInfo Build(Libraries.Procedure procedure)
            {
                // A library file beside the current directory (the Call action's base path) is
                // loaded from there; any other name is left to the system's library search.
                var library = File.Exists(procedure.Library) ? Path.GetFullPath(procedure.Library) : procedure.Library;
                var types = Array.ConvertAll(Parameters, p => p.ClrType);
                // The lock guards the shared module builder and the type counter against
                // concurrent first calls.
                lock (s_Module)
                {
                    var type = s_Module.DefineType("Call" + ++s_TypeCount, TypeAttributes.Public | TypeAttributes.Abstract | TypeAttributes.Sealed);
                    // The emitted method uses the Winapi calling convention and ANSI as the
                    // default character set, and takes the parameter types listed in declaration
                    // order.
                    var method = type.DefinePInvokeMethod("Invoke", library, procedure.Name,
                        MethodAttributes.Public | MethodAttributes.Static | MethodAttributes.PinvokeImpl,
                        CallingConventions.Standard, Returns?.ReturnClrType ?? typeof(void), types,
                        CallingConvention.Winapi, CharSet.Ansi);
                    // PreserveSig keeps the native return value as the result instead of turning
                    // failure codes into exceptions.
                    method.SetImplementationFlags(MethodImplAttributes.PreserveSig);
                    for (int i = 0; i < Parameters.Length; i++)
                    {
                        // ByRef parameters are In and Out so the marshaler copies changes back;
                        // ByVal ones are In only.
                        var builder = method.DefineParameter(i + 1, Parameters[i].ByRef ? ParameterAttributes.In | ParameterAttributes.Out : ParameterAttributes.In, "arg" + i);
                        Parameters[i].SetMarshal(builder);
                    }
                    // Text returns are a raw IntPtr and get no MarshalAs; sequence 0 is the return
                    // value.
                    if (Returns != null && Returns.Type != ValueType.STRING && Returns.Type != ValueType.WSTRING)
                    {
                        Returns.SetMarshal(method.DefineParameter(0, ParameterAttributes.None, null));
                    }
                    // The method is taken from the finished type, since only that one can be
                    // invoked.
                    return type.CreateType().GetMethod("Invoke");
                }
            }
        }

        /// <summary>
        /// One declared argument or return value and its conversions between Value and the native form.
        /// </summary>
        private class NativeParameter
        {
            public NativeParameter(ValueType type, VRecordDefinition userType, bool byRef)
            {
                Type = type;
                UserType = userType;
                ByRef = byRef;
            }

            public ValueType Type { get; }

            public VRecordDefinition UserType { get; }

            public bool ByRef { get; }

            private bool IsText => Type == ValueType.STRING || Type == ValueType.WSTRING;

            /// <summary>
            /// Reads "[ByVal|ByRef] [name] [As] Type"; null when it is not a declaration.
            /// </summary>
            public static NativeParameter Parse(string text, UserTypes userTypes)
            {
                var words = new List<string>(text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                // ByRef is the default when neither keyword comes first.
                bool byRef = true;
                if (words.Count > 0 && (string.Equals(words[0], "ByVal", StringComparison.OrdinalIgnoreCase) || string.Equals(words[0], "ByRef", StringComparison.OrdinalIgnoreCase)))
                {
                    byRef = string.Equals(words[0], "ByRef", StringComparison.OrdinalIgnoreCase);
                    words.RemoveAt(0);
                }
                // Every "As" is dropped wherever it stands, so "ByVal n As X" leaves ["n", "X"]
                // and the last word is the type.
                words.RemoveAll(w => string.Equals(w, "As", StringComparison.OrdinalIgnoreCase));
                if (words.Count < 1 || words.Count > 2)
                {
                    return null;
                }
                var typeName = words[words.Count - 1];
                // Built-in type descriptions are checked before user types, so a user type with a
                // built-in name is never chosen.
                if (DataType.TryConvertFromDescription(typeName, out ValueType type))
                {
                    return new NativeParameter(type, null, byRef);
                }
                var userType = userTypes?.FindIgnoreCase(typeName);
                // A record is passed by reference only, as a block of its elements.
                return userType != null && byRef ? new NativeParameter(ValueType.VRecord, userType, true) : null;
            }

            public Type ClrType
            {
                get
                {
                    // A record is passed as the pointer to the buffer that ToNative fills.
                    if (UserType != null) return typeof(IntPtr);
                    // ByRef text is a StringBuilder the library can write into; ByVal text is a
                    // plain string.
                    if (IsText) return ByRef ? typeof(StringBuilder) : typeof(string);
                    var type = ValueClrType(Type);
                    // Null for types without a mapping; otherwise ByRef wraps the type as a
                    // reference.
                    return type == null ? null : ByRef ? type.MakeByRefType() : type;
                }
            }

            /// <summary>
            /// Text comes back as a pointer the library keeps; it is copied, not freed.
            /// </summary>
            public Type ReturnClrType => IsText ? typeof(IntPtr) : ValueClrType(Type);

            /// <summary>
            /// DATE travels as a double OLE Automation date; CURRENCY and DECIMAL travel as
            /// decimal.
            /// </summary>
            private static Type ValueClrType(ValueType type)
            {
                switch (type)
                {
                    case ValueType.UBYTE: return typeof(byte);
                    case ValueType.BOOL: return typeof(bool);
                    case ValueType.SWORD: return typeof(short);
                    case ValueType.SDWORD: return typeof(int);
                    case ValueType.FLOAT: return typeof(float);
                    case ValueType.DOUBLE:
                    case ValueType.DATE: return typeof(double);
                    case ValueType.CURRENCY:
                    case ValueType.DECIMAL: return typeof(decimal);
                    default: return null;
                }
            }

            public void SetMarshal(ParameterBuilder builder)
            {
                // Only these four types get an explicit MarshalAs: BOOL as a 4-byte BOOL and
                // CURRENCY as an 8-byte OLE currency; the others use the default for their CLR
                // type.
                UnmanagedType? unmanaged = null;
                switch (Type)
                {
                    case ValueType.STRING: unmanaged = UnmanagedType.LPStr; break;
                    case ValueType.WSTRING: unmanaged = UnmanagedType.LPWStr; break;
                    case ValueType.CURRENCY: unmanaged = UnmanagedType.Currency; break;
                    case ValueType.BOOL: unmanaged = UnmanagedType.Bool; break;
                }
                if (unmanaged.HasValue)
                {
                    builder.SetCustomAttribute(new CustomAttributeBuilder(
                        typeof(MarshalAsAttribute).GetConstructor(new[] { typeof(UnmanagedType) }), new object[] { unmanaged.Value }));
                }
            }

            public object ToNative(Value value)
            {
                if (UserType != null)
                {
                    // A value that holds no record sends a new record of the declared type.
                    var record = value.ToObject() as VRecord ?? new VRecord(UserType);
                    // At least one byte is allocated, so even an empty record gets a buffer that
                    // the finally block can free.
                    var buffer = Marshal.AllocHGlobal(Math.Max(RecordSize(UserType), 1));
                    WriteRecord(record, buffer);
                    return buffer;
                }
                switch (Type)
                {
                    case ValueType.UBYTE: return (byte)value;
                    case ValueType.BOOL: return (bool)value;
                    case ValueType.SWORD: return (short)value;
                    case ValueType.SDWORD: return (int)value;
                    case ValueType.FLOAT: return (float)value;
                    case ValueType.DOUBLE: return (double)value;
                    // The fraction of the OLE Automation date carries the time of day.
                    case ValueType.DATE: return ((DateTime)value).ToOADate();
                    case ValueType.CURRENCY:
                    case ValueType.DECIMAL: return (decimal)value;
                    default:
                        // Reached by STRING, WSTRING and any other type, all sent as text.
                        string text = value;
                        text = text ?? string.Empty;
                        // A ByRef text is a buffer the library may fill.
                        return ByRef ? (object)new StringBuilder(text, Math.Max(text.Length, 1024)) : text;
                }
            }

            /// <summary>
            /// The Value of a native result; a record is read back into the record it was given.
            /// </summary>
            public Value FromNative(object native, Value given)
            {
                if (UserType != null)
                {
                    // The given record is reused, so the caller's record object is updated in
                    // place.
                    var record = given.ToObject() as VRecord ?? new VRecord(UserType);
                    ReadRecord(record, (IntPtr)native);
                    return Value.From(record);
                }
                switch (Type)
                {
                    case ValueType.DATE: return Value.From(DateTime.FromOADate((double)native));
                    case ValueType.CURRENCY: return Value.FromCurrency((decimal)native);
                    case ValueType.STRING:
                    case ValueType.WSTRING:
                        // A returned text arrives as an IntPtr (ReturnClrType); ByRef text arrives
                        // as a StringBuilder and is read with ToString.
                        if (native is IntPtr pointer)
                        {
                            return Value.From(pointer == IntPtr.Zero ? string.Empty
                                : Type == ValueType.WSTRING ? Marshal.PtrToStringUni(pointer) : Marshal.PtrToStringAnsi(pointer));
                        }
                        return Value.From(native.ToString());
                    // Other numbers go through the general Value converter.
                    default: return Value.Converter.ToValue(native);
                }
            }

            // Records are laid out in element order, each element aligned to its own size (at most 8).
            private static int ElementSize(VElementDefinition element, out int alignment)
            {
                if (element.UserType != null)
                {
                    // A nested record is aligned to 8, and RecordSize has already rounded its size
                    // to 8.
                    alignment = 8;
                    return RecordSize(element.UserType);
                }
                // Fixed-length text lies inline: Length characters of 1 byte (STRING) or 2 bytes
                // (WSTRING).
                if ((element.Type == ValueType.STRING || element.Type == ValueType.WSTRING) && element.IsFixed)
                {
                    alignment = element.Type == ValueType.WSTRING ? 2 : 1;
                    return element.Length * alignment;
                }
                var type = ValueClrType(element.Type);
                // Text without a fixed length and DECIMAL have no inline layout and are rejected;
                // CURRENCY is kept.
                if (type == null || type == typeof(decimal) && element.Type == ValueType.DECIMAL)
                {
                    throw new ActionException(RuntimeErrors.INVALID_ARG, element.Name);
                }
                // BOOL takes 4 bytes and CURRENCY 8 bytes; the other types use Marshal.SizeOf, and
                // size equals alignment.
                alignment = type == typeof(bool) ? 4 : type == typeof(decimal) ? 8 : Marshal.SizeOf(type);
                return alignment;
            }

            private static int RecordSize(VRecordDefinition definition)
            {
                int offset = 0;
                foreach (var element in definition)
                {
                    int size = ElementSize(element, out int alignment);
                    // For UBYTE, SDWORD and SWORD: the byte sits at 0, the int is aligned to 4 and
                    // ends at 8, the short ends at 10, and the total rounds up to 16.
                    offset = Align(offset, alignment) + size;
                }
                return Align(offset, 8);
            }

            /// <summary>
            /// Rounds up to a multiple of alignment: Align(5, 4) is 8 and Align(8, 4) stays 8.
            /// </summary>
            private static int Align(int offset, int alignment) => (offset + alignment - 1) / alignment * alignment;

            private static void WriteRecord(VRecord record, IntPtr buffer)
            {
                int offset = 0;
                foreach (var element in record)
                {
                    var definition = element.Definition;
                    int size = ElementSize(definition, out int alignment);
                    // Each element is placed at its offset rounded up to its alignment, the same
                    // step RecordSize uses.
                    offset = Align(offset, alignment);
                    var at = buffer + offset;
                    var value = element.Value;
                    if (definition.UserType != null)
                    {
                        WriteRecord(value.ToObject() as VRecord ?? new VRecord(definition.UserType), at);
                    }
                    else if (definition.Type == ValueType.STRING || definition.Type == ValueType.WSTRING)
                    {
                        string text = value;
                        var bytes = new byte[size];
                        // STRING uses Encoding.Default and WSTRING uses UTF-16.
                        var encoding = definition.Type == ValueType.WSTRING ? Encoding.Unicode : Encoding.Default;
                        var encoded = encoding.GetBytes(text ?? string.Empty);
                        // Longer text is cut to the field size; shorter text is padded with zero
                        // bytes.
                        Array.Copy(encoded, bytes, Math.Min(encoded.Length, size));
                        Marshal.Copy(bytes, 0, at, size);
                    }
                    else
                    {
                        // DECIMAL needs no case here, as ElementSize has already rejected it.
                        switch (definition.Type)
                        {
                            case ValueType.UBYTE: Marshal.WriteByte(at, (byte)value); break;
                            case ValueType.BOOL: Marshal.WriteInt32(at, (bool)value ? 1 : 0); break;
                            case ValueType.SWORD: Marshal.WriteInt16(at, (short)value); break;
                            case ValueType.SDWORD: Marshal.WriteInt32(at, (int)value); break;
                            case ValueType.FLOAT: Marshal.StructureToPtr((float)value, at, false); break;
                            case ValueType.DOUBLE: Marshal.StructureToPtr((double)value, at, false); break;
                            case ValueType.DATE: Marshal.StructureToPtr(((DateTime)value).ToOADate(), at, false); break;
                            // CURRENCY is the 64-bit OLE currency integer, scaled by 10000, so 1.5
                            // is written as 15000.
                            case ValueType.CURRENCY: Marshal.WriteInt64(at, decimal.ToOACurrency((decimal)value)); break;
                        }
                    }
                    offset += size;
                }
            }

            private static void ReadRecord(VRecord record, IntPtr buffer)
            {
                int offset = 0;
                foreach (var element in record)
                {
                    var definition = element.Definition;
                    int size = ElementSize(definition, out int alignment);
                    offset = Align(offset, alignment);
                    var at = buffer + offset;
                    if (definition.UserType != null)
                    {
                        var inner = element.Value.ToObject() as VRecord ?? new VRecord(definition.UserType);
                        ReadRecord(inner, at);
                        // The element is assigned again so it holds the updated nested record.
                        element.Value = Value.From(inner);
                    }
                    else if (definition.Type == ValueType.STRING || definition.Type == ValueType.WSTRING)
                    {
                        var bytes = new byte[size];
                        Marshal.Copy(at, bytes, 0, size);
                        var encoding = definition.Type == ValueType.WSTRING ? Encoding.Unicode : Encoding.Default;
                        // Trailing NULs are trimmed, so an 8-byte field holding "abc" reads back
                        // as "abc".
                        element.Value = Value.From(encoding.GetString(bytes).TrimEnd('\0'));
                    }
                    else
                    {
                        switch (definition.Type)
                        {
                            // UBYTE and SWORD are widened to int and FLOAT to double when read
                            // back.
                            case ValueType.UBYTE: element.Value = Value.From((int)Marshal.ReadByte(at)); break;
                            case ValueType.BOOL: element.Value = Value.From(Marshal.ReadInt32(at) != 0); break;
                            case ValueType.SWORD: element.Value = Value.From((int)Marshal.ReadInt16(at)); break;
                            case ValueType.SDWORD: element.Value = Value.From(Marshal.ReadInt32(at)); break;
                            case ValueType.FLOAT: element.Value = Value.From((double)Marshal.PtrToStructure<float>(at)); break;
                            case ValueType.DOUBLE: element.Value = Value.From(Marshal.PtrToStructure<double>(at)); break;
                            case ValueType.DATE: element.Value = Value.From(DateTime.FromOADate(Marshal.PtrToStructure<double>(at))); break;
                            case ValueType.CURRENCY: element.Value = Value.FromCurrency(decimal.FromOACurrency(Marshal.ReadInt64(at))); break;
                        }
                    }
                    offset += size;
                }
            }
        }
    }
}
