using Autodesk.AdvanceSteel.ConstructionTypes;
using Autodesk.AdvanceSteel.DotNetRoots;
using Autodesk.AdvanceSteel.DotNetRoots.Units;
using Autodesk.AdvanceSteel.Geometry;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    /// <summary>
    /// Interaction logic for FormModelViewProperties.xaml
    /// </summary>
    public partial class FormModelViewProperties : Window
    {
        /// <summary>
        /// Current model view name.
        /// </summary>
        public string ModelViewName { get { return ControlNameValue.Text.Trim(); } }

        /// <summary>
        /// List of existing names, used to check that the entered name is not already taken.
        /// </summary>
        private List<string> ExistingItems;
        /// <summary>
        /// Initial name, accepted even when the existing items contain the
        /// same item.
        /// </summary>
        private string InitialName;
        
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="isPanelLocked">Whether the panel is locked.</param>
        /// <param name="modelViewName">The current model view name.</param>
        /// <param name="existingItems">The names already in use.</param>
        public FormModelViewProperties(bool isPanelLocked,
                                       string modelViewName, 
                                       List<string> existingItems)
        {
            // Stored before InitializeComponent so the text-changed handler sees both values
            // whenever it first fires.
            InitialName = modelViewName;
            ExistingItems = existingItems;

            InitializeComponent();
            this.Icon = Utils.GetImageFromResource("AdvanceSteel", this);
            initializeGUI();
            // Assigning the text raises ControlNameValue_TextChanged, so InitialName and
            // ExistingItems must already be set and InitializeComponent must have run. An
            // unchanged name enables OK even when it is in the list; an empty or null name leaves
            // OK disabled.
            ControlNameValue.Text = modelViewName;
            ControlNameValue.IsEnabled = !isPanelLocked;
        }

        /// <summary>
        /// Initializes the GUI.
        /// </summary>
        private void initializeGUI()
        {
            try
            {
                // Each ReadPrompt call falls back to its English default when no localized string
                // is found.
                this.Title = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringModelViewProperties,
                                                                 "Model view properties"));
                ImageModelViewProperties.Source = Utils.GetImageFromResource("ModelViewPropertiesForm", this);
                ControlNameText.Text = Utils.ReadPrompt(Strings.StringName, "Name");
                ControlNameText.ToolTip = Utils.ReadPrompt(Strings.StringModelViewNameTooltip,
                                                           "The name of the model view");
                buttonOK.Content = Utils.ReadPrompt(Strings.StringOK, "_OK");
                buttonCancel.Content = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");
                buttonHelp.Content = Utils.ReadPrompt(Strings.StringHelp, "_Help");
            }
            catch (Exception ex)
            {
                ExceptionHandler.Handle(ex);
            }
        }

        #region Form events implementation

        private void buttonOK_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Callers read ModelViewName, which returns the trimmed text, not the raw box
                // content.
                this.DialogResult = true;
                this.Close();
            }
            catch (Exception exp)
            {
                ExceptionHandler.Handle(exp);
            }
            e.Handled = true;
        }

        private void buttonCancel_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.DialogResult = false;
                this.Close();
            }
            catch (Exception exp)
            {
                ExceptionHandler.Handle(exp);
            }
            e.Handled = true;
        }

        private void buttonHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The topic key passed here selects the help page for this dialog.
                AstHelp.showOnlineHelp(null, "_ProjectExplorer_ModelView_Properties");
            }
            catch (Exception exp)
            {
                ExceptionHandler.Handle(exp);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Event handler that is triggered when the name is changed (it has the purpose 
        /// inform the user when someone was already used in the current project.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">The event arguments.</param>
        private void ControlNameValue_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The text box comes before buttonOK in the XAML, so the handler can run while the
                // button is still null during loading.
                if (ControlNameValue != null && buttonOK != null)
                {
                    // Whitespace-only text passes this check but trims to empty below and falls to
                    // the InitialName comparison.
                    if (!string.IsNullOrEmpty(ControlNameValue.Text))
                    {
                        string name = ControlNameValue.Text.Trim();
                        // Matching is exact and case-sensitive on the trimmed text: with "View1"
                        // in the list, "view1" is accepted, and "View1 " is rejected unless
                        // "View1" is the initial name.
                        if (!string.IsNullOrEmpty(name) && !ExistingItems.Contains(name))
                        {
                            buttonOK.IsEnabled = true;
                        }
                        else
                        {
                            // we allow the buttonOK to be active case the user did not wanted to rename.
                            if (InitialName == name)
                            {
                                // InitialName is compared untrimmed, so an initial name with
                                // surrounding spaces never matches here.
                                buttonOK.IsEnabled = true;
                            }
                            else
                            {
                                buttonOK.IsEnabled = false;
                            }
                        }
                    }
                    else
                    {
                        buttonOK.IsEnabled = false;
                    }
                }
            }
            catch (Exception exc)
            {
                // On an exception the OK button keeps whatever state it had before this edit.
                ExceptionHandler.Handle(exc);
            }
            e.Handled = true;
        }

        #endregion Form events implementation
    }
}
