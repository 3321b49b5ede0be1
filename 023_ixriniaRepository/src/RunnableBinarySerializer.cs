using ixrinia.Runtime;

namespace ixrinia.Repository
{
	/// <summary>
	/// Decides from the data whether it holds a script or a macro and builds the matching database
	/// item.
	/// </summary>
	public class RunnableBinarySerializer : IBinarySerializer<IDbRunnable>
	{
		#region Public properties
		public ActionManager ActionManager { get; }
		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor. 
		/// </summary>
		/// <param name="actionManager"></param>
		public RunnableBinarySerializer(ActionManager actionManager)
		{
			ActionManager = actionManager;
		}
		#endregion

		#region IBinarySerializer interface
		/// <summary>
		/// Serializes specified item into buffer.
		/// </summary>
		/// <param name="model">item to be serialized.</param>
		/// <returns>Byte array of serialized Runnable item.</returns>
		public byte[] Serialize(IDbRunnable model)
		{
			return model.Serialize();
		}

		/// <summary>
		/// Deserializes a byte array into a runnable.
		/// </summary>
		/// <param name="data">Array containing runnable as binary data.</param>
		/// <returns>Deserialized runnable.</returns>
		public (IDbRunnable, bool) Deserialize(byte[] data)
		{
			// Anything not recognised as script data is treated as a macro, so unknown data ends
			// up as a failed macro rather than an error.
			if(Script.IsScriptData(data))
			{
				DbScript result = new DbScript();
				try
				{
					result.Deserialize(data);
					return (result, false);
				}
				catch
				{
					return (result, true);
				}
			}

			// The macro needs the ActionManager given to this serializer, which is why the
			// serializer keeps it.
			DbMacro backup = new DbMacro(ActionManager);
			try
			{
				backup.Deserialize(data);
				return (backup, false);
			}
			catch
			{
				return (backup, true);
			}
		}
		#endregion
	}
}
