using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace obderio.Web.Helpers
{
    /// <summary>
    /// A value provider that can also list the keys below a prefix (MVC 3 has no such provider):
    /// for the prefix "TopScreen" and the posted key "TopScreen._nlctl12.Text" it gives
    /// "_nlctl12" → "TopScreen._nlctl12".
    /// </summary>
    public interface IEnumerableValueProvider : IValueProvider
    {
        IDictionary<string, string> GetKeysFromPrefix(string prefix);
    }

    /// <summary>
    /// Wraps the controller's value providers and lists the keys of the posted form and the query
    /// string.
    /// </summary>
    public class EnumerableValueProvider : IEnumerableValueProvider
    {
        private readonly IValueProvider m_ValueProvider;
        private readonly string[] m_Keys;

        public EnumerableValueProvider(IValueProvider valueProvider, IEnumerable<string> keys)
        {
            m_ValueProvider = valueProvider;
            m_Keys = keys.Where(key => !string.IsNullOrEmpty(key)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        }

        public bool ContainsPrefix(string prefix)
        {
            return m_ValueProvider.ContainsPrefix(prefix);
        }

        public ValueProviderResult GetValue(string key)
        {
            return m_ValueProvider.GetValue(key);
        }

        public IDictionary<string, string> GetKeysFromPrefix(string prefix)
        {
            var result = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var key in m_Keys)
            {
                string rest;
                if (string.IsNullOrEmpty(prefix))
                {
                    rest = key;
                }
                else if (key.StartsWith(prefix + ".", StringComparison.OrdinalIgnoreCase))
                {
                    rest = key.Substring(prefix.Length + 1);
                }
                else
                {
                    continue;
                }

                var dot = rest.IndexOf('.');
                var child = dot < 0 ? rest : rest.Substring(0, dot);
                if (child.Length > 0 && !result.ContainsKey(child))
                {
                    result.Add(child, string.IsNullOrEmpty(prefix) ? child : prefix + "." + child);
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Gives every controller an <see cref="EnumerableValueProvider"/> before its action's
    /// parameters are bound (registered as a global filter).
    /// </summary>
    public sealed class EnumerableValueProviderAttribute : FilterAttribute, IAuthorizationFilter
    {
        public void OnAuthorization(AuthorizationContext filterContext)
        {
            var controller = filterContext.Controller;
            if (controller.ValueProvider is IEnumerableValueProvider)
            {
                return;
            }

            HttpRequestBase request = filterContext.HttpContext.Request;
            var keys = request.Form.AllKeys.Concat(request.QueryString.AllKeys);
            controller.ValueProvider = new EnumerableValueProvider(controller.ValueProvider, keys);
        }
    }
}
