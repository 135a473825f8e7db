/*
 * Fixed placeholder view with a title and a description. Both texts are re-applied whenever the
 * language changes, and Activate and Deactivate do nothing.
 */
using System.Drawing;
using System.Windows.Forms;
using TheraMon2Client.EventAggregator;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    /// <summary>
    /// Shown while no view of a known type can be shown: for an unknown type or a failed
    /// connection.
    /// </summary>
    public class UcStart : UserControl, IView
    {
        #region Fields

        private Label lblTitle;
        private Label lblDesc;

        #endregion

        #region Constructor

        public UcStart()
        {
            InitializeComponent();
            TranslateView();
            // Re-applies the texts, so a language change takes effect while this view is shown.
            this.Subscribe(MessageType.LanguageChanged, message => TranslateView());
        }

        #endregion

        #region Methods

        private void TranslateView()
        {
            lblTitle.Text = Resources.UcStart_Title;
            lblDesc.Text = Resources.UcStart_Desc;
        }

        public void Activate()
        {
        }

        public void Deactivate()
        {
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            lblTitle = new Label();
            lblDesc = new Label();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(600, 40);
            lblTitle.TabIndex = 0;
            lblTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblDesc
            // 
            lblDesc.Dock = DockStyle.Fill;
            lblDesc.Name = "lblDesc";
            lblDesc.TabIndex = 1;
            // 
            // UcStart
            // 
            Controls.Add(lblDesc);
            Controls.Add(lblTitle);
            Name = "UcStart";
            Padding = new Padding(20);
            Size = new Size(640, 300);
            ResumeLayout(false);
        }

        #endregion
    }
}
