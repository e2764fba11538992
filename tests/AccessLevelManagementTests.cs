/*
 * Drives the Access Level Management program end to end through its own forms: each test opens a
 * frmMain against the test database, logs in, works the Users, Access Levels and Identity Items
 * panels as a user would, and checks grids, tree nodes, button states and the message boxes
 * raised. Every action that can raise a message box runs inside CMessageBoxAnswer.Answer, which
 * returns those boxes as "caption|text" strings that the tests compare against texts read from the
 * program's resources. The helpers build on one another: Find locates controls by name, Click
 * brings a button's tab page forward before pressing it, and AddUser, AddAccessLevel and
 * AddIdentityItem string these together into one save. Names made by Unique and codes offset from
 * nCodeBase keep one test's rows from meeting another's or an earlier run's. Each test closes the
 * forms it opened, and a later session is a new frmMain and a new login, which shows that a save
 * reached the database.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Forms;
using AccessLevelManagement;
using General;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Access Level Management as the program joins it: frmMain with CSecurity's login, then
    /// CAccessLevel's three panels against the security database of the SQL Server stand-in.
    /// Every test works on names of its own, so the tests share the one database in any order.
    /// </summary>
    [Collection("Windows Forms")]
    public class AccessLevelManagementTests
    {
        /// <summary>
        /// The seeded login that every test needing full rights starts with; the tests add users
        /// and levels through this account and never change or delete it.
        /// </summary>
        private const string sAdminUser = "admin";
        private const string sAdminPassword = "admin";

        #region helpers
        /// <summary>
        /// Resources are read from the assembly that holds CProductProperty, so expected captions
        /// and messages come from the same texts the program shows, in the current UI culture, and
        /// not from literals in the tests.
        /// </summary>
        private static readonly ResourceManager rmLanguage = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", typeof(CProductProperty).Assembly);

        /// <summary>
        /// Returns the resource text for sKey; ResourceManager.GetString gives null for a key it
        /// does not hold, so a misspelt key makes an expected string null instead of failing here.
        /// </summary>
        private static string Text(string sKey)
        {
            return rmLanguage.GetString(sKey);
        }

        /// <summary>
        /// Looks a control up by name anywhere under conRoot and casts it to T; a control of
        /// another type under that name makes the cast throw, which fails the test at the lookup.
        /// </summary>
        private static T Find<T>(Control conRoot, string sName) where T : Control
        {
            return (T)CGeneral.FindControl(conRoot, sName);
        }

        /// <summary>Clicks a button as a user does: on its page of the tab control.</summary>
        private static void Click(Control conRoot, string sButton)
        {
            // Looks the button up anywhere under conRoot, including on tab pages that are not
            // showing.
            Button btnButton = Find<Button>(conRoot, sButton);
            // Climbs to the form so that every enclosing tab page is selected, outer and inner, in
            // case tab controls are nested.
            for (Control conParent = btnButton.Parent; conParent != null; conParent = conParent.Parent)
            {
                if (conParent is TabPage)
                {
                    ((TabControl)conParent.Parent).SelectedTab = (TabPage)conParent;
                    // Lets the page change be processed before the click, so any handler tied to
                    // showing the page has run.
                    Application.DoEvents();
                }
            }
            // Button.PerformClick raises Click only when the button can be selected, so a button
            // on a hidden page would be pressed in vain without the loop above.
            btnButton.PerformClick();
        }

        /// <summary>Opens the program on the stand-in's server and waits for its login box.</summary>
        private static frmMain Start(out List<string> lstMessages)
        {
            // The program is given the server's master database; reaching the security database
            // from there is up to frmMain.
            frmMain frmProgram = new frmMain(TestDatabase.ConnectionString("master"));
            // Showing the form runs its start-up, which may raise message boxes; DoEvents lets the
            // Load work finish inside Answer so those boxes are collected.
            lstMessages = CMessageBoxAnswer.Answer(() => { frmProgram.Show(); Application.DoEvents(); });
            return frmProgram;
        }

        /// <summary>
        /// Returns the message boxes the login raised; an empty list means the login was accepted
        /// without complaint.
        /// </summary>
        private static List<string> Login(frmMain frmProgram, string sUserName, string sPassword)
        {
            // The names are typed into the login box of frmProgram itself, the same controls a
            // user fills in.
            Find<TextBox>(frmProgram, "txtUserName").Text = sUserName;
            Find<TextBox>(frmProgram, "txtPassword").Text = sPassword;
            // The click goes through Click, so the login button is pressed only once its page is
            // showing.
            return CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnLogin"));
        }

        /// <summary>
        /// For tests that need a working session: any message at start-up or at login fails the
        /// calling test before it begins its own steps.
        /// </summary>
        private static frmMain StartAndLogin(string sUserName, string sPassword)
        {
            List<string> lstMessages;
            frmMain frmProgram = Start(out lstMessages);
            // Messages from the start and the login are checked together, so either one fails the
            // assertion below.
            lstMessages.AddRange(Login(frmProgram, sUserName, sPassword));
            Assert.Empty(lstMessages);
            return frmProgram;
        }

        /// <summary>
        /// Reads one column of every row as text, in row order, so indexes here match grdGrid.Rows
        /// indexes.
        /// </summary>
        private static List<string> CellValues(DataGridView grdGrid, string sColumn)
        {
            List<string> lstValues = new List<string>();
            foreach (DataGridViewRow grdRow in grdGrid.Rows)
            {
                // Trim drops surrounding blanks, so a cell compares equal to the bare name the
                // tests use.
                lstValues.Add(grdRow.Cells[sColumn].Value.ToString().Trim());
            }
            return lstValues;
        }

        /// <summary>Selects the one row whose cell in sColumn reads sValue, as a click would.</summary>
        private static void SelectRow(DataGridView grdGrid, string sColumn, string sValue)
        {
            // IndexOf takes the first row with sValue; the tests rely on unique names so that row
            // is the only one.
            int nIndex = CellValues(grdGrid, sColumn).IndexOf(sValue);
            Assert.True(nIndex >= 0, sValue + " is not in " + grdGrid.Name);
            // Clearing first leaves exactly one selected row, as a single click on a row would.
            grdGrid.ClearSelection();
            grdGrid.Rows[nIndex].Selected = true;
            // DoEvents lets the grid's selection handlers fill the detail controls, which the
            // tests then read, for example txtUsersUserName after selecting the admin row.
            Application.DoEvents();
        }

        /// <summary>
        /// Sets the tick cell of the row whose sColumn reads sValue, leaving the current selection
        /// as it is; the value is written straight to the cell, with no click or DoEvents.
        /// </summary>
        private static void TickRow(DataGridView grdGrid, string sColumn, string sValue, string sTickColumn)
        {
            int nIndex = CellValues(grdGrid, sColumn).IndexOf(sValue);
            Assert.True(nIndex >= 0, sValue + " is not in " + grdGrid.Name);
            // Only ticks: a row that is already ticked stays ticked, and no row is cleared.
            grdGrid.Rows[nIndex].Cells[sTickColumn].Value = true;
        }

        // Access level and identity codes of this run: the tests also pass against a database
        // that an earlier run left behind.
        private static readonly int nCodeBase = new Random().Next(1000, 99999) * 100;

        /// <summary>
        /// Appends the first eight hex digits of a new Guid to sPrefix, for example "user" plus
        /// eight characters, so each call gives a name no other test or run is likely to use.
        /// </summary>
        private static string Unique(string sPrefix)
        {
            return sPrefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        /// <summary>Adds a user through the Users panel with the access level named sAccessLevelName.</summary>
        private static List<string> AddUser(frmMain frmProgram, string sUserName, string sPassword, string sConfirm, string sAccessLevelName)
        {
            // Add mode first, so the boxes below belong to a new user and btnUsersSave saves an
            // insert.
            Click(frmProgram, "btnUsersAdd");
            Find<TextBox>(frmProgram, "txtUsersUserName").Text = sUserName;
            Find<TextBox>(frmProgram, "txtUsersPassword").Text = sPassword;
            Find<TextBox>(frmProgram, "txtUsersConfirmPassword").Text = sConfirm;
            // A null sAccessLevelName leaves every level unticked, which the test of a user saved
            // without any access level relies on.
            if (sAccessLevelName != null)
            {
                TickRow(Find<DataGridView>(frmProgram, "grdUsersAccessLevel"), "AccessLevelName", sAccessLevelName, "Selected");
            }
            // Only the save runs inside Answer, so the returned list holds the messages of the
            // save alone.
            return CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnUsersSave"));
        }

        /// <summary>
        /// Adds an access level through its panel, giving it the rights named in sRights
        /// ("User Management/Select", ...) through the tree's context menu.
        /// </summary>
        private static List<string> AddAccessLevel(frmMain frmProgram, int nCode, string sName, params string[] sRights)
        {
            // The add button puts the panel into add mode before code, name and rights are filled
            // in.
            Click(frmProgram, "btnAccessLevelAdd");
            // The code goes into a masked box as plain digits; the mask decides what of it is
            // kept.
            Find<MaskedTextBox>(frmProgram, "mtxAccessLevelCode").Text = nCode.ToString();
            Find<TextBox>(frmProgram, "txtAccessLevelName").Text = sName;
            // Rights are given on the tree, not on check boxes: each right is a node under its
            // identity item.
            TreeView treItems = Find<TreeView>(frmProgram, "treAccessLevelIdentityItems");
            foreach (string sRight in sRights)
            {
                // The menu acts on the selected node, so the node is selected before the menu item
                // is chosen.
                treItems.SelectedNode = RightNode(treItems, sRight);
                // The item toggles the right, so naming the same right twice in sRights would
                // leave it not granted.
                ChooseTreeMenu(treItems, "cmnAccessLevelTreeItemsToggleSelection");
            }
            // With no rights given the level is saved with none, as the delete test's unassigned
            // level is.
            return CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnAccessLevelSave"));
        }

        /// <summary>
        /// Chooses an item of the tree's context menu. A click raises the menu's ItemClicked,
        /// which Mono's PerformClick leaves out, so the event is raised as the click raises it.
        /// </summary>
        private static void ChooseTreeMenu(TreeView treItems, string sItem)
        {
            // The menu is the one the tree itself carries; sItem is the Name of one of its items.
            ContextMenuStrip cmnMenu = treItems.ContextMenuStrip;
            // OnItemClicked is protected on ToolStrip, so it is found by reflection and invoked on
            // the menu with event args naming the chosen item.
            typeof(ToolStrip).GetMethod("OnItemClicked", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(cmnMenu, new object[] { new ToolStripItemClickedEventArgs(cmnMenu.Items[sItem]) });
        }

        /// <summary>The tree node of a right, "identity name/right text", at any depth.</summary>
        private static TreeNode RightNode(TreeView treItems, string sRight)
        {
            // Everything before the first '/' is the identity item's name, and the rest names the
            // right, so names with a '/' of their own cannot be used here.
            string sIdentity = sRight.Substring(0, sRight.IndexOf('/'));
            // The right's node text comes from the resources: "User Management/Delete" looks up
            // the key chkAccessLevelCanDelete.
            string sRightText = Text("chkAccessLevelCan" + sRight.Substring(sRight.IndexOf('/') + 1));
            // TreeNodeCollection.Find matches node names at every depth; each identity item has
            // its own node for the same right, so several may match.
            TreeNode[] nodFound = treItems.Nodes.Find(sRightText, true);
            foreach (TreeNode nodRight in nodFound)
            {
                // The match is kept only under the item whose node name begins with the identity
                // name and " {", which tells apart the same right under different items.
                if (nodRight.Parent.Name.StartsWith(sIdentity + " {"))
                {
                    return nodRight;
                }
            }
            // No matching node under that item means the right or the item is not in the tree, and
            // the test fails here.
            throw new InvalidOperationException(sRight + " is not in the tree");
        }
        #endregion

        #region Start
        [Fact]
        public void Start_ShowsTheLoginAndCancelCloses()
        {
            // Only the start is done, with no login, so the login box is checked as first shown.
            List<string> lstMessages;
            frmMain frmProgram = Start(out lstMessages);

            // A normal start raises no message box.
            Assert.Empty(lstMessages);
            Assert.True(Find<GroupBox>(frmProgram, "grpGroup").Visible);
            // The password box hides what is typed with '*'.
            Assert.Equal('*', Find<TextBox>(frmProgram, "txtPassword").PasswordChar);
            Assert.False(Find<Panel>(frmProgram, "pnlUsers").Visible);

            // Cancel at the login box ends the program, so the form is disposed without a Close
            // from the test.
            CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnCancel"));
            Assert.True(frmProgram.IsDisposed);
        }

        [Fact]
        public void Start_WithoutTheSecurityDatabase_TellsAndCloses()
        {
            // Nothing listens on port 1, so CheckSecurityDatabaseExist cannot open dbSecurityData.
            frmMain frmProgram = new frmMain("Data Source=127.0.0.1,1;Initial Catalog=master;User ID=sa;Password=sa;Connect Timeout=2;");
            // A 2 second connect timeout keeps the failed start short; the message box is answered
            // inside Answer.
            List<string> lstMessages = CMessageBoxAnswer.Answer(() => { frmProgram.Show(); Application.DoEvents(); });

            // Exactly one box, captioned with the login box's text, is raised before the form
            // closes itself.
            Assert.Equal(new[] { Text("grpGroup") + "|" + Text("message_can_not_find_security_database") }, lstMessages);
            Assert.True(frmProgram.IsDisposed);
        }
        #endregion

        #region Log in
        [Fact]
        public void Login_Administrator_FillsThePanelsFromTheDatabase()
        {
            // StartAndLogin has already checked that neither start nor login raised a message.
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);

            // After a good login the login box is hidden and the Users panel shown.
            Assert.False(Find<GroupBox>(frmProgram, "grpGroup").Visible);
            Assert.True(Find<Panel>(frmProgram, "pnlUsers").Visible);

            // Users: the administrator, selected, with its access level ticked.
            DataGridView grdUsers = Find<DataGridView>(frmProgram, "grdUsersUsers");
            Assert.Contains(sAdminUser, CellValues(grdUsers, "UserName"));
            SelectRow(grdUsers, "UserName", sAdminUser);
            Assert.Equal(sAdminUser, Find<TextBox>(frmProgram, "txtUsersUserName").Text);
            DataGridView grdUserLevels = Find<DataGridView>(frmProgram, "grdUsersAccessLevel");
            // The level list shows the name with its description; this is the text ticked for the
            // admin user.
            int nAdministrator = CellValues(grdUserLevels, "AccessLevelName").IndexOf("Administrator (Every right)");
            Assert.True((bool)grdUserLevels.Rows[nAdministrator].Cells["Selected"].Value);

            // Access levels: the administrator's level shows every right of its items granted.
            DataGridView grdLevels = Find<DataGridView>(frmProgram, "grdAccessLevelAccessLevels");
            SelectRow(grdLevels, "AccessLevelName", "Administrator");
            TreeView treItems = Find<TreeView>(frmProgram, "treAccessLevelIdentityItems");
            // The tests read state image 0 as a granted right and 1 as a right not granted.
            Assert.Equal(0, RightNode(treItems, "User Management/Delete").StateImageIndex);
            Assert.Equal(0, RightNode(treItems, "Access Level Management/Insert").StateImageIndex);

            // Identity items: the seeded items under the main root, with the columns as
            // CAccessLevel set them once their page is shown, and every button offered.
            Find<TabControl>(frmProgram, "tabMain").SelectedTab = Find<TabPage>(frmProgram, "tabIdentityItems");
            Application.DoEvents();
            DataGridView grdItems = Find<DataGridView>(frmProgram, "grdIdentityItems");
            Assert.Equal(Text("lblParentName"), grdItems.Columns["ParentIdentityName"].HeaderText);
            Assert.False(grdItems.Columns["ParentIdentityCode"].Visible);
            Assert.Contains("User Management", CellValues(grdItems, "IdentityName"));
            // The first item's parent reads as the main root text, which the program shows for
            // items with no parent.
            Assert.Equal(Text("message_main_root"), grdItems.Rows[0].Cells["ParentIdentityName"].Value);
            // The administrator's rights leave the buttons of every panel enabled.
            Assert.True(Find<Button>(frmProgram, "btnUsersAdd").Enabled);
            Assert.True(Find<Button>(frmProgram, "btnAccessLevelDelete").Enabled);

            // Closing the window ends the program: Application.Run returns, before a timer has to
            // end its loop (through no form, as a quit message to a destroyed window is dropped).
            bool bEnded = true;
            // The context ends its message loop when its main form closes.
            ApplicationContext ctxProgram = new ApplicationContext(frmProgram);
            Timer tmrLimit = new Timer();
            tmrLimit.Interval = 10000;
            tmrLimit.Tick += delegate { tmrLimit.Stop(); bEnded = false; ctxProgram.MainForm = null; ctxProgram.ExitThread(); };
            tmrLimit.Start();
            // BeginInvoke queues the close, so it runs only once Application.Run is pumping
            // messages for the context.
            frmProgram.BeginInvoke(new Action(frmProgram.Close));
            Application.Run(ctxProgram);
            tmrLimit.Dispose();
            // bEnded stays true only if the close ended the loop before the 10 second timer did.
            Assert.True(bEnded);
        }

        [Fact]
        public void Login_WrongPasswordByEnter_IsRefusedAndTheLoginStays()
        {
            List<string> lstMessages;
            frmMain frmProgram = Start(out lstMessages);
            TextBox txtPassword = Find<TextBox>(frmProgram, "txtPassword");
            Find<TextBox>(frmProgram, "txtUserName").Text = sAdminUser;
            // A wrong password for an existing user.
            txtPassword.Text = "wrong";

            // Enter in the password box logs in as the button does.
            lstMessages = CMessageBoxAnswer.Answer(() => typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(txtPassword, new object[] { new KeyPressEventArgs((char)13) }));

            // A single box, captioned with the login box's text, refuses the login.
            Assert.Equal(new[] { Text("grpGroup") + "|" + Text("message_invalid_user_name_or_password") }, lstMessages);
            // A refused login leaves the program open with its login box showing, so the user can
            // try again.
            Assert.False(frmProgram.IsDisposed);
            Assert.True(Find<GroupBox>(frmProgram, "grpGroup").Visible);
            frmProgram.Close();
        }

        [Fact]
        public void Login_UnknownProduct_IsRefusedAndCancelled()
        {
            // CSecurity on a login box of its own, for a product the database does not hold.
            GroupBox grpLogin = new GroupBox();
            // The box's Text is the caption expected on the message box raised below.
            grpLogin.Text = "Login";
            // The four controls carry the same names as the program's own login box.
            foreach (string sName in new[] { "txtUserName", "txtPassword" })
            {
                grpLogin.Controls.Add(new TextBox() { Name = sName });
            }
            foreach (string sName in new[] { "btnLogin", "btnCancel" })
            {
                grpLogin.Controls.Add(new Button() { Name = sName });
            }
            // CSecurity is given a product name the security database does not hold, and the
            // test's own login box.
            CSecurity oSecurity = new CSecurity("NoSuchProduct", grpLogin);
            // Here the connection goes straight to dbSecurityData, with no frmMain in between.
            oSecurity.ConnectionString = TestDatabase.ConnectionString("dbSecurityData");
            List<CSecurity.CSecurityEventArgs> lstAnswers = new List<CSecurity.CSecurityEventArgs>();
            // Every answer CSecurity gives through its callback is collected, so the test can
            // count them.
            oSecurity.SecurityCallback += (sender, e) => lstAnswers.Add(e);
            Find<TextBox>(grpLogin, "txtUserName").Text = sAdminUser;
            Find<TextBox>(grpLogin, "txtPassword").Text = sAdminPassword;

            // The login handler is called directly, with a null sender, as the box has no form to
            // click on.
            List<string> lstMessages = CMessageBoxAnswer.Answer(() => oSecurity.btnLogin_Click(null, EventArgs.Empty));

            // The right credentials are still refused, with the product message captioned by the
            // box's own text.
            Assert.Equal(new[] { "Login|" + Text("message_product_id_not_found") }, lstMessages);
            Assert.Single(lstAnswers);
            // A single callback answers the login, with Cancel set.
            Assert.True(lstAnswers[0].Cancel);
        }
        #endregion

        #region Users
        [Fact]
        public void Users_AddedUserLogsInInTheNextSession()
        {
            // A name unique to this test, so the row can be told apart from every other user.
            string sUser = Unique("user");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            // The new user gets the administrator's level so it can log in and see the panels.
            Assert.Empty(AddUser(frmProgram, sUser, "secret", "secret", "Administrator (Every right)"));
            Assert.Contains(sUser, CellValues(Find<DataGridView>(frmProgram, "grdUsersUsers"), "UserName"));
            // Closing ends this session; the login below is a new session against what was saved.
            frmProgram.Close();

            frmProgram = StartAndLogin(sUser, "secret");
            Assert.True(Find<Panel>(frmProgram, "pnlUsers").Visible);
            frmProgram.Close();
        }

        [Fact]
        public void Users_Save_RefusesEmptyExistingAndMismatchedNamesAndNoAccessLevel()
        {
            // Four refused saves in one session; each expected message is captioned with the
            // add-user title.
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            string sAdministrator = "Administrator (Every right)";

            // A name of spaces only counts as invalid.
            Assert.Equal(new[] { Text("message_add_user") + "|" + Text("message_invalid_user_name") },
                AddUser(frmProgram, "  ", "a", "a", sAdministrator));
            // Cancel leaves add mode, so the next AddUser starts a new add.
            Click(frmProgram, "btnUsersCancel");
            // "ADMIN" is refused as existing although the stored name is "admin", so names are
            // compared without case.
            Assert.Equal(new[] { Text("message_add_user") + "|" + Text("message_exist_user_name") },
                AddUser(frmProgram, "ADMIN", "a", "a", sAdministrator));
            Click(frmProgram, "btnUsersCancel");
            Assert.Equal(new[] { Text("message_add_user") + "|" + Text("message_user_password_and_confirm_does_not_match") },
                AddUser(frmProgram, Unique("user"), "a", "b", sAdministrator));
            Click(frmProgram, "btnUsersCancel");
            // A null level ticks nothing, and the save is refused for the missing level.
            Assert.Equal(new[] { Text("message_add_user") + "|" + Text("message_no_access_level_selected") },
                AddUser(frmProgram, Unique("user"), "a", "a", null));

            // A refused save stays in the add mode.
            Assert.True(Find<Button>(frmProgram, "btnUsersSave").Visible);
            frmProgram.Close();
        }

        [Fact]
        public void Users_Edit_RenamesAndKeepsThePassword()
        {
            // Two unique names: the one saved first and the one it is renamed to.
            string sUser = Unique("user");
            string sRenamed = Unique("renamed");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            Assert.Empty(AddUser(frmProgram, sUser, "kept", "kept", "Administrator (Every right)"));
            DataGridView grdUsers = Find<DataGridView>(frmProgram, "grdUsersUsers");
            SelectRow(grdUsers, "UserName", sUser);

            // Edit mode on the selected user; only the name is changed, the password boxes are
            // left as they are.
            Click(frmProgram, "btnUsersEdit");
            Find<TextBox>(frmProgram, "txtUsersUserName").Text = sRenamed;
            Assert.Empty(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnUsersSave")));

            // The grid shows the new name in place of the old one.
            Assert.Contains(sRenamed, CellValues(grdUsers, "UserName"));
            Assert.DoesNotContain(sUser, CellValues(grdUsers, "UserName"));
            frmProgram.Close();
            // The renamed user logs in with the password given at the add, so an edit that leaves
            // the password boxes untouched keeps the password.
            StartAndLogin(sRenamed, "kept").Close();
        }

        [Fact]
        public void Users_SetPassword_ReplacesTheOldOne()
        {
            string sUser = Unique("user");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            Assert.Empty(AddUser(frmProgram, sUser, "old", "old", "Administrator (Every right)"));
            SelectRow(Find<DataGridView>(frmProgram, "grdUsersUsers"), "UserName", sUser);

            // Set Password works on the selected user, so the row is selected first.
            Click(frmProgram, "btnUsersSetPassword");
            Find<TextBox>(frmProgram, "txtUsersPassword").Text = "new";
            Find<TextBox>(frmProgram, "txtUsersConfirmPassword").Text = "new";
            Assert.Empty(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnUsersSave")));
            frmProgram.Close();

            // The new password logs in.
            StartAndLogin(sUser, "new").Close();
            List<string> lstMessages;
            frmProgram = Start(out lstMessages);
            // The old password no longer does, and is refused with the same message as any wrong
            // password.
            Assert.Equal(new[] { Text("grpGroup") + "|" + Text("message_invalid_user_name_or_password") }, Login(frmProgram, sUser, "old"));
            frmProgram.Close();
        }

        [Fact]
        public void Users_Delete_OnlyAfterConfirmation()
        {
            string sUser = Unique("user");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            Assert.Empty(AddUser(frmProgram, sUser, "a", "a", "Administrator (Every right)"));
            DataGridView grdUsers = Find<DataGridView>(frmProgram, "grdUsersUsers");

            SelectRow(grdUsers, "UserName", sUser);
            // Answering No to the confirmation raises that one box and deletes nothing.
            Assert.Single(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnUsersDelete"), DialogResult.No));
            Assert.Contains(sUser, CellValues(grdUsers, "UserName"));

            // The row is selected again before the second delete.
            SelectRow(grdUsers, "UserName", sUser);
            // The confirmation names the user on a line of its own after the question.
            Assert.Equal(new[] { Text("message_delete_user") + "|" + Text("message_confirm_user_delete") + "\n" + sUser },
                CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnUsersDelete"), DialogResult.Yes));
            // After Yes the user is gone from the grid.
            Assert.DoesNotContain(sUser, CellValues(grdUsers, "UserName"));
            frmProgram.Close();
        }

        [Fact]
        public void Users_IPProtectedUserFromAnotherAddress_IsRefused()
        {
            string sUser = Unique("user");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            Click(frmProgram, "btnUsersAdd");
            Find<TextBox>(frmProgram, "txtUsersUserName").Text = sUser;
            // The user may log in only from the address typed below; the password boxes are left
            // empty.
            Find<CheckBox>(frmProgram, "chkUsersIPProtected").Checked = true;
            Find<MaskedTextBox>(frmProgram, "mtxUsersIPAddress").Text = "203.0.113.7";
            TickRow(Find<DataGridView>(frmProgram, "grdUsersAccessLevel"), "AccessLevelName", "Administrator (Every right)", "Selected");
            // The save raises no message although no password was typed.
            Assert.Empty(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnUsersSave")));
            frmProgram.Close();

            List<string> lstMessages;
            frmProgram = Start(out lstMessages);
            // The login from this machine, with the empty password the user was saved with, is
            // refused for its address.
            Assert.Equal(new[] { Text("grpGroup") + "|" + Text("message_invalid_ip_address_permission") }, Login(frmProgram, sUser, ""));
            // The refused login leaves the login box showing.
            Assert.True(Find<GroupBox>(frmProgram, "grpGroup").Visible);
            frmProgram.Close();
        }
        #endregion

        #region Access levels and rights
        [Fact]
        public void AccessLevels_RightsGivenInTheTree_DecideTheButtonsOfTheNextSession()
        {
            string sLevel = Unique("level");
            string sUser = Unique("user");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            // The level grants Select and Update on users and Select on access levels, and nothing
            // else.
            Assert.Empty(AddAccessLevel(frmProgram, nCodeBase + 41, sLevel, "User Management/Select", "User Management/Update", "Access Level Management/Select"));
            // The new user holds only that level, so its next session shows that level's rights.
            Assert.Empty(AddUser(frmProgram, sUser, "a", "a", sLevel));
            frmProgram.Close();

            frmProgram = StartAndLogin(sUser, "a");
            // The test expects Select to enable the grids, Update to enable Edit and Set Password,
            // and the missing Insert and Delete rights to leave Add and Delete disabled.
            Assert.True(Find<DataGridView>(frmProgram, "grdUsersUsers").Enabled);
            Assert.False(Find<Button>(frmProgram, "btnUsersAdd").Enabled);
            Assert.True(Find<Button>(frmProgram, "btnUsersEdit").Enabled);
            Assert.True(Find<Button>(frmProgram, "btnUsersSetPassword").Enabled);
            Assert.False(Find<Button>(frmProgram, "btnUsersDelete").Enabled);
            // On access levels only Select was given, so the grid is usable and every button
            // disabled.
            Assert.True(Find<DataGridView>(frmProgram, "grdAccessLevelAccessLevels").Enabled);
            Assert.False(Find<Button>(frmProgram, "btnAccessLevelAdd").Enabled);
            Assert.False(Find<Button>(frmProgram, "btnAccessLevelEdit").Enabled);
            Assert.False(Find<Button>(frmProgram, "btnAccessLevelDelete").Enabled);
            frmProgram.Close();
        }

        [Fact]
        public void AccessLevels_SelectAllAndDeselectAll_AreSavedWithTheLevel()
        {
            string sLevel = Unique("level");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            TreeView treItems = Find<TreeView>(frmProgram, "treAccessLevelIdentityItems");
            DataGridView grdLevels = Find<DataGridView>(frmProgram, "grdAccessLevelAccessLevels");

            // Add mode before the tree menu, so Select All applies to the level being added.
            Click(frmProgram, "btnAccessLevelAdd");
            Find<MaskedTextBox>(frmProgram, "mtxAccessLevelCode").Text = (nCodeBase + 42).ToString();
            Find<TextBox>(frmProgram, "txtAccessLevelName").Text = sLevel;
            // Select All grants every right of every item in the tree.
            ChooseTreeMenu(treItems, "cmnAccessLevelTreeItemsSelectAll");
            Assert.Empty(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnAccessLevelSave")));
            // Selecting the saved level reloads its rights into the tree, so the check reads what
            // was saved.
            SelectRow(grdLevels, "AccessLevelName", sLevel);
            Assert.Equal(0, RightNode(treItems, "Identity Items Management/Export").StateImageIndex);

            // Edit mode on the same level; Deselect All then clears every right before the save.
            Click(frmProgram, "btnAccessLevelEdit");
            ChooseTreeMenu(treItems, "cmnAccessLevelTreeItemsDeselectAll");
            Assert.Empty(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnAccessLevelSave")));
            SelectRow(grdLevels, "AccessLevelName", sLevel);
            // State image 1 shows the right is no longer granted after the save.
            Assert.Equal(1, RightNode(treItems, "Identity Items Management/Export").StateImageIndex);
            frmProgram.Close();
        }

        [Fact]
        public void AccessLevels_Save_RefusesAnExistingCodeOrName()
        {
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            // Code 1 belongs to an existing level (the administrator's, as the next test shows),
            // so the add is refused for its code.
            Assert.Equal(new[] { Text("message_add_access_level") + "|" + Text("message_exist_access_level_code") },
                AddAccessLevel(frmProgram, 1, Unique("level")));
            Click(frmProgram, "btnAccessLevelCancel");
            // "administrator" in lower case is refused as an existing name, so level names are
            // compared without case.
            Assert.Equal(new[] { Text("message_add_access_level") + "|" + Text("message_invalid_access_level_name") },
                AddAccessLevel(frmProgram, nCodeBase + 43, "administrator"));
            frmProgram.Close();
        }

        [Fact]
        public void AccessLevels_AnAssignedLevelKeepsItsCodeAndIsNotDeleted()
        {
            string sLevel = Unique("level");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            DataGridView grdLevels = Find<DataGridView>(frmProgram, "grdAccessLevelAccessLevels");

            // The administrator's level is held by the admin user.
            SelectRow(grdLevels, "AccessLevelName", "Administrator");
            // Yes to the confirmation gives a second box refusing the delete, as a user holds the
            // level.
            Assert.Equal(new[] { Text("message_delete_access_level") + "|" + Text("message_confirm_access_level_delete") + "\nAdministrator",
                Text("message_delete_access_level") + "|" + Text("message_access_level_assigned_to_user") },
                CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnAccessLevelDelete"), DialogResult.Yes));

            // Changing the code of a level that a user holds is refused on save.
            Click(frmProgram, "btnAccessLevelEdit");
            Find<MaskedTextBox>(frmProgram, "mtxAccessLevelCode").Text = (nCodeBase + 44).ToString();
            Assert.Equal(new[] { Text("message_edit_access_level") + "|" + Text("message_access_level_code_assigned_to_user") },
                CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnAccessLevelSave")));
            // Cancel drops the edit, and the level keeps code 1.
            Click(frmProgram, "btnAccessLevelCancel");
            Assert.Contains("1", CellValues(grdLevels, "AccessLevelCode"));

            // A level no user holds is deleted.
            Assert.Empty(AddAccessLevel(frmProgram, nCodeBase + 45, sLevel));
            SelectRow(grdLevels, "AccessLevelName", sLevel);
            // Only the confirmation is raised, and the delete goes through.
            Assert.Single(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnAccessLevelDelete"), DialogResult.Yes));
            Assert.DoesNotContain(sLevel, CellValues(grdLevels, "AccessLevelName"));
            frmProgram.Close();
        }
        #endregion

        #region Identity items
        /// <summary>
        /// Fills the Identity Items panel in add mode and saves; sParent is chosen by its text in
        /// the parent list, the main root by its resource text.
        /// </summary>
        private static List<string> AddIdentityItem(frmMain frmProgram, int nCode, string sName, bool bIsParent, string sParent)
        {
            Click(frmProgram, "btnIdentityAdd");
            Find<MaskedTextBox>(frmProgram, "mtxIdentityCode").Text = nCode.ToString();
            Find<TextBox>(frmProgram, "txtIdentityName").Text = sName;
            // Every new item is saved with the Select right offered.
            Find<CheckBox>(frmProgram, "chkAccessLevelCanSelect").Checked = true;
            Find<CheckBox>(frmProgram, "chkIsParent").Checked = bIsParent;
            // Setting SelectedItem by text picks the entry equal to sParent; a text not in the
            // list leaves no parent chosen.
            Find<ComboBox>(frmProgram, "cmbParentName").SelectedItem = sParent;
            return CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnIdentitySave"));
        }

        [Fact]
        public void IdentityItems_AddedUnderAParent_ShowInTheListAndTheTree()
        {
            string sParent = Unique("parent");
            string sChild = Unique("child");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            // The parent is flagged as a parent and put under the main root, so it shows in the
            // parent list for the child.
            Assert.Empty(AddIdentityItem(frmProgram, nCodeBase + 51, sParent, true, Text("message_main_root")));
            Assert.Empty(AddIdentityItem(frmProgram, nCodeBase + 52, sChild, false, sParent));

            DataGridView grdItems = Find<DataGridView>(frmProgram, "grdIdentityItems");
            int nChild = CellValues(grdItems, "IdentityName").IndexOf(sChild);
            // The grid shows the typed code plus 100000000: with nCodeBase 123400 the code typed
            // is 123452 and the grid holds 100123452.
            Assert.Equal(100000000 + nCodeBase + 52, grdItems.Rows[nChild].Cells["IdentityCode"].Value);
            Assert.Equal(sParent, grdItems.Rows[nChild].Cells["ParentIdentityName"].Value);

            TreeView treItems = Find<TreeView>(frmProgram, "treAccessLevelIdentityItems");
            // The Select right's node sits under the child's node, which sits under the parent's
            // node; that node's name is the parent name followed by " {1}".
            Assert.Equal(sParent + " {1}", RightNode(treItems, sChild + "/Select").Parent.Parent.Name);
            frmProgram.Close();
        }

        [Fact]
        public void IdentityItems_Edit_ChangesCodeAndName()
        {
            string sItem = Unique("item");
            string sRenamed = Unique("renamed");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            Assert.Empty(AddIdentityItem(frmProgram, nCodeBase + 53, sItem, false, Text("message_main_root")));
            DataGridView grdItems = Find<DataGridView>(frmProgram, "grdIdentityItems");
            SelectRow(grdItems, "IdentityName", sItem);

            Click(frmProgram, "btnIdentityEdit");
            // Edit mode shows the code that was typed at the add, without the 100000000 added in
            // the grid; Trim removes blanks around the masked digits.
            Assert.Equal((nCodeBase + 53).ToString(), Find<MaskedTextBox>(frmProgram, "mtxIdentityCode").Text.Trim());
            // Both code and name are changed in one save.
            Find<MaskedTextBox>(frmProgram, "mtxIdentityCode").Text = (nCodeBase + 54).ToString();
            Find<TextBox>(frmProgram, "txtIdentityName").Text = sRenamed;
            Assert.Empty(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnIdentitySave")));

            int nItem = CellValues(grdItems, "IdentityName").IndexOf(sRenamed);
            // The grid shows the new code with 100000000 added, as for an add.
            Assert.Equal(100000000 + nCodeBase + 54, grdItems.Rows[nItem].Cells["IdentityCode"].Value);
            Assert.DoesNotContain(sItem, CellValues(grdItems, "IdentityName"));
            frmProgram.Close();
        }

        [Fact]
        public void IdentityItems_AnItemInUseIsNotDeletedNorGivenAnExistingCode()
        {
            string sItem = Unique("item");
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            DataGridView grdItems = Find<DataGridView>(frmProgram, "grdIdentityItems");

            // User Management is granted by the administrator's level, so deleting it is refused.
            SelectRow(grdItems, "IdentityName", "User Management");
            // Yes to the confirmation gives a second box refusing the delete, as an access level
            // uses the item.
            Assert.Equal(new[] { Text("message_delete_identity") + "|" + Text("message_confirm_identity_delete") + "\nUser Management",
                Text("message_delete_identity") + "|" + Text("message_identity_assigned_to_access_level") },
                CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnIdentityDelete"), DialogResult.Yes));

            // Code 1 is taken by a seeded item, so the add is refused for its code.
            Assert.Equal(new[] { Text("message_add_identity") + "|" + Text("message_exist_identity_code") },
                AddIdentityItem(frmProgram, 1, sItem, false, Text("message_main_root")));
            // Cancel leaves add mode before the next add.
            Click(frmProgram, "btnIdentityCancel");

            // An item no access level uses is deleted.
            Assert.Empty(AddIdentityItem(frmProgram, nCodeBase + 55, sItem, false, Text("message_main_root")));
            SelectRow(grdItems, "IdentityName", sItem);
            // Only the confirmation is raised, and the delete goes through.
            Assert.Single(CMessageBoxAnswer.Answer(() => Click(frmProgram, "btnIdentityDelete"), DialogResult.Yes));
            Assert.DoesNotContain(sItem, CellValues(grdItems, "IdentityName"));
            frmProgram.Close();
        }
        #endregion

        #region Product dependencies
        [Fact]
        public void AddProductDependency_AddsTheNamedProductsIdentityItemsToTheTree()
        {
            frmMain frmProgram = StartAndLogin(sAdminUser, sAdminPassword);
            // oAccessLevel is private to frmMain, so it is read by reflection to call
            // AddProductDependency directly.
            CAccessLevel oAccessLevel = (CAccessLevel)typeof(frmMain).GetField("oAccessLevel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(frmProgram);
            TreeView treItems = Find<TreeView>(frmProgram, "treAccessLevelIdentityItems");
            // The count of top-level nodes before any dependency is added.
            int nItems = treItems.Nodes.Count;

            // An unknown product returns false and adds nothing to the tree.
            Assert.False(oAccessLevel.AddProductDependency(Unique("NoSuchProduct")));
            Assert.Equal(nItems, treItems.Nodes.Count);

            // The product itself, as a dependency, brings its own items a second time.
            Assert.True(oAccessLevel.AddProductDependency(new CProductProperty().Product));
            Assert.Equal(2 * nItems, treItems.Nodes.Count);
            frmProgram.Close();
        }
        #endregion

        #region CProductProperty
        [Fact]
        public void ProductProperty_RoundTripsThroughBinaryFormatter()
        {
            // A new instance carries the product's fixed properties; only ProductDependency is set
            // by the test.
            CProductProperty oProperty = new CProductProperty();
            oProperty.ProductDependency = "Framework";
            BinaryFormatter bfFormatter = new BinaryFormatter();
            MemoryStream msStream = new MemoryStream();
            // Serialize leaves the stream at its end, so Position is set back to 0 before reading
            // it again.
            bfFormatter.Serialize(msStream, oProperty);
            msStream.Position = 0;

            CProductProperty oCopy = (CProductProperty)bfFormatter.Deserialize(msStream);

            // The copy keeps the fixed names and version, the dependency set above, and texts read
            // from the same resources as frmMain's.
            Assert.Equal("AccessLevelManagement", oCopy.Product);
            Assert.Equal("AccessLevelManagementFullVersion", oCopy.ProductID);
            Assert.Equal("2.3.0.0", oCopy.Version);
            Assert.Equal("Framework", oCopy.ProductDependency);
            Assert.Equal(Text("frmMain"), oCopy.Text);
            Assert.Equal(Text("frmMain"), oCopy.ToolTip);
            // No icon is set on a new instance, and the copy keeps it null.
            Assert.Null(oCopy.ProductIcon);
        }
        #endregion
    }
}
