/*
 * Adapts any IDbItem to the DbItem base: Serialize and InternalDeserialize forward the bytes to
 * the wrapped item, and the optional table goes to the base constructor.
 */
namespace ixrinia.Repository
{
	internal class AggregatedDbItem : DbItem
	{
		public IDbItem ExternalFacingDbItem { get; private set; }
		public AggregatedDbItem(IDbItem dbItem)
		{
			ExternalFacingDbItem = dbItem;
		}
		public AggregatedDbItem(DbTable table, IDbItem dbItem)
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
