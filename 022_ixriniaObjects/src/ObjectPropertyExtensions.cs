namespace ixrinia.Objects
{
	/// <summary>
	/// The property lookups of <see cref="ObjectMetaInfo"/> called on the object itself, as the
	/// designer (027) and the web client (040) call them on fields.
	/// </summary>
	public static class ObjectPropertyExtensions
	{
		public static bool HasProperty(this IObjectAccessor instance, string name) => ObjectMetaInfo.HasProperty(instance, name);

		public static void SetProperty(this IObjectAccessor instance, string name, object value) => ObjectMetaInfo.SetProperty(instance, name, value);
	}
}
