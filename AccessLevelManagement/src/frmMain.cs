namespace AccessLevelManagement
{
    using System;
    using System.Configuration;
    using System.Windows.Forms;

    /// <summary>
    /// The main window of Access Level Management. It opens on the login box, which CSecurity
    /// drives; after a successful login it hands the security data to CAccessLevel, which drives
    /// the users, access levels and identity items panels.
    /// </summary>
    public partial class frmMain : Form
    {
        #region frmMain Fields

        private CProductProperty oProductProperty;
        private CSecurity oSecurity;
        private CAccessLevel oAccessLevel;

        // The server's master database; CSecurity and CAccessLevel each put their own database in
        // its place.
        private string sConnectionString;

        #endregion frmMain Fields

        #region frmMain Constructors

        public frmMain()
            : this(ConfigurationManager.ConnectionStrings["SecurityDatabase"].ConnectionString)
        {
        }

        internal frmMain(string sConnectionStringValue)
        {
            InitializeComponent();

            sConnectionString = sConnectionStringValue;
            oProductProperty = new CProductProperty();

            oSecurity = new CSecurity(oProductProperty.Product, grpGroup);
            oSecurity.ConnectionString = sConnectionString;
            oSecurity.SecurityCallback += new CSecurity.DSecurityEventDelegate(oSecurity_SecurityCallback);

            this.Shown += new EventHandler(frmMain_Shown);
            this.FormClosed += new FormClosedEventHandler(frmMain_FormClosed);
        }

        #endregion frmMain Constructors

        #region frmMain Events

        private void frmMain_Shown(object sender, EventArgs e)
        {
            // On failure CSecurity tells the user and answers through SecurityCallback with Cancel.
            oSecurity.CheckSecurityDatabaseExist();
        }

        private void frmMain_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Disposed with the form, CAccessLevel's grids change selection and call DoEvents, which
            // under Mono takes Application.Run's quit message; so they go here, before it is posted.
            tabMain.Dispose();
        }

        private void oSecurity_SecurityCallback(object sender, CSecurity.CSecurityEventArgs e)
        {
            if (e.Cancel)
            {
                this.Close();
                return;
            }

            grpGroup.Visible = false;
            tabMain.Visible = true;

            // Mono binds a grid again, with new columns, the first time its page is shown; each
            // page is shown once before CAccessLevel binds the grids and sets their headers.
            foreach (TabPage tabPage in tabMain.TabPages)
            {
                tabMain.SelectedTab = tabPage;
            }
            tabMain.SelectedTab = tabUsers;

            oAccessLevel = new CAccessLevel(pnlUsers, pnlAccessLevel, pnlIdentityItems, e.SecurityData, sConnectionString);

            // The products this one depends on, separated by commas; none when empty.
            if (oProductProperty.ProductDependency.Trim().Length > 0)
            {
                foreach (string sProduct in oProductProperty.ProductDependency.Split(','))
                {
                    oAccessLevel.AddProductDependency(sProduct.Trim());
                }
            }
        }

        #endregion frmMain Events
    }
}
