using TheraMon2Client.Communication.Interfaces;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    /// <summary>
    /// FrmEditConnection for a connection not stored yet: saving a tested connection adds it.
    /// </summary>
    public class FrmNewConnection : FrmEditConnection
    {
        public FrmNewConnection(ICommunicationService communicationService)
            : base(0, communicationService)
        {
            Text = Resources.FrmNewConnection_Title;
        }

        /// <summary>
        /// Id of the connection added, once the dialog ends with OK.
        /// </summary>
        public int NewConnectionId
        {
            get { return ConnectionId; }
        }
    }
}
