/*
 * Declares the enumerations the project explorer shares: numbered string identifiers, folder
 * check-out states, link methods, the status bits a tree item can carry, and the kinds of items
 * and trees. The status values are single bits that WPFTreeViewItem ORs together into one integer.
 * The item and tree kinds are plain sequential values, and WPFTreeViewItem compares against them
 * to choose a header's text and icon.
 */
using Autodesk.AdvanceSteel.ProjectExplorer.Properties;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Every member has an explicit value, running consecutively from 28000 to 28134 in declaration
    /// order, so moving members around changes no number. A member added without a value gets the
    /// previous member's value plus one, which duplicates an existing number unless the member is
    /// added at the end.
    /// </summary>
    public enum Strings
    {
        //Windows strings
        StringProjectExplorer = 28000,
        StringStructures = 28001,
        StringWorkPlanes = 28002,
        StringModelViews = 28003,
        StringGroups = 28004,
        StringQueries = 28005,
        StringLevels = 28006,
        StringElevations = 28007,
        StringUsers = 28008,
        StringProperties = 28009,
        //Menu items
        StringAdd = 28010,
        StringErase = 28011,
        StringRename = 28012,
        StringJoin = 28013,
        StringSeparate = 28014,
        StringStructure = 28015,
        StringAddStructure = 28016,
        StringRemoveStructure = 28017,
        StringCreateLevel = 28018,
        StringCreateLevelBelow = 28019,
        StringCopyCurrentLevelAbove = 28020,
        StringCopyCurrentLevelBelow = 28021,
        StringCreateNewQuery = 28022,
        StringCreateNewGroup = 28023,
        StringNone = 28024,
        //LevelsPanel strings
        StringName = 28025,
        StringAltitude = 28026,
        StringHeight = 28027,
        StringBaseLevel = 28028,
        StringHelp = 28029,
        StringOK = 28030,
        StringCancel = 28031,
        StringLevel = 28032,
        StringLevelNameTooltip = 28033,
        StringAltitudeTooltip = 28034,
        StringHeightTooltip = 28035,
        StringBaseLevelTooltip = 28036,
        StringTopLevel = 28037,
        StringTopLevelTooltip = 28038,
        StringTopLevelHeight = 28039,
        StringTopLevelHeightTooltip = 28040,
        StringDeleteLevel = 28041,
        StringDeleteLevelsConfirmation = 28042,
        StringTopAltitude = 28043,
        StringBottomAltitude = 28044,
        StringHeight2 = 28045,
        StringBaseLevel2 = 28046,
        StringTopAltitudeTooltip = 28047,
        StringBottomAltitudeTooltip = 28048,
        StringLevelProperties = 28049,
        StringLevelCreation = 28050,
        StringActivateLevel = 28051,
        StringDeactivateLevel = 28052,
        StringLevelsPanelAlreadyCheackedOut = 28053,
        StringLevelsPanelCheckOutNotPossible = 28054,
        StringSelectElements = 28055,
        StringMarkElements = 28056,
        StringPartialCheckOut = 28057,
        StringCheckOut = 28058,
        StringCopyLevelAbove = 28059,
        StringCopyLevelBelow = 28060,
        StringCheckOutLevelError = 28061,
        StringPartiallyCheckOutLevelError = 28062,
        StringTurnOn = 28063,
        StringTurnOff = 28064,
        StringCreateFolder = 28065,
        StringNewFolder = 28066,
        StringFolderProperties = 28067,
        StringFolderNameTooltip = 28068,
        StringFolderCheckOutStatusTooltip = 28069,
        StringFolderCheckOutStatusAll = 28070,
        StringFolderCheckOutStatusNone = 28071,
        StringFolderCheckOutStatusSome = 28072,
        StringCheckOutFolderContents = 28073,
        StringCheckOutWarningTitle = 28074,
        StringCheckOutWarningText = 28075,
        StringDeleteFolderTitle = 28076,
        StringDeleteFolderText = 28077,
        StringNoName = 28078,
        StringSelectPlane = 28079,
        StringDeleteWorkingPlane = 28080,
        StringDeleteWorkingPlaneConfirmation = 28081,
        StringDeleteStructureTitle = 28082,
        StringDeleteStructureConfirmation = 28083,
        StringDeleteFolder = 28084,
        StringDeleteGroup = 28085,
        StringCreateWorkPlane = 28086,
        StringAddElements = 28087,
        StringRemoveElements = 28088,
        StringGroupProperties = 28089,
        StringGroupNameTooltip = 28090,
        StringCheckOutGroupError = 28091,
        StringPartiallyCheckOutGroupError = 28092,
        StringWorkPlaneAltitude = 28093,
        StringWorkPlaneAltitudeTooltip = 28094,
        StringWorkPlaneNameTooltip = 28095,
        StringAddToGroup = 28096,
        StringWorkPlaneAttachElements = 28097,
        StringWorkPlaneDetachElements = 28098,
        StringDeleteGroupConfirmation = 28099,
        StringShowAllElements = 28100,
        StringQuery = 28101,
        StringGroup = 28102,
        StringCreateQuery = 28103,
        StringDeleteQuery = 28104,
        StringQueryNameTooltip = 28105,
        StringQueryProperties = 28106,
        StringDeleteQueryConfirmation = 28107,
        StringShowAll = 28108,
        StringGroupsPanelAlreadyCheckedOut = 28109,
        StringQueriesPanelAlreadyCheckedOut = 28110,
        StringWorkPlaneProperties = 28111,
        StringCheckOutQueryError = 28112,
        StringPartiallyCheckOutQueryError = 28113,
        StringCheckOutWorkPlaneError = 28114,
        StringPartiallyCheckOutWorkPlaneError = 28115,
        StringDeleteModelView = 28116,
        StringDeleteModelViewConfirmation = 28117,
        StringCreateModelView = 28118,
        StringCheckOutModelViewError = 28119,
        StringPartiallyCheckOutModelViewError = 28120,
        StringModelViewProperties = 28121,
        StringModelViewNameTooltip = 28122,
        StringLinkMethod = 28123,
        StringLinkMethodTooltip = 28124,
        StringModelViewsPanelAlreadyCheckedOut = 28125,
        StringCreateNewModelView = 28126,
        StringExecuteQuery = 28127,
        StringShowModelViewBox = 28128,
        StringHideModelViewBox = 28129,
        StringMarkPoints = 28130,
        StringCheckOutStructureError = 28131,
        StringAddLevelAbove = 28132,
        StringAddLevelBelow = 28133,
        StringTurnOthersOn = 28134
    }

    /// <summary>
    /// Values are implicit and start at 0, so kNotConnected is also what an uninitialised field of
    /// this type holds.
    /// </summary>
    public enum FolderCheckOutStatus
    {
        kNotConnected,
        kAllCheckedOut,
        kNoneCheckedOut,
        kSomeCheckedOut
    }

    /// <summary>
    /// The values are implicit, 0 and 1, so they cannot be combined as bits.
    /// </summary>
    public enum LinkMethod
    {
        kByWcsZAxis,
        kByWcsXOYPlane
    }
    /// <summary>
    /// Each value is a distinct power of two, so several can be held at once in WPFTreeViewItem's
    /// integer status and tested with a bitwise AND. For example, kActive | kOn gives 0x0006, and
    /// 0x0006 &amp; kOn is nonzero. A new value has to take the next unused bit, 0x0040, or it
    /// would overlap an existing flag.
    /// </summary>
    public enum TreeViewItemStatus
    {
        /// <summary>
        /// The item constructor sets this bit for folder items. UpdateAccordingToStatus then draws
        /// a folder icon and ignores kOn, kReadOnly, kMarked and kActive.
        /// </summary>
        kFolder = 0x0001,
        kActive = 0x0002,
        kOn = 0x0004,
        kReadOnly = 0x0008,
        kMarked = 0x0010,
        kSelected = 0x0020
    }

    /// <summary>
    /// Describes a single item. It shares member names with TreeViewType but in a different order:
    /// kModelView is 2 here and 1 there, so converting one enum to the other by number gives the
    /// wrong member.
    /// </summary>
    public enum TreeViewItemType
    {
        kStructure,
        kLevel,
        kModelView,
        kQuery,
        kGroups,
        kWorkPlane,
        /// <summary>
        /// The WPFTreeViewItem constructor checks for this value to give the item the kFolder
        /// status bit.
        /// </summary>
        kFolder
    }

    /// <summary>
    /// Describes the tree as a whole. WPFTreeViewItem reads it from its parent tree and uses
    /// kStructure to choose between structure and view icons.
    /// </summary>
    public enum TreeViewType
    {
        kStructure,
        kModelView,
        kLevel,
        kQuery,
        kGroup,
        kWorkPlane
    }
}
