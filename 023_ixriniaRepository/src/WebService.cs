/*
 * Models a web-service call definition: a name, script, function and return type, a
 * parameter-order flag, and an ordered list of named, typed arguments. It has two XML forms. The
 * storage form is a webcall element with attributes and an args list; ToXmlString writes it,
 * LoadXml reads it, and Serialize and InternalDeserialize carry it as null-terminated UTF-16
 * bytes. The export form is a WebService element with child elements and an Arguments list;
 * ToXElement writes it and the XElement constructor reads it. Argument order can be changed
 * through index-checked methods that return false instead of throwing, and InnerValidate records
 * name and duplicate-argument errors.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using ixrinia.Resources;
using ixrinia.Repository.Interfaces;
using ixrinia.Utilities;

namespace ixrinia.Repository
{
	public class WebService : DbItem, ICopyable, IWebService, IEquatable<WebService>
    {
        /// <summary>
        /// Plain mutable name/type pair; Equals compares it and CopyFrom copies it field by field.
        /// </summary>
        public class Argument : IArgument
        {
            public Argument(string name, string type)
            {
                Name = name;
                Type = type;
            }

            public string Name
            {
                get; set; }

            public string Type
            {
                get; set; }
        }

        /// <summary>
        /// Fixed, read-only list of nine return type names; ReturnType itself is not checked
        /// against it in this class.
        /// </summary>
        public static ReadOnlyCollection<string> ValidReturnTypes { get; } = new ReadOnlyCollection<string>
                    (new[] {"Boolean", "Byte", "Char", "Double", "Integer", "Long", "Single", "String", "WString"});

        public WebService()
        {
			
        }

        public WebService(DbTable table)
            : base(table)
        {

        }

		/// <summary>
		/// Reads the export form. Missing attributes or elements become empty strings.
		/// ReverseParameterOrder changes only when its text parses with bool.TryParse, which
		/// ignores case; otherwise it stays false.
		/// </summary>
		public WebService(XElement element)
		{
			if (element.Name != "WebService")
			{
				throw new XmlException("Expecting <WebService> XML element");
			}

			m_Name = element.Attribute("name")?.Value ?? string.Empty;
			m_Script = element.Element("Script")?.Value ?? string.Empty;
			m_Function = element.Element("Function")?.Value ?? string.Empty;
			m_ReturnType = element.Element("Returns")?.Value ?? string.Empty;
			if (bool.TryParse(element.Element("ReverseParameterOrder")?.Value ?? string.Empty, out var boolVal))
			{
				m_ReverseParameterOrder = boolVal;
			}

			var arguments = element.Element("Arguments");
			if (arguments != null)
			{
				// Descendants finds Argument elements at any depth under Arguments; duplicate
				// names are not checked here and are left to InnerValidate.
				foreach (var arg in arguments.Descendants("Argument"))
				{
					AddArgument(arg.Attribute("name")?.Value ?? string.Empty, arg.Attribute("type")?.Value ?? string.Empty);
				}
			}
		}

		protected List<Argument> m_Arguments = new List<Argument>();

        private string m_Name = "";
		private string m_Script = "";
		private string m_Function = "";
		/// <summary>
		/// Unlike the other strings this starts as null, so a new WebService has no ReturnType
		/// until one is set or loaded.
		/// </summary>
		private string m_ReturnType;
		private bool m_ReverseParameterOrder;

        private ReadOnlyCollection<Argument> m_ReadOnlyArguments;

        public event EventHandler<NameValidationArgs> NameValidation;

        public virtual string Name
        {
            get
            {
                return m_Name;
            }

            set
            {
                m_Name = value;
            }
        }

        public virtual string Script
        {
            get
            {
                return m_Script;
            }

            set
            {
                m_Script = value;
            }
        }

        public virtual string Function
        {
            get
            {
                return m_Function;
            }

            set
            {
                m_Function = value;
            }
        }

        public virtual string ReturnType
        {
            get { return m_ReturnType; }
            set
            {
                m_ReturnType = value;
			}
        }

        public virtual bool ReverseParameterOrder
        {
            get { return m_ReverseParameterOrder; }
            set
            {
                m_ReverseParameterOrder = value;
            }
        }

        public ReadOnlyCollection<Argument> Arguments 
        {
            get
            {
                // Built on first use and then reused; AsReadOnly wraps the live list rather than
                // copying it, so every later change to m_Arguments shows through this collection.
                return m_ReadOnlyArguments ?? (m_ReadOnlyArguments = m_Arguments.AsReadOnly());
			}
        }

        IEnumerable<IArgument> IWebService.Arguments
        {
            get { return Arguments;}
        }
        public virtual string Type
        {
            get { return "WebService"; }
        }

        /// <summary>
        /// Picks the first unused name of the form ParameterN, counting from 1, and gives the new
        /// argument the type Boolean. For example, with Parameter1 and Parameter3 present, the loop
        /// stops at i = 2 and adds Parameter2.
        /// </summary>
        public void AddArgument()
        {
            var i = 1;
            string argName;

			while (true)
            {
                argName = string.Format("Parameter{0}", i);

                if (FindArgument(argName) == null)
                    break;

				i++;
            }
            var argument = new Argument(argName, "Boolean");
            m_Arguments.Add(argument);
        }

        /// <summary>
        /// Appends without checking for a duplicate name or a known type.
        /// </summary>
        public void AddArgument(string parameterName, string parameterType)
        {
            var argument = new Argument(parameterName, parameterType);
            m_Arguments.Add(argument);
        }

        public bool RemoveArgument(int index)
        {
            if (index < 0 || index >= m_Arguments.Count)
                return false;

            m_Arguments.RemoveAt(index);
            return true;
        }

        public bool SwapTwoArguments(int index1, int index2)
        {
            if (index1 < 0 || index1 >= m_Arguments.Count)
                return false;

            if (index2 < 0 || index2 >= m_Arguments.Count)
                return false;

            // Swapping an index with itself counts as a failure and returns false.
            if (index1 == index2)
                return false;

            Argument temp = m_Arguments[index1];
            m_Arguments[index1] = m_Arguments[index2];
            m_Arguments[index2] = temp;

            return true;
        }

        public bool MoveArgumentToFirst(int index)
        {
            if (index < 0 || index >= m_Arguments.Count)
                return false;

            Argument toMove = m_Arguments[index];
            m_Arguments.RemoveAt(index);

            m_Arguments.Insert(0, toMove);

            return true;
        }

        public bool MoveArgumentToLast(int index)
        {
            if (index < 0 || index >= m_Arguments.Count)
                return false;

            Argument toMove = m_Arguments[index];
            m_Arguments.RemoveAt(index);

            // After RemoveAt the count has dropped by one, so inserting at Count appends. For
            // example, with five arguments, moving index 1 leaves four, and the moved argument is
            // inserted at index 4.
            m_Arguments.Insert(m_Arguments.Count, toMove);

            return true;
        }

        private Argument FindArgument(string argName)
        {
            // The name match is exact and case-sensitive; the first match is returned, or null if
            // there is none.
            return m_Arguments.Where(arg => arg.Name == argName).FirstOrDefault();
        }

        /// <summary>
        /// Parses the storage form. The webcall root and its name attribute are required. The
        /// script, function, return and reverseparameterorder attributes are optional, and an
        /// absent one leaves the current property value unchanged.
        /// </summary>
        private void LoadXml(string xml)
        {
            if (string.IsNullOrEmpty(xml))
            {
                throw new NewlookRuntimeException();
			}

			XDocument xmlDocument;
            using (var stringReader = new System.IO.StringReader(xml))
            {
                var reader = XmlReader.Create(stringReader);
                xmlDocument = XDocument.Load(reader);

                reader.Close();
            }

            var xmlWebCallElement = xmlDocument.Element("webcall");
            if (xmlWebCallElement == null)
            {
                throw new NewlookRuntimeException();
			}

            if (xmlWebCallElement.Attribute("name") != null)
            {
                Name = (string)xmlWebCallElement.Attribute("name");
			}
            else
            {
                throw new NewlookRuntimeException();
            }

            if (xmlWebCallElement.Attribute("script") != null)
            {
                Script = (string)xmlWebCallElement.Attribute("script");
            }

            if (xmlWebCallElement.Attribute("function") != null)
            {
                Function = (string)xmlWebCallElement.Attribute("function");
            }

            if (xmlWebCallElement.Attribute("return") != null)
            {
                ReturnType = (string)xmlWebCallElement.Attribute("return");
            }

            if (xmlWebCallElement.Attribute("reverseparameterorder") != null)
            {
                // Any value other than the exact text "false" sets true, so "False" or "0" both
                // give true. The XElement constructor reads this flag with bool.TryParse instead.
                ReverseParameterOrder = ((string)xmlWebCallElement.Attribute("reverseparameterorder")) == "false" ? false : true;
            }

            // Arguments are cleared before the args element is checked, so a webcall with no args
            // element leaves the list empty.
            m_Arguments.Clear();
            var xmlArgsElement = xmlWebCallElement.Element("args");
            if (xmlArgsElement == null)
                return;

            // Get the list of arguments on xml
            foreach (var element in xmlArgsElement.Elements())
            {
                // Every child of args must be an arg element with both name and type; anything
                // else throws, leaving in place the arguments already read.
                if (element.Name!="arg" || element.Attribute("name") == null || element.Attribute("type") == null)
                {
                    throw new NewlookRuntimeException();
                }

                AddArgument((string)element.Attribute("name"), (string)element.Attribute("type"));
            }
        }

        private string ToXmlString()
        {
            // SetAttributeValue skips a null value, so a null ReturnType is written with no return
            // attribute, and LoadXml then leaves ReturnType unchanged.
            XElement xmlWebCallElement = new XElement("webcall");
            xmlWebCallElement.SetAttributeValue("name", Name);
            xmlWebCallElement.SetAttributeValue("script", Script);
            xmlWebCallElement.SetAttributeValue("function", Function);
            xmlWebCallElement.SetAttributeValue("return", ReturnType);
            // Written as lowercase true or false, which matches the exact "false" test in LoadXml.
            xmlWebCallElement.SetAttributeValue("reverseparameterorder", ReverseParameterOrder ? "true" : "false");

            var xmlArgsElement = new XElement("args");
            foreach (var arg in m_Arguments)
            {
                var xmlArguemntElement = new XElement("arg");
                xmlArguemntElement.SetAttributeValue("name", arg.Name);
                xmlArguemntElement.SetAttributeValue("type", arg.Type);
                xmlArgsElement.Add(xmlArguemntElement);
            }

            // The args element is always written, even when empty, so LoadXml reads back an empty
            // list rather than keeping the old one.
            xmlWebCallElement.Add(xmlArgsElement);

            return xmlWebCallElement.ToString();
        }

        /// <summary>
        /// Decodes the bytes as UTF-16 and trims null characters from both ends, which removes the
        /// terminator that Serialize appends.
        /// </summary>
        protected override void InternalDeserialize(byte[] bytes)
        {
            Deserializing = true;

            string xmlWebCall = System.Text.Encoding.Unicode.GetString(bytes);

            // Load from the xml string
            LoadXml(xmlWebCall.Trim('\0'));

            Deserializing = false;
        }

        public override byte[] Serialize()
        {

            string xmlWebCall = ToXmlString();

            // Save as UTF-16
            return System.Text.Encoding.Unicode.GetBytes(xmlWebCall + "\0");
        }

		/// <summary>
		/// Two distinct objects are unequal if either is deleted, even with identical content. The
		/// same reference is equal even when deleted, because that check comes first.
		/// </summary>
		public bool Equals(WebService other)
		{
			if (null == other)
				return false;

			if (ReferenceEquals(this, other))
				return true;

			if (IsDeleted || other.IsDeleted)
				return false;

			if(Name != other.Name ||
			  Script != other.Script ||
			  Function != other.Function || 
			  ReturnType != other.ReturnType ||
			  ReverseParameterOrder != other.ReverseParameterOrder ||
			  m_Arguments.Count != other.m_Arguments.Count)
			{
				return false;
			}

			// Arguments are compared by name and type in order, so the same arguments in a
			// different order are unequal.
			if (!m_Arguments.Select(arg => new { arg.Name, arg.Type }).SequenceEqual(other.m_Arguments.Select(arg => new { arg.Name, arg.Type })))
			{
				return false;
			}

			return true;
		}

		public XElement ToXElement()
		{
			// ReverseParameterOrder is written as the bool's text, which the XElement constructor
			// parses back with bool.TryParse.
			XElement element = new XElement("WebService", new object[]
					{
					new XAttribute("name", Name),
					new XElement("Script", Script),
					new XElement("Function", Function),
					new XElement("Returns", ReturnType),
					new XElement("ReverseParameterOrder", ReverseParameterOrder)
					});

			var argsElement = new XElement("Arguments");
			foreach (var arg in m_Arguments)
			{
				argsElement.Add(new XElement("Argument", new object[]
						{
								new XAttribute("name", arg.Name),
								new XAttribute("type", arg.Type )
						}));
			}

			// Arguments is omitted when there are none; the XElement constructor treats a missing
			// Arguments element as no arguments.
			if (argsElement.HasElements)
				element.Add(argsElement);

			return element;
		}

        void ICopyable.CopyFrom(ICopyable item)
        {
            // Casts with as, so the values come only from another WebService.
            CopyFrom(item as WebService);
        }

        public void CopyFrom(WebService item)
        {
            Name = item.Name;
            Script = item.Script;
            Function = item.Function;
            ReturnType = item.ReturnType;
			ReverseParameterOrder = item.ReverseParameterOrder;

            // New Argument objects are created, so the two services do not share mutable argument
            // instances.
            m_Arguments.Clear();
            foreach(var arg in item.m_Arguments)
            {
                var newArg = new Argument(arg.Name, arg.Type);
                m_Arguments.Add(newArg);
            }
        }

        protected override void InnerValidate()
        {
            base.InnerValidate();

            // A later check can overwrite the same Errors["Name"] entry, so the last failing check
            // decides the message.
            if (string.IsNullOrEmpty(Name))
            {
                Errors["Name"] = UIStrings.NameIsMandatory;
            }

            if (!ixrinia.Utilities.Validate.IsValidName(Name))
            {
                Errors["Name"] = UIStrings.NameIsinvalidOrAlreadyUsed;
            }
			else if (NameValidation != null)
			{
				var arg = new NameValidationArgs(Name);
				NameValidation?.Invoke(this, arg);

				if (!arg.Accepted)
				{
					Errors["Name"] = UIStrings.NameIsinvalidOrAlreadyUsed;
				}
			}

            //Duplicate arguments
            for (int i = 0; i < m_Arguments.Count; i++)
            {
                // Compares every ordered pair of names case-sensitively; when several names
                // repeat, the message names the last repeated one found.
                for (int j = 0; j < (m_Arguments.Count) ; j++)
                {
                   if (i!=j && m_Arguments[i].Name == m_Arguments[j].Name)
                   {
                        Errors["Arguments"] = (m_Arguments[i].Name) + " is not a unique argument name.";
                   }
                }
            }
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
