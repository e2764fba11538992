namespace Framework
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Configuration;
    using System.IO;
    using System.Resources;
    using System.Windows.Forms;

    /// <summary>
    /// The Studio shell's main window. CLayoutBuilder lays it out; the products named in the
    /// settings are loaded through CLoader, each shown as the Product pad with Log Off and a
    /// navigator page paired with a workspace page by the product's name as Tag. The menu choices
    /// come back through ProductMenuEvent.
    /// </summary>
    public partial class frmMain : Form
    {
        #region frmMain Fields

        private CLayoutBuilder oLayoutBuilder;

        // One loader for each product that loaded, in the order of the settings.
        private List<CLoader> lstProductLoaders;

        private ResourceManager rmFramework;

        #endregion frmMain Fields

        #region frmMain Constructors

        public frmMain()
        {
            InitializeComponent();

            rmFramework = new ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());
            rmFramework.IgnoreCase = false;

            lstProductLoaders = new List<CLoader>();

            oLayoutBuilder = new CLayoutBuilder(this, LayoutTheme.StandardWithMenuTool);

            // CLayoutBuilder raises the event without a null check, so the handler is attached
            // before any menu choice can be made.
            oLayoutBuilder.ProductMenuEvent += new CLayoutBuilder.DProductMenuEventDelegate(oLayoutBuilder_ProductMenuEvent);

            this.Shown += new EventHandler(frmMain_Shown);
        }

        #endregion frmMain Constructors

        #region frmMain Events

        private void frmMain_Shown(object sender, EventArgs e)
        {
            // The products load once the shell is on screen, so a product that fails is reported
            // over the open shell.
            LoadProducts(ConfigurationManager.AppSettings, Application.StartupPath);
        }

        private void oLayoutBuilder_ProductMenuEvent(object sender, CLayoutBuilder.CProductMenuEventArgs e)
        {
            switch (e.ProductMenuMessageValue)
            {
                case CLayoutBuilder.FrameworkMessage.ViewHideNavigator:

                case CLayoutBuilder.FrameworkMessage.ViewShowNavigator:

                    // CLayoutBuilder has already collapsed or restored the navigator and set the
                    // check on View > Navigator; the shell keeps nothing of its own about it.
                    break;

                case CLayoutBuilder.FrameworkMessage.HelpAbout:

                    ShowAbout();

                    break;

                case CLayoutBuilder.FrameworkMessage.ProductLogOff:

                    // CLayoutBuilder has already asked for confirmation.
                    LogOff();

                    break;

                default:

                    break;
            }
        }

        #endregion frmMain Events

        #region Products

        /// <summary>
        /// Loads the products of the list: "Products" names them, separated by commas, and each
        /// name's ".AssemblyPath", ".AssemblyName" and ".AssemblyClassName" keys carry the rest of
        /// what CAssemblySite holds. The assembly path is relative to sStartupPath, the folder of
        /// Framework.exe.
        /// </summary>
        internal void LoadProducts(NameValueCollection nvcSettings, string sStartupPath)
        {
            // Settings without "Products" load nothing.
            string[] sProductNames = (nvcSettings["Products"] ?? "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            foreach (string sProductName in sProductNames)
            {
                CAssemblySite _AssemblySite = new CAssemblySite();

                _AssemblySite.Name = sProductName.Trim();

                _AssemblySite.sStartupPath = sStartupPath;

                _AssemblySite.sProductName = sProductName.Trim();

                // LoadFile rejects relative paths, so the path is made absolute here. A product
                // without its keys is left to CLoader, which reports it.
                _AssemblySite.sAssemblyPath = Path.GetFullPath(Path.Combine(sStartupPath, nvcSettings[_AssemblySite.sProductName + ".AssemblyPath"] ?? ""));

                _AssemblySite.sAssemblyName = nvcSettings[_AssemblySite.sProductName + ".AssemblyName"];

                _AssemblySite.sAssemblyClassName = nvcSettings[_AssemblySite.sProductName + ".AssemblyClassName"];

                LoadProduct(_AssemblySite);
            }
        }

        /// <summary>
        /// Loads one product and shows it: the Product pad with its Text and Log Off, a navigator
        /// page with its Text and ToolTip, and a workspace page with its Title and information.
        /// Both pages carry the product name as Tag, so selecting one selects the other. A product
        /// that CLoader cannot load is reported with CLoader's message and left out.
        /// </summary>
        private void LoadProduct(CAssemblySite _AssemblySite)
        {
            CLoader _Loader;

            try
            {
                _Loader = new CLoader(_AssemblySite.sStartupPath, _AssemblySite.sProductName, _AssemblySite.sAssemblyPath, _AssemblySite.sAssemblyName, _AssemblySite.sAssemblyClassName);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            lstProductLoaders.Add(_Loader);

            string sText = GetProductValue(_Loader, "Text");

            string sToolTip = GetProductValue(_Loader, "ToolTip");

            string sTitle = GetProductValue(_Loader, "Title");

            //
            //  Product pad
            //
            oLayoutBuilder.AddProductMainMenuPad(sText);

            oLayoutBuilder.AddProductMainMenuLogOff();

            //
            //  navigator page
            //
            Label lblNavigator = new Label();

            lblNavigator.Name = "lblNavigator" + _AssemblySite.sProductName;

            lblNavigator.Dock = DockStyle.Fill;

            lblNavigator.Text = sText;

            tipMain.SetToolTip(lblNavigator, sToolTip);

            oLayoutBuilder.AddNavigatorControl(lblNavigator, "pagNavigator" + _AssemblySite.sProductName, sText, _AssemblySite.sProductName, false);

            //
            //  workspace page
            //
            Label lblWorkspace = new Label();

            lblWorkspace.Name = "lblWorkspace" + _AssemblySite.sProductName;

            lblWorkspace.Dock = DockStyle.Fill;

            lblWorkspace.Text = GetProductInformation(_Loader);

            // The focus on the workspace page brings its navigator page along.
            oLayoutBuilder.AddWorkspaceControl(lblWorkspace, "pagWorkspace" + _AssemblySite.sProductName, sTitle, _AssemblySite.sProductName, true);
        }

        /// <summary>
        /// Unloads every product and returns the shell to its bare menus.
        /// </summary>
        private void LogOff()
        {
            foreach (CLoader _Loader in lstProductLoaders)
            {
                _Loader.UnLoad();
            }

            lstProductLoaders.Clear();

            tipMain.RemoveAll();

            oLayoutBuilder.ResetAll();
        }

        private void ShowAbout()
        {
            string sAbout = "";

            foreach (CLoader _Loader in lstProductLoaders)
            {
                sAbout += GetProductInformation(_Loader) + "\r\n\r\n";
            }

            if (lstProductLoaders.Count == 0)
            {
                sAbout = GetResourceText("message_no_product", "No product is loaded.");
            }

            MessageBox.Show(sAbout.Trim(), this.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// The product's Title, Version, Company and Copyright, read by name.
        /// </summary>
        private string GetProductInformation(CLoader _Loader)
        {
            return String.Format(GetResourceText("message_product_information", "{0}\r\nVersion {1}\r\n{2}\r\n{3}"), GetProductValue(_Loader, "Title"), GetProductValue(_Loader, "Version"), GetProductValue(_Loader, "Company"), GetProductValue(_Loader, "Copyright"));
        }

        /// <summary>
        /// A property the product does not have reads as empty.
        /// </summary>
        private string GetProductValue(CLoader _Loader, string sPropertyName)
        {
            Object oValue = "";

            _Loader.GetValueOF(sPropertyName, typeof(String), ref oValue);

            return Convert.ToString(oValue);
        }

        private string GetResourceText(string sKey, string sDefault)
        {
            try
            {
                // GetObject returns null for a missing key, so ToString throws and the default
                // is used, as in CLayoutBuilder.
                return rmFramework.GetObject(sKey).ToString();
            }
            catch
            {
                return sDefault;
            }
        }

        #endregion Products
    }
}
