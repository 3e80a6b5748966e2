using Autodesk.AdvanceSteel.BuildingStructure;
using Autodesk.AdvanceSteel.CADAccess;
using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.Geometry;
using System;
using Autodesk.AdvanceSteel.DotNetRoots.Units;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// This class implements methods of adding, deleting, manipulating the project structures as well
    /// as their contained objects.
    /// </summary>
    public static class ProjectExplorerCommands
    {
        #region Structures

        /// <summary>
        /// This method creates a new structure with the specified name.
        /// </summary>
        /// <param name="structureName">The specified name of the new structure. </param>
        public static BuildingStructureObject CreateStructure(string structureName)
        {
            BuildingStructureObject structureBSO = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                // ListObject must be present, or nothing is created and null is returned.
                if (bsoManager != null && bsoManager.ListObject != null)
                {
                    // The structure is created directly in the manager's list under the given
                    // name.
                    structureBSO = BuildingStructureObject.Create(bsoManager.ListObject, structureName);
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return structureBSO;
        }

        /// <summary>
        /// This method deletes an existing structure, specified by its name.
        /// </summary>
        /// <param name="structureName">The specified name of the structure to be deleted. </param>
        public static BuildingStructureObject DeleteStructure(string structureName)
        {
            BuildingStructureObject structureBSO = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    // The structure is looked up by name, and DelFromDb runs only when it is
                    // found.
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                        bso.DelFromDb();
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return structureBSO;
        }

        /// <summary>
        /// This method activates an existing structure, specified by its name, thus also making it the active one.
        /// </summary>
        /// <param name="structureName">The specified name of the structure to be activated. </param>
        public static void ActivateStructure(string structureName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    // GetStructure's result is assigned as is, so an unknown name sets CurrentBSO
                    // to whatever that lookup returns for a miss.
                    bsoManager.CurrentBSO = bsoManager.ListObject.GetStructure(structureName);
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        #endregion

        #region Levels

        /// <summary>
        /// This method creates a new level above the reference height.
        /// </summary>
        ///<param name="structureName"> The name of the structure in which the level is created.</param>
        /// <param name="levelName">The specified name of the new structure. </param>
        /// <param name="levelHeight">Level height</param>
        /// <param name="levelBelowName">This is the reference level for the new level.</param>
        /// <param name="superiorAltitude">This is the height reference: relative to this level's height.</param>
        // See also ProjectExplorerDialogs.CreateLevelAbove
        public static LevelObject CreateLevelAbove(string structureName, string levelName, double levelHeight, string levelBelowName, double superiorAltitude)
        {
            LevelObject newLevel = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        Point3d superiorAlt = new Point3d();
                        superiorAlt.z = superiorAltitude;
                        Vector3d vzOZ = new Vector3d();
                        vzOZ.z = 1;
                        Plane pl = new Plane(superiorAlt, vzOZ);  // a plane which has as operate plane ground plane and contains point superiorAlt

                        // In this method the reference level goes in the last argument of
                        // LevelObject.Create, with null before it. CreateLevelBelow swaps these
                        // two positions.
                        LevelObject referenceLevel = bso.LevelTreeObject.GetStructureItem(levelBelowName) as LevelObject;

                        // The new level's height is passed as superiorAltitude.
                        newLevel = LevelObject.Create(bso.LevelTreeObject, levelName, superiorAltitude, null, referenceLevel);
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return newLevel;
        }

        /// <summary>
        /// This method creates a new level below the reference height.
        /// </summary>
        ///<param name="structureName"> The name of the structure in which the level is created.</param>
        /// <param name="levelName">The specified name of the new structure. </param>
        /// <param name="levelHeight">Level height</param>
        /// <param name="superiorAltitude">This is the height reference: relative to this level's height.</param>
        /// <param name="referenceLevelName">This is the reference level for the new level.</param>
        // See also ProjectExplorerDialogs.CreateLevelBelow
        public static LevelObject CreateLevelBelow(string structureName, string levelName, double levelHeight, double superiorAltitude, string referenceLevelName)
        {
            LevelObject newLevel = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        Point3d pt = new Point3d();
                        pt.z = superiorAltitude;
                        Vector3d vzOZ = new Vector3d();
                        vzOZ.z = 1;
                        Plane pl = new Plane(pt, vzOZ);

                        // The reference level is resolved through ProjectExplorerInquirer, not
                        // looked up directly in LevelTreeObject as in CreateLevelAbove.
                        LevelObject referenceLevel = ProjectExplorerInquirer.GetLevelObject(structureName, referenceLevelName);
                        // The reference level goes in the argument before the last, and the last
                        // argument is null. This is the reverse of CreateLevelAbove.
                        newLevel = LevelObject.Create(bso.LevelTreeObject, levelName, superiorAltitude, referenceLevel, null);
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return newLevel;
        }

        /// <summary>
        /// This method copies a specified level, at a given height.
        /// </summary>
        /// <param name="referenceLevel">The reference level to be copied.</param>
        /// <param name="levelName">The name this level's copy will have.</param>
        /// <param name="absoluteHeight">The absolute height the newly created level will have.</param>
        /// <returns>The LevelObject copy corresponding to the reference level object.</returns>
        // See also ProjectExplorerDialogs.CopyLevelAbove
        public static LevelObject CopyLevelAbove(LevelObject referenceLevel, string levelName, double absoluteHeight)
        {
            LevelObject lso = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                // The copy is made by copyLevelAbove at the given absolute height. A tree node is
                // built only when a copy comes back.
                lso = BuildingStructureFunctionalities.copyLevelAbove(referenceLevel, levelName, absoluteHeight);
                if (lso != null)
                {
                    BuildingStructureTreeObjectData newNode = BuildingStructureTreeObjectData.CreateNewNode();
                    // The node takes the name under which the copy's parent lists it, which may
                    // differ from levelName.
                    newNode.Name = lso.Parent.GetStructureItemName(lso);
                    newNode.RelatedObject = lso;
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return lso;
        }


        /// <summary>
        /// This method copies a specified level, at a given height.
        /// </summary>
        /// <param name="referenceLevel">The reference level to be copied.</param>
        /// <param name="levelName">The name this level's copy will have.</param>
        /// <param name="absoluteHeight">The absolute height the newly created level will have.</param>
        /// <returns>The LevelObject copy corresponding to the reference level object.</returns>
        // See also ProjectExplorerDialogs.CopyLevelBelow
        public static LevelObject CopyLevelBelow(LevelObject referenceLevel, string levelName, double absoluteHeight)
        {
            LevelObject lso = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                // This works like CopyLevelAbove, but calls copyLevelBelow.
                lso = BuildingStructureFunctionalities.copyLevelBelow(referenceLevel, levelName, absoluteHeight);
                if (lso != null)
                {
                    BuildingStructureTreeObjectData newNode = BuildingStructureTreeObjectData.CreateNewNode();
                    newNode.Name = lso.Parent.GetStructureItemName(lso);
                    newNode.RelatedObject = lso;
                }
                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return lso;
        }

        /// <summary>
        /// This method selects in the active structure all the objects from the specified level.
        /// </summary>
        /// <param name="structureName"> The name of the structure containing the <paramref name="levelName"/>.</param>
        /// <param name="levelName"> The name of the level.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool SelectLevelElements(string structureName, string levelName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        LevelObject lso = bso.LevelTreeObject.GetStructureItem(levelName) as LevelObject;
                        if (lso != null)
                        {
                            // A non-zero result from selectLinkedObjects counts as success.
                            retValue = (BuildingStructureFunctionalities.selectLinkedObjects(lso) != 0);
                            // The focus goes back to the drawing window so the selection can be
                            // seen and used.
                            Utils.FocusToAcad();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method marks in the active structure all the objects from the specified level.
        /// This method does not select the objects.
        /// </summary>
        /// <param name="structureName"> The name of the structure containing the <paramref name="levelName"/>.</param>
        /// <param name="levelName"> The name of the level.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool MarkLevelElements(string structureName, string levelName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        LevelObject lso = bso.LevelTreeObject.GetStructureItem(levelName) as LevelObject;
                        if (lso != null)
                        {
                            // The value 1 asks for the linked objects to be marked, not selected.
                            int isMark = 1;
                            retValue = BuildingStructureFunctionalities.markLinkedObjects(lso, isMark) != 0;
                            Utils.FocusToAcad();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method does a 'check-out' (equivalent of a refresh) on a specified level.
        /// </summary>
        /// <param name="structureName">The name of the structure this level is a part of.</param>
        /// <param name="type">The type of item - it can be either a structure, a level or a group.</param>
        public static void CheckOutPanel(string structureName, TreeViewType type)
        {
            try
            {
                // Check-outs open safe code without undo, unlike the edit commands, which use
                // BeginSafeCodeUndo.
                LocalTransactionManager.BeginSafeCode();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    // The structure type checks out the whole structure list. The other types
                    // check out the matching tree of the named structure.
                    if (type == TreeViewType.kStructure)
                    {
                        CheckOutObject(bsoManager.ListObject.GetObjectId(), false);
                    }
                    else
                    {
                        BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                        if (bso != null)
                        {
                            ObjectId id = null;
                            // A type not listed in the switch leaves id null, so nothing is
                            // checked out.
                            switch (type)
                            {
                                case TreeViewType.kLevel: id = bso.LevelTreeObject.GetObjectId(); break;
                                case TreeViewType.kModelView: id = bso.ModelViewsTreeObject.GetObjectId(); break;
                                case TreeViewType.kWorkPlane: id = bso.WorkingPlaneTreeObject.GetObjectId(); break;
                                case TreeViewType.kGroup: id = bso.GroupsTreeObject.GetObjectId(); break;
                                case TreeViewType.kQuery: id = bso.QueriesTreeObject.GetObjectId(); break;
                            }

                            if (null != id)
                                CheckOutObject(id, false);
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
        /// This method activates a specified level in a specified structure.
        /// </summary>
        /// <param name="structureName">The name of the structure this level is a part of.</param>
        /// <param name="levelName">The name of the level that is wished to be activated.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool ActivateLevel(string structureName, string levelName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        LevelObject lso = bso.LevelTreeObject.GetStructureItem(levelName) as LevelObject;
                        // A name that is not found gives a null level. That null passes this test,
                        // so the current level is cleared and true is returned.
                        if (lso == null || !lso.IsReadOnlyInWorkingDb())
                        {
                            // A read-only level is never made current, and false is returned for
                            // it.
                            bso.CurrentLevel = lso;
                            retValue = true;
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method makes the corresponding level's model view box be visible or not in the 3D view, depending on the given boolean parameter value.
        /// </summary>
        /// <param name="itemName">The name of the item on which the action will be executed.</param>
        /// <param name="turnOn">True to make the box visible, false to make it not visible.</param>
        /// <param name="type">The type of item - it can be either a structure, a level or a group.</param>
        public static void TurnModelViewBoxVisibilityOnOff(string itemName, bool turnOn, TreeViewType type)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    // Visibility flags are integers, with 1 for shown and 0 for hidden.
                    int cmdVal = (turnOn == true) ? 1 : 0;
                    // Items are always looked up in the current structure, not by structure name.
                    BuildingStructureObject bso = bsoManager.CurrentBSO;

                    if (null != bso)
                    {
                        if (type == TreeViewType.kModelView)
                        {
                            ModelViewObject mvo = bso.ModelViewsTreeObject.GetStructureItem(itemName) as ModelViewObject;
                            // The property is written only when it differs from the requested
                            // value, so a call that changes nothing writes nothing.
                            if ((null != mvo) && (mvo.ModelViewBoxVisibility != cmdVal))
                            {
                                mvo.ModelViewBoxVisibility = cmdVal;
                            }
                            // The drawing window gets the focus back whenever the type matches,
                            // even when the item was not found.
                            Utils.FocusToAcad();
                        }
                        else if (type == TreeViewType.kLevel)
                        {
                            LevelObject lvlo = bso.LevelTreeObject.GetStructureItem(itemName) as LevelObject;
                            // A level's box is reached through its ModelView. A level without a
                            // model view is skipped.
                            if (null != lvlo && null != lvlo.ModelView && lvlo.ModelView.ModelViewBoxVisibility != cmdVal)
                                lvlo.ModelView.ModelViewBoxVisibility = cmdVal;
                            Utils.FocusToAcad();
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
        /// This method makes the corresponding item visible or not in the 3D view, depending on the given boolean parameter value.
        /// </summary>
        /// <param name="itemName">The name of the item on which the action will be executed.</param>
        /// <param name="turnOn">True to make the item visible, false to make it not visible.</param>
        /// <param name="type">The type of item - it can be either a structure, a level or a group.</param>
        // See also ProjectExplorerUpdater.TurnItemOnOff()
        public static void TurnItemOnOff(string itemName, bool turnOn, TreeViewType type)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    int cmdVal = (turnOn == true) ? 1 : 0;
                    BuildingStructureObject bso = bsoManager.CurrentBSO;

                    if (null != bso)
                    {
                        // Levels are switched through their model view's Visible flag. Other types
                        // carry their own Visible flag.
                        if (type == TreeViewType.kLevel)
                        {
                            LevelObject lvlo = bso.LevelTreeObject.GetStructureItem(itemName) as LevelObject;
                            if (null != lvlo && null != lvlo.ModelView && lvlo.ModelView.Visible != cmdVal)
                                lvlo.ModelView.Visible = cmdVal;
                        }
                        else if (type == TreeViewType.kModelView)
                        {
                            ModelViewObject mvo = bso.ModelViewsTreeObject.GetStructureItem(itemName) as ModelViewObject;
                            if ((null != mvo) && (mvo.Visible != cmdVal))
                            {
                                mvo.Visible = cmdVal;
                            }
                        }
                        else if (type == TreeViewType.kQuery)
                        {
                            ObjectsQuery quer = bso.QueriesTreeObject.GetStructureItem(itemName) as ObjectsQuery;
                            if ((null != quer) && (quer.Visible != cmdVal))
                            {
                                quer.Visible = cmdVal;
                            }
                        }
                        else if (type == TreeViewType.kWorkPlane)
                        {
                            WorkingPlane workPlane = bso.WorkingPlaneTreeObject.GetStructureItem(itemName) as WorkingPlane;
                            if ((null != workPlane) && (workPlane.Visible != cmdVal))
                            {
                                workPlane.Visible = cmdVal;
                            }
                        }
                        else if (type == TreeViewType.kGroup)
                        {
                            ObjectsGroup group = bso.GroupsTreeObject.GetStructureItem(itemName) as ObjectsGroup;
                            if ((null != group) && (group.Visible != cmdVal))
                            {
                                group.Visible = cmdVal; 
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
        }

        /// <summary>
        /// This method turns all the levels in a specified structure to visible (turnOn = true) or invisible (turnOn = false).
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="turnOn">True to make the items visible, false to make them not visible.</param>
        public static void TurnAllLevelsOnOff(string structureName, bool turnOn)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        // Every level is set without comparing its current value. Items that are
                        // not LevelObject, or that have no model view, are skipped.
                        foreach (BuildingStructureItem item in bso.LevelTreeObject.StructureItems)
                        {
                            LevelObject lvlo = item as LevelObject;
                            if (null != lvlo && null != lvlo.ModelView)
                                lvlo.ModelView.Visible = turnOn == true ? 1 : 0;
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
        /// This method turns all the model views in a specified structure to visible (turnOn = true) or invisible (turnOn = false).
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="turnOn">True to make the items visible, false to make them not visible.</param>
        public static void TurnAllModelViewOnOff(string structureName, bool turnOn)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        // Every model view in the tree is set to the same value, and items of any
                        // other type are skipped.
                        foreach (BuildingStructureItem item in bso.ModelViewsTreeObject.StructureItems)
                        {
                            ModelViewObject modelViewObject = item as ModelViewObject;
                            if (null != modelViewObject)
                                modelViewObject.Visible = turnOn == true ? 1 : 0;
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

        #endregion

        #region Folders

        /// <summary>
        /// This method creates a folder and inserts it in the folder specified in the given BuildingStructureTreeObjectData object.
        /// </summary>
        /// <param name="structureName">The name of the current structure.</param>
        /// <param name="folderName">The specified name of the folder.</param>
        /// <param name="parentFolder">The BuildingStructureTreeObjectData corresponding to the parent folder that will hold this new folder. </param>
        /// <param name="tvType">The item that will be used in the current tree view. </param>
        /// <returns>The BuildingStructureTreeObjectData node corresponding to the newly created folder.</returns>
        public static BuildingStructureTreeObjectData CreateFolder(string structureName, string folderName, BuildingStructureTreeObjectData parentFolder, TreeViewType tvType)
        {
            BuildingStructureTreeObjectData newNode = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                // create the object which will be inserted in the config file
                newNode = BuildingStructureTreeObjectData.CreateNewNode();
                newNode.Name = folderName;

                // get the current type root
                BuildingStructureTreeObjectData root = ProjectExplorerInquirer.GetTreeRoot(structureName, tvType);

                // Insertion goes into parentFolder when it is given, otherwise into the type's
                // root. If both are null, the node is created but never attached to any tree.
                int insertPosition = 0;
                // if the given parent is null insert in the root
                if (null != parentFolder)
                {
                    // The slot within the parent comes from Utils.GetFolderInsertPosition using
                    // the folder's name.
                    insertPosition = Utils.GetFolderInsertPosition(folderName, parentFolder);
                    parentFolder.InsertChild(newNode, insertPosition);
                }
                else if (null != root)
                {
                    insertPosition = Utils.GetFolderInsertPosition(folderName, root);
                    root.InsertChild(newNode, insertPosition);
                }

                // update the root
                ProjectExplorerInquirer.SetTreeRoot(structureName, tvType, root);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return newNode;
        }

        /// <summary>
        /// This method creates a folder and inserts it in the folder specified in the given BuildingStructureTreeObjectData object.
        /// </summary>
        /// <param name="structureName">The name of the current structure.</param>
        /// <param name="folderName">The specified name of the folder.</param>
        /// <param name="parentFolder">The BuildingStructureTreeObjectData corresponding to the parent folder that will hold this new folder. </param>
        /// <param name="tvType">The item that will be used in the current tree view. </param>
        /// <returns>The BuildingStructureTreeObjectData node corresponding to the newly created folder.</returns>
        public static BuildingStructureTreeObjectData CreateFolder(string structureName, string folderName, BuildingStructureTreeObjectData parentFolder, TreeViewType tvType, bool isAFixedFolder)
        {
            BuildingStructureTreeObjectData newNode = null;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();
                // create the object which will be inserted in the config file
                newNode = BuildingStructureTreeObjectData.CreateNewNode();
                newNode.Name = folderName;

                // get the current type root
                BuildingStructureTreeObjectData root = ProjectExplorerInquirer.GetTreeRoot(structureName, tvType);

                int insertPosition = 0;
                // if the given parent is null insert in the root
                if (null != parentFolder)
                {
                    // This overload also passes isAFixedFolder to the position lookup, so fixed
                    // folders can be placed differently from ordinary ones.
                    insertPosition = Utils.GetFolderInsertPosition(folderName, parentFolder, isAFixedFolder);
                    parentFolder.InsertChild(newNode, insertPosition);
                }
                else if (null != root)
                {
                    insertPosition = Utils.GetFolderInsertPosition(folderName, root, isAFixedFolder);
                    root.InsertChild(newNode, insertPosition);
                }

                // update the root
                ProjectExplorerInquirer.SetTreeRoot(structureName, tvType, root);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return newNode;
        }

        #endregion

        #region Work planes

        /// <summary>
        /// This method creates a user work plane with a specified name.
        /// </summary>
        /// <param name="folderName">The specified name of the user work plane.</param>
        // Clicking OK
        public static void CreateUserWorkPlane(string folderName)
        {
            try
            {
                // A null name is turned into "", so the command always receives a quoted argument.
                if (folderName == null)
                    folderName = "";

                // create the wp
                CastorCommand.RunCommand("AstM11CommCreateWorkingPlane \"" + ToCommandArgument(folderName) + "\"");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// This method sets a specified work plane as the current (active) one.
        /// The work plane being referred to uses the local (customer) coordinate system.
        /// </summary>
        /// <param name="workPlaneName">The name of the work plane that is to become active.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool ActivateWorkPlane(string workPlaneName)
        {
            // This overload always sets the upper plane.
            return ActivateWorkPlane(workPlaneName, true);
        }

        /// <summary>
        /// This method sets a specified work plane as the current (active) one.
        /// The work plane being referred to uses the local (customer) coordinate system.
        /// </summary>
        /// <param name="workPlaneName">The name of the work plane that is to become active.</param>
        /// <param name="supPlane">Must be set to true if it is a superior plane, or to false if it is an inferior plane.</param>
        /// <returns>True if successful, otherwise false.</returns>
        // See also [Command("AstM4XWPSetCurrentPlane")]
        public static bool ActivateWorkPlane(string workPlaneName, bool supPlane)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                // The plane is always looked up in the current structure, never by structure name.
                if (bsoManager != null && bsoManager.CurrentBSO != null && bsoManager.CurrentBSO.WorkingPlaneTreeObject != null)
                {
                    // A null or empty name gives a null plane. When the name is empty or not
                    // found, the chosen upper or lower plane is cleared and true is returned.
                    WorkingPlane workPlane = string.IsNullOrEmpty(workPlaneName) ? null : bsoManager.CurrentBSO.WorkingPlaneTreeObject.GetStructureItem(workPlaneName) as WorkingPlane;

                    // A read-only plane is refused, and false is returned. A null plane is always
                    // accepted.
                    if (workPlane == null || !workPlane.IsReadOnlyInWorkingDb())
                    {
                        // supPlane picks which of the two current planes is set. The other plane
                        // is left as it was.
                        if (supPlane)
                            bsoManager.CurrentBSO.CurrentUpperWorkingPlane = workPlane;
                        else
                            bsoManager.CurrentBSO.CurrentLowerWorkingPlane = workPlane;

                        retValue = true;
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method does a 'check-out' (equivalent of a refresh) on the selected work plane.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        public static void CheckOutWorkPlanesPanel(string structureName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        // The whole work-plane tree of the named structure is checked out
                        // completely, with partial set to false.
                        CheckOutObject(bso.WorkingPlaneTreeObject.GetObjectId(), false);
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
        /// This method adds selected elements to a specified work plane.
        /// The work plane being referred to uses the local (customer) coordinate system.
        /// </summary>
        /// <param name="structureName">The name of the work plane.</param>
        /// <param name="workPlaneName">The name of the work plane.</param>
        public static void AddElementsToWorkPlane(string structureName, string workPlaneName)
        {
            try
            {
                // Safe code is suspended around the attach command and restarted afterwards. A
                // throw skips the restart, and the exception is passed to Handle, not
                // HandleSafeCode.
                LocalTransactionManager.SuspendSafeCode();

                // The command works on the current selection. structureName is not part of the
                // command line, so the name is taken in the context the command itself uses.
                CastorCommand.RunCommand("AstM11CommAttachObjectsToWorkingPlane \"" + ToCommandArgument(workPlaneName) + "\"");

                LocalTransactionManager.RestartSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// This method removes selected elements from a specified work plane.
        /// The work plane being referred to uses the local (customer) coordinate system.
        /// </summary>
        /// <param name="structureName">The name of the work plane.</param>
        /// <param name="workPlaneName">The name of the work plane.</param>
        public static void RemoveElementsFromWorkPlane(string structureName, string workPlaneName)
        {
            try
            {
                // This runs the detach command directly, without suspending safe code first.
                CastorCommand.RunCommand("AstM11CommDetachObjectsFromWorkingPlane \"" + ToCommandArgument(workPlaneName) + "\"");
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// This method marks the objects of the specified working plane.
        /// </summary>
        /// <param name="structureName">The name of the structure for the working plane.</param>
        /// <param name="workplaneName">The name of the specified working plane.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool MarkWorkplaneLinkedObjects(string structureName, string workplaneName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        WorkingPlane workPlane = bso.WorkingPlaneTreeObject.GetStructureItem(workplaneName) as WorkingPlane;
                        if (workPlane != null)
                        {
                            int mark = 1;
                            // A non-zero return counts as success, and 1 asks for marking.
                            retValue = BuildingStructureFunctionalities.markWorkplaneLinkedObjects(workPlane, mark) != 0;
                            Utils.FocusToAcad();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method marks the points of the specified working plane.
        /// </summary>
        /// <param name="structureName">The name of the structure for the working plane.</param>
        /// <param name="workplaneName">The name of the specified working plane.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool MarkWorkplaneLinkedPoints(string structureName, string workplaneName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        WorkingPlane workPlane = bso.WorkingPlaneTreeObject.GetStructureItem(workplaneName) as WorkingPlane;
                        if (workPlane != null)
                        {
                            int mark = 1;
                            // Points linked to the plane are marked in the same way as its
                            // objects, with 1 meaning mark.
                            retValue = BuildingStructureFunctionalities.markWorkplaneLinkedPoints(workPlane, mark) != 0;
                            Utils.FocusToAcad();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        #endregion

        #region Groups

        /// <summary>
        /// This method creates a new Group object with a specified name, as well as (if the check-out was done)
        /// a new node corresponding to the group. 
        /// </summary>
        /// <param name="groupName">The group name to be set for the new group.</param>
        /// <param name="folderName">This is the name of the folder that <paramref name="groupName"/> will be inserted.</param>
        /// <returns>The group that has been created.</returns>
        public static ObjectsGroup CreateGroup(string groupName, string folderName)
        {
            ObjectsGroup group = null;

            try
            {
                // The structure is always the active one. A group cannot be created in another
                // structure through this method.
                string structureName = ProjectExplorerInquirer.GetActiveStructureName();
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        // The group is written to the database before the tree node is placed and
                        // before the properties dialog opens. This order is why a cancelled dialog
                        // has to delete it again with DelFromDb.
                        group = ObjectsGroup.create(structure.GroupsTreeObject, groupName);

                        // Drop live to the folder - insert next to the selected folder and not in it.
                        DropNodeOn(structureName, TreeViewType.kGroup, groupName, folderName, true);

                        // When no structures control is available, the dialog is not shown and the
                        // new group is kept.
                        if (null != Utils.CurrentStructuresControl &&
                            !Utils.CurrentStructuresControl.ShowGroupProperties(groupName))
                        {
                            // delete the created group if the dialog is cancelled
                            group.DelFromDb();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            return group;
        }

        /// <summary>
        /// This method makes all the groups from the specified structure visible in the 3D view.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        public static void TurnAllGroupsOnOff(string structureName, bool turnOn)
        {
            try
            {
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        // Groups are switched without an undo or safe-code block, unlike levels
                        // and model views.
                        foreach (BuildingStructureItem item in structure.GroupsTreeObject.StructureItems)
                        {
                            ObjectsGroup group = item as ObjectsGroup;
                            if (null != group)
                                group.Visible = turnOn == true ? 1 : 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// This method adds elements selected in the 3D view to the specified group.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="groupName">The name of the group.</param>
        public static void AddElementsToGroup(string structureName, string groupName)
        {
            try
            {
                ObjectsGroup group = null;
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        group = structure.GroupsTreeObject.GetStructureItem(groupName) as ObjectsGroup;
                        if (null != group)
                        {
                            // The command is run only when the group exists in the named
                            // structure. It works on the current selection in the drawing.
                            CastorCommand.RunCommand("AstM11CommAddToGroup \"" + ToCommandArgument(groupName) + "\"");
                            // The group's current visibility is written again after elements are
                            // added, even though unchanged (TurnItemOnOff would skip it), so the
                            // newly attached elements follow the group's on or off state.
                            group.Visible = group.Visible;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// This method removes elements selected in the 3D view from the specified group.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="groupName">The name of the group.</param>
        public static void RemoveElementsFromGroup(string structureName, string groupName)
        {
            try
            {
                ObjectsGroup group = null;
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        group = structure.GroupsTreeObject.GetStructureItem(groupName) as ObjectsGroup;
                        if (null != group)
                        {
                            // As with adding, the group must exist in the named structure before
                            // the command runs on the current selection.
                            CastorCommand.RunCommand("AstM11CommRemoveFromGroup \"" + ToCommandArgument(groupName) + "\"");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// This method deletes the specified level.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="levelName">The name of the level.</param>
        /// <param name="deleteObjectsOnLevel">The value which indicates if the objects on the level should be deleted.</param>
        public static void DeleteLevel(string structureName, string levelName, bool deleteObjectsOnLevel)
        {
            try
            {
                LevelObject level = null;
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        level = structure.LevelTreeObject.GetStructureItem(levelName) as LevelObject;
                        if (null != level)
                        {
                            // The command receives Y to delete the objects on the level as well,
                            // or N to keep them.
                            string objectsOnLevel = deleteObjectsOnLevel ? "Y" : "N";
                            // The level is looked up first, so the command runs only for a name
                            // that exists in the named structure.
                            CastorCommand.RunCommand("AstM11CommDeleteLevel \"" + ToCommandArgument(levelName) + "\" " + objectsOnLevel);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// This method does a 'check-out' (equivalent of a refresh) on the selected group.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool CheckOutGroup(string structureName, string groupName)
        {
            bool retValue = false;

            try
            {
                // As in the other check-outs, safe code is opened without undo. CheckOutObject
                // suspends it again while the command runs.
                LocalTransactionManager.BeginSafeCode();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        ObjectsGroup group = bso.GroupsTreeObject.GetStructureItem(groupName) as ObjectsGroup;
                        if (group != null)
                        {
                            // Only this group's object is checked out completely, with partial set
                            // to false.
                            CheckOutObject(group.GetObjectId(), false);
                            retValue = true;
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method selects in the active structure all the objects from the specified group.
        /// </summary>
        /// <param name="structureName">The name of the structure containing the <paramref name="groupName"/>.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool SelectGroupElements(string structureName, string groupName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        ObjectsGroup group = bso.GroupsTreeObject.GetStructureItem(groupName) as ObjectsGroup;
                        if (group != null)
                        {
                            // A non-zero result from selectGroupsObjects counts as success.
                            retValue = BuildingStructureFunctionalities.selectGroupsObjects(group) != 0;
                            Utils.FocusToAcad();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method marks in the active structure all the objects from the specified group.
        /// This method does not select the objects.
        /// </summary>
        /// <param name="structureName">The name of the structure containing the <paramref name="groupName"/>.</param>
        /// <param name="groupName">The name of the group.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public static bool MarkGroupElements(string structureName, string groupName)
        {
            bool retValue = false;

            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        ObjectsGroup group = bso.GroupsTreeObject.GetStructureItem(groupName) as ObjectsGroup;
                        if (group != null)
                        {
                            int isMark = 1;
                            // The value 1 asks for the group's objects to be marked, not selected.
                            retValue = BuildingStructureFunctionalities.markGroupsObjects(group, isMark) != 0;
                            Utils.FocusToAcad();
                        }
                    }
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        #endregion

        #region Queries

        /// <summary>
        /// This method creates a new ObjectsQuery object with a specified name, as well as (if the check-out was done)
        /// a new node corresponding to the query. 
        /// </summary>
        /// <param name="queryName">The query name to be set for the new query.</param>
        /// <param name="folderName">This is the name of the folder that <paramref name="queryName"/> will be inserted.</param>
        /// <returns>The group that has been created.</returns>
        public static ObjectsQuery CreateQuery(string queryName, string folderName)
        {
            ObjectsQuery query = null;

            try
            {
                string structureName = ProjectExplorerInquirer.GetActiveStructureName();
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        // The query is created in the active structure's query tree before its
                        // node is moved next to folderName.
                        query = ObjectsQuery.create(structure.QueriesTreeObject, queryName);

                        // Drop live to the folder - insert next to the selected folder and not in it.
                        DropNodeOn(structureName, TreeViewType.kQuery, queryName, folderName, true);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }

            return query;
        }

        /// <summary>
        /// This method displays the properties of the specified query.
        /// </summary>
        /// <param name="queryName">The specified query name.</param>
        /// <param name="folderName">The name of the specified query folder.</param>
        /// <param name="nRunQuery">The value which indicate if the query will be run or not. </param>
        /// <param name="nResetData">The value which indicate if the data should be reset or not. </param>
        /// <returns>0 if there is a problem about the query, 1 otherwise.</returns>
        public static int ShowQueryProperties(string queryName, string folderName, int nRunQuery, int nResetData)
        {
            int retVal = 1;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // The arguments go in this order: the quoted query name, the run flag, the quoted
                // folder name and the reset flag. The two flags are written with ToString as plain
                // integers.
                CastorCommand.RunCommand("AstM4CommModelSelection \"" + ToCommandArgument(queryName) + "\" " + nRunQuery.ToString() + " \"" + ToCommandArgument(folderName) + "\" " + nResetData.ToString());

                Utils.FocusToAcad();

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retVal;
        }

        /// <summary>
        /// This method makes all the queries from the specified structure visible in the 3D view.
        /// </summary>
        /// <param name="structureName">The name of the structure.</param>
        /// <param name="turnOn">True to display the queries, false to make them no more visible..</param>
        public static void TurnAllQueriesOnOff(string structureName, bool turnOn)
        {
            try
            {
                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (null != bsoManager)
                {
                    BuildingStructureObject structure = bsoManager.ListObject.GetStructure(structureName);
                    if (null != structure)
                    {
                        // Queries are also switched outside any safe-code block, and any exception
                        // goes to Handle.
                        foreach (BuildingStructureItem item in structure.QueriesTreeObject.StructureItems)
                        {
                            ObjectsQuery query = item as ObjectsQuery;
                            if (null != query)
                                query.Visible = turnOn == true ? 1 : 0;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        #endregion

        #region Model views

        /// <summary>
        /// This method creates a ne model view for the current level.
        /// </summary>
        public static void CreateModelView()
        {
            try
            {
                // The model view is created by a drawing command that works from the drawing's
                // current state, and this method takes no arguments.
                CastorCommand.RunCommand("AstM11CommCreateModelView");
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// This method displays the properties of the current level model view.
        /// </summary>
        public static void ShowModelViewProperties()
        {
            try
            {
                CastorCommand.RunCommand("AstM4CommMultiEdit 1405"); //MODEL_VIEW_DLG
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        #endregion

        /// <summary>
        /// This method is used to make an item from the Atlas's treeview recognizable in the 3D view, by highlighting and makring it.
        /// </summary>
        /// <param name="structureName">The name of the current structure.</param>
        /// <param name="name">The name of the item to be selected.</param>
        /// <param name="type">Indicates the item's type.</param>
        /// <returns>true if successful, otherwise false.</returns>
        public static bool SelectObject(string structureName, string name, TreeViewItemType type)
        {
            bool retValue = false;
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // The object is found by structure, name and item type through
                // ProjectExplorerInquirer. A miss returns false and selects nothing.
                ConstructionElement ce = ProjectExplorerInquirer.GetObject(structureName, name, type);
                if (null != ce)
                {
                    // A non-zero return from selectObject counts as success.
                    retValue = BuildingStructureFunctionalities.selectObject(ce) != 0;
                }

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }

            return retValue;
        }

        /// <summary>
        /// This method does a check-out for the specified node.
        /// </summary>
        /// <param name="structureName">The name of the current structure.</param>
        /// <param name="name">The name of the node corresponding to the object we wish to check-out.</param>
        /// <param name="type">Indicates the type of the object we wish to check-out.</param>
        /// <param name="partialCO">Used if the check-out will be partial.</param>
        public static void CheckOutObject(string structureName, string name, TreeViewItemType type, bool partialCO)
        {
            try
            {
                LocalTransactionManager.BeginSafeCode();

                BuildingStructureManager bsoManager = BuildingStructureManager.getBuildingStructureManager();
                if (bsoManager != null)
                {
                    BuildingStructureObject bso = bsoManager.ListObject.GetStructure(structureName);
                    if (bso != null)
                    {
                        // A structure item checks out the structure object itself, and name is not
                        // used for it.
                        if (type == TreeViewItemType.kStructure)
                        {
                            CheckOutObject(bso.GetObjectId(), partialCO);
                        }
                        else
                        {
                            // Any other item type is resolved by name, and nothing is checked out
                            // when it is not found.
                            ConstructionElement ce = ProjectExplorerInquirer.GetObject(structureName, name, type);
                            if (ce != null)
                            {
                                CheckOutObject(ce.GetObjectId(), partialCO);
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
        }

        /// <summary>
        /// This method does a check-out for the specified node.
        /// </summary>
        /// <param name="id">the id of the node</param>
        /// <param name="partialCO">boolean used if the check-out will be partial</param>
        private static void CheckOutObject(ObjectId id, bool partialCO)
        {
            // A null id returns before safe code is suspended. This lets callers pass ids straight
            // from lookups that may find nothing, and the suspend/restart pair is then never
            // half-done.
            if (id == null)
                return;

            // Safe code is suspended while the command runs and restarted afterwards. If
            // RunCommand throws, RestartSafeCode is skipped and the exception goes to the caller's
            // catch block, which calls HandleSafeCode.
            LocalTransactionManager.SuspendSafeCode();
            string partialStr = partialCO ? "partial" : "complete";
            // The command line is built as the check-out mode ("partial" or "complete"), then
            // "nofilter singleID", then the object's old-style id. Only the mode word is quoted;
            // the id is appended as is.
            CastorCommand.RunCommand("AstM4XRefGetStructure \"" + partialStr + "\" nofilter singleID " + id.AsOldId());
            LocalTransactionManager.RestartSafeCode();
        }

        /// <summary>
        /// This method does a check-out for the specified group node.
        /// </summary>
        /// <param name="strGroupName">The name of the current group node.</param>
        /// <param name="partialCO">Boolean used if the check-out will be partial.</param>
        private static void CheckOutObjects(string strGroupName, bool partialCO)
        {
            LocalTransactionManager.SuspendSafeCode();

            string partialStr = partialCO ? "partial" : "complete";
            // Here the check-out is keyed by the quoted group name, not by an object id.
            CastorCommand.RunCommand("AstM4XRefGetStructure \"" + partialStr + "\" nofilter groupName \"" + ToCommandArgument(strGroupName) + "\"");

            LocalTransactionManager.RestartSafeCode();
        }

        /// <summary>
        /// Removes the characters that would end a quoted command argument or the command line itself.
        /// </summary>
        /// <param name="value">The value to be placed inside a quoted command argument.</param>
        /// <returns>The value without double quotes and line breaks.</returns>
        private static string ToCommandArgument(string value)
        {
            // A null or empty value always becomes "", so callers still emit an empty quoted
            // argument ("") rather than dropping the argument.
            if (string.IsNullOrEmpty(value))
                return "";

            // Removing double quotes and line breaks keeps the value inside one quoted command
            // argument. For example, the name ab"c with a trailing newline is sent as abc. Two
            // names that differ only in these characters therefore reach the command as the same
            // argument.
            return value.Replace("\"", "").Replace("\r", "").Replace("\n", "");
        }

        #region Drop

        /// <summary>
        /// This method does a drop of a folder @param sourceNodeName on a specified folder @param destinationNodeName.
        /// </summary>
        /// <param name="structureName">The name of the current structure.</param>
        /// <param name="tvType">Tree view item type.</param>
        /// <param name="sourceNodeName">The name of the folder we wish to do the drop.</param>
        /// <param name="destinationNodeName">The name of the destination folder.</param>
        /// <param name="dropBelow">Set to true if dropping below the <paramref name="destinationNodeName"/>, otherwise false.</param>
        public static void DropNodeOn(string structureName, TreeViewType tvType, string sourceNodeName, string destinationNodeName, bool dropBelow)
        {
            try
            {
                // The whole tree edit, including the final SetTreeRoot, runs in one undo-enabled
                // safe-code block.
                LocalTransactionManager.BeginSafeCodeUndo();

                // A null destination name becomes "" before the lookups, so GetTreeNode and
                // GetTreeParentNode always receive a string.
                if (destinationNodeName == null)
                    destinationNodeName = "";

                // find the source node
                BuildingStructureTreeObjectData root = ProjectExplorerInquirer.GetTreeRoot(structureName, tvType);
                BuildingStructureTreeObjectData sourceNode = ProjectExplorerInquirer.GetTreeNode(root, sourceNodeName);
                BuildingStructureTreeObjectData destinationNode = ProjectExplorerInquirer.GetTreeNode(root, destinationNodeName);

                // find the parent folders
                BuildingStructureTreeObjectData sourceParentNode = ProjectExplorerInquirer.GetTreeParentNode(root, sourceNodeName);
                BuildingStructureTreeObjectData destinationParentNode = ProjectExplorerInquirer.GetTreeParentNode(root, destinationNodeName);

                // The node is moved only when the source, the destination and the source's parent
                // are all found. Otherwise nothing in the tree changes, but SetTreeRoot still
                // writes the root back.
                if (null != sourceNode && null != destinationNode && null != sourceParentNode)
                {
                    // erase from parent
                    sourceParentNode.RemoveChild(sourceNode);

                    // A node with no RelatedObject is treated as a folder, so dropping onto it
                    // puts the source inside it. Dropping onto any other node puts the source
                    // beside it.
                    if (destinationNode.RelatedObject == null) // insert the node as a child
                    {
                        if (sourceNode.RelatedObject == null) // if the drag and drop was done on a folder
                        {
                            destinationNode.InsertChild(sourceNode, Utils.GetFolderInsertPosition(sourceNodeName, destinationNode)); // insert the folder alphabetical order
                        }
                        else // if the drag and drop was done on something else than a folder
                        {
                            // Groups use the type-aware insert-position overload, and every other
                            // item type uses the plain one. Only folders go through
                            // GetFolderInsertPosition.
                            destinationNode.InsertChild(sourceNode, tvType == TreeViewType.kGroup ? Utils.GetItemInsertPosition(sourceNodeName, destinationNode, tvType) : Utils.GetItemInsertPosition(sourceNodeName, destinationNode));// insert the group/element at the end of list
                        }

                    }
                    else // insert the node as a sibling
                    {
                        if (null != destinationParentNode)
                        {
                            int index = 0;
                            // find the index of the destination child
                            for (; index < destinationParentNode.Childs.Count; index++)
                            {
                                BuildingStructureTreeObjectData aNode = destinationParentNode.Childs[index];
                                // Siblings are matched by Name, so the first child with the
                                // destination's name fixes the index. If none matches, the loop
                                // ends with index equal to Childs.Count.
                                if (aNode.Name == destinationNode.Name)
                                    break;
                            }

                            // A dropped folder ignores dropBelow and the destination's position.
                            // Its slot among the siblings always comes from
                            // GetFolderInsertPosition.
                            if (sourceNode.RelatedObject == null) // if the drag and drop was done on a folder
                            {
                                destinationParentNode.InsertChild(sourceNode, Utils.GetFolderInsertPosition(sourceNodeName, destinationParentNode)); // insert the folder alphabetical order
                            }
                            else // if the drag and drop was done on something else than a folder
                            {
                                // With the destination at index 2, dropBelow inserts at 3, just
                                // after it. Without dropBelow the insert is at 2, which pushes the
                                // destination down one place.
                                if (dropBelow)
                                    destinationParentNode.InsertChild(sourceNode, index + 1); // for dropping below rather than above
                                else
                                    destinationParentNode.InsertChild(sourceNode, index);// insert after position the index in the layout: insert before the destination item
                            }
                        }
                    }
                }

                // update the root
                ProjectExplorerInquirer.SetTreeRoot(structureName, tvType, root);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        /// <summary>
        /// This method removes the specified node from the specified structure tree.
        /// </summary>
        /// <param name="structureName">The name of the structure to which the node belongs to.</param>
        /// <param name="tvType">The tree type.</param>
        /// <param name="nodeName">The name of the node to remove.</param>
        public static void RemoveTreeNode(string structureName, TreeViewType tvType, string nodeName)
        {
            try
            {
                LocalTransactionManager.BeginSafeCodeUndo();

                // find the source node
                BuildingStructureTreeObjectData root = ProjectExplorerInquirer.GetTreeRoot(structureName, tvType);
                // The lookup is by name within the root of the given tree type, so the same name
                // in another tree type is not touched.
                BuildingStructureTreeObjectData Node = ProjectExplorerInquirer.GetTreeNode(root, nodeName);

                // find the parent folders
                BuildingStructureTreeObjectData sourceParentNode = ProjectExplorerInquirer.GetTreeParentNode(root, nodeName);

                // The node is detached only when both it and its parent are found. A root-level
                // lookup that returns no parent leaves the tree as it was.
                if (null != Node && null != sourceParentNode)
                {
                    // erase from parent
                    sourceParentNode.RemoveChild(Node);
                }

                // update the root
                ProjectExplorerInquirer.SetTreeRoot(structureName, tvType, root);

                LocalTransactionManager.EndSafeCode();
            }
            catch (Exception ex)
            {
                ExceptionHandler.HandleSafeCode(ex);
            }
        }

        #endregion
    }
}
