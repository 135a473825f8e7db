namespace TheraMon2Client.Communication.Interfaces.Models
{
    /// <summary>
    /// Common connection result communication interface model
    /// </summary>
    public class ConnectionResult
    {
        /// <summary>
        /// Connection success flag
        /// </summary>
        public bool Success { get; set; }

        /// <summary>
        /// Instance name of the connected application
        /// </summary>
        public string InstanceName { get; set; }

        /// <summary>
        /// Type of application
        /// </summary>
        public int Type { get; set; }

        /// <summary>
        /// Error message if connecting the webservice failed
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
