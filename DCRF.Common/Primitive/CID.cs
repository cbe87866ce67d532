/*
 * Identifies a component by product, identifier and version, and can carry a live object in
 * RuntimeHandle. Two CIDs are equal only if they hold the same RuntimeHandle reference and also
 * match on identifier, version and product. The hash code is built from the ToString text plus the
 * handle's hash, so it follows the same fields. IsCompatible ignores the handle and defers to the
 * version's own compatibility test.
 */
using System;
using System.Runtime;

namespace DCRF.Common.Primitive
{
    [Serializable]
    public class CID
    {
        public string Identifier;

        public ComponentVersion ComponentVersion;


        public string Product = "General";
        /// <summary>
        /// Holds whatever live object a helper attaches to this CID; while it is set, equality and
        /// hashing depend on it.
        /// </summary>
        public object RuntimeHandle = null;



        public override bool Equals(object obj)
        {
            if (obj is CID)
            {
                CID cid = obj as CID;
                // Both operands are typed object, so this compares references; two CIDs that
                // differ only in which object they hold are unequal.
                if (this.RuntimeHandle != cid.RuntimeHandle)
                    return false;
                return this.Identifier == cid.Identifier && this.ComponentVersion == cid.ComponentVersion && this.Product == cid.Product;
            }

            return false;
        }

        public static bool operator ==(CID v1, CID v2)
        {
            // The casts to object stop this operator from calling itself; both null gives true,
            // and only v2 null gives false through Equals.
            if ((object)v1 != null)
                return v1.Equals(v2);
            else if ((object)v2 == null)
                return true;

            return false;
        }

        public static bool operator !=(CID v1, CID v2)
        {
            return !(v1 == v2);
        }

        /// <summary>
        /// The handle is copied by reference, so the copy points at the same live object and
        /// compares equal to the source.
        /// </summary>
        public void InitFrom(CID v)
        {
            this.Identifier = v.Identifier;
            this.ComponentVersion = v.ComponentVersion;
            this.Product = v.Product;
            this.RuntimeHandle = v.RuntimeHandle;
        }

        public override int GetHashCode()
        {
            string id = this.ToString();
            int hash = id.GetHashCode();
            if (this.RuntimeHandle != null)
                hash += this.RuntimeHandle.GetHashCode();
            return hash;
        }

        public bool IsCompatible(CID c)
        {
            // Unlike Equals, this ignores RuntimeHandle and accepts any version that
            // ComponentVersion.IsCompatible allows.
            return this.Identifier == c.Identifier && this.Product == c.Product && this.ComponentVersion.IsCompatible(c.ComponentVersion);
        }


        public CID()
        {
        }

        /// <summary>
        /// The CID of a block id at version 1.0, product "General", as a broker finds blocks.
        /// </summary>
        public static CID New(string id)
        {
            // The two-argument constructor leaves Product at its "General" default.
            return new CID(id, new ComponentVersion(1, 0));
        }

        public CID(string id, ComponentVersion version, string product)
        {

            Identifier = id;
            Product = product;
            ComponentVersion = version;

        }

        public CID(string id, ComponentVersion version)
        {
            Identifier = id;
            ComponentVersion = version;
        }

        public override string ToString()
        {
            return this.Product + "." + this.Identifier + "(v" + this.ComponentVersion.ToString(4) + ")";
        }

    }
}
