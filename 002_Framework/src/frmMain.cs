// PLACEHOLDER: to be replaced by the real frmMain
namespace Framework
{
    public class frmMain : System.Windows.Forms.Form { }
}
