/*
 * Holds a name string and a value string as a mutable value-type pair.
 */
namespace ElteTor.Aliexpress.Common.Utility
{
    public struct PrimitiveMap
    {
        public string name;

        public string value;
    }
}
