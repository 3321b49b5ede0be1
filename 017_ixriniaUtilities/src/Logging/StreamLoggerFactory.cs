/*
 * Hands out StreamLoggers that all write to the one StreamWriter supplied at construction.
 */
using System.IO;

namespace ixrinia.Utilities.Logging
{
  public class StreamLoggerFactory : ILoggerFactory
  {
    #region properties

    private StreamWriter StreamWriter { get; }

    #endregion
    #region construction and destruction
    
    public StreamLoggerFactory(StreamWriter streamWriter)
    {
      StreamWriter = streamWriter;
    }

    #endregion
    #region method implementations

    public ILogger CreateLogger<TType>(TType category, params KeyValuePair<string, object>[] properties)
    {
      // The category's ToString becomes the line prefix; the extra properties are ignored.
      return new StreamLogger(StreamWriter, category.ToString());
    }

    #endregion
  }
}
