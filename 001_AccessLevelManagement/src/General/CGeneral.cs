// PLACEHOLDER: signatures only, to be replaced by the real CGeneral
namespace General
{
    using System.Data;
    using System.Windows.Forms;
    public class CGeneral
    {
        public enum IdentityItem { CanSelect, CanInsert, CanDelete, CanUpdate, CanReport, CanPrint, CanOpen, CanSave, CanNew, CanImport, CanExport, CanExit, CanExecute }
        public static Control FindControl(Control conSource, string sControlName) { throw new System.NotImplementedException(); }
        public static short GetSoftwareTypeCode(DataSet dsData) { throw new System.NotImplementedException(); }
        public static bool GetAccessLevelIdentity(DataSet dsData, string sIdentityName, IdentityItem enItem) { throw new System.NotImplementedException(); }
    }
}
