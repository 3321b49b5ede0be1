/*
 * Wraps a native function object so managed code can call it through a Func<int> delegate. Each
 * call runs through Module1.FuncClassInvoke. Dispose destroys the native target, frees it and
 * clears the pointer.
 */
using System;
using System.Runtime.InteropServices;

public class LambdaThunk : IDisposable
{
  private unsafe std.Function* m_LambdaFunction;

  private unsafe int Execute()
  {
    int num = Module1.FuncClassInvoke((std.FuncClass*) this.m_LambdaFunction);
    // Keeps this instance reachable until the native call has returned.
    GC.KeepAlive((object) this);
    return num;
  }

  private unsafe void DeleteLambdaFunction()
  {
    std.Function* mLambdaFunction = this.m_LambdaFunction;
    // A null pointer means the function was already released, so a repeated Dispose does nothing.
    if (mLambdaFunction != null)
    {
      Module1.FuncClassDestroyTarget((std.FuncClass*) mLambdaFunction);
      Module1.delete((void*) mLambdaFunction, 40U);
      this.m_LambdaFunction = null;
    }
    GC.KeepAlive((object) this);
  }

  public Delegate ToDelegate()
  {
    return (Delegate) new Func<int>(this.Execute);
  }

  protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
  {
    if (disposing)
    {
      this.DeleteLambdaFunction();
    }
  }

  public void Dispose()
  {
    this.Dispose(true);
    GC.SuppressFinalize((object) this);
    GC.KeepAlive((object) this);
  }
}
