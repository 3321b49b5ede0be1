/*
 * Class and property attributes that describe a control type: its type code with registration and
 * layout flags, container status, designer and editor type names, parent type and sizing mode.
 * Each keeps its constructor arguments in get-only properties. The type names stay plain strings,
 * so nothing here checks that they name a real type.
 */
using System;
using System.ComponentModel.Design;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ControlTypeAttribute : Attribute
   {
      /// <summary>
      /// The defaults make [ControlType(code)] registered, with ExposeWrapProperty and Dynamic
      /// false. HaveChildren is never set here, so it reads false.
      /// </summary>
      public ControlTypeAttribute(ControlType typeCode, bool register = true, bool exposeWrapProperty = false, bool dynamic = false)
      {
         this.TypeCode = typeCode;
         this.ShouldRegister = register;
         this.ExposeWrapProperty = exposeWrapProperty;
         this.Dynamic = dynamic;
      }

      /// <summary>
      /// The form ixrinia.ApplicationContext's container controls use (the type code given as an
      /// object).
      /// </summary>
      public ControlTypeAttribute(object typeCode, bool register = true, bool haveChildren = false)
         : this((ControlType)typeCode, register)
      {
         // Chains with register only, so ExposeWrapProperty and Dynamic are false. The cast
         // unboxes the object, so a null throws NullReferenceException and a boxed value of an
         // unrelated type throws InvalidCastException when reflection builds the attribute.
         this.HaveChildren = haveChildren;
      }

      /// <summary>
      /// The control shows a Wrap property.
      /// </summary>
      public bool ExposeWrapProperty { get; }

      /// <summary>
      /// The control's children are added at run time.
      /// </summary>
      public bool Dynamic { get; }

      /// <summary>
      /// The control holds child controls of its own.
      /// </summary>
      public bool HaveChildren { get; }

      public ControlType TypeCode
      {
         get;
      }

      public bool ShouldRegister
      {
         get;
      }
   }


   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ControlContainerAttribute : Attribute
   {
      private bool m_IsContainer;

      /// <summary>
      /// The flag is required. Because AllowMultiple is false and Inherited is true, a subclass
      /// marked [ControlContainer(false)] hides its base's true from inherited lookups.
      /// </summary>
      public ControlContainerAttribute(bool isContainer)
      {
         m_IsContainer = isContainer;
      }

      public bool IsContainer
      {
         get { return m_IsContainer; }
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ControlDesignerAttribute : Attribute
   {
      private string m_TypeName;

      public ControlDesignerAttribute(string typeName)
      {
         m_TypeName = typeName;
      }

      public string TypeName
      {
         get { return m_TypeName; }
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ControlParentTypeAttribute : Attribute
   {
      private ControlType m_ParentType;

      /// <summary>
      /// Stores one ControlType, and nothing ties it to the class's own ControlTypeAttribute.
      /// </summary>
      public ControlParentTypeAttribute(ControlType parentType)
      {
         m_ParentType = parentType;
      }

      public ControlType ParentType
      {
         get { return m_ParentType; }
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ControlSizingAttribute : Attribute
   {
      private ControlSizingMode m_Mode = ControlSizingMode.MoveAndSize;

      public ControlSizingAttribute(ControlSizingMode mode)
      {
         m_Mode = mode;
      }

      public ControlSizingMode Mode
      {
         get { return m_Mode; }
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class PropertyEditorAttribute : Attribute
   {
      private string m_TypeName;

      public PropertyEditorAttribute(string typeName)
      {
         m_TypeName = typeName;
      }

      public string TypeName
      {
         get { return m_TypeName; }
      }
   }
}
