/*
 * Printer output contract: begin and end a named document, write a counted number of bytes from an
 * array, or abort.
 */
using System;

namespace ixrinia.Communications
{
    public interface ILocalPrinter : IDisposable
    {
        void BeginDoc(string documentName);
        void EndDoc();
        uint Write(byte[] byteArray, uint length);
        void Abort();
    }
}
