/*
 * Attribute for any target that carries a database-style name and a description; both are empty
 * strings unless a constructor sets them, and neither can change afterwards. The logger reads
 * Description from the attribute on each log type to title its entries.
 */
namespace ElteTor.Aliexpress.Common.Utility
{   
    /// <summary>
    /// Contains information about an member or class field in JSON
    /// </summary>      
    [System.AttributeUsage(System.AttributeTargets.All)]
    public sealed class FieldAttribute : System.Attribute
    {
        private string _Description = string.Empty;
        private string _DBName = string.Empty;

        public FieldAttribute()
        {
        }

        public FieldAttribute(string sdbName)
        {
            this._DBName = sdbName;
        }

        public FieldAttribute(string sdbName, string description)
        {
            this._DBName = sdbName;
            this._Description = description;
        }

        public string Description
        {
            get
            {
                return this._Description;
            }
        }

        public string DBName
        {
            get
            {
                return this._DBName;
            }
        }
    }
}
