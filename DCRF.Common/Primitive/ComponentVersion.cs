/*
 * Wraps a System.Version with only major and minor set, compares versions by value and judges
 * compatibility by the major version alone.
 */
using System;

namespace DCRF.Common.Primitive
{
    /// <summary>
    /// The version in a CID: equal by value, compatible within one major version.
    /// </summary>
    [Serializable]
    public class ComponentVersion
    {
        private Version version;

        public ComponentVersion(int major, int minor)
        {
            // Build and revision are fixed at 0, so two versions are equal exactly when major and
            // minor match.
            version = new Version(major, minor, 0, 0);
        }

        public bool IsCompatible(ComponentVersion v)
        {
            // Versions 2.1 and 2.7 are compatible, 2.1 and 3.0 are not, and null is never
            // compatible.
            return (object)v != null && version.Major == v.version.Major;
        }

        public string ToString(int fieldCount)
        {
            return version.ToString(fieldCount);
        }

        public override bool Equals(object obj)
        {
            ComponentVersion v = obj as ComponentVersion;
            // The cast to object avoids calling the == overload below.
            return (object)v != null && version.Equals(v.version);
        }

        public override int GetHashCode()
        {
            return version.GetHashCode();
        }

        public static bool operator ==(ComponentVersion v1, ComponentVersion v2)
        {
            // object.Equals handles null: two nulls are equal, one null is not, and otherwise it
            // calls the override.
            return Equals(v1, v2);
        }

        public static bool operator !=(ComponentVersion v1, ComponentVersion v2)
        {
            return !Equals(v1, v2);
        }
    }
}
