/*
 * A WPF dialog lets the user edit a group's name. The constructor stores the starting name and the
 * names already taken, builds the localized labels, then fills the text box. Each text change
 * re-checks the trimmed name and enables OK only for a non-empty name that is not taken, or one
 * equal to the starting name. After the dialog returns true, callers read GroupName.
 */
namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using Autodesk.AdvanceSteel.CADAccess;

    public partial class FormGroupProperties : Window
    {
        /// <summary>
        /// Names that would clash. List.Contains compares these case-sensitively, so "beam" does
        /// not block "Beam".
        /// </summary>
        List<string> ExistingItems { get; set; }
        string InitialName { get; set; }
        public FormGroupProperties(bool isPanelLocked, string groupName, List<string> existingItems)
        {
            // Both are set before InitializeComponent because the TextChanged handler reads them.
            // A null list would make Contains throw there, and the handler would report it.
            InitialName = groupName;
            ExistingItems = existingItems;

            InitializeComponent();

            this.Icon = (System.Windows.Media.ImageSource)Utils.GetImageFromResource("AdvanceSteel", this);
            initializeGUI();

            // This assignment raises TextChanged, which decides OK's starting state. The starting
            // name stays accepted even though it is probably in ExistingItems.
            ControlNameValue.Text = groupName;

            // A locked panel only disables editing. OK keeps whatever state the check above gave
            // it.
            ControlNameValue.IsEnabled = !isPanelLocked;
        }

        public string GroupName
        {
            get
            {
                // The name is trimmed the same way as in the validation, so the returned name is
                // the one that was checked.
                return ControlNameValue.Text.Trim();
            }
        }

        private void initializeGUI()
        {
            try
            {
                Title = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringGroupProperties, "Group properties"));
                ControlNameText.Text = Utils.ReadPrompt(Strings.StringName, "Name");
                ControlNameText.ToolTip = Utils.ReadPrompt(Strings.StringGroupNameTooltip, "The name of the group");
                // Each label falls back to the given text when no prompt is found. The underscore
                // makes the next letter an Alt access key.
                buttonOK.Content = Utils.ReadPrompt(Strings.StringOK, "_OK");
                buttonCancel.Content = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");
                buttonHelp.Content = Utils.ReadPrompt(Strings.StringHelp, "_Help");
            }
            catch (System.Exception Ex)
            {
                ExceptionHandler.Handle(Ex);
            }
        }

        private void buttonOK_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // Setting DialogResult throws unless the window was opened with ShowDialog. The
                // catch reports that error instead of letting it escape.
                DialogResult = true;
                Close();
            }
            catch (System.Exception Ex)
            {
                ExceptionHandler.Handle(Ex);
            }
            e.Handled = true;
        }

        private void buttonCancel_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                DialogResult = false;
                Close();
            }
            catch (System.Exception Ex)
            {
                ExceptionHandler.Handle(Ex);
            }
            e.Handled = true;
        }

        private void buttonHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                Autodesk.AdvanceSteel.DotNetRoots.AstHelp.showOnlineHelp(null, "_ProjectExplorer_Group_Properties");
            }
            catch (System.Exception Ex)
            {
                ExceptionHandler.Handle(Ex);
            }
            e.Handled = true;
        }

        private void ControlNameValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                if (ControlNameValue != null && buttonOK != null)
                {
                    if (!String.IsNullOrEmpty(ControlNameValue.Text))
                    {
                        var newName = ControlNameValue.Text.Trim();
                        // Example: if taken names are ["A","B"] and the starting name is "A", then
                        // "C" enables OK, "B" disables it, and " A " trims to "A" and passes
                        // through the InitialName branch.
                        if (!String.IsNullOrEmpty(newName) && //not null or empty
                            !ExistingItems.Contains(newName)) //not the same as an existing one
                        {
                            buttonOK.IsEnabled = true;
                        }
                        else if (InitialName == newName)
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
            catch (System.Exception Ex)
            {
                ExceptionHandler.Handle(Ex);
            }
            e.Handled = true;
        }
    }
}
