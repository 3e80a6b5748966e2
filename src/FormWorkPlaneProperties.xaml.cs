/*
 * Shows a WPF dialog for editing a work plane's name, altitude and attachment (link) method. The
 * constructor loads the active structure's name and the names of every item in its level tree,
 * builds the localized labels and the link-method choices, then fills the controls from its
 * arguments and applies the read-only flags. While the dialog is open, change handlers copy the
 * altitude and the chosen link method into fields. The OK button is enabled only when the trimmed
 * name is non-empty and not already in the tree. After the dialog closes, the caller reads the
 * result through the three public properties.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;
using System.Collections.Generic;
using Autodesk.AdvanceSteel.DotNetRoots;


namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for FormWorkPlaneProperties.xaml
    /// </summary>
    public partial class FormWorkPlaneProperties : Window
    {
        #region Declarations

        #region Private Fields

        /// <summary>
        /// Filled once in the constructor and used to look up this structure's level tree.
        /// </summary>
        private string CurrentBSOName; // name of BSO need to check if new work plane name is not existed yet; retrieved from structure manager
        private double CurrentAltitude; // current value of requested altitude; returned as property of form
        private LinkMethod CurrentLinkMethod; // current value of requested link method; returned as property of form
        /// <summary>
        /// Names of all items in the active structure's level tree. The name handler rejects any
        /// name found here, so a new work plane cannot duplicate an existing one.
        /// </summary>
        private List<string> AllTreeItems;

        #endregion Private Fields

        #endregion Declarations

        #region Constructors

        public FormWorkPlaneProperties(string name, double altitude, bool readOnly, bool readOnlyAltitude, LinkMethod linkMethod)
        {
            // These fields are loaded before any handler is attached, because the name handler
            // reads AllTreeItems.
            CurrentBSOName = ProjectExplorerInquirer.GetActiveStructureName();
            AllTreeItems = ProjectExplorerInquirer.GetAllItems(CurrentBSOName, TreeViewType.kLevel);

            // Must run before any named control is touched, since it creates them from the XAML.
            InitializeComponent();
            Icon = Utils.GetImageFromResource("AdvanceSteel", this);

            // Fills the link-method combo before SelectedIndex is set below, so indexes 0 and 1
            // refer to real entries.
            InitializeGUI();

            ImageLevelProperties.Source = Utils.GetImageFromResource("WorkPlanesPropertiesForm", this);

            ControlNameValue.Text = name;
            List<string> subItems = new List<string>();
            ProjectExplorerInquirer.GetSubItems(ProjectExplorerInquirer.GetTreeRoot(CurrentBSOName, TreeViewType.kLevel),
                                                 false, true, ref subItems);
            // The name can be edited only when it belongs to the structure's user work planes; any
            // other name is locked.
            if (!ProjectExplorerInquirer.GetUserWorkPlanesNames(ProjectExplorerInquirer.GetActiveStructureName()).Contains(name))
            {
                ControlNameValue.IsEnabled = false;
            }

            ControlTopAltitudeValue.DoubleValue = altitude;
            // Read back from the control rather than from the argument, so the field matches what
            // the control holds.
            CurrentAltitude = ControlTopAltitudeValue.DoubleValue;

            // Handlers are attached after the initial values are set, so filling the controls does
            // not fire them. The initial enabled state of OK therefore comes from the XAML, not
            // from the name check.
            ControlTopAltitudeValue.TextChanged += ControlTopAltitudeValue_TextChanged;
            ControlNameValue.TextChanged += ControlNameValue_TextChanged;
            if (readOnly)
            {
                ControlNameValue.IsEnabled = false;
                ControlTopAltitudeValue.IsEnabled = false;
            }

            // Maps the enum onto the combo's order. Any other LinkMethod leaves -1, which shows no
            // selection.
            int indexLinkMethodValue = -1;
            switch (linkMethod)
            {
                case LinkMethod.kByWcsZAxis:
                    indexLinkMethodValue = 0;
                    break;
                case LinkMethod.kByWcsXOYPlane:
                    indexLinkMethodValue = 1;
                    break;
            }
            ControlLinkMethodValue.SelectedIndex = indexLinkMethodValue;
            if (readOnly)
            {
                ControlLinkMethodValue.IsEnabled = false;
            }
            // Locks the altitude on its own, even when readOnly is false.
            if (readOnlyAltitude)
            {
                ControlTopAltitudeValue.IsEnabled = false;
            }
        }

        #endregion Constructors

        #region Private Methods

        #region Data initialization

        private void InitializeGUI()
        {
            try
            {
                // Each ReadPrompt call gets a fallback text for when the resource string cannot be
                // read.
                Title = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringWorkPlaneProperties,"Work plane properties"));
                ControlNameText.Text = Utils.ReadPrompt(Strings.StringName, "Name");
                ControlNameText.ToolTip = Utils.ReadPrompt(Strings.StringWorkPlaneNameTooltip,
                                                                     "The name of work plane");
                ControlAltitudeText.Text = Utils.ReadPrompt(Strings.StringWorkPlaneAltitude, "Altitude");
                ControlAltitudeText.ToolTip = Utils.ReadPrompt(Strings.StringWorkPlaneAltitudeTooltip,
                                                                         "Work plane altitude");
                ControlLinkMethodText.Text = Utils.ReadPrompt(Strings.StringLinkMethod, "Attachment method");
                ControlLinkMethodText.ToolTip = Utils.ReadPrompt(Strings.StringLinkMethodTooltip,
                                                                        "The way in which the objects are attached to this working plane");

                List<string> methods;
                // The order of this list must match the index mapping used in the constructor and
                // in ControlLinkMethodValue_Select.
                Utils.GetWorkingPlaneLinkMethods(out methods);
                foreach (string method in methods)
                {
                    ControlLinkMethodValue.Items.Add(method);
                }

                buttonOK.Content = Utils.ReadPrompt(Strings.StringOK, "_OK");
                buttonCancel.Content = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");
                buttonHelp.Content = Utils.ReadPrompt(Strings.StringHelp, "_Help");
            }
            catch (Exception ex)
            {
                // A failure here is passed to the handler, and the dialog still opens with
                // whatever labels were already set.
                ExceptionHandler.Handle(ex);
            }
        }

        #endregion Data initialization

        #region Buttons

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A true DialogResult is the signal for the caller to read the properties. In WPF,
                // setting it throws if the window was not opened with ShowDialog, and that
                // exception reaches the handler.
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A false result tells the caller to discard the edits.
                DialogResult = false;
                Close();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Opens the online help topic for this dialog, with no parent window passed.
                Autodesk.AdvanceSteel.DotNetRoots.AstHelp.showOnlineHelp(null, "_ProjectExplorer_WorkPlane_Properties");
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        #endregion Buttons

        #region Handle changes

        /// <summary>
        /// Enables OK only for a trimmed, non-empty name that is not in AllTreeItems. The match is
        /// exact and case-sensitive: if "Level 1" exists, typing "Level 1 " trims to "Level 1" and
        /// disables OK, while "level 1" enables it.
        /// </summary>
        private void ControlNameValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                if (ControlNameValue != null)
                {
                    // A null or empty text disables OK. A text of only spaces passes this test but
                    // trims to empty below.
                    if (!String.IsNullOrEmpty(ControlNameValue.Text))
                    {
                        string value = ControlNameValue.Text.Trim();
                        if (!String.IsNullOrEmpty(value) && !AllTreeItems.Contains(value))
                        {
                            buttonOK.IsEnabled = true;
                        }
                        else
                        {
                            buttonOK.IsEnabled = false;
                        }
                    }
                    else
                    {
                        buttonOK.IsEnabled = false;
                    }
                }
            }
            catch (System.Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Routes a value change to the same update that the text handler uses.
        /// </summary>
        private void ControlTopAltitudeValue_ValueChanged(object sender, RoutedEventArgs e)
        {
            try
            {
                ControlTopAltitudeValue_Changed();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        private void ControlTopAltitudeValue_Changed()
        {
            // When the control is missing, CurrentAltitude keeps its previous value.
            if (ControlTopAltitudeValue == null)
            {
                return;
            }
            CurrentAltitude = ControlTopAltitudeValue.DoubleValue;
        }

        private void ControlTopAltitudeValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                ControlTopAltitudeValue_Changed();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        private void ControlLinkMethodValue_Select()
        {
            int selectedIndex = ControlLinkMethodValue.SelectedIndex;
            // Indexes other than 0 or 1, such as -1 when nothing is selected, fall back to
            // kByWcsZAxis.
            CurrentLinkMethod = LinkMethod.kByWcsZAxis;
            switch (selectedIndex)
            {
                case 0:
                    CurrentLinkMethod = LinkMethod.kByWcsZAxis;
                    break;
                case 1:
                    CurrentLinkMethod = LinkMethod.kByWcsXOYPlane;
                    break;
            }
        }

        /// <summary>
        /// CurrentLinkMethod changes only through this selection handler.
        /// </summary>
        private void ControlLinkMethodValue_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ControlLinkMethodValue_Select();
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
            e.Handled = true;
        }

        #endregion Handle changes

        #endregion Private Methods

        #region Public Methods

        public string WorkPlaneName
        {
            get
            {
                // Read live from the control and trimmed, so "  Top  " is returned as "Top".
                return ControlNameValue.Text.Trim();
            }
        }

        public double WorkPlaneAltitude
        {
            get
            {
                // Holds the last value copied from the altitude control, or the constructor's
                // value if the control never changed.
                return CurrentAltitude;
            }
        }

        public LinkMethod WorkPlaneLinkMethod
        {
            get
            {
                // Holds the method set by the last selection event handled through
                // ControlLinkMethodValue_Select.
                return CurrentLinkMethod;
            }
        }

        #endregion Public Methods
    }
}
