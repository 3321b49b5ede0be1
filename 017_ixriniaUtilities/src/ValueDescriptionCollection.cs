using System.Collections.ObjectModel;

namespace ixrinia.Utilities
{
    /// <summary>
    /// A collection that has Value Description items in it.
    /// </summary>
    public class ValueDescriptionCollection : ObservableCollection<ValueDescription>
    {
        /// <summary>
        /// Initializes a new instance of the ValueDescriptionCollection class.
        /// </summary>
        public ValueDescriptionCollection()
        {
        }

        /// <summary>
        /// Initializes a new instance of the ValueDescriptionCollection class.
        /// </summary>
        /// <param name="list">string to add to collection</param>
        public ValueDescriptionCollection(string list)
        {
            AddList(list);
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            var str = new System.Text.StringBuilder();
            foreach (ValueDescription vd in this)
            {
                if (str.Length > 0)
                {
                    str.Append(";");
                }

                // A value or description holding a quote, '=', '|', ';' or ',' is wrapped so that
                // AddList can read it back.
                var quotable = new char[] { '\"', '=', '|', ';', ',' };
                var val = vd.Value;
                var desc = vd.Description;
                if (val.IndexOfAny(quotable) >= 0)
                {
                    val = val.AddQuotes();
                }

                if (desc.IndexOfAny(quotable) >= 0)
                {
                    desc = desc.AddQuotes();
                }

                str.Append(val);
                // An empty description writes the value alone, with no '=' sign.
                if (desc.Length > 0)
                {
                    str.Append("=");
                    str.Append(desc);
                }
            }

            return str.ToString();
        }

        /// <summary>
        /// Adds the list.
        /// </summary>
        /// <param name="list">The list.</param>
        public void AddList(string list)
        {
            // Items may be split by ';', '|' or ','. A value also stops at '=', but a description
            // does not, so "a=b=c" gives value "a" and description "b=c".
            char[] sepdelim = new char[] { ';', '|', ',' };
            char[] sepstop = new char[] { '=', ';', '|', ',' };
            int iter = 0;
            while (true)
            {
                var val = string.Empty;
                var desc = string.Empty;
                // An empty list adds nothing. A trailing separator also adds nothing, since the
                // loop ends before the next item.
                if (iter >= list.Length)
                {
                    break;
                }

                if (list[iter] == '\"')
                {
                    val = list.ParseQuotes(iter, out iter);
                }
                else
                {
                    val = list.ParseUntil(iter, out iter, sepstop);
                }

                if (iter < list.Length && list[iter] == '=')
                {
                    iter++;
                    if (iter < list.Length)
                    {
                        if (list[iter] == '\"')
                        {
                            desc = list.ParseQuotes(iter, out iter);
                        }
                        else
                        {
                            desc = list.ParseUntil(iter, out iter, sepdelim);
                        }
                    }
                }

                // Only one separator is consumed, so ";;" gives an item with an empty value.
                if (iter < list.Length)
                {
                    if (list[iter] == ';' || list[iter] == '|' || list[iter] == ',')
                    {
                        iter++;
                    }
                }

                Add(new ValueDescription(val, desc));
            }
        }
    }
}
