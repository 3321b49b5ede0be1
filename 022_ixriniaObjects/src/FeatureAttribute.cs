/*
 * Tags a class or field with a feature name. IsEnabled calls Features.IsEnabled on every read, so
 * its answer is not fixed when the attribute is built.
 */
using System;
using ixrinia.Utilities;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
   public class FeatureAttribute : Attribute
   {
      public FeatureAttribute(string featureName)
      {
         this.FeatureName = featureName;
      }

      public string FeatureName
      {
         get;
      }

      public bool IsEnabled
      {
         get
         {
            return Features.IsEnabled(this.FeatureName);
         }
      }
   }
}
