namespace AccessLevelManagement
{
    using System.Drawing;
    using System.Windows.Forms;
    using System.Resources;

    partial class frmMain
    {
        #region frmMain Controls

        private System.ComponentModel.IContainer components = null;

        // login
        private GroupBox grpGroup;
        private Label lblUserName;
        private TextBox txtUserName;
        private Label lblPassword;
        private TextBox txtPassword;
        private Button btnLogin;
        private Button btnCancel;

        // the three pages that CAccessLevel drives after login
        private TabControl tabMain;
        private TabPage tabUsers;
        private TabPage tabAccessLevel;
        private TabPage tabIdentityItems;
        private Panel pnlUsers;
        private Panel pnlAccessLevel;
        private Panel pnlIdentityItems;

        #endregion frmMain Controls

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region frmMain Layout

        /// <summary>
        /// Builds the form: the login group box in the middle, and the tab control with the users,
        /// access levels and identity items panels, hidden until the login succeeds. Every control
        /// takes its text from the resource key equal to its name.
        /// </summary>
        private void InitializeComponent()
        {
            // controls initializing
            components = new System.ComponentModel.Container();

            grpGroup = new GroupBox();

            tabMain = new TabControl();

            tabUsers = new TabPage();

            tabAccessLevel = new TabPage();

            tabIdentityItems = new TabPage();

            pnlUsers = new Panel();

            pnlAccessLevel = new Panel();

            pnlIdentityItems = new Panel();

            this.SuspendLayout();

            //  frmMain
            this.Name = "frmMain";

            this.Text = GetLanguageText(this.Name);

            this.ClientSize = new Size(960, 620);

            this.MinimumSize = new Size(800, 560);

            this.StartPosition = FormStartPosition.CenterScreen;

            //  building layout
            BuildLoginGroup();

            BuildUsersPanel();

            BuildAccessLevelPanel();

            BuildIdentityItemsPanel();

            //  tabMain
            tabMain.Name = "tabMain";

            tabMain.Dock = DockStyle.Fill;

            tabMain.Visible = false;

            tabUsers.Name = "tabUsers";

            tabUsers.Text = GetLanguageText(tabUsers.Name);

            tabUsers.Controls.Add(pnlUsers);

            tabAccessLevel.Name = "tabAccessLevel";

            tabAccessLevel.Text = GetLanguageText(tabAccessLevel.Name);

            tabAccessLevel.Controls.Add(pnlAccessLevel);

            tabIdentityItems.Name = "tabIdentityItems";

            tabIdentityItems.Text = GetLanguageText(tabIdentityItems.Name);

            tabIdentityItems.Controls.Add(pnlIdentityItems);

            tabMain.TabPages.AddRange(new TabPage[] { tabUsers, tabAccessLevel, tabIdentityItems });

            //  finishing
            this.Controls.Add(tabMain);

            this.Controls.Add(grpGroup);

            this.ResumeLayout(true);
        }

        private void BuildLoginGroup()
        {
            // controls initializing
            lblUserName = new Label();

            txtUserName = new TextBox();

            lblPassword = new Label();

            txtPassword = new TextBox();

            btnLogin = new Button();

            btnCancel = new Button();

            grpGroup.SuspendLayout();

            //  grpGroup
            grpGroup.Name = "grpGroup";

            grpGroup.Text = GetLanguageText(grpGroup.Name);

            grpGroup.Size = new Size(340, 150);

            grpGroup.Location = new Point((this.ClientSize.Width - grpGroup.Width) / 2, (this.ClientSize.Height - grpGroup.Height) / 2);

            // no anchor keeps the box in the middle when the form is resized
            grpGroup.Anchor = AnchorStyles.None;

            //  user name and password
            SetLabel(lblUserName, "lblUserName", 16, 32);

            txtUserName.Name = "txtUserName";

            txtUserName.Location = new Point(130, 29);

            txtUserName.Size = new Size(190, 20);

            SetLabel(lblPassword, "lblPassword", 16, 64);

            txtPassword.Name = "txtPassword";

            txtPassword.Location = new Point(130, 61);

            txtPassword.Size = new Size(190, 20);

            txtPassword.PasswordChar = '*';

            //  buttons
            SetButton(btnLogin, "btnLogin");

            btnLogin.Location = new Point(130, 104);

            SetButton(btnCancel, "btnCancel");

            btnCancel.Location = new Point(226, 104);

            //  finishing
            grpGroup.Controls.AddRange(new Control[] { lblUserName, txtUserName, lblPassword, txtPassword, btnLogin, btnCancel });

            grpGroup.ResumeLayout(true);
        }

        private void BuildUsersPanel()
        {
            // controls initializing
            GroupBox grpUsersFields = new GroupBox();

            FlowLayoutPanel flpUsersButtons = new FlowLayoutPanel();

            SplitContainer splUsers = new SplitContainer();

            DataGridView grdUsersUsers = new DataGridView();

            DataGridView grdUsersAccessLevel = new DataGridView();

            TextBox txtUsersUserName = new TextBox();

            TextBox txtUsersPassword = new TextBox();

            TextBox txtUsersConfirmPassword = new TextBox();

            MaskedTextBox mtxUsersIPAddress = new MaskedTextBox();

            CheckBox chkUsersIPProtected = new CheckBox();

            pnlUsers.SuspendLayout();

            //  pnlUsers
            pnlUsers.Name = "pnlUsers";

            pnlUsers.Dock = DockStyle.Fill;

            //  grpUsersFields
            grpUsersFields.Name = "grpUsersFields";

            grpUsersFields.Text = GetLanguageText(grpUsersFields.Name);

            grpUsersFields.Dock = DockStyle.Top;

            grpUsersFields.Height = 112;

            SetLabel(new Label(), "lblUsersUserName", 12, 26, grpUsersFields);

            SetTextBox(txtUsersUserName, "txtUsersUserName", 150, 23, 60, grpUsersFields);

            SetLabel(new Label(), "lblUsersPassword", 12, 53, grpUsersFields);

            SetTextBox(txtUsersPassword, "txtUsersPassword", 150, 50, 60, grpUsersFields);

            txtUsersPassword.PasswordChar = '*';

            SetLabel(new Label(), "lblUsersConfirmPassword", 12, 80, grpUsersFields);

            SetTextBox(txtUsersConfirmPassword, "txtUsersConfirmPassword", 150, 77, 60, grpUsersFields);

            txtUsersConfirmPassword.PasswordChar = '*';

            SetCheckBox(chkUsersIPProtected, "chkUsersIPProtected", 380, 23, grpUsersFields);

            SetLabel(new Label(), "lblUsersIPAddress", 380, 53, grpUsersFields);

            // no mask: the address is read back with IPAddress.Parse, which rejects the blanks a
            // dotted mask leaves in short groups
            mtxUsersIPAddress.Name = "mtxUsersIPAddress";

            mtxUsersIPAddress.Location = new Point(500, 50);

            mtxUsersIPAddress.Size = new Size(160, 20);

            grpUsersFields.Controls.Add(mtxUsersIPAddress);

            //  flpUsersButtons
            SetButtonsPanel(flpUsersButtons, "flpUsersButtons", "btnUsersAdd", "btnUsersEdit", "btnUsersDelete", "btnUsersSetPassword", "btnUsersSave", "btnUsersCancel");

            //  grdUsersUsers and grdUsersAccessLevel
            splUsers.Name = "splUsers";

            splUsers.Dock = DockStyle.Fill;

            // a size before the splitter is placed; the dock then stretches both halves
            splUsers.Size = new Size(940, 420);

            SetGrid(grdUsersUsers, "grdUsersUsers", splUsers.Panel1);

            SetGrid(grdUsersAccessLevel, "grdUsersAccessLevel", splUsers.Panel2);

            //  finishing
            pnlUsers.Controls.Add(splUsers);

            pnlUsers.Controls.Add(grpUsersFields);

            pnlUsers.Controls.Add(flpUsersButtons);

            splUsers.SplitterDistance = 460;

            pnlUsers.ResumeLayout(true);
        }

        private void BuildAccessLevelPanel()
        {
            // controls initializing
            GroupBox grpAccessLevelsFields = new GroupBox();

            FlowLayoutPanel flpAccessLevelsButtons = new FlowLayoutPanel();

            SplitContainer splAccessLevel = new SplitContainer();

            DataGridView grdAccessLevelAccessLevels = new DataGridView();

            TreeView treAccessLevelIdentityItems = new TreeView();

            ContextMenuStrip cmnAccessLevelTreeItems = new ContextMenuStrip(components);

            ImageList imlAccessLevelTreeStates = new ImageList(components);

            MaskedTextBox mtxAccessLevelCode = new MaskedTextBox();

            TextBox txtAccessLevelName = new TextBox();

            TextBox txtAccessLevelDescription = new TextBox();

            pnlAccessLevel.SuspendLayout();

            //  pnlAccessLevel
            pnlAccessLevel.Name = "pnlAccessLevel";

            pnlAccessLevel.Dock = DockStyle.Fill;

            //  grpAccessLevelsFields
            grpAccessLevelsFields.Name = "grpAccessLevelsFields";

            grpAccessLevelsFields.Text = GetLanguageText(grpAccessLevelsFields.Name);

            grpAccessLevelsFields.Dock = DockStyle.Top;

            grpAccessLevelsFields.Height = 112;

            SetLabel(new Label(), "lblAccessLevelCode", 12, 26, grpAccessLevelsFields);

            // the code is parsed with int.Parse
            mtxAccessLevelCode.Name = "mtxAccessLevelCode";

            mtxAccessLevelCode.Mask = "999999999";

            mtxAccessLevelCode.Location = new Point(150, 23);

            mtxAccessLevelCode.Size = new Size(100, 20);

            grpAccessLevelsFields.Controls.Add(mtxAccessLevelCode);

            SetLabel(new Label(), "lblAccessLevelName", 12, 53, grpAccessLevelsFields);

            SetTextBox(txtAccessLevelName, "txtAccessLevelName", 150, 50, 50, grpAccessLevelsFields);

            SetLabel(new Label(), "lblAccessLevelDescription", 12, 80, grpAccessLevelsFields);

            SetTextBox(txtAccessLevelDescription, "txtAccessLevelDescription", 150, 77, 50, grpAccessLevelsFields);

            txtAccessLevelDescription.Width = 360;

            //  flpAccessLevelsButtons
            SetButtonsPanel(flpAccessLevelsButtons, "flpAccessLevelsButtons", "btnAccessLevelAdd", "btnAccessLevelEdit", "btnAccessLevelDelete", "btnAccessLevelSave", "btnAccessLevelCancel");

            //  cmnAccessLevelTreeItems
            cmnAccessLevelTreeItems.Name = "cmnAccessLevelTreeItems";

            cmnAccessLevelTreeItems.Items.Add(NewMenuItem("cmnAccessLevelTreeItemsToggleSelection"));

            cmnAccessLevelTreeItems.Items.Add(NewMenuItem("cmnAccessLevelTreeItemsSelectAll"));

            cmnAccessLevelTreeItems.Items.Add(NewMenuItem("cmnAccessLevelTreeItemsDeselectAll"));

            cmnAccessLevelTreeItems.Items.Add(new ToolStripSeparator());

            cmnAccessLevelTreeItems.Items.Add(NewMenuItem("cmnAccessLevelTreeItemsExpandAll"));

            cmnAccessLevelTreeItems.Items.Add(NewMenuItem("cmnAccessLevelTreeItemsCollapseAll"));

            //  imlAccessLevelTreeStates: state 0 is a granted right, state 1 a refused one
            imlAccessLevelTreeStates.ImageSize = new Size(16, 16);

            imlAccessLevelTreeStates.Images.Add(NewStateImage(ButtonState.Checked));

            imlAccessLevelTreeStates.Images.Add(NewStateImage(ButtonState.Normal));

            //  treAccessLevelIdentityItems
            treAccessLevelIdentityItems.Name = "treAccessLevelIdentityItems";

            treAccessLevelIdentityItems.Dock = DockStyle.Fill;

            treAccessLevelIdentityItems.HideSelection = false;

            treAccessLevelIdentityItems.StateImageList = imlAccessLevelTreeStates;

            treAccessLevelIdentityItems.ContextMenuStrip = cmnAccessLevelTreeItems;

            //  grdAccessLevelAccessLevels
            splAccessLevel.Name = "splAccessLevel";

            splAccessLevel.Dock = DockStyle.Fill;

            // a size before the splitter is placed; the dock then stretches both halves
            splAccessLevel.Size = new Size(940, 420);

            SetGrid(grdAccessLevelAccessLevels, "grdAccessLevelAccessLevels", splAccessLevel.Panel1);

            splAccessLevel.Panel2.Controls.Add(treAccessLevelIdentityItems);

            //  finishing
            pnlAccessLevel.Controls.Add(splAccessLevel);

            pnlAccessLevel.Controls.Add(grpAccessLevelsFields);

            pnlAccessLevel.Controls.Add(flpAccessLevelsButtons);

            splAccessLevel.SplitterDistance = 460;

            pnlAccessLevel.ResumeLayout(true);
        }

        private void BuildIdentityItemsPanel()
        {
            // controls initializing
            TableLayoutPanel tlpIdentityItems = new TableLayoutPanel();

            GroupBox grpIdentitiesFields = new GroupBox();

            FlowLayoutPanel flpIdentitiesButtons = new FlowLayoutPanel();

            DataGridView grdIdentityItems = new DataGridView();

            MaskedTextBox mtxIdentityCode = new MaskedTextBox();

            TextBox txtIdentityName = new TextBox();

            TextBox txtIdentityDescription = new TextBox();

            CheckBox chkIsParent = new CheckBox();

            ComboBox cmbParentName = new ComboBox();

            string[] sRights = new string[] { "Select", "Insert", "Delete", "Update", "Report", "Print", "Open", "Save", "New", "Import", "Export", "Exit", "Execute" };

            pnlIdentityItems.SuspendLayout();

            //  pnlIdentityItems
            pnlIdentityItems.Name = "pnlIdentityItems";

            pnlIdentityItems.Dock = DockStyle.Fill;

            //  grpIdentitiesFields
            grpIdentitiesFields.Name = "grpIdentitiesFields";

            grpIdentitiesFields.Text = GetLanguageText(grpIdentitiesFields.Name);

            grpIdentitiesFields.Dock = DockStyle.Fill;

            SetLabel(new Label(), "lblIdentityCode", 12, 26, grpIdentitiesFields);

            // the code is parsed with int.Parse and shown modulo 100000000
            mtxIdentityCode.Name = "mtxIdentityCode";

            mtxIdentityCode.Mask = "99999999";

            mtxIdentityCode.Location = new Point(150, 23);

            mtxIdentityCode.Size = new Size(100, 20);

            grpIdentitiesFields.Controls.Add(mtxIdentityCode);

            SetLabel(new Label(), "lblIdentityName", 12, 53, grpIdentitiesFields);

            SetTextBox(txtIdentityName, "txtIdentityName", 150, 50, 50, grpIdentitiesFields);

            SetLabel(new Label(), "lblIdentityDescription", 12, 80, grpIdentitiesFields);

            SetTextBox(txtIdentityDescription, "txtIdentityDescription", 150, 77, 50, grpIdentitiesFields);

            txtIdentityDescription.Width = 360;

            SetCheckBox(chkIsParent, "chkIsParent", 560, 23, grpIdentitiesFields);

            SetLabel(new Label(), "lblParentName", 560, 53, grpIdentitiesFields);

            cmbParentName.Name = "cmbParentName";

            cmbParentName.DropDownStyle = ComboBoxStyle.DropDownList;

            cmbParentName.Location = new Point(680, 50);

            cmbParentName.Size = new Size(220, 21);

            grpIdentitiesFields.Controls.Add(cmbParentName);

            // the rights an identity item offers, seven in the first row and six in the second
            for (int nIndex = 0; nIndex < sRights.Length; nIndex++)
            {
                SetCheckBox(new CheckBox(), "chkAccessLevelCan" + sRights[nIndex], 12 + (nIndex % 7) * 128, 112 + (nIndex / 7) * 26, grpIdentitiesFields);
            }

            //  flpIdentitiesButtons
            SetButtonsPanel(flpIdentitiesButtons, "flpIdentitiesButtons", "btnIdentityAdd", "btnIdentityEdit", "btnIdentityDelete", "btnIdentitySave", "btnIdentityCancel");

            flpIdentitiesButtons.Dock = DockStyle.Fill;

            //  grdIdentityItems
            SetGrid(grdIdentityItems, "grdIdentityItems", null);

            //  tlpIdentityItems: the fields, the list and the buttons one under the other
            tlpIdentityItems.Name = "tlpIdentityItems";

            tlpIdentityItems.Dock = DockStyle.Fill;

            tlpIdentityItems.ColumnCount = 1;

            tlpIdentityItems.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));

            tlpIdentityItems.RowCount = 3;

            tlpIdentityItems.RowStyles.Add(new RowStyle(SizeType.Absolute, 176F));

            tlpIdentityItems.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));

            tlpIdentityItems.RowStyles.Add(new RowStyle(SizeType.Absolute, 40F));

            tlpIdentityItems.Controls.Add(grpIdentitiesFields, 0, 0);

            tlpIdentityItems.Controls.Add(grdIdentityItems, 0, 1);

            tlpIdentityItems.Controls.Add(flpIdentitiesButtons, 0, 2);

            //  finishing
            pnlIdentityItems.Controls.Add(tlpIdentityItems);

            pnlIdentityItems.ResumeLayout(true);
        }

        #endregion frmMain Layout

        #region frmMain Layout Helpers

        private string GetLanguageText(string sKey)
        {
            ResourceManager LanguageData = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", System.Reflection.Assembly.GetExecutingAssembly());
            LanguageData.IgnoreCase = false;

            return LanguageData.GetObject(sKey).ToString().Trim();
        }

        private void SetLabel(Label lblLabel, string sName, int nLeft, int nTop)
        {
            lblLabel.Name = sName;

            lblLabel.Text = GetLanguageText(sName);

            lblLabel.Location = new Point(nLeft, nTop);

            lblLabel.AutoSize = true;
        }

        private void SetLabel(Label lblLabel, string sName, int nLeft, int nTop, Control conParent)
        {
            SetLabel(lblLabel, sName, nLeft, nTop);

            conParent.Controls.Add(lblLabel);
        }

        private void SetTextBox(TextBox txtTextBox, string sName, int nLeft, int nTop, int nMaxLength, Control conParent)
        {
            txtTextBox.Name = sName;

            txtTextBox.Location = new Point(nLeft, nTop);

            txtTextBox.Size = new Size(200, 20);

            // the stored procedures take nchar(60) user names and passwords, nchar(50) names
            txtTextBox.MaxLength = nMaxLength;

            conParent.Controls.Add(txtTextBox);
        }

        private void SetCheckBox(CheckBox chkCheckBox, string sName, int nLeft, int nTop, Control conParent)
        {
            chkCheckBox.Name = sName;

            chkCheckBox.Text = GetLanguageText(sName);

            chkCheckBox.Location = new Point(nLeft, nTop);

            chkCheckBox.AutoSize = true;

            conParent.Controls.Add(chkCheckBox);
        }

        private void SetButton(Button btnButton, string sName)
        {
            btnButton.Name = sName;

            btnButton.Text = GetLanguageText(sName);

            btnButton.Size = new Size(96, 27);
        }

        private void SetButtonsPanel(FlowLayoutPanel flpButtons, string sName, params string[] sButtonNames)
        {
            flpButtons.Name = sName;

            flpButtons.Dock = DockStyle.Bottom;

            flpButtons.Height = 38;

            flpButtons.Padding = new Padding(4);

            foreach (string sButtonName in sButtonNames)
            {
                Button btnButton = new Button();

                SetButton(btnButton, sButtonName);

                if (sButtonName.Equals("btnUsersSetPassword"))
                {
                    btnButton.Width = 120;
                }

                flpButtons.Controls.Add(btnButton);
            }
        }

        private void SetGrid(DataGridView grdGrid, string sName, Control conParent)
        {
            grdGrid.Name = sName;

            grdGrid.Dock = DockStyle.Fill;

            // CAccessLevel reads the chosen row through SelectedRows and every row's cells, so a
            // grid selects one whole row and holds no new-row line
            grdGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;

            grdGrid.MultiSelect = false;

            grdGrid.AllowUserToAddRows = false;

            grdGrid.AllowUserToDeleteRows = false;

            grdGrid.RowHeadersVisible = false;

            if (conParent != null)
            {
                conParent.Controls.Add(grdGrid);
            }
        }

        private ToolStripMenuItem NewMenuItem(string sName)
        {
            ToolStripMenuItem mnuItem = new ToolStripMenuItem();

            mnuItem.Name = sName;

            mnuItem.Text = GetLanguageText(sName);

            return mnuItem;
        }

        private Image NewStateImage(ButtonState enState)
        {
            Bitmap bmpState = new Bitmap(16, 16);

            using (Graphics grpState = Graphics.FromImage(bmpState))
            {
                grpState.Clear(Color.Transparent);

                ControlPaint.DrawCheckBox(grpState, new Rectangle(1, 1, 14, 14), enState | ButtonState.Flat);
            }

            return bmpState;
        }

        #endregion frmMain Layout Helpers
    }
}
