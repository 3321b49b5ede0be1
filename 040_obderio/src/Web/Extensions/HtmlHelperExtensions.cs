/*
 * Provides HtmlHelper extensions for MVC views. They render skin stylesheet and script tags for
 * the configured active skin, labels, a radio-button-group editor template, a validation summary
 * that is hidden when it has nothing to show, and an "active" class for navigation. Other methods
 * render partials under a chosen field prefix, look up model state by full field name, and render
 * HtmlTagViewModel trees recursively. NameForField and OptionGroupName share one rule: only the
 * part of the current HtmlFieldPrefix before its first dot is kept.
 */
using System;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Http;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using System.Web.Routing;
using System.Web.UI;
using ixrinia.Configuration;
using ixrinia.Fields;
using obderio.ViewModels;
using obderio.Web.Configuration;

namespace obderio.Web.Extensions
{
    public static class HtmlHelperExtensions
    {
        #region Skins

        /// <summary>
        /// Returns a link tag to ~\App_Themes\&lt;skin&gt;\css\skin.css when the file exists. If
        /// the file is missing, it writes a trace warning and returns empty markup, and with no
        /// active skin it returns empty markup without a warning.
        /// </summary>
        public static MvcHtmlString IncludeSkinCss(this HtmlHelper helper)
        {
            var skinName = ConfigurationProvider.Settings.ActiveSkin;
            if (!string.IsNullOrWhiteSpace(skinName))
            {
                var filename = Path.Combine(@"~\App_Themes", skinName, @"css\skin.css");
                var path = helper.ViewContext.HttpContext.Server.MapPath(filename);
                if (File.Exists(path))
                {
                    var urlHelper = new UrlHelper(helper.ViewContext.RequestContext);
                    var skinLink = new TagBuilder("link");
                    skinLink.Attributes.Add("rel", "Stylesheet");
                    skinLink.Attributes.Add("type", "text/css");
                    // UrlHelper.Content resolves the leading ~ to a URL rooted at the application.
                    skinLink.Attributes.Add("href", urlHelper.Content(filename));
                    return new MvcHtmlString(skinLink.ToString(TagRenderMode.SelfClosing));
                }
                helper.ViewContext.HttpContext.Trace.Warn("Obderio", String.Format("Skin resource '{0}' is missing.", filename));
            }
            return new MvcHtmlString(string.Empty);
        }

        /// <summary>
        /// Works like IncludeSkinCss for js\skin.js.
        /// </summary>
        public static MvcHtmlString IncludedSkinJs(this HtmlHelper helper)
        {
            var skinName = ConfigurationProvider.Settings.ActiveSkin;
            if (!string.IsNullOrWhiteSpace(skinName))
            {
                var filename = Path.Combine(@"~\App_Themes", skinName, @"js\skin.js");
                var path = helper.ViewContext.HttpContext.Server.MapPath(filename);
                if (File.Exists(path))
                {
                    var urlHelper = new UrlHelper(helper.ViewContext.RequestContext);
                    var skinLink = new TagBuilder("script");
                    skinLink.Attributes.Add("language", "javascript");
                    skinLink.Attributes.Add("type", "text/javascript");
                    skinLink.Attributes.Add("src", urlHelper.Content(filename));
                    // The script tag is rendered with an explicit end tag, because browsers do not
                    // accept a self-closing script element in HTML.
                    return new MvcHtmlString(skinLink.ToString(TagRenderMode.Normal));
                }
                helper.ViewContext.HttpContext.Trace.Warn("Obderio", String.Format("Skin resource '{0}' is missing.", filename));
            }
            return new MvcHtmlString(string.Empty);
        }

        #endregion

        #region Lables without For attribute

        /// <summary>
        /// Attributes come from an anonymous object through RouteValueDictionary, and SetInnerText
        /// HTML-encodes the text.
        /// </summary>
        public static MvcHtmlString Label(this HtmlHelper helper, string labelText, object htmlAttributes)
        {
            var innerHtmlText = new TagBuilder("label");
            var attrDict = new RouteValueDictionary(htmlAttributes);
            innerHtmlText.MergeAttributes(attrDict);
            innerHtmlText.SetInnerText(labelText);
            return new MvcHtmlString(innerHtmlText.ToString(TagRenderMode.Normal));
        }

        public static MvcHtmlString Label(this HtmlHelper helper, string htmlFieldName, string labelText, object htmlAttributes)
        {
            var metaData = ModelMetadata.FromStringExpression(htmlFieldName, helper.ViewData);
            // The text falls back from labelText to DisplayName, then PropertyName, then the last
            // name segment, e.g. "Address.City" gives "City". An empty labelText is not null, so
            // it ends the chain and produces no label.
            var labelTextValue = labelText ?? metaData.DisplayName ?? metaData.PropertyName ?? htmlFieldName.Split('.').Last();

            if (string.IsNullOrEmpty(labelTextValue))
            {
                return MvcHtmlString.Empty;
            }

            // The for attribute holds the full field name including the current prefix, sanitized
            // into an id. MergeAttributes below does not replace it, because it keeps existing
            // keys by default.
            var tagBuilder = new TagBuilder("label")
            {
                Attributes = { { "for", TagBuilder.CreateSanitizedId(helper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(htmlFieldName)) } }
            };

            var attrDict = new RouteValueDictionary(htmlAttributes);
            tagBuilder.MergeAttributes(attrDict);
            tagBuilder.SetInnerText(labelTextValue);
            return new MvcHtmlString(tagBuilder.ToString(TagRenderMode.Normal));
        }

        #endregion

        #region Radiobutton group

        public static MvcHtmlString RadioButtonGroupFor<TModelType, TValueType>
        (
            this HtmlHelper<TModelType> helper,
            System.Linq.Expressions.Expression<Func<TModelType, TValueType>> expression,
            SelectList selectList
        )
        {
            // Renders the editor template named RadioButtonGroup and passes the select list to it
            // as additional view data under SelectList.
            return EditorExtensions.EditorFor(helper, expression, "RadioButtonGroup", new { SelectList = selectList });
        }

        #endregion

        #region ValidationSummary extensions regarding Telerik Validator control

        public static MvcHtmlString FixedValidationSummary(this HtmlHelper htmlHelper)
        {
            return FixedValidationSummary(htmlHelper, false);
        }

        public static MvcHtmlString FixedValidationSummary(this HtmlHelper htmlHelper, bool excludePropertyErrors)
        {
            // The summary markup is returned only if it does not contain "display:none"; otherwise
            // null is returned, which a Razor view renders as nothing.
            var valSumm = htmlHelper.ValidationSummary(excludePropertyErrors);

            // show validation summary only if there are errors (no style display = none)
            if (valSumm != null && !(valSumm.ToString().Contains("display:none")))
            {
                return valSumm;
            }
            return null;
        }
        #endregion

        public static MvcHtmlString RenderActiveAction(this HtmlHelper htmlHelper, params string[] actionNames)
        {
            // The comparison with actionNames is case-sensitive, e.g. names Index and List with
            // route action Index give "active".
            string action = (string)htmlHelper.ViewContext.RouteData.Values["Action"];
            return new MvcHtmlString(actionNames.AsEnumerable().Contains(action) ? "active" : String.Empty);
        }

        #region Templating Ext

        /// <summary>
        /// Renders a partial whose model is the value of the expression, with inputs named under
        /// the combined prefix.
        /// </summary>
        public static MvcHtmlString PartialFor<TModel, TProperty>(
            this HtmlHelper<TModel> helper,
            string partialViewName,
            System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression,
            ViewDataDictionary viewDataDictionary = null)
        {
            var htmlFieldName = ExpressionHelper.GetExpressionText(expression);
            var model = ModelMetadata.FromLambdaExpression(expression, helper.ViewData).Model;

            var htmlFieldPrefix = helper.ViewData.TemplateInfo.HtmlFieldPrefix;
            // An outer prefix is joined with a dot, e.g. prefix "Order" and expression "Customer"
            // give "Order.Customer".
            htmlFieldName = string.IsNullOrEmpty(htmlFieldPrefix) ? htmlFieldName : htmlFieldPrefix + "." + htmlFieldName;

            var templateInfo = new TemplateInfo { HtmlFieldPrefix = htmlFieldName };

            var viewData = new ViewDataDictionary(helper.ViewData) { TemplateInfo = templateInfo };

            if (viewDataDictionary != null)
            {
                foreach (var item in viewDataDictionary)
                {
                    // ViewDataDictionary.Add throws on an existing key, so an entry with the same
                    // key is removed first and the caller's value overrides the copied one.
                    if (viewData.ContainsKey(item.Key))
                    {
                        viewData.Remove(item.Key);
                    }
                    viewData.Add(item);
                }
            }

            // The model is set on the view data explicitly as well as passed to Partial.
            viewData.Model = model;
            return helper.Partial(partialViewName, model, viewData);
        }

        /// <summary>
        /// Unlike the expression overload, name replaces the current prefix instead of being
        /// appended to it.
        /// </summary>
        public static MvcHtmlString PartialFor<TModel>(
            this HtmlHelper<TModel> helper,
            string partialViewName,
            object model,
            string name,
            ViewDataDictionary viewDataDictionary = null)
        {
            var viewData = helper.MergeDataDictionary(viewDataDictionary);
            viewData.TemplateInfo = new TemplateInfo { HtmlFieldPrefix = name };

            viewData.Model = model;
            return helper.Partial(partialViewName, model, viewData);
        }

        public static string NameForField(this HtmlHelper helper, IField field)
        {
            // Only the first prefix segment is kept, e.g. "Screen.Fields[3]" becomes "Screen" and
            // the result is "Screen.<control id>". A prefix whose first dot is at position 0 is
            // kept whole.
            string htmlFieldPrefix = helper.ViewData.TemplateInfo.HtmlFieldPrefix;
            int indexOfFirstDot = htmlFieldPrefix.IndexOf(".", StringComparison.Ordinal);
            if (indexOfFirstDot > 0)
            {
                htmlFieldPrefix = htmlFieldPrefix.Substring(0, indexOfFirstDot);
            }

            string browserControlID = Helpers.BrowserToServerIDConverter.BrowserControlID(field.ID);

            if (!string.IsNullOrEmpty(htmlFieldPrefix))
            {
                return htmlFieldPrefix + "." + browserControlID;
            }

            return browserControlID;
        }

        public static string IdForField(this HtmlHelper helper, IField field)
        {
            // Turns the name into an id by replacing dots with
            // HtmlHelper.IdAttributeDotReplacement.
            return NameForField(helper, field).Replace(".", HtmlHelper.IdAttributeDotReplacement);
        }

        public static MvcHtmlString PartialForField<TModel>(
            this HtmlHelper<TModel> helper,
            string partialViewName,
            IField field,
            ViewDataDictionary viewDataDictionary = null)
        {
            // The partial's model is the field itself, and its prefix is the field's name, so
            // names built inside it nest under that name.
            var name = helper.NameForField(field);
            var viewData = helper.MergeDataDictionary(viewDataDictionary);
            viewData.TemplateInfo = new TemplateInfo { HtmlFieldPrefix = name };

            return helper.Partial(partialViewName, field, viewData);
        }

        /// <summary>
        /// Returns a copy of the helper's view data with the given entries applied over it, and a
        /// null argument yields just the copy.
        /// </summary>
        public static ViewDataDictionary MergeDataDictionary<TModel>(this HtmlHelper<TModel> helper, ViewDataDictionary viewDataDictionary)
        {
            var viewData = new ViewDataDictionary(helper.ViewData);

            if (viewDataDictionary == null)
            {
                return viewData;
            }

            foreach (var item in viewDataDictionary)
            {
                if (viewData.ContainsKey(item.Key))
                {
                    viewData.Remove(item.Key);
                }
                viewData.Add(item);
            }
            return viewData;
        }

        #endregion

        #region Model state

        public static ModelState ModelState(this HtmlHelper helper, string modelName)
        {
            // The key includes the current HtmlFieldPrefix; null is returned when no state exists
            // for it.
            var name = helper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(modelName);

            ModelState modelState;
            if (!helper.ViewContext.ViewData.ModelState.TryGetValue(name, out modelState))
            {
                return null;
            }
            return modelState;
        }

        public static ModelState ModelStateFor<TModel, TProperty>(this HtmlHelper<TModel> helper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            var expressionText = ExpressionHelper.GetExpressionText(expression);
            var name = helper.ViewContext.ViewData.TemplateInfo.GetFullHtmlFieldName(expressionText);
            ModelState modelState;
            if (!helper.ViewContext.ViewData.ModelState.TryGetValue(name, out modelState))
            {
                return null;
            }
            return modelState;
        }

        public static string ModelErrorMessageFor<TModel, TProperty>(this HtmlHelper<TModel> helper, System.Linq.Expressions.Expression<Func<TModel, TProperty>> expression)
        {
            var modelState = helper.ModelStateFor(expression);
            if (modelState != null && modelState.Errors.Count > 0)
            {
                // Only the first error's message is returned, even when several are recorded.
                return modelState.Errors.First().ErrorMessage;
            }
            return null;
        }

        public static string OptionGroupName<TModel>(this HtmlHelper<TModel> helper, string groupName)
        {
            var htmlFieldPrefix = helper.ViewData.TemplateInfo.HtmlFieldPrefix;

            // Uses the same first-segment rule as NameForField, so option groups share the outer
            // prefix with the fields.
            int indexOfFirstDot = htmlFieldPrefix.IndexOf(".", StringComparison.Ordinal);
            if (indexOfFirstDot > 0)
            {
                htmlFieldPrefix = htmlFieldPrefix.Substring(0, indexOfFirstDot);
            }

            if (!string.IsNullOrEmpty(htmlFieldPrefix))
            {
                return htmlFieldPrefix + "." + groupName;
            }

            return groupName;
        }

        #endregion

        #region HtmlTagView

        /// <summary>
        /// Renders a HtmlTag on to the View. including the Children tags
        /// </summary>
        public static void WriteTag<TModel>(this HtmlHelper<TModel> helper, HtmlTagViewModel tag)
        {
            using (var htmlTextWriter = new Html32TextWriter(helper.ViewContext.Writer))
            {
                helper.WriteTag(tag, htmlTextWriter);
            }
        }

        /// <summary>
        /// Renders the innerhtml of a HtmlTag on the view. no starting or ending tags.
        /// </summary>
        public static void WriteTagInnerHtml<TModel>(this HtmlHelper<TModel> helper, HtmlTagViewModel tag)
        {
            using (var htmlTextWriter = new Html32TextWriter(helper.ViewContext.Writer))
            {
                helper.WriteTagInnerHtml(tag, htmlTextWriter);
            }
        }

        /// <summary>
        /// A tag of kind Unknown writes only its inner content and no element of its own.
        /// </summary>
        public static void WriteTag<TModel>(this HtmlHelper<TModel> helper, HtmlTagViewModel tag, Html32TextWriter htmlTextWriter)
        {
            if (tag.Tag == HtmlTextWriterTag.Unknown)
            {
                helper.WriteTagInnerHtml(tag, htmlTextWriter);
                return;
            }
            else
            {
                foreach (string key in tag.Attributes.Keys)
                {
                    if (key == "id")
                    {
                        // id and name are passed through helper.Id and helper.Name so that they
                        // carry the current field prefix; other attributes are written as given.
                        htmlTextWriter.AddAttribute(key, helper.Id(tag.Attributes[key]).ToString());
                    }
                    else if (key == "name")
                    {
                        htmlTextWriter.AddAttribute(key, helper.Name(tag.Attributes[key]).ToString());
                    }
                    else
                    {
                        htmlTextWriter.AddAttribute(key, tag.Attributes[key]);
                    }

                }
            }
            // Attributes added before RenderBeginTag are attached to this begin tag by the writer.
            htmlTextWriter.RenderBeginTag(tag.Tag);

            helper.WriteTagInnerHtml(tag, htmlTextWriter);

            htmlTextWriter.RenderEndTag();
        }

        private static void WriteTagInnerHtml<TModel>(this HtmlHelper<TModel> helper, HtmlTagViewModel tag, Html32TextWriter htmlTextWriter)
        {
            var text = tag.HtmlText;
            // When a tag has children, its HtmlText is not written at all. A child of kind Unknown
            // contributes only its own inner content, and the recursion goes as deep as the tree
            // does.
            if (tag.Children != null && tag.Children.Count > 0)
            {
                tag.Children.ForEach(childTag =>
                {
                    if (childTag.Tag == HtmlTextWriterTag.Unknown)
                    {
                        helper.WriteTagInnerHtml(childTag, htmlTextWriter);
                        return;
                    }
                    helper.WriteTag(childTag, htmlTextWriter);
                });
                return;
            }
            if (text != null)
                htmlTextWriter.Write(text);
        }

        #endregion

    }
}
