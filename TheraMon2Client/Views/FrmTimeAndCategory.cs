/*
 * Shows a time passed in through SetTime and a drop-down of the fixed category keys, displayed
 * with their localized texts. On OK, the caller reads GetSelectedCategoryId, which turns the
 * selected key into a Guid with MD5. The category texts are read once, in the constructor.
 * TranslateView does not refresh them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using TheraMon2Client.Properties;

namespace TheraMon2Client.Views
{
    /// <summary>
    /// Shows the activation time of a chip being registered and lets the user confirm it with the
    /// chip's category.
    /// </summary>
    public class FrmTimeAndCategory : Form
    {
        #region Fields

        /// <summary>
        /// The categories, named by their resource texts.
        /// </summary>
        private static readonly string[] Categories =
        {
            "Cat10", "Cat11", "Cat12", "Cat13", "Cat20", "Cat21", "Cat22", "Cat23", "Cat24",
            "Cat30", "Cat31", "Cat32", "Cat33", "Cat34", "Cat35", "Cat99", "CatHeadGear"
        };

        private Label lblTitle;
        private Label lblTime;
        private Label lblSelect;
        private ComboBox comboBoxCategory;
        private Label lblDesc;
        private Panel panelButtons;
        private Button btnOk;
        private Button btnCancel;

        #endregion

        #region Constructor

        public FrmTimeAndCategory()
        {
            InitializeComponent();
            TranslateView();

            comboBoxCategory.DisplayMember = "Value";
            // Each item pairs the key with its resource text in Resources.Culture, and
            // DisplayMember "Value" makes the list show the text.
            comboBoxCategory.Items.AddRange(Categories.Select(c => (object)new KeyValuePair<string, string>(c, Resources.ResourceManager.GetString(c, Resources.Culture))).ToArray());
            // Index 0 is preselected, and the DropDownList style allows no free text. SelectedItem
            // is therefore never null, so the cast in GetSelectedCategoryId holds.
            comboBoxCategory.SelectedIndex = 0;
        }

        #endregion

        #region Methods

        public void SetTime(DateTime time)
        {
            // "g" is the current culture's short date plus short time, without seconds.
            lblTime.Text = time.ToString("g");
        }

        /// <summary>
        /// Each category has a fixed id, made from its name, so the server always sees the same id
        /// for the same category.
        /// </summary>
        public Guid GetSelectedCategoryId()
        {
            // The key is hashed, not the display text, so the id does not change with the
            // language.
            var category = ((KeyValuePair<string, string>)comboBoxCategory.SelectedItem).Key;
            using (var md5 = MD5.Create())
            {
                // MD5 yields exactly the 16 bytes the Guid constructor needs, and the same key
                // always gives the same Guid. The Guid's string form does not show the hash bytes
                // in their original order, because its first fields are read little-endian.
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(category)));
            }
        }

        private void TranslateView()
        {
            Text = Resources.Confirm_Title;
            lblTitle.Text = Resources.Confirm_Title;
            lblSelect.Text = Resources.Confirm_SelectBracer;
            lblDesc.Text = Resources.Confirm_Desc;
            btnOk.Text = Resources.Common_Confirm;
            btnCancel.Text = Resources.Common_Cancel;
        }

        #endregion

        #region Designer

        private void InitializeComponent()
        {
            lblTitle = new Label();
            lblTime = new Label();
            lblSelect = new Label();
            comboBoxCategory = new ComboBox();
            lblDesc = new Label();
            panelButtons = new Panel();
            btnOk = new Button();
            btnCancel = new Button();
            panelButtons.SuspendLayout();
            SuspendLayout();
            // 
            // lblTitle
            // 
            lblTitle.Dock = DockStyle.Top;
            lblTitle.Font = new Font("Microsoft Sans Serif", 10.25F, FontStyle.Bold, GraphicsUnit.Point, 0);
            lblTitle.Name = "lblTitle";
            lblTitle.Size = new Size(424, 25);
            lblTitle.TabIndex = 0;
            // 
            // lblTime
            // 
            lblTime.Dock = DockStyle.Top;
            lblTime.Name = "lblTime";
            lblTime.Size = new Size(424, 25);
            lblTime.TabIndex = 1;
            // 
            // lblSelect
            // 
            lblSelect.Dock = DockStyle.Top;
            lblSelect.Name = "lblSelect";
            lblSelect.Size = new Size(424, 20);
            lblSelect.TabIndex = 2;
            // 
            // comboBoxCategory
            // 
            comboBoxCategory.Dock = DockStyle.Top;
            comboBoxCategory.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxCategory.Name = "comboBoxCategory";
            comboBoxCategory.TabIndex = 3;
            // 
            // lblDesc
            // 
            lblDesc.Dock = DockStyle.Fill;
            lblDesc.Name = "lblDesc";
            lblDesc.Padding = new Padding(0, 10, 0, 0);
            lblDesc.TabIndex = 4;
            // 
            // panelButtons
            // 
            panelButtons.Controls.Add(btnOk);
            panelButtons.Controls.Add(btnCancel);
            panelButtons.Dock = DockStyle.Bottom;
            panelButtons.Name = "panelButtons";
            panelButtons.Size = new Size(424, 25);
            panelButtons.TabIndex = 5;
            // 
            // btnOk
            // 
            btnOk.AutoSize = true;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Dock = DockStyle.Right;
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(75, 25);
            btnOk.TabIndex = 6;
            btnOk.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            btnCancel.AutoSize = true;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.Dock = DockStyle.Right;
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(75, 25);
            btnCancel.TabIndex = 7;
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // FrmTimeAndCategory
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = btnCancel;
            ClientSize = new Size(444, 260);
            Controls.Add(lblDesc);
            Controls.Add(panelButtons);
            Controls.Add(comboBoxCategory);
            Controls.Add(lblSelect);
            Controls.Add(lblTime);
            Controls.Add(lblTitle);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FrmTimeAndCategory";
            Padding = new Padding(10);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            panelButtons.ResumeLayout(false);
            panelButtons.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
