namespace ixrinia.Runtime.Actions
{
    /// <summary>
    /// Positions of SetValue's parameters.
    /// </summary>
    public enum SetValueActionParameter
    {
        VARIABLE = 0,
        EXPRESSION = 1
    }

    /// <summary>
    /// Position of the unsupported action's one parameter, the name that was not known.
    /// </summary>
    public enum UnsupportedActionParameter
    {
        ACTIONNAME = 0
    }

    /// <summary>
    /// Positions of RunMethod's parameters.
    /// </summary>
    public enum RunMethodActionParameter
    {
        OBJECT = 0,
        METHOD = 1,
        PARAMETERS = 2,
        RETURNS = 3
    }
}
