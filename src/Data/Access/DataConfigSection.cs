using System.Configuration;

namespace SoldeVex.PriveBex.Data.Access
{
    /// <summary>
    /// The application config's section "SolreraDataAccess": which database the data access layer reaches.
    /// </summary>
    public class DataConfigSection : ConfigurationSection
    {
        /// <summary>
        /// Only DatabaseType has a default. The other attributes must be set in the section.
        /// </summary>
        [ConfigurationProperty("DatabaseType", DefaultValue = "SQLServer")]
        public string DatabaseType
        {
            get { return (string)this["DatabaseType"]; }
        }

        [ConfigurationProperty("Server")]
        public string Server
        {
            get { return (string)this["Server"]; }
        }

        [ConfigurationProperty("Database")]
        public string Database
        {
            get { return (string)this["Database"]; }
        }

        [ConfigurationProperty("User")]
        public string User
        {
            get { return (string)this["User"]; }
        }

        [ConfigurationProperty("Password")]
        public string Password
        {
            get { return (string)this["Password"]; }
        }
    }
}
