/*
 * Builds and then edits the main window of a Windows Forms application. The window holds a
 * container with a menu strip, a tool strip and a status strip, and a split panel with a navigator
 * tab control on the left and a workspace tab control on the right. The constructor lays out the
 * controls and adds standard View, Tools and Help menus. Callers then add a Product pad, tab
 * pages, hosted controls, menu items and strip items through the public methods, while menu clicks
 * are reported outward through ProductMenuEvent as a FrameworkMessage. Selecting a tab in either
 * tab control selects the tab with the same Tag in the other, and ResetAll strips the window back
 * to its standard menus.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Framework
{
    /// <summary>
    /// Holds references to one form and to the strip, split and tab controls it places on that
    /// form; every public method works on these shared controls, so one instance should own one
    /// main form.
    /// </summary>
    class CLayoutBuilder
    {
        /// <summary>
        /// Set once in the constructor; both the constructor and BuildFrameworkGUI branch on it to
        /// decide whether the standard structure and menus are built at all.
        /// </summary>
        private LayoutTheme _LayoutTheme;

        /// <summary>
        /// The window being laid out, supplied by the caller and never replaced;
        /// BuildStandardStructure clears its existing child controls before adding the container.
        /// </summary>
        private Form frmMain;

        // main controls
        private ToolStripContainer tscMain;

        private MenuStrip mnuMain;

        /// <summary>
        /// Holds caller-supplied buttons; it sits in the top panel under the menu, and ResetAll
        /// empties it.
        /// </summary>
        private ToolStrip tlbMain;

        private StatusStrip stsMain;

        /// <summary>
        /// Panel1 holds the navigator tabs and Panel2 the workspace tabs; collapsing Panel1 is how
        /// the navigator is hidden.
        /// </summary>
        private SplitContainer splMain;

        /// <summary>
        /// Workspace pages are paired with navigator pages through equal trimmed Tag strings.
        /// </summary>
        private TabControl tabWorkspaceMain;

        /// <summary>
        /// Navigator pages are paired with workspace pages through equal trimmed Tag strings.
        /// </summary>
        private TabControl tabNavigatorMain;

        /// <summary>
        /// Creates a new ProductMenu Layout with a fixed and standard structure.
        /// </summary>
        /// <param name="frmMainRef">the main form of the application.</param>
        public CLayoutBuilder(Form frmMainRef, LayoutTheme _LayoutThemeValue)
        {
            // The theme must be stored before the switch below and before BuildFrameworkGUI, which
            // branches on it again.
            _LayoutTheme = _LayoutThemeValue;

            this.frmMain = frmMainRef;

            //  controls initializing
            tscMain = new ToolStripContainer();

            mnuMain = new MenuStrip();

            tlbMain = new ToolStrip();

            stsMain = new StatusStrip();

            splMain = new SplitContainer();

            tabWorkspaceMain = new TabControl();

            tabNavigatorMain = new TabControl();

            //  building layout
            switch (_LayoutTheme)
            {
                // Only the standard theme, and any value not listed, builds the layout.
                // ExpandWorkspace and DockedWindow create the controls but never place them on the
                // form, so the methods that look controls up by name under the form will not find
                // them there.
                case LayoutTheme.StandardWithMenuTool:

                    BuildStandardStructure();

                    break;

                case LayoutTheme.ExpandWorkspace:

                    break;

                case LayoutTheme.DockedWindow:

                    break;

                default:

                    BuildStandardStructure();

                    break;
            }

            // Runs after the structure exists, because the menu builders add pads to mnuMain and
            // suspend and resume layout on the form.
            BuildFrameworkGUI();
        }

        /// <summary>
        /// Adds the View, Tools and Help pads for the same themes that got the standard structure;
        /// each builder appends, so the bar reads View, Tools, Help until a Product pad is inserted
        /// at index 0.
        /// </summary>
        private void BuildFrameworkGUI()
        {
            switch (_LayoutTheme)
            {
                case LayoutTheme.StandardWithMenuTool:

                    AddStandardViewMenu();

                    AddStandardToolsMenu();

                    AddStandardHelpMenu();

                    break;

                case LayoutTheme.ExpandWorkspace:

                    break;

                case LayoutTheme.DockedWindow:

                    break;

                default:

                    AddStandardViewMenu();

                    AddStandardToolsMenu();

                    AddStandardHelpMenu();

                    break;
            }

        }

        /// <summary>
        /// Creates a View pad whose only item, Navigator, starts checked and toggles the navigator
        /// panel.
        /// </summary>
        private void AddStandardViewMenu()
        {
            // Each builder opens its own resource manager on the Framework.Properties.Framework
            // resources of this assembly; with IgnoreCase false, the lookup key, the item Name,
            // must match the resource key in case.
            System.Resources.ResourceManager _ResourceManager = new System.Resources.ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());

            _ResourceManager.IgnoreCase = false;

            // controls initializing
            ToolStripMenuItem mnuMainView = new ToolStripMenuItem();

            ToolStripMenuItem mnuMainViewNavigator = new ToolStripMenuItem();

            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            //  mnuMainView
            mnuMainView.DropDownItems.AddRange(new ToolStripItem[] {
            mnuMainViewNavigator});

            mnuMainView.Name = "mnuMainView";

            mnuMainView.Size = new System.Drawing.Size(40, 20);

            // If the lookup fails or returns null, ToString or the lookup throws, and the catch
            // falls back to the built-in English text; the ampersand marks the access-key letter.
            try
            {
                mnuMainView.Text = _ResourceManager.GetObject(mnuMainView.Name).ToString().Trim();
            }
            catch
            {
                mnuMainView.Text = "&View";
            }

            // mnuMainViewNavigator
            mnuMainViewNavigator.Name = "mnuMainViewNavigator";

            mnuMainViewNavigator.Size = new System.Drawing.Size(103, 22);

            try
            {
                mnuMainViewNavigator.Text = _ResourceManager.GetObject(mnuMainViewNavigator.Name).ToString().Trim();
            }
            catch
            {
                mnuMainViewNavigator.Text = "&Navigator";
            }

            // Starts checked to match the visible Panel1 of splMain; the click handler relies on
            // Checked mirroring the panel state.
            mnuMainViewNavigator.Checked = true;

            mnuMainViewNavigator.Click += new System.EventHandler(mnuMainViewNavigator_Click);

            //  finishing
            mnuMain.Items.Add(mnuMainView);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Flips the Navigator item and the panel together, where checked means Panel1 is shown.
        /// Example: the item is checked, the user clicks, it becomes unchecked, Panel1 collapses
        /// and ViewHideNavigator is raised.
        /// </summary>
        private void mnuMainViewNavigator_Click(object sender, EventArgs e)
        {
            CProductMenuEventArgs _ProductMenuEventArgs = new CProductMenuEventArgs();

            // The item is fetched by Name through the menu collections rather than from a field,
            // so renaming mnuMainView or mnuMainViewNavigator breaks this lookup.
            if (((System.Windows.Forms.ToolStripMenuItem)((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDown.Items["mnuMainViewNavigator"]).Checked)
            {
                ((System.Windows.Forms.ToolStripMenuItem)((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDown.Items["mnuMainViewNavigator"]).Checked = false;

                _ProductMenuEventArgs.ProductMenuMessageValue = FrameworkMessage.ViewHideNavigator;

                splMain.Panel1Collapsed = true;
            }
            else
            {
                ((System.Windows.Forms.ToolStripMenuItem)((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDown.Items["mnuMainViewNavigator"]).Checked = true;

                _ProductMenuEventArgs.ProductMenuMessageValue = FrameworkMessage.ViewShowNavigator;

                splMain.Panel1Collapsed = false;
            }

            // The event is invoked without a null check, so a subscriber must be attached before
            // the user can click this item.
            ProductMenuEvent(this, _ProductMenuEventArgs);
        }

        /// <summary>
        /// Adds an empty Tools pad; callers fill it with AddToToolsMenuPad, and ResetAll empties it
        /// again.
        /// </summary>
        private void AddStandardToolsMenu()
        {
            System.Resources.ResourceManager _ResourceManager = new System.Resources.ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());

            _ResourceManager.IgnoreCase = false;

            // controls initializing
            ToolStripMenuItem mnuMainTools = new ToolStripMenuItem();

            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            //  mnuMainTools
            mnuMainTools.Name = "mnuMainTools";

            mnuMainTools.Size = new System.Drawing.Size(40, 20);

            try
            {
                mnuMainTools.Text = _ResourceManager.GetObject(mnuMainTools.Name).ToString().Trim();
            }
            catch
            {
                mnuMainTools.Text = "&Tools";
            }

            //  finishing
            mnuMain.Items.Add(mnuMainTools);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Adds the Help pad with an About item; ResetAll keeps this pad and its items unchanged.
        /// </summary>
        private void AddStandardHelpMenu()
        {
            System.Resources.ResourceManager _ResourceManager = new System.Resources.ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());

            _ResourceManager.IgnoreCase = false;

            // controls initializing
            ToolStripMenuItem mnuMainHelp = new ToolStripMenuItem();

            ToolStripMenuItem mnuMainHelpAbout = new ToolStripMenuItem();

            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            //  mnuMainHelp
            mnuMainHelp.DropDownItems.AddRange(new ToolStripItem[] {
            mnuMainHelpAbout});

            mnuMainHelp.Name = "mnuMainHelp";

            mnuMainHelp.Size = new System.Drawing.Size(40, 20);

            try
            {
                mnuMainHelp.Text = _ResourceManager.GetObject(mnuMainHelp.Name).ToString().Trim();
            }
            catch
            {
                mnuMainHelp.Text = "&Help";
            }

            //mnuMainHelpAbout
            mnuMainHelpAbout.Name = "mnuMainHelpAbout";

            mnuMainHelpAbout.Size = new System.Drawing.Size(103, 22);

            try
            {
                mnuMainHelpAbout.Text = _ResourceManager.GetObject(mnuMainHelpAbout.Name).ToString().Trim();
            }
            catch
            {
                mnuMainHelpAbout.Text = "&About";
            }

            mnuMainHelpAbout.Click += new System.EventHandler(mnuMainHelpAbout_Click);

            //  finishing
            mnuMain.Items.Add(mnuMainHelp);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Raises HelpAbout only; showing any dialog is left to the subscriber.
        /// </summary>
        private void mnuMainHelpAbout_Click(object sender, EventArgs e)
        {
            CProductMenuEventArgs _ProductMenuEventArgs = new CProductMenuEventArgs(FrameworkMessage.HelpAbout);

            ProductMenuEvent(this, _ProductMenuEventArgs);
        }

        /// <summary>
        /// The only outward channel of the class. It carries the FrameworkMessage for Navigator
        /// toggles, About, Log Off and SetNavigatorWorkspaceProperties(bool).
        /// </summary>
        public event DProductMenuEventDelegate ProductMenuEvent = null;

        /// <summary>
        /// Event data holding one FrameworkMessage; the parameterless constructor starts at None,
        /// so the caller sets the value before raising.
        /// </summary>
        public class CProductMenuEventArgs
        {
            private FrameworkMessage _ProductMenuMessage;

            public FrameworkMessage ProductMenuMessageValue
            {
                get { return _ProductMenuMessage; }

                set { _ProductMenuMessage = value; }
            }

            public CProductMenuEventArgs()
            {
                _ProductMenuMessage = FrameworkMessage.None;
            }

            public CProductMenuEventArgs(FrameworkMessage enProductMenuMessage)
            {
                _ProductMenuMessage = enProductMenuMessage;
            }
        }
        /// <summary>
        /// Signature of ProductMenuEvent handlers; every raise in this class passes the builder
        /// itself as sender.
        /// </summary>
        public delegate void DProductMenuEventDelegate(object sender, CProductMenuEventArgs e);
        /// <summary>
        /// Messages sent through ProductMenuEvent; None is only the default of a fresh event
        /// argument.
        /// </summary>
        public enum FrameworkMessage
        {
            None,

            ProductLogOff,

            ViewHideNavigator,

            ViewShowNavigator,

            HelpAbout
        }

        /// <summary>
        /// Inserts a pad named mnuMainProduct at index 0, ahead of View, Tools and Help. It must
        /// exist before AddProductMainMenuLogOff or any AddToProductMenuPad call, because those
        /// find it by that name. The text comes from the caller, not from resources.
        /// </summary>
        public void AddProductMainMenuPad(string sProductText)
        {
            System.Resources.ResourceManager _ResourceManager = new System.Resources.ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());

            _ResourceManager.IgnoreCase = false;

            ToolStripMenuItem mnuMainProduct = new ToolStripMenuItem();

            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuMainProduct.Name = "mnuMainProduct";

            mnuMainProduct.Size = new System.Drawing.Size(40, 20);

            try
            {
                mnuMainProduct.Text = sProductText;
            }
            catch
            {
                mnuMainProduct.Text = "&Product";
            }

            // Calling this twice adds two pads with the same Name; lookups by that key return the
            // first match, which is the pad inserted last.
            mnuMain.Items.Insert(0, mnuMainProduct);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Appends a separator and a Log Off item to the end of the Product pad's drop-down. Items
        /// added later with AddToProductMenuPad therefore go below Log Off unless they are inserted
        /// at a position.
        /// </summary>
        public void AddProductMainMenuLogOff()
        {
            System.Resources.ResourceManager _ResourceManager = new System.Resources.ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());

            _ResourceManager.IgnoreCase = false;

            ToolStripSeparator mnuMainProductSeparator1 = new ToolStripSeparator();

            ToolStripMenuItem mnuMainProductLogOff = new ToolStripMenuItem();

            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainProduct"]).DropDownItems.AddRange(new ToolStripItem[] {
            mnuMainProductSeparator1,
            mnuMainProductLogOff});

            mnuMainProductSeparator1.Name = "mnuMainProductSeparator1";

            mnuMainProductSeparator1.Size = new System.Drawing.Size(126, 1);

            mnuMainProductLogOff.Name = "mnuMainProductLogOff";

            mnuMainProductLogOff.Size = new System.Drawing.Size(103, 22);

            try
            {
                mnuMainProductLogOff.Text = _ResourceManager.GetObject(mnuMainProductLogOff.Name).ToString().Trim();
            }
            catch
            {
                mnuMainProductLogOff.Text = "Log &Off";
            }

            mnuMainProductLogOff.Click += new System.EventHandler(mnuMainProductLogOff_Click);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Asks for confirmation, using the form's current title as the caption, and raises
        /// ProductLogOff only on Yes.
        /// </summary>
        private void mnuMainProductLogOff_Click(object sender, EventArgs e)
        {
            System.Resources.ResourceManager _ResourceManager = new System.Resources.ResourceManager("Framework.Properties.Framework", System.Reflection.Assembly.GetExecutingAssembly());

            _ResourceManager.IgnoreCase = false;

            // Starts at Yes, so if the message resource cannot be read, the catch leaves the box
            // unshown and log off still goes ahead.
            System.Windows.Forms.DialogResult _DialogResult = DialogResult.Yes;

            try
            {
                // The prompt text comes from the message_confirm_log_off resource; the box blocks
                // until the user answers.
                _DialogResult = System.Windows.Forms.MessageBox.Show(_ResourceManager.GetObject("message_confirm_log_off").ToString(), this.frmMain.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            }
            catch
            {
            }

            // Answering No ends the click without raising any event.
            if (_DialogResult == DialogResult.Yes)
            {
                CProductMenuEventArgs _ProductMenuEventArgs = new CProductMenuEventArgs(FrameworkMessage.ProductLogOff);

                ProductMenuEvent(this, _ProductMenuEventArgs);
            }
        }

        #region standard level structure

        /// <summary>
        /// Lays out the standard window. The container fills the form, the menu and tool strip sit
        /// in its top panel and the status strip in its bottom panel. The split panel fills the
        /// content area, with the navigator on the left and the workspace on the right.
        /// </summary>
        private void BuildStandardStructure()
        {
            //
            //  suspend layout
            //
            tscMain.BottomToolStripPanel.SuspendLayout();

            tscMain.ContentPanel.SuspendLayout();

            tscMain.TopToolStripPanel.SuspendLayout();

            tscMain.SuspendLayout();

            mnuMain.SuspendLayout();

            splMain.Panel1.SuspendLayout();

            splMain.Panel2.SuspendLayout();

            splMain.SuspendLayout();

            tabWorkspaceMain.SuspendLayout();

            tabNavigatorMain.SuspendLayout();

            // Every control touched is suspended first and resumed at the end, so the many
            // property changes cause one layout pass rather than one per change.
            this.frmMain.SuspendLayout();

            //
            //  tscMain
            //
            tscMain.BottomToolStripPanel.Controls.Add(this.stsMain);

            // 
            //tscMain.ContentPanel
            // 
            tscMain.ContentPanel.Controls.Add(this.splMain);

            // The content height is what remains of the container after the strips: 415 minus 24
            // for the menu, 25 for the tool strip and 22 for the status strip gives 344.
            tscMain.ContentPanel.Size = new System.Drawing.Size(705, 344);

            // 
            //tscMain
            // 
            tscMain.Dock = System.Windows.Forms.DockStyle.Fill;

            tscMain.Location = new System.Drawing.Point(0, 0);

            tscMain.Name = "tscMain";

            tscMain.Size = new System.Drawing.Size(705, 415);

            tscMain.TabIndex = 0;

            tscMain.Text = "toolStripContainer1";

            // 
            //tscMain.TopToolStripPanel
            // 
            tscMain.TopToolStripPanel.Controls.Add(this.mnuMain);

            tscMain.TopToolStripPanel.Controls.Add(this.tlbMain);

            //
            //  stsMain
            //
            stsMain.Dock = System.Windows.Forms.DockStyle.None;

            stsMain.Location = new System.Drawing.Point(0, 0);

            stsMain.Name = "stsMain";

            stsMain.Size = new System.Drawing.Size(705, 22);

            stsMain.TabIndex = 0;

            //
            //  mnuMain
            //
            mnuMain.Dock = System.Windows.Forms.DockStyle.None;

            mnuMain.Location = new System.Drawing.Point(0, 0);

            mnuMain.Name = "mnuMain";

            mnuMain.Size = new System.Drawing.Size(705, 24);

            mnuMain.TabIndex = 0;

            mnuMain.Text = "menuStrip1";

            //
            //  tlbMain
            //
            tlbMain.Dock = System.Windows.Forms.DockStyle.None;

            // Location (3, 24) places the tool strip directly under the 24-pixel-high menu strip.
            tlbMain.Location = new System.Drawing.Point(3, 24);

            tlbMain.Name = "tlbMain";

            tlbMain.Size = new System.Drawing.Size(111, 25);

            tlbMain.TabIndex = 1;
            tlbMain.Stretch = true;
            // 
            //  splMain
            // 
            splMain.Dock = System.Windows.Forms.DockStyle.Fill;

            splMain.Location = new System.Drawing.Point(4, 4);

            splMain.Name = "splMain";

            // 
            // splMain.Panel1
            // 
            splMain.Panel1.Controls.Add(this.tabNavigatorMain);

            splMain.Panel1.RightToLeft = System.Windows.Forms.RightToLeft.No;

            // 
            // splMain.Panel2
            // 
            splMain.Panel2.Controls.Add(this.tabWorkspaceMain);

            splMain.Panel2.RightToLeft = System.Windows.Forms.RightToLeft.No;

            // The size is the 705 by 344 content panel less 4 pixels on each side: 705 - 8 = 697
            // and 344 - 8 = 336.
            splMain.Size = new System.Drawing.Size(697, 336);

            // The splitter distance is the navigator width in pixels and matches the 202 width of
            // tabNavigatorMain; 202 plus 491 for the workspace leaves 4 of the 697 pixels for the
            // splitter bar.
            splMain.SplitterDistance = 202;

            splMain.TabIndex = 0;

            //
            // tabWorkspaceMain
            //
            this.tabWorkspaceMain.Dock = System.Windows.Forms.DockStyle.Fill;

            this.tabWorkspaceMain.Location = new System.Drawing.Point(0, 0);

            this.tabWorkspaceMain.Name = "tabWorkspaceMain";

            // RightToLeftLayout mirrors the tabs only when the control's RightToLeft is Yes, and
            // the split panels that hold both tab controls are set to No.
            this.tabWorkspaceMain.RightToLeftLayout = true;

            this.tabWorkspaceMain.SelectedIndex = 0;

            this.tabWorkspaceMain.Size = new System.Drawing.Size(491, 336);

            this.tabWorkspaceMain.TabIndex = 0;

            // This handler and the navigator one below keep the two tab controls on pages with
            // matching Tags.
            this.tabWorkspaceMain.SelectedIndexChanged += new System.EventHandler(this.tabWorkspaceMain_SelectedIndexChanged);

            //
            // tabNavigatorMain
            //
            this.tabNavigatorMain.Alignment = System.Windows.Forms.TabAlignment.Bottom;

            this.tabNavigatorMain.Dock = System.Windows.Forms.DockStyle.Fill;

            this.tabNavigatorMain.Location = new System.Drawing.Point(0, 0);

            // Navigator tabs wrap onto extra rows, shown at the bottom, instead of scrolling.
            this.tabNavigatorMain.Multiline = true;

            this.tabNavigatorMain.Name = "tabNavigatorMain";

            this.tabNavigatorMain.RightToLeftLayout = true;

            this.tabNavigatorMain.SelectedIndex = 0;

            this.tabNavigatorMain.Size = new System.Drawing.Size(202, 336);

            this.tabNavigatorMain.TabIndex = 0;

            this.tabNavigatorMain.SelectedIndexChanged += new System.EventHandler(this.tabNavigatorMain_SelectedIndexChanged);

            //
            //  frmMain
            //
            this.frmMain.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

            this.frmMain.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;

            this.frmMain.ClientSize = new System.Drawing.Size(705, 415);

            // Any controls already on the form are removed, so the container becomes its only
            // child and name searches from the form start there.
            this.frmMain.Controls.Clear();

            this.frmMain.Controls.Add(tscMain);

            this.frmMain.MainMenuStrip = mnuMain;

            this.frmMain.Name = "frmMain";

            // Overrides any title the caller set; the Log Off prompt uses the form's title at
            // click time as its caption.
            this.frmMain.Text = "Minolin Talbetec Studio Simulator";
            //
            //  resume layout
            //
            tscMain.BottomToolStripPanel.ResumeLayout(true);

            // PerformLayout after resuming each strip panel forces it to arrange its strips
            // immediately.
            tscMain.BottomToolStripPanel.PerformLayout();

            tscMain.ContentPanel.ResumeLayout(true);

            tscMain.TopToolStripPanel.ResumeLayout(true);

            tscMain.TopToolStripPanel.PerformLayout();

            tscMain.ResumeLayout(true);

            tscMain.PerformLayout();

            mnuMain.ResumeLayout(true);

            mnuMain.PerformLayout();

            splMain.Panel1.ResumeLayout(true);

            splMain.Panel2.ResumeLayout(true);

            splMain.ResumeLayout(true);

            tabWorkspaceMain.ResumeLayout(true);

            tabNavigatorMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// When a navigator tab is chosen, the workspace page whose trimmed Tag equals the
        /// navigator tab's trimmed Tag is selected. Example: choosing a navigator page tagged
        /// "Orders " selects the first workspace page tagged "Orders". Any failure, such as no
        /// selected tab or a page without a Tag, is swallowed and nothing changes.
        /// </summary>
        private void tabNavigatorMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string sNavigatorTabPageTagName = tabNavigatorMain.SelectedTab.Tag.ToString().Trim();

                TabPage pagWorkspacePageNeedShow = (TabPage)FindControlByTag(tabWorkspaceMain, sNavigatorTabPageTagName);

                if (pagWorkspacePageNeedShow != null)
                {
                    // The workspace handler is detached while selecting, so its own
                    // SelectedIndexChanged does not select back in the navigator and bounce
                    // between the two handlers. Removing with a new delegate works because
                    // delegates compare by target and method.
                    this.tabWorkspaceMain.SelectedIndexChanged -= new System.EventHandler(this.tabWorkspaceMain_SelectedIndexChanged);

                    tabWorkspaceMain.SelectedTab = pagWorkspacePageNeedShow;

                    this.tabWorkspaceMain.SelectedIndexChanged += new System.EventHandler(this.tabWorkspaceMain_SelectedIndexChanged);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Mirror of the navigator handler: it selects the navigator page whose Tag matches the
        /// selected workspace page. AddWorkspaceControl also calls it directly with null arguments,
        /// which it never reads.
        /// </summary>
        private void tabWorkspaceMain_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                string sWorkspaceTabPageTagName = tabWorkspaceMain.SelectedTab.Tag.ToString().Trim();

                TabPage pagNavigatorPageNeedShow = (TabPage)FindControlByTag(tabNavigatorMain, sWorkspaceTabPageTagName);

                if (pagNavigatorPageNeedShow != null)
                {
                    this.tabNavigatorMain.SelectedIndexChanged -= new System.EventHandler(this.tabNavigatorMain_SelectedIndexChanged);

                    tabNavigatorMain.SelectedTab = pagNavigatorPageNeedShow;

                    this.tabNavigatorMain.SelectedIndexChanged += new System.EventHandler(this.tabNavigatorMain_SelectedIndexChanged);
                }
            }
            catch
            {
            }
        }

        #endregion

        /// <summary>
        /// Returns the window to its standard state. View keeps only Navigator, Tools is emptied,
        /// Help is kept, and every other pad, including Product, is removed; the tool strip, status
        /// strip and both tab controls are emptied. Both tab controls are hidden during the work so
        /// they are not repainted page by page.
        /// </summary>
        public void ResetAll()
        {
            tabWorkspaceMain.Visible = false;

            tabNavigatorMain.Visible = false;

            //
            //  suspend layout
            //
            tscMain.BottomToolStripPanel.SuspendLayout();

            tscMain.ContentPanel.SuspendLayout();

            tscMain.TopToolStripPanel.SuspendLayout();

            tscMain.SuspendLayout();

            mnuMain.SuspendLayout();

            tabWorkspaceMain.SuspendLayout();

            tabNavigatorMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            // refresh mnuMain
            for (int i = mnuMain.Items.Count - 1; i >= 0; i--)
            {
                // DoEvents processes pending window messages between steps, so other events can
                // run while the reset is in progress.
                Application.DoEvents();

                // The loop runs from the last index down, so removing item i does not shift items
                // not yet visited; pads are matched by Name.
                if (mnuMain.Items[i].Name.Equals("mnuMainView"))
                {
                    for (int j = ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items.Count - 1; j >= 0; j--)
                    {
                        Application.DoEvents();

                        // Anything added to View with AddToViewMenuPad is removed; the Navigator
                        // item stays with its current checked state.
                        if (!((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items[j].Name.Equals("mnuMainViewNavigator"))
                        {
                            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items.Remove(((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items[j]);
                        }
                    }
                }

                else if (mnuMain.Items[i].Name.Equals("mnuMainTools"))
                {
                    for (int j = ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items.Count - 1; j >= 0; j--)
                    {
                        Application.DoEvents();

                        ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items.Remove(((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items[i]).DropDown.Items[j]);
                    }
                }

                else if (!mnuMain.Items[i].Name.Equals("mnuMainHelp"))
                {
                    // Reached for every pad other than View, Tools and Help, so custom pads and
                    // the Product pad with its Log Off item are dropped. AddProductMainMenuPad and
                    // AddProductMainMenuLogOff must be called again to restore them.
                    mnuMain.Items.Remove(mnuMain.Items[i]);
                }
            }

            Application.DoEvents();

            tlbMain.Items.Clear();

            Application.DoEvents();

            stsMain.Items.Clear();

            Application.DoEvents();

            // Pages are removed, not disposed, so callers holding a page or its hosted control can
            // add it again later.
            for (int i = tabWorkspaceMain.TabPages.Count - 1; i >= 0; i--)
            {
                Application.DoEvents();

                tabWorkspaceMain.TabPages.Remove(tabWorkspaceMain.TabPages[i]);
            }

            Application.DoEvents();

            for (int i = tabNavigatorMain.TabPages.Count - 1; i >= 0; i--)
            {
                Application.DoEvents();

                tabNavigatorMain.TabPages.Remove(tabNavigatorMain.TabPages[i]);
            }

            Application.DoEvents();

            //
            //  resume layout
            //
            tscMain.BottomToolStripPanel.ResumeLayout(true);

            tscMain.BottomToolStripPanel.PerformLayout();

            tscMain.ContentPanel.ResumeLayout(true);

            tscMain.TopToolStripPanel.ResumeLayout(true);

            tscMain.TopToolStripPanel.PerformLayout();

            tscMain.ResumeLayout(true);

            tscMain.PerformLayout();

            mnuMain.ResumeLayout(true);

            mnuMain.PerformLayout();

            tabWorkspaceMain.ResumeLayout(true);

            tabNavigatorMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            // Visibility is restored only after layout resumes.
            tabWorkspaceMain.Visible = true;

            tabNavigatorMain.Visible = true;
        }

        /// <summary>
        /// Adds a caller-built page to the workspace unless a control with the same trimmed Name
        /// already exists there, and selects the page when bSetFocus is true.
        /// </summary>
        public void AddWorkspaceTabPage(TabPage pagNewPage, bool bSetFocus)
        {
            // The tab control is found by Name under the form, not read from the field; this local
            // hides the field, so the lookup depends on the standard structure having placed a
            // control named tabWorkspaceMain on the form.
            TabControl tabWorkspaceMain = (TabControl)FindControl(this.frmMain, "tabWorkspaceMain");

            // The control is hidden while it changes and made visible again before any selection,
            // so the selected page shows.
            tabWorkspaceMain.Visible = false;

            tabWorkspaceMain.SuspendLayout();

            pagNewPage.SuspendLayout();

            this.frmMain.SuspendLayout();

            //**********************************

            string sTabPageName = pagNewPage.Name.Trim();

            // Duplicates are detected by Name only, and FindControl also searches inside pages, so
            // a control nested anywhere in the workspace with that Name counts as existing.
            TabPage pagOldPage = (TabPage)FindControl(tabWorkspaceMain, sTabPageName);

            if (pagOldPage == null)
            {
                tabWorkspaceMain.Controls.Add(pagNewPage);
            }

            //***********************************

            tabWorkspaceMain.ResumeLayout(true);

            pagNewPage.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabWorkspaceMain.Visible = true;

            if (bSetFocus)
            {
                tabWorkspaceMain.SelectedTab = pagNewPage;
            }
        }

        /// <summary>
        /// Removes the workspace page whose Name equals the trimmed Name of the argument; the
        /// argument itself need not be the instance in the control. When no such page exists,
        /// nothing is removed.
        /// </summary>
        public void DeleteWorkspaceTabPage(TabPage pagOldPage)
        {
            TabControl tabWorkspaceMain = (TabControl)FindControl(this.frmMain, "tabWorkspaceMain");

            tabWorkspaceMain.Visible = false;

            tabWorkspaceMain.SuspendLayout();

            pagOldPage.SuspendLayout();

            this.frmMain.SuspendLayout();

            //****************************************

            string sTabPageName = pagOldPage.Name.Trim();

            TabPage pagTestingPage = (TabPage)FindControl(tabWorkspaceMain, sTabPageName);

            if (pagTestingPage != null)
            {
                // Removes the workspace's page with the same Name.
                tabWorkspaceMain.Controls.Remove(pagTestingPage);
            }

            //******************************************

            tabWorkspaceMain.ResumeLayout(true);

            pagOldPage.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabWorkspaceMain.Visible = true;
        }

        /// <summary>
        /// Wraps a control in a new workspace page named sControlName, titled sControlText and
        /// tagged sControlTag; the Tag pairs it with a navigator page holding the same Tag. If a
        /// page of that name already exists, nothing is added and the new control is not used, but
        /// the existing page is still selected when bSetFocus is set.
        /// </summary>
        public void AddWorkspaceControl(Control conNewControl, string sControlName, string sControlText, string sControlTag, bool bSetFocus)
        {
            TabControl tabWorkspaceMain = (TabControl)FindControl(this.frmMain, "tabWorkspaceMain");

            tabWorkspaceMain.Visible = false;

            tabWorkspaceMain.SuspendLayout();

            conNewControl.SuspendLayout();

            this.frmMain.SuspendLayout();

            //*****************************************

            if (sControlName.Trim().Length == 0)
            {
                // A blank name is replaced by the control's trimmed Name written twice. Example: a
                // control named "grdOrders" gives the page name "grdOrdersgrdOrders"; the Delete
                // and Get methods apply the same rule, so they find the same page.
                sControlName = conNewControl.Name.Trim() + conNewControl.Name.Trim();
            }

            TabPage pagOldPage = (TabPage)FindControl(tabWorkspaceMain, sControlName);

            if (pagOldPage == null)
            {
                pagOldPage = new TabPage();

                pagOldPage.Name = sControlName;

                pagOldPage.Text = sControlText;

                pagOldPage.Tag = sControlTag;

                pagOldPage.Controls.Add(conNewControl);

                tabWorkspaceMain.Controls.Add(pagOldPage);
            }

            //********************************************

            tabWorkspaceMain.ResumeLayout(true);

            conNewControl.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabWorkspaceMain.Visible = true;

            // Setting SelectedTab raises SelectedIndexChanged only when the index moves. If the
            // page was already the selected one, the index is unchanged, so the handler is called
            // by hand and the navigator still follows.
            if (bSetFocus)
            {
                int nPriorIndex = tabWorkspaceMain.SelectedIndex;

                tabWorkspaceMain.SelectedTab = pagOldPage;

                if (tabWorkspaceMain.SelectedIndex == nPriorIndex)
                {
                    tabWorkspaceMain_SelectedIndexChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Removes the page that AddWorkspaceControl would have created for this control and name,
        /// using the same blank-name rule; the removed page is not disposed and still holds the
        /// control.
        /// </summary>
        public void DeleteWorkspaceControl(Control conOldControl, string sControlName)
        {
            TabControl tabWorkspaceMain = (TabControl)FindControl(this.frmMain, "tabWorkspaceMain");

            tabWorkspaceMain.Visible = false;

            tabWorkspaceMain.SuspendLayout();

            conOldControl.SuspendLayout();

            this.frmMain.SuspendLayout();

            //*************************************

            if (sControlName.Trim().Length == 0)
            {
                sControlName = conOldControl.Name.Trim() + conOldControl.Name.Trim();
            }

            TabPage pagOldPage = (TabPage)FindControl(tabWorkspaceMain, sControlName);

            if (pagOldPage != null)
            {
                tabWorkspaceMain.Controls.Remove(pagOldPage);
            }

            //***********************************************

            tabWorkspaceMain.ResumeLayout(true);

            conOldControl.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabWorkspaceMain.Visible = true;
        }

        /// <summary>
        /// Returns the workspace page with the same trimmed Name as the argument. It returns null
        /// when the argument is null or no such page exists; with bSetFocus the found page is also
        /// selected.
        /// </summary>
        public TabPage GetWorkspaceTabPage(TabPage pagOldPage, bool bSetFocus)
        {
            if (pagOldPage == null)
            {
                return null;
            }

            TabControl tabWorkspaceMain = (TabControl)FindControl(this.frmMain, "tabWorkspaceMain");

            //*************************************

            string sTabPageName = pagOldPage.Name.Trim();

            TabPage pagTestingPage = (TabPage)FindControl(tabWorkspaceMain, sTabPageName);

            if (pagTestingPage == null)
            {
                return null;
            }

            if (bSetFocus)
            {
                tabWorkspaceMain.SelectedTab = pagTestingPage;
            }

            return pagTestingPage;
        }

        /// <summary>
        /// Finds the page built by AddWorkspaceControl for this control, hands it back through
        /// pagPage, and returns the control inside it whose Name equals the argument's trimmed
        /// Name. pagPage is left untouched when the method returns null before the page is found.
        /// </summary>
        public Control GetWorkspaceControl(Control conOldControl, string sControlName, ref TabPage pagPage, bool bSetFocus)
        {
            if (conOldControl == null)
            {
                return null;
            }

            TabControl tabWorkspaceMain = (TabControl)FindControl(this.frmMain, "tabWorkspaceMain");

            //***********************************************

            if (sControlName.Trim().Length == 0)
            {
                sControlName = conOldControl.Name.Trim() + conOldControl.Name.Trim();
            }

            TabPage pagOldPage = (TabPage)FindControl(tabWorkspaceMain, sControlName);

            if (pagOldPage == null)
            {
                return null;
            }

            pagPage = pagOldPage;

            if (bSetFocus)
            {
                tabWorkspaceMain.SelectedTab = pagOldPage;
            }

            // The search is by Name, so the returned control can be a different instance from
            // conOldControl, or null if the page no longer holds such a control.
            return FindControl(pagOldPage, conOldControl.Name.Trim());
        }

        /// <summary>
        /// Same steps as AddWorkspaceTabPage, applied to the navigator tab control on the left.
        /// </summary>
        public void AddNavigatorTabPage(TabPage pagNewPage, bool bSetFocus)
        {
            TabControl tabNavigatorMain = (TabControl)FindControl(this.frmMain, "tabNavigatorMain");

            tabNavigatorMain.Visible = false;

            tabNavigatorMain.SuspendLayout();

            pagNewPage.SuspendLayout();

            this.frmMain.SuspendLayout();

            //**********************************

            string sTabPageName = pagNewPage.Name.Trim();

            TabPage pagOldPage = (TabPage)FindControl(tabNavigatorMain, sTabPageName);

            if (pagOldPage == null)
            {
                tabNavigatorMain.Controls.Add(pagNewPage);
            }

            //***********************************

            tabNavigatorMain.ResumeLayout(true);

            pagNewPage.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabNavigatorMain.Visible = true;

            if (bSetFocus)
            {
                tabNavigatorMain.SelectedTab = pagNewPage;
            }
        }

        /// <summary>
        /// Navigator counterpart of DeleteWorkspaceTabPage: the page is matched by trimmed Name,
        /// not by instance.
        /// </summary>
        public void DeleteNavigatorTabPage(TabPage pagOldPage)
        {
            TabControl tabNavigatorMain = (TabControl)FindControl(this.frmMain, "tabNavigatorMain");

            tabNavigatorMain.Visible = false;

            tabNavigatorMain.SuspendLayout();

            pagOldPage.SuspendLayout();

            this.frmMain.SuspendLayout();

            //****************************************

            string sTabPageName = pagOldPage.Name.Trim();

            TabPage pagTestingPage = (TabPage)FindControl(tabNavigatorMain, sTabPageName);

            if (pagTestingPage != null)
            {
                tabNavigatorMain.Controls.Remove(pagTestingPage);
            }

            //******************************************

            tabNavigatorMain.ResumeLayout(true);

            pagOldPage.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabNavigatorMain.Visible = true;
        }

        /// <summary>
        /// Navigator counterpart of AddWorkspaceControl, with the same blank-name rule. The page's
        /// Tag links it to the workspace page with the same Tag, and when the index does not
        /// change, the navigator handler is called by hand so the workspace follows.
        /// </summary>
        public void AddNavigatorControl(Control conNewControl, string sControlName, string sControlText, string sControlTag, bool bSetFocus)
        {
            TabControl tabNavigatorMain = (TabControl)FindControl(this.frmMain, "tabNavigatorMain");

            tabNavigatorMain.Visible = false;

            tabNavigatorMain.SuspendLayout();

            conNewControl.SuspendLayout();

            this.frmMain.SuspendLayout();

            //*****************************************

            if (sControlName.Trim().Length == 0)
            {
                sControlName = conNewControl.Name.Trim() + conNewControl.Name.Trim();
            }

            TabPage pagOldPage = (TabPage)FindControl(tabNavigatorMain, sControlName);

            if (pagOldPage == null)
            {
                pagOldPage = new TabPage();

                pagOldPage.Name = sControlName;

                pagOldPage.Text = sControlText;

                pagOldPage.Tag = sControlTag;

                pagOldPage.Controls.Add(conNewControl);

                tabNavigatorMain.Controls.Add(pagOldPage);
            }

            //********************************************

            tabNavigatorMain.ResumeLayout(true);

            conNewControl.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabNavigatorMain.Visible = true;

            if (bSetFocus)
            {
                int nPriorIndex = tabNavigatorMain.SelectedIndex;

                tabNavigatorMain.SelectedTab = pagOldPage;

                if (tabNavigatorMain.SelectedIndex == nPriorIndex)
                {
                    tabNavigatorMain_SelectedIndexChanged(null, null);
                }
            }
        }

        /// <summary>
        /// Navigator counterpart of DeleteWorkspaceControl, using the same blank-name rule to find
        /// the page.
        /// </summary>
        public void DeleteNavigatorControl(Control conOldControl, string sControlName)
        {
            TabControl tabNavigatorMain = (TabControl)FindControl(this.frmMain, "tabNavigatorMain");

            tabNavigatorMain.Visible = false;

            tabNavigatorMain.SuspendLayout();

            conOldControl.SuspendLayout();

            this.frmMain.SuspendLayout();

            //*************************************

            if (sControlName.Trim().Length == 0)
            {
                sControlName = conOldControl.Name.Trim() + conOldControl.Name.Trim();
            }

            TabPage pagOldPage = (TabPage)FindControl(tabNavigatorMain, sControlName);

            if (pagOldPage != null)
            {
                tabNavigatorMain.Controls.Remove(pagOldPage);
            }

            //***********************************************

            tabNavigatorMain.ResumeLayout(true);

            conOldControl.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);

            tabNavigatorMain.Visible = true;
        }

        /// <summary>
        /// Navigator counterpart of GetWorkspaceTabPage.
        /// </summary>
        public TabPage GetNavigatorTabPage(TabPage pagOldPage, bool bSetFocus)
        {
            if (pagOldPage == null)
            {
                return null;
            }

            TabControl tabNavigatorMain = (TabControl)FindControl(this.frmMain, "tabNavigatorMain");

            //*************************************

            string sTabPageName = pagOldPage.Name.Trim();

            TabPage pagTestingPage = (TabPage)FindControl(tabNavigatorMain, sTabPageName);

            if (pagTestingPage == null)
            {
                return null;
            }

            if (bSetFocus)
            {
                tabNavigatorMain.SelectedTab = pagTestingPage;
            }

            return pagTestingPage;
        }

        /// <summary>
        /// Navigator counterpart of GetWorkspaceControl; pagPage is set only when the page is
        /// found.
        /// </summary>
        public Control GetNavigatorControl(Control conOldControl, string sControlName, ref TabPage pagPage, bool bSetFocus)
        {
            if (conOldControl == null)
            {
                return null;
            }

            TabControl tabNavigatorMain = (TabControl)FindControl(this.frmMain, "tabNavigatorMain");

            //***********************************************

            if (sControlName.Trim().Length == 0)
            {
                sControlName = conOldControl.Name.Trim() + conOldControl.Name.Trim();
            }

            TabPage pagOldPage = (TabPage)FindControl(tabNavigatorMain, sControlName);

            if (pagOldPage == null)
            {
                return null;
            }

            pagPage = pagOldPage;

            if (bSetFocus)
            {
                tabNavigatorMain.SelectedTab = pagOldPage;
            }

            return FindControl(pagOldPage, conOldControl.Name.Trim());
        }

        #region properties

        /// <summary>
        /// Shows or hides the navigator from code with the same effect as clicking View &gt;
        /// Navigator: the check mark, the collapsed state of Panel1 and the raised message all
        /// follow bShowNavigator. The event is raised even when the state does not change, and it
        /// needs a subscriber.
        /// </summary>
        public void SetNavigatorWorkspaceProperties(bool bShowNavigator)
        {
            ((System.Windows.Forms.ToolStripMenuItem)((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDown.Items["mnuMainViewNavigator"]).Checked = bShowNavigator;

            CProductMenuEventArgs _ProductMenuEventArgs = new CProductMenuEventArgs();

            if (((System.Windows.Forms.ToolStripMenuItem)((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDown.Items["mnuMainViewNavigator"]).Checked)
            {
                _ProductMenuEventArgs.ProductMenuMessageValue = FrameworkMessage.ViewShowNavigator;

                splMain.Panel1Collapsed = false;
            }
            else
            {
                _ProductMenuEventArgs.ProductMenuMessageValue = FrameworkMessage.ViewHideNavigator;

                splMain.Panel1Collapsed = true;
            }

            ProductMenuEvent(this, _ProductMenuEventArgs);
        }

        /// <summary>
        /// Sets the navigator width in pixels by moving the splitter; the layout starts at 202.
        /// </summary>
        public void SetNavigatorWorkspaceProperties(int nNavigatorWidth)
        {
            splMain.SplitterDistance = nNavigatorWidth;
        }

        #endregion
        
        #region menu tool structure

        /// <summary>
        /// Inserts a pad two places before the end of the menu bar. Example: with Product, View,
        /// Tools and Help, Count - 2 is 2, and the pad lands between View and Tools. The rule
        /// assumes Tools and Help are the last two pads.
        /// </summary>
        public void AddMainMenuPadItem(ToolStripMenuItem mnuNewMenuPad)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuMain.Items.Insert(mnuMain.Items.Count - 2, mnuNewMenuPad);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Inserts at a caller-chosen index; positions count every pad on the bar, including
        /// Product, View, Tools and Help.
        /// </summary>
        public void AddMainMenuPadItem(ToolStripMenuItem mnuNewMenuPad, int nLocation)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuMain.Items.Insert(nLocation, mnuNewMenuPad);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Removes the given pad instance; ResetAll also removes any pad not named mnuMainView,
        /// mnuMainTools or mnuMainHelp.
        /// </summary>
        public void DeleteMainMenuPadItem(ToolStripMenuItem mnuOldMenuPad)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuMain.Items.Remove(mnuOldMenuPad);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Like AddMainMenuPadItem, but first empties the pad's own drop-down, so any items it
        /// carried are discarded before insertion.
        /// </summary>
        public void AddMainMenuPad(ToolStripMenuItem mnuNewMenuPad)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuNewMenuPad.DropDownItems.Clear();

            mnuMain.Items.Insert(mnuMain.Items.Count - 2, mnuNewMenuPad);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Empties the pad's drop-down, then inserts it at the caller's index on the bar.
        /// </summary>
        public void AddMainMenuPad(ToolStripMenuItem mnuNewMenuPad, int nLocation)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuNewMenuPad.DropDownItems.Clear();

            mnuMain.Items.Insert(nLocation, mnuNewMenuPad);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Same as DeleteMainMenuPadItem; a pad is removed whole, whether or not it has items.
        /// </summary>
        public void DeleteMainMenuPad(ToolStripMenuItem mnuOldMenuPad)
        {
            DeleteMainMenuPadItem(mnuOldMenuPad);
        }

        /// <summary>
        /// Appends an item to a pad the caller already holds; only mnuMain's layout is suspended
        /// around the change, wherever that pad lives.
        /// </summary>
        public void AddMainMenuItem(ToolStripMenuItem mnuExistMenuPad, ToolStripItem mnuNewMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuExistMenuPad.DropDownItems.Add(mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void AddMainMenuItem(ToolStripMenuItem mnuExistMenuPad, ToolStripItem mnuNewMenuItem, int nLocation)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuExistMenuPad.DropDownItems.Insert(nLocation, mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void DeleteMainMenuItem(ToolStripMenuItem mnuExistMenuPad, ToolStripItem mnuOldMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            mnuExistMenuPad.DropDownItems.Remove(mnuOldMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Reaches the Product pad by its Name, so AddProductMainMenuPad must have run first;
        /// appended items follow the separator and Log Off if those were added.
        /// </summary>
        public void AddToProductMenuPad(ToolStripItem mnuNewMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainProduct"]).DropDownItems.Add(mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void AddToProductMenuPad(ToolStripItem mnuNewMenuItem, int nLocation)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainProduct"]).DropDownItems.Insert(nLocation, mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void DeleteFromProductMenuPad(ToolStripItem mnuOldMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainProduct"]).DropDownItems.Remove(mnuOldMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Items added to View here are removed by ResetAll, which keeps only Navigator.
        /// </summary>
        public void AddToViewMenuPad(ToolStripItem mnuNewMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDownItems.Add(mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// nLocation counts the Navigator item, which sits at index 0 after the standard build, so
        /// 0 places the new item above it.
        /// </summary>
        public void AddToViewMenuPad(ToolStripItem mnuNewMenuItem, int nLocation)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDownItems.Insert(nLocation, mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void DeleteFromViewMenuPad(ToolStripItem mnuOldMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainView"]).DropDownItems.Remove(mnuOldMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Every item added to Tools here is removed by ResetAll.
        /// </summary>
        public void AddToToolsMenuPad(ToolStripItem mnuNewMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainTools"]).DropDownItems.Add(mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void AddToToolsMenuPad(ToolStripItem mnuNewMenuItem, int nLocation)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainTools"]).DropDownItems.Insert(nLocation, mnuNewMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void DeleteFromToolsMenuPad(ToolStripItem mnuOldMenuItem)
        {
            mnuMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            ((System.Windows.Forms.ToolStripMenuItem)mnuMain.Items["mnuMainTools"]).DropDownItems.Remove(mnuOldMenuItem);

            mnuMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// The tool strip is found by Name under the form rather than through the field, in the
        /// same way as the tab controls.
        /// </summary>
        public void AddMainToolBarPad(ToolStripItem itmNewToolBarPad)
        {
            ToolStrip tlbMain = (ToolStrip)FindControl(this.frmMain, "tlbMain");

            tlbMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            tlbMain.Items.Add(itmNewToolBarPad);

            tlbMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void DeleteMainToolBarPad(ToolStripItem itmOldToolBarPad)
        {
            ToolStrip tlbMain = (ToolStrip)FindControl(this.frmMain, "tlbMain");

            tlbMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            tlbMain.Items.Remove(itmOldToolBarPad);

            tlbMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        /// <summary>
        /// Status strip items appear in call order, and ResetAll clears them all.
        /// </summary>
        public void AddMainStatusBarPad(ToolStripItem itmNewStatusBarPad)
        {
            StatusStrip stsMain = (StatusStrip)FindControl(this.frmMain, "stsMain");

            stsMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            stsMain.Items.Add(itmNewStatusBarPad);

            stsMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        public void DeleteMainStatusBarPad(ToolStripItem itmOldStatusBarPad)
        {
            StatusStrip stsMain = (StatusStrip)FindControl(this.frmMain, "stsMain");

            stsMain.SuspendLayout();

            this.frmMain.SuspendLayout();

            stsMain.Items.Remove(itmOldStatusBarPad);

            stsMain.ResumeLayout(true);

            this.frmMain.ResumeLayout(true);
        }

        #endregion

        #region Control Searching

        /// <summary>
        /// Depth-first search of conSource's descendants for the first control whose Name equals
        /// ControlName exactly, case included; conSource itself is not tested. Example: a search
        /// from the form for tabWorkspaceMain passes through tscMain, its content panel and
        /// splMain's Panel2 before matching. Returns null when nothing matches.
        /// </summary>
        private Control FindControl(Control conSource, string ControlName)
        {
            Control conDestination = null;

            foreach (Control conChild in conSource.Controls)
            {
                // DoEvents processes pending window messages at every child visited, so events can
                // run in the middle of a search.
                Application.DoEvents();

                try
                {
                    if (conChild.Name.Equals(ControlName))
                    {
                        conDestination = conChild;
                    }
                    else if (conChild.Controls.Count > 0)
                    {
                        // A subtree without a match leaves conDestination null, and the loop goes
                        // on to the next sibling; a match ends every level through the break
                        // below.
                        conDestination = FindControl(conChild, ControlName);
                    }
                }
                catch
                {
                }

                if (conDestination != null)
                {
                    break;
                }
            }

            return conDestination;
        }

        /// <summary>
        /// Empties pagDestination, then adds the children of pagSource to it one by one.
        /// </summary>
        private void CopyTabPageControl(TabPage pagSource, ref TabPage pagDestination)
        {
            pagSource.SuspendLayout();

            pagDestination.SuspendLayout();

            pagDestination.Controls.Clear();

            foreach (Control conChild in pagSource.Controls)
            {
                Application.DoEvents();

                pagDestination.Controls.Add(conChild);
            }

            pagSource.ResumeLayout(true);

            pagDestination.ResumeLayout(true);
        }

        /// <summary>
        /// Same depth-first walk as FindControl, but it matches on the trimmed string form of Tag.
        /// The two tab handlers use it, so when several pages share a Tag, the first one found
        /// wins.
        /// </summary>
        private Control FindControlByTag(Control conSource, string TagName)
        {
            Control conDestination = null;

            foreach (Control conChild in conSource.Controls)
            {
                Application.DoEvents();

                try
                {
                    // The Tag is compared after trimming, as the sought tag is. A child with a
                    // null Tag throws, and the catch moves on to the next child.
                    if (conChild.Tag.ToString().Trim().Equals(TagName))
                    {
                        conDestination = conChild;
                    }
                    else if (conChild.Controls.Count > 0)
                    {
                        conDestination = FindControlByTag(conChild, TagName);
                    }
                }
                catch
                {
                }

                if (conDestination != null)
                {
                    break;
                }
            }

            return conDestination;
        }

        #endregion
    }
}
