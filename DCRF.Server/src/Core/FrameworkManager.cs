using System;
using System.Runtime.Remoting;
using DCRF.Client;
using DCRF.Server.Metadata;

namespace DCRF.Server.Core
{
	/// <summary>
    /// Responds to queries made by others framework and interacts with the entire framework.
	/// </summary>
	public class FrameworkManager: MarshalByRefObject, IFramework
	{
        /// <summary>
        /// Single shared instance. The protected constructor blocks outside creation.
        /// </summary>
        private static FrameworkManager instance = new FrameworkManager();

        protected FrameworkManager()
        {
        }
        
        public static FrameworkManager GetInstance(){ 
                return instance; 
        }
        
		/// <summary>
		/// Restituisce il componente se disponibile
		/// </summary>
		/// <param name="ComponentID"></param>
		/// <returns></returns>
        public IComponent GetComponent(string ComponentID, ComponentVersion version)
        {
            Repository repository = new Repository();
            repository.Load();
            ComponentDescriptor cd = repository.FindComponent(ComponentID, version);

            if (cd == null) 
            {
                throw new Exception("Cannot find the specified component.");
            }
            if (cd.Enabled == false) 
            {
                throw new Exception("The required component is disabled.");
            }
            // Loads the component from its versioned folder in the repository.
            return Loader.GetInstance().LoadComponent(cd);
        }
	}
}
