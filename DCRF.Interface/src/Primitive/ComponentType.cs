namespace DCRF.Interface.Primitive
{
	/// <summary>
	/// The life cycle type of a component
	/// </summary>
	public enum ComponentType
	{	
		/// <summary>
		/// This component type can be instantized any time
		/// </summary>
		MultipleInstance,
		/// <summary>
		/// This component type can only be instantized singla-instantly
		/// </summary>
		SingleInstance
	}
}
