/*
 * Broker options that carry a folder path for a component repository.
 */
using Helper = DCRF.Interface.Helper;

namespace DCRF.Interface.Primitive
{
	public class RepositoryOptions : Helper.IComponentBrokerOptions
	{
		public string Folder;
	}
}
