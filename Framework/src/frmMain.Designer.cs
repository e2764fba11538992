namespace Framework
{
    using System.Windows.Forms;

    partial class frmMain
    {
        #region frmMain Controls

        private System.ComponentModel.IContainer components = null;

        // Shows each product's ToolTip over its navigator page.
        private ToolTip tipMain;

        #endregion frmMain Controls

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region frmMain Layout

        /// <summary>
        /// Only the form's own parts: CLayoutBuilder clears the form and lays out the menu,
        /// toolbar, status strip, navigator and workspace itself.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();

            this.tipMain = new ToolTip(this.components);

            this.SuspendLayout();

            //
            //  frmMain
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);

            this.AutoScaleMode = AutoScaleMode.Font;

            this.ClientSize = new System.Drawing.Size(705, 415);

            this.Name = "frmMain";

            this.StartPosition = FormStartPosition.CenterScreen;

            this.ResumeLayout(false);
        }

        #endregion frmMain Layout
    }
}
