/*
 * Root object that DbManager reads from and writes to config.xml with XmlSerializer, holding the
 * saved connections.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using TheraMon2Client.Models;

namespace TheraMon2Client.Db
{
    [Serializable]
    public class ConfigDatabase
    {
        [XmlArray]
        [XmlArrayItem(ElementName = "Connection")]
        public List<Connection> Connections { get; set; }

        public ConfigDatabase()
        {
            // Starts empty, so a fresh database built when no file exists can be counted and added
            // to without null checks.
            this.Connections = new List<Connection>();
        }
    }
}
