/*
 * A disposable writer whose Print takes a buffer and a length and returns a bool.
 */
using System;

namespace ixrinia.Communications
{
    public interface ISCSWriter : IDisposable
    {
        bool Print(byte[] buffer, int length);
    }
}
