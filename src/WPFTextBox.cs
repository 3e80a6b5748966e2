using System;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    public class WPFTextBox : TextBox
    {
        public WPFTextBox()
        {
            // The HwndSource exists only once the box is in a visual tree, so the hook is attached
            // on Loaded, and taken off again on Unloaded so that the window does not keep the box.
            Loaded += (sender, args) =>
            {
                source = System.Windows.PresentationSource.FromVisual(this) as HwndSource;
                if (source != null)
                {
                    source.AddHook(ChildHwndSourceHook);
                }
            };
            Unloaded += (sender, args) =>
            {
                if (source != null)
                {
                    source.RemoveHook(ChildHwndSourceHook);
                }
            };
        }

        HwndSource source;

        const uint DLGC_WANTARROWS = 0x0001;
        const uint DLGC_WANTTAB = 0x0002;
        const uint DLGC_WANTALLKEYS = 0x0004;
        const uint DLGC_HASSETSEL = 0x0008;
        const uint DLGC_WANTCHARS = 0x0080;
        const uint WM_GETDLGCODE = 0x0087;

        /// <summary>
        /// Answers WM_GETDLGCODE so the host window passes arrow and other keys to this box instead
        /// of using them for dialog navigation.
        /// </summary>
        IntPtr ChildHwndSourceHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_GETDLGCODE)
            {
                handled = true;
                return new IntPtr(DLGC_WANTARROWS | DLGC_WANTALLKEYS | DLGC_HASSETSEL);
            }

            return IntPtr.Zero;
        }
    }
}
