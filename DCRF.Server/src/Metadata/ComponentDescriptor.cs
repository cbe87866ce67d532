using System;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using DCRF.Client;						//contiene i tipi qui referenziati

namespace DCRF.Server.Metadata			
{
	/// <summary>
	/// Descrive un componente caricato nel repository
	/// </summary>
	[Serializable()]
	[XmlRoot("Component")]
	public class ComponentDescriptor
	{
        /// <summary>
        /// runtime information: repository contenitore del componente; non è serializzata, 
        /// il campo Repository viene aggiornato in modalità runtime opportunamente.
        /// </summary>
        [XmlIgnore]
        public Repository Repository = null;   
        /// <summary>
        /// Serialized as the "id" attribute. It also names the component's subfolder under the
        /// repository folder.
        /// </summary>
        [XmlAttribute("id")]
		public string ID = "";
		public string MainAssembly = "";
		/// <summary>
		/// Paths relative to the source folder; null means there are no side files to copy.
		/// </summary>
		public string[] SideFiles = null;
		public string MainClass = "";
		public bool Enabled = true;				//Abilita o meno il componente, abilitato di default.

        /// <summary>
        /// runtime information: Folder che contiene la directory del componente, ricavato a runtime
        /// dalla cartella del repository.
        /// </summary>
        public string SharedFolder
        {
            // Needs Repository to be set, or this throws. Repository is set by
            // Repository.Components and AddComponent.
            get
            {
                string folder = Repository.Folder;
                folder = Path.Combine(folder, ID);
                return folder;
            }            
        }

        /// <summary>
        /// Full path of the main assembly inside the versioned folder.
        /// </summary>
        public string AssemblyFilePath
        {
            get { return Path.Combine(this.Folder,  MainAssembly); }
        }

		/// <summary>
		/// Layout is Repository.Folder/ID/ComponentVersion.ToString(). ID "X" in "C:\repo" gives
		/// "C:\repo\X\" followed by the version text. ComponentVersion must be set first.
		/// </summary>
		public string Folder
		{
			get 
			{
                return Path.Combine(SharedFolder, ComponentVersion.ToString());
			}			
		}

		/// <summary>
		/// inizializza il descrittore utilizzando le informazioni associate al componente specificato.
		/// comprende le informazioni di runtime e di versioning
		/// </summary>
		/// <param name="component"></param>
		public void InitFrom(IComponent component)
		{
			ComponentVersion = component.ComponentVersion;
			Owner = component.Owner;
			Comments = component.Comments;
			FriendlyName = component.FriendlyName;
			ID = component.ID;
		}



        /// <summary>
        /// Holds the values copied from the component. The public properties below still expose
        /// them to the XmlSerializer.
        /// </summary>
        internal class ComponentRuntimeInfo
        {
            public string FriendlyName = null;
            public ComponentVersion ComponentVersion = null;
            public string Owner = null;
            public string Comments = null;
        }

        /// <summary>
        /// Created eagerly, so the properties never dereference null. Their values stay null until
        /// they are set.
        /// </summary>
        private ComponentRuntimeInfo RuntimeInfo = new ComponentRuntimeInfo();

        
        public string Owner
        {
            get { return RuntimeInfo.Owner; }
            set { RuntimeInfo.Owner = value; }
        }

        public ComponentVersion ComponentVersion
        {
            get { return RuntimeInfo.ComponentVersion; }
            set { RuntimeInfo.ComponentVersion = value; }
        }

        public string FriendlyName
        {
            get { return RuntimeInfo.FriendlyName; }
            set { RuntimeInfo.FriendlyName = value; }
        }

        public string Comments
        {
            get { return RuntimeInfo.Comments; }
            set { RuntimeInfo.Comments = value; }
        }
    }
}
