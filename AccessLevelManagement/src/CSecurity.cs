/*
 * Drives a login panel: it attaches to the user name, password, login and cancel controls inside a
 * group box and checks the entered credentials against a SQL Server security database through
 * stored procedures. The host sets ConnectionString, may call CheckSecurityDatabaseExist to switch
 * the catalog and probe the connection, and subscribes to SecurityCallback. A successful login
 * resolves the product's software code, verifies the user and any IP binding, then loads access
 * levels and identity data into one DataSet handed to the subscriber. Cancelling, a missing
 * product or an unexpected error raise the callback with Cancel set, while a wrong password or
 * address only shows a message.
 */
namespace AccessLevelManagement
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using System.Reflection;
    using System.Data;
    using System.Net;

    using System.Data.SqlClient;
    using System.Resources;

    using LicenseManager;

    using DatabaseManager;
    using General;

    internal class CSecurity
    {
        /// <summary>
        /// Product name matched against the trimmed SoftwareName column to find the software code.
        /// </summary>
        private string sProduct;
        /// <summary>
        /// Starts as the value given through ConnectionString; CheckSecurityDatabaseExist may
        /// rewrite its catalog, and every stored-procedure call in btnLogin_Click uses it.
        /// </summary>
        private string sConnectionString;
        /// <summary>
        /// Group box holding the login controls; its Text also serves as the caption of every
        /// message box.
        /// </summary>
        private GroupBox grpGroup;
        private TextBox txtUserName;
        private TextBox txtPassword;
        private Button btnLogin;
        private Button btnCancel;

        /// <summary>
        /// Write-only; it must be set before CheckSecurityDatabaseExist or a login attempt, since
        /// both read sConnectionString.
        /// </summary>
        public string ConnectionString
        {
            set
            {
                sConnectionString = value;
            }
        }

        public delegate void DSecurityEventDelegate(object sender, CSecurityEventArgs e);
        /// <summary>
        /// Raised with Cancel true when the user cancels or a check fails, or with Cancel false and
        /// the loaded data on success.
        /// </summary>
        public event DSecurityEventDelegate SecurityCallback;
        
        /// <summary>
        /// Expects the group box to contain controls named txtUserName, txtPassword, btnLogin and
        /// btnCancel; each is looked up through CGeneral.FindControl and cast, so a control of
        /// another type makes the cast throw.
        /// </summary>
        public CSecurity(string sProductName, GroupBox grpGroupRef)
        {
            Application.DoEvents();
            sProduct = sProductName;
            grpGroup = grpGroupRef;

            txtUserName = (TextBox)CGeneral.FindControl(grpGroup, "txtUserName");
            txtUserName.KeyPress += new KeyPressEventHandler(txtUserName_KeyPress);
            txtPassword = (TextBox)CGeneral.FindControl(grpGroup, "txtPassword");
            txtPassword.KeyPress += new KeyPressEventHandler(txtPassword_KeyPress);
            btnLogin = (Button)CGeneral.FindControl(grpGroup, "btnLogin");
            btnLogin.Click += new EventHandler(btnLogin_Click);
            btnCancel = (Button)CGeneral.FindControl(grpGroup, "btnCancel");
            btnCancel.Click += new EventHandler(btnCancel_Click);

            txtUserName.Focus();
        }

        private void txtUserName_KeyPress(object sender, KeyPressEventArgs e)
        {
            // A carriage return is what the Enter key produces, so pressing Enter in either box
            // submits the login.
            if (e.KeyChar == '\r') { btnLogin_Click(sender, e); }
        }

        private void txtPassword_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == '\r') { btnLogin_Click(sender, e); }
        }

        /// <summary>
        /// Carries the result to SecurityCallback subscribers; SecurityData is left null whenever
        /// Cancel is true.
        /// </summary>
        public class CSecurityEventArgs
        {
            #region CSecurityEventArgs Property & Constructors
            
            private bool bCancel = false;
            public bool Cancel
            {
                get { return bCancel; }
                set { bCancel = value; }
            }

            private DataSet dsSecurityData;
            public DataSet SecurityData
            {
                get
                {
                    return dsSecurityData;
                }
                set
                {
                    dsSecurityData = value;
                }
            }   


            public CSecurityEventArgs()
            {
                bCancel = false;
            }

            #endregion CSecurityEventArgs Property & Constructors
        }

        #region btnCancel_Click & btnLogin_Click Events

        /// <summary>
        /// Reports cancellation without touching the database.
        /// </summary>
        public void btnCancel_Click(object sender, EventArgs e)
        {
            CSecurityEventArgs eventArgs = new CSecurityEventArgs();
            eventArgs.Cancel = true;
            SecurityCallback(this, eventArgs);
        }

        public void btnLogin_Click(object sender, EventArgs e)
        {
            bool bSuccess = true;
            // Localized message texts come from the embedded resource; with IgnoreCase off, the
            // keys used below must match exactly.
            ResourceManager LanguageData = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", System.Reflection.Assembly.GetExecutingAssembly());
            LanguageData.IgnoreCase = false;

            try
            {
                DataSet dsSecurityData = new DataSet();
                // First step: load every software type and find the row for this product.
                SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSoftwareTypeData;1", dsSecurityData, new String[] { "SoftwareTypeTable" });

                short nSoftwareCode = -1;

                foreach (DataRow drSoftwareType in dsSecurityData.Tables["SoftwareTypeTable"].Rows)
                {
                    Application.DoEvents();

                    // The trimmed database name is compared case-sensitively with the untrimmed
                    // product name, so a stored "  Tool " matches "Tool" but "tool" does not.
                    if (drSoftwareType["SoftwareName"].ToString().Trim().Equals(sProduct))
                    {
                        // The cast unboxes the value, so it succeeds only if the column holds
                        // Int16; any other type throws into the catch below.
                        nSoftwareCode = (short)drSoftwareType["SoftwareCode"];
                        break;
                    }
                }

                // Each lookup table is removed after use so the DataSet handed to the subscriber
                // carries only the tables added later.
                dsSecurityData.Tables.Remove("SoftwareTypeTable");

                // The value -1 stays when no row matched, and codes of zero or below are rejected
                // too. This is the only early return that sets bSuccess to false, so only it
                // triggers the Cancel callback in finally.
                if (nSoftwareCode <= 0)
                {
                    bSuccess = false;
                    MessageBox.Show(LanguageData.GetObject("message_product_id_not_found").ToString().Trim(), grpGroup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Second step: fetch the user with the entered name and password for this software
                // code; both inputs are trimmed before being sent.
                SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSecurityData;3", dsSecurityData, new String[] { "SecurityDataTable" },
                    new SqlParameter("@SoftwareCode", nSoftwareCode), new SqlParameter("@UserName", txtUserName.Text.Trim()), new SqlParameter("@Password", txtPassword.Text.Trim()));
                bool bUserFound = false;
                bool bIPProtected = false;
                string sIP = "";

                foreach (DataRow drUser in dsSecurityData.Tables["SecurityDataTable"].Rows)
                {
                    Application.DoEvents();

                    // The database returns the user only where the password is its own.
                    if (drUser["UserName"].ToString().Trim().Equals(txtUserName.Text.Trim()))
                    {
                        bUserFound = true;
                        bIPProtected = (bool)drUser["IPProtected"];
                        sIP = drUser["IP"].ToString().Trim();
                        break;
                    }
                }

                dsSecurityData.Tables.Remove("SecurityDataTable");

                // bSuccess remains true here, so finally raises no callback and the form stays
                // open for another attempt.
                if (!bUserFound)
                {
                    MessageBox.Show(LanguageData.GetObject("message_invalid_user_name_or_password").ToString().Trim(), grpGroup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                bool bIPAccessPermission = true;

                // When the user is bound to an address, the stored IP must equal one of this
                // machine's own addresses from a DNS lookup of its host name.
                if (bIPProtected)
                {
                    bIPAccessPermission = false;
                    IPAddress[] arIPAddresses = Dns.GetHostAddresses(Dns.GetHostName());

                    foreach (IPAddress oIPAddress in arIPAddresses)
                    {
                        Application.DoEvents();

                        try
                        {
                            if (System.Net.IPAddress.Parse(sIP).Equals(oIPAddress))
                            {
                                bIPAccessPermission = true;
                                break;
                            }
                        }
                        catch
                        { }
                    }
                }

                // As with an unknown user, a denied address returns without raising the callback.
                if (!bIPAccessPermission)
                {
                    MessageBox.Show(LanguageData.GetObject("message_invalid_ip_address_permission").ToString().Trim(), grpGroup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // Third step: the same procedure runs again with the same parameters, this time
                // read as the user's access level rows.
                SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectSecurityData;3", dsSecurityData, new String[] { "SecurityAccessLevelTable" },
                    new SqlParameter("@SoftwareCode", nSoftwareCode), new SqlParameter("@UserName", txtUserName.Text.Trim()), new SqlParameter("@Password", txtPassword.Text.Trim()));

                foreach (DataRow drAccessLevel in dsSecurityData.Tables["SecurityAccessLevelTable"].Rows)
                {
                    Application.DoEvents();
                    // For each AccessLevelCode its definition is fetched into the table named
                    // AccessLevelTable; the cast requires that column to hold Int32.
                    SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectAccessLevelData;1", dsSecurityData, new String[] { "AccessLevelTable" }, 
                        new SqlParameter("@SoftwareCode", nSoftwareCode), new SqlParameter("@AccessLevelCode", (int)drAccessLevel["AccessLevelCode"]));
                }

                dsSecurityData.Tables.Remove("SecurityAccessLevelTable");

                // Identity data depends only on the software code, not on the user.
                SqlHelper.FillDataset(sConnectionString, CommandType.StoredProcedure, "sp_selectIdentityData;1", dsSecurityData, new String[] { "IdentityTable" }, new SqlParameter("@SoftwareCode", nSoftwareCode));

                // A one-row table records the resolved software code, product name and trimmed
                // user name for the subscriber.
                DataTable dtProduct = new DataTable("ProductDataTable");

                DataColumn dcSoftwareCode = new DataColumn("SoftwareCode", typeof(System.Int16));
                dtProduct.Columns.Add(dcSoftwareCode);

                DataColumn dcProduct = new DataColumn("Product", typeof(System.String));
                dtProduct.Columns.Add(dcProduct);

                DataColumn dcUserName = new DataColumn("UserName", typeof(System.String));
                dtProduct.Columns.Add(dcUserName);

                DataRow drSoftware = dtProduct.NewRow();
                drSoftware["SoftwareCode"] = nSoftwareCode;
                drSoftware["Product"] = sProduct;
                drSoftware["UserName"] = txtUserName.Text.Trim();
                dtProduct.Rows.Add(drSoftware);

                dsSecurityData.Tables.Add(dtProduct);

                CSecurityEventArgs eventArgs = new CSecurityEventArgs();
                eventArgs.Cancel = false;
                eventArgs.SecurityData = dsSecurityData;

                // The success callback runs inside the try, so an exception thrown by a subscriber
                // is also caught, reported as a database error and followed by a Cancel callback
                // from finally.
                SecurityCallback(this, eventArgs);

            }

            catch
            {
                bSuccess = false;

                MessageBox.Show(LanguageData.GetObject("message_unexpected_error_during_access_to_security_database").ToString().Trim(),
                    grpGroup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            finally
            {
                // Runs after every path, including the early returns; only a missing product or a
                // caught exception arrives here with bSuccess false.
                if (!bSuccess)
                {
                    CSecurityEventArgs eventArgs = new CSecurityEventArgs();
                    eventArgs.Cancel = true;
                    SecurityCallback(this, eventArgs);
                }
            }
        }

        /// <summary>
        /// Meant to be called before any login: it points the connection at the security database
        /// and checks that it can be opened.
        /// </summary>
        public void CheckSecurityDatabaseExist()
        {
            bool bSuccess = true;
            ResourceManager LanguageData = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", System.Reflection.Assembly.GetExecutingAssembly());
            LanguageData.IgnoreCase = false;

            try
            {
                SqlConnectionStringBuilder oConnectionStringBuilder = new SqlConnectionStringBuilder(sConnectionString);
                // Every case-sensitive occurrence of master in the catalog name becomes
                // dbSecurityData, so a catalog of master turns into dbSecurityData, while a
                // catalog without that text is kept unchanged.
                oConnectionStringBuilder.InitialCatalog = oConnectionStringBuilder.InitialCatalog.Replace("master", "dbSecurityData");
                // The rewritten string is stored back, so later logins use the security catalog
                // even though the connection below is only a probe.
                sConnectionString = oConnectionStringBuilder.ConnectionString;
                SqlConnection oConnection = new SqlConnection(sConnectionString);
                // Opening and closing at once only checks that the server and catalog are
                // reachable with these credentials.
                oConnection.Open();
                oConnection.Close();
                txtUserName.Focus();
            }
            catch
            {
                bSuccess = false;
                MessageBox.Show(LanguageData.GetObject("message_can_not_find_security_database").ToString().Trim(), grpGroup.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                // On failure the host gets a Cancel callback after the message, the same signal as
                // pressing Cancel.
                if (!bSuccess)
                {
                    CSecurityEventArgs ea = new CSecurityEventArgs();
                    ea.Cancel = true;
                    SecurityCallback(this, ea);
                }
            }
        }
        #endregion btnCancel_Click & btnLogin_Click Events
    }
}
