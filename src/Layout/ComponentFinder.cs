namespace Layout
{
	/// <summary>
	/// Looks up a component of type T among an object's children, through IMovable.GetComponent.
	/// Null when the object holds none.
	/// </summary>
	internal static class ComponentFinder
	{
		public static T Find<T>(Scripting.IMovable owner) where T : class
		{
			return owner.GetComponent(typeof(T)) as T;
		}
	}
}
