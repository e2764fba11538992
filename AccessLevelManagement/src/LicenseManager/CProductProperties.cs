/*
 * Holds what a product reports about itself (names, identifier, version, culture, owner,
 * dependency list, display text and pictures) as plain read-write properties, with no checks and
 * no other behavior.
 */
namespace LicenseManager
{
    using System;
    using System.Drawing;

    /// <summary>
    /// What a product tells about itself: its names, version, owner and the face it shows in the
    /// host. A product's own property class derives from this one and sets each value.
    /// </summary>
    public class CProductProperties
    {
        #region CProductProperties Properties

        /// <summary>
        /// Every string field starts as an empty string, so a value that was never set reads back
        /// as "" rather than null. The setters store whatever they are given, null included.
        /// </summary>
        private string sProduct = "";
        public string Product
        {
            get { return sProduct; }
            set { sProduct = value; }
        }

        private string sProductID = "";
        public string ProductID
        {
            get { return sProductID; }
            set { sProductID = value; }
        }

        private string sTitle = "";
        public string Title
        {
            get { return sTitle; }
            set { sTitle = value; }
        }

        /// <summary>
        /// Version and FileVersion are kept as free text and are never parsed or compared here.
        /// </summary>
        private string sVersion = "";
        public string Version
        {
            get { return sVersion; }
            set { sVersion = value; }
        }

        private string sFileVersion = "";
        public string FileVersion
        {
            get { return sFileVersion; }
            set { sFileVersion = value; }
        }

        private string sCulture = "";
        public string Culture
        {
            get { return sCulture; }
            set { sCulture = value; }
        }

        private string sCompany = "";
        public string Company
        {
            get { return sCompany; }
            set { sCompany = value; }
        }

        private string sCopyright = "";
        public string Copyright
        {
            get { return sCopyright; }
            set { sCopyright = value; }
        }

        // The names of the products this one depends on, separated by commas.
        private string sProductDependency = "";
        /// <summary>
        /// The list is kept as one raw string. Nothing here splits it, trims spaces or removes
        /// duplicates.
        /// </summary>
        public string ProductDependency
        {
            get { return sProductDependency; }
            set { sProductDependency = value; }
        }

        private string sText = "";
        public string Text
        {
            get { return sText; }
            set { sText = value; }
        }

        private string sToolTip = "";
        public string ToolTip
        {
            get { return sToolTip; }
            set { sToolTip = value; }
        }

        /// <summary>
        /// Unlike the strings, the icon has no default and stays null until it is assigned, so
        /// callers must check it before drawing.
        /// </summary>
        private Icon icoProductIcon;
        public Icon ProductIcon
        {
            get { return icoProductIcon; }
            set { icoProductIcon = value; }
        }

        /// <summary>
        /// The image also starts null. Nothing in this class disposes it or the icon, so that stays
        /// with whoever assigns them.
        /// </summary>
        private Image imgProductImage;
        public Image ProductImage
        {
            get { return imgProductImage; }
            set { imgProductImage = value; }
        }

        #endregion CProductProperties Properties
    }
}
