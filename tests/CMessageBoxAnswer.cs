using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace Security.Tests
{
    /// <summary>
    /// Answers the message boxes that the Windows Forms tests raise.
    /// </summary>
    internal static class CMessageBoxAnswer
    {
        /// <summary>
        /// Runs the action and answers every message box it shows with enAnswer. Returns the
        /// messages shown, each as "caption|text". Mono's message box is a form of its own, which
        /// a timer finds among the open forms.
        /// </summary>
        public static List<string> Answer(Action actAction, DialogResult enAnswer = DialogResult.OK)
        {
            List<string> lstMessages = new List<string>();
            Timer tmrAnswer = new Timer();
            tmrAnswer.Interval = 50;
            tmrAnswer.Tick += delegate
            {
                foreach (Form frmOpen in Application.OpenForms)
                {
                    FieldInfo fiText = frmOpen.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
                    if (fiText != null && frmOpen.Visible && !lstMessages.Contains(frmOpen.Text + "|" + fiText.GetValue(frmOpen) + "|" + frmOpen.GetHashCode()))
                    {
                        lstMessages.Add(frmOpen.Text + "|" + fiText.GetValue(frmOpen) + "|" + frmOpen.GetHashCode());
                        frmOpen.DialogResult = enAnswer;
                        break;
                    }
                }
            };
            tmrAnswer.Start();
            try
            {
                actAction();
                Application.DoEvents();
            }
            finally
            {
                tmrAnswer.Stop();
                tmrAnswer.Dispose();
            }
            return lstMessages.ConvertAll(s => s.Substring(0, s.LastIndexOf('|')));
        }
    }
}
