using System;
using System.IO;
using System.Xml.Serialization;
using System.Linq;
using TheraMon2Client.Models;

namespace TheraMon2Client.Db
{
    /// <summary>
    /// Single access point for the saved connections; Database stays null until Reload runs.
    /// </summary>
    public class DbManager
    {
        private static DbManager _instance = null;

        private static readonly string Path = System.IO.Path.Combine(
            System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "TheramonNg"),
            "config.xml");

        #region CTOR

        private DbManager()
        {
        }

        #endregion

        // Properties

        #region INSTANCE

        public static DbManager Instance
        {
            // Lazy creation without a lock, so the first access is expected from one thread only.
            get { return _instance ?? (_instance = new DbManager()); }
        }

        #endregion

        public ConfigDatabase Database { get; set; }

        /// <summary>
        /// Gets the next usable connection id (auto increment simulation)
        /// </summary>
        /// <returns>The next id.</returns>
        public int GetNextId()
        {
            if (Instance.Database.Connections.Count == 0)
            {
                return 1;
            }

            // Takes the highest id plus one, so ids 1, 2 and 5 give 6; gaps left by deletions are
            // never reused.
            return Instance.Database.Connections.OrderBy(c => c.Id).Last().Id + 1;
        }

        /// <summary>
        /// Checks whether the connection does exists or not
        /// </summary>
        /// <param name="address">The base address</param>
        /// <param name="accessCode">The access code</param>
        /// <returns>true if the connection exists; otherwise false.</returns>
        public bool ConnectionExists(string address, string accessCode)
        {
            if (Instance.Database.Connections.Count == 0)
            {
                return false;
            }

            // Both sides are lowercased but only the inputs are trimmed, so a stored value with
            // spaces never matches.
            var connection = Instance.Database.Connections.FirstOrDefault(c => c.BaseUrl.ToLower() == address.ToLower().Trim() && c.Code.ToLower() == accessCode.ToLower().Trim());

            return connection != null;
        }

        /// <summary>
        /// Checks whether the connection does exists or not
        /// </summary>
        /// <param name="address">The base address</param>
        /// <param name="accessCode">The access code</param>
        /// <param name="id">The connection id which should be ignored</param>
        /// <returns>true if the connection exists; otherwise false.</returns>
        public bool ConnectionExists(string address, string accessCode, int id)
        {
            if (Instance.Database.Connections.Count == 0)
            {
                return false;
            }

            // Skips the entry with the given id so that editing a connection does not count it as
            // its own duplicate.
            var connection = Instance.Database.Connections.FirstOrDefault(c => c.BaseUrl.ToLower() == address.ToLower().Trim() && c.Code.ToLower() == accessCode.ToLower().Trim() && c.Id != id);

            return connection != null;
        }

        /// <summary>
        /// Resets the last used flag
        /// </summary>
        public void ResetLastUsed()
        {
            // Returns without saving when there are no entries, so no file is created.
            if (Instance.Database.Connections.Count == 0)
            {
                return;
            }

            foreach (var connection in Instance.Database.Connections)
            {
                connection.LastUsed = false;
            }

            // Also save
            Instance.Save();
        }

        /// <summary>
        /// Reloads the whole Db
        /// </summary>
        public void Reload()
        {
            // A missing file gives an empty list instead of an error on first run.
            if (!File.Exists(Path))
            {
                Database = new ConfigDatabase();
                return;
            }

            var serializer = new XmlSerializer(typeof (ConfigDatabase));

            using (
                var textReader =
                    new StreamReader(Path))
            {
                // The whole in-memory list is replaced, and unsaved changes are lost.
                this.Database = (ConfigDatabase) serializer.Deserialize(textReader);
            }
        }

        /// <summary>
        /// Saves the whole Database
        /// </summary>
        public void Save()
        {
            // Create directory if it does not exist
            if (!Directory.Exists(System.IO.Path.GetDirectoryName(Path)))
            {
                // The folder under application data may not exist before the first save.
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
            }

            var serializer = new XmlSerializer(typeof (ConfigDatabase));

            // StreamWriter overwrites the whole file on each save.
            using (var textWriter = new StreamWriter(Path))
            {
                serializer.Serialize(textWriter, this.Database);
            }
        }
    }
}
