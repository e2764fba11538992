/*
 * Describes the product for the license manager base class. The default constructor fills fixed
 * identity strings and then tries to load the display text, icon and image from the embedded
 * resource set. The serialization constructor and GetObjectData read and write the same thirteen
 * named values, so an instance can round-trip through a formatter. The key names must match on
 * both sides.
 */
namespace AccessLevelManagement
{
    using System;
    using System.Windows.Forms;
    using System.Drawing;
    using System.Reflection;
    using System.Data;
    using System.Resources;
    using System.Runtime.Serialization;

    using LicenseManager;

    /// <summary>
    /// Because the class is Serializable and implements ISerializable, a formatter rebuilds it
    /// through the (SerializationInfo, StreamingContext) constructor instead of copying fields.
    /// </summary>
    [Serializable]
    public class CProductProperty : LicenseManager.CProductProperties, ISerializable
    {
        public CProductProperty()
        {
            Product = "AccessLevelManagement";
            ProductID = "AccessLevelManagementFullVersion";
            Title = "Access Level Management Software";
            Version = "2.3.0.0";
            FileVersion = "2.3.0.0";
            // This stores the display name of the culture the application is running under when
            // the object is built, not a fixed value.
            Culture = Application.CurrentCulture.DisplayName;
            Company = "Minolin Talbetec Company";
            Copyright = "Copyright © Minolin Talbetec Company 1994-2012";
            ProductDependency = "";

            // The base name must match the embedded resource name. With IgnoreCase off, keys such
            // as "frmMain_Icon" must match in exact case.
            ResourceManager LanguageData = new ResourceManager("AccessLevelManagement.Properties.AccessLevelManagement", System.Reflection.Assembly.GetExecutingAssembly());
            LanguageData.IgnoreCase = false;

            // Each lookup has its own try, so a missing key or a failed cast leaves only that
            // property unset while the others still load. Text and ToolTip both come from the
            // "frmMain" entry.
            try { Text = LanguageData.GetObject("frmMain").ToString(); }
            catch { }

            try { ToolTip = LanguageData.GetObject("frmMain").ToString(); }
            catch { }

            try { ProductIcon = (Icon)LanguageData.GetObject("frmMain_Icon"); }
            catch { }

            try { ProductImage = (Image)LanguageData.GetObject("frmMain_Image"); }
            catch { }
        }

        //This will deserialize the object form a stream
        public CProductProperty(SerializationInfo info, StreamingContext context)
        {
            Product = info.GetString("Product");
            ProductID = info.GetString("ProductID");
            Title = info.GetString("Title");
            Version = info.GetString("Version");
            FileVersion = info.GetString("FileVersion");
            Culture = info.GetString("Culture");
            Company = info.GetString("Company");
            Copyright = info.GetString("Copyright");
            ProductDependency = info.GetString("ProductDependency");

            Text = info.GetString("Text");
            ToolTip = info.GetString("ToolTip");

            // Strings use GetString, while the icon and image are read as objects of their stated
            // types.
            ProductIcon = (System.Drawing.Icon)info.GetValue("ProductIcon", typeof(System.Drawing.Icon));
            ProductImage = (System.Drawing.Image)info.GetValue("ProductImage", typeof(System.Drawing.Image));
        }

        /// <summary>
        /// These names must match the ones read in the serialization constructor. If a name is
        /// renamed on only one side, deserializing throws a SerializationException.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Product", Product);
            info.AddValue("ProductID", ProductID);
            info.AddValue("Title", Title);
            info.AddValue("Version", Version);
            info.AddValue("FileVersion", FileVersion);
            info.AddValue("Culture", Culture);
            info.AddValue("Company", Company);
            info.AddValue("Copyright", Copyright);
            info.AddValue("ProductDependency", ProductDependency);

            info.AddValue("Text", Text);
            info.AddValue("ToolTip", ToolTip);

            info.AddValue("ProductIcon", ProductIcon);
            info.AddValue("ProductImage", ProductImage);
        }
    }
}
