/*
 * Adapts any IDbItem to the ObservableDbItem base: the wrapped item produces and consumes the
 * bytes, while the optional table is handed to the base constructor.
 */
namespace ixrinia.Repository
{
	internal class AggregatedObservableDbItem : ObservableDbItem
	{
		public IDbItem ExternalFacingDbItem { get; private set; }
		public AggregatedObservableDbItem(IDbItem dbItem)
		{
			ExternalFacingDbItem = dbItem;
		}
		public AggregatedObservableDbItem(DbTable table, IDbItem dbItem)
			: base(table)
		{
			ExternalFacingDbItem = dbItem;
		}
		public override byte[] Serialize()
		{
			return ExternalFacingDbItem.Serialize();
		}
		protected override void InternalDeserialize(byte[] definition)
		{
			ExternalFacingDbItem.Deserialize(definition);
		}
	}
}
