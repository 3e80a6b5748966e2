/*
 * A WPF dialog for editing a query's name. The constructor stores the starting name and the names
 * already in use, then builds and localizes the window and puts the name in the text box. Each
 * edit re-runs the TextChanged check, which enables OK only for an acceptable name. OK and Cancel
 * set DialogResult and close the window, and the caller then reads the trimmed name from
 * QueryName.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Autodesk.AdvanceSteel.ProjectExplorer
{
   /// <summary>
   /// Interaction logic for FormQueryProperties.xaml
   /// </summary>
   public partial class FormQueryProperties : Window
   {
      public FormQueryProperties(bool isPanelLocked, string queryName, List<string> existingItems)
      {
         InitialName = queryName;
         ExistingItems = existingItems;
         InitializeComponent();

         this.Icon = Utils.GetImageFromResource("AdvanceSteel", this);
         initializeGUI();

         // Set properties values
         ControlNameValue.Text = queryName;
         // When the panel is locked, the name can't be edited, but OK still works and returns the
         // unchanged name.
         ControlNameValue.IsEnabled = !isPanelLocked;
      }

      /// <summary>
      /// Surrounding spaces are dropped, so the result matches the trimmed form that the
      /// TextChanged check validated.
      /// </summary>
      public string         QueryName      { get { return ControlNameValue.Text.Trim(); } }

      void initializeGUI()
      {
         try
         {
            // Each ReadPrompt call pairs a resource string with an English fallback text.
            this.Title                    = Utils.GetFormTitle(Utils.ReadPrompt(Strings.StringQueryProperties, "Query properties"));
            ImageQueryProperties.Source   = Utils.GetImageFromResource("QueryPropertiesForm", this);
            ControlNameText.Text          = Utils.ReadPrompt(Strings.StringName, "Name");
            ControlNameText.ToolTip       = Utils.ReadPrompt(Strings.StringQueryNameTooltip, "The name of the query");
            buttonOK.Content              = Utils.ReadPrompt(Strings.StringOK, "_OK");
            buttonCancel.Content          = Utils.ReadPrompt(Strings.StringCancel, "_Cancel");
            buttonHelp.Content            = Utils.ReadPrompt(Strings.StringHelp, "_Help");
         }
         catch (Exception ex) { ExceptionHandler.Handle(ex); }
      }

      void buttonOK_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            this.DialogResult = true;
            this.Close();
         }
         catch (Exception ex) { ExceptionHandler.Handle(ex); }
         
         e.Handled = true;
      }

      void buttonCancel_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            this.DialogResult = false;
            this.Close();
         }
         catch (Exception ex) { ExceptionHandler.Handle(ex); }

         e.Handled = true;
      }

      void buttonHelp_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            DotNetRoots.AstHelp.showOnlineHelp(null, "_ProjectExplorer_Query_Properties");
         }
         catch (Exception ex) { ExceptionHandler.Handle(ex); }

         e.Handled = true;
      }

      private void ControlNameValue_TextChanged(object sender, TextChangedEventArgs e)
      {
         try
         {
            if (ControlNameValue.IsNotNull() && buttonOK.IsNotNull())
            {
               if (String.IsNullOrEmpty(ControlNameValue.Text) == false)
               {
                  string newName = ControlNameValue.Text.Trim();
                  // For example, with existing names {"A","B"} and initial name "A": " C " trims
                  // to "C" and enables OK; "B" is already taken and disables it; "A" is taken but
                  // is the initial name, so OK stays enabled.
                  if (String.IsNullOrEmpty(newName) == false && ExistingItems.Contains(newName) == false)
                  {
                     buttonOK.IsEnabled = true;
                  }
                  else
                  {
                     if(InitialName == newName)
                     {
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
                  // Empty text always disables OK.
                  buttonOK.IsEnabled = false;
               }
            }
         }
         catch (Exception ex) { ExceptionHandler.Handle(ex); }
         e.Handled = true;
      }

      List<string> ExistingItems;
      string InitialName;
   }
}
