/*
 * Wraps one expression-builder entry, which may be a Constant, Function, MethodMetaInfo,
 * PropertyMetaInfo or Operator. From it, the class derives the label shown in lists, the text
 * inserted into an expression, and an icon. Each property tests the wrapped object's type in turn
 * on every access. An object of any other type yields a null label, insert text and icon.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using ixrinia.Objects;
using ixrinia.Runtime;
using ixrinia.Utilities.UI;

namespace ixrinia.RuntimeClient {
    /// <summary>
    /// An item (Text, Image) in the expression builder
    /// </summary>
    public class ExpressionBuilderItem {
        private readonly object m_Item;

        public ExpressionBuilderItem(object item) {
            m_Item = item;
        }

        /// <summary>
        /// Constants, functions and methods show their Name, properties their DisplayName, and
        /// operators their Text.
        /// </summary>
        public string Text {
            get {
                if (m_Item is Constant constant) {
                    return constant.Name;
                }
                if (m_Item is Function function) {
                    return function.Name;
                }
                if (m_Item is MethodMetaInfo method) {
                    return method.Name;
                }
                if (m_Item is PropertyMetaInfo propertyMeta) {
                    return propertyMeta.DisplayName;
                }
                if (m_Item is Operator op) {
                    return op.Text;
                }
                return null;
            }
        }

        public string InsertText {
            get {
                // A function becomes Name(...) with its parameters separated by ", " and "[opt]"
                // before optional ones. For example, a function Left with parameter Text and
                // optional Length gives "Left(Text, [opt]Length)".
                if (m_Item is Function function) {
                    StringBuilder insert = new StringBuilder(function.Name);
                    // Despite its name, this flag stays false until the first parameter is
                    // written, so the separator only appears between parameters.
                    bool first = false;
                    insert.Append("(");
                    foreach (Parameter parameter in function.Parameters) {
                        // An unnamed parameter ends the list, so it and every parameter after it
                        // are left out.
                        if (String.IsNullOrEmpty(parameter.Name)) {
                            break;
                        }

                        if (first) {
                            insert.Append(", ");
                        } else {
                            first = true;
                        }

                        if (parameter.IsOptional) {
                            insert.Append("[opt]");
                        }
                        insert.Append(parameter.Name);
                    }
                    insert.Append(")");
                    return insert.ToString();
                }
                if (m_Item is MethodMetaInfo method) {
                    // Methods and properties start with a dot. For example, a method Trim with no
                    // parameters gives ".Trim()". Method parameters are all listed, with no stop
                    // at an empty name.
                    StringBuilder insert = new StringBuilder("." + method.Name);
                    bool first = false;
                    insert.Append("(");
                    foreach (ParameterInfo parameter in method.Parameters) {
                        if (first) {
                            insert.Append(", ");
                        } else {
                            first = true;
                        }

                        if (parameter.IsOptional) {
                            insert.Append("[opt]");
                        }
                        insert.Append(parameter.Name);
                    }
                    insert.Append(")");
                    return insert.ToString();
                }
                if (m_Item is PropertyMetaInfo property) {
                    return "." + property.Name;
                }
                // Constants and operators insert their label unchanged.
                return Text;
            }
        }

        public System.Windows.Media.ImageSource Image {
            get {
                string imageName = null;
                Type type = m_Item.GetType();

                // Compares exact runtime types, so subclasses of these types get no icon, and
                // operators never get one.
                if (type == typeof(Constant)) {
                    imageName = "{lookConstantImage}";
                } else if (type == typeof(Function)) {
                    imageName = "{lookFunctionImage}";
                } else if (type == typeof(MethodMetaInfo)) {
                    imageName = "{lookMethodImage}";
                } else if (type == typeof(PropertyMetaInfo)) {
                    // Read-only properties get a different image from writable ones.
                    imageName = ((PropertyMetaInfo)m_Item).IsReadOnly ? "{lookPropertyReadOnlyImage}" : "{lookPropertyImage}";
                }

                if (imageName != null) {
                    return ResourceHelper.LoadImage(imageName);
                }
                return null;
            }
        }
    }
}
