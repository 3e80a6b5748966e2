/*
 * Runs a WPF dialog that gathers the name, altitude, height and reference level for a new level in
 * the active structure, in either above or below mode. The constructor reads the level tree and
 * settings, fills the reference list filtered by mode, and seeds altitude as the reference
 * altitude plus or minus a default height. The height and altitude editors then keep each other in
 * step through paired ValueChanged and TextChanged handlers; ChangingHeight and ChangingAltitude
 * stop one update from echoing back, and ChangingSelection mutes handlers while the constructor or
 * a mode switch rebuilds controls. Three items added to the window's system menu control whether
 * direction and height are remembered in Utils between openings, or reset to defaults. After the
 * dialog closes with a true result, the caller reads LevelName, LevelHeight, LevelAltitude,
 * ReferenceLevel and IsCreateAbove.
 */
using System;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.DotNetRoots.DatabaseAccess;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Autodesk.AdvanceSteel.DotNetRoots;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
  /// <summary>
  /// Interaction logic for FormLevelCreation.xaml
  /// </summary>
  public partial class FormLevelCreation : Window
  {
    /// <summary>
    /// These Win32 menu calls take the HWND from Handle, so they are used only from Window_Loaded
    /// and WndProc, once the window has a native handle.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

    /// <summary>
    /// With MF_BYPOSITION, wPosition is a zero-based index into the menu rather than a command ID.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool InsertMenu(IntPtr hMenu,
                                          int wPosition,
                                          int wFlags,
                                          int wIDNewItem,
                                          string lpNewItem);

    /// <summary>
    /// Rewrites the item at a position in place; WndProc uses it with the same ID and text to
    /// redraw a toggle's check mark.
    /// </summary>
    [DllImport("user32.dll")]
    private static extern bool ModifyMenu(
      IntPtr hMnu,
      int uPosition,
      int uFlags,
      int uIDNewItem,
      string lpNewItem);

    /// <summary>
    /// WndProc compares incoming messages against WM_SYSCOMMAND, the message Windows sends when a
    /// system-menu item is picked.
    /// </summary>
    public const int WM_SYSCOMMAND = 0x112;
    /// <summary>
    /// Win32 menu flags, combined with OR in the insert and modify calls; MF_STRING and
    /// MF_UNCHECKED are zero, so a plain unchecked item is just MF_BYPOSITION.
    /// </summary>
    public const int MF_SEPARATOR = 0x800;
    public const int MF_BYPOSITION = 0x400;
    public const int MF_STRING = 0x0;
    public const int MF_CHECKED = 0x8;
    public const int MF_UNCHECKED = 0x0;
    /// <summary>
    /// Command IDs for the three custom items; they come back as wParam of WM_SYSCOMMAND, so they
    /// must stay distinct for the switch in WndProc to tell them apart.
    /// </summary>
    public const int _AboveBelowSysMenuID = 1000;
    public const int _HeightSysMenuID = 1001;
    public const int _UseDefaultsSysMenuID = 1002;

    /// <summary>
    /// A new WindowInteropHelper is built on each read; its HWND is zero until the window's native
    /// source exists.
    /// </summary>
    public IntPtr Handle
    {
      get {

        return new WindowInteropHelper(this).Handle;
      }
    }

    void Window_Loaded(object sender, RoutedEventArgs e)
    {
      IntPtr hMenu = GetSystemMenu(Handle, false);

      // Adds a separator and three items at positions 5 to 8; positions 6 and 7 are reused by the
      // ModifyMenu calls in WndProc and must stay in step with these inserts.
      InsertMenu(hMenu, 5, MF_BYPOSITION | MF_SEPARATOR, 0, String.Empty);
      // Each toggle starts checked when its Utils flag is set, so the menu shows what was
      // remembered from earlier openings.
      InsertMenu(hMenu, 6, MF_BYPOSITION | (Utils.HoldCreateAbove ? MF_CHECKED : 0), _AboveBelowSysMenuID, "Create above/below");
      InsertMenu(hMenu, 7, MF_BYPOSITION | (Utils.HoldHeight ? MF_CHECKED : 0), _HeightSysMenuID, "Height");
      InsertMenu(hMenu, 8, MF_BYPOSITION, _UseDefaultsSysMenuID, "Use defaults");
      // Hooking here, after the HWND exists, routes system-menu commands to WndProc.
      HwndSource.FromHwnd(Handle).AddHook(new HwndSourceHook(WndProc));
    }

    /// <summary>
    /// Acts only on WM_SYSCOMMAND carrying one of the three custom IDs. A toggle flips its static
    /// Utils flag and redraws the item at the same position, so a checked Height item becomes
    /// unchecked and HoldHeight becomes false. Setting handled keeps default processing out of
    /// these commands; all other messages pass through, and zero is returned in every case.
    /// </summary>
    IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
      if (msg == WM_SYSCOMMAND)
      {
        IntPtr hMenu = GetSystemMenu(Handle, false);
        switch (wParam.ToInt32())
        {
          case _AboveBelowSysMenuID:
            Utils.HoldCreateAbove = !Utils.HoldCreateAbove;
            ModifyMenu(hMenu, 6, MF_BYPOSITION | (Utils.HoldCreateAbove ? MF_CHECKED : 0), _AboveBelowSysMenuID, "Create above/below");
            handled = true;
            break;
          case _HeightSysMenuID:
            Utils.HoldHeight = !Utils.HoldHeight;
            ModifyMenu(hMenu, 7, MF_BYPOSITION | (Utils.HoldHeight ? MF_CHECKED : 0), _HeightSysMenuID, "Height");
            handled = true;
            break;
          case _UseDefaultsSysMenuID:
            // Resets heights and switches to above mode; the two toggle flags are left as they
            // are.
            UseDefaults();
            handled = true;
            break;
        }
      }

      return IntPtr.Zero;
    }

    /// <summary>
    /// Order matters here. ChangingSelection is raised first so radio and selection handlers firing
    /// while controls are filled return early. It is lowered only at the very end, after the value
    /// handlers are attached. A null or empty referenceLevelName means no reference;
    /// currentLevelIndex only feeds the suggested name.
    /// </summary>
    public FormLevelCreation(string referenceLevelName, int currentLevelIndex, string currentBSOName, bool createAbove)
    {
      ChangingSelection = true;
      string strCurrentBsoName = ProjectExplorerInquirer.GetActiveStructureName();
      // Every level name in the structure; ControlNameValue_TextChanged checks new names against
      // this list to reject duplicates.
      AllTreeItems = ProjectExplorerInquirer.GetAllItems(strCurrentBsoName, TreeViewType.kLevel);

      InitializeComponent();
      // System-menu setup waits for Loaded because Handle has no window before then.
      this.Loaded += Window_Loaded;

      RadioLevelAbove.IsEnabled = true;
      RadioLevelBelow.IsEnabled = true;
      CurrentBSOName = strCurrentBsoName;
      // The remembered direction and height are used only when their system-menu toggles are on.
      // Otherwise the dialog starts in the caller's direction and with the settings default.
      if (Utils.HoldCreateAbove)
        CreateAbove = Utils.lastLevelAbove;
      else
        CreateAbove = createAbove;

      if (Utils.HoldHeight)
        DefaultHeight = Utils.FormLevelCreationDefaultHeight;
      else
        DefaultHeight = AstorSettings.Instance.GetDefaultDouble("C0_LevelHeight");

      // Any Checked handler raised by these assignments returns at once, because ChangingSelection
      // is still true.
      RadioLevelAbove.IsChecked = CreateAbove;
      RadioLevelBelow.IsChecked = (CreateAbove == true) ? false : true;
      // Must run after CreateAbove is set, because it picks base-level or top-level captions from
      // it, and before the name is built, because it sets DefaultLevelName.
      InitializeGUI();


      if (CreateAbove == true)
        ImageLevelCreation.Source = Utils.GetImageFromResource("CreateLevelAboveForm", this);
      else
        ImageLevelCreation.Source = Utils.GetImageFromResource("CreateLevelBelowForm", this);

      // For example, index 3 with the default prompt gives "Level 3".
      ControlNameValue.Text = DefaultLevelName + " " + currentLevelIndex.ToString();
      {
        // The reference list depends on direction: above mode leaves out levels for which
        // LevelIsABaseLevel is true, and below mode leaves out those for which LevelHasABaseLevel
        // is true.
        List<string> allItems = new List<string>();
        ProjectExplorerInquirer.GetSubItems(ProjectExplorerInquirer.GetTreeRoot(CurrentBSOName, TreeViewType.kLevel), false, true, ref allItems);
        ControlReferenceLevelValue.Items.Clear();
        if (allItems != null)
        {
          foreach (string item in allItems)
          {
            if (CreateAbove)
            {
              if (!ProjectExplorerInquirer.LevelIsABaseLevel(strCurrentBsoName, item))
                ControlReferenceLevelValue.Items.Add(item);
            }
            else
            {
              if (!ProjectExplorerInquirer.LevelHasABaseLevel(strCurrentBsoName, item))
                ControlReferenceLevelValue.Items.Add(item);
            }
          }
        }
      }
      // The none entry is always appended last, and its localized text is the value compared
      // against elsewhere to mean no reference.
      NoReferenceLevel = Utils.ReadPrompt(Strings.StringNone, "<None>");
      ControlReferenceLevelValue.Items.Add(NoReferenceLevel);

      // Both per-mode memories start at the caller's reference, so the first switch of direction
      // tries to reselect it.
      if (string.IsNullOrEmpty(referenceLevelName))
      {
        ControlReferenceLevelValue.SelectedItem = NoReferenceLevel;
        PreviousLvlAboveBaseLevel = NoReferenceLevel;
        PreviousLvlBelowBaseLevel = NoReferenceLevel;
      }
      else
      {
        ControlReferenceLevelValue.SelectedItem = referenceLevelName;
        PreviousLvlAboveBaseLevel = referenceLevelName;
        PreviousLvlBelowBaseLevel = referenceLevelName;
      }

      // If the requested name was filtered out, nothing is selected, so the first item is taken;
      // the list always holds at least the none entry, so Items[0] exists.
      if (ControlReferenceLevelValue.SelectedItem == null)
        ControlReferenceLevelValue.SelectedItem = ControlReferenceLevelValue.Items[0] as string;

      string refLevelName = ControlReferenceLevelValue.SelectedItem as string;
      ControlReferenceLevelValue.SelectedValue = refLevelName;

      // The reference altitude is read only when its plane is parallel to XoY; otherwise it stays
      // 0.0. The inquirer queries run between BeginSafeCode and EndSafeCode, the same pairing used
      // throughout the class.
      bool bParallel = false;
      double dRefLevelAltitude = 0.0;
      LocalTransactionManager.BeginSafeCode();
      bParallel = ProjectExplorerInquirer.IsLevelPlaneParallelWithXoY(CurrentBSOName, refLevelName);
      if (bParallel == true)
        ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, refLevelName, out dRefLevelAltitude);
      ReferenceLevelAltitude = dRefLevelAltitude;
      LocalTransactionManager.EndSafeCode();

      // Height is kept non-negative; direction comes from CreateAbove, not from the sign.
      ControlHeightValue.AllowNegativeValues = false;
      // With no reference, or one whose plane is not parallel, height has no meaning, so it is
      // zeroed, disabled and blanked. Otherwise, a reference at 3000 with default height 3500
      // gives altitude 6500 above or -500 below.
      if ((refLevelName == NoReferenceLevel) || (bParallel == false))
      {
        ControlAltitudeValue.DoubleValue = 0.0;
        ControlHeightValue.DoubleValue = 0.0;
        ControlHeightValue.IsEnabled = false;
        ControlHeightValue.Empty();
      }
      else
      {
        if (CreateAbove)
          ControlAltitudeValue.DoubleValue = dRefLevelAltitude + DefaultHeight;
        else
          ControlAltitudeValue.DoubleValue = dRefLevelAltitude - DefaultHeight;
        ControlHeightValue.DoubleValue = DefaultHeight;
      }
      // The current values and both per-mode heights are captured before the change handlers are
      // attached; the handlers fall back to these when they revert bad input.
      CurrentHeight = ControlHeightValue.DoubleValue;
      PreviousLvlAboveHeight = CurrentHeight;
      PreviousLvlBelowHeight = CurrentHeight;
      CurrentAltitude = ControlAltitudeValue.DoubleValue;
      // The handlers are attached only after the editors are seeded, so seeding does not set off
      // the coupled updates.
      ControlAltitudeValue.TextChanged += ControlAltitudeValue_TextChanged;
      ControlHeightValue.TextChanged += ControlHeightValue_TextChanged;
      ControlAltitudeValue.ValueChanged += ControlAltitudeValue_ValueChanged;
      ControlHeightValue.ValueChanged += ControlHeightValue_ValueChanged;
      {
        IsParallel = bParallel;
        SelectedItem = refLevelName;
        // From here on, selection and radio changes run their handlers.
        ChangingSelection = false;
      }
    }
    /// <summary>
    /// Trimmed the same way the duplicate check trims, so the returned name is the one that was
    /// validated.
    /// </summary>
    public string LevelName { get { return ControlNameValue.Text.Trim(); } }

    /// <summary>
    /// These return the last values stored by the handlers, which the handlers keep non-negative
    /// for height.
    /// </summary>
    public double LevelHeight { get { return CurrentHeight; } }

    public double LevelAltitude { get { return CurrentAltitude; } }

    public string ReferenceLevel
    {
      get
      {
        // Returns an empty string for the none entry, so callers test for an empty name rather
        // than the localized text; a selection is always present because the constructor and mode
        // switches fall back to the first item.
        if (NoReferenceLevel == ControlReferenceLevelValue.SelectedValue.ToString())
          return "";
        return ControlReferenceLevelValue.SelectedValue.ToString();
      }
    }

    public bool IsCreateAbove()
    {
      return CreateAbove;
    }

    /// <summary>
    /// Loads localized captions, each with an English fallback. On an exception, ExceptionHandler
    /// receives it and the captions after the failing line keep their XAML values.
    /// </summary>
    private void InitializeGUI()
    {
      try
      {
        Title = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringLevelCreation, "Create level"));
        ControlNameText.Text = Utils.ReadPrompt(Strings.StringName, "Name");
        ControlAltitudeText.Text = Utils.ReadPrompt(Strings.StringAltitude, "1. Altitude");
        if (CreateAbove)
        {
          ControlHeightText.Text = Utils.ReadPrompt(Strings.StringHeight, "2. Height");
          ControlReferenceLevelText.Text = Utils.ReadPrompt(Strings.StringBaseLevel, "3. Base level");
          ControlReferenceLevelText.ToolTip = Utils.ReadPrompt(Strings.StringBaseLevelTooltip, "A level used as reference for the current level.");
          ControlHeightText.ToolTip = Utils.ReadPrompt(Strings.StringHeightTooltip, "The distance from this level main workplane to the workplane of the Base Level.");
        }
        else
        {
          ControlHeightText.Text = Utils.ReadPrompt(Strings.StringTopLevelHeight, "2. Top level height");
          ControlReferenceLevelText.Text = Utils.ReadPrompt(Strings.StringTopLevel, "3. Top level");
          ControlReferenceLevelText.ToolTip = Utils.ReadPrompt(Strings.StringTopLevelTooltip, "A level used as reference for the current level.");
          ControlHeightText.ToolTip = Utils.ReadPrompt(Strings.StringTopLevelHeightTooltip, "The distance from this level main workplane to the workplane of the level above.");
        }
        buttonOK.Content = Utils.ReadPrompt(Strings.StringOK, "_OK");
        buttonCancel.Content = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");
        buttonHelp.Content = Utils.ReadPrompt(Strings.StringHelp, "_Help");
        // DefaultLevelName is static and is set only here, so the constructor reads it to build
        // the suggested name only after this call.
        DefaultLevelName = Utils.ReadPrompt(Strings.StringLevel, "Level");
        RadioLevelAbove.Content = Utils.ReadPrompt(Strings.StringAddLevelAbove, "Add level above the building");
        RadioLevelBelow.Content = Utils.ReadPrompt(Strings.StringAddLevelBelow, "Add level below the building");
        ControlNameText.ToolTip = Utils.ReadPrompt(Strings.StringLevelNameTooltip, "The name of the level");
        ControlAltitudeText.ToolTip = Utils.ReadPrompt(Strings.StringAltitudeTooltip, "The distance from this level main workplane to the WCS origin.");
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
    }

    /// <summary>
    /// Loads the settings height into both per-mode memories, then runs the above-mode switch
    /// directly and checks the above radio. Passing null arguments works because that switch only
    /// forwards them to ControlHeightValue_ValueChanged, which tests e for null.
    /// </summary>
    private void UseDefaults()
    {
      DefaultHeight = AstorSettings.Instance.GetDefaultDouble("C0_LevelHeight");
      PreviousLvlAboveHeight = DefaultHeight;
      PreviousLvlBelowHeight = DefaultHeight;
      RadioLevelAbove_Checked(null, null);
      RadioLevelAbove.IsChecked = true;
    }

    /// <summary>
    /// Stores the confirmed height only while the Height toggle is on. A zero height, which is left
    /// when no reference is chosen, stores the settings default instead, so the next opening does
    /// not start from zero.
    /// </summary>
    private void SetDefaultHeight(double newDefHeight)
    {
      if (Utils.HoldHeight == false)
        return;

      if (newDefHeight == 0.0)
      {
        Utils.FormLevelCreationDefaultHeight = AstorSettings.Instance.GetDefaultDouble("C0_LevelHeight");
      }
      else
        Utils.FormLevelCreationDefaultHeight = newDefHeight;
    }

    /// <summary>
    /// Stores the direction only while its toggle is on; the constructor reads it back under the
    /// same condition.
    /// </summary>
    private void SetDefaultCreateAbove (bool newDefCreateAbove)
    {
      if (Utils.HoldCreateAbove == false)
        return;
      Utils.lastLevelAbove = newDefCreateAbove;
    }
    /// <summary>
    /// The remembered direction and height are written only on OK. DialogResult is set before Close
    /// so the dialog reports true to its caller.
    /// </summary>
    private void buttonOK_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DialogResult = true;
        SetDefaultCreateAbove(CreateAbove);
        SetDefaultHeight(CurrentHeight);
        Close();
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    private void buttonCancel_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        DialogResult = false;
        Close();
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Switches to above mode. While ChangingSelection is raised, it unchecks the other radio,
    /// swaps the image and caption, and rebuilds the list from levels for which LevelIsABaseLevel
    /// is false, plus the none entry. Next it restores the last above-mode reference, or the first
    /// item if that reference is gone, and loads the last above-mode height so that
    /// ControlHeightValue_ValueChanged recomputes altitude from it. It returns at once while
    /// another rebuild is under way.
    /// </summary>
    private void RadioLevelAbove_Checked(object sender, RoutedEventArgs e)
    {
      if (ChangingSelection)
        return;
      LocalTransactionManager.BeginSafeCode();
      ChangingSelection = true;
      RadioLevelBelow.IsChecked = false;
      ImageLevelCreation.Source = Utils.GetImageFromResource("CreateLevelAboveForm", this);
      CreateAbove = true;
      ControlReferenceLevelText.Text = Utils.ReadPrompt(Strings.StringBaseLevel, "3. Base level");
      List<string> allItems = new List<string>();
      ProjectExplorerInquirer.GetSubItems(ProjectExplorerInquirer.GetTreeRoot(CurrentBSOName, TreeViewType.kLevel), false, true, ref allItems);
      ControlReferenceLevelValue.Items.Clear();
      if (allItems != null)
      {
        foreach (string item in allItems)
        {
          if (!ProjectExplorerInquirer.LevelIsABaseLevel(ProjectExplorerInquirer.GetActiveStructureName(), item))
            ControlReferenceLevelValue.Items.Add(item);
        }
      }
      NoReferenceLevel = Utils.ReadPrompt(Strings.StringNone, "<None>");
      ControlReferenceLevelValue.Items.Add(NoReferenceLevel);
      // Selecting a name that is no longer listed leaves SelectedItem null, which the next check
      // catches.
      ControlReferenceLevelValue.SelectedItem = PreviousLvlAboveBaseLevel;
      if (ControlReferenceLevelValue.SelectedItem == null)
        ControlReferenceLevelValue.SelectedItem = ControlReferenceLevelValue.Items[0] as string;

      ControlHeightValue.DoubleValue = PreviousLvlAboveHeight;
      // Recomputes altitude from the restored height; e may be null when the call comes from
      // UseDefaults.
      ControlHeightValue_ValueChanged(sender, e);
      // Height is editable only against a real reference.
      if ((ControlReferenceLevelValue.SelectedItem as string) == NoReferenceLevel)
        ControlHeightValue.IsEnabled = false;
      else
        ControlHeightValue.IsEnabled = true;
      ChangingSelection = false;
      LocalTransactionManager.EndSafeCode();
    }

    /// <summary>
    /// Mirror of RadioLevelAbove_Checked for below mode. It uses the top-level caption, filters
    /// with LevelHasABaseLevel, and restores the below-mode reference and height, so each direction
    /// keeps its own last choice.
    /// </summary>
    private void RadioLevelBelow_Checked(object sender, RoutedEventArgs e)
    {
      if (ChangingSelection)
        return;
      LocalTransactionManager.BeginSafeCode();
      ChangingSelection = true;
      RadioLevelAbove.IsChecked = false;
      ImageLevelCreation.Source = Utils.GetImageFromResource("CreateLevelBelowForm", this);
      CreateAbove = false;
      ControlReferenceLevelText.Text = Utils.ReadPrompt(Strings.StringTopLevel, "3. Top level");
      List<string> allItems = new List<string>();
      ProjectExplorerInquirer.GetSubItems(ProjectExplorerInquirer.GetTreeRoot(CurrentBSOName, TreeViewType.kLevel), false, true, ref allItems);
      ControlReferenceLevelValue.Items.Clear();
      if (allItems != null)
      {
        foreach (string item in allItems)
        {
          if (!ProjectExplorerInquirer.LevelHasABaseLevel(ProjectExplorerInquirer.GetActiveStructureName(), item))
            ControlReferenceLevelValue.Items.Add(item);
        }
      }
      NoReferenceLevel = Utils.ReadPrompt(Strings.StringNone, "<None>");
      ControlReferenceLevelValue.Items.Add(NoReferenceLevel);
      ControlReferenceLevelValue.SelectedItem = PreviousLvlBelowBaseLevel;
      if (ControlReferenceLevelValue.SelectedItem == null)
        ControlReferenceLevelValue.SelectedItem = ControlReferenceLevelValue.Items[0] as string;

      ControlHeightValue.DoubleValue = PreviousLvlBelowHeight;
      ControlHeightValue_ValueChanged(sender, e);
      if ((ControlReferenceLevelValue.SelectedItem as string) == NoReferenceLevel)
        ControlHeightValue.IsEnabled = false;
      else
        ControlHeightValue.IsEnabled = true;
      ChangingSelection = false;
      LocalTransactionManager.EndSafeCode();
    }

    private void buttonHelp_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Opens this dialog's help topic; failures go to ExceptionHandler.
        AstHelp.showOnlineHelp(null, "_ProjectExplorer_Create_Level");
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Enables OK only for a name that is non-empty after trimming and not already in AllTreeItems.
    /// For example, " Level 2 " is rejected when "Level 2" exists, while "level 2" passes because
    /// List.Contains compares strings case-sensitively. The null checks let the handler return
    /// quietly if it fires before both named controls exist.
    /// </summary>
    private void ControlNameValue_TextChanged(object sender, TextChangedEventArgs e)
    {
      try
      {
        if ((ControlReferenceLevelValue != null) && (ControlNameValue != null))
        {
          if (string.IsNullOrEmpty(ControlNameValue.Text) == false)
          {
            string newName = ControlNameValue.Text.Trim();
            if ((string.IsNullOrEmpty(newName) == false) && (AllTreeItems.Contains(newName) == false))
              buttonOK.IsEnabled = true;
            else
              buttonOK.IsEnabled = false;
          }
          else
            buttonOK.IsEnabled = false;
        }
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Recomputes height from the new reference and keeps the level's altitude where it can. In
    /// above mode, a reference higher than LevelAltitude lifts the altitude to it with height 0;
    /// otherwise height is altitude minus reference, so 6500 over 3000 gives 3500. Below mode is
    /// the mirror: a lower reference pulls the altitude down to it with height 0, and otherwise
    /// height is reference minus altitude. The outcome and the selection go into the current mode's
    /// memory.
    /// </summary>
    private void ControlReferenceLevelValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      try
      {
        if (ChangingSelection)
          return;
        string refName = ControlReferenceLevelValue.SelectedValue.ToString();
        bool bParallel = false;
        LocalTransactionManager.BeginSafeCode();
        bParallel = ProjectExplorerInquirer.IsLevelPlaneParallelWithXoY(CurrentBSOName, refName);
        // No reference, or a plane that is not parallel, disables and blanks height, just as the
        // constructor does.
        if ((refName == NoReferenceLevel) || (bParallel == false))
        {
          ControlHeightValue.DoubleValue = 0.0;
          ControlHeightValue.IsEnabled = false;
          ControlHeightValue.Empty();
        }
        else
        {
          ControlHeightValue.IsEnabled = true;
          double refAltitude = 0.0;
          if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, refName, out refAltitude))
          {
            if (CreateAbove)
            {
              if (refAltitude > LevelAltitude)
              {
                ControlHeightValue.DoubleValue = 0.0;
                ControlAltitudeValue.DoubleValue = refAltitude;
              }
              else
                ControlHeightValue.DoubleValue = LevelAltitude - refAltitude;
            }
            else
            {
              if (refAltitude < LevelAltitude)
              {
                ControlHeightValue.DoubleValue = 0.0;
                ControlAltitudeValue.DoubleValue = refAltitude;
              }
              else
                ControlHeightValue.DoubleValue = refAltitude - LevelAltitude;
            }
          }
        }
        // These are read back from the editors so the stored state matches what is shown.
        CurrentHeight = ControlHeightValue.DoubleValue;
        CurrentAltitude = ControlAltitudeValue.DoubleValue;
        if (CreateAbove)
        {
          PreviousLvlAboveBaseLevel = ControlReferenceLevelValue.SelectedItem as string;
          PreviousLvlAboveHeight = ControlHeightValue.DoubleValue;
        }
        else
        {
          PreviousLvlBelowBaseLevel = ControlReferenceLevelValue.SelectedItem as string;
          PreviousLvlBelowHeight = ControlHeightValue.DoubleValue;
        }
        LocalTransactionManager.EndSafeCode();
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Drives altitude from height. A non-negative height gives the reference altitude plus or
    /// minus the height, so reference 3000 and height 1200 give 4200 above or 1800 below. A
    /// negative height is replaced by the last accepted CurrentHeight. ChangingHeight stays raised
    /// for the duration so the altitude handlers do not write back, and this handler returns at
    /// once while ChangingAltitude is set. If GetLevelAltitude reports failure, altitude is left as
    /// it is.
    /// </summary>
    private void ControlHeightValue_ValueChanged(object sender, RoutedEventArgs e)
    {
      try
      {
        if (ChangingAltitude || (ControlReferenceLevelValue == null) || (ControlAltitudeValue == null) || (ControlHeightValue == null))
          return;
        ChangingHeight = true;
        LocalTransactionManager.BeginSafeCode();

        if (ControlHeightValue.DoubleValue >= 0.0)
        {
          double refAltitude = 0.0;
          string refName = ControlReferenceLevelValue.SelectedValue.ToString();
          if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, refName, out refAltitude))
          {
            if (CreateAbove)
              ControlAltitudeValue.DoubleValue = refAltitude + ControlHeightValue.DoubleValue;
            else
              ControlAltitudeValue.DoubleValue = refAltitude - ControlHeightValue.DoubleValue;
          }
        }
        else
          ControlHeightValue.DoubleValue = CurrentHeight;
        CurrentHeight = ControlHeightValue.DoubleValue;
        CurrentAltitude = ControlAltitudeValue.DoubleValue;
        if (CreateAbove)
        {
          PreviousLvlAboveHeight = ControlHeightValue.DoubleValue;
        }
        else
        {
          PreviousLvlBelowHeight = ControlHeightValue.DoubleValue;
        }
        LocalTransactionManager.EndSafeCode();
        ChangingHeight = false;
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      // e is null when this is reached from UseDefaults through the mode switch.
      if (e != null)
        e.Handled = true;
    }

    /// <summary>
    /// Drives height from altitude and rejects an altitude on the wrong side of the reference by
    /// restoring CurrentAltitude. Above mode accepts an altitude at or over the reference, with
    /// height equal to altitude minus reference. Below mode accepts only one strictly under it,
    /// with height equal to reference minus altitude. So below a reference at 3000, altitude 500
    /// gives height 2500, while 3000 or 3200 reverts.
    /// </summary>
    private void ControlAltitudeValue_ValueChanged(object sender, RoutedEventArgs e)
    {
      try
      {
        if (ChangingHeight || (ControlReferenceLevelValue == null) || (ControlAltitudeValue == null) || (ControlHeightValue == null))
          return;
        ChangingAltitude = true;
        LocalTransactionManager.BeginSafeCode();

        double refAltitude = 0.0;
        string refName = ControlReferenceLevelValue.SelectedValue.ToString();
        if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, refName, out refAltitude))
        {
          if (CreateAbove)
          {
            if (refAltitude > ControlAltitudeValue.DoubleValue)
            {
              ControlAltitudeValue.DoubleValue = CurrentAltitude;
            }
            else
            {
              ControlHeightValue.DoubleValue = ControlAltitudeValue.DoubleValue - refAltitude;
            }
          }
          else
          {
            if (refAltitude > ControlAltitudeValue.DoubleValue)
            {
              ControlHeightValue.DoubleValue = refAltitude - ControlAltitudeValue.DoubleValue;
            }
            else
            {
              ControlAltitudeValue.DoubleValue = CurrentAltitude;
            }
          }
        }
        CurrentHeight = ControlHeightValue.DoubleValue;
        CurrentAltitude = ControlAltitudeValue.DoubleValue;
        if (CreateAbove)
        {
          PreviousLvlAboveHeight = ControlHeightValue.DoubleValue;
        }
        else
        {
          PreviousLvlBelowHeight = ControlHeightValue.DoubleValue;
        }
        LocalTransactionManager.EndSafeCode();
        ChangingAltitude = false;
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Text-level twin of ControlHeightValue_ValueChanged, with the same altitude rule and the same
    /// revert of a negative height. It records only the per-mode height memory, and CurrentHeight
    /// and CurrentAltitude are updated on the ValueChanged path.
    /// </summary>
    private void ControlHeightValue_TextChanged(object sender, TextChangedEventArgs e)
    {
      try
      {
        if (ChangingAltitude || (ControlReferenceLevelValue == null) || (ControlAltitudeValue == null) || (ControlHeightValue == null))
          return;
        ChangingHeight = true;
        LocalTransactionManager.BeginSafeCode();

        if (ControlHeightValue.DoubleValue >= 0.0)
        {
          double refAltitude = 0.0;
          string refName = ControlReferenceLevelValue.SelectedValue.ToString();
          if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, refName, out refAltitude))
          {
            if (CreateAbove)
              ControlAltitudeValue.DoubleValue = refAltitude + ControlHeightValue.DoubleValue;
            else
              ControlAltitudeValue.DoubleValue = refAltitude - ControlHeightValue.DoubleValue;
          }
        }
        else
          ControlHeightValue.DoubleValue = CurrentHeight;
        if (CreateAbove)
        {
          PreviousLvlAboveHeight = ControlHeightValue.DoubleValue;
        }
        else
        {
          PreviousLvlBelowHeight = ControlHeightValue.DoubleValue;
        }
        LocalTransactionManager.EndSafeCode();
        ChangingHeight = false;
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }

    /// <summary>
    /// Text-level twin of ControlAltitudeValue_ValueChanged. It updates height only when the typed
    /// altitude is on the allowed side of the reference: at or above it in above mode, strictly
    /// below it in below mode. Otherwise height is left unchanged.
    /// </summary>
    private void ControlAltitudeValue_TextChanged(object sender, TextChangedEventArgs e)
    {
      try
      {
        if (ChangingHeight || (ControlReferenceLevelValue == null) || (ControlAltitudeValue == null) || (ControlHeightValue == null))
          return;
        ChangingAltitude = true;
        LocalTransactionManager.BeginSafeCode();

        double refAltitude = 0.0;
        string refName = ControlReferenceLevelValue.SelectedValue.ToString();
        if (ProjectExplorerInquirer.GetLevelAltitude(CurrentBSOName, refName, out refAltitude))
        {
          if (CreateAbove)
          {
            if (refAltitude <= ControlAltitudeValue.DoubleValue)
            {
              ControlHeightValue.DoubleValue = ControlAltitudeValue.DoubleValue - refAltitude;
            }
          }
          else
          {
            if (refAltitude > ControlAltitudeValue.DoubleValue)
            {
              ControlHeightValue.DoubleValue = refAltitude - ControlAltitudeValue.DoubleValue;
            }
          }
        }
        if (CreateAbove)
        {
          PreviousLvlAboveHeight = ControlHeightValue.DoubleValue;
        }
        else
        {
          PreviousLvlBelowHeight = ControlHeightValue.DoubleValue;
        }
        LocalTransactionManager.EndSafeCode();
        ChangingAltitude = false;
      }
      catch (System.Exception ex)
      {
        ExceptionHandler.Handle(ex);
      }
      e.Handled = true;
    }
    /// <summary>
    /// Static, so it is shared by all instances; it holds the localized none entry that selections
    /// are compared against.
    /// </summary>
    private static string NoReferenceLevel;
    private string CurrentBSOName;
    private double DefaultHeight;
    /// <summary>
    /// Static current direction, rewritten by each constructor and each mode switch, and returned
    /// by IsCreateAbove.
    /// </summary>
    private static bool CreateAbove;
    /// <summary>
    /// Last accepted altitude and height; the value handlers revert bad input to these, and the
    /// public properties return them.
    /// </summary>
    private double CurrentAltitude;
    private double CurrentHeight;
    private List<string> AllTreeItems;
    /// <summary>
    /// Re-entrancy guards: ChangingHeight is raised while height drives altitude and
    /// ChangingAltitude while altitude drives height, so each pair of handlers skips the other's
    /// echo.
    /// </summary>
    private bool ChangingAltitude;
    private bool ChangingHeight;
    private double ReferenceLevelAltitude;
    private bool IsParallel;
    private string SelectedItem;
    /// <summary>
    /// Mutes the radio and selection handlers while the constructor or a mode switch fills
    /// controls.
    /// </summary>
    private bool ChangingSelection;
    /// <summary>
    /// Per-direction memory of the last height and reference, so switching between above and below
    /// restores each side's previous choice instead of carrying one over.
    /// </summary>
    private double PreviousLvlAboveHeight;
    private double PreviousLvlBelowHeight;
    private string PreviousLvlAboveBaseLevel;
    private string PreviousLvlBelowBaseLevel;
    /// <summary>
    /// Localized prefix for suggested names, set by InitializeGUI before the constructor uses it.
    /// </summary>
    private static string DefaultLevelName = "";

  }
}
