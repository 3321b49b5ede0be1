/*
 * Per-call switches for CalculatePropertyHelper. The default value requires a leading '=',
 * disallows append, writes back to the same property and uses the default callbacks.
 */
namespace ixrinia.ApplicationContext
{
	public struct CalculatePropertyOptions
	{
		public bool AllowAppend { get; set; }
		public bool AllowLiteral { get; set; }
		public CalculatedPropertyCallback CalculatedPropertyCallback { get; set; }
		public CoercePropertyValueCallback CoercePropertyValueCallback { get; set; }
		public ushort? OutputPropertyCode { get; set; }
	}
}
