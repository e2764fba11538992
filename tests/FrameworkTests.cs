/*
 * Tests the Studio shell: frmMain and the layout CLayoutBuilder builds on a host form, products
 * loaded from Framework.exe.config settings through CLoader, and the menu actions View >
 * Navigator, Help > About and Log Off. Settings are read straight from the config file into a
 * NameValueCollection, so a test can alter them before passing them to LoadProducts. Modal message
 * boxes are answered through AnswerMessageBox, which also requires that exactly one box was shown.
 * Most tests use a fresh frmMain or a bare Form inside using, so each starts from a newly built
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Framework;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The Studio shell: frmMain laid out by CLayoutBuilder, its products loaded through CLoader
    /// from the product list of Framework.exe.config (copied beside the tests with
    /// AccessLevelManagement.exe). CLoader joins paths with a backslash, so these run with
    /// MONO_IOMAP=all. The collection keeps these off the other Windows Forms tests, whose
    /// message box timers would answer these boxes.
    /// </summary>
    [Collection("Windows Forms")]
    public class FrameworkTests
    {
        #region Helpers

        /// <summary>
        /// The test output folder, where Framework.exe.config and AccessLevelManagement.exe are
        /// read from and products are loaded.
        /// </summary>
        private static string sBinPath = AppDomain.CurrentDomain.BaseDirectory;

        /// <summary>
        /// The appSettings of Framework's own App.config, as frmMain reads them at start.
        /// </summary>
        private static NameValueCollection ReadFrameworkSettings()
        {
            // A key that appears twice in the config ends up with the value of its last
            // occurrence.
            NameValueCollection nvcSettings = new NameValueCollection();

            XmlDocument xmlConfig = new XmlDocument();
            xmlConfig.Load(Path.Combine(sBinPath, "Framework.exe.config"));

            foreach (XmlElement xmlAdd in xmlConfig.SelectNodes("/configuration/appSettings/add"))
            {
                nvcSettings[xmlAdd.GetAttribute("key")] = xmlAdd.GetAttribute("value");
            }

            return nvcSettings;
        }

        /// <summary>
        /// Runs aShow, which opens one modal MessageBox, answers it with enAnswer and returns its
        /// text.
        /// </summary>
        private static string AnswerMessageBox(Action aShow, DialogResult enAnswer)
        {
            // Assert.Single fails the test unless exactly one box was recorded, so a call that
            // shows none or several boxes is caught here.
            string sMessage = Assert.Single(CMessageBoxAnswer.Answer(aShow, enAnswer));

            // Only the text after the first '|' is kept; a string with no '|' gives IndexOf -1 and
            // so is returned whole.
            return sMessage.Substring(sMessage.IndexOf('|') + 1);
        }

        private static ToolStripMenuItem FindMenuItem(frmMain frmShell, string sPadName, string sItemName)
        {
            // A missing pad or item gives a null from the indexer, so the test fails with an
            // exception rather than an assertion.
            return (ToolStripMenuItem)((ToolStripMenuItem)frmShell.MainMenuStrip.Items[sPadName]).DropDownItems[sItemName];
        }

        private static TabControl FindTabControl(Form frmHost, string sName)
        {
            // Searches all nested controls; indexing [0] throws when no control has that name.
            return (TabControl)frmHost.Controls.Find(sName, true)[0];
        }

        private static List<string> MenuPadNames(Form frmHost)
        {
            // Names come in menu order, so comparing against an array checks both which pads exist
            // and where they sit.
            List<string> lstNames = new List<string>();

            foreach (ToolStripItem mnuPad in frmHost.MainMenuStrip.Items)
            {
                lstNames.Add(mnuPad.Name);
            }

            return lstNames;
        }

        private static CLoader NewProductLoader(string sClassName)
        {
            // Loads AccessLevelManagement.exe from the output folder, with sClassName as the class
            // to create.
            return new CLoader(sBinPath, "AccessLevelManagement", Path.GetFullPath(sBinPath), "AccessLevelManagement.exe", sClassName);
        }

        #endregion

        #region Start
        [Fact]
        public void Start_LaysOutMenuToolbarStatusAndTabs()
        {
            using (frmMain frmShell = new frmMain())
            {
                // A shell with no product loaded has only these three pads, which later tests use
                // as the reset state.
                Assert.Equal(new[] { "mnuMainView", "mnuMainTools", "mnuMainHelp" }, MenuPadNames(frmShell));
                Assert.Equal("&View", frmShell.MainMenuStrip.Items["mnuMainView"].Text);
                Assert.Equal("&Navigator", FindMenuItem(frmShell, "mnuMainView", "mnuMainViewNavigator").Text);
                Assert.Equal("&About", FindMenuItem(frmShell, "mnuMainHelp", "mnuMainHelpAbout").Text);

                SplitContainer splMain = (SplitContainer)frmShell.Controls.Find("splMain", true)[0];
                // The navigator tabs sit on the split's left panel and the workspace tabs on its
                // right, which is what collapsing Panel1 hides.
                Assert.Same(splMain.Panel1, FindTabControl(frmShell, "tabNavigatorMain").Parent);
                Assert.Same(splMain.Panel2, FindTabControl(frmShell, "tabWorkspaceMain").Parent);
                Assert.IsType<ToolStrip>(frmShell.Controls.Find("tlbMain", true)[0]);
                Assert.IsType<StatusStrip>(frmShell.Controls.Find("stsMain", true)[0]);
            }
        }
        #endregion

        #region View > Navigator
        [Fact]
        public void ViewNavigator_HidesThenShowsAndTellsTheHost()
        {
            using (Form frmHost = new Form())
            {
                CLayoutBuilder oLayoutBuilder = new CLayoutBuilder(frmHost, LayoutTheme.StandardWithMenuTool);
                List<CLayoutBuilder.FrameworkMessage> lstMessages = new List<CLayoutBuilder.FrameworkMessage>();
                oLayoutBuilder.ProductMenuEvent += delegate (object sender, CLayoutBuilder.CProductMenuEventArgs e) { lstMessages.Add(e.ProductMenuMessageValue); };

                SplitContainer splMain = (SplitContainer)frmHost.Controls.Find("splMain", true)[0];
                ToolStripMenuItem mnuNavigator = (ToolStripMenuItem)((ToolStripMenuItem)frmHost.MainMenuStrip.Items["mnuMainView"]).DropDownItems["mnuMainViewNavigator"];

                // Each click toggles Panel1Collapsed and the item's check mark together, and
                // raises one ProductMenuEvent.
                mnuNavigator.PerformClick();
                Assert.True(splMain.Panel1Collapsed);
                Assert.False(mnuNavigator.Checked);

                mnuNavigator.PerformClick();
                Assert.False(splMain.Panel1Collapsed);
                Assert.True(mnuNavigator.Checked);

                // One message per click, in click order: hide, then show.
                Assert.Equal(2, lstMessages.Count);
                Assert.Equal(CLayoutBuilder.FrameworkMessage.ViewHideNavigator, lstMessages[0]);
                Assert.Equal(CLayoutBuilder.FrameworkMessage.ViewShowNavigator, lstMessages[1]);
            }
        }
        #endregion

        #region Help > About
        [Fact]
        public void HelpAbout_ShowsTheLoadedProductsTitleVersionAndCopyright()
        {
            using (frmMain frmShell = new frmMain())
            {
                // Loads the products named in the real config, so About has one product to
                // describe.
                frmShell.LoadProducts(ReadFrameworkSettings(), sBinPath);

                string sAbout = AnswerMessageBox(FindMenuItem(frmShell, "mnuMainHelp", "mnuMainHelpAbout").PerformClick, DialogResult.OK);

                AccessLevelManagement.CProductProperty oProduct = new AccessLevelManagement.CProductProperty();
                Assert.Contains(oProduct.Title, sAbout);
                Assert.Contains("Version " + oProduct.Version, sAbout);
                Assert.Contains(oProduct.Copyright, sAbout);
            }
        }
        #endregion

        #region Products
        [Fact]
        public void Products_LoadFromTheSettingsWithPadAndPairedPages()
        {
            using (frmMain frmShell = new frmMain())
            {
                frmShell.Show();

                // A second product from the same assembly gives two page pairs to switch between.
                NameValueCollection nvcSettings = ReadFrameworkSettings();
                // "Copy" is added to the Products list and given the AccessLevelManagement
                // assembly keys, so the same class loads a second time under another key.
                nvcSettings["Products"] += ",Copy";
                nvcSettings["Copy.AssemblyPath"] = nvcSettings["AccessLevelManagement.AssemblyPath"];
                nvcSettings["Copy.AssemblyName"] = nvcSettings["AccessLevelManagement.AssemblyName"];
                nvcSettings["Copy.AssemblyClassName"] = nvcSettings["AccessLevelManagement.AssemblyClassName"];
                frmShell.LoadProducts(nvcSettings, sBinPath);

                AccessLevelManagement.CProductProperty oProduct = new AccessLevelManagement.CProductProperty();
                Assert.Equal(oProduct.Text, frmShell.MainMenuStrip.Items["mnuMainProduct"].Text);
                // A loaded product adds its own pad, named mnuMainProduct, with a Log Off item.
                Assert.NotNull(((ToolStripMenuItem)frmShell.MainMenuStrip.Items["mnuMainProduct"]).DropDownItems["mnuMainProductLogOff"]);

                TabControl tabNavigatorMain = FindTabControl(frmShell, "tabNavigatorMain");
                TabControl tabWorkspaceMain = FindTabControl(frmShell, "tabWorkspaceMain");
                // Page names are the side's prefix plus the product key from the settings, and
                // each page's Tag is that key.
                TabPage pagNavigator = tabNavigatorMain.TabPages["pagNavigatorAccessLevelManagement"];
                TabPage pagWorkspace = tabWorkspaceMain.TabPages["pagWorkspaceAccessLevelManagement"];
                Assert.Equal(oProduct.Text, pagNavigator.Text);
                Assert.Equal(oProduct.Title, pagWorkspace.Text);
                Assert.Equal("AccessLevelManagement", pagNavigator.Tag);
                Assert.Equal("AccessLevelManagement", pagWorkspace.Tag);
                Assert.Contains(oProduct.Company, pagWorkspace.Controls[0].Text);

                // The last product loaded has the focus, and each side follows the other.
                Assert.Equal("Copy", tabNavigatorMain.SelectedTab.Tag);
                // Selecting a page on one side selects the page with the same key on the other
                // side, in both directions.
                tabNavigatorMain.SelectedTab = pagNavigator;
                Assert.Same(pagWorkspace, tabWorkspaceMain.SelectedTab);
                tabWorkspaceMain.SelectedTab = tabWorkspaceMain.TabPages["pagWorkspaceCopy"];
                Assert.Same(tabNavigatorMain.TabPages["pagNavigatorCopy"], tabNavigatorMain.SelectedTab);
            }
        }

        [Fact]
        public void Products_WrongClassIsReportedAndTheShellOpensWithoutIt()
        {
            using (frmMain frmShell = new frmMain())
            {
                NameValueCollection nvcSettings = ReadFrameworkSettings();
                // A class name the assembly does not contain.
                nvcSettings["AccessLevelManagement.AssemblyClassName"] = "AccessLevelManagement.CNoSuchProperty";

                string sMessage = AnswerMessageBox(delegate { frmShell.LoadProducts(nvcSettings, sBinPath); }, DialogResult.OK);

                Assert.StartsWith("Can not find Class AccessLevelManagement.CNoSuchProperty", sMessage);
                // After the failure the shell keeps its empty layout: no product pad and no tabs.
                Assert.Equal(new[] { "mnuMainView", "mnuMainTools", "mnuMainHelp" }, MenuPadNames(frmShell));
                Assert.Equal(0, FindTabControl(frmShell, "tabNavigatorMain").TabCount);

                // A product named without its keys is reported too, and the others load.
                nvcSettings = ReadFrameworkSettings();
                // The second name has no keys in the settings; LoadProducts is called again on the
                // same shell, which after the failed load above still had no pages.
                nvcSettings["Products"] = "AccessLevelManagement, AccessLevelManagment";

                sMessage = AnswerMessageBox(delegate { frmShell.LoadProducts(nvcSettings, sBinPath); }, DialogResult.OK);

                Assert.NotEqual("", sMessage);
                // The product with keys still loads, so one navigator page results.
                Assert.Equal(1, FindTabControl(frmShell, "tabNavigatorMain").TabCount);
            }
        }
        #endregion

        #region Log Off
        [Fact]
        public void LogOff_AfterTheConfirmBoxUnloadsAndResetsTheShell()
        {
            using (frmMain frmShell = new frmMain())
            {
                frmShell.LoadProducts(ReadFrameworkSettings(), sBinPath);
                ToolStripMenuItem mnuLogOff = FindMenuItem(frmShell, "mnuMainProduct", "mnuMainProductLogOff");

                // The click opens a confirm box, and the Yes answer carries out the log off.
                string sConfirm = AnswerMessageBox(mnuLogOff.PerformClick, DialogResult.Yes);

                Assert.Equal("Log off and close the loaded products?", sConfirm);
                // The shell returns to its empty layout, with the View > Navigator item rebuilt.
                Assert.Equal(new[] { "mnuMainView", "mnuMainTools", "mnuMainHelp" }, MenuPadNames(frmShell));
                Assert.NotNull(FindMenuItem(frmShell, "mnuMainView", "mnuMainViewNavigator"));
                Assert.Equal(0, FindTabControl(frmShell, "tabNavigatorMain").TabCount);
                Assert.Equal(0, FindTabControl(frmShell, "tabWorkspaceMain").TabCount);

                // The products are gone from the shell's list too.
                string sAbout = AnswerMessageBox(FindMenuItem(frmShell, "mnuMainHelp", "mnuMainHelpAbout").PerformClick, DialogResult.OK);
                // About reads the shell's product list, so this shows the list is emptied as well
                // as the pages.
                Assert.Equal("No product is loaded.", sAbout);
            }
        }
        #endregion

        #region CLoader rules
        [Fact]
        public void CLoader_MissingPropertyReadsFalseAndLeavesTheValue()
        {
            CLoader oLoader = NewProductLoader("AccessLevelManagement.CProductProperty");

            Object oValue = "unchanged";
            // An unknown property returns false and leaves the ref argument as it was.
            Assert.False(oLoader.GetValueOF("NoSuchProperty", typeof(String), ref oValue));
            Assert.Equal("unchanged", oValue);

            // A known property returns true and writes its value into the ref argument.
            Assert.True(oLoader.GetValueOF("Product", typeof(String), ref oValue));
            Assert.Equal("AccessLevelManagement", oValue);

            // The loader is released by hand, since these tests do not dispose it.
            oLoader.UnLoad();
        }

        [Fact]
        public void CLoader_ClassNameMatchingOnlyIgnoringCaseLoadsAndReads()
        {
            // CreateInstance and GetType both ignore case, so the accessors work.
            CLoader oLoader = NewProductLoader("accesslevelmanagement.cproductproperty");

            Object oValue = null;
            Assert.True(oLoader.GetValueOF("Product", typeof(String), ref oValue));
            Assert.Equal("AccessLevelManagement", oValue);

            oLoader.UnLoad();
        }
        #endregion

        #region CLayoutBuilder rules
        [Fact]
        public void AddWorkspaceControl_ExistingNameKeepsTheFirstPage()
        {
            using (Form frmHost = new Form())
            {
                CLayoutBuilder oLayoutBuilder = new CLayoutBuilder(frmHost, LayoutTheme.StandardWithMenuTool);
                Label lblFirst = new Label();
                Label lblSecond = new Label();

                // Both calls use the page name "pagProduct"; the second is ignored.
                oLayoutBuilder.AddWorkspaceControl(lblFirst, "pagProduct", "First", "tagFirst", false);
                oLayoutBuilder.AddWorkspaceControl(lblSecond, "pagProduct", "Second", "tagSecond", false);

                TabControl tabWorkspaceMain = FindTabControl(frmHost, "tabWorkspaceMain");
                Assert.Equal(1, tabWorkspaceMain.TabCount);
                Assert.Equal("First", tabWorkspaceMain.TabPages[0].Text);
                Assert.Equal("tagFirst", tabWorkspaceMain.TabPages[0].Tag);
                Assert.Same(lblFirst, tabWorkspaceMain.TabPages[0].Controls[0]);
                // The second label never gets a parent, so nothing of it reaches the workspace.
                Assert.Null(lblSecond.Parent);
            }
        }

        [Fact]
        public void AddMainMenuPad_GoesAheadOfToolsAndHelpWithItsItemsCleared()
        {
            using (Form frmHost = new Form())
            {
                CLayoutBuilder oLayoutBuilder = new CLayoutBuilder(frmHost, LayoutTheme.StandardWithMenuTool);
                // A product pad goes first, ahead of View.
                oLayoutBuilder.AddProductMainMenuPad("Product");

                ToolStripMenuItem mnuPad = new ToolStripMenuItem("Pad");
                mnuPad.Name = "mnuPad";
                mnuPad.DropDownItems.Add("Item");
                oLayoutBuilder.AddMainMenuPad(mnuPad);

                // The new pad lands after View and ahead of Tools and Help.
                Assert.Equal(new[] { "mnuMainProduct", "mnuMainView", "mnuPad", "mnuMainTools", "mnuMainHelp" }, MenuPadNames(frmHost));
                // The item added before the call is gone: the pad's drop-down items are cleared
                // when it is added.
                Assert.Equal(0, mnuPad.DropDownItems.Count);
            }
        }
        #endregion
    }
}
