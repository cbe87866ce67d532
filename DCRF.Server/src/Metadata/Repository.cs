using System;
using System.IO;
using System.Xml.Serialization;
using DCRF.Client;						//contiene i tipi qui referenziati
using DCRF.Server.Core;

namespace DCRF.Server.Metadata
{
    /// <summary>
    /// Repository dei componenti DCRF, ossia l'insieme dei componenti applicativi DCRF che possono
    /// venire caricati e utilizzati dai nodi in run-time. Il repository è memorizzato sotto forma di 
    /// file XML (metadati) e da una directory di componenti (le assembly e i relativi file).
    /// La cartella di default è la sottocartella "default" della cartella in cui giace l'assembly.
    /// 
    /// </summary>
	[Serializable()]
	[XmlRoot("Repository")]
	public class Repository
	{
        /// <summary>
        /// Set by the constructor to the "default" subfolder next to this assembly. It is excluded
        /// from the XML.
        /// </summary>
        private string folder = null;  //repository folder in cui si trovano i componenti DCRF disponibili, ci deve essere il file xml ed i componenti
		
        /// <summary>
        /// Ricerca il componente tramite il suo identificativo logico e la versione.
        /// Se non esiste un componente con la versione esatta restituisce il componente più avanzato
        /// fra quelli con lo stesso identificativo e versione compatibile.
        /// Se non viene trovato nessun componente viene restituito null.
        /// </summary>

        public ComponentDescriptor FindComponent(string ID, ComponentVersion version)
        {
            ComponentDescriptor cd = Array.Find(Components, delegate(ComponentDescriptor _cd)
            {
                if (_cd.ID == ID && _cd.ComponentVersion == version)
                {
                    return true;
                }
                return false;
            });
                
            if (cd == null)
            {
                ComponentDescriptor[] results = Array.FindAll(Components, delegate(ComponentDescriptor _cd){
                    if (_cd.ID == ID && _cd.ComponentVersion.IsCompatible(version))
                    {
                        return true;
                    }
                    return false;
                });

                if (results.Length > 0)
                {
                    cd = results[0];
                    for (int i = 1; i < results.Length; i++)
                    {
                        if (results[i].ComponentVersion > cd.ComponentVersion)
                        {
                            cd = results[i];
                        }
                    }
                }
            }
            return cd;
        }

        /// <summary>
        /// The main assembly, side files and non-System, non-DCRF references are copied into
        /// cd.Folder, overwriting existing files. Each reference must exist in the source folder as
        /// its short name plus ".dll", or File.Copy throws.
        /// </summary>
        private void CopyComponentFilesToRepository(ComponentDescriptor cd, string folder, IComponent cmp)
        {
            string libraryFolder = cd.Folder;
            Directory.CreateDirectory(libraryFolder);
            File.Copy(Path.Combine(folder, cd.MainAssembly), Path.Combine(libraryFolder, cd.MainAssembly), true);  //La cartella di destinazione non è la medesima
            if (cd.SideFiles != null)
            {
                foreach (string sideFile in cd.SideFiles)
                {
                    File.Copy(Path.Combine(folder, sideFile), Path.Combine(libraryFolder, sideFile), true);
                }
            }
            //Copiamo le libreria di terze parti
            System.Reflection.AssemblyName[] assNames = cmp.GetType().Assembly.GetReferencedAssemblies();
            for (int i = 0; i < assNames.Length; i++)
            {
                System.Reflection.AssemblyName assName = assNames[i];
                string shortName = assName.Name;
                // Framework and DCRF assemblies are skipped because they are not copied with the
                // component.
                if (shortName == "System" || shortName.StartsWith("System.") || shortName.StartsWith("DCRF.") || shortName == "mscorlib") continue;

                string fileName = shortName + ".dll";

                File.Copy(Path.Combine(folder, fileName), Path.Combine(libraryFolder, fileName), true);
            }
        }


        /// <summary>
        /// Aggiunge un componente al repository. Il descrittore contiene tutte le informazioni, compreso il fatto che la dll da 
        /// caricare si trova in una cartella di partenza. Questo metodo provvede a copiare la dll e i file collaterali (se presenti)
        /// </summary>
        /// <param name="component"></param>
        /// <param name="originalFolder"></param>
        public void AddComponent(ComponentDescriptor component, string originalFolder)
        {
            IComponent cmp = Loader.GetInstance().LoadComponent(component.MainAssembly, component.MainClass, originalFolder);
            component.Repository = this;
            component.InitFrom(cmp);
            // Resizing through Components also triggers the lazy load. The new descriptor goes
            // last, and duplicates are not checked.
            Array.Resize(ref components, Components.Length + 1);
            Components[components.Length - 1] = component;
            CopyComponentFilesToRepository(component, originalFolder, cmp);
            Save();
        }

        /// <summary>
        /// Directory.Delete throws if the versioned folder is missing, and the list and the XML
        /// then stay unchanged.
        /// </summary>
        public void DeleteComponent(ComponentDescriptor component)
        {
            string path = component.Folder;
            Directory.Delete(path, true);
            int index = Array.IndexOf(Components, component);
            if (index != -1)
            {
                // Shifts later entries left by one, so order is preserved.
                for (int i = index; i < Components.Length - 1; i++)
                {
                    Components[i] = Components[i + 1];
                }
                Array.Resize(ref components, Components.Length - 1);
            }
            Save();
        }

        [XmlIgnore]
        public string Folder
        {
            get { return folder; }
            set { folder = value; }
        }


        private ComponentDescriptor[] components = null;    //components in the repository (logical grouping informations)

        /// <summary>
        /// The setter attaches every descriptor to this repository. The getter loads from disk when
        /// the array is null.
        /// </summary>
        public ComponentDescriptor[] Components
        {
            get 
            {
                if (components == null) Load();
                return components;
            }
            set 
            {
                components = value;
                foreach (ComponentDescriptor cd in components)
                {
                    cd.Repository = this;
                }
            }
        }


        /// <summary>
        /// Salva il file di XML i propri metadati in Folder/dcrf.xml
        /// </summary>
        public void Save()
        {
            StreamWriter sw = new StreamWriter(Path.Combine(Folder, Helper.Const.RepositoryConfigFilename));
            XmlSerializer s = new XmlSerializer(typeof(Repository));
            s.Serialize(sw, this);
            sw.Close();
        }

        /// <summary>
        /// Carica i propri metadati da Folder/dcrf.xml
        /// </summary>
        public void Load()
        {
            // Throws if Folder/dcrf.xml does not exist.
            Repository temp;
            using (StreamReader reader = new StreamReader(Path.Combine(Folder, Helper.Const.RepositoryConfigFilename)))
            {
                XmlSerializer s = new XmlSerializer(typeof(Repository));
                temp = s.Deserialize(reader) as Repository;
            }

            // The deserializer fills temp, whose Folder is the constructor default, through the
            // Components setter, so the descriptors are attached to this repository again here.
            this.Components = temp.components;
        }
        public Repository()
		{
            this.folder = Path.Combine(Path.GetDirectoryName(GetType().Assembly.Location), "default");
        }
    }


}
