/*
 * A runnable that holds script source text and a language name and carries them through the base
 * runnable's binary property load and save, XML conversion, copying and cloning. Each override
 * first lets the base class handle the shared state and then deals with the two script fields.
 * IsScriptData reads only the flags from raw bytes and reports whether the SCRIPT flag is set.
 */
using ixrinia.Objects;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;
using System;
using System.IO;
using System.Xml.Linq;

namespace ixrinia.Runtime
{
    public class Script : Runnable, IScript
    {
        #region Runnable implementation

        public string Source { get; set; }
        public string ScriptLanguage { get; set; }

        #endregion

        #region Constructors

        public Script(string name, string source, string language)
        {
            Source = source;
            ScriptLanguage = language;
            Name = name;
            // Newly built scripts are marked both as a script and as HIDESMARTCLIENT.
            Flags = RunnableFlags.SCRIPT | RunnableFlags.HIDESMARTCLIENT;
        }

        #endregion

        #region Runnable overrides

        protected override void Load(string name, RunnableFlags flags, RunnableReader.PropertyMap propBag)
        {
            base.Load(name, flags, propBag);
            // Default language, kept when the property bag has no SCRIPTLANG entry.
            ScriptLanguage = "VBScript";
            if (propBag.TryGetValue(RunnablePropertyCodes.SCRIPTCODE, out var tuple))
            {
                // Throws an ArgumentException carrying the property name if the stored value is
                // null or is neither a string nor a pointer.
                Source = VerifyTextPointer(tuple, "ScriptCode");
            }
            if (propBag.TryGetValue(RunnablePropertyCodes.SCRIPTLANG, out tuple))
            {
                ScriptLanguage = VerifyTextPointer(tuple, "Language");
            }
        }

        public override void Copy(IRunnable runnable)
        {
            if (runnable is Script script)
            {
                Source = script.Source;
                ScriptLanguage = script.ScriptLanguage;
                // The base copy runs only after the script fields are assigned. A runnable that is
                // not a Script is rejected and nothing is copied.
                base.Copy(runnable);
            }
            else
            {
                throw new ArgumentException("Incompatible type '" + runnable.GetType().FullName + "'.");
            }
        }

        protected override void SaveProps(PropertyWriter propertyWriter)
        {
            base.SaveProps(propertyWriter);
            // Written after the base properties, under the same codes that Load reads back.
            propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.SCRIPTCODE, 4, new Value(Source));
            propertyWriter.WriteOldFormatValue((short)RunnablePropertyCodes.SCRIPTLANG, 4, new Value(ScriptLanguage));
        }

        public override object Clone()
        {
            // Flags is set after construction, so it replaces the constructor's default flags with
            // the source's flags.
            return new Script(Name, Source, ScriptLanguage) { Flags = Flags };
        }

        public override XElement ToXElement()
        {
            var element = base.ToXElement();
            // This override adds only Language. Source is not written here.
            element.Add(new XElement("Language", ScriptLanguage));
            return element;
        }

        public override void FromXElement(XElement element)
        {
            base.FromXElement(element);
            // A missing Language element gives an empty string, not the VBScript default that the
            // binary Load uses.
            ScriptLanguage = element.Element("Language")?.Value ?? string.Empty;
        }

        #endregion

        #region Private methods

        private string VerifyTextPointer(CodeTypeValueTuple tuple, string argName)
        {
            if (tuple.Value.IsNull || (!tuple.Value.IsString && !tuple.Value.IsPointer))
            {
                throw new ArgumentException(argName);
            }
            return (string)tuple.Value;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Determines if a byte array contains the data of a valid script program
        /// </summary>
        public static bool IsScriptData(byte[] bytes)
        {
            if (bytes == null)
            {
                return false;
            }
            try
            {
                using (var stream = new MemoryStream(bytes))
                {
                    // Only the flags are read. A short or malformed buffer throws while reading,
                    // and the catch below turns that into false.
                    var flags = RunnableReader.ReadFlags(new BufferReader(stream));
                    // Bitmask test, so the result is true however many other flags are also set.
                    return (flags & RunnableFlags.SCRIPT) == RunnableFlags.SCRIPT;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion
    }
}
