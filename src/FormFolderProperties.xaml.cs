/*
 * A dialog that lets the user rename a folder and shows the check-out state of the folder's
 * contents. The constructor stores the starting name and the names already taken, builds the
 * window, fills the labels and the state line through initializeGUI, then puts the name in the
 * text box, where the TextChanged handler decides whether OK is enabled. After ShowDialog returns
 * true, the caller reads the trimmed name from FolderName. Each handler passes exceptions to
 * ExceptionHandler and marks its event handled.
 */
namespace Autodesk.AdvanceSteel.ProjectExplorer
{
    using System;
    using System.Collections.Generic;
    using System.Windows;

    public partial class FormFolderProperties : Window
    {
        /// <summary>
        /// The names the folder may not take, matched case-sensitively against the trimmed text.
        /// </summary>
        List<string> ExistingItems { get; set; }
        /// <summary>
        /// Kept as given, untrimmed, so that reopening a folder under its own name does not count
        /// as a clash.
        /// </summary>
        string InitialName { get; set; }

        /// <summary>
        /// The dialog has no scale or hide options; showScaleHideOptions is taken as its callers
        /// give it and changes nothing.
        /// </summary>
        public FormFolderProperties(FolderCheckOutStatus checkOutStatus, bool isPanelLocked, string folderName, List<string> existingItems, bool showScaleHideOptions)
        {
            // ExistingItems must be set before the Text assignment below, which runs the validation.
            InitialName = folderName;
            ExistingItems = existingItems;

            InitializeComponent();

            this.Icon = Utils.GetImageFromResource("AdvanceSteel", this);
            initializeGUI(checkOutStatus);

            ControlNameValue.Text = folderName;

            // A locked panel disables only the name box, so OK and Cancel can still close the
            // dialog with the name unchanged.
            ControlNameValue.IsEnabled = !isPanelLocked;
        }

        public string FolderName
        {
            get
            {
                // Trimmed the same way as in the validation, so the name handed back is the one
                // that was checked.
                return ControlNameValue.Text.Trim();
            }
        }

        private void initializeGUI(FolderCheckOutStatus checkOutStatus)
        {
            try
            {
                Title = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringFolderProperties, "Folder properties"));
                ControlNameText.Text = Utils.ReadPrompt(Strings.StringName, "Name");
                ControlNameText.ToolTip = Utils.ReadPrompt(Strings.StringFolderNameTooltip, "The name of the folder");
                ControlCheckOutStatusValue.ToolTip = Utils.ReadPrompt(Strings.StringFolderCheckOutStatusTooltip, "The check-out state of the folder's contents");
                buttonOK.Content = Utils.ReadPrompt(Strings.StringOK, "_OK");
                buttonCancel.Content = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");

                // Without a connection to the shared database there is no check-out state to show.
                switch (checkOutStatus)
                {
                    case FolderCheckOutStatus.kAllCheckedOut:
                        ControlCheckOutStatusValue.Text = Utils.ReadPrompt(Strings.StringFolderCheckOutStatusAll, "All items are checked out");
                        break;
                    case FolderCheckOutStatus.kNoneCheckedOut:
                        ControlCheckOutStatusValue.Text = Utils.ReadPrompt(Strings.StringFolderCheckOutStatusNone, "No item is checked out");
                        break;
                    case FolderCheckOutStatus.kSomeCheckedOut:
                        ControlCheckOutStatusValue.Text = Utils.ReadPrompt(Strings.StringFolderCheckOutStatusSome, "Some items are checked out");
                        break;
                    default:
                        // An unknown state hides the line rather than showing it with empty text.
                        ControlCheckOutStatusValue.Visibility = Visibility.Collapsed;
                        break;
                }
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
                // ShowDialog returns this value to the caller, which reads FolderName only when it
                // is true.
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

        private void ControlNameValue_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            try
            {
                // The handler can run while the XAML is still loading, before buttonOK exists.
                if (ControlNameValue != null && buttonOK != null)
                {
                    // OK needs a name that is not empty and either new or the one the dialog opened with.
                    var newName = ControlNameValue.Text.Trim();
                    // With existing names Beams and Columns and the starting name Beams: typing "
                    // Beams " keeps OK enabled, "Columns" disables it, and a blank entry disables
                    // it.
                    buttonOK.IsEnabled = !String.IsNullOrEmpty(newName) && (!ExistingItems.Contains(newName) || InitialName == newName);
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
