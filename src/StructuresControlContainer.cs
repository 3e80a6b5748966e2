/*
 * Hosts one structures view per current building structure manager and swaps the shown view as the
 * active manager changes. ActivateCurrentStructuresControl looks the view up in a map keyed by the
 * manager handle. When it is missing, the view is created inside a locked transaction scope. The
 * view is then published through Utils.CurrentStructuresControl, the previous content is
 * collapsed, and the new view is shown at the container's size. DeleteStructuresControl drops a
 * manager's view from the map, and SetWorkPlanesVisibility pushes the work-plane mode and size to
 * every stored view and to the shared fallback view.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;


using Autodesk.AdvanceSteel.DocumentManagement;

using Autodesk.AdvanceSteel.CADAccess;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
	public class StructuresControlContainer : UserControl
	{
		private IntPtr parentControlBarHandle;
		private bool single;
        private StructuresControl emptyStructureControl;

		/// <summary>
		/// Keyed by the native handle of a building structure manager; holds only views made for a
		/// model layout with a non-zero handle.
		/// </summary>
		private Dictionary<IntPtr, StructuresControl> buildingStructuresMap = new Dictionary<IntPtr, StructuresControl>();


		/// <summary>
		/// Builds and shows the view for the current manager at once, so the container has content
		/// from construction on.
		/// </summary>
		public StructuresControlContainer(IntPtr parentHandle, bool isSingle, bool collapsed)
		{
			parentControlBarHandle = parentHandle;
			single = isSingle;

			ActivateCurrentStructuresControl();
		}

		public StructuresControl GetCurrentStructuresControl()
		{
			StructuresControl currentStructuresControl = null;

			// A zero handle means there is no current manager and yields null, so the caller goes
			// on to create a view.
			IntPtr currentBuildingStructureManager = ProjectExplorerInquirer.GetCurrentBuildingStructureManager();
			if (!IntPtr.Zero.Equals(currentBuildingStructureManager))
			{
				buildingStructuresMap.TryGetValue(currentBuildingStructureManager, out currentStructuresControl);
			}

			return currentStructuresControl;
		}

		public StructuresControl CreateCurrentStructuresControl()
		{
			StructuresControl currentStructuresControl = null;
			try
			{
				// On an exception, control passes to ExceptionHandler.HandleSafeCode before
				// EndSafeCode runs, and the method returns whatever view was set so far, possibly
				// null.
				LocalTransactionManager.BeginSafeCode();

                IntPtr currentBuildingStructureManager = ProjectExplorerInquirer.GetCurrentBuildingStructureManager();
				// Only the model layout of a current manager gets its own mapped view; with a zero
				// handle, which GetCurrentStructuresControl never looks up, the fallback view is
				// used. Add throws on a duplicate key, so callers must first check with
				// GetCurrentStructuresControl.
				if (DWGTableUtilities.isActiveLayoutModel() && !IntPtr.Zero.Equals(currentBuildingStructureManager))
				{
					currentStructuresControl = new StructuresControl(parentControlBarHandle, single, false);
					buildingStructuresMap.Add(currentBuildingStructureManager, currentStructuresControl);
				}
                else
                {
                    if (emptyStructureControl == null)
                    {
                        // Created lazily and reused for every non-model layout and zero handle; it
                        // is never put in the map.
                        emptyStructureControl = new StructuresControl(parentControlBarHandle, single, false);
                    }
                    currentStructuresControl = emptyStructureControl;

                }
				LocalTransactionManager.EndSafeCode();
			}
			catch (Exception e)
			{
				ExceptionHandler.HandleSafeCode(e);
			}

			return currentStructuresControl;
		}

		public void ActivateCurrentStructuresControl()
		{
			StructuresControl currentStructuresControl = GetCurrentStructuresControl();

			if (currentStructuresControl == null)
			{
				currentStructuresControl = CreateCurrentStructuresControl();
			}

			// Published before the swap, so other code sees the new view even when it is null.
			Utils.CurrentStructuresControl = currentStructuresControl;

			// Only a previous StructuresControl is collapsed and detached; other content stays
			// until it is replaced below.
			if (Content != null && Content != currentStructuresControl)
			{
				StructuresControl control = Content as StructuresControl;
				if (control != null)
				{
					control.Visibility = Visibility.Collapsed;
					Content = null;
				}
			}

			if (currentStructuresControl != null)
			{
				// Enabled state is refreshed only when a collapsed view is shown again, and the
				// view is disabled while an external reference is being edited; a view already
				// visible keeps its state.
				if (currentStructuresControl.Visibility == Visibility.Collapsed)
				{
					currentStructuresControl.Visibility = Visibility.Visible;

                    currentStructuresControl.IsEnabled = !ProjectExplorerInquirer.IsDuringXRefEdit();
                }

				if (Content != currentStructuresControl)
				{
					this.Content = currentStructuresControl;
				}


				// Views follow the container's size, so a view shown after a resize gets the
				// current height and width.
				if (this.Height != currentStructuresControl.Height)
				{
					currentStructuresControl.Height = this.Height;
				}

				if (this.Width != currentStructuresControl.Width)
				{
					currentStructuresControl.Width = this.Width;
				}
			}
		}

		public void DeleteStructuresControl(Int64 managerId)
		{
			StructuresControl currentStructuresControl = null;

			// The id is the manager's handle value, matching the map's keys; an unknown id does
			// nothing.
			IntPtr possibleBuildingStructureManager = new IntPtr(managerId);
			if (buildingStructuresMap.TryGetValue(possibleBuildingStructureManager, out currentStructuresControl))
			{
				// Detached only if it is shown, which leaves the container empty until the next
				// activation.
				if (Content == currentStructuresControl)
				{
					Content = null;
				}
				buildingStructuresMap.Remove(possibleBuildingStructureManager);
			}
		}

		public void SetWorkPlanesVisibility(bool bVisible)
		{
			// Views created later take the shared mode, even when no view exists now.
			Utils.isSingle = !bVisible;
			// Each mapped view takes the container's size, then either shows the work-plane button
			// and leaves single mode, or hides it and enters single mode.
			foreach (KeyValuePair<IntPtr, StructuresControl> item in buildingStructuresMap)
			{
				if (item.Value != null)
				{
					if (item.Value.Height != this.Height)
					{
						item.Value.Height = this.Height;
					}

					if (item.Value.Width != this.Width)
					{
						item.Value.Width = this.Width;
					}

					if (bVisible)
					{
						item.Value.ShowWorkPlanesButton();
						item.Value.SetIsSingle(false);
					}
					else
					{
						item.Value.HideWorkPlanesButton();
						item.Value.SetIsSingle(true);
					}
				}
			}

            // The fallback view is not in the map, so it gets the same size and mode here.
            if (emptyStructureControl != null)
            {
                if (emptyStructureControl.Height != this.Height)
                {
                    emptyStructureControl.Height = this.Height;
                }

                if (emptyStructureControl.Width != this.Width)
                {
                    emptyStructureControl.Width = this.Width;
                }

                if (bVisible)
                {
                    emptyStructureControl.ShowWorkPlanesButton();
                    emptyStructureControl.SetIsSingle(false);
                }
                else
                {
                    emptyStructureControl.HideWorkPlanesButton();
                    emptyStructureControl.SetIsSingle(true);
                }
            }
        }
	}
}
