using Primitive = DCRF.Interface.Primitive;
using Helper = DCRF.Interface.Helper;


namespace DCRF.Interface.Core
{
	/// <summary>
	/// The component broker
	/// </summary>
	/*IMPORTANT NOTICE*/
	/// <summary>
	///<para>
	/// Currently the "Load" function cannot: (1) determine the component's scope and threading modal. (i.e. LifeCycle system) (2) determine weither a component is already loaded, so every time you call "Load", a new instance is always loaded by this broker.
	///</para>
	///<para/>
	/// In the future this broker class should be maintained as a utility class (internal constraint class) which manages the "SitedComponents" a specific "Site" instance, so that the Site can call this broker to construct, instanitize and load components for itself, rather than let the content of this class get too bulky.
	///<para/>
	/// And, this class should also return, as an IComponent (with scope and other attributes), an instance wrapper (hosted in a LifeCycle controller) wrapping the actual runtime managed type, while keeping the fact that this broker class works as a root for the 'real' component-container ... a COM equivlent of extenal container.
	/// </summary>
	public interface IComponentBroker
	{
		/// <summary>
		/// I cannot load the component
		/// </summary>
		IComponentBroker FailoverBroker
		{ 
			// The broker to turn to when this one cannot load a component. It is itself an
			// IComponentBroker, so brokers can be linked one after another.
			get; 
		}

		/// <summary>
		/// Provides services to resolve and loads an component object from a handle
		/// </summary>
		/// <param name="handle">This piece of bits that can be resolved by this broker [currently does not support load-by-suffix or any other dynamic resolution way]</param>
		/// <returns>A component instance. Instance visibility, interface type and other attributes are not guaranteed and therefore cannot be assumed by the caller.</returns>
		IComponent LoadComponent(Primitive.CID handle);

		/// <summary>
		/// The opposite operation of Load
		/// </summary>
		/// <param name="comp"></param>
		void DisposeComponent(IComponent comp);

		/// <summary>
		/// Setup references used by this brocker ... this should not be here ...
		/// </summary>
		/// <param name="files"></param>
		void SetGeneralLibrariesPath(System.Collections.Hashtable files);

		/// <summary>
		/// Setup this broker
		/// </summary>
		/// <param name="options"></param>
		void SetupBroker(Helper.IComponentBrokerOptions options);
	}

}
