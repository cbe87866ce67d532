namespace DCRF.Interface.Primitive
{
	/// <summary>
	/// The platform a service object is bound to
	/// </summary>
	public enum PlatformType
	{
		/// <summary>
		/// A Win32 PE interface, RE policy is mono-instance
		/// </summary>
		Windows,
		/// <summary>
		/// A web interface.
		/// </summary>
		Web,
		/// <summary>
		/// A mobile software
		/// </summary>
		Mobile,
		/// <summary>
		/// A common service, RE policy is multi-instance
		/// </summary>
		Neutral
	}
}
