/*
 * A TrackBar subclass takes its background from the themed tab page fill colour. It reads that
 * colour when the control is created. It reapplies the colour as fully opaque whenever visibility
 * changes or the window gets a composition or theme change message. A component container is made
 * in the constructor and disposed with the control.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace FireBird_Config_Tool
{
    public class TransparentTrackbar : TrackBar
    {
        #region private Constants

        private const int WM_DWMCOMPOSITIONCHANGED = 0x031A;
        private const int WM_THEMECHANGED = 0x031E;       
       
        #endregion

        #region Private Fields

        private IContainer components=null;	 
       
        #endregion

        #region Public Constructors
        public TransparentTrackbar()        
        {
            InitializeComponent();            
        }      
        #endregion

        #region Override protected methods
        protected override void OnVisibleChanged(System.EventArgs e)
        {
            Color col = this.BackColor;
            // The three-argument FromArgb gives alpha 255, so any transparency in BackColor is
            // dropped.
            BackColor = Color.FromArgb(col.R, col.G, col.B);            
            base.OnVisibleChanged(e);
        }      
        protected override void WndProc(ref Message m)
        {
            if ((m.Msg == WM_DWMCOMPOSITIONCHANGED) || (m.Msg == WM_THEMECHANGED))
            {
                // Reuses the visibility handler to reapply the opaque colour. The message still
                // reaches the base procedure afterwards.
                OnVisibleChanged(new System.EventArgs());
                
            }
            base.WndProc(ref m);
        }
        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }
        protected override void OnCreateControl()
        {
            // The colour is taken from the themed tab page fill, so the slider blends with tab
            // pages. Without visual styles the control keeps its default colour.
            if (VisualStyleRenderer.IsSupported && VisualStyleRenderer.IsElementDefined(VisualStyleElement.Tab.Pane.Normal))
            {
                VisualStyleRenderer vs = new VisualStyleRenderer(VisualStyleElement.Tab.Pane.Normal);
                this.BackColor = vs.GetColor(ColorProperty.FillColorHint);   
            }
            base.OnCreateControl();           
        }
        #endregion

        #region private Functions
        protected override void Dispose(bool disposing)
        {
            // The container is null only if construction failed before InitializeComponent.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }       
        #endregion                           
    }
}
