namespace General
{
    using System;
    using System.Data;
    using System.Windows.Forms;

    /// <summary>
    /// Helpers shared by the security classes: finding a control of a form by its name, and
    /// reading the product and the rights of the logged-in user from the DataSet that CSecurity
    /// fills at login.
    /// </summary>
    public class CGeneral
    {
        #region CGeneral Enums

        /// <summary>
        /// The rights an access level gives on an identity item. Each name is also the column of
        /// AccessLevelTable that holds the right, and with "Enabled" added the column of
        /// IdentityTable that tells whether the item offers it.
        /// </summary>
        public enum IdentityItem
        {
            CanSelect,
            CanInsert,
            CanDelete,
            CanUpdate
        }

        #endregion CGeneral Enums

        #region CGeneral Controls

        /// <summary>
        /// Returns the control named sControlName among the children of conSource at any depth,
        /// or null when there is none.
        /// </summary>
        public static Control FindControl(Control conSource, string sControlName)
        {
            foreach (Control conChild in conSource.Controls)
            {
                if (conChild.Name.Equals(sControlName))
                {
                    return conChild;
                }

                Control conFound = FindControl(conChild, sControlName);
                if (conFound != null)
                {
                    return conFound;
                }
            }

            return null;
        }

        #endregion CGeneral Controls

        #region CGeneral Security Data

        /// <summary>
        /// Returns the code of the logged-in product, from the ProductDataTable that CSecurity
        /// adds at login.
        /// </summary>
        public static short GetSoftwareTypeCode(DataSet dsData)
        {
            return (short)dsData.Tables["ProductDataTable"].Rows[0]["SoftwareCode"];
        }

        /// <summary>
        /// Tells whether the logged-in user may use the right enItem on the identity item named
        /// sIdentityName: the item must offer the right (IdentityTable, column enItem + "Enabled")
        /// and one of the user's access levels must grant it (AccessLevelTable, column enItem).
        /// </summary>
        public static bool GetAccessLevelIdentity(DataSet dsData, string sIdentityName, IdentityItem enItem)
        {
            string sRight = enItem.ToString();

            // A user without any access level row has no AccessLevelTable at all.
            if (!dsData.Tables.Contains("IdentityTable") || !dsData.Tables.Contains("AccessLevelTable"))
            {
                return false;
            }

            foreach (DataRow drIdentity in dsData.Tables["IdentityTable"].Rows)
            {
                if (!drIdentity["IdentityName"].ToString().Trim().Equals(sIdentityName) || !(bool)drIdentity[sRight + "Enabled"])
                {
                    continue;
                }

                foreach (DataRow drAccessLevel in dsData.Tables["AccessLevelTable"].Rows)
                {
                    if ((int)drAccessLevel["IdentityCode"] == (int)drIdentity["IdentityCode"] && (bool)drAccessLevel[sRight])
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion CGeneral Security Data
    }
}
