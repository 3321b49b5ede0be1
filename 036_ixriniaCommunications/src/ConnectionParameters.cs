/*
 * Turns a semicolon-separated list of name=value pairs into a dictionary and exposes it as an
 * indexable, enumerable collection. Each piece is split on '=' and trimmed. A piece is dropped if
 * it is blank, or if it does not yield exactly two parts with a non-blank name; a shared
 * ValidationResult records the drop. ValidateConnectionString runs the same parsing just to read
 * that flag, and ToString writes the pairs back sorted by name.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ixrinia.Communications
{
  public class ConnectionParameters : IEnumerable<KeyValuePair<string, string>>
  {
    private class ValidationResult
    {
      public bool ValidationFailed { get; set; }
    }

    private readonly Dictionary<string, string> m_Items;

    public ConnectionParameters()
    {
      m_Items = new Dictionary<string, string>();
    }

    public ConnectionParameters(string value)
    {
      // A name repeated in the string makes ToDictionary throw ArgumentException rather than
      // keeping either value.
      m_Items = CreateConnectionParameters(value);
    }

    public string this[string name]
    {
      get
      {
        string val;
        // A missing name reads as an empty string instead of throwing, so an absent entry and an
        // empty value look the same here.
        return m_Items.TryGetValue(name, out val) ? val : string.Empty;
      }
      set
      {
        m_Items[name] = value;
      }
    }

    public int Count
    {
      get { return m_Items.Count; }
    }

    public bool TryGetValue(string name, out string value)
    {
      return m_Items.TryGetValue(name, out value);
    }

    /// <summary>
    /// Throws if the name already exists, whereas the indexer setter overwrites.
    /// </summary>
    public void Add(string name, string value)
    {
      m_Items.Add(name, value);
    }

    public override string ToString()
    {
      return ToString(null);
    }

    public string ToString(params string[] maskKeys)
    {
      // A masked value becomes '#' repeated min(10, length) times: "secret" gives six, a
      // 15-character value gives ten. Null maskKeys masks nothing because of the == true check.
      return string.Join(";", m_Items.OrderBy(x => x.Key).Select(keyValuePair => maskKeys?.Contains(keyValuePair.Key) == true ? keyValuePair.Key + "=" + new string('#', Math.Min(10, keyValuePair.Value.Length)) : keyValuePair.Key + "=" + keyValuePair.Value).ToArray());
    }

    public static bool ValidateConnectionString(string connectionString)
    {
      if (string.IsNullOrWhiteSpace(connectionString))
      {
        return false;
      }
      bool validationFailed;
      // Parsing runs in full only to collect the failure flag. A repeated name is reported as
      // invalid.
      try
      {
        CreateConnectionParameters(connectionString, out validationFailed);
      }
      catch (ArgumentException)
      {
        return false;
      }
      return validationFailed == false;
    }

    private static string[] SplitAndValidateParameter(string connectionParameter, ValidationResult validationResult)
    {
      if (string.IsNullOrWhiteSpace(connectionParameter))
      {
        validationResult.ValidationFailed = true;
        return new string[0];
      }

      // "A=b=c" gives three parts and is rejected, while "A=" is kept with an empty value. A
      // trailing ';' leaves an empty piece, which sets the failure flag but is otherwise ignored.
      var p = connectionParameter.Split('=').Select(p1 => p1.Trim()).ToArray();
      if (2 != p.Length || string.IsNullOrWhiteSpace(p[0]))
      {
        validationResult.ValidationFailed = true;
        return new string[0];
      }
      return p;
    }

    private static Dictionary<string, string> CreateConnectionParameters(string connectionString, out bool validationFailed)
    {
      var validationResult = new ValidationResult() { ValidationFailed = false };
      // The lambdas write to validationResult, which is read only after ToDictionary has forced
      // the whole enumeration.
      var dictionary = connectionString.Split(';')
        .Select(parameter => new { parameter, splitParamer = SplitAndValidateParameter(parameter, validationResult) })
        .Where(a => a.splitParamer.Any())
        .Select(a => a.splitParamer)
        .ToDictionary(x => x[0], x => x[1]);
      validationFailed = validationResult.ValidationFailed;
      return dictionary;
    }

    private static Dictionary<string, string> CreateConnectionParameters(string connectionString)
    {
      bool validationFailed;
      return CreateConnectionParameters(connectionString, out validationFailed);
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
    {
      return m_Items.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return m_Items.GetEnumerator();
    }
  }
}
