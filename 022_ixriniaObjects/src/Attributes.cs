/*
 * Declares attributes that tag classes, methods, properties and fields with status marks, object
 * identity, property codes and display flags. Each keeps its constructor arguments in read-only
 * properties and does nothing by itself, so code that wants the data must read the attributes by
 * reflection. AllowMultiple is false throughout, so a member carries at most one of each kind.
 * Inherited differs per attribute and decides whether subclasses and overrides see a base's mark.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
   public class NewlookObsoleteAttribute : Attribute
   {
      /// <summary>
      /// Null when the bool-only constructor is used, since nothing else sets it.
      /// </summary>
      public string Message
      {
         get;
      }

      public bool IsReportable
      {
         get;
      }

      /// <summary>
      /// report defaults to true, so a bare [NewlookObsolete] is reportable and has no message.
      /// </summary>
      public NewlookObsoleteAttribute(bool report = true)
      {
         this.IsReportable = report;
      }

      public NewlookObsoleteAttribute(string message, bool report = true)
      {
         this.Message = message;
         this.IsReportable = report;
      }
   }

   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
   public class NewlookDeprecatedAttribute : Attribute
   {
      /// <summary>
      /// The optional message to send back when the item is accessed.
      /// </summary>
      public string Message
      {
         get;
      }

      public bool IsReportable
      {
         get;
      }

      /// <summary>
      /// Same shape as NewlookObsoleteAttribute: a bare [NewlookDeprecated] is reportable and its
      /// Message is null.
      /// </summary>
      public NewlookDeprecatedAttribute(bool report = true)
      {
         this.IsReportable = report;
      }

      public NewlookDeprecatedAttribute(string message, bool report = true)
      {
         this.Message = message;
         this.IsReportable = report;
      }
   }

   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
   public class NewlookNotYetImplementedAttribute : Attribute
   {
      /// <summary>
      /// The optional message to send back when the item is accessed.
      /// </summary>
      public string Message
      {
         get;
      }

      public bool IsReportable
      {
         get;
      }

      /// <summary>
      /// A bare [NewlookNotYetImplemented] is likewise reportable, with a null Message.
      /// </summary>
      public NewlookNotYetImplementedAttribute(bool report = true)
      {
         this.IsReportable = report;
      }

      public NewlookNotYetImplementedAttribute(string message, bool report = true)
      {
         this.Message = message;
         this.IsReportable = report;
      }
   }


   /// <summary>
   /// Inherited = false, so an inherited lookup does not find this on a subclass of a marked class,
   /// and each control class must carry the mark itself.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
   public class NewlookControlAttribute : Attribute
   {
      public NewlookControlAttribute()
      {
      }
   }

   /// <summary>
   /// Also not inherited, so each action class is marked on its own.
   /// </summary>
   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
   public class NewlookActionAttribute : Attribute
   {
      public NewlookActionAttribute()
      {
      }
   }

   /// <summary>
   /// Inherited = true, so an inherited lookup on an overriding method also finds the base method's
   /// mark.
   /// </summary>
   [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
   public class NewlookMethodAttribute : Attribute
   {
      public NewlookMethodAttribute()
      {
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ObjectClassAttribute : Attribute
   {
      public ObjectClassAttribute(ObjectClass objectClass)
      {
         this.ObjectClass = objectClass;
      }

      public ObjectClass ObjectClass
      {
         get;
         private set;
      }
   }

   [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = true)]
   public class ObjectNameAttribute : Attribute
   {
      public ObjectNameAttribute(string name)
      {
         this.Name = name;
      }

      public string Name
      {
         get;
         private set;
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class PropertyCategoryAttribute : CategoryAttribute
   {
      public PropertyCategoryAttribute(string category)
         : base(category)
      {
      }

      /// <summary>
      /// CategoryAttribute.Category passes the stored text through this method on first read, and
      /// the base version looks it up among the framework's standard category names. Returning the
      /// value untouched keeps every category exactly as written.
      /// </summary>
      protected override string GetLocalizedString(string value)
      {
         // Don't perform any localization...
         return value;
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class PropertyCodeAttribute : Attribute
   {
      public PropertyCodeAttribute(int code)
      {
         this.Code = code;
      }

      /// <summary>
      /// Convert.ToInt32 lets constants of other types be passed. A boxed enum member gives its
      /// underlying number, so a member with value 5 gives Code 5. A numeric string is parsed and
      /// null gives 0. A non-numeric string or an out-of-range value throws when reflection builds
      /// the attribute.
      /// </summary>
      public PropertyCodeAttribute(object code)
        : this(System.Convert.ToInt32(code))
      {

      }

      public int Code
      {
         get;
         private set;
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class PropertyIntendedTypeAttribute : Attribute
   {
      public PropertyIntendedTypeAttribute(Type type)
      {
         // The type is stored as given, and nothing checks it against the property's declared
         // type.
         this.Type = type;
      }

      public Type Type
      {
         get;
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class PropertyTypeCodeAttribute : Attribute
   {
      public PropertyTypeCodeAttribute(PropertyTypeCode typeCode)
      {
         this.TypeCode = typeCode;
      }

      public PropertyTypeCode TypeCode
      {
         get;
         private set;
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class RuntimeOnlyAttribute : Attribute
   {
      public bool IsRuntimeOnly
      {
         get;
         private set;
      }

      /// <summary>
      /// A bare [RuntimeOnly] means true. [RuntimeOnly(false)] leaves the attribute present but
      /// IsRuntimeOnly false, so callers must read the property rather than just test whether the
      /// attribute is there.
      /// </summary>
      public RuntimeOnlyAttribute()
      {
         this.IsRuntimeOnly = true;
      }

      public RuntimeOnlyAttribute(bool isRuntimeOnly)
      {
         this.IsRuntimeOnly = isRuntimeOnly;
      }
   }

   [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
   public class SortValuesAttribute : Attribute
   {
      /// <summary>
      /// There is no parameterless constructor, so the sort choice must always be stated.
      /// </summary>
      public SortValuesAttribute(bool isSorted)
      {
         this.IsSorted = isSorted;
      }

      public bool IsSorted
      {
         get;
         private set;
      }
   }
}
