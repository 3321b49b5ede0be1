/*
 * Tags a class, property or field with a Skins flag set that is tested bit by bit.
 */
using System;

namespace ixrinia.Objects
{
   [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false, Inherited = true)]
   public class SupportedSkinAttribute : Attribute
   {
      public SupportedSkinAttribute(Skins skins)
      {
         Skins = skins;
      }

      /// <summary>
      /// Each test checks a single bit, so Skins.Classic | Skins.Material makes both properties
      /// true.
      /// </summary>
      public bool IsClassicSupported
      {
         get { return (Skins & Skins.Classic) != 0; }
      }

      public bool IsMaterialSupported
      {
         get { return (Skins & Skins.Material) != 0; }
      }

      public Skins Skins
      {
         get;
      } = Skins.All;
   }
}
