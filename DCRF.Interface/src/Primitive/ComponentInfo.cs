/*
 * Describes a component with a handle and descriptive fields, and the constructor always supplies
 * a handle for InitFrom to copy into.
 */
using System;


namespace DCRF.Interface.Primitive
{

    [Serializable]

    public class ComponentInfo
    {
        public CID ComponentHandle;
        public string FriendlyName;
        public string Company;
        public DateTime ReleaseDate;
        public string Comments;

        public ComponentInfo()
        {
            this.ComponentHandle = new CID();
        }
        


        public void InitFrom(ComponentInfo inf)
        {
            FriendlyName = inf.FriendlyName;
            Company = inf.Company;
            ReleaseDate = inf.ReleaseDate;
            Comments = inf.Comments;
            // Copies into the existing handle object instead of sharing the source's.
            ComponentHandle.InitFrom(inf.ComponentHandle);
        }
    }



}
