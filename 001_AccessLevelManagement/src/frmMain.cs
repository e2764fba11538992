// PLACEHOLDER: to be replaced by the real frmMain
namespace AccessLevelManagement
{
    public class frmMain : System.Windows.Forms.Form { }
}
