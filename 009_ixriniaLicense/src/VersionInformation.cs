using ixrinia.Utilities;
using ixrinia.Utilities.Logging;
using System;
using System.Text;
using System.Text.RegularExpressions;

namespace ixrinia.License
{
   public class VersionInformation
   {
      /// <summary>
      /// Takes the license's executing product type once, so later changes to the license are not
      /// reflected.
      /// </summary>
      public VersionInformation(ILicense license)
         : this(license.ExecutingProductType)
      {
      }

      public VersionInformation(ProductType productType)
      {
         ProductType = productType;
      }

      public string BuildDate => ixrinia.Version.NewlookVersion.GetBuildDate();
      public string CopyrightYears
      {
         get
         {
            string buildDate = ixrinia.Version.NewlookVersion.GetBuildDate();
            // Takes the first run of four digits in the build date as the final year,
            // so the build date string must contain a four-digit year.
            return "1995-" + Regex.Match(buildDate, @"\d{4}").Value;
         }
      }
      public ProductType ProductType { get; }
      /// <summary>
      /// Looked up from the stored product type on every read.
      /// </summary>
      public string ProductName => LicenseBase.GetProductName(ProductType);
      public string Version => ixrinia.Version.NewlookVersion.FULLVERSION;

      /// <summary>
      /// Writes the version lines to the application trace (DebugSingleton's logger).
      /// </summary>
      public void WriteVersionToTrace()
      {
         WriteVersionTo(DebugSingleton.LoggerFactory.CreateLogger(LogCategory.License));
      }

      public void WriteVersionTo(ILogger logger)
      {
         // Nothing is written when Info is disabled, which also skips building the strings below.
         if (logger.IsEnabled(LogLevel.Info))
         {
            // Unattended runs leave out the product name line.
            if (ProductType != ProductType.Unattended)
            {
               logger.Info(ProductName);
            }

            var fullVersion = new StringBuilder();
            fullVersion.Append("Version ");
            fullVersion.Append(ixrinia.Version.NewlookVersion.FULLVERSION);
            // The OEM suffix is added only when it is non-empty, giving lines such as "Version
            // <full> <OEM> (<build date>)".
            if (!String.IsNullOrEmpty(NewlookEdition.NewlookOEM))
               fullVersion.Append(" " + NewlookEdition.NewlookOEM);
            fullVersion.Append(" (" + ixrinia.Version.NewlookVersion.GetBuildDate());

            fullVersion.Append(")");
            logger.Info(fullVersion.ToString());
            logger.Info(Environment.OSVersion.VersionString);
            // Uses the current culture: a two-digit day, the abbreviated month name and a
            // four-digit year.
            logger.Info("Started {0}", System.DateTime.Now.ToString("dd MMM yyyy"));
         }
      }
   }
}
