/*
 * Builds a comma-separated font-family list for a coded character set ID. The ID is translated to
 * a character-set number, and each table row with that number adds its proportional or monospaced
 * family name, in table order. Rows with null in the requested column are skipped, so consecutive
 * rows act as ordered fallbacks.
 */
using System.Text;

namespace ixrinia.Utilities
{
 public static class FontFallback
 {
  public static string GetPreferredFontFamilies( int ccsid, bool proportional) {
   var sb = new StringBuilder();

   // The translated value is compared only against each row's CharSet field.
   int charset = CodePage.TranslateECPInfo( ccsid );

   foreach(var fallback in s_FallbackFonts) {
    if (fallback.CharSet == charset ) {

     if(proportional) {
      if(fallback.Proportional != null) {
       sb.Append(fallback.Proportional);
       sb.Append(",");
      }
     } else {
      if (fallback.Monospaced != null) {
       sb.Append(fallback.Monospaced);
       sb.Append(",");
      }
     }
    }
   }
   // Each name is followed by a comma, including the last one. An empty string means no row
   // matched or every matching row had null in the requested column. Example: a translated value
   // of 136 with proportional true gives the proportional names of the three 136 rows.
   return sb.ToString();
  }

  private struct Fallback
  {
   public int CharSet;
   public string Monospaced;
   public string Proportional;

   public Fallback(int charset, string monospaced, string proportional)
   {
    CharSet = charset;
    Monospaced = monospaced;
    Proportional = proportional;
   }
  }

  /// <summary>
  /// Row order is the order of the result, and a row with both names null never adds anything.
  /// </summary>
  private static Fallback[] s_FallbackFonts = new Fallback[] {
			new Fallback( 222, null , "MS Sans Serif" ),
			new Fallback( 222, null , "Tahoma" ),
			new Fallback( 128, "MS ゴシック" , "MS Pゴシック" ),
			new Fallback( 128, "MS Gothic" , "MS PGothic" ),
			new Fallback( 128, "MS 明朝" , "MS P明朝" ),
			new Fallback( 128, "MS Mincho" , "MS PMincho" ),
			new Fallback( 128, null , "MS UI Gothic" ),
			new Fallback( 128, null , "Tahoma" ),
			new Fallback( 134, "新宋体" , "宋体" ),
			new Fallback( 134, "NSimSun" , "SimSun" ),
			new Fallback( 134, "MS Song" , null ),
			new Fallback( 134, "MS Hei" , null ),
			new Fallback( 134, "宋体" , null ),
			new Fallback( 134, null , "Tahoma" ),
			new Fallback( 129, "굴림체" , "굴림" ),
			new Fallback( 129, "GulimChe" , "Gulim" ),
			new Fallback( 129, null , "Tahoma" ),
			new Fallback( 136, "細明體" , "新細明體" ),
			new Fallback( 136, "MingLiu" , "PMingLiu" ),
			new Fallback( 136, null , "Tahoma" ),
			new Fallback( 238, "newlook mono" , "MS Sans Serif" ),
			new Fallback( 238, "Courier New" , "Tahoma" ),
			new Fallback( 204, "newlook mono" , "MS Sans Serif" ),
			new Fallback( 204, "Courier New" , "Tahoma" ),
			new Fallback( 0, "newlook mono" , "MS Sans Serif" ),
			new Fallback( 0, "Courier New" , "Tahoma" ),
			new Fallback( 161, "newlook mono" , "MS Sans Serif" ),
			new Fallback( 161, "Courier New" , "Tahoma" ),
			new Fallback( 162, "newlook mono" , "MS Sans Serif" ),
			new Fallback( 162, "Courier New" , "Tahoma" ),
			new Fallback( 186, "newlook mono" , "MS Sans Serif" ),
			new Fallback( 186, "Courier New" , "Tahoma" ),
			new Fallback( 163, null , "MS Sans Serif" ),
			new Fallback( 163, "Courier New" , "Tahoma" ),
			new Fallback( 130, null , null ),
			new Fallback( 1, null , null ),
			};
 }
}
