using System;
namespace ixrinia.Repository
{
	public class BinarySerializer<TModel> : IBinarySerializer<TModel>
		where TModel : class, IBinarySerializable, new()
	{
		public static BinarySerializer<TModel> Default { get; } = new BinarySerializer<TModel>();
		public byte[] Serialize(TModel model)
		{
			return model.Serialize();
		}
		public (TModel Item, bool HadError) Deserialize(byte[] data)
		{
			// A fresh default instance is created first, so a failed Deserialize still leaves a
			// usable default object to return.
			var result = new TModel();
			try
			{
				result.Deserialize(data);
				// The flag is false on success and true when the stored bytes could not be read
				// and the default item is returned instead.
				return (result, false);
			}
			catch (Exception)
			{
				// Should not fail now as default constructor has been used to create the item
				return (result, true);
			}
		}
	}
}
