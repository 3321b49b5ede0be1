/*
 * Classifies product types: only DeveloperTrial counts as developer here, while Developer returns
 * false.
 */
namespace ixrinia.License
{
   public static class ProductTypeExtensions
   {
      public static bool IsDeveloper(this ProductType productType)
      {
         switch (productType)
         {
            case ProductType.DeveloperTrial:
               return true;
            default:
               return false;
         }
      }
   }
}
