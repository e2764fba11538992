/*
 * Maintains a security database through three WinForms panels: users and the access levels granted
 * to them, access levels and the rights they grant on identity items, and the identity items
 * themselves. The constructor points the connection string at the security catalog, loads the
 * server tables into the shared DataSet through stored procedures, finds each panel's controls by
 * name and wires their events. Each panel runs the same cycle. A Check method sets the buttons
 * from the signed-in user's rights, an Update...Environment method builds a display table and
 * binds a grid, and a grid selection fills the detail editors. Add, Edit and Set Password clicks
 * set the single shared _CurrentState and call EnableControls; Save then validates against the
 * loaded tables, writes through stored procedures and reloads every panel through
 * AfterDatabaseChangesUpdate. Because one state covers all three panels, EnableControls locks the
 * other panels' button bars while one panel is editing.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using General;
using DatabaseManager;

namespace AccessLevelManagement
{
    /// <summary>
    /// Keeps no records of its own beyond the DataSet it is given and the edit-mode snapshot
    /// fields. Every list on screen is rebuilt from that DataSet after each database write. During
    /// an access-level add or edit, the only unsaved changes are the rights held in
    /// IdentityDataTable.
    /// </summary>
    class CAccessLevel
    {
        /// <summary>
        /// The caller's DataSet, shared and changed in place. Server result tables (the
        /// _Management, _Distinct and ParentsName tables) are refilled here, and display tables
        /// such as UsersDataTable, AccessLevelDataTable and IdentityDataTable are added and
        /// replaced by name. Other code holding the same DataSet sees these tables change. It is
        /// also passed to CGeneral for the software type code and for the signed-in user's rights
        /// checks.
        /// </summary>
        private DataSet dsAccessLevel;
        /// <summary>
        /// Set once in the constructor to the caller's string with its catalog switched to the
        /// security database. Every stored procedure call in the class uses this value.
        /// </summary>
        private String sConnectionString;
        /// <summary>
        /// Name of the user chosen by Edit or Set Password. Save deletes and reinserts rows under
        /// this name, or updates the password of this name, so it must hold the name as it was when
        /// the click happened.
        /// </summary>
        private String sEditModeUserName = "";
        /// <summary>
        /// Stored password read from the selected user's row. The edit save writes it back
        /// unchanged, because all of the user's rows are deleted first and the password boxes stay
        /// blank and disabled while a user is edited.
        /// </summary>
        private String sEditModePassword = "";
        /// <summary>
        /// Name of the access level opened by Edit. The uniqueness check on Save skips rows with
        /// this name, so a level may keep its own name.
        /// </summary>
        private String sEditModeAccessLevelName = "";
        private String sEditModeIdentityName = "";

        // UI Components
        private Panel pnlUsers;
        /// <summary>
        /// None of these controls is created here. The constructor fetches each one by its designer
        /// name from the panel, group box or flow panel that holds it, so renaming a control in the
        /// designer breaks that lookup.
        /// </summary>
        private GroupBox grpUsersFields;
        private FlowLayoutPanel flpUsersButtons;
        private DataGridView grdUsersUsers;
        private DataGridView grdUsersAccessLevel;
        private TextBox txtUsersUserName;
        private TextBox txtUsersPassword;
        private TextBox txtUsersConfirmPassword;
        private MaskedTextBox mtxUsersIPAddress;
        private CheckBox chkUsersIPProtected;
        private Button btnUsersAdd;
        private Button btnUsersEdit;
        private Button btnUsersDelete;
        private Button btnUsersSave;
        private Button btnUsersCancel;
        private Button btnUsersSetPassword;

        private Panel pnlAccessLevel;
        private GroupBox grpAccessLevelsFields;
        private FlowLayoutPanel flpAccessLevelsButtons;
        private DataGridView grdAccessLevelAccessLevels;
        private MaskedTextBox mtxAccessLevelCode;
        private TextBox txtAccessLevelName;
        private TextBox txtAccessLevelDescription;
        private Button btnAccessLevelAdd;
        private Button btnAccessLevelEdit;
        private Button btnAccessLevelDelete;
        private Button btnAccessLevelSave;
        private Button btnAccessLevelCancel;
        /// <summary>
        /// Tree of identity items and their rights for the selected access level. An identity node
        /// carries its Int32 IdentityCode in Tag, and a right leaf carries a "code, Column" string.
        /// StateImageIndex 0 marks a granted right and 1 a right that is not granted.
        /// </summary>
        private TreeView treAccessLevelIdentityItems;
        /// <summary>
        /// Taken from the tree's ContextMenuStrip property rather than looked up by name, so the
        /// tree must have a menu assigned in the designer. Its items are addressed by the names
        /// used in the mouse-down and item-click handlers.
        /// </summary>
        private ContextMenuStrip cmnAccessLevelTreeItems;
        /// <summary>
        /// Despite the AccessLevel prefix, these checkboxes sit in the identity panel's field
        /// group. They edit which rights an identity item offers, stored in the ...Enabled columns,
        /// not the rights an access level grants.
        /// </summary>
        private CheckBox chkAccessLevelCanSelect;
        private CheckBox chkAccessLevelCanInsert;
        private CheckBox chkAccessLevelCanDelete;
        private CheckBox chkAccessLevelCanUpdate;
        private CheckBox chkAccessLevelCanReport;
        private CheckBox chkAccessLevelCanPrint;
        private CheckBox chkAccessLevelCanOpen;
        private CheckBox chkAccessLevelCanSave;
        private CheckBox chkAccessLevelCanNew;
        private CheckBox chkAccessLevelCanImport;
        private CheckBox chkAccessLevelCanExport;
        private CheckBox chkAccessLevelCanExit;
        private CheckBox chkAccessLevelCanExecute;
        /// <summary>
        /// Raised while CheckAccessLevelAccessLevels changes the tree and its buttons. The tree's
        /// right-button handler does nothing while it is set.
        /// </summary>
        private volatile Boolean bTreeIsBusy;

        private Panel pnlIdentityItems;
        private GroupBox grpIdentitiesFields;
        private FlowLayoutPanel flpIdentitiesButtons;
        private TableLayoutPanel tlpIdentityItems;
        private DataGridView grdIdentityItems;
        private MaskedTextBox mtxIdentityCode;
        private TextBox txtIdentityName;
        private TextBox txtIdentityDescription;
        private CheckBox chkIsParent;
        private ComboBox cmbParentName;
        private Button btnIdentityAdd;
        private Button btnIdentityEdit;
        private Button btnIdentityDelete;
        private Button btnIdentitySave;
        private Button btnIdentityCancel;

        /// <summary>
        /// The single edit state shared by all three panels. Disable is the idle state. Every other
        /// value names the panel operation whose Save is pending, and each Save handler switches on
        /// it to choose its validation and stored procedure.
        /// </summary>
        enum Task : byte
        {
            Disable,
            UsersAddUser,
            UsersEditUser,
            UsersDeleteUser,
            UsersSetPassword,
            AccessLevelAddAccess,
            AccessLevelEditAccess,
            AccessLevelDeleteAccess,
            IdentityAddItem,
            IdentityEditItem,
            IdentityDeleteItem
        };
        /// <summary>
        /// Starts as Disable, the enum's first value. Add, Edit and Set Password clicks set it;
        /// Cancel or a valid Save resets it. The tree handlers and AddNodeIdentityChild also read
        /// it: rights can be toggled only during an access-level add or edit, and an add shows an
        /// empty tree.
        /// </summary>
        private Task _CurrentState;
        /// <summary>
        /// Code of the access level opened by Edit. Save deletes the rows stored under this code
        /// and refuses a different new code while any user still holds this one.
        /// </summary>
        private Int32 nEditModeAccessLevelCode;
        private Int32 nEditModeIdentityCode;

        /// <summary>
        /// Takes the three panels whose child controls it drives, the shared DataSet and a
        /// connection string. The order of steps matters: each Check method touches buttons that
        /// must already have been fetched, and the data must be loaded before any grid is bound.
        /// </summary>
        public CAccessLevel(Panel pnlUsersRef, Panel pnlAccessLevelRef, Panel pnlIdentityItemsRef, DataSet dsAccessLevelRef, String sConnectionStringValue)
        {
            // Lets queued window messages run before the database round trips below hold the UI
            // thread.
            Application.DoEvents();

            dsAccessLevel = dsAccessLevelRef;
            sConnectionString = sConnectionStringValue;
            // The builder parses the caller's string so that only the catalog is changed and the
            // other settings keep their values.
            SqlConnectionStringBuilder oConnectionStringBuilder = new SqlConnectionStringBuilder(sConnectionString);
            // Replace works on substrings: "master" becomes "dbSecurityData", a catalog named
            // "Sales" is left as it is, and a longer name that contains "master" gets only that
            // part replaced.
            oConnectionStringBuilder.InitialCatalog = oConnectionStringBuilder.InitialCatalog.Replace("master", "dbSecurityData");
            sConnectionString = oConnectionStringBuilder.ConnectionString;

            // Loads every server table the panels read. It must run before the Check and Update
            // calls below, which read dsAccessLevel.
            UpdateAccessLevelDataSet();

            // Users Init
            pnlUsers = pnlUsersRef;
            // Each control is fetched from its container by designer name and cast to its type. A
            // control of another type fails the cast here, at construction.
            grpUsersFields = (GroupBox)CGeneral.FindControl(pnlUsers, "grpUsersFields");
            flpUsersButtons = (FlowLayoutPanel)CGeneral.FindControl(pnlUsers, "flpUsersButtons");
            grdUsersUsers = (DataGridView)CGeneral.FindControl(pnlUsers, "grdUsersUsers");
            // Wired before the grid is bound, so the binding in UpdateUsersEnvironment can already
            // raise SelectionChanged and fill the user editors.
            grdUsersUsers.SelectionChanged += new EventHandler(grdUsersUsers_SelectionChanged);
            grdUsersAccessLevel = (DataGridView)CGeneral.FindControl(pnlUsers, "grdUsersAccessLevel");
            txtUsersUserName = (TextBox)CGeneral.FindControl(grpUsersFields, "txtUsersUserName");
            txtUsersPassword = (TextBox)CGeneral.FindControl(grpUsersFields, "txtUsersPassword");
            txtUsersConfirmPassword = (TextBox)CGeneral.FindControl(grpUsersFields, "txtUsersConfirmPassword");
            mtxUsersIPAddress = (MaskedTextBox)CGeneral.FindControl(grpUsersFields, "mtxUsersIPAddress");
            chkUsersIPProtected = (CheckBox)CGeneral.FindControl(grpUsersFields, "chkUsersIPProtected");
            // Toggling IP protection switches the IP box between editable and read-only.
            chkUsersIPProtected.CheckedChanged += new EventHandler(chkUsersIPProtected_CheckedChanged);
            btnUsersAdd = (Button)CGeneral.FindControl(flpUsersButtons, "btnUsersAdd");
            btnUsersAdd.Click += new EventHandler(btnUsersAdd_Click);
            btnUsersEdit = (Button)CGeneral.FindControl(flpUsersButtons, "btnUsersEdit");
            btnUsersEdit.Click += new EventHandler(btnUsersEdit_Click);
            btnUsersDelete = (Button)CGeneral.FindControl(flpUsersButtons, "btnUsersDelete");
            btnUsersDelete.Click += new EventHandler(btnUsersDelete_Click);
            btnUsersSave = (Button)CGeneral.FindControl(flpUsersButtons, "btnUsersSave");
            btnUsersSave.Click += new EventHandler(btnUsersSave_Click);
            btnUsersCancel = (Button)CGeneral.FindControl(flpUsersButtons, "btnUsersCancel");
            btnUsersCancel.Click += new EventHandler(btnUsersCancel_Click);
            btnUsersSetPassword = (Button)CGeneral.FindControl(flpUsersButtons, "btnUsersSetPassword");
            btnUsersSetPassword.Click += new EventHandler(btnUsersSetPassword_Click);

            
            // CheckUsersAccessLevel sets the buttons from the signed-in user's rights on the User
            // Management item. It returns false when the select right is missing.
            if (CheckUsersAccessLevel())
            {
                UpdateUsersEnvironment();
                UpdateUsersAccessLevelRelation();
            }
            else
            {
                // Without the select right both user grids are left unbound and show nothing.
                grdUsersUsers.DataSource = null;
                grdUsersAccessLevel.DataSource = null;
            }

            // Access Level Init
            pnlAccessLevel = pnlAccessLevelRef;
            grpAccessLevelsFields = (GroupBox)CGeneral.FindControl(pnlAccessLevel, "grpAccessLevelsFields");
            flpAccessLevelsButtons = (FlowLayoutPanel)CGeneral.FindControl(pnlAccessLevel, "flpAccessLevelsButtons");
            grdAccessLevelAccessLevels = (DataGridView)CGeneral.FindControl(pnlAccessLevel, "grdAccessLevelAccessLevels");
            // Wired before UpdateAccessLevelEnvironment binds the grid. On the first load that
            // binding raises SelectionChanged before IdentityDataTable exists, and the handler's
            // check for that table keeps the tree untouched until it is built.
            grdAccessLevelAccessLevels.SelectionChanged += new EventHandler(grdAccessLevelAccessLevels_SelectionChanged);
            treAccessLevelIdentityItems = (TreeView)CGeneral.FindControl(pnlAccessLevel, "treAccessLevelIdentityItems");
            // Double-click, the Space key and the context menu's toggle item all reach the same
            // toggle logic.
            treAccessLevelIdentityItems.DoubleClick += new EventHandler(treAccessLevelIdentityItems_DoubleClick);
            treAccessLevelIdentityItems.KeyPress += new KeyPressEventHandler(treAccessLevelIdentityItems_KeyPress);
            cmnAccessLevelTreeItems = treAccessLevelIdentityItems.ContextMenuStrip;
            // One handler serves every item of the tree's context menu and tells them apart by
            // item name.
            cmnAccessLevelTreeItems.ItemClicked += new ToolStripItemClickedEventHandler(cmnAccessLevelTreeItems_ItemClicked);
            // A right-button press sets which context menu items are enabled, based on the edit
            // state and the selected node.
            treAccessLevelIdentityItems.MouseDown += new MouseEventHandler(treAccessLevelIdentityItems_MouseDown);
            mtxAccessLevelCode = (MaskedTextBox)CGeneral.FindControl(grpAccessLevelsFields, "mtxAccessLevelCode");
            txtAccessLevelName = (TextBox)CGeneral.FindControl(grpAccessLevelsFields, "txtAccessLevelName");
            txtAccessLevelDescription = (TextBox)CGeneral.FindControl(grpAccessLevelsFields, "txtAccessLevelDescription");
            btnAccessLevelAdd = (Button)CGeneral.FindControl(flpAccessLevelsButtons, "btnAccessLevelAdd");
            btnAccessLevelAdd.Click += new EventHandler(btnAccessLevelAdd_Click);
            btnAccessLevelEdit = (Button)CGeneral.FindControl(flpAccessLevelsButtons, "btnAccessLevelEdit");
            btnAccessLevelEdit.Click += new EventHandler(btnAccessLevelEdit_Click);
            btnAccessLevelDelete = (Button)CGeneral.FindControl(flpAccessLevelsButtons, "btnAccessLevelDelete");
            btnAccessLevelDelete.Click += new EventHandler(btnAccessLevelDelete_Click);
            btnAccessLevelSave = (Button)CGeneral.FindControl(flpAccessLevelsButtons, "btnAccessLevelSave");
            btnAccessLevelSave.Click += new EventHandler(btnAccessLevelSave_Click);
            btnAccessLevelCancel = (Button)CGeneral.FindControl(flpAccessLevelsButtons, "btnAccessLevelCancel");
            btnAccessLevelCancel.Click += new EventHandler(btnAccessLevelCancel_Click);

            // Same rights gate for the Access Level Management item.
            if (CheckAccessLevelAccessLevels())
            {
                UpdateAccessLevelEnvironment();
                UpdateAccessLevelIdentityRelation();
            }
            else
            {
                // Without the select right the level grid is unbound and the tree is emptied, so
                // no rights are shown.
                grdAccessLevelAccessLevels.DataSource = null;
                treAccessLevelIdentityItems.Nodes.Clear();
            }

            // Identity Items Init
            pnlIdentityItems = pnlIdentityItemsRef;
            grpIdentitiesFields = (GroupBox)CGeneral.FindControl(pnlIdentityItems, "grpIdentitiesFields");
            flpIdentitiesButtons = (FlowLayoutPanel)CGeneral.FindControl(pnlIdentityItems, "flpIdentitiesButtons");
            tlpIdentityItems = (TableLayoutPanel)CGeneral.FindControl(pnlIdentityItems, "tlpIdentityItems");
            grdIdentityItems = (DataGridView)CGeneral.FindControl(pnlIdentityItems, "grdIdentityItems");
            // Wired before the identity grid is bound. The handler's guard on the parent combo's
            // item count covers the selection raised during the first binding.
            grdIdentityItems.SelectionChanged += new EventHandler(grdIdentityItems_SelectionChanged);
            mtxIdentityCode = (MaskedTextBox)CGeneral.FindControl(grpIdentitiesFields, "mtxIdentityCode");
            txtIdentityName = (TextBox)CGeneral.FindControl(grpIdentitiesFields, "txtIdentityName");
            txtIdentityDescription = (TextBox)CGeneral.FindControl(grpIdentitiesFields, "txtIdentityDescription");
            btnIdentityAdd = (Button)CGeneral.FindControl(flpIdentitiesButtons, "btnIdentityAdd");
            btnIdentityAdd.Click += new EventHandler(btnIdentityAdd_Click);
            btnIdentityEdit = (Button)CGeneral.FindControl(flpIdentitiesButtons, "btnIdentityEdit");
            btnIdentityEdit.Click += new EventHandler(btnIdentityEdit_Click);
            btnIdentityDelete = (Button)CGeneral.FindControl(flpIdentitiesButtons, "btnIdentityDelete");
            btnIdentityDelete.Click += new EventHandler(btnIdentityDelete_Click);
            btnIdentitySave = (Button)CGeneral.FindControl(flpIdentitiesButtons, "btnIdentitySave");
            btnIdentitySave.Click += new EventHandler(btnIdentitySave_Click);
            btnIdentityCancel = (Button)CGeneral.FindControl(flpIdentitiesButtons, "btnIdentityCancel");
            btnIdentityCancel.Click += new EventHandler(btnIdentityCancel_Click);
            // These checkboxes live in the identity panel, so they are fetched from
            // grpIdentitiesFields.
            chkAccessLevelCanSelect = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanSelect");
            chkAccessLevelCanInsert = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanInsert");
            chkAccessLevelCanDelete = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanDelete");
            chkAccessLevelCanUpdate = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanUpdate");
            chkAccessLevelCanReport = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanReport");
            chkAccessLevelCanPrint = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanPrint");
            chkAccessLevelCanOpen = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanOpen");
            chkAccessLevelCanSave = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanSave");
            chkAccessLevelCanNew = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanNew");
            chkAccessLevelCanImport = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanImport");
            chkAccessLevelCanExport = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanExport");
            chkAccessLevelCanExit = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanExit");
            chkAccessLevelCanExecute = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkAccessLevelCanExecute");
            chkIsParent = (CheckBox)CGeneral.FindControl(grpIdentitiesFields, "chkIsParent");
            chkIsParent.CheckedChanged += new EventHandler(chkIsParent_CheckedChanged);
            // Fetched before UpdateIdentityEnvironment, which fills this combo with the root entry
            // and the parent names.
            cmbParentName = (ComboBox)CGeneral.FindControl(grpIdentitiesFields, "cmbParentName");

            // CheckIdentityAccessLevels performs no rights test and always returns true, so this
            // panel is always bound.
            if (CheckIdentityAccessLevels())
            {
                UpdateIdentityEnvironment();
                UpdateIdentityRelation();
            }
            else
            {
                grdIdentityItems.DataSource = null;
            }

            // Puts every panel in the idle layout: field groups disabled, button bars enabled.
            EnableControls(Task.Disable);
        }

        // Basic services
        private void UpdateAccessLevelDataSet()
        {
            // Reloads the six server tables for the current product through numbered stored
            // procedures (the ;N suffix selects a procedure within a SQL Server numbered group).
            // Each table is dropped by name before its fill, so the fill creates it again. The
            // test is IndexOf > 0, so a copy that is the first table of the DataSet is not
            // dropped.
            Int16 nSoftwareCode;
            // Every fill is filtered by this software code, which CGeneral reads from the DataSet.
            nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

            if (dsAccessLevel.Tables.IndexOf("SecurityDataTable_Management_Distinct") > 0)
            {
                dsAccessLevel.Tables.Remove("SecurityDataTable_Management_Distinct");
            }
            // One row per user, for the user grid.
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSecurityData;4", dsAccessLevel, new String[] { "SecurityDataTable_Management_Distinct" },
                                      new SqlParameter("@SoftwareCode", nSoftwareCode));

            if (dsAccessLevel.Tables.IndexOf("SecurityDataTable_Management") > 0)
            {
                dsAccessLevel.Tables.Remove("SecurityDataTable_Management");
            }
            // One row per user and granted access level. The user editors, the grant ticks and the
            // delete checks all read this table.
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSecurityData;1", dsAccessLevel, new String[] { "SecurityDataTable_Management" },
                                      new SqlParameter("@SoftwareCode", nSoftwareCode));

            if (dsAccessLevel.Tables.IndexOf("AccessLevelTable_Management_Distinct") > 0)
            {
                dsAccessLevel.Tables.Remove("AccessLevelTable_Management_Distinct");
            }
            // One row per access level, for the level grid and the grant grid.
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectAccessLevelData;3", dsAccessLevel, new String[] { "AccessLevelTable_Management_Distinct" },
                                      new SqlParameter("@SoftwareCode", nSoftwareCode));

            if (dsAccessLevel.Tables.IndexOf("AccessLevelTable_Management") > 0)
            {
                dsAccessLevel.Tables.Remove("AccessLevelTable_Management");
            }
            // One row per access level and identity item it covers, holding the granted right
            // bits. The tree and the duplicate checks read it.
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectAccessLevelData;2", dsAccessLevel, new String[] { "AccessLevelTable_Management" },
                                      new SqlParameter("@SoftwareCode", nSoftwareCode));

            if (dsAccessLevel.Tables.IndexOf("IdentityTable_Management") > 0)
            {
                dsAccessLevel.Tables.Remove("IdentityTable_Management");
            }
            // Identity items of the current product, filled before the dependency loop below adds
            // rows for other products.
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectIdentityData;1", dsAccessLevel, new String[] { "IdentityTable_Management" },
                                      new SqlParameter("@SoftwareCode", nSoftwareCode));

            // For each product added through AddProductDependency, identity rows of that product's
            // software code are read into the same IdentityTable_Management name. The rights tree
            // and the identity duplicate checks then see them, while UpdateIdentityEnvironment
            // filters them back out by SoftwareCode.
            if (dsAccessLevel.Tables.Contains("ProductDependencyDataTable"))
            {
                foreach (DataRow drProductDependency in dsAccessLevel.Tables["ProductDependencyDataTable"].Rows)
                {
                    SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectIdentityData;3", dsAccessLevel, new String[] { "IdentityTable_Management" },
                                              new SqlParameter("@SoftwareCode", (Int16)drProductDependency["SoftwareCode"]));
                }
            }

            // Names of identity items usable as parents, keyed by SoftwareCode and IdentityCode.
            // The parent-name grid column and the parent combo are both built from it.
            if (dsAccessLevel.Tables.IndexOf("IdentityTable_ParentsName") > 0)
            {
                dsAccessLevel.Tables.Remove("IdentityTable_ParentsName");
            }
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectIdentityData;2", dsAccessLevel, new String[] { "IdentityTable_ParentsName" },
                                      new SqlParameter("@SoftwareCode", nSoftwareCode));
        }

        /// <summary>
        /// Runs after every database write. It reloads the server tables, then for each panel
        /// repeats the rights check and rebuilds the display tables. The true overloads reselect
        /// the first grid row, so the editors and the rights tree show fresh data. The selection
        /// made before the write is not kept.
        /// </summary>
        private void AfterDatabaseChangesUpdate()
        {
            // Server tables are refreshed first because every Update method below rebuilds its
            // display tables from them.
            UpdateAccessLevelDataSet();

            // The rights check runs again on every reload, so the buttons follow the signed-in
            // user's rights after each write.
            if (CheckUsersAccessLevel())
            {
                UpdateUsersEnvironment();
                UpdateUsersAccessLevelRelation(true);
            }
            else
            {
                grdUsersUsers.DataSource = null;
                grdUsersAccessLevel.DataSource = null;
            }

            if (CheckAccessLevelAccessLevels())
            {
                UpdateAccessLevelEnvironment();
                UpdateAccessLevelIdentityRelation(true);
            }
            else
            {
                grdAccessLevelAccessLevels.DataSource = null;
                treAccessLevelIdentityItems.Nodes.Clear();
            }

            if (CheckIdentityAccessLevels())
            {
                UpdateIdentityEnvironment();
                UpdateIdentityRelation(true);
            }
            else
            {
                grdIdentityItems.DataSource = null;
            }
        }

        /// <summary>
        /// Makes another product's identity items part of this screen. It finds the product's
        /// software code by name in the software type list, records it in
        /// ProductDependencyDataTable and reloads everything, so that product's identities appear
        /// in the rights tree. It returns false, with no reload, when no software type has this
        /// name.
        /// </summary>
        public Boolean AddProductDependency(String sProductName)
        {
            Boolean bSuccessful = false;
            Int16 nSoftwareCodeDependency = -1;

            // Created on first use with an Int16 SoftwareCode column, the type that
            // UpdateAccessLevelDataSet casts to.
            if (dsAccessLevel.Tables.IndexOf("ProductDependencyDataTable") <= 0)
            {
                DataTable dtProductDependency = new DataTable("ProductDependencyDataTable");
                DataColumn dc;

                dc = new DataColumn();
                dc.ColumnName = "SoftwareCode";
                dc.DataType = System.Type.GetType("System.Int16");
                dtProductDependency.Columns.Add(dc);

                dc = new DataColumn();
                dc.ColumnName = "SoftwareName";
                dtProductDependency.Columns.Add(dc);

                dsAccessLevel.Tables.Add(dtProductDependency);
            }

            // A separate DataSet holds the software type list, so dsAccessLevel keeps no copy of
            // it.
            DataSet dsSoftwareType = new DataSet();
            SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSoftwareTypeData;1", dsSoftwareType, new String[] { "SoftwareTypeTable" });
            foreach (DataRow drSoftwareType in dsSoftwareType.Tables["SoftwareTypeTable"].Rows)
            {
                Application.DoEvents();
                // Only the stored name is trimmed, and the comparison is exact and case-sensitive.
                // A stored "Alpha" matches "Alpha" but not "alpha" or "Alpha ".
                if (drSoftwareType["SoftwareName"].ToString().Trim().Equals(sProductName))
                {
                    nSoftwareCodeDependency = (Int16)drSoftwareType["SoftwareCode"];
                    break;
                }
            }

            // The code stays -1 when no name matched. A matched code of 0 is treated the same way,
            // since only codes above zero are added.
            if (nSoftwareCodeDependency > 0)
            {
                DataRow row = dsAccessLevel.Tables["ProductDependencyDataTable"].NewRow();
                row["SoftwareCode"] = nSoftwareCodeDependency;
                row["SoftwareName"] = sProductName.Trim();
                dsAccessLevel.Tables["ProductDependencyDataTable"].Rows.Add(row);
                bSuccessful = true;

                // The reload makes UpdateAccessLevelDataSet read the new product's identity rows,
                // so the tree shows them.
                AfterDatabaseChangesUpdate();
            }

            return bSuccessful;
        }

        // Users management
        private Boolean CheckUsersAccessLevel()
        {
            // Applies the signed-in user's rights on the User Management item, as CGeneral reports
            // them. Without the select right, both grids and every action button are disabled and
            // the method returns false. Otherwise the insert, update and delete rights each enable
            // one button, and the update right also enables Set Password. Cancel calls it to
            // restore the buttons that EnableControls turned off.
            Boolean bEnabled = true;

            if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "User Management", CGeneral.IdentityItem.CanSelect) == false)
            {
                bEnabled = false;
                grdUsersUsers.Enabled = false;
                grdUsersUsers.ReadOnly = true;
                grdUsersAccessLevel.Enabled = false;
                grdUsersAccessLevel.ReadOnly = true;
                btnUsersAdd.Enabled = false;
                btnUsersEdit.Enabled = false;
                btnUsersDelete.Enabled = false;
                btnUsersSetPassword.Enabled = false;
            }
            else
            {
                grdUsersUsers.Enabled = true;
                // Grids are read-only in idle. EnableControls opens only the grant grid's Selected
                // column during an add or edit.
                grdUsersUsers.ReadOnly = true;
                grdUsersAccessLevel.Enabled = true;
                grdUsersAccessLevel.ReadOnly = true;

                if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "User Management", CGeneral.IdentityItem.CanInsert))
                {
                    btnUsersAdd.Enabled = true;
                }
                else
                {
                    btnUsersAdd.Enabled = false;
                }

                if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "User Management", CGeneral.IdentityItem.CanUpdate))
                {
                    btnUsersEdit.Enabled = true;
                    btnUsersSetPassword.Enabled = true;
                }
                else
                {
                    btnUsersEdit.Enabled = false;
                    btnUsersSetPassword.Enabled = false;
                }

                if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "User Management", CGeneral.IdentityItem.CanDelete))
                {
                    btnUsersDelete.Enabled = true;
                }
                else
                {
                    btnUsersDelete.Enabled = false;
                }
            }
            // Save and Cancel are enabled but hidden in every case. EnableControls shows them only
            // while an edit is pending.
            btnUsersCancel.Enabled = true;
            btnUsersSave.Enabled = true;

            btnUsersCancel.Visible = false;
            btnUsersSave.Visible = false;

            return bEnabled;
        }

        /// <summary>
        /// Builds and binds two display tables from the distinct server tables. UsersDataTable, one
        /// row per user, feeds the user grid. UsersAccessLevelDataTable, one row per access level
        /// with an unticked Selected column, feeds the grant grid. UpdateUsersAccessLevelRelation
        /// sets the ticks later for each selected user.
        /// </summary>
        private void UpdateUsersEnvironment()
        {
            // A new ResourceManager is created on each call. IgnoreCase false makes resource keys
            // match exactly, and GetObject returns null for a missing key, so the ToString calls
            // below would throw.
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            DataTable dtUsers = new DataTable("UsersDataTable");
            DataColumn dc = new DataColumn();
            dc.ColumnName = "UserName";
            dtUsers.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IPProtected";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtUsers.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IP";
            dtUsers.Columns.Add(dc);

            DataRow drUser = null;
            // The grid's first column is UserName; the selection, Edit, Delete and Set Password
            // handlers read it as Cells[0].
            foreach (DataRow drSource in dsAccessLevel.Tables["SecurityDataTable_Management_Distinct"].Rows)
            {
                Application.DoEvents();
                drUser = dtUsers.NewRow();
                drUser["UserName"] = drSource["UserName"].ToString().Trim();
                // The Boolean cast expects a value in IPProtected; a DBNull there throws
                // InvalidCastException.
                drUser["IPProtected"] = (Boolean)drSource["IPProtected"];
                drUser["IP"] = drSource["IP"].ToString().Trim();
                dtUsers.Rows.Add(drUser);
            }

            // A DataSet refuses two tables with the same name, so the old copy is dropped before
            // the new one is added.
            if (dsAccessLevel.Tables.IndexOf("UsersDataTable") > 0)
            {
                dsAccessLevel.Tables.Remove("UsersDataTable");
            }
            dsAccessLevel.Tables.Add(dtUsers);

            // Binding generates the grid's columns from the table, which is why they are reached
            // by column name right after.
            grdUsersUsers.DataSource = dsAccessLevel.Tables["UsersDataTable"];
            grdUsersUsers.Columns["UserName"].HeaderText = rm.GetObject("lblUsersUserName").ToString().Trim();
            grdUsersUsers.Columns["UserName"].Width = 120;
            grdUsersUsers.Columns["IPProtected"].HeaderText = rm.GetObject("chkUsersIPProtected").ToString().Trim();
            grdUsersUsers.Columns["IPProtected"].Width = 140;
            grdUsersUsers.Columns["IP"].HeaderText = rm.GetObject("lblUsersIPAddress").ToString().Trim();
            grdUsersUsers.Columns["IP"].Width = 160;

            DataTable dtUsersAccessLevel = new DataTable("UsersAccessLevelDataTable");
            dc = new DataColumn();
            dc.ColumnName = "Selected";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtUsersAccessLevel.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "AccessLevelCode";
            dc.DataType = System.Type.GetType("System.Int32");
            dtUsersAccessLevel.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "AccessLevelName";
            dtUsersAccessLevel.Columns.Add(dc);

            DataRow drUsersAccessLevel = null;
            String sAccessLevel = "";
            // The display name is the level name followed by its description in brackets. "Admin"
            // with "Full rights" becomes "Admin (Full rights)"; an empty description leaves
            // "Admin".
            foreach (DataRow drSource in dsAccessLevel.Tables["AccessLevelTable_Management_Distinct"].Rows)
            {
                Application.DoEvents();
                drUsersAccessLevel = dtUsersAccessLevel.NewRow();
                drUsersAccessLevel["Selected"] = false;
                drUsersAccessLevel["AccessLevelCode"] = (Int32)drSource["AccessLevelCode"];
                sAccessLevel = drSource["AccessLevelName"].ToString().Trim();
                if (drSource["AccessLevelDescription"].ToString().Trim().Length > 0)
                {
                    sAccessLevel += " (" + drSource["AccessLevelDescription"].ToString().Trim() + ")";
                }
                drUsersAccessLevel["AccessLevelName"] = sAccessLevel;
                dtUsersAccessLevel.Rows.Add(drUsersAccessLevel);
            }

            if (dsAccessLevel.Tables.IndexOf("UsersAccessLevelDataTable") > 0)
            {
                dsAccessLevel.Tables.Remove("UsersAccessLevelDataTable");
            }
            dsAccessLevel.Tables.Add(dtUsersAccessLevel);

            // The empty header and narrow width leave Selected as a bare checkbox column.
            // AccessLevelCode stays in the table because the ticks and Save match on it.
            grdUsersAccessLevel.DataSource = dsAccessLevel.Tables["UsersAccessLevelDataTable"];
            grdUsersAccessLevel.Columns["Selected"].HeaderText = "";
            grdUsersAccessLevel.Columns["Selected"].Width = 30;
            grdUsersAccessLevel.Columns["AccessLevelName"].HeaderText = rm.GetObject("lblUsersAccessLevelName").ToString().Trim();
            grdUsersAccessLevel.Columns["AccessLevelName"].Width = 200;
        }

        /// <summary>
        /// Every selection change, including the ones forced after a reload, refreshes the user
        /// editors and the grant ticks.
        /// </summary>
        private void grdUsersUsers_SelectionChanged(Object sender, EventArgs e)
        {
            UpdateUsersAccessLevelRelation();
        }

        /// <summary>
        /// Shows the selected user. The editors come from the first SecurityDataTable_Management
        /// row with that name, and the password boxes are always cleared. Nothing happens unless
        /// exactly one user row is selected.
        /// </summary>
        private void UpdateUsersAccessLevelRelation()
        {
            Application.DoEvents();
            if (grdUsersUsers.SelectedRows.Count == 1)
            {
                String sUserName = grdUsersUsers.SelectedRows[0].Cells[0].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["UserName"].ToString().Trim().Equals(sUserName))
                    {
                        txtUsersUserName.Text = row["UserName"].ToString().Trim();
                        txtUsersPassword.Text = "";
                        txtUsersConfirmPassword.Text = "";
                        chkUsersIPProtected.Checked = (Boolean)row["IPProtected"];
                        mtxUsersIPAddress.Text = row["IP"].ToString().Trim();
                        break;
                    }
                }

                // A level is ticked when any management row pairs this user with its code. If the
                // user has rows for codes 1 and 3, only those two grant rows are ticked. The work
                // is grant rows times management rows.
                Boolean bMatchValue = false;
                foreach (DataGridViewRow grdRow in grdUsersAccessLevel.Rows)
                {
                    Application.DoEvents();
                    bMatchValue = false;
                    foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                    {
                        Application.DoEvents();
                        if (row["UserName"].ToString().Trim().Equals(sUserName) && (Int32)row["AccessLevelCode"] == (Int32)grdRow.Cells["AccessLevelCode"].Value)
                        {
                            bMatchValue = true;
                            break;
                        }
                    }
                    // Every grant row is rewritten, so ticks left from an earlier user or from an
                    // abandoned edit are replaced.
                    grdRow.Cells["Selected"].Value = bMatchValue;
                }
            }
        }

        /// <summary>
        /// Reselects the first user row after a reload. Clearing the selection first makes the next
        /// assignment a real change even when row 0 was already selected, so SelectionChanged fires
        /// and the editors and ticks refresh. With false or an empty grid it does nothing.
        /// </summary>
        private void UpdateUsersAccessLevelRelation(Boolean bInitSelection)
        {
            if (bInitSelection && grdUsersUsers.Rows.Count > 0)
            {
                if (grdUsersUsers.Rows[0].Selected)
                {
                    grdUsersUsers.Rows[0].Selected = false;
                }
                grdUsersUsers.Rows[0].Selected = true;
            }
        }

        /// <summary>
        /// The IP box is read-only unless IP protection is ticked. Save sends the box's text either
        /// way.
        /// </summary>
        private void chkUsersIPProtected_CheckedChanged(Object sender, EventArgs e)
        {
            mtxUsersIPAddress.ReadOnly = !(chkUsersIPProtected.Checked);
        }

        /// <summary>
        /// Enters add mode, then clears the editors and unticks every grant row. Save will require
        /// at least one level to be ticked again.
        /// </summary>
        private void btnUsersAdd_Click(Object sender, EventArgs e)
        {
            _CurrentState = Task.UsersAddUser;
            EnableControls(_CurrentState);

            txtUsersUserName.Text = "";
            txtUsersPassword.Text = "";
            txtUsersConfirmPassword.Text = "";
            chkUsersIPProtected.Checked = false;
            mtxUsersIPAddress.Text = "";

            foreach (DataGridViewRow grdRow in grdUsersAccessLevel.Rows)
            {
                Application.DoEvents();
                grdRow.Cells["Selected"].Value = false;
            }

            txtUsersUserName.Focus();
        }

        /// <summary>
        /// Requires exactly one selected user. Copies the current name and stored password into the
        /// edit-mode fields that Save relies on, and shows the record with blank password boxes.
        /// EnableControls keeps those boxes disabled, so the password can change only through Set
        /// Password.
        /// </summary>
        private void btnUsersEdit_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            if (grdUsersUsers.SelectedRows.Count == 1)
            {
                _CurrentState = Task.UsersEditUser;
                EnableControls(_CurrentState);

                String sUserName = grdUsersUsers.SelectedRows[0].Cells[0].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["UserName"].ToString().Trim().Equals(sUserName))
                    {
                        sEditModeUserName = row["UserName"].ToString().Trim();
                        sEditModePassword = row["Password"].ToString().Trim();
                        txtUsersUserName.Text = row["UserName"].ToString().Trim();
                        txtUsersPassword.Text = "";
                        txtUsersConfirmPassword.Text = "";
                        chkUsersIPProtected.Checked = (Boolean)row["IPProtected"];
                        mtxUsersIPAddress.Text = row["IP"].ToString().Trim();
                        break;
                    }
                }

                txtUsersUserName.Focus();
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_user_not_selected").ToString(), rm.GetObject("message_edit_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Asks for confirmation naming the user, then deletes that user for the current software
        /// code and reloads. If the name is not found in the management table, no dialog appears
        /// and dlgResult stays No, so nothing is deleted.
        /// </summary>
        private void btnUsersDelete_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            if (grdUsersUsers.SelectedRows.Count == 1)
            {
                String sUserName = grdUsersUsers.SelectedRows[0].Cells[0].Value.ToString().Trim();
                DialogResult dlgResult = DialogResult.No;

                foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["UserName"].ToString().Trim().Equals(sUserName))
                    {
                        // The confirmation text is the resource message followed by the user name
                        // on a new line.
                        dlgResult = MessageBox.Show(rm.GetObject("message_confirm_user_delete").ToString() + "\n" + row["UserName"].ToString().Trim(), rm.GetObject("message_delete_user").ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        break;
                    }
                }

                if (dlgResult == DialogResult.Yes)
                {
                    Int16 nSoftwareCode;
                    nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

                    // The procedure receives only the software code and the user name, with no
                    // level code.
                    SqlParameter[] parameters = new SqlParameter[2];
                    parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                    parameters[0].Value = nSoftwareCode;
                    parameters[1] = new SqlParameter("@UserName", SqlDbType.NChar, 60);
                    parameters[1].Value = sUserName;

                    Application.DoEvents();
                    SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_deleteSecurityData;1", parameters);
                    Application.DoEvents();
                    AfterDatabaseChangesUpdate();
                }
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_user_not_selected").ToString(), rm.GetObject("message_delete_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Uses the same selection rule and snapshot as Edit, but EnableControls opens only the two
        /// password boxes. Save then changes just the password of sEditModeUserName.
        /// </summary>
        private void btnUsersSetPassword_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            if (grdUsersUsers.SelectedRows.Count == 1)
            {
                _CurrentState = Task.UsersSetPassword;
                EnableControls(_CurrentState);

                String sUserName = grdUsersUsers.SelectedRows[0].Cells[0].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["UserName"].ToString().Trim().Equals(sUserName))
                    {
                        sEditModeUserName = row["UserName"].ToString().Trim();
                        sEditModePassword = row["Password"].ToString().Trim();
                        txtUsersUserName.Text = row["UserName"].ToString().Trim();
                        txtUsersPassword.Text = "";
                        txtUsersConfirmPassword.Text = "";
                        chkUsersIPProtected.Checked = (Boolean)row["IPProtected"];
                        mtxUsersIPAddress.Text = row["IP"].ToString().Trim();
                        break;
                    }
                }

                txtUsersPassword.Focus();
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_user_not_selected").ToString(), rm.GetObject("message_set_password_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Leaves edit mode without writing. The editors and ticks are reloaded from the selected
        /// user, and CheckUsersAccessLevel turns the action buttons back on by rights; the idle
        /// layout of EnableControls does not restore them.
        /// </summary>
        private void btnUsersCancel_Click(Object sender, EventArgs e)
        {
            _CurrentState = Task.Disable;
            EnableControls(_CurrentState);

            UpdateUsersAccessLevelRelation();
            CheckUsersAccessLevel();
        }

        /// <summary>
        /// Validates and writes according to _CurrentState. Checks run in a fixed order, and the
        /// first failure shows its message and skips the rest. On failure the panel stays in edit
        /// mode so the input can be corrected; a successful write reloads all panels before the
        /// idle layout returns.
        /// </summary>
        private void btnUsersSave_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            Boolean bValidSave = true;

            switch (_CurrentState)
            {
                case Task.UsersAddUser:
                    // Name checks use the trimmed text, so a name of only spaces counts as empty.
                    if (txtUsersUserName.Text.Trim().Length == 0)
                    {
                        MessageBox.Show(rm.GetObject("message_invalid_user_name").ToString(), rm.GetObject("message_add_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bValidSave = false;
                    }
                    if (bValidSave)
                    {
                        // User names are unique regardless of case: "Admin" is refused when
                        // "admin" exists. The scan covers the management table, which lists each
                        // user once per granted level.
                        foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                        {
                            Application.DoEvents();
                            if (row["UserName"].ToString().ToLower().Trim().Equals(txtUsersUserName.Text.ToLower().Trim()))
                            {
                                MessageBox.Show(rm.GetObject("message_exist_user_name").ToString(), rm.GetObject("message_add_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                    }
                    if (bValidSave)
                    {
                        // The boxes are compared untrimmed, but the trimmed text is stored. Two
                        // empty boxes match, so an empty password passes this check.
                        if (!(txtUsersPassword.Text.Equals(txtUsersConfirmPassword.Text)))
                        {
                            MessageBox.Show(rm.GetObject("message_user_password_and_confirm_does_not_match").ToString(), rm.GetObject("message_add_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                        }
                    }
                    if (bValidSave)
                    {
                        // The loop stops at the first ticked row, so nSelect only tells none (0)
                        // from some (1).
                        Int32 nSelect = 0;
                        foreach (DataGridViewRow grdRow in grdUsersAccessLevel.Rows)
                        {
                            if ((Boolean)grdRow.Cells["Selected"].Value)
                            {
                                nSelect++;
                                break;
                            }
                        }
                        if (nSelect == 0)
                        {
                            MessageBox.Show(rm.GetObject("message_no_access_level_selected").ToString(), rm.GetObject("message_add_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                        }
                    }
                    if (bValidSave)
                    {
                        Int16 nSoftwareCode;
                        nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

                        // Parameters 0 to 4 carry the user fields and are the same for every
                        // insert below.
                        SqlParameter[] parameters = new SqlParameter[6];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@UserName", SqlDbType.NChar, 60);
                        parameters[1].Value = txtUsersUserName.Text.Trim();
                        parameters[2] = new SqlParameter("@Password", SqlDbType.NChar, 60);
                        parameters[2].Value = txtUsersPassword.Text.Trim();
                        parameters[3] = new SqlParameter("@IPProtected", SqlDbType.Bit);
                        parameters[3].Value = chkUsersIPProtected.Checked;
                        parameters[4] = new SqlParameter("@IP", SqlDbType.NChar, 16);
                        parameters[4].Value = mtxUsersIPAddress.Text.Trim();

                        // One insert per ticked level. Ticking levels 2 and 5 makes two
                        // sp_insertSecurityData;2 calls, with @AccessLevelCode 2 and then 5;
                        // parameters[5] is replaced for each call.
                        foreach (DataGridViewRow grdRow in grdUsersAccessLevel.Rows)
                        {
                            Application.DoEvents();
                            if ((Boolean)grdRow.Cells["Selected"].Value)
                            {
                                parameters[5] = new SqlParameter("@AccessLevelCode", SqlDbType.Int);
                                parameters[5].Value = grdRow.Cells["AccessLevelCode"].Value;

                                Application.DoEvents();
                                SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertSecurityData;2", parameters);
                                Application.DoEvents();
                            }
                        }

                        // The reload shows the new user but reselects the first row, not the added
                        // one.
                        AfterDatabaseChangesUpdate();
                    }
                    break;
                case Task.UsersEditUser:
                    if (txtUsersUserName.Text.Trim().Length == 0)
                    {
                        MessageBox.Show(rm.GetObject("message_invalid_user_name").ToString(), rm.GetObject("message_edit_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bValidSave = false;
                    }
                    if (bValidSave)
                    {
                        foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                        {
                            Application.DoEvents();
                            // Rows with the old name are excluded, so keeping the name or changing
                            // only its case passes. Renaming "Admin" to "ADMIN" is allowed;
                            // renaming it to "guest" is refused when "Guest" exists.
                            if (row["UserName"].ToString().ToLower().Trim().Equals(txtUsersUserName.Text.ToLower().Trim()) && !row["UserName"].ToString().ToLower().Trim().Equals(sEditModeUserName.ToLower()))
                            {
                                MessageBox.Show(rm.GetObject("message_exist_user_name").ToString(), rm.GetObject("message_edit_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                    }
                    if (bValidSave)
                    {
                        Int32 nSelect = 0;
                        foreach (DataGridViewRow grdRow in grdUsersAccessLevel.Rows)
                        {
                            if ((Boolean)grdRow.Cells["Selected"].Value)
                            {
                                nSelect++;
                                break;
                            }
                        }
                        if (nSelect == 0)
						{
                            MessageBox.Show(rm.GetObject("message_no_access_level_selected").ToString(), rm.GetObject("message_edit_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
						}
                    }
                    // An edit deletes every row stored under the old name, then inserts one row
                    // per ticked level under the new name. Renames, IP changes and level grants
                    // are all written the same way.
                    if (bValidSave)
                    {
                        Int16 nSoftwareCode;
                        nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

                        SqlParameter[] parametersDelete = new SqlParameter[2];
                        parametersDelete[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parametersDelete[0].Value = nSoftwareCode;
                        parametersDelete[1] = new SqlParameter("@UserName", SqlDbType.NChar, 60);
                        parametersDelete[1].Value = sEditModeUserName;

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_deleteSecurityData;1", parametersDelete);
                        Application.DoEvents();

                        // Insert File
                        SqlParameter[] parameters = new SqlParameter[6];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@UserName", SqlDbType.NChar, 60);
                        parameters[1].Value = txtUsersUserName.Text.Trim();
                        parameters[2] = new SqlParameter("@Password", SqlDbType.NChar, 60);
                        // The stored password copied at the Edit click is written back, since the
                        // disabled password boxes are blank.
                        parameters[2].Value = sEditModePassword;
                        parameters[3] = new SqlParameter("@IPProtected", SqlDbType.Bit);
                        parameters[3].Value = chkUsersIPProtected.Checked;
                        parameters[4] = new SqlParameter("@IP", SqlDbType.NChar, 16);
                        parameters[4].Value = mtxUsersIPAddress.Text.Trim();

                        foreach (DataGridViewRow grdRow in grdUsersAccessLevel.Rows)
                        {
                            Application.DoEvents();
                            if ((Boolean)grdRow.Cells["Selected"].Value)
                            {
                                parameters[5] = new SqlParameter("@AccessLevelCode", SqlDbType.Int);
                                parameters[5].Value = grdRow.Cells["AccessLevelCode"].Value;

                                Application.DoEvents();
                                SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertSecurityData;2", parameters);
                                Application.DoEvents();
                            }
                        }

                        AfterDatabaseChangesUpdate();
                    }
                    break;
                case Task.UsersSetPassword:
                    // Only the match is checked on this path; the name, IP and grants stay as they
                    // are.
                    if (!(txtUsersPassword.Text.Equals(txtUsersConfirmPassword.Text)))
                    {
                        MessageBox.Show(rm.GetObject("message_user_password_and_confirm_does_not_match").ToString(), rm.GetObject("message_set_password_user").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bValidSave = false;
                    }

                    if (bValidSave)
                    {
                        Int16 nSoftwareCode;
                        nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

                        SqlParameter[] parameters = new SqlParameter[3];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@UserName", SqlDbType.NChar, 60);
                        // The user is addressed by the name copied at the Set Password click.
                        parameters[1].Value = sEditModeUserName;
                        parameters[2] = new SqlParameter("@Password", SqlDbType.NChar, 60);
                        parameters[2].Value = txtUsersPassword.Text.Trim();

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_updateSecurityData;1", parameters);
                        Application.DoEvents();

                        AfterDatabaseChangesUpdate();
                    }
                    break;
            }

            // Invalid input keeps the edit mode, along with its Save and Cancel buttons.
            if (bValidSave)
            {
                EnableControls(Task.Disable);
                _CurrentState = Task.Disable;
            }
        }

        // Access Levels management
        private Boolean CheckAccessLevelAccessLevels()
        {
            // Applies the signed-in user's rights on the Access Level Management item in the same
            // way as the user panel, and also enables or disables the rights tree with the grid.
            // bTreeIsBusy is raised for the whole method, so a right-button press in the tree is
            // ignored meanwhile.
            bTreeIsBusy = true;
            Boolean bEnabled = true;

            if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "Access Level Management", CGeneral.IdentityItem.CanSelect) == false)
            {
                bEnabled = false;
                grdAccessLevelAccessLevels.Enabled = false;
                grdAccessLevelAccessLevels.ReadOnly = true;
                treAccessLevelIdentityItems.Enabled = false;
                btnAccessLevelAdd.Enabled = false;
                btnAccessLevelEdit.Enabled = false;
                btnAccessLevelDelete.Enabled = false;
            }
            else
            {
                grdAccessLevelAccessLevels.Enabled = true;
                grdAccessLevelAccessLevels.ReadOnly = true;
                treAccessLevelIdentityItems.Enabled = true;

                if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "Access Level Management", CGeneral.IdentityItem.CanInsert))
                {
                    btnAccessLevelAdd.Enabled = true;
                }
                else
                {
                    btnAccessLevelAdd.Enabled = false;
                }

                if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "Access Level Management", CGeneral.IdentityItem.CanUpdate))
                {
                    btnAccessLevelEdit.Enabled = true;
                }
                else
                {
                    btnAccessLevelEdit.Enabled = false;
                }

                if (CGeneral.GetAccessLevelIdentity(dsAccessLevel, "Access Level Management", CGeneral.IdentityItem.CanDelete))
                {
                    btnAccessLevelDelete.Enabled = true;
                }
                else
                {
                    btnAccessLevelDelete.Enabled = false;
                }
            }
            btnAccessLevelCancel.Enabled = true;
            btnAccessLevelSave.Enabled = true;

            btnAccessLevelCancel.Visible = false;
            btnAccessLevelSave.Visible = false;
            bTreeIsBusy = false;
            return bEnabled;
        }

        /// <summary>
        /// Builds AccessLevelDataTable for the level grid and IdentityDataTable, the working copy
        /// of rights that the tree shows and that Save writes. For each identity row, dependent
        /// products included, it copies which rights the item offers and its place in the
        /// hierarchy, and starts every granted right at false. It ends by rebuilding the tree from
        /// scratch.
        /// </summary>
        private void UpdateAccessLevelEnvironment()
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            DataTable dtAccessLevel = new DataTable("AccessLevelDataTable");
            DataColumn dc = new DataColumn();
            dc.ColumnName = "AccessLevelCode";
            dc.DataType = System.Type.GetType("System.Int32");
            dtAccessLevel.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "AccessLevelName";
            dtAccessLevel.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "AccessLevelDescription";
            dtAccessLevel.Columns.Add(dc);

            DataRow drAccessLevel = null;
            // One row per level from the distinct table; the management table would repeat each
            // level once per identity item.
            foreach (DataRow drSource in dsAccessLevel.Tables["AccessLevelTable_Management_Distinct"].Rows)
            {
                Application.DoEvents();
                drAccessLevel = dtAccessLevel.NewRow();
                drAccessLevel["AccessLevelCode"] = (Int32)drSource["AccessLevelCode"];
                drAccessLevel["AccessLevelName"] = drSource["AccessLevelName"].ToString().Trim();
                drAccessLevel["AccessLevelDescription"] = drSource["AccessLevelDescription"].ToString().Trim();
                dtAccessLevel.Rows.Add(drAccessLevel);
            }

            if (dsAccessLevel.Tables.IndexOf("AccessLevelDataTable") > 0)
            {
                dsAccessLevel.Tables.Remove("AccessLevelDataTable");
            }
            dsAccessLevel.Tables.Add(dtAccessLevel);

            // Columns are read by position elsewhere: Cells[0] is AccessLevelCode and Cells[1] is
            // AccessLevelName.
            grdAccessLevelAccessLevels.DataSource = dsAccessLevel.Tables["AccessLevelDataTable"];
            grdAccessLevelAccessLevels.Columns["AccessLevelCode"].HeaderText = rm.GetObject("lblAccessLevelCode").ToString().Trim();
            grdAccessLevelAccessLevels.Columns["AccessLevelCode"].Width = 80;
            grdAccessLevelAccessLevels.Columns["AccessLevelName"].HeaderText = rm.GetObject("lblAccessLevelName").ToString().Trim();
            grdAccessLevelAccessLevels.Columns["AccessLevelName"].Width = 160;
            grdAccessLevelAccessLevels.Columns["AccessLevelDescription"].HeaderText = rm.GetObject("lblAccessLevelDescription").ToString().Trim();
            grdAccessLevelAccessLevels.Columns["AccessLevelDescription"].Width = 160;

            // Holds two sets of right columns. The ...Enabled columns tell whether the identity
            // item offers a right at all; the bare columns tell whether the access level being
            // shown or edited grants it.
            DataTable dtIdentity = new DataTable("IdentityDataTable");
            dc = new DataColumn();
            dc.ColumnName = "SoftwareCode";
            dc.DataType = System.Type.GetType("System.Int16");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IdentityCode";
            dc.DataType = System.Type.GetType("System.Int32");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IdentityName";
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanSelectEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanInsertEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanDeleteEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanUpdateEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanReportEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanPrintEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanOpenEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanSaveEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanNewEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanImportEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExportEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExitEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExecuteEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanSelect";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanInsert";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanDelete";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanUpdate";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanReport";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanPrint";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanOpen";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanSave";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanNew";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanImport";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExport";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExit";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExecute";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IsParent";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentity.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "ParentIdentityCode";
            dc.DataType = System.Type.GetType("System.Int32");
            dtIdentity.Columns.Add(dc);

            DataRow drIdentity = null;
            String sIdentityName = "";
            foreach (DataRow drSource in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
            {
                Application.DoEvents();
                drIdentity = dtIdentity.NewRow();
                // SoftwareCode is kept per row because the tree adds it to node keys, and rows
                // from dependent products carry their own code.
                drIdentity["SoftwareCode"] = (Int16)drSource["SoftwareCode"];
                drIdentity["IdentityCode"] = (Int32)drSource["IdentityCode"];
                sIdentityName = drSource["IdentityName"].ToString().Trim();
                // "Reports" with description "Monthly" becomes "Reports (Monthly)"; the tree
                // appends the software code to form node keys.
                if (drSource["IdentityDescription"].ToString().Trim().Length > 0)
                {
                    sIdentityName += " (" + drSource["IdentityDescription"].ToString().Trim() + ")";
                }
                drIdentity["IdentityName"] = sIdentityName;
                drIdentity["CanSelectEnabled"] = (Boolean)drSource["CanSelectEnabled"];
                drIdentity["CanInsertEnabled"] = (Boolean)drSource["CanInsertEnabled"];
                drIdentity["CanDeleteEnabled"] = (Boolean)drSource["CanDeleteEnabled"];
                drIdentity["CanUpdateEnabled"] = (Boolean)drSource["CanUpdateEnabled"];
                drIdentity["CanReportEnabled"] = (Boolean)drSource["CanReportEnabled"];
                drIdentity["CanPrintEnabled"] = (Boolean)drSource["CanPrintEnabled"];
                drIdentity["CanOpenEnabled"] = (Boolean)drSource["CanOpenEnabled"];
                drIdentity["CanSaveEnabled"] = (Boolean)drSource["CanSaveEnabled"];
                drIdentity["CanNewEnabled"] = (Boolean)drSource["CanNewEnabled"];
                drIdentity["CanImportEnabled"] = (Boolean)drSource["CanImportEnabled"];
                drIdentity["CanExportEnabled"] = (Boolean)drSource["CanExportEnabled"];
                drIdentity["CanExitEnabled"] = (Boolean)drSource["CanExitEnabled"];
                drIdentity["CanExecuteEnabled"] = (Boolean)drSource["CanExecuteEnabled"];
                // Granted rights start unset. UpdateAccessLevelTreeView with Update fills them
                // when a level is selected.
                drIdentity["CanSelect"] = false;
                drIdentity["CanInsert"] = false;
                drIdentity["CanDelete"] = false;
                drIdentity["CanUpdate"] = false;
                drIdentity["CanReport"] = false;
                drIdentity["CanPrint"] = false;
                drIdentity["CanOpen"] = false;
                drIdentity["CanSave"] = false;
                drIdentity["CanNew"] = false;
                drIdentity["CanImport"] = false;
                drIdentity["CanExport"] = false;
                drIdentity["CanExit"] = false;
                drIdentity["CanExecute"] = false;
                drIdentity["IsParent"] = (Boolean)drSource["IsParent"];
                // ParentIdentityCode 0 marks a root item, which the tree starts from.
                drIdentity["ParentIdentityCode"] = (Int32)drSource["ParentIdentityCode"];
                dtIdentity.Rows.Add(drIdentity);
            }

            if (dsAccessLevel.Tables.IndexOf("IdentityDataTable") > 0)
            {
                dsAccessLevel.Tables.Remove("IdentityDataTable");
            }
            dsAccessLevel.Tables.Add(dtIdentity);
            // Create clears the tree and builds every node. The other modes only find existing
            // nodes by key, so they depend on this build from the same IdentityDataTable.
            UpdateAccessLevelTreeView(EManualSelection.Create);
        }

        /// <summary>
        /// How UpdateAccessLevelTreeView treats the tree. Create builds the nodes; Update loads the
        /// selected level's stored rights; SelectAll and DeselectAll set every right of
        /// IdentityDataTable to true or false.
        /// </summary>
        private enum EManualSelection : byte
        {
            Create,
            Update,
            SelectAll,
            DeselectAll
        };
        /// <summary>
        /// Walks IdentityDataTable from its root rows, those with ParentIdentityCode 0. A root
        /// marked IsParent gets its right leaves, then its child identities through AddNodeChild; a
        /// root not marked IsParent gets only its right leaves. Node keys are the display name plus
        /// the software code in braces, such as "Reports (Monthly) {3}", so the same name in two
        /// products gives two nodes.
        /// </summary>
        private void UpdateAccessLevelTreeView(EManualSelection enManualSelection)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            TreeNode parentNode = null;
            String sIdentityName = "";

            if (enManualSelection == EManualSelection.Create)
            {
                // Only Create clears the tree; the other modes must keep the nodes they look up.
                treAccessLevelIdentityItems.Nodes.Clear();
            }
            foreach (DataRow drIdentity in dsAccessLevel.Tables["IdentityDataTable"].Rows)
            {
                if ((Boolean)drIdentity["IsParent"] && (Int32)drIdentity["ParentIdentityCode"] == 0)
                {
                    sIdentityName = drIdentity["IdentityName"].ToString().Trim();
                    sIdentityName = sIdentityName + " {" + drIdentity["SoftwareCode"].ToString().Trim() + "}";
                    if (enManualSelection != EManualSelection.Create)
                    {
                        // Nodes[key] finds a node by its Name, which Create set equal to the node
                        // text.
                        parentNode = treAccessLevelIdentityItems.Nodes[sIdentityName];
                    }
                    else
                    {
                        parentNode = treAccessLevelIdentityItems.Nodes.Add(sIdentityName);
                        parentNode.Name = sIdentityName;
                        // An identity node's Tag is its IdentityCode as an Int32; AddNodeChild
                        // compares it with the ParentIdentityCode of each row.
                        parentNode.Tag = (Int32)drIdentity["IdentityCode"];
                    }

                    // Right leaves are named by their resource text, so every mode must use the
                    // same text to find them again.
                    AddNodeIdentityChild(parentNode, "CanSelectEnabled", rm.GetObject("chkAccessLevelCanSelect").ToString().Trim(), drIdentity, "CanSelect", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanInsertEnabled", rm.GetObject("chkAccessLevelCanInsert").ToString().Trim(), drIdentity, "CanInsert", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanDeleteEnabled", rm.GetObject("chkAccessLevelCanDelete").ToString().Trim(), drIdentity, "CanDelete", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanUpdateEnabled", rm.GetObject("chkAccessLevelCanUpdate").ToString().Trim(), drIdentity, "CanUpdate", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanReportEnabled", rm.GetObject("chkAccessLevelCanReport").ToString().Trim(), drIdentity, "CanReport", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanPrintEnabled", rm.GetObject("chkAccessLevelCanPrint").ToString().Trim(), drIdentity, "CanPrint", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanOpenEnabled", rm.GetObject("chkAccessLevelCanOpen").ToString().Trim(), drIdentity, "CanOpen", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanSaveEnabled", rm.GetObject("chkAccessLevelCanSave").ToString().Trim(), drIdentity, "CanSave", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanNewEnabled", rm.GetObject("chkAccessLevelCanNew").ToString().Trim(), drIdentity, "CanNew", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanImportEnabled", rm.GetObject("chkAccessLevelCanImport").ToString().Trim(), drIdentity, "CanImport", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanExportEnabled", rm.GetObject("chkAccessLevelCanExport").ToString().Trim(), drIdentity, "CanExport", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanExitEnabled", rm.GetObject("chkAccessLevelCanExit").ToString().Trim(), drIdentity, "CanExit", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanExecuteEnabled", rm.GetObject("chkAccessLevelCanExecute").ToString().Trim(), drIdentity, "CanExecute", enManualSelection);
                    // Children are added after the right leaves, so under an identity its rights
                    // come first and its sub-items follow.
                    AddNodeChild(parentNode, enManualSelection);
                }
                // A root not marked IsParent is shown with its rights, and no children are
                // searched for it.
                if (!(Boolean)drIdentity["IsParent"] && (Int32)drIdentity["ParentIdentityCode"] == 0)
                {
                    sIdentityName = drIdentity["IdentityName"].ToString().Trim();
                    sIdentityName = sIdentityName + " {" + drIdentity["SoftwareCode"].ToString().Trim() + "}";
                    if (enManualSelection != EManualSelection.Create)
                    {
                        parentNode = treAccessLevelIdentityItems.Nodes[sIdentityName];
                    }
                    else
                    {
                        parentNode = treAccessLevelIdentityItems.Nodes.Add(sIdentityName);
                        parentNode.Name = sIdentityName;
                        parentNode.Tag = (Int32)drIdentity["IdentityCode"];
                    }

                    AddNodeIdentityChild(parentNode, "CanSelectEnabled", rm.GetObject("chkAccessLevelCanSelect").ToString().Trim(), drIdentity, "CanSelect", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanInsertEnabled", rm.GetObject("chkAccessLevelCanInsert").ToString().Trim(), drIdentity, "CanInsert", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanDeleteEnabled", rm.GetObject("chkAccessLevelCanDelete").ToString().Trim(), drIdentity, "CanDelete", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanUpdateEnabled", rm.GetObject("chkAccessLevelCanUpdate").ToString().Trim(), drIdentity, "CanUpdate", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanReportEnabled", rm.GetObject("chkAccessLevelCanReport").ToString().Trim(), drIdentity, "CanReport", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanPrintEnabled", rm.GetObject("chkAccessLevelCanPrint").ToString().Trim(), drIdentity, "CanPrint", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanOpenEnabled", rm.GetObject("chkAccessLevelCanOpen").ToString().Trim(), drIdentity, "CanOpen", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanSaveEnabled", rm.GetObject("chkAccessLevelCanSave").ToString().Trim(), drIdentity, "CanSave", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanNewEnabled", rm.GetObject("chkAccessLevelCanNew").ToString().Trim(), drIdentity, "CanNew", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanImportEnabled", rm.GetObject("chkAccessLevelCanImport").ToString().Trim(), drIdentity, "CanImport", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanExportEnabled", rm.GetObject("chkAccessLevelCanExport").ToString().Trim(), drIdentity, "CanExport", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanExitEnabled", rm.GetObject("chkAccessLevelCanExit").ToString().Trim(), drIdentity, "CanExit", enManualSelection);
                    AddNodeIdentityChild(parentNode, "CanExecuteEnabled", rm.GetObject("chkAccessLevelCanExecute").ToString().Trim(), drIdentity, "CanExecute", enManualSelection);
                }
            }
        }

        /// <summary>
        /// Adds or finds, under nodParent, a node for every IdentityDataTable row whose
        /// ParentIdentityCode equals the parent node's Int32 Tag. Each such node gets its right
        /// leaves, and rows marked IsParent are searched again recursively, so the depth of the
        /// tree follows the chain of parent codes.
        /// </summary>
        private void AddNodeChild(TreeNode nodParent, EManualSelection enManualSelection)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            TreeNode childNode = null;
            String sIdentityName = "";

            foreach (DataRow drIdentity in dsAccessLevel.Tables["IdentityDataTable"].Rows)
            {
                // nodParent.Tag must be an Int32 identity code here; right leaves hold strings and
                // are never passed in.
                if ((Int32)nodParent.Tag == (Int32)drIdentity["ParentIdentityCode"])
                {
                    sIdentityName = drIdentity["IdentityName"].ToString().Trim();
                    sIdentityName = sIdentityName + " {" + drIdentity["SoftwareCode"].ToString().Trim() + "}";
                    if (enManualSelection != EManualSelection.Create)
                    {
                        childNode = nodParent.Nodes[sIdentityName];
                    }
                    else
                    {
                        childNode = nodParent.Nodes.Add(sIdentityName);
                        childNode.Name = sIdentityName;
                        childNode.Tag = (Int32)drIdentity["IdentityCode"];
                    }

                    // Only rows marked IsParent are searched for children of their own.
                    if ((Boolean)drIdentity["IsParent"])
                    {
                        AddNodeIdentityChild(childNode, "CanSelectEnabled", rm.GetObject("chkAccessLevelCanSelect").ToString().Trim(), drIdentity, "CanSelect", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanInsertEnabled", rm.GetObject("chkAccessLevelCanInsert").ToString().Trim(), drIdentity, "CanInsert", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanDeleteEnabled", rm.GetObject("chkAccessLevelCanDelete").ToString().Trim(), drIdentity, "CanDelete", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanUpdateEnabled", rm.GetObject("chkAccessLevelCanUpdate").ToString().Trim(), drIdentity, "CanUpdate", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanReportEnabled", rm.GetObject("chkAccessLevelCanReport").ToString().Trim(), drIdentity, "CanReport", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanPrintEnabled", rm.GetObject("chkAccessLevelCanPrint").ToString().Trim(), drIdentity, "CanPrint", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanOpenEnabled", rm.GetObject("chkAccessLevelCanOpen").ToString().Trim(), drIdentity, "CanOpen", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanSaveEnabled", rm.GetObject("chkAccessLevelCanSave").ToString().Trim(), drIdentity, "CanSave", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanNewEnabled", rm.GetObject("chkAccessLevelCanNew").ToString().Trim(), drIdentity, "CanNew", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanImportEnabled", rm.GetObject("chkAccessLevelCanImport").ToString().Trim(), drIdentity, "CanImport", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanExportEnabled", rm.GetObject("chkAccessLevelCanExport").ToString().Trim(), drIdentity, "CanExport", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanExitEnabled", rm.GetObject("chkAccessLevelCanExit").ToString().Trim(), drIdentity, "CanExit", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanExecuteEnabled", rm.GetObject("chkAccessLevelCanExecute").ToString().Trim(), drIdentity, "CanExecute", enManualSelection);
                        AddNodeChild(childNode, enManualSelection);
                    }
                    else
                    {
                        AddNodeIdentityChild(childNode, "CanSelectEnabled", rm.GetObject("chkAccessLevelCanSelect").ToString().Trim(), drIdentity, "CanSelect", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanInsertEnabled", rm.GetObject("chkAccessLevelCanInsert").ToString().Trim(), drIdentity, "CanInsert", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanDeleteEnabled", rm.GetObject("chkAccessLevelCanDelete").ToString().Trim(), drIdentity, "CanDelete", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanUpdateEnabled", rm.GetObject("chkAccessLevelCanUpdate").ToString().Trim(), drIdentity, "CanUpdate", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanReportEnabled", rm.GetObject("chkAccessLevelCanReport").ToString().Trim(), drIdentity, "CanReport", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanPrintEnabled", rm.GetObject("chkAccessLevelCanPrint").ToString().Trim(), drIdentity, "CanPrint", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanOpenEnabled", rm.GetObject("chkAccessLevelCanOpen").ToString().Trim(), drIdentity, "CanOpen", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanSaveEnabled", rm.GetObject("chkAccessLevelCanSave").ToString().Trim(), drIdentity, "CanSave", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanNewEnabled", rm.GetObject("chkAccessLevelCanNew").ToString().Trim(), drIdentity, "CanNew", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanImportEnabled", rm.GetObject("chkAccessLevelCanImport").ToString().Trim(), drIdentity, "CanImport", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanExportEnabled", rm.GetObject("chkAccessLevelCanExport").ToString().Trim(), drIdentity, "CanExport", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanExitEnabled", rm.GetObject("chkAccessLevelCanExit").ToString().Trim(), drIdentity, "CanExit", enManualSelection);
                        AddNodeIdentityChild(childNode, "CanExecuteEnabled", rm.GetObject("chkAccessLevelCanExecute").ToString().Trim(), drIdentity, "CanExecute", enManualSelection);
                    }
                }
            }
        }

        /// <summary>
        /// Handles one right of one identity. When the item offers the right, a leaf named by the
        /// right's resource text is added in Create or found in the other modes. When it does not,
        /// childNode stays a new node that is never placed in the tree, and only the data-row value
        /// written below has any effect.
        /// </summary>
        private void AddNodeIdentityChild(TreeNode nodIdentity, String sEnabledColumn, String sRightText, DataRow drIdentity, String sRightColumn, EManualSelection enManualSelection)
        {
            TreeNode childNode = new TreeNode();

            if ((Boolean)drIdentity[sEnabledColumn])
            {
                if (enManualSelection != EManualSelection.Create)
                {
                    childNode = nodIdentity.Nodes[sRightText];
                }
                else
                {
                    childNode = nodIdentity.Nodes.Add(sRightText);
                    childNode.Name = sRightText;
                }
            }

            if (enManualSelection == EManualSelection.Create)
            {
                // The Tag "IdentityCode, Column", for example "1005, CanSelect", is what
                // UpdateAccessLevelChildNode splits to find the data cell. A new leaf starts
                // unticked.
                childNode.Tag = nodIdentity.Tag.ToString() + ", " + sRightColumn;
                childNode.StateImageIndex = 1;
            }
            else
            {
                Boolean bMatch = false;
                // With no access level selected (code -1), no level's rights match.
                Int32 nAccessLevelCode = grdAccessLevelAccessLevels.SelectedRows.Count == 1 ? (Int32)grdAccessLevelAccessLevels.SelectedRows[0].Cells[0].Value : -1;

                // AccessLevelTable_Management has one row per access level and covered identity.
                // The first row matching both codes decides this right.
                foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                {
                    if ((Int32)row["AccessLevelCode"] == nAccessLevelCode)
                    {
                        Application.DoEvents();
                        if ((Int32)row["IdentityCode"] == (Int32)drIdentity["IdentityCode"])
                        {
                            bMatch = true;

                            switch (enManualSelection)
                            {
                                case EManualSelection.Update:
                                    // During an add, Update writes false instead of the selected
                                    // grid row's rights, which gives Add an empty tree even though
                                    // a level is still selected.
                                    if (_CurrentState != Task.AccessLevelAddAccess)
                                    {
                                        // The stored bit is copied into IdentityDataTable, so Save
                                        // writes it back unchanged unless it is toggled.
                                        drIdentity[sRightColumn] = (Boolean)row[sRightColumn];
                                        if ((Boolean)row[sRightColumn])
                                        {
                                            childNode.StateImageIndex = 0;
                                        }
                                        else
                                        {
                                            childNode.StateImageIndex = 1;
                                        }
                                    }
                                    else
                                    {
                                        drIdentity[sRightColumn] = false;
                                        childNode.StateImageIndex = 1;
                                    }
                                    break;
                                // SelectAll and DeselectAll change the data row as well as the
                                // image, so Save writes what these commands set.
                                case EManualSelection.SelectAll:
                                    drIdentity[sRightColumn] = true;
                                    childNode.StateImageIndex = 0;
                                    break;
                                case EManualSelection.DeselectAll:
                                    drIdentity[sRightColumn] = false;
                                    childNode.StateImageIndex = 1;
                                    break;
                            }
                            break;
                        }
                    }
                }

                // When no stored row exists for this level and identity, SelectAll still grants
                // the right and every other mode clears it. A level code of -1, meaning no
                // selection, always takes this path.
                if (!bMatch)
                {
                    switch (enManualSelection)
                    {
                        case EManualSelection.SelectAll:
                            drIdentity[sRightColumn] = true;
                            childNode.StateImageIndex = 0;
                            break;
                        default:
                            drIdentity[sRightColumn] = false;
                            childNode.StateImageIndex = 1;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Each new level selection reloads its editors and the rights in the tree.
        /// </summary>
        private void grdAccessLevelAccessLevels_SelectionChanged(Object sender, EventArgs e)
        {
            UpdateAccessLevelIdentityRelation();
        }

        /// <summary>
        /// Toggles the selected right leaf, but only during an access-level add or edit. The state
        /// image and the matching IdentityDataTable column change together, so Save reads what the
        /// tree shows; nothing reaches the database until Save. Any exception inside is swallowed.
        /// </summary>
        private void treAccessLevelIdentityItems_DoubleClick(Object sender, EventArgs e)
        {
            if (_CurrentState == Task.AccessLevelAddAccess || _CurrentState == Task.AccessLevelEditAccess)
            {
                try
                {
                    // Only a right, a leaf whose Tag names its identity item and right, is toggled.
                    if (treAccessLevelIdentityItems.SelectedNode != null && treAccessLevelIdentityItems.SelectedNode.GetNodeCount(false) == 0 && treAccessLevelIdentityItems.SelectedNode.Tag is String)
                    {
                        // Any image other than 0 counts as not granted, so the first toggle of
                        // such a leaf grants the right.
                        if (treAccessLevelIdentityItems.SelectedNode.StateImageIndex != 0)
                        {
                            treAccessLevelIdentityItems.SelectedNode.StateImageIndex = 0;
                            // Image 0 pairs with true in the data row, and image 1 with false.
                            UpdateAccessLevelChildNode(treAccessLevelIdentityItems.SelectedNode, true);
                        }
                        else
                        {
                            treAccessLevelIdentityItems.SelectedNode.StateImageIndex = 1;
                            UpdateAccessLevelChildNode(treAccessLevelIdentityItems.SelectedNode, false);
                        }
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Space toggles the selected right the same way, through the double-click handler and its
        /// state checks.
        /// </summary>
        private void treAccessLevelIdentityItems_KeyPress(Object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ')
            {
                treAccessLevelIdentityItems_DoubleClick(sender, e);
            }
        }

        /// <summary>
        /// Splits a leaf Tag such as "1005, CanSelect" into "1005" and " CanSelect". It parses the
        /// first part as the IdentityCode, trims the second into a column name, and sets that
        /// column on the first IdentityDataTable row with that code. A Tag of any other shape
        /// throws here, which the double-click handler swallows.
        /// </summary>
        private void UpdateAccessLevelChildNode(TreeNode nodRight, Boolean bSelected)
        {
            String [] arTag = nodRight.Tag.ToString().Trim().Split(',');

            foreach (DataRow row in dsAccessLevel.Tables["IdentityDataTable"].Rows)
            {
                if (Int32.Parse(arTag[0]) == (Int32)row["IdentityCode"])
                {
                    row[arTag[1].Trim()] = bSelected;
                    break;
                }
            }
        }

        /// <summary>
        /// Sets the context menu items on a right-button press. During an access-level add or edit,
        /// Select All and Deselect All are on, and Toggle Selection is on only when the selected
        /// node has no children; in other states all three are off. The test uses the tree's
        /// selected node, which is the node Toggle Selection acts on through the double-click
        /// handler.
        /// </summary>
        private void treAccessLevelIdentityItems_MouseDown(Object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right && !bTreeIsBusy)
            {
                if (_CurrentState == Task.AccessLevelAddAccess || _CurrentState == Task.AccessLevelEditAccess)
                {
                    try
                    {
                        if (treAccessLevelIdentityItems.SelectedNode.GetNodeCount(false) == 0)
                        {
                            cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsToggleSelection"].Enabled = true;
                        }
                        else
                        {
                            cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsToggleSelection"].Enabled = false;
                        }
                    }
                    catch
                    {
                        // Reached when no node is selected, since SelectedNode is then null.
                        cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsToggleSelection"].Enabled = false;
                    }
                    cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsSelectAll"].Enabled = true;
                    cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsDeselectAll"].Enabled = true;
                }
                else
                {
                    cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsToggleSelection"].Enabled = false;
                    cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsSelectAll"].Enabled = false;
                    cmnAccessLevelTreeItems.Items["cmnAccessLevelTreeItemsDeselectAll"].Enabled = false;
                }
            }
        }

        /// <summary>
        /// Dispatches by the clicked item's name. Select All and Deselect All reuse
        /// UpdateAccessLevelTreeView and change IdentityDataTable as well as the images. They do
        /// not check the edit state themselves and rely on the items MouseDown enabled.
        /// </summary>
        private void cmnAccessLevelTreeItems_ItemClicked(Object sender, ToolStripItemClickedEventArgs e)
        {
            switch (e.ClickedItem.Name)
            {
                case "cmnAccessLevelTreeItemsToggleSelection":
                    treAccessLevelIdentityItems_DoubleClick(sender, e);
                    break;
                case "cmnAccessLevelTreeItemsSelectAll":
                    UpdateAccessLevelTreeView(EManualSelection.SelectAll);
                    break;
                case "cmnAccessLevelTreeItemsDeselectAll":
                    UpdateAccessLevelTreeView(EManualSelection.DeselectAll);
                    break;
                case "cmnAccessLevelTreeItemsExpandAll":
                    // Expanding and collapsing only change how the tree is shown; these items are
                    // never disabled.
                    treAccessLevelIdentityItems.ExpandAll();
                    break;
                case "cmnAccessLevelTreeItemsCollapseAll":
                    treAccessLevelIdentityItems.CollapseAll();
                    break;
            }
        }

        /// <summary>
        /// Shows the selected access level. The editors are filled from the first management row
        /// with its name (Cells[1]); then DeselectAll clears every right and Update loads the
        /// level's stored rights. Cancel calls it as well, which throws away rights toggled in the
        /// tree.
        /// </summary>
        private void UpdateAccessLevelIdentityRelation()
        {
            Application.DoEvents();
            // Needs exactly one selected row and an existing IdentityDataTable. The second test
            // matters on the first load, when binding the grid raises SelectionChanged before that
            // table is built.
            if (grdAccessLevelAccessLevels.SelectedRows.Count == 1 && dsAccessLevel.Tables.Contains("IdentityDataTable"))
            {
                String sAccessLevelName = grdAccessLevelAccessLevels.SelectedRows[0].Cells[1].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["AccessLevelName"].ToString().Trim().Equals(sAccessLevelName))
                    {
                        mtxAccessLevelCode.Text = row["AccessLevelCode"].ToString().Trim();
                        txtAccessLevelName.Text = row["AccessLevelName"].ToString().Trim();
                        txtAccessLevelDescription.Text = row["AccessLevelDescription"].ToString().Trim();
                        break;
                    }
                }

                UpdateAccessLevelTreeView(EManualSelection.DeselectAll);
                UpdateAccessLevelTreeView(EManualSelection.Update);
            }
        }

        /// <summary>
        /// Reselects the first level after a reload in the same way as the user panel. The forced
        /// SelectionChanged reloads the editors and the rights tree.
        /// </summary>
        private void UpdateAccessLevelIdentityRelation(Boolean bInitSelection)
        {
            if (bInitSelection && grdAccessLevelAccessLevels.Rows.Count > 0)
            {
                if (grdAccessLevelAccessLevels.Rows[0].Selected)
                {
                    grdAccessLevelAccessLevels.Rows[0].Selected = false;
                }
                grdAccessLevelAccessLevels.Rows[0].Selected = true;
            }
        }

        /// <summary>
        /// _CurrentState is set before the tree calls, so the Update pass sees an add and leaves
        /// every right unticked. Setting it afterwards would start the new level from the selected
        /// level's rights.
        /// </summary>
        private void btnAccessLevelAdd_Click(Object sender, EventArgs e)
        {
            _CurrentState = Task.AccessLevelAddAccess;
            EnableControls(_CurrentState);

            txtAccessLevelName.Text = "";
            txtAccessLevelDescription.Text = "";
            mtxAccessLevelCode.Text = "";
            UpdateAccessLevelTreeView(EManualSelection.DeselectAll);
            UpdateAccessLevelTreeView(EManualSelection.Update);

            mtxAccessLevelCode.Focus();
        }

        /// <summary>
        /// Copies the selected level's code and name for Save. The tree keeps the rights already
        /// loaded by the selection, and toggles now change IdentityDataTable until Save or Cancel.
        /// </summary>
        private void btnAccessLevelEdit_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            if (grdAccessLevelAccessLevels.SelectedRows.Count == 1)
            {
                _CurrentState = Task.AccessLevelEditAccess;
                EnableControls(_CurrentState);

                String sAccessLevelName = grdAccessLevelAccessLevels.SelectedRows[0].Cells[1].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["AccessLevelName"].ToString().Trim().Equals(sAccessLevelName))
                    {
                        nEditModeAccessLevelCode = (Int32)row["AccessLevelCode"];
                        sEditModeAccessLevelName = row["AccessLevelName"].ToString().Trim();
                        mtxAccessLevelCode.Text = nEditModeAccessLevelCode.ToString().Trim();
                        txtAccessLevelName.Text = row["AccessLevelName"].ToString().Trim();
                        txtAccessLevelDescription.Text = row["AccessLevelDescription"].ToString().Trim();
                        break;
                    }
                }

               mtxAccessLevelCode.Focus();
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_access_level_not_selected").ToString(), rm.GetObject("message_edit_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Deletes a level after confirmation unless any user still holds its code. That test runs
        /// only after the answer is Yes, and a refusal shows an error instead. On success
        /// everything is reloaded.
        /// </summary>
        private void btnAccessLevelDelete_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            Boolean bValidAction = true;

            if (grdAccessLevelAccessLevels.SelectedRows.Count == 1)
            {
                String sAccessLevelName = grdAccessLevelAccessLevels.SelectedRows[0].Cells[1].Value.ToString().Trim();
                Int32 nAccessLevelCode = 0;
                DialogResult dlgResult = DialogResult.No;

                foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["AccessLevelName"].ToString().Trim().Equals(sAccessLevelName))
                    {
                        nAccessLevelCode = (Int32)row["AccessLevelCode"];
                        dlgResult = MessageBox.Show(rm.GetObject("message_confirm_access_level_delete").ToString() + "\n" + row["AccessLevelName"].ToString().Trim(), rm.GetObject("message_delete_access_level").ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        break;
                    }
                }

                if (dlgResult == DialogResult.Yes)
                {
                    // SecurityDataTable_Management has one row per user and granted level, so any
                    // row with this code means a user still holds it.
                    foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                    {
                        if ((Int32)row["AccessLevelCode"] == nAccessLevelCode)
                        {
                            MessageBox.Show(rm.GetObject("message_access_level_assigned_to_user").ToString(), rm.GetObject("message_delete_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidAction = false;
                            break;
                        }
                    }

                    if (bValidAction)
                    {
                        Int16 nSoftwareCode;
                        nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

                        SqlParameter[] parameters = new SqlParameter[2];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@AccessLevelCode", SqlDbType.Int);
                        parameters[1].Value = nAccessLevelCode;

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_deleteAccessLevelData;1", parameters);
                        Application.DoEvents();
                        AfterDatabaseChangesUpdate();
                    }
                }
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_access_level_not_selected").ToString(), rm.GetObject("message_delete_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Discards toggled rights by reloading the selected level into IdentityDataTable and the
        /// tree, then restores the buttons by rights.
        /// </summary>
        private void btnAccessLevelCancel_Click(Object sender, EventArgs e)
        {
            _CurrentState = Task.Disable;
            EnableControls(_CurrentState);

            UpdateAccessLevelIdentityRelation();
            CheckAccessLevelAccessLevels();
        }

        /// <summary>
        /// Writes the level as one row per identity item that grants at least one right, reading
        /// the rights from IdentityDataTable as toggled in the tree. Validation runs first and
        /// stops at the first failure with a message. Success returns to idle and reloads all
        /// panels after the switch.
        /// </summary>
        private void btnAccessLevelSave_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            Boolean bValidSave = true;
            Int32 nNewCode = 0;
            // Read once and used for every write of this save.
            Int16 nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);
            Boolean bMatchValue = false;

            switch (_CurrentState)
            {
                case Task.AccessLevelAddAccess:
                    // The code is read before the loop, so it is checked and kept with no access
                    // level in the table too.
                    try
                    {
                        // Empty or non-numeric text throws FormatException, and a number beyond
                        // Int32 throws OverflowException; both are reported as an invalid code.
                        nNewCode = int.Parse(mtxAccessLevelCode.Text.Trim());
                    }
                    catch
                    {
                        MessageBox.Show(rm.GetObject("message_invalid_access_level_code").ToString(), rm.GetObject("message_add_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bValidSave = false;
                    }

                    // Code and name are checked against AccessLevelTable_Management, which repeats
                    // each level once per identity, so a clash is found at that level's first row.
                    // Names compare without case: "Admin" clashes with "admin".
                    foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                    {
                        Application.DoEvents();
                        // A failed parse ends the loop at its first pass, so only one message is
                        // shown.
                        if (!bValidSave)
                        {
                            break;
                        }
                        try
                        {
                            if ((Int32)row["AccessLevelCode"] == nNewCode)
                            {
                                MessageBox.Show(rm.GetObject("message_exist_access_level_code").ToString(), rm.GetObject("message_add_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                        catch
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_access_level_code").ToString(), rm.GetObject("message_add_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                        if (row["AccessLevelName"].ToString().ToLower().Trim().Equals(txtAccessLevelName.Text.ToLower().Trim()))
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_access_level_name").ToString(), rm.GetObject("message_add_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                    }

                    if (bValidSave)
                    {
                        // Parameters 0 to 3 describe the level and stay the same for every insert;
                        // 4 to 17 are replaced for each identity row.
                        SqlParameter[] parameters = new SqlParameter[18];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@AccessLevelCode", SqlDbType.Int);
                        parameters[1].Value = nNewCode;
                        parameters[2] = new SqlParameter("@AccessLevelName", SqlDbType.NChar, 50);
                        parameters[2].Value = txtAccessLevelName.Text.Trim();
                        parameters[3] = new SqlParameter("@AccessLevelDescription", SqlDbType.NChar, 50);
                        parameters[3].Value = txtAccessLevelDescription.Text.Trim();

                        // bMatchValue becomes true when any of the thirteen rights is granted. An
                        // identity with only CanPrint set is inserted with that one bit on; an
                        // identity with none set is skipped.
                        Int32 nAccessLevelCount = 0;
                        foreach (DataRow row in dsAccessLevel.Tables["IdentityDataTable"].Rows)
                        {
                            bMatchValue = false;

                            parameters[4] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                            parameters[4].Value = (Int32)row["IdentityCode"];

                            parameters[5] = new SqlParameter("@CanSelect", SqlDbType.Bit);
                            parameters[5].Value = (Boolean)row["CanSelect"];
                            if ((Boolean)row["CanSelect"])
                            {
                                bMatchValue = true;
                            }

                            parameters[6] = new SqlParameter("@CanInsert", SqlDbType.Bit);
                            parameters[6].Value = (Boolean)row["CanInsert"];
                            if ((Boolean)row["CanInsert"])
                            {
                                bMatchValue = true;
                            }

                            parameters[7] = new SqlParameter("@CanDelete", SqlDbType.Bit);
                            parameters[7].Value = (Boolean)row["CanDelete"];
                            if ((Boolean)row["CanDelete"])
                            {
                                bMatchValue = true;
                            }

                            parameters[8] = new SqlParameter("@CanUpdate", SqlDbType.Bit);
                            parameters[8].Value = (Boolean)row["CanUpdate"];
                            if ((Boolean)row["CanUpdate"])
                            {
                                bMatchValue = true;
                            }

                            parameters[9] = new SqlParameter("@CanReport", SqlDbType.Bit);
                            parameters[9].Value = (Boolean)row["CanReport"];
                            if ((Boolean)row["CanReport"])
                            {
                                bMatchValue = true;
                            }

                            parameters[10] = new SqlParameter("@CanPrint", SqlDbType.Bit);
                            parameters[10].Value = (Boolean)row["CanPrint"];
                            if ((Boolean)row["CanPrint"])
                            {
                                bMatchValue = true;
                            }

                            parameters[11] = new SqlParameter("@CanOpen", SqlDbType.Bit);
                            parameters[11].Value = (Boolean)row["CanOpen"];
                            if ((Boolean)row["CanOpen"])
                            {
                                bMatchValue = true;
                            }

                            parameters[12] = new SqlParameter("@CanSave", SqlDbType.Bit);
                            parameters[12].Value = (Boolean)row["CanSave"];
                            if ((Boolean)row["CanSave"])
                            {
                                bMatchValue = true;
                            }

                            parameters[13] = new SqlParameter("@CanNew", SqlDbType.Bit);
                            parameters[13].Value = (Boolean)row["CanNew"];
                            if ((Boolean)row["CanNew"])
                            {
                                bMatchValue = true;
                            }

                            parameters[14] = new SqlParameter("@CanImport", SqlDbType.Bit);
                            parameters[14].Value = (Boolean)row["CanImport"];
                            if ((Boolean)row["CanImport"])
                            {
                                bMatchValue = true;
                            }

                            parameters[15] = new SqlParameter("@CanExport", SqlDbType.Bit);
                            parameters[15].Value = (Boolean)row["CanExport"];
                            if ((Boolean)row["CanExport"])
                            {
                                bMatchValue = true;
                            }

                            parameters[16] = new SqlParameter("@CanExit", SqlDbType.Bit);
                            parameters[16].Value = (Boolean)row["CanExit"];
                            if ((Boolean)row["CanExit"])
                            {
                                bMatchValue = true;
                            }

                            parameters[17] = new SqlParameter("@CanExecute", SqlDbType.Bit);
                            parameters[17].Value = (Boolean)row["CanExecute"];
                            if ((Boolean)row["CanExecute"])
                            {
                                bMatchValue = true;
                            }

                            Application.DoEvents();
                            if (bMatchValue)
                            {
                                // Each call stores one level-and-identity row; nAccessLevelCount
                                // counts them for the fallback below.
                                SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertAccessLevelData;1", parameters);
                                Application.DoEvents();
                                nAccessLevelCount++;
                                Application.DoEvents();
                            }
                        }
                        // When no identity grants anything, one row with @IdentityCode -1 and
                        // every right false is inserted, so the level's code, name and description
                        // are still stored.
                        if (nAccessLevelCount == 0)
                        {
                            parameters[4] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                            parameters[4].Value = -1;

                            parameters[5] = new SqlParameter("@CanSelect", SqlDbType.Bit);
                            parameters[5].Value = false;

                            parameters[6] = new SqlParameter("@CanInsert", SqlDbType.Bit);
                            parameters[6].Value = false;

                            parameters[7] = new SqlParameter("@CanDelete", SqlDbType.Bit);
                            parameters[7].Value = false;

                            parameters[8] = new SqlParameter("@CanUpdate", SqlDbType.Bit);
                            parameters[8].Value = false;

                            parameters[9] = new SqlParameter("@CanReport", SqlDbType.Bit);
                            parameters[9].Value = false;

                            parameters[10] = new SqlParameter("@CanPrint", SqlDbType.Bit);
                            parameters[10].Value = false;

                            parameters[11] = new SqlParameter("@CanOpen", SqlDbType.Bit);
                            parameters[11].Value = false;

                            parameters[12] = new SqlParameter("@CanSave", SqlDbType.Bit);
                            parameters[12].Value = false;

                            parameters[13] = new SqlParameter("@CanNew", SqlDbType.Bit);
                            parameters[13].Value = false;

                            parameters[14] = new SqlParameter("@CanImport", SqlDbType.Bit);
                            parameters[14].Value = false;

                            parameters[15] = new SqlParameter("@CanExport", SqlDbType.Bit);
                            parameters[15].Value = false;

                            parameters[16] = new SqlParameter("@CanExit", SqlDbType.Bit);
                            parameters[16].Value = false;

                            parameters[17] = new SqlParameter("@CanExecute", SqlDbType.Bit);
                            parameters[17].Value = false;

                            SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertAccessLevelData;1", parameters);
                            Application.DoEvents();
                        }
                    }
                    break;
                case Task.AccessLevelEditAccess:
                    // The code is parsed again on each pass inside the try, so text that is not a
                    // number is reported at the first row. The level's own old code and old name
                    // are excluded from the duplicate checks.
                    foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                    {
                        Application.DoEvents();
                        try
                        {
                            nNewCode = int.Parse(mtxAccessLevelCode.Text.Trim());
                            if ((Int32)row["AccessLevelCode"] == nNewCode && (Int32)row["AccessLevelCode"] != nEditModeAccessLevelCode)
                            {
                                MessageBox.Show(rm.GetObject("message_exist_access_level_code").ToString(), rm.GetObject("message_edit_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                        catch
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_access_level_code").ToString(), rm.GetObject("message_edit_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                        if (row["AccessLevelName"].ToString().ToLower().Trim().Equals(txtAccessLevelName.Text.ToLower().Trim()) && !row["AccessLevelName"].ToString().ToLower().Trim().Equals(sEditModeAccessLevelName.ToLower()))
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_access_level_name").ToString(), rm.GetObject("message_edit_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                    }
                    if (bValidSave)
                    {
                        // A code change is refused while any user holds the old code. Level 3,
                        // assigned to a user, cannot be saved as 4, but can be saved as 3 with a
                        // new name, description or rights.
                        foreach (DataRow row in dsAccessLevel.Tables["SecurityDataTable_Management"].Rows)
                        {
                            if ((Int32)row["AccessLevelCode"] == nEditModeAccessLevelCode && (Int32)row["AccessLevelCode"] != nNewCode)
                            {
                                MessageBox.Show(rm.GetObject("message_access_level_code_assigned_to_user").ToString(), rm.GetObject("message_edit_access_level").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                    }

                    if (bValidSave)
                    {
                        // The edit replaces the level. Rows under the old code are deleted first,
                        // so the inserts start from no stored rows for this level; rows are then
                        // inserted under the new code exactly as in Add, including the -1 row when
                        // nothing is granted.
                        SqlParameter[] parametersDelete = new SqlParameter[2];
                        parametersDelete[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parametersDelete[0].Value = nSoftwareCode;
                        parametersDelete[1] = new SqlParameter("@AccessLevelCode", SqlDbType.Int);
                        parametersDelete[1].Value = nEditModeAccessLevelCode;

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_deleteAccessLevelData;1", parametersDelete);
                        Application.DoEvents();

                        SqlParameter[] parameters = new SqlParameter[18];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@AccessLevelCode", SqlDbType.Int);
                        parameters[1].Value = nNewCode;
                        parameters[2] = new SqlParameter("@AccessLevelName", SqlDbType.NChar, 50);
                        parameters[2].Value = txtAccessLevelName.Text.Trim();
                        parameters[3] = new SqlParameter("@AccessLevelDescription", SqlDbType.NChar, 50);
                        parameters[3].Value = txtAccessLevelDescription.Text.Trim();

                        Int32 nAccessLevelCount = 0;
                        foreach (DataRow row in dsAccessLevel.Tables["IdentityDataTable"].Rows)
                        {
                            bMatchValue = false;

                            parameters[4] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                            parameters[4].Value = (Int32)row["IdentityCode"];

                            parameters[5] = new SqlParameter("@CanSelect", SqlDbType.Bit);
                            parameters[5].Value = (Boolean)row["CanSelect"];
                            if ((Boolean)row["CanSelect"])
                            {
                                bMatchValue = true;
                            }

                            parameters[6] = new SqlParameter("@CanInsert", SqlDbType.Bit);
                            parameters[6].Value = (Boolean)row["CanInsert"];
                            if ((Boolean)row["CanInsert"])
                            {
                                bMatchValue = true;
                            }

                            parameters[7] = new SqlParameter("@CanDelete", SqlDbType.Bit);
                            parameters[7].Value = (Boolean)row["CanDelete"];
                            if ((Boolean)row["CanDelete"])
                            {
                                bMatchValue = true;
                            }

                            parameters[8] = new SqlParameter("@CanUpdate", SqlDbType.Bit);
                            parameters[8].Value = (Boolean)row["CanUpdate"];
                            if ((Boolean)row["CanUpdate"])
                            {
                                bMatchValue = true;
                            }

                            parameters[9] = new SqlParameter("@CanReport", SqlDbType.Bit);
                            parameters[9].Value = (Boolean)row["CanReport"];
                            if ((Boolean)row["CanReport"])
                            {
                                bMatchValue = true;
                            }

                            parameters[10] = new SqlParameter("@CanPrint", SqlDbType.Bit);
                            parameters[10].Value = (Boolean)row["CanPrint"];
                            if ((Boolean)row["CanPrint"])
                            {
                                bMatchValue = true;
                            }

                            parameters[11] = new SqlParameter("@CanOpen", SqlDbType.Bit);
                            parameters[11].Value = (Boolean)row["CanOpen"];
                            if ((Boolean)row["CanOpen"])
                            {
                                bMatchValue = true;
                            }

                            parameters[12] = new SqlParameter("@CanSave", SqlDbType.Bit);
                            parameters[12].Value = (Boolean)row["CanSave"];
                            if ((Boolean)row["CanSave"])
                            {
                                bMatchValue = true;
                            }

                            parameters[13] = new SqlParameter("@CanNew", SqlDbType.Bit);
                            parameters[13].Value = (Boolean)row["CanNew"];
                            if ((Boolean)row["CanNew"])
                            {
                                bMatchValue = true;
                            }

                            parameters[14] = new SqlParameter("@CanImport", SqlDbType.Bit);
                            parameters[14].Value = (Boolean)row["CanImport"];
                            if ((Boolean)row["CanImport"])
                            {
                                bMatchValue = true;
                            }

                            parameters[15] = new SqlParameter("@CanExport", SqlDbType.Bit);
                            parameters[15].Value = (Boolean)row["CanExport"];
                            if ((Boolean)row["CanExport"])
                            {
                                bMatchValue = true;
                            }

                            parameters[16] = new SqlParameter("@CanExit", SqlDbType.Bit);
                            parameters[16].Value = (Boolean)row["CanExit"];
                            if ((Boolean)row["CanExit"])
                            {
                                bMatchValue = true;
                            }

                            parameters[17] = new SqlParameter("@CanExecute", SqlDbType.Bit);
                            parameters[17].Value = (Boolean)row["CanExecute"];
                            if ((Boolean)row["CanExecute"])
                            {
                                bMatchValue = true;
                            }

                            Application.DoEvents();
                            if (bMatchValue)
                            {
                                SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertAccessLevelData;1", parameters);
                                Application.DoEvents();
                                nAccessLevelCount++;
                                Application.DoEvents();
                            }
                        }
                        if (nAccessLevelCount == 0)
                        {
                            parameters[4] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                            parameters[4].Value = -1;

                            parameters[5] = new SqlParameter("@CanSelect", SqlDbType.Bit);
                            parameters[5].Value = false;

                            parameters[6] = new SqlParameter("@CanInsert", SqlDbType.Bit);
                            parameters[6].Value = false;

                            parameters[7] = new SqlParameter("@CanDelete", SqlDbType.Bit);
                            parameters[7].Value = false;

                            parameters[8] = new SqlParameter("@CanUpdate", SqlDbType.Bit);
                            parameters[8].Value = false;

                            parameters[9] = new SqlParameter("@CanReport", SqlDbType.Bit);
                            parameters[9].Value = false;

                            parameters[10] = new SqlParameter("@CanPrint", SqlDbType.Bit);
                            parameters[10].Value = false;

                            parameters[11] = new SqlParameter("@CanOpen", SqlDbType.Bit);
                            parameters[11].Value = false;

                            parameters[12] = new SqlParameter("@CanSave", SqlDbType.Bit);
                            parameters[12].Value = false;

                            parameters[13] = new SqlParameter("@CanNew", SqlDbType.Bit);
                            parameters[13].Value = false;

                            parameters[14] = new SqlParameter("@CanImport", SqlDbType.Bit);
                            parameters[14].Value = false;

                            parameters[15] = new SqlParameter("@CanExport", SqlDbType.Bit);
                            parameters[15].Value = false;

                            parameters[16] = new SqlParameter("@CanExit", SqlDbType.Bit);
                            parameters[16].Value = false;

                            parameters[17] = new SqlParameter("@CanExecute", SqlDbType.Bit);
                            parameters[17].Value = false;

                            Application.DoEvents();
                            SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertAccessLevelData;1", parameters);
                            Application.DoEvents();
                        }
                    }
                    break;
                // A Save click in any other state writes nothing and leaves the state unchanged.
                default:
                    bValidSave = false;
                    break;
            }

            // Unlike the other panels, this panel reloads once after returning to idle, for both
            // Add and Edit.
            if (bValidSave)
            {
                EnableControls(Task.Disable);
                _CurrentState = Task.Disable;
                AfterDatabaseChangesUpdate();
            }
        }

        // Identity Items management
        private Boolean CheckIdentityAccessLevels()
        {
            // Resets the identity panel's buttons without consulting any right. The grid becomes
            // read-only, Add, Edit and Delete are on, and Save and Cancel are enabled but hidden;
            // the method always returns true. Cancel calls it to bring back the buttons
            // EnableControls turned off.
            Boolean bEnabled = true;

            grdIdentityItems.Enabled = true;
            grdIdentityItems.ReadOnly = true;

            btnIdentityAdd.Enabled = true;
            btnIdentityEdit.Enabled = true;
            btnIdentityDelete.Enabled = true;
            btnIdentityCancel.Enabled = true;
            btnIdentitySave.Enabled = true;

            btnIdentityCancel.Visible = false;
            btnIdentitySave.Visible = false;

            return bEnabled;
        }

        /// <summary>
        /// Builds IdentityItemDataTable from the identity rows of the current software code only,
        /// so items read for dependent products appear in the rights tree but not in this grid.
        /// Each row gets its parent's name: the message_main_root text when ParentIdentityCode is
        /// 0, otherwise the name in IdentityTable_ParentsName for the same software code. When no
        /// parent row is found, the cell stays DBNull.
        /// </summary>
        private void UpdateIdentityEnvironment()
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            DataTable dtIdentityItem = new DataTable("IdentityItemDataTable");
            DataColumn dc = new DataColumn();
            dc.ColumnName = "IdentityCode";
            dc.DataType = System.Type.GetType("System.Int32");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IdentityName";
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IdentityDescription";
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "IsParent";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "ParentIdentityCode";
            dc.DataType = System.Type.GetType("System.Int32");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "ParentIdentityName";
            dc.DataType = System.Type.GetType("System.String");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanSelectEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanInsertEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanDeleteEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanUpdateEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanReportEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanPrintEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanOpenEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanSaveEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanNewEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanImportEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExportEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExitEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            dc = new DataColumn();
            dc.ColumnName = "CanExecuteEnabled";
            dc.DataType = System.Type.GetType("System.Boolean");
            dtIdentityItem.Columns.Add(dc);

            // Rows of dependent products carry their own SoftwareCode and are skipped by the
            // comparison below.
            Int16 nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

            DataRow drIdentityItem = null;
            foreach (DataRow drSource in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
            {
                Application.DoEvents();
                if (nSoftwareCode == (Int16)drSource["SoftwareCode"])
                {
                    drIdentityItem = dtIdentityItem.NewRow();
                    drIdentityItem["IdentityCode"] = (Int32)drSource["IdentityCode"];
                    drIdentityItem["IdentityName"] = drSource["IdentityName"].ToString().Trim();
                    drIdentityItem["IdentityDescription"] = drSource["IdentityDescription"].ToString().Trim();
                    drIdentityItem["CanSelectEnabled"] = (Boolean)drSource["CanSelectEnabled"];
                    drIdentityItem["CanInsertEnabled"] = (Boolean)drSource["CanInsertEnabled"];
                    drIdentityItem["CanDeleteEnabled"] = (Boolean)drSource["CanDeleteEnabled"];
                    drIdentityItem["CanUpdateEnabled"] = (Boolean)drSource["CanUpdateEnabled"];
                    drIdentityItem["CanReportEnabled"] = (Boolean)drSource["CanReportEnabled"];
                    drIdentityItem["CanPrintEnabled"] = (Boolean)drSource["CanPrintEnabled"];
                    drIdentityItem["CanOpenEnabled"] = (Boolean)drSource["CanOpenEnabled"];
                    drIdentityItem["CanSaveEnabled"] = (Boolean)drSource["CanSaveEnabled"];
                    drIdentityItem["CanNewEnabled"] = (Boolean)drSource["CanNewEnabled"];
                    drIdentityItem["CanImportEnabled"] = (Boolean)drSource["CanImportEnabled"];
                    drIdentityItem["CanExportEnabled"] = (Boolean)drSource["CanExportEnabled"];
                    drIdentityItem["CanExitEnabled"] = (Boolean)drSource["CanExitEnabled"];
                    drIdentityItem["CanExecuteEnabled"] = (Boolean)drSource["CanExecuteEnabled"];
                    drIdentityItem["IsParent"] = (Boolean)drSource["IsParent"];
                    drIdentityItem["ParentIdentityCode"] = (Int32)drSource["ParentIdentityCode"];
                    if ((Int32)drIdentityItem["ParentIdentityCode"] == 0)
                    {
                        drIdentityItem["ParentIdentityName"] = rm.GetObject("message_main_root").ToString().Trim();
                    }
                    else
                    {
                        foreach (DataRow drParent in dsAccessLevel.Tables["IdentityTable_ParentsName"].Rows)
                        {
                            if (nSoftwareCode == (Int16)drParent["SoftwareCode"] && (Int32)drParent["IdentityCode"] == (Int32)drIdentityItem["ParentIdentityCode"])
                            {
                                drIdentityItem["ParentIdentityName"] = drParent["IdentityName"].ToString().Trim();
                                break;
                            }
                        }
                    }

                    dtIdentityItem.Rows.Add(drIdentityItem);
                }
            }

            if (dsAccessLevel.Tables.IndexOf("IdentityItemDataTable") > 0)
            {
                dsAccessLevel.Tables.Remove("IdentityItemDataTable");
            }
            dsAccessLevel.Tables.Add(dtIdentityItem);

            // Cells[1] of this grid is IdentityName, which the selection, Edit and Delete handlers
            // read.
            grdIdentityItems.DataSource = dsAccessLevel.Tables["IdentityItemDataTable"];

            grdIdentityItems.Columns["IdentityCode"].HeaderText = rm.GetObject("lblIdentityCode").ToString().Trim();
            grdIdentityItems.Columns["IdentityCode"].Width = 80;

            grdIdentityItems.Columns["IdentityName"].HeaderText = rm.GetObject("lblIdentityName").ToString().Trim();
            grdIdentityItems.Columns["IdentityName"].Width = 150;

            grdIdentityItems.Columns["IdentityDescription"].HeaderText = rm.GetObject("lblIdentityDescription").ToString().Trim();
            grdIdentityItems.Columns["IdentityDescription"].Width = 150;

            grdIdentityItems.Columns["CanSelectEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanSelect").ToString().Trim();
            grdIdentityItems.Columns["CanSelectEnabled"].Width = 60;

            grdIdentityItems.Columns["CanInsertEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanInsert").ToString().Trim();
            grdIdentityItems.Columns["CanInsertEnabled"].Width = 60;

            grdIdentityItems.Columns["CanDeleteEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanDelete").ToString().Trim();
            grdIdentityItems.Columns["CanDeleteEnabled"].Width = 60;

            grdIdentityItems.Columns["CanUpdateEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanUpdate").ToString().Trim();
            grdIdentityItems.Columns["CanUpdateEnabled"].Width = 60;

            grdIdentityItems.Columns["CanReportEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanReport").ToString().Trim();
            grdIdentityItems.Columns["CanReportEnabled"].Width = 60;

            grdIdentityItems.Columns["CanPrintEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanPrint").ToString().Trim();
            grdIdentityItems.Columns["CanPrintEnabled"].Width = 60;

            grdIdentityItems.Columns["CanOpenEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanOpen").ToString().Trim();
            grdIdentityItems.Columns["CanOpenEnabled"].Width = 60;

            grdIdentityItems.Columns["CanSaveEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanSave").ToString().Trim();
            grdIdentityItems.Columns["CanSaveEnabled"].Width = 60;

            grdIdentityItems.Columns["CanNewEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanNew").ToString().Trim();
            grdIdentityItems.Columns["CanNewEnabled"].Width = 60;

            grdIdentityItems.Columns["CanImportEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanImport").ToString().Trim();
            grdIdentityItems.Columns["CanImportEnabled"].Width = 60;

            grdIdentityItems.Columns["CanExportEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanExport").ToString().Trim();
            grdIdentityItems.Columns["CanExportEnabled"].Width = 60;

            grdIdentityItems.Columns["CanExitEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanExit").ToString().Trim();
            grdIdentityItems.Columns["CanExitEnabled"].Width = 60;

            grdIdentityItems.Columns["CanExecuteEnabled"].HeaderText = rm.GetObject("chkAccessLevelCanExecute").ToString().Trim();
            grdIdentityItems.Columns["CanExecuteEnabled"].Width = 60;

            grdIdentityItems.Columns["IsParent"].HeaderText = rm.GetObject("chkIsParent").ToString().Trim();
            grdIdentityItems.Columns["IsParent"].Width = 60;

            // The parent code stays in the table but is hidden; parents are chosen by name.
            grdIdentityItems.Columns["ParentIdentityCode"].Visible = false;

            grdIdentityItems.Columns["ParentIdentityName"].HeaderText = rm.GetObject("lblParentName").ToString().Trim();
            grdIdentityItems.Columns["ParentIdentityName"].Width = 150;

            // The combo is rebuilt with the root entry at index 0, followed by this product's
            // parent names. Save maps a choice that matches no parent name to parent code 0.
            cmbParentName.Items.Clear();
            cmbParentName.Items.Add(rm.GetObject("message_main_root").ToString().Trim());
            foreach (DataRow drParent in dsAccessLevel.Tables["IdentityTable_ParentsName"].Rows)
            {
                if (nSoftwareCode == (Int16)drParent["SoftwareCode"])
                {
                    cmbParentName.Items.Add(drParent["IdentityName"].ToString().Trim());
                }
            }
            // The root entry is always present at this point, so index 0 is selected.
            if (cmbParentName.Items.Count > 0)
            {
                cmbParentName.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Every identity selection refills the editors from the chosen item.
        /// </summary>
        private void grdIdentityItems_SelectionChanged(Object sender, EventArgs e)
        {
            UpdateIdentityRelation();
        }

        /// <summary>
        /// Shows the selected identity item. It finds the first IdentityTable_Management row with
        /// the grid's name (Cells[1]) and copies its fields, offered rights and parent into the
        /// editors. The guard on the combo's item count covers the first load, when binding the
        /// grid raises SelectionChanged before the combo is filled.
        /// </summary>
        private void UpdateIdentityRelation()
        {
            Application.DoEvents();
            if (grdIdentityItems.SelectedRows.Count == 1 && cmbParentName.Items.Count > 0)
            {
                Int16 nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);
                String sIdentityName = grdIdentityItems.SelectedRows[0].Cells[1].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["IdentityName"].ToString().Trim().Equals(sIdentityName))
                    {
                        // Stored codes carry the software code in the hundred-millions. For
                        // software code 3, the stored 300000025 % 100000000 gives back the typed
                        // 25.
                        mtxIdentityCode.Text = ((Int32)row["IdentityCode"] % 100000000).ToString().Trim();
                        txtIdentityName.Text = row["IdentityName"].ToString().Trim();
                        txtIdentityDescription.Text = row["IdentityDescription"].ToString().Trim();
                        chkAccessLevelCanSelect.Checked = (Boolean)row["CanSelectEnabled"];
                        chkAccessLevelCanInsert.Checked = (Boolean)row["CanInsertEnabled"];
                        chkAccessLevelCanDelete.Checked = (Boolean)row["CanDeleteEnabled"];
                        chkAccessLevelCanUpdate.Checked = (Boolean)row["CanUpdateEnabled"];
                        chkAccessLevelCanReport.Checked = (Boolean)row["CanReportEnabled"];
                        chkAccessLevelCanPrint.Checked = (Boolean)row["CanPrintEnabled"];
                        chkAccessLevelCanOpen.Checked = (Boolean)row["CanOpenEnabled"];
                        chkAccessLevelCanSave.Checked = (Boolean)row["CanSaveEnabled"];
                        chkAccessLevelCanNew.Checked = (Boolean)row["CanNewEnabled"];
                        chkAccessLevelCanImport.Checked = (Boolean)row["CanImportEnabled"];
                        chkAccessLevelCanExport.Checked = (Boolean)row["CanExportEnabled"];
                        chkAccessLevelCanExit.Checked = (Boolean)row["CanExitEnabled"];
                        chkAccessLevelCanExecute.Checked = (Boolean)row["CanExecuteEnabled"];
                        chkIsParent.Checked = (Boolean)row["IsParent"];
                        // The root entry is selected first; the parent's name replaces it when a
                        // parent row with this code exists for the current software code.
                        cmbParentName.SelectedIndex = 0;
                        foreach (DataRow drParent in dsAccessLevel.Tables["IdentityTable_ParentsName"].Rows)
                        {
                            if (nSoftwareCode == (Int16)drParent["SoftwareCode"] && (Int32)drParent["IdentityCode"] == (Int32)row["ParentIdentityCode"])
                            {
                                cmbParentName.SelectedItem = drParent["IdentityName"].ToString().Trim();
                                break;
                            }
                        }
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Reselects the first identity row after a reload, forcing SelectionChanged as in the
        /// other panels.
        /// </summary>
        private void UpdateIdentityRelation(Boolean bInitSelection)
        {
            if (bInitSelection && grdIdentityItems.Rows.Count > 0)
            {
                if (grdIdentityItems.Rows[0].Selected)
                {
                    grdIdentityItems.Rows[0].Selected = false;
                }
                grdIdentityItems.Rows[0].Selected = true;
            }
        }

        /// <summary>
        /// Clears every editor, sets the parent to the root entry and unticks all offered rights
        /// before the code is typed.
        /// </summary>
        private void btnIdentityAdd_Click(Object sender, EventArgs e)
        {
            _CurrentState = Task.IdentityAddItem;
            EnableControls(_CurrentState);

            txtIdentityName.Text = "";
            txtIdentityDescription.Text = "";
            mtxIdentityCode.Text = "";
            chkIsParent.Checked = false;
            cmbParentName.SelectedIndex = 0;
            chkAccessLevelCanSelect.Checked = false;
            chkAccessLevelCanInsert.Checked = false;
            chkAccessLevelCanDelete.Checked = false;
            chkAccessLevelCanUpdate.Checked = false;
            chkAccessLevelCanReport.Checked = false;
            chkAccessLevelCanPrint.Checked = false;
            chkAccessLevelCanOpen.Checked = false;
            chkAccessLevelCanSave.Checked = false;
            chkAccessLevelCanNew.Checked = false;
            chkAccessLevelCanImport.Checked = false;
            chkAccessLevelCanExport.Checked = false;
            chkAccessLevelCanExit.Checked = false;
            chkAccessLevelCanExecute.Checked = false;

            mtxIdentityCode.Focus();
        }

        /// <summary>
        /// Copies the selected item's full stored code and name for Save, and fills the editors the
        /// same way the selection handler does.
        /// </summary>
        private void btnIdentityEdit_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;
            if (grdIdentityItems.SelectedRows.Count == 1)
            {
                _CurrentState = Task.IdentityEditItem;
                EnableControls(_CurrentState);

                Int16 nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);
                String sIdentityName = grdIdentityItems.SelectedRows[0].Cells[1].Value.ToString().Trim();

                foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["IdentityName"].ToString().Trim().Equals(sIdentityName))
                    {
                        nEditModeIdentityCode = (Int32)row["IdentityCode"];
                        sEditModeIdentityName = row["IdentityName"].ToString().Trim();
                        // The editor shows only the local part of the code; Save adds the software
                        // offset back.
                        mtxIdentityCode.Text = (nEditModeIdentityCode % 100000000).ToString().Trim();
                        txtIdentityName.Text = row["IdentityName"].ToString().Trim();
                        txtIdentityDescription.Text = row["IdentityDescription"].ToString().Trim();
                        chkAccessLevelCanSelect.Checked = (Boolean)row["CanSelectEnabled"];
                        chkAccessLevelCanInsert.Checked = (Boolean)row["CanInsertEnabled"];
                        chkAccessLevelCanDelete.Checked = (Boolean)row["CanDeleteEnabled"];
                        chkAccessLevelCanUpdate.Checked = (Boolean)row["CanUpdateEnabled"];
                        chkAccessLevelCanReport.Checked = (Boolean)row["CanReportEnabled"];
                        chkAccessLevelCanPrint.Checked = (Boolean)row["CanPrintEnabled"];
                        chkAccessLevelCanOpen.Checked = (Boolean)row["CanOpenEnabled"];
                        chkAccessLevelCanSave.Checked = (Boolean)row["CanSaveEnabled"];
                        chkAccessLevelCanNew.Checked = (Boolean)row["CanNewEnabled"];
                        chkAccessLevelCanImport.Checked = (Boolean)row["CanImportEnabled"];
                        chkAccessLevelCanExport.Checked = (Boolean)row["CanExportEnabled"];
                        chkAccessLevelCanExit.Checked = (Boolean)row["CanExitEnabled"];
                        chkAccessLevelCanExecute.Checked = (Boolean)row["CanExecuteEnabled"];
                        chkIsParent.Checked = (Boolean)row["IsParent"];
                        cmbParentName.SelectedIndex = 0;
                        foreach (DataRow drParent in dsAccessLevel.Tables["IdentityTable_ParentsName"].Rows)
                        {
                            if (nSoftwareCode == (Int16)drParent["SoftwareCode"] && (Int32)drParent["IdentityCode"] == (Int32)row["ParentIdentityCode"])
                            {
                                cmbParentName.SelectedItem = drParent["IdentityName"].ToString().Trim();
                                break;
                            }
                        }
                        break;
                    }
                }

                mtxIdentityCode.Focus();
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_identity_not_selected").ToString(), rm.GetObject("message_edit_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Deletes an item after confirmation unless some access level in
        /// AccessLevelTable_Management still stores rights on its code. The code compared is the
        /// full stored value, software offset included.
        /// </summary>
        private void btnIdentityDelete_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            Boolean bValidAction = true;

            if (grdIdentityItems.SelectedRows.Count == 1)
            {
                String sIdentityName = grdIdentityItems.SelectedRows[0].Cells[1].Value.ToString().Trim();
                Int32 nIdentityCode = 0;
                DialogResult dlgResult = DialogResult.No;

                foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
                {
                    Application.DoEvents();
                    if (row["IdentityName"].ToString().Trim().Equals(sIdentityName))
                    {
                        nIdentityCode = (Int32)row["IdentityCode"];
                        dlgResult = MessageBox.Show(rm.GetObject("message_confirm_identity_delete").ToString() + "\n" + row["IdentityName"].ToString().Trim(), rm.GetObject("message_delete_identity").ToString(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                        break;
                    }
                }

                if (dlgResult == DialogResult.Yes)
                {
                    foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                    {
                        if ((Int32)row["IdentityCode"] == nIdentityCode)
                        {
                            MessageBox.Show(rm.GetObject("message_identity_assigned_to_access_level").ToString(), rm.GetObject("message_delete_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidAction = false;
                            break;
                        }
                    }

                    if (bValidAction)
                    {
                        Int16 nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

                        SqlParameter[] parameters = new SqlParameter[2];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                        parameters[1].Value = nIdentityCode;

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_deleteIdentityData;1", parameters);
                        Application.DoEvents();
                        AfterDatabaseChangesUpdate();
                    }
                }
            }
            else
            {
                MessageBox.Show(rm.GetObject("message_identity_not_selected").ToString(), rm.GetObject("message_delete_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Leaves edit mode without writing. The editors are refilled from the selected row,
        /// dropping unsaved input, and the buttons are restored.
        /// </summary>
        private void btnIdentityCancel_Click(Object sender, EventArgs e)
        {
            _CurrentState = Task.Disable;
            EnableControls(_CurrentState);
            UpdateIdentityRelation();
            CheckIdentityAccessLevels();
        }

        /// <summary>
        /// Adds or updates an identity item for the current software code. The code typed in the
        /// editor is local to the product: the stored code is the typed number plus the software
        /// code times 100000000.
        /// </summary>
        private void btnIdentitySave_Click(Object sender, EventArgs e)
        {
            ResourceManager rm = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", Assembly.GetExecutingAssembly());
            rm.IgnoreCase = false;

            Boolean bValidSave = true;
            Int32 nNewCode = 0;
            Int32 nParentIdentityCode = 0;

            // Cross identity sequential code for different identity file code
            Int16 nSoftwareCode = CGeneral.GetSoftwareTypeCode(dsAccessLevel);

            switch (_CurrentState)
            {
                case Task.IdentityAddItem:
                    // The code is read before the loop, so it is checked and kept with no identity
                    // item in the table too.
                    try
                    {
                        // With software code 3 and 25 typed, the stored code is 25 + 300000000 =
                        // 300000025. With software code 22, the product 2,200,000,000 exceeds
                        // Int32.MaxValue (2,147,483,647), so checked throws OverflowException; it
                        // is caught with the FormatException from bad text and reported as an
                        // invalid code.
                        nNewCode = int.Parse(mtxIdentityCode.Text.Trim());

                        // Cross identity sequential code for different identity file code; a code
                        // past Int32 is refused as invalid.
                        nNewCode = checked(nNewCode + (nSoftwareCode * 100000000));
                    }
                    catch
                    {
                        MessageBox.Show(rm.GetObject("message_invalid_identity_code").ToString(), rm.GetObject("message_add_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                        bValidSave = false;
                    }

                    // Duplicates are checked across every identity row loaded, dependent products
                    // included, and names compare without case.
                    foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
                    {
                        Application.DoEvents();
                        if (!bValidSave)
                        {
                            break;
                        }
                        try
                        {
                            if ((Int32)row["IdentityCode"] == nNewCode)
                            {
                                MessageBox.Show(rm.GetObject("message_exist_identity_code").ToString(), rm.GetObject("message_add_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                        catch
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_identity_code").ToString(), rm.GetObject("message_add_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                        if (row["IdentityName"].ToString().ToLower().Trim().Equals(txtIdentityName.Text.ToLower().Trim()))
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_identity_name").ToString(), rm.GetObject("message_add_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                    }

                    if (bValidSave)
                    {
                        // Nineteen parameters in array order: software code, full code, name,
                        // description, the thirteen offered-right flags, IsParent and the parent
                        // code.
                        SqlParameter[] parameters = new SqlParameter[19];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                        parameters[1].Value = nNewCode;
                        parameters[2] = new SqlParameter("@IdentityName", SqlDbType.NChar, 50);
                        parameters[2].Value = txtIdentityName.Text.Trim();
                        parameters[3] = new SqlParameter("@IdentityDescription", SqlDbType.NChar, 50);
                        parameters[3].Value = txtIdentityDescription.Text.Trim();
                        parameters[4] = new SqlParameter("@CanSelectEnabled", SqlDbType.Bit);
                        parameters[4].Value = chkAccessLevelCanSelect.Checked;
                        parameters[5] = new SqlParameter("@CanInsertEnabled", SqlDbType.Bit);
                        parameters[5].Value = chkAccessLevelCanInsert.Checked;
                        parameters[6] = new SqlParameter("@CanDeleteEnabled", SqlDbType.Bit);
                        parameters[6].Value = chkAccessLevelCanDelete.Checked;
                        parameters[7] = new SqlParameter("@CanUpdateEnabled", SqlDbType.Bit);
                        parameters[7].Value = chkAccessLevelCanUpdate.Checked;
                        parameters[8] = new SqlParameter("@CanReportEnabled", SqlDbType.Bit);
                        parameters[8].Value = chkAccessLevelCanReport.Checked;
                        parameters[9] = new SqlParameter("@CanPrintEnabled", SqlDbType.Bit);
                        parameters[9].Value = chkAccessLevelCanPrint.Checked;
                        parameters[10] = new SqlParameter("@CanOpenEnabled", SqlDbType.Bit);
                        parameters[10].Value = chkAccessLevelCanOpen.Checked;
                        parameters[11] = new SqlParameter("@CanSaveEnabled", SqlDbType.Bit);
                        parameters[11].Value = chkAccessLevelCanSave.Checked;
                        parameters[12] = new SqlParameter("@CanNewEnabled", SqlDbType.Bit);
                        parameters[12].Value = chkAccessLevelCanNew.Checked;
                        parameters[13] = new SqlParameter("@CanImportEnabled", SqlDbType.Bit);
                        parameters[13].Value = chkAccessLevelCanImport.Checked;
                        parameters[14] = new SqlParameter("@CanExportEnabled", SqlDbType.Bit);
                        parameters[14].Value = chkAccessLevelCanExport.Checked;
                        parameters[15] = new SqlParameter("@CanExitEnabled", SqlDbType.Bit);
                        parameters[15].Value = chkAccessLevelCanExit.Checked;
                        parameters[16] = new SqlParameter("@CanExecuteEnabled", SqlDbType.Bit);
                        parameters[16].Value = chkAccessLevelCanExecute.Checked;
                        parameters[17] = new SqlParameter("@IsParent", SqlDbType.Bit);
                        parameters[17].Value = chkIsParent.Checked;
                        // The parent code is found by the combo's text among this product's parent
                        // names. The root entry normally matches none of them and leaves 0, which
                        // marks a root item.
                        nParentIdentityCode = 0;
                        foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_ParentsName"].Rows)
                        {
                            if (nSoftwareCode == (Int16)row["SoftwareCode"] && row["IdentityName"].ToString().ToLower().Trim().Equals(cmbParentName.SelectedItem.ToString().ToLower().Trim()))
                            {
                                nParentIdentityCode = (Int32)row["IdentityCode"];
                                break;
                            }
                        }
                        parameters[18] = new SqlParameter("@ParentIdentityCode", SqlDbType.Int);
                        parameters[18].Value = nParentIdentityCode;

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_insertIdentityData;2", parameters);
                        Application.DoEvents();
                        AfterDatabaseChangesUpdate();
                    }
                    break;
                case Task.IdentityEditItem:
                    // As in the access-level edit, the code is parsed and offset on each pass
                    // inside the try, and the item's own old code and name are excluded from the
                    // duplicate checks.
                    foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_Management"].Rows)
                    {
                        Application.DoEvents();
                        try
                        {
                            nNewCode = int.Parse(mtxIdentityCode.Text.Trim());

                            // Cross identity sequential code for different identity file code; a
                            // code past Int32 is refused as invalid.
                            nNewCode = checked(nNewCode + (nSoftwareCode * 100000000));

                            if ((Int32)row["IdentityCode"] == nNewCode && (Int32)row["IdentityCode"] != nEditModeIdentityCode)
                            {
                                MessageBox.Show(rm.GetObject("message_exist_identity_code").ToString(), rm.GetObject("message_edit_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                        catch
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_identity_code").ToString(), rm.GetObject("message_edit_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                        if (row["IdentityName"].ToString().ToLower().Trim().Equals(txtIdentityName.Text.ToLower().Trim()) && !row["IdentityName"].ToString().ToLower().Trim().Equals(sEditModeIdentityName.ToLower()))
                        {
                            MessageBox.Show(rm.GetObject("message_invalid_identity_name").ToString(), rm.GetObject("message_edit_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                            bValidSave = false;
                            break;
                        }
                    }
                    if (bValidSave)
                    {
                        // The code may not change while an access level still refers to the old
                        // code; the other fields may.
                        foreach (DataRow row in dsAccessLevel.Tables["AccessLevelTable_Management"].Rows)
                        {
                            if ((Int32)row["IdentityCode"] == nEditModeIdentityCode && (Int32)row["IdentityCode"] != nNewCode)
                            {
                                MessageBox.Show(rm.GetObject("message_identity_code_assigned_to_access_level").ToString(), rm.GetObject("message_edit_identity").ToString(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                bValidSave = false;
                                break;
                            }
                        }
                    }

                    if (bValidSave)
                    {
                        // The update procedure receives the old code and old name together with
                        // the new values.
                        SqlParameter[] parameters = new SqlParameter[21];
                        parameters[0] = new SqlParameter("@SoftwareCode", SqlDbType.SmallInt);
                        parameters[0].Value = nSoftwareCode;
                        parameters[1] = new SqlParameter("@IdentityCodeOld", SqlDbType.Int);
                        parameters[1].Value = nEditModeIdentityCode;
                        parameters[2] = new SqlParameter("@IdentityNameOld", SqlDbType.NChar, 50);
                        parameters[2].Value = sEditModeIdentityName;
                        parameters[3] = new SqlParameter("@IdentityCode", SqlDbType.Int);
                        parameters[3].Value = nNewCode;
                        parameters[4] = new SqlParameter("@IdentityName", SqlDbType.NChar, 50);
                        parameters[4].Value = txtIdentityName.Text.Trim();
                        parameters[5] = new SqlParameter("@IdentityDescription", SqlDbType.NChar, 50);
                        parameters[5].Value = txtIdentityDescription.Text.Trim();
                        parameters[6] = new SqlParameter("@CanSelectEnabled", SqlDbType.Bit);
                        parameters[6].Value = chkAccessLevelCanSelect.Checked;
                        parameters[7] = new SqlParameter("@CanInsertEnabled", SqlDbType.Bit);
                        parameters[7].Value = chkAccessLevelCanInsert.Checked;
                        parameters[8] = new SqlParameter("@CanDeleteEnabled", SqlDbType.Bit);
                        parameters[8].Value = chkAccessLevelCanDelete.Checked;
                        parameters[9] = new SqlParameter("@CanUpdateEnabled", SqlDbType.Bit);
                        parameters[9].Value = chkAccessLevelCanUpdate.Checked;
                        parameters[10] = new SqlParameter("@CanReportEnabled", SqlDbType.Bit);
                        parameters[10].Value = chkAccessLevelCanReport.Checked;
                        parameters[11] = new SqlParameter("@CanPrintEnabled", SqlDbType.Bit);
                        parameters[11].Value = chkAccessLevelCanPrint.Checked;
                        parameters[12] = new SqlParameter("@CanOpenEnabled", SqlDbType.Bit);
                        parameters[12].Value = chkAccessLevelCanOpen.Checked;
                        parameters[13] = new SqlParameter("@CanSaveEnabled", SqlDbType.Bit);
                        parameters[13].Value = chkAccessLevelCanSave.Checked;
                        parameters[14] = new SqlParameter("@CanNewEnabled", SqlDbType.Bit);
                        parameters[14].Value = chkAccessLevelCanNew.Checked;
                        parameters[15] = new SqlParameter("@CanImportEnabled", SqlDbType.Bit);
                        parameters[15].Value = chkAccessLevelCanImport.Checked;
                        parameters[16] = new SqlParameter("@CanExportEnabled", SqlDbType.Bit);
                        parameters[16].Value = chkAccessLevelCanExport.Checked;
                        parameters[17] = new SqlParameter("@CanExitEnabled", SqlDbType.Bit);
                        parameters[17].Value = chkAccessLevelCanExit.Checked;
                        parameters[18] = new SqlParameter("@CanExecuteEnabled", SqlDbType.Bit);
                        parameters[18].Value = chkAccessLevelCanExecute.Checked;
                        parameters[19] = new SqlParameter("@IsParent", SqlDbType.Bit);
                        parameters[19].Value = chkIsParent.Checked;
                        nParentIdentityCode = 0;
                        foreach (DataRow row in dsAccessLevel.Tables["IdentityTable_ParentsName"].Rows)
                        {
                            if (nSoftwareCode == (Int16)row["SoftwareCode"] && row["IdentityName"].ToString().ToLower().Trim().Equals(cmbParentName.SelectedItem.ToString().ToLower().Trim()))
                            {
                                nParentIdentityCode = (Int32)row["IdentityCode"];
                                break;
                            }
                        }
                        parameters[20] = new SqlParameter("@ParentIdentityCode", SqlDbType.Int);
                        parameters[20].Value = nParentIdentityCode;

                        Application.DoEvents();
                        SqlHelper.ExecuteNonQuery(sConnectionString, CommandType.StoredProcedure, "sp_updateIdentityData;2", parameters);
                        Application.DoEvents();
                        AfterDatabaseChangesUpdate();
                    }
                    break;
            }

            // On success the reload already ran inside the case; this only restores the idle
            // layout.
            if (bValidSave)
            {
                EnableControls(Task.Disable);
                _CurrentState = Task.Disable;
            }
        }

        private void chkIsParent_CheckedChanged(Object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Applies the layout for a task. Each edit task opens its panel's field group, shows Save
        /// and Cancel, and turns off its own action buttons and grid. It also disables the other
        /// two panels' button bars, so no second operation can start on the shared _CurrentState.
        /// The default, used for Disable, closes all field groups and enables all button bars but
        /// leaves individual buttons and grids as they are; the Check methods restore those.
        /// </summary>
        private void EnableControls(Task enTask)
        {
            switch (enTask)
            {
                case Task.UsersAddUser:
                    grpUsersFields.Enabled = true;
                    // Other panels' grids and trees stay usable for browsing; only their button
                    // bars are locked.
                    flpAccessLevelsButtons.Enabled = false;
                    flpIdentitiesButtons.Enabled = false;

                    txtUsersUserName.Enabled = true;
                    txtUsersPassword.Enabled = true;
                    txtUsersConfirmPassword.Enabled = true;
                    chkUsersIPProtected.Enabled = true;
                    mtxUsersIPAddress.Enabled = true;

                    btnUsersCancel.Visible = true;
                    btnUsersSave.Visible = true;

                    btnUsersAdd.Enabled = false;
                    btnUsersEdit.Enabled = false;
                    btnUsersDelete.Enabled = false;
                    btnUsersSetPassword.Enabled = false;
                    grdUsersUsers.Enabled = false;
                    grdUsersAccessLevel.Enabled = true;
                    grdUsersAccessLevel.ReadOnly = false;
                    // Only the Selected column can be edited, so the grant grid becomes a list of
                    // checkboxes.
                    grdUsersAccessLevel.Columns["AccessLevelName"].ReadOnly = true;

                    break;
                case Task.UsersEditUser:
                    grpUsersFields.Enabled = true;
                    flpAccessLevelsButtons.Enabled = false;
                    flpIdentitiesButtons.Enabled = false;

                    txtUsersUserName.Enabled = true;
                    // Password boxes stay closed while a user is edited; Save reuses the stored
                    // password.
                    txtUsersPassword.Enabled = false;
                    txtUsersConfirmPassword.Enabled = false;
                    chkUsersIPProtected.Enabled = true;
                    mtxUsersIPAddress.Enabled = true;

                    btnUsersCancel.Visible = true;
                    btnUsersSave.Visible = true;

                    btnUsersAdd.Enabled = false;
                    btnUsersEdit.Enabled = false;
                    btnUsersDelete.Enabled = false;
                    btnUsersSetPassword.Enabled = false;
                    grdUsersUsers.Enabled = false;
                    grdUsersAccessLevel.Enabled = true;
                    grdUsersAccessLevel.ReadOnly = false;
                    grdUsersAccessLevel.Columns["AccessLevelName"].ReadOnly = true;

                    break;
                case Task.UsersSetPassword:
                    grpUsersFields.Enabled = true;
                    flpAccessLevelsButtons.Enabled = false;
                    flpIdentitiesButtons.Enabled = false;

                    txtUsersUserName.Enabled = false;
                    txtUsersPassword.Enabled = true;
                    txtUsersConfirmPassword.Enabled = true;
                    chkUsersIPProtected.Enabled = false;
                    mtxUsersIPAddress.Enabled = false;

                    btnUsersCancel.Visible = true;
                    btnUsersSave.Visible = true;

                    btnUsersAdd.Enabled = false;
                    btnUsersEdit.Enabled = false;
                    btnUsersDelete.Enabled = false;
                    btnUsersSetPassword.Enabled = false;
                    grdUsersUsers.Enabled = false;
                    // The grant grid is closed for Set Password, so grants cannot change on this
                    // path.
                    grdUsersAccessLevel.Enabled = false;
                    break;
                case Task.AccessLevelAddAccess:
                    grpAccessLevelsFields.Enabled = true;
                    flpUsersButtons.Enabled = false;
                    flpIdentitiesButtons.Enabled = false;

                    txtAccessLevelName.Enabled = true;
                    txtAccessLevelDescription.Enabled = true;
                    mtxAccessLevelCode.Enabled = true;

                    btnAccessLevelCancel.Visible = true;
                    btnAccessLevelSave.Visible = true;

                    btnAccessLevelAdd.Enabled = false;
                    btnAccessLevelEdit.Enabled = false;
                    btnAccessLevelDelete.Enabled = false;
                    grdAccessLevelAccessLevels.Enabled = false;
                    // The tree stays enabled so rights can be toggled; its handlers check
                    // _CurrentState as well.
                    treAccessLevelIdentityItems.Enabled = true;

                    break;
                case Task.AccessLevelEditAccess:
                    grpAccessLevelsFields.Enabled = true;
                    flpUsersButtons.Enabled = false;
                    flpIdentitiesButtons.Enabled = false;

                    txtAccessLevelName.Enabled = true;
                    txtAccessLevelDescription.Enabled = true;
                    mtxAccessLevelCode.Enabled = true;

                    btnAccessLevelCancel.Visible = true;
                    btnAccessLevelSave.Visible = true;

                    btnAccessLevelAdd.Enabled = false;
                    btnAccessLevelEdit.Enabled = false;
                    btnAccessLevelDelete.Enabled = false;
                    grdAccessLevelAccessLevels.Enabled = false;
                    treAccessLevelIdentityItems.Enabled = true;
                    break;
                case Task.IdentityAddItem:
                    // Enabling the group also reaches the offered-right checkboxes, IsParent and
                    // the parent combo, all children of grpIdentitiesFields.
                    grpIdentitiesFields.Enabled = true;
                    flpAccessLevelsButtons.Enabled = false;
                    flpUsersButtons.Enabled = false;

                    txtIdentityName.Enabled = true;
                    txtIdentityDescription.Enabled = true;
                    mtxIdentityCode.Enabled = true;

                    btnIdentityCancel.Visible = true;
                    btnIdentitySave.Visible = true;

                    btnIdentityAdd.Enabled = false;
                    btnIdentityEdit.Enabled = false;
                    btnIdentityDelete.Enabled = false;
                    grdIdentityItems.Enabled = false;

                    break;
                case Task.IdentityEditItem:
                    grpIdentitiesFields.Enabled = true;
                    flpAccessLevelsButtons.Enabled = false;
                    flpUsersButtons.Enabled = false;

                    txtIdentityName.Enabled = true;
                    txtIdentityDescription.Enabled = true;
                    mtxIdentityCode.Enabled = true;

                    btnIdentityCancel.Visible = true;
                    btnIdentitySave.Visible = true;

                    btnIdentityAdd.Enabled = false;
                    btnIdentityEdit.Enabled = false;
                    btnIdentityDelete.Enabled = false;
                    grdIdentityItems.Enabled = false;

                    break;
                default:
                    // A disabled group box disables the controls inside it, which is what closes
                    // the identity checkboxes and the parent combo in idle; the named text boxes
                    // are also turned off one by one.
                    grpUsersFields.Enabled = false;
                    flpUsersButtons.Enabled = true;

                    txtUsersUserName.Enabled = false;
                    txtUsersPassword.Enabled = false;
                    txtUsersConfirmPassword.Enabled = false;
                    chkUsersIPProtected.Enabled = false;
                    mtxUsersIPAddress.Enabled = false;

                    grpAccessLevelsFields.Enabled = false;
                    flpAccessLevelsButtons.Enabled = true;

                    txtAccessLevelName.Enabled = false;
                    txtAccessLevelDescription.Enabled = false;
                    mtxAccessLevelCode.Enabled = false;

                    grpIdentitiesFields.Enabled = false;
                    flpIdentitiesButtons.Enabled = true;

                    txtIdentityName.Enabled = false;
                    txtIdentityDescription.Enabled = false;
                    mtxIdentityCode.Enabled = false;

                    break;
            }
        }
    }
}
