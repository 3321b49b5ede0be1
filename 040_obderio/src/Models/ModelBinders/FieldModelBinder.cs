using System;
using System.Globalization;
using System.Web.Mvc;
using ixrinia.Fields;
using obderio.Web.Helpers;

namespace obderio.Models.ModelBinders
{
    /// <summary>
    /// Binds posted values onto the properties of a screen field (for "TopScreen._nlctl12.Text" the
    /// field's Text) and, for a grid, the edit boxes "Cells.row_column" onto its cells. A value the
    /// field refuses shows as an error of its model state; the field is not validated further, the
    /// host checks its input. Registered as the binder provider of every field type.
    /// </summary>
    public class FieldModelBinder : DefaultModelBinder, IModelBinderProvider
    {
        public IModelBinder GetBinder(Type modelType)
        {
            return typeof(IField).IsAssignableFrom(modelType) ? this : null;
        }

        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var model = base.BindModel(controllerContext, bindingContext);
            if (bindingContext.Model is IDataGridField grid && bindingContext.ValueProvider is IEnumerableValueProvider valueProvider)
            {
                foreach (var entry in valueProvider.GetKeysFromPrefix(CreateSubPropertyName(bindingContext.ModelName, "Cells")))
                {
                    var position = entry.Key.Split('_');
                    if (position.Length != 2 ||
                        !int.TryParse(position[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out var row) ||
                        !int.TryParse(position[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var column) ||
                        row < 0 || row >= grid.Rows.Count)
                    {
                        continue;
                    }

                    var cell = grid.Rows[row]?.FindCellByColumnIndex(column);
                    var value = valueProvider.GetValue(entry.Value)?.AttemptedValue;
                    if (cell != null && !cell.ReadOnly && value != null && value != cell.Text)
                    {
                        cell.Text = value;
                    }
                }
            }

            return model;
        }

        protected override void OnModelUpdated(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
        }
    }
}
