/*
 * Three disconnect options; only DisconnectDisplay starts as true.
 */
namespace ixrinia.RuntimeClient{
   public class DisconnectDialogViewModel {

        public bool DisconnectPrinter { get; set; }
        public bool DisconnectDisplay { get; set; } = true;
        public bool DisconnectBoth { get; set; }
    }
}
