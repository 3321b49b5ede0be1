/*
 * Pairs a printer name with its manufacturer/type/model string in a mutable value type; neither
 * field is validated.
 */
namespace ixrinia.Communications
{
    public struct PrinterDefinition
    {
        public PrinterDefinition(string printer, string manufacturerTypeModel)
        {
            Printer = printer;
            ManufacturerTypeModel = manufacturerTypeModel;
        }

        public string Printer;
        public string ManufacturerTypeModel;
    }
}
