/*
 * Binds the SolreraDataAccess config section to the connection settings that
 * DatabaseFactory.Create hands to DbAccess.
 */
namespace SoldeVex.PriveBex.Data.Access
{
    using System.Configuration;

    /// <summary>
    /// The "SolreraDataAccess" section of the application's config file: where the database is.
    /// </summary>
    public class DataConfigSection : ConfigurationSection
    {
        /// <summary>
        /// DbAccess only checks this to decide whether EXECUTE is rewritten to CALL. The connection
        /// is a MySqlConnection whatever this says.
        /// </summary>
        [ConfigurationProperty("DatabaseType", DefaultValue = "MariaDB")]
        public string DatabaseType { get { return (string)this["DatabaseType"]; } }

        /// <summary>
        /// If a required attribute is missing from the section, the configuration system throws
        /// when the section is read.
        /// </summary>
        [ConfigurationProperty("Server", IsRequired = true)]
        public string Server { get { return (string)this["Server"]; } }

        [ConfigurationProperty("Database", IsRequired = true)]
        public string Database { get { return (string)this["Database"]; } }

        [ConfigurationProperty("User", IsRequired = true)]
        public string User { get { return (string)this["User"]; } }

        [ConfigurationProperty("Password", IsRequired = true)]
        public string Password { get { return (string)this["Password"]; } }
    }
}
