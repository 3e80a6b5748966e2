// The start: the host's part and no more. It opens a window holding the structures palette and the
// work planes palette on the stand-in's current drawing, as the host puts them into its main window.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.ProjectExplorer;

namespace ProjectExplorerExample
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			// An empty drawing: the structures palette gives it its first structure.
			DocumentManager.SetCurrentDocument(new Document());

			Window window = new Window { Title = "Project Explorer", Width = 640, Height = 480 };
			// The palettes post their messages to the window that holds them.
			IntPtr handle = new WindowInteropHelper(window).EnsureHandle();

			UniformGrid palettes = new UniformGrid { Rows = 1 };
			palettes.Children.Add(new StructuresControlContainer(handle, false, false));
			palettes.Children.Add(new WorkPlanesControlContainer(handle, false, false));
			window.Content = palettes;

			new Application().Run(window);
		}
	}
}
