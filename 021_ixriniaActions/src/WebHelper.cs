using System;
using System.Collections.Generic;
using ixrinia.Runtime;

namespace ixrinia.Actions
{
  public class WebHelper
  {
    //Parses the return arguments string and returns an LValue array
    public static LValue[] CalculateReturnArgs(MacroRuntime runtime, string sReturnArgs)
    {
      List<LValue> lArgs = new List<LValue>();
      string args = sReturnArgs;
      while (!string.IsNullOrEmpty(args)) //while args is not empty
      {
        string strArg;
        int idxOfComma = args.IndexOf(","); //find the index of comma
        if (idxOfComma >= 0)
        {
          strArg = args.Substring(0, idxOfComma);
          args = args.Substring(idxOfComma + 1);
        }
        else
        {
          strArg = args;
          args = string.Empty;
        }
        if (strArg.IndexOf('\"') >= 0) //if the literal is found .. raise exception
        {
          throw new ArgumentException("Literal not allowed for output arguments.");
        }

        try
        {
          LValue lValue = runtime.CalculateLValue(strArg);
          lArgs.Add(lValue);
        }
        catch (ActionException ex)
        {
          throw new ArgumentException("Procedure output argument is invalid.", ex);
        }
      }
      return lArgs.ToArray();
    }
  }
}
