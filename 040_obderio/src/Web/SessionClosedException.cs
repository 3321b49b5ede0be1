using System;


namespace obderio.Web
{
  /// <summary>
  /// Exception raised onclosing session
  /// </summary>
  public class SessionClosedException : Exception
  {
    #region Constructors and Destructors

    /// <summary>
    /// Carries no message or inner exception.
    /// </summary>
    public SessionClosedException()
    {
    }

    #endregion
  }
}
