/*
 * Turns a browser query string into an ordered list of typed options. Each recognised key (set,
 * file, form, macro or connection) becomes an option of the matching QueryType carrying its value.
 * Each value given without a key becomes an option of the default QueryType carrying that value.
 * BuildListFromQueryString first collects key/value pairs, then maps them through
 * QueryTypeDictionary into QueryOption instances, which are read-only once built.
 */
namespace obderio.Web
{
  using System.Collections.Generic;
  using System.Collections.Specialized;
  using System.Linq;

  using ixrinia.ApplicationContext;

  /// <summary>
  /// Provides a dto for query stirng options passed into look from the host browser page
  /// </summary>
  public struct QueryOption
  {
    #region Constants

    // These are the values of the querystring .
    public const string QueryTypeSet = "set";
    public const string QueryTypeFile = "file";
    public const string QueryTypeForm = "form";
    public const string QueryTypeMacro = "macro";
    public const string QueryTypeConnection = "connection";

    /// <summary>
    /// Keys are the lowercase constants and use the default case-sensitive comparer, so incoming
    /// keys must be lowercased before lookup.
    /// </summary>
    private static Dictionary<string, QueryType> QueryTypeDictionary = new Dictionary<string, QueryType>
    {
      {QueryTypeSet, QueryType.Set},
      {QueryTypeFile, QueryType.File},
      {QueryTypeForm, QueryType.Form},
      {QueryTypeMacro, QueryType.Macro},
      {QueryTypeConnection, QueryType.Connection}
    };

    #endregion

    #region Constructors and Destructors


    public QueryOption( QueryType type, string value )
    {
      Type = type;
      Value = value;
    }

    #endregion

    #region Public Properties

    public readonly QueryType Type;

    public readonly string Value;

    #endregion

    #region Public Methods and Operators

    /// <summary>
    /// Returns a list of valid query options from the browser query string
    /// </summary>
    /// <param name="queryStringCollection"></param>
    /// <returns></returns>
    public static List<QueryOption> BuildListFromQueryString( NameValueCollection queryStringCollection )
    {
      var queryOptionList = new List<QueryOption>();

      var validQueryOptionList = new List<dynamic>();
      foreach (var item in queryStringCollection.AllKeys)
      {
        if (!string.IsNullOrEmpty( item ))
        {
          // Lowercasing lets 'Macro' or 'MACRO' match the dictionary, and the lowercased key is
          // also used for GetValues. Keys that are not in the dictionary are dropped without
          // error.
          var queryKey = item.ToLower();
          if (!string.IsNullOrWhiteSpace( queryKey ) && QueryTypeDictionary.ContainsKey( queryKey ))
          {
            var queryValues = queryStringCollection.GetValues( queryKey );
            if (queryValues != null)
            {
              validQueryOptionList.AddRange( queryValues.Where( value => !string.IsNullOrWhiteSpace( value ) ).Select( value => new
              {
                Key = queryKey,
                Value = value
              } ) );
            }
          }
        }
        else
        {
          // A null or empty key holds bare values. Each non-blank value is stored as the Key with
          // an empty Value, so the second pass can tell it apart from a typed pair.
          var bareValues = queryStringCollection.GetValues( item );
          if (bareValues != null)
          {
            validQueryOptionList.AddRange( bareValues.Where( value => !string.IsNullOrWhiteSpace( value ) ).Select( value => new
            {
              Key = value,
              Value = string.Empty
            } ) );
          }
        }
      }

      foreach (var item in validQueryOptionList)
      {
        // Example: 'Macro=start' gives QueryOption(QueryType.Macro, 'start'), and a bare 'myfile'
        // gives QueryOption(default(QueryType), 'myfile'). Typed pairs always carry a non-blank
        // value, so only bare entries reach this branch.
        if (string.IsNullOrWhiteSpace( item.Value ))
        {
          queryOptionList.Add( new QueryOption( default( QueryType ), item.Key ) );
        }
        else
        {
          queryOptionList.Add( new QueryOption( QueryTypeDictionary[item.Key], item.Value ) );
        }
      }

      return queryOptionList;
    }

    #endregion
  }
}
