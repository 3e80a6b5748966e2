/*
 * Keeps one WorkPlanesControl per building structure manager handle and swaps the right one into
 * this container's Content. ActivateCurrentWorkPlanesControl looks up the control for the current
 * manager, creates it through CreateCurrentWorkPlanesControl if missing, collapses the previously
 * shown control, then shows, sizes and updates the new one and publishes it through
 * Utils.CurrentWorkPlanesControl. Without an active model layout or a current manager, one shared
 * empty control is reused instead of a map entry. The Set methods push settings to mapped controls
 * only, so the empty control never receives them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.DocumentManagement;
using Autodesk.AdvanceSteel.Geometry;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    public class WorkPlanesControlContainer : UserControl
    {
        public WorkPlanesControlContainer(IntPtr parentHandle, Boolean isSingle, Boolean isCollapsed)
        {
            parentControlBarHandle = parentHandle;
            single = isSingle;
            collapsed = isCollapsed;
            ActivateCurrentWorkPlanesControl();
        }

        public WorkPlanesControl GetCurrentWorkPlanesControl()
        {
            WorkPlanesControl workPlanesControl = null;

            IntPtr currentBuilding = ProjectExplorerInquirer.GetCurrentBuildingStructureManager();
            if (currentBuilding != IntPtr.Zero)
            {
                // A missing entry leaves the result null, which is the cue for
                // ActivateCurrentWorkPlanesControl to create one.
                buildingWorkPlanesMap.TryGetValue(currentBuilding, out workPlanesControl);
            }
            return workPlanesControl;
        }

        public WorkPlanesControl CreateCurrentWorkPlanesControl()
        {
            WorkPlanesControl workPlanesControl = null;
            try
            {
                // EndSafeCode runs only when nothing throws; on an exception HandleSafeCode takes
                // over and whatever was assigned so far (possibly null) is returned.
                LocalTransactionManager.BeginSafeCode();

                IntPtr currentBuilding = ProjectExplorerInquirer.GetCurrentBuildingStructureManager();

                // Project Explorer side panel for this transaction can not be created,
                // fallback to empty UI element. So too without a current manager (zero handle),
                // which GetCurrentWorkPlanesControl never looks up.
                if (Autodesk.AdvanceSteel.CADAccess.DWGTableUtilities.isActiveLayoutModel() && currentBuilding != IntPtr.Zero)
                {
                    workPlanesControl = new WorkPlanesControl(parentControlBarHandle, single, collapsed);
                    // Dictionary.Add throws for a handle already present, so this must only run
                    // after a failed lookup, as ActivateCurrentWorkPlanesControl does.
                    buildingWorkPlanesMap.Add(currentBuilding, workPlanesControl);
                }
                else
                {
                    // Built once with the settings of that moment and shared by every fallback
                    // case from then on.
                    if (emptyWorkPlanesControl == null)
                    {
                        emptyWorkPlanesControl = new WorkPlanesControl(parentControlBarHandle, single, collapsed);
                    }
                    workPlanesControl = emptyWorkPlanesControl;
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (System.Exception exception)
            {
                ExceptionHandler.HandleSafeCode(exception);
            }
            return workPlanesControl;
        }

        public void ActivateCurrentWorkPlanesControl()
        {
            WorkPlanesControl workPlanesControl = GetCurrentWorkPlanesControl();
            if (workPlanesControl == null)
            {
                workPlanesControl = CreateCurrentWorkPlanesControl();
            }

            Utils.CurrentWorkPlanesControl = workPlanesControl;

            // Only a WorkPlanesControl is collapsed and detached; other content is left in place
            // and replaced further down.
            if (Content != null && Content != workPlanesControl)
            {
                WorkPlanesControl curControl = Content as WorkPlanesControl;
                if (curControl != null)
                {
                    curControl.Visibility = Visibility.Collapsed;
                    Content = null;
                }

            }

            if (workPlanesControl != null)
            {
                // IsEnabled is recomputed only when a collapsed control becomes visible, so a
                // control that stays shown keeps its earlier XRef-edit state.
                if (workPlanesControl.Visibility == Visibility.Collapsed)
                {
                    workPlanesControl.Visibility = Visibility.Visible;
                    workPlanesControl.IsEnabled = !ProjectExplorerInquirer.IsDuringXRefEdit();
                }

                if (Content != workPlanesControl)
                {
                    Content = workPlanesControl;
                }

                // Size flows from the container to the child, never the other way.
                if (Height != workPlanesControl.Height)
                    workPlanesControl.Height = Height;

                if (Width != workPlanesControl.Width)
                    workPlanesControl.Width = Width;

                workPlanesControl.Update();
            }
        }

        public void DeleteWorkPlanesControl(long managerId)
        {
            WorkPlanesControl workPlanesControl = null;
            // The id is read as the same manager handle used as a key by the methods above.
            IntPtr building = (IntPtr)managerId;
            if (buildingWorkPlanesMap.TryGetValue(building, out workPlanesControl))
            {
                // The removed control is detached from Content so it is no longer displayed.
                if (Content == workPlanesControl)
                {
                    Content = null;
                }
                buildingWorkPlanesMap.Remove(building);
            }
        }

        public void SetStructuresVisibility(bool bVisible)
        {
            foreach (KeyValuePair<IntPtr, WorkPlanesControl> p in buildingWorkPlanesMap)
            {
                if (p.Value != null)
                {
                    if (p.Value.Height != Height)
                        p.Value.Height = Height;

                    if (p.Value.Width != Width)
                        p.Value.Width = Width;

                    // Visible structures mean multi mode: true gives SetIsSingle(false), false
                    // gives SetIsSingle(true).
                    if (bVisible)
                        p.Value.SetIsSingle(false);
                    else
                        p.Value.SetIsSingle(true);
                }
            }
        }

        public void SetParent(IntPtr parent)
        {
            // Stored first so controls created later also receive the new parent.
            parentControlBarHandle = parent;
            foreach (KeyValuePair<IntPtr, WorkPlanesControl> p in buildingWorkPlanesMap)
            {
                if (p.Value != null)
                {
                    p.Value.SetParent(parent);
                }
            }
        }

        public void SetSeparatedStyle(bool separated)
        {
            foreach (KeyValuePair<IntPtr, WorkPlanesControl> p in buildingWorkPlanesMap)
            {
                if (p.Value != null)
                {
                    p.Value.SetSeparatedStyle(separated);
                }
            }
        }

        /// <summary>
        /// Parent handle passed to every WorkPlanesControl created here.
        /// </summary>
        private IntPtr parentControlBarHandle = IntPtr.Zero;
        private bool single = false;
        private bool collapsed = false;
        private WorkPlanesControl emptyWorkPlanesControl = null;
        /// <summary>
        /// Keyed by manager handle; entries leave only through DeleteWorkPlanesControl.
        /// </summary>
        private Dictionary<IntPtr, WorkPlanesControl> buildingWorkPlanesMap = new Dictionary<IntPtr,WorkPlanesControl>();
    }
}
