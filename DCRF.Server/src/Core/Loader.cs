using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization.Formatters;
using DCRF.Client;						//contiene i tipi qui referenziati
using DCRF.Server.Metadata;

namespace DCRF.Server.Core
{
    /// <summary>
    /// singleton class that hides the way the Framework Core finds
    /// a component. If the actual component can not be loaded
    /// throws an exception
    /// </summary>
    public class Loader
    {
        private static Loader _instance = new Loader();

        protected Loader()
        {
        }

        public static Loader GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// Carica il componente specificato dal descrittore, cercando le dlls
        /// nella cartella del componente nel repository.
        /// </summary>
        /// <param name="component"></param>
        /// <returns></returns>
        public IComponent LoadComponent(ComponentDescriptor component)
        {
            // AssemblyFilePath is already rooted, so Path.Combine in the overload returns it
            // unchanged.
            return LoadComponent(
                component.AssemblyFilePath,
                component.MainClass,
                component.Folder);
        }

        /// <summary>
        /// Carica il componente a partire dai suoi nomi specificati nel descrittore. Questo metodo
        /// gestisce il caricamento conservativo delle dlls. Accetta la cartella da cui partire per
        /// cercare gli oggetti
        /// </summary>
        public IComponent LoadComponent(string assemblyName, string className, string folder)
        {
            string fileName = Path.Combine(folder, assemblyName);
            Assembly assembly = null;
            if (Assembly.GetExecutingAssembly().GetName().Name.ToLower() == assemblyName.ToLower())
            {
                assembly = Assembly.GetExecutingAssembly();
            }
            else
            {
                assembly = Assembly.LoadFile(fileName);
            }

            // Resolves referenced assemblies from the folders recorded below, because LoadFile
            // gives no probing path for them.
            AppDomain.CurrentDomain.AssemblyResolve -= new ResolveEventHandler(CurrentDomain_AssemblyResolve);
            AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);


            //registra dove si trovano le assembly referenziate dal componente.
            AssemblyName[] names = assembly.GetReferencedAssemblies();
            for (int i = 0; i < names.Length; i++)
            {
                AssemblyName an = names[i];
                // Framework assemblies resolve by the normal probing and are not mapped.
                if (an.Name.ToLower() == "mscorlib" || an.Name == "System" || an.Name.StartsWith("System.")) continue;

                string fullName = an.FullName;
                // Maps each reference's full name to this folder in AppDomain data. A later load
                // of the same reference name overwrites the folder.
                AppDomain.CurrentDomain.SetData(fullName, folder);
            }

            // CreateInstance returns null for an unknown class name, and that null also fails the
            // IComponent check.
            object component = assembly.CreateInstance(className);
            if (!(component is IComponent))
            {
                throw new Exception("Invalid component. Components' main classes must implement IComponent");
            }
            return component as IComponent;
        }

        private Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            string fullName = args.Name;
            object info = AppDomain.CurrentDomain.GetData(fullName);

            if (info != null)
            {
                string shortName = fullName.Split(',')[0] + ".dll";
                return Assembly.LoadFile(Path.Combine(info.ToString(), shortName));
            }
            return null;
        }
    }
}
