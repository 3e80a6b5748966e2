/*
 * Answers questions about the building structure model of the current drawing and writes two of
 * its settings, by fetching the BuildingStructureManager on each call and reaching a named
 * structure through ListObject.GetStructure. From there a lookup goes to one of five tree objects
 * (levels, model views, working planes, groups, queries) and either fetches an item by name with
 * GetStructureItem or walks a folder tree from its TreeRoot. The collecting tree helpers treat a
 * node whose RelatedObject is null as a folder, recurse only into such nodes and append to a list
 * passed by ref. Most methods bracket their work with LocalTransactionManager.BeginSafeCode and
 * EndSafeCode, pass exceptions to ExceptionHandler.HandleSafeCode and then return a neutral
 * default such as null, an empty list or string, false, zero or kNotConnected. The class holds no
 * state; its only writes to the model are TreeRoot in SetTreeRoot and GuiIndex in
 * SetLastLevelIndex.
 */
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DocumentManagement;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Static and field-free, so every call fetches the building structure manager again and sees
    /// the model as it is at that moment; nothing is cached between calls.
    /// </summary>
    public static class ProjectExplorerInquirer
    {
        /// <summary>
        /// Returns the manager's database object id converted with AsOldId, or IntPtr.Zero when
        /// there is no manager or the lookup throws, so callers should test for IntPtr.Zero before
        /// using the value.
        /// </summary>
        public static IntPtr GetCurrentBuildingStructureManager()
        {
            var bsoId = IntPtr.Zero;
            try
            {
                // If anything between BeginSafeCode and EndSafeCode throws, the EndSafeCode line
                // is skipped and control jumps to the catch block, which hands the exception to
                // ExceptionHandler.HandleSafeCode; the same layout repeats in the methods below.
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    bsoId = bsManager.GetObjectId().AsOldId();
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                // After the handler runs, the method falls through and returns whatever bsoId held
                // when the exception happened, which is IntPtr.Zero unless the id had already been
                // assigned.
                ExceptionHandler.HandleSafeCode(ex);
            }

            return bsoId;
        }

        /// <summary>
        /// Returns a new empty list unless the manager, its ListObject and the Structures
        /// collection are all non-null; in that case it returns what Structures yields rather than
        /// building a list of its own.
        /// </summary>
        public static List<BuildingStructureObject> GetStructures()
        {
            var result = new List<BuildingStructureObject>();
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                // The chain relies on && short-circuiting, so ListObject.Structures is read only
                // after ListObject has been seen to be non-null.
                if (bsManager != null && bsManager.ListObject != null && bsManager.ListObject.Structures != null)
                {
                    result = bsManager.ListObject.Structures;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Gives the empty string when there is no manager or no current structure; otherwise the
        /// name comes from ListObject.GetStructureName applied to CurrentBSO.
        /// </summary>
        public static string GetActiveStructureName()
        {
            var result = "";
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.CurrentBSO != null)
                {
                    result = bsManager.ListObject.GetStructureName(bsManager.CurrentBSO);
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Collects the names of the levels in the named structure, in the order StructureItems
        /// enumerates them; an unknown structure name gives an empty list.
        /// </summary>
        public static List<string> GetLevels(string structureName)
        {
            var result = new List<string>();
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        // StructureItems may hold items that are not levels; the type pattern
                        // below skips those rather than failing on them.
                        foreach (var item in bsObject.LevelTreeObject.StructureItems)
                        {
                            if (item is LevelObject levelObject)
                            {
                                // The name is asked of the level's Parent tree object, which maps
                                // an item to the name it is stored under; the same
                                // Parent.GetStructureItemName idiom is used for working planes
                                // further down.
                                result.Add(levelObject.Parent.GetStructureItemName(levelObject));
                            }
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Returns the level whose main plane has the greatest absolute height in the named
        /// structure, or null when no level passes both filters or the structure is not found.
        /// </summary>
        public static LevelObject GetHighestLevel(string structureName)
        {
            LevelObject result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        var levels = bsObject.LevelTreeObject.StructureItems;
                        // Starting at double.MinValue lets the first qualifying level win the
                        // first comparison whatever its height, negative heights included.
                        double maxHeight = double.MinValue;
                        foreach (var item in levels)
                        {
                            // Only levels accepted by Utils.IsLevelPlaneParallelWithXoY are
                            // compared, so every candidate is measured by a single absolute height
                            // of its main plane.
                            if (item is LevelObject levelObject && Utils.IsLevelPlaneParallelWithXoY(levelObject))
                            {
                                double absoluteHeight = 0.0d;
                                // A zero return from CalculateMainPlaneAbsoluteHeight excludes the
                                // level even if it wrote a height. The strict > keeps the earliest
                                // level on ties: for heights 3.0, 6.0, 6.0 in that order the first
                                // 6.0 level is returned.
                                if (levelObject.CalculateMainPlaneAbsoluteHeight(out absoluteHeight) != 0 && absoluteHeight > maxHeight)
                                {
                                    maxHeight = absoluteHeight;
                                    result = levelObject;
                                }
                            }
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Mirror of GetHighestLevel with the same two filters, keeping the smallest height
        /// instead, starting from double.MaxValue; strict &lt; keeps the earliest on ties, so
        /// heights 4.0, -2.5, 0.0 return the -2.5 level.
        /// </summary>
        public static LevelObject GetLowestLevel(string structureName)
        {
            LevelObject result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        var levels = bsObject.LevelTreeObject.StructureItems;
                        double minHeight = double.MaxValue;
                        foreach (var item in levels)
                        {
                            if (item is LevelObject levelObject && Utils.IsLevelPlaneParallelWithXoY(levelObject))
                            {
                                double absoluteHeight = 0.0d;
                                if (levelObject.CalculateMainPlaneAbsoluteHeight(out absoluteHeight) != 0 && absoluteHeight < minHeight)
                                {
                                    minHeight = absoluteHeight;
                                    result = levelObject;
                                }
                            }
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// False when the structure or level name is not found or the named item is not a
        /// LevelObject; otherwise whatever Utils.IsLevelPlaneParallelWithXoY reports for that
        /// level.
        /// </summary>
        public static bool IsLevelPlaneParallelWithXoY(string structureName, string levelName)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    // The is-pattern type-checks and binds in one step, so a name resolving to
                    // another kind of item, or to null, leaves the false default.
                    if (bsObject != null && bsObject.LevelTreeObject.GetStructureItem(levelName) is LevelObject levelObject)
                    {
                        result = Utils.IsLevelPlaneParallelWithXoY(levelObject);
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// True only when the named level's LevelsAbove collection is non-null and holds at least
        /// one entry; a missing structure, missing level or non-level item gives false.
        /// </summary>
        public static bool LevelIsABaseLevel(string structureName, string levelName)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null && bsObject.LevelTreeObject.GetStructureItem(levelName) is LevelObject levelObject)
                    {
                        if (levelObject.LevelsAbove != null && levelObject.LevelsAbove.Count > 0)
                            result = true;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// True only when the named level's LevelBelow is non-null; a missing structure, missing
        /// level or non-level item gives false.
        /// </summary>
        public static bool LevelHasABaseLevel(string structureName, string levelName)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null && bsObject.LevelTreeObject.GetStructureItem(levelName) is LevelObject levelObject)
                    {
                        if (levelObject.LevelBelow != null)
                            result = true;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Resolves a level by name; the as-cast yields null rather than throwing when the name
        /// belongs to a different kind of item.
        /// </summary>
        public static LevelObject GetLevelObject(string structureName, string levelName)
        {
            LevelObject result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        result = bsObject.LevelTreeObject.GetStructureItem(levelName) as LevelObject;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Same lookup as GetLevelObject, run against the model views tree and cast to
        /// ModelViewObject.
        /// </summary>
        public static ModelViewObject GetModelViewObject(string structureName, string modelViewName)
        {
            ModelViewObject result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        result = bsObject.ModelViewsTreeObject.GetStructureItem(modelViewName) as ModelViewObject;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Returns true with the main plane's absolute height in altitude when the level exists,
        /// passes the XoY-parallel test and the height call returns nonzero; otherwise false.
        /// </summary>
        public static bool GetLevelAltitude(string structureName, string levelName, out double altitude)
        {
            var result = false;
            // Presetting altitude satisfies the out rule on every path, including the exception
            // path and the early misses, which then report 0.0.
            altitude = 0.0d;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        var levelObject = bsObject.LevelTreeObject.GetStructureItem(levelName) as LevelObject;
                        // A level that fails the XoY-parallel test reports false without any
                        // height being computed, matching the filter used by GetHighestLevel and
                        // GetLowestLevel.
                        if (levelObject != null && Utils.IsLevelPlaneParallelWithXoY(levelObject))
                        {
                            // When the height call returns zero, altitude keeps whatever that call
                            // assigned to its out argument, while the method still returns false.
                            if (levelObject.CalculateMainPlaneAbsoluteHeight(out altitude) != 0)
                                result = true;
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Reads GuiIndex from the level tree of the named structure, or 0 when the structure is
        /// not found; SetLastLevelIndex writes the same property.
        /// </summary>
        public static int GetNextLevelIndex(string structureName)
        {
            var result = 0;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        result = bsObject.LevelTreeObject.GuiIndex;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Stores lastLevelIndex + 1 in GuiIndex, so after SetLastLevelIndex(name, 4) a later
        /// GetNextLevelIndex(name) returns 5 as long as nothing else writes GuiIndex in between. An
        /// unknown structure name changes nothing, and no result is reported.
        /// </summary>
        public static void SetLastLevelIndex(string structureName, int lastLevelIndex)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        // In C#'s default unchecked context an argument of int.MaxValue wraps here
                        // to int.MinValue.
                        bsObject.LevelTreeObject.GuiIndex = lastLevelIndex + 1;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }
        
        /// <summary>
        /// Working plane lookup by name; null when the structure is missing or the item is not a
        /// WorkingPlane.
        /// </summary>
        public static WorkingPlane GetWorkPlaneObject(string structureName, string workPlaneName)
        {
            WorkingPlane result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        result = bsObject.WorkingPlaneTreeObject.GetStructureItem(workPlaneName) as WorkingPlane;
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Works on the current structure rather than a named one and returns the name of its upper
        /// or lower current working plane, or the empty string when either the structure or the
        /// chosen plane is null.
        /// </summary>
        public static string GetCurrentWorkingPlaneName(bool superior)
        {
            var result = "";
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null)
                {
                    var curBS = bsManager.CurrentBSO;
                    if (curBS != null)
                    {
                        // superior true selects CurrentUpperWorkingPlane and false selects
                        // CurrentLowerWorkingPlane.
                        WorkingPlane curWorkPlaneToWorld = superior ? curBS.CurrentUpperWorkingPlane : curBS.CurrentLowerWorkingPlane;
                        if (curWorkPlaneToWorld != null)
                        {
                            result = curWorkPlaneToWorld.Parent.GetStructureItemName(curWorkPlaneToWorld);
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Lists the names of working planes in the working plane tree that have no
        /// ReferencingLevel, so planes tied to a level are left out; the order follows the
        /// depth-first walk in GetSubItemsOfType.
        /// </summary>
        public static List<string> GetUserWorkPlanesNames(string structureName)
        {
            var result = new List<string>();
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                // GetAllItemsOfType opens its own safe-code bracket, which nests inside the one
                // opened just above.
                var workPlaneObjects = GetAllItemsOfType(structureName, TreeViewType.kWorkPlane, TreeViewItemType.kWorkPlane);
                foreach (var item in workPlaneObjects)
                {
                    if (item is WorkingPlane wP)
                    {
                        // The Parent check guards the next line, which needs the owning tree to
                        // turn the plane into its stored name.
                        if (wP.ReferencingLevel == null && wP.Parent != null)
                        {
                            result.Add(wP.Parent.GetStructureItemName(wP));
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
        
        /// <summary>
        /// Reports the multi-user check-out state of a named folder. kNotConnected, the default, is
        /// returned when the drawing is not connected to a multi-user database, when the folder is
        /// not found, or when an exception occurs.
        /// </summary>
        public static FolderCheckOutStatus GetFolderCheckOutStatus(string structureName, string folderName, TreeViewType treeViewType)
        {
            var result = FolderCheckOutStatus.kNotConnected;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                if (IsDwgConnectedToDatabase())
                {
                    // GetTreeNode searches the whole tree from its root and returns the first node
                    // with that name in depth-first order, so duplicate names resolve to the first
                    // one found.
                    var folderNode = GetTreeNode(GetTreeRoot(structureName, treeViewType), folderName);
                    if (folderNode != null)
                    {
                        FolderCheckOutStatus tempResult;
                        var checkedOut = 0;
                        // Each child is tallied as checked out or not: element children by their
                        // own flags, sub-folders by recursing on their name.
                        for (var i = 0; i < folderNode.Childs.Count; i++)
                        {
                            if (folderNode.Childs[i].RelatedObject == null)
                            {
                                // The recursive call searches again from the tree root by name, so
                                // a sub-folder whose name also appears earlier in the tree is
                                // evaluated as that earlier node.
                                tempResult = GetFolderCheckOutStatus(structureName, folderNode.Childs[i].Name, treeViewType);
                                // A partially checked-out sub-folder decides the answer at once;
                                // EndSafeCode is called before this early return so Begin and End
                                // stay paired. A sub-folder reporting kNoneCheckedOut or
                                // kNotConnected adds nothing to the count.
                                if (FolderCheckOutStatus.kSomeCheckedOut == tempResult)
                                {
                                    result = tempResult;
                                    LocalTransactionManager.EndSafeCode();
                                    return result;
                                }
                                else if (FolderCheckOutStatus.kAllCheckedOut == tempResult)
                                {
                                    checkedOut++;
                                }
                            }
                            else
                            {
                                // An element child counts only when it is neither partially
                                // checked out nor read-only in the working database; the direct
                                // cast throws InvalidCastException if RelatedObject is not a
                                // ConstructionElement, which ends in the catch block.
                                if (!((ConstructionElement)folderNode.Childs[i].RelatedObject).IsPartialCOInWorkingDb() && !((ConstructionElement)folderNode.Childs[i].RelatedObject).IsReadOnlyInWorkingDb())
                                    checkedOut++;
                            }
                        }

                        // The zero test comes first, so an empty folder (0 children, 0 counted)
                        // reports kNoneCheckedOut rather than kAllCheckedOut. With 4 children and
                        // 4 counted the result is kAllCheckedOut; with 1 of 4 it is
                        // kSomeCheckedOut.
                        if (checkedOut == 0)
                            result = FolderCheckOutStatus.kNoneCheckedOut;
                        else if (folderNode.Childs.Count == checkedOut)
                            result = FolderCheckOutStatus.kAllCheckedOut;
                        else
                            result = FolderCheckOutStatus.kSomeCheckedOut;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns every folder name under the chosen tree, nested folders included; an unknown
        /// structure name gives a null root and so an empty list.
        /// </summary>
        public static List<string> GetFolders(string structureName, TreeViewType treeViewType)
        {
            var result = new List<string>();
            try
            {
                LocalTransactionManager.BeginSafeCode();

                // The list is passed by ref, and GetSubFolders only appends to it.
                GetSubFolders(GetTreeRoot(structureName, treeViewType), true, ref result);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Same walk with folder names included, so the list mixes folder and item names in tree
        /// order.
        /// </summary>
        public static List<string> GetAllItems(string structureName, TreeViewType treeViewType)
        {
            var result = new List<string>();
            try
            {
                LocalTransactionManager.BeginSafeCode();

                GetSubItems(GetTreeRoot(structureName, treeViewType), true, true, ref result);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Appends names of child nodes whose RelatedObject is null, treating them as folders, in
        /// depth-first pre-order: a folder's name precedes the names of the folders inside it.
        /// Nodes holding an object are neither listed nor entered. A null root returns before any
        /// safe-code bracket is opened.
        /// </summary>
        public static void GetSubFolders(BuildingStructureTreeObjectData root, bool recursive, ref List<string> folders)
        {
            if (root == null)
                return;

            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                for (var i = 0; i < root.Childs.Count; i++)
                {
                    var curItem = root.Childs[i];
                    if (curItem.RelatedObject == null)
                    {
                        folders.Add(curItem.Name);
                        // With recursive false only the direct child folders of root are added.
                        if (recursive)
                            GetSubFolders(curItem, recursive, ref folders);
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Appends item names always and folder names only when includeFoldersToo is set; recursion
        /// enters folders only. Example: root holding folder A (which holds item x) and then item y
        /// yields A, x, y with both flags true, and x, y with includeFoldersToo false and recursive
        /// true.
        /// </summary>
        public static void GetSubItems(BuildingStructureTreeObjectData root, bool includeFoldersToo, bool recursive, ref List<string> items)
        {
            if (root == null)
                return;

            try
            {
                LocalTransactionManager.BeginSafeCode();

                for (var i = 0; i < root.Childs.Count; i++)
                {
                    var curItem = root.Childs[i];
                    if (curItem.RelatedObject == null)
                    {
                        if (includeFoldersToo)
                            items.Add(curItem.Name);
                        if (recursive)
                            GetSubItems(curItem, includeFoldersToo, recursive, ref items);
                    }
                    else
                    {
                        items.Add(curItem.Name);
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Maps a TreeViewType to the matching tree object of the named structure and returns its
        /// TreeRoot; any other enum value, or an unknown structure name, leaves the result null. It
        /// opens no safe-code bracket itself; each caller in this class calls it between its own
        /// BeginSafeCode and EndSafeCode.
        /// </summary>
        public static BuildingStructureTreeObjectData GetTreeRoot(string structureName, TreeViewType treeViewType)
        {
            BuildingStructureTreeObjectData result = null;
            try
            {
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        switch (treeViewType)
                        {
                            case TreeViewType.kModelView:
                                result = bsObject.ModelViewsTreeObject.TreeRoot;
                                break;
                            case TreeViewType.kLevel:
                                result = bsObject.LevelTreeObject.TreeRoot;
                                break;
                            case TreeViewType.kQuery:
                                result = bsObject.QueriesTreeObject.TreeRoot;
                                break;
                            case TreeViewType.kGroup:
                                result = bsObject.GroupsTreeObject.TreeRoot;
                                break;
                            case TreeViewType.kWorkPlane:
                                result = bsObject.WorkingPlaneTreeObject.TreeRoot;
                                break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Writes root into the TreeRoot of the matching tree object, the reverse of GetTreeRoot
        /// with the same five cases; any other TreeViewType or an unknown structure name changes
        /// nothing.
        /// </summary>
        public static void SetTreeRoot(string structureName, TreeViewType treeViewType, BuildingStructureTreeObjectData root)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        switch (treeViewType)
                        {
                            case TreeViewType.kModelView:
                                bsObject.ModelViewsTreeObject.TreeRoot = root;
                                break;
                            case TreeViewType.kLevel:
                                bsObject.LevelTreeObject.TreeRoot = root;
                                break;
                            case TreeViewType.kQuery:
                                bsObject.QueriesTreeObject.TreeRoot = root;
                                break;
                            case TreeViewType.kGroup:
                                bsObject.GroupsTreeObject.TreeRoot = root;
                                break;
                            case TreeViewType.kWorkPlane:
                                bsObject.WorkingPlaneTreeObject.TreeRoot = root;
                                break;
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Depth-first search by name that also matches parentNode itself. For each child it
        /// compares the child's name, then searches that child's whole subtree before the next
        /// sibling, so the first match in pre-order wins and null means no node has that name.
        /// </summary>
        public static BuildingStructureTreeObjectData GetTreeNode(BuildingStructureTreeObjectData parentNode, string nodeName)
        {
            BuildingStructureTreeObjectData result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                if (parentNode != null)
                {
                    if (parentNode.Name == nodeName)
                    {
                        result = parentNode;
                    }
                    else
                    {
                        for (var i = 0; i < parentNode.Childs.Count; i++)
                        {
                            var curItem = parentNode.Childs[i];
                            if (curItem.Name == nodeName)
                            {
                                result = curItem;
                                break;
                            }

                            // Each recursive call overwrites result, so it is tested straight
                            // away; a null from one subtree lets the loop move on to the next
                            // sibling.
                            result = GetTreeNode(curItem, nodeName);
                            if (result != null)
                                break;
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the node that has a direct child named nodeName, searching depth-first; root
        /// itself is never matched by its own name, so asking for the root's name yields null
        /// unless some descendant shares it.
        /// </summary>
        public static BuildingStructureTreeObjectData GetTreeParentNode(BuildingStructureTreeObjectData root, string nodeName)
        {
            BuildingStructureTreeObjectData result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                if (root != null)
                {
                    for (var i = 0; i < root.Childs.Count; i++)
                    {
                        var curItem = root.Childs[i];
                        if (curItem.Name == nodeName)
                        {
                            result = root;
                            break;
                        }

                        result = GetTreeParentNode(curItem, nodeName);
                        if (result != null)
                            break;
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Collects the objects of one item type from one tree; tree and item type are chosen
        /// separately, and only objects whose type matches itemType are kept, whichever tree is
        /// walked.
        /// </summary>
        public static List<BuildingStructureItem> GetAllItemsOfType(string structureName, TreeViewType treeType, TreeViewItemType itemType)
        {
            var result = new List<BuildingStructureItem>();
            try
            {
                LocalTransactionManager.BeginSafeCode();

                GetSubItemsOfType(GetTreeRoot(structureName, treeType), itemType, ref result);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Walks root's children in order, appends each child's object when it has the requested
        /// type, and recurses into children that are folders (RelatedObject null); nodes holding an
        /// object are not entered.
        /// </summary>
        public static void GetSubItemsOfType(BuildingStructureTreeObjectData root, TreeViewItemType itemType, ref List<BuildingStructureItem> items)
        {
            if (root == null)
                return;

            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                for (var i = 0; i < root.Childs.Count; i++)
                {
                    var curItem = root.Childs[i];
                    // Each case tests the type with an as-cast and appends the object cast to
                    // BuildingStructureItem; a TreeViewItemType with no case here, such as
                    // kStructure, adds nothing, while the recursion below still runs.
                    switch (itemType)
                    {
                        case TreeViewItemType.kWorkPlane:
                            if (curItem.RelatedObject as WorkingPlane != null)
                                items.Add(curItem.RelatedObject as BuildingStructureItem);
                            break;
                        case TreeViewItemType.kModelView:
                            if (curItem.RelatedObject as ModelViewObject != null)
                                items.Add(curItem.RelatedObject as BuildingStructureItem);
                            break;
                        case TreeViewItemType.kLevel:
                            if (curItem.RelatedObject as LevelObject != null)
                                items.Add(curItem.RelatedObject as BuildingStructureItem);
                            break;
                        case TreeViewItemType.kGroups:
                            if (curItem.RelatedObject as ObjectsGroup != null)
                                items.Add(curItem.RelatedObject as BuildingStructureItem);
                            break;
                        case TreeViewItemType.kFolder:
                            if (curItem.RelatedObject == null)
                                items.Add(curItem.RelatedObject as BuildingStructureItem);
                            break;
                        case TreeViewItemType.kQuery:
                            if (curItem.RelatedObject as ObjectsQuery != null)
                                items.Add(curItem.RelatedObject as BuildingStructureItem);
                            break;
                    }
                    
                    // The recursion sits outside the switch, so folders at every depth are
                    // searched whatever itemType is.
                    if (curItem.RelatedObject == null)
                        GetSubItemsOfType(curItem, itemType, ref items);
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// Reports TransactionManager.isDuringXRefEdit inside a safe-code bracket; false if that
        /// call throws.
        /// </summary>
        public static bool IsDuringXRefEdit()
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                result = TransactionManager.isDuringXRefEdit();

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// True only when the item is neither partially checked out nor read-only in the working
        /// database. kStructure checks the structure list object itself; other types look the item
        /// up by name in the matching tree.
        /// </summary>
        public static bool IsItemCheckedOut(string structureName, string itemName, TreeViewItemType type)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    ConstructionElement structureItem = null;
                    // For kStructure neither structureName nor itemName is used, so the check runs
                    // even when those names match nothing.
                    if (type == TreeViewItemType.kStructure)
                    {
                        structureItem = bsManager.ListObject;
                    }
                    else
                    {
                        var bsObject = bsManager.ListObject.GetStructure(structureName);
                        if (bsObject != null)
                        {
                            switch (type)
                            {
                                case TreeViewItemType.kLevel:
                                    structureItem = bsObject.LevelTreeObject.GetStructureItem(itemName);
                                    break;
                                case TreeViewItemType.kModelView:
                                    structureItem = bsObject.ModelViewsTreeObject.GetStructureItem(itemName);
                                    break;
                                case TreeViewItemType.kWorkPlane:
                                    structureItem = bsObject.WorkingPlaneTreeObject.GetStructureItem(itemName);
                                    break;
                                case TreeViewItemType.kGroups:
                                    structureItem = bsObject.GroupsTreeObject.GetStructureItem(itemName);
                                    break;
                                case TreeViewItemType.kQuery:
                                    structureItem = bsObject.QueriesTreeObject.GetStructureItem(itemName);
                                    break;
                            }
                        }
                    }
                    if (structureItem != null)
                    {
                        // Both flags must be false; a partial check-out, a read-only item or an
                        // item that was not found all give false.
                        result = !structureItem.IsPartialCOInWorkingDb() && !structureItem.IsReadOnlyInWorkingDb();
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Reads only the partial check-out flag. kStructure matches none of the cases, so
        /// structureItem stays null and false is returned.
        /// </summary>
        public static bool IsItemPartiallyCheckedOut(string structureName, string itemName, TreeViewItemType type)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        ConstructionElement structureItem = null;
                        switch (type)
                        {
                            case TreeViewItemType.kLevel:
                                structureItem = bsObject.LevelTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kModelView:
                                structureItem = bsObject.ModelViewsTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kQuery:
                                structureItem = bsObject.QueriesTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kWorkPlane:
                                structureItem = bsObject.WorkingPlaneTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kGroups:
                                structureItem = bsObject.GroupsTreeObject.GetStructureItem(itemName);
                                break;
                        }
                        
                        if (structureItem != null)
                        {
                            result = structureItem.IsPartialCOInWorkingDb();
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Same test as IsItemCheckedOut applied to a whole tree object rather than one item;
        /// kStructure again checks the structure list object and ignores structureName.
        /// </summary>
        public static bool IsPanelCheckedOut(string structureName, TreeViewItemType type)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    ConstructionElement treeObject = null;
                    if (type == TreeViewItemType.kStructure)
                    {
                        treeObject = bsManager.ListObject;
                    }
                    else
                    {
                        var bsObject = bsManager.ListObject.GetStructure(structureName);
                        if (bsObject != null)
                        {
                            switch (type)
                            {
                                case TreeViewItemType.kLevel:
                                    treeObject = bsObject.LevelTreeObject;
                                    break;
                                case TreeViewItemType.kModelView:
                                    treeObject = bsObject.ModelViewsTreeObject;
                                    break;
                                case TreeViewItemType.kWorkPlane:
                                    treeObject = bsObject.WorkingPlaneTreeObject;
                                    break;
                                case TreeViewItemType.kGroups:
                                    treeObject = bsObject.GroupsTreeObject;
                                    break;
                                case TreeViewItemType.kQuery:
                                    treeObject = bsObject.QueriesTreeObject;
                                    break;
                            }
                        }
                    }
                    if (treeObject != null)
                    {
                        result = !treeObject.IsPartialCOInWorkingDb() && !treeObject.IsReadOnlyInWorkingDb();
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Partial counterpart of IsPanelCheckedOut; as in IsItemPartiallyCheckedOut, kStructure
        /// matches no case and gives false.
        /// </summary>
        public static bool IsPanelPartiallyCheckedOut(string structureName, TreeViewItemType type)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        ConstructionElement treeObject = null;
                        switch (type)
                        {
                            case TreeViewItemType.kLevel:
                                treeObject = bsObject.LevelTreeObject;
                                break;
                            case TreeViewItemType.kModelView:
                                treeObject = bsObject.ModelViewsTreeObject;
                                break;
                            case TreeViewItemType.kQuery:
                                treeObject = bsObject.QueriesTreeObject;
                                break;
                            case TreeViewItemType.kWorkPlane:
                                treeObject = bsObject.WorkingPlaneTreeObject;
                                break;
                            case TreeViewItemType.kGroups:
                                treeObject = bsObject.GroupsTreeObject;
                                break;
                        }
                        
                        if (treeObject != null)
                        {
                            result = treeObject.IsPartialCOInWorkingDb();
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Returns the element stored under itemName in the tree chosen by type; null for
        /// kStructure, kFolder, an unknown name or a missing structure.
        /// </summary>
        public static ConstructionElement GetObject(string structureName, string itemName, TreeViewItemType type)
        {
            ConstructionElement result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();
                
                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        switch (type)
                        {
                            case TreeViewItemType.kLevel:
                                result = bsObject.LevelTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kModelView:
                                result = bsObject.ModelViewsTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kQuery:
                                result = bsObject.QueriesTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kWorkPlane:
                                result = bsObject.WorkingPlaneTreeObject.GetStructureItem(itemName);
                                break;
                            case TreeViewItemType.kGroups:
                                result = bsObject.GroupsTreeObject.GetStructureItem(itemName);
                                break;
                        }
                    }
                }
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Resolves the group with GetObjectsGroup, which opens its own nested bracket, and passes
        /// the result, null when no such group exists, to
        /// BuildingStructureFunctionalities.isGroupContentCheckedOut.
        /// </summary>
        public static bool IsGroupContentCheckedOut(string structureName, string groupName)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                result = BuildingStructureFunctionalities.isGroupContentCheckedOut(GetObjectsGroup(structureName, groupName));
                
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Same pattern as IsGroupContentCheckedOut, using the partially checked-out test.
        /// </summary>
        public static bool IsGroupContentPartiallyCheckedOut(string structureName, string groupName)
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                result = BuildingStructureFunctionalities.isGroupContentPartiallyCheckedOut(GetObjectsGroup(structureName, groupName));

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// True when isDbConnectedToMultiuser on the current document's database returns nonzero;
        /// GetFolderCheckOutStatus depends on this before walking any tree.
        /// </summary>
        public static bool IsDwgConnectedToDatabase()
        {
            var result = false;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                // The using block disposes the database object obtained here when the block ends,
                // including when the call inside throws.
                using (var curDb = DocumentManager.GetCurrentDocument().CurrentDatabase)
                {
                    result = curDb.isDbConnectedToMultiuser() != 0;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Group lookup by name; null when the structure is missing or the item is not an
        /// ObjectsGroup.
        /// </summary>
        public static ObjectsGroup GetObjectsGroup(string structureName, string groupName)
        {
            ObjectsGroup result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        result = bsObject.GroupsTreeObject.GetStructureItem(groupName) as ObjectsGroup;
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }

        /// <summary>
        /// Query lookup by name; null when the structure is missing or the item is not an
        /// ObjectsQuery.
        /// </summary>
        public static ObjectsQuery GetQueriesObject(string structureName, string queryName)
        {
            ObjectsQuery result = null;
            try
            {
                LocalTransactionManager.BeginSafeCode();

                var bsManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsManager != null && bsManager.ListObject != null)
                {
                    var bsObject = bsManager.ListObject.GetStructure(structureName);
                    if (bsObject != null)
                    {
                        result = bsObject.QueriesTreeObject.GetStructureItem(queryName) as ObjectsQuery;
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return result;
        }
    }
}
