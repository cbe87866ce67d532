/*
 * Shared constants; Repository saves and loads its component list as RepositoryConfigFilename
 * inside its Folder.
 */
namespace DCRF.Server.Helper
{
	public class Const
	{
		public const string RepositoryConfigFilename = "dcrf.xml";
		public const string GlobalConfigFile = "globalConfig.xml";

        public enum ExecutionPhase { Prefix = 0, Main = 1, Suffix = 2 }
        
    }
}
