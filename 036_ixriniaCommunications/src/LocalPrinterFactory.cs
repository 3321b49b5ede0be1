/*
 * Delegate that creates a local printer from a printer name.
 */
using System.Diagnostics.CodeAnalysis;

namespace ixrinia.Communications
{
    public delegate ILocalPrinter CreateLocalPrinterrDelegate(string printerName);
}
