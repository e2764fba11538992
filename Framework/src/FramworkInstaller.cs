/*
 * Installs USB device drivers during Commit, and does so only when the install context has
 * parameters. It shows a topmost wait window, reads OSArchitecture from the Win32_OperatingSystem
 * WMI class to choose a 32-bit or x64 INF, and calls UpdateDriverForPlugAndPlayDevices from
 * Newdev.dll for fixed USB hardware IDs. Both INF paths are built by prefixing the "Program"
 * context parameter. Application.DoEvents is called between steps so the window can paint while
 * the calls block.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Management; 
using System;

namespace Framework
{
    [RunInstaller(true)]
    public class FramworkInstaller : Installer
    {
        private System.ComponentModel.IContainer components;

       /// <summary>
       /// Returns true when the driver was applied to matching present devices; callers here pass a
       /// zero window handle and zero install flags.
       /// </summary>
       [DllImport("Newdev.dll")]
      public static extern bool UpdateDriverForPlugAndPlayDevices(UInt32 hwndParent,  string HardwareId,string FullInfPath,UInt32 InstallFlags, bool  bRebootRequired);
    
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public FramworkInstaller()
            : base()
        {
            InitializeComponent();
        }

        public override void Install(System.Collections.IDictionary stateSaver)
        {
        }

        public override void Commit(System.Collections.IDictionary savedState)
        {

             // The "Program" parameter read below supplies the folder that each INF name is
             // appended to.
             if (Context.Parameters.Count > 0)
             {
                  Label vLabel = new Label();
                  Application.DoEvents();
                  vLabel.Location = new System.Drawing.Point(0, 0);
                  vLabel.Size = new System.Drawing.Size(300, 60);
                  vLabel.Text = "Setup is installing Hardware Lock Driver. Please wait ...";
                  vLabel.Dock = DockStyle.Fill;
                  vLabel.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

                  Application.DoEvents();
             
                  Form vformWait = new System.Windows.Forms.Form();
                  Application.DoEvents();


                  vformWait.Text = "Driver Installation";
                  vformWait.Size = new System.Drawing.Size(300, 60);

                  vformWait.ControlBox = false;
                  vformWait.FormBorderStyle = FormBorderStyle.FixedDialog;
                  vformWait.MaximizeBox = false;
                  vformWait.MinimizeBox = false;
                  vformWait.ShowInTaskbar = false;
                  vformWait.StartPosition = FormStartPosition.CenterScreen;
                  vformWait.TopMost = true;
                  Application.DoEvents();
             
                  vformWait.SuspendLayout();
                  vformWait.Controls.Add(vLabel);
                  vformWait.ResumeLayout(true);

                  Application.DoEvents();


                  vformWait.Show();
                  Application.DoEvents();

                  
                  // The leading backslash lets this be appended straight after the "Program"
                  // folder.
                  String sINFNAME = "\\Tiny.inf";
                  bool b64Bit = false;
                  ManagementClass mc = new ManagementClass("Win32_OperatingSystem");
                  Application.DoEvents();

                  // The break below leaves only the inner property loop, not the loop over
                  // operating system instances.
                  foreach (ManagementObject mo in mc.GetInstances())
                  {
                      Application.DoEvents();
                      foreach (PropertyData pd in mo.Properties)
                      {
                          if (pd.Name.Trim().Equals("OSArchitecture"))
                          {
                              if (pd.Value != null)
                              {

                                  Application.DoEvents();
                                  if (pd.Value.ToString().Trim().Equals("64-bit"))
                                  {
                                      // With "Program" set to "C:\Prog", the path becomes
                                      // "C:\Prog\x64\Tiny64.inf".
                                      sINFNAME = "\\x64\\Tiny64.inf";
                                      b64Bit = true;

                                      Application.DoEvents();
                                      break;
                                  }

                              }
                          }

                          Application.DoEvents();
                      }
                  }
             
                  sINFNAME=Context.Parameters["Program"].ToString().Trim() + sINFNAME;

                  Application.DoEvents();

                  try
                  {
                      // The second hardware ID is tried only when the first call fails, because &&
                      // short-circuits. The message appears only when both calls fail on 64-bit.
                      if ( !UpdateDriverForPlugAndPlayDevices(0, @"USB\VID_03EB&PID_0004", sINFNAME, 0, false)
                          &&
                            !UpdateDriverForPlugAndPlayDevices(0, @"USB\VID_03EB&PID_0003", sINFNAME, 0, false)
                         )
                         {
                          Application.DoEvents();
                          if (b64Bit)
                               {
                                   String sInfo = "To prevent 64-bit windows from requiring signed drivers:\n\n" +
                                               "\t1. customize the start menu and enable the run command, in the run command box, type cmd\n\n" +
                                               "\t2. enter the following in the command window that appears, to disable driver signature checks:\n\n" +
                                               "\t\tbcdedit /set nointegritychecks ON\n\n" +
                                               "\t3. reboot the computer\n\n" +
                                               "If it doesn't work try this:\n\n" +
                                               "\tbcdedit /set loadoptions DDISABLE_INTEGRITY_CHECKS";

                                   Application.DoEvents();

                                   MessageBox.Show(sInfo,"Installing Hardware Lock", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                               }
                         }
                   


                  }
                  catch (Exception e)
                  {
                    // An exception from the call is shown, and the second driver step below still
                    // runs.
                    MessageBox.Show(e.ToString(), "Installing Hardware Lock", MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
                  


                  // This INF is used whatever the architecture, for a third hardware ID.
                  String sINFNAME_NET = "\\NvLock.inf";
                  sINFNAME_NET = Context.Parameters["Program"].ToString().Trim() + sINFNAME_NET;
                  Application.DoEvents();

                  try
                  {
                      // A false result here shows nothing to the user.
                      if (!UpdateDriverForPlugAndPlayDevices(0, @"USB\VID_03EB&PID_8AC0", sINFNAME_NET, 0, false))
                      {
                          Application.DoEvents();
                      }
                  }
                  catch (Exception e)
                  {
                      MessageBox.Show(e.ToString(), "Installing Hardware Lock", MessageBoxButtons.OK, MessageBoxIcon.Error);
                  }
                  


                  // Closed only after both driver attempts have finished.
                  vformWait.Close();
                  Application.DoEvents();

             
             }

        }

        public override void Uninstall(System.Collections.IDictionary savedState)
        {
        }
    }
}
