/*
 * A plain record of one saved server connection, written by XmlSerializer with each public
 * property as a child element of the same name.
 */
using System;
using System.Xml.Serialization;

namespace TheraMon2Client.Models
{
    /// <summary>
    /// [Serializable] also allows binary serialization, while the XmlElement attributes control the
    /// XML output.
    /// </summary>
    [Serializable]
    public class Connection
    {
        #region Properties

        [XmlElement]
        public int Id { get; set; }

        [XmlElement]
        public string InstanceName { get; set; }

        [XmlElement]
        public string BaseUrl { get; set; }

        [XmlElement]
        public string Code { get; set; }

        /// <summary>
        /// 1 - Klinik, 2 - Studie
        /// </summary>
        [XmlElement]
        public int Type { get; set; }

        [XmlElement]
        public bool LastUsed { get; set; }

        #endregion
    }
}
