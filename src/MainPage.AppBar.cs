/*
 * Handles the page's app-bar commands and option check boxes by changing which panels and popups
 * are visible and by saving the user's choices. The commands either prepare and open a popup (item
 * add or edit, folder, file, notes, plot settings, colors, help, about) or switch between the
 * distribution and plot views. Switching views also swaps the enabled state of the two view
 * buttons, and AppBar_Refresh later reads that state to learn which view is current. Each option
 * handler writes its value to settings.Values and then calls RedrawDistribution, RedrawPlot or
 * both.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Data.Xml.Dom;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MyHealthHistory
    {
    public sealed partial class MainPage : Page
        {
        /// <summary>
        /// Opens the item-add form. It first checks that a document is loaded and belongs to the
        /// current year, then resets the form and gives keyboard focus to the first measurement
        /// field whose check box is ticked.
        /// </summary>
        private async void AppBar_ShowItemAdd(object c, RoutedEventArgs _)
            {

            // Both objects are needed: document.Name feeds the year check below, and
            // healthHistory.ItemCount() numbers the new item in the form title.
            if(healthHistory == null || document == null)
                {
                await Message(true, "Could not open the 'Item add' data form", "The Health History document is not open.");
                return;
                }

            // Acquire just the 4-digit year from the file storage item name
            string name   = document.Name;
            // The year is taken as the text before the first hyphen in the file name. If the name
            // has no hyphen, IndexOf returns -1 and the whole year check is skipped, so adding is
            // allowed.
            int    iHyphe = name.IndexOf('-');
            if(iHyphe > -1)
                {
                string year     = name.Substring(0, iHyphe);
                int    thisYear = DateTime.Now.Year;
                // The comparison is on text. The prefix must equal the digits of the current year
                // exactly, so a prefix with extra spaces or characters counts as another year and
                // adding is refused.
                if(thisYear.ToString() != year)
                    {
                    await Message(true, "Could not add data to a prior year", $"The current year is {thisYear}\r\n" +
                        "The document file is " + document.Name + "\r\nYou can only add new data for the current year.\r\n\r\nPlease create and open the current year's document file.");
                    return;
                    }
                }

            // The commit button is reset to gray, "Commit" and disabled every time the form opens.
            // A fresh form can't be committed until other code enables the button again.
            itemAddCommit.Background = brushLightGray;
            itemAddCommit.Content    = "Commit";
            itemAddCommit.IsEnabled  = false;

            // The await gives control back to the UI for 100 ms before the app-bar buttons and
            // popups are changed.
            await Task.Delay(100);

            // While the add form is open, both the add and the edit buttons are disabled.
            // AppBar_ShowItemEdit enables the add button again when it closes this form.
            appBarShowItemEdit.IsEnabled = false;
            appBarShowItemAdd .IsEnabled = false;
            popupItemEdit.IsOpen         = false; // item add and item edit are not displayed at the same time
            SetTitle();

            // Locate the add item popup control inside its container and position the popup to overlay it.
            // Do not use relative positiononing because the popup isn't drawn correctly.
            // Use a function known to compute the correct location and size
            SetItemAddLocation();

            // Update the form and display it
            itemAddTitle.Text   = $"Add Item: #{healthHistory.ItemCount() + 1}";
            // The field backgrounds go back to white, which removes any color left from an earlier
            // entry. Only the note text is cleared below; the numeric fields keep their text.
            itemAddDiastolic.Background  = brushWhite;
            itemAddSystolic.Background   = brushWhite;
            itemAddGlucose.Background    = brushWhite;
            itemAddWeight.Background     = brushWhite;
            itemAddPulse.Background      = brushWhite;
            itemAddTempC.Background      = brushWhite;
            itemAddSpO2.Background       = brushWhite;

            itemAddNoteText.Text = "";
            popupItemAdd.IsOpen  = true;
            // UpdateLayout measures and arranges the popup's children right away, so the Focus
            // calls below act on controls that are already laid out.
            popupItemAdd.UpdateLayout();

            // Focus goes to the first ticked measurement in this order: systolic, diastolic,
            // pulse, weight, glucose, temperature, SpO2. For example, with systolic unticked and
            // diastolic ticked, the diastolic field gets focus. If no box is ticked, no field gets
            // focus.
            if(xbSystolic .IsChecked.Value)
                itemAddSystolic .Focus(FocusState.Keyboard);
            else if(xbDiastolic .IsChecked.Value)
                itemAddDiastolic.Focus(FocusState.Keyboard);
            else if(xbPulse .IsChecked.Value)
                itemAddPulse .Focus(FocusState.Keyboard);
            else if(xbWeight .IsChecked.Value)
                itemAddWeight .Focus(FocusState.Keyboard);
            else if(xbGlucose .IsChecked.Value)
                itemAddGlucose .Focus(FocusState.Keyboard);
            else if(xbTempC .IsChecked.Value)
                itemAddTempC .Focus(FocusState.Keyboard);
            else if(xbSpO2 .IsChecked.Value)
                itemAddSpO2 .Focus(FocusState.Keyboard);
            }

        /// <summary>
        /// Opens the item-edit form for the loaded document and shows its last item. Unlike the add
        /// form, it has no year check, so items in a prior year's document can be opened for
        /// editing.
        /// </summary>
        private async void AppBar_ShowItemEdit(object c, RoutedEventArgs _)
            {

            if(healthHistory == null || document == null)
                {
                await Message(true, "Could not open the 'Item edit' data form", "The Health History document is not open.");
                return;
                }

            // Locate the Item Edit popup control inside the container and position the popup to overlay it.
            // Do not use relative positiononing because the popup isn't drawn correctly.
            // Use a function known to compute the correct location and size
            SetItemEditLocation();

            // The add popup is closed here, so the add command is enabled again a few lines below.
            popupItemAdd.IsOpen  = false; // Item add and Item edit are not displayed at the same time

            // The slider range ends at the item count. For example, 12 items give Maximum 12, and
            // the slider is moved to 12 further down, which shows the last item.
            itemEditSlider.Maximum = healthHistory.ItemCount();
            appBarShowItemEdit.IsEnabled = false;
            // The edit command stays disabled while its own popup is open.
            appBarShowItemAdd .IsEnabled = true;

            // UpdateItemEditSlider runs after Maximum is set, so it works with the new range and
            // not the previous document's count.
            UpdateItemEditSlider();
            SetTitle();

            // Value must be set after Maximum. A Value above the old Maximum would be clamped to
            // the old range.
            itemEditSlider.Value        = itemEditSlider.Maximum; // Position the view slider to view the end of the viewable table
            itemEditDatePicker.Background = brushWhite; // Set the background colors to show the values to be edited or deleted
            itemEditTimePicker.Background = brushWhite;
            itemEditDiastolic.Background  = brushWhite;
            itemEditSystolic.Background   = brushWhite;
            itemEditGlucose.Background    = brushWhite;
            itemEditWeight.Background     = brushWhite;
            itemEditPulse.Background      = brushWhite;
            itemEditTempC.Background      = brushWhite;
            itemEditSpO2.Background       = brushWhite;
            popupItemEdit.IsOpen          = true;

            // Ensure database events are inactive until the item edit popup is fully loaded and initialized
            await Task.Delay(20);

            // Keyboard focus goes to the cancel button, not to an editable field.
            itemEditCancel.Focus(FocusState.Keyboard);
            }

        /// <summary>
        /// Shows the distribution view and narrows the page to 320. Because this sets
        /// appBarShowPlot enabled and appBarShowDistribution disabled, AppBar_Refresh and the
        /// display-all-years handler treat the distribution as the current view.
        /// </summary>
        private void AppBar_ShowDistribution(object c, RoutedEventArgs _)
            {
            MaxWidth                            = 320;
            distributionPanel.Visibility        = Visibility.Visible;
            plotPanel        .Visibility        = Visibility.Collapsed;
            appBarShowDistribution.IsEnabled    = false;
            appBarShowPlot        .IsEnabled    = true;
            SetTitle();
            }

        private async void AppBar_ShowPlot(object c, RoutedEventArgs _)
            {
            // This is the reverse of AppBar_ShowDistribution. The view-button states set here make
            // AppBar_Refresh redraw the plot and not the distribution.
            MaxWidth                            = 9999; // Provides sufficient width to the Plot surface to display all of the recorded data
            distributionPanel.Visibility        = Visibility.Collapsed;
            plotPanel        .Visibility        = Visibility.Visible;
            appBarShowDistribution.IsEnabled    = true;
            appBarShowPlot        .IsEnabled    = false;
            // PageSizeChanged is awaited before SetTitle, so the title is set only after the
            // container size has been recomputed.
            await                PageSizeChanged(); // Trigger potential scrollbar refresh, recompute container size
            SetTitle();
            }

        /// <summary>
        /// Opens the document-folder popup after refreshing its buttons. The title and the path
        /// line report one of three states: no folder, a folder without a document, or a folder
        /// with an open document.
        /// </summary>
        private void AppBar_DocumentFolder(object c, RoutedEventArgs _)
            {

            UpdateFolderButtons();

            if(documentFolder == null)
                {
                // Without a folder, the document state is not checked, and the title always
                // reports the missing folder.
                appTitle.Text           = "My Health History - No document folder.";
                myDocumentFolder.Text   = "Documents: The folder is not defined.";
                }
            else
                {
                myDocumentFolder.Text   = "Documents: " + documentFolder.Path;
                if(document == null)
                    appTitle.Text   = "My Health History - No document.";
                else
                    appTitle.Text   = "My Health History - " + GetYearText(document);
                }

            // Delete and close depend only on whether a folder is set, so they stay disabled when
            // no folder is defined.
            folderDelete             .IsEnabled    = documentFolder != null; // Do not allow these functions to be executed when they do not apply
            folderClose              .IsEnabled    = documentFolder != null;
            popupDocumentFolder      .IsOpen       = true;
            }

        /// <summary>
        /// Opens the document-file popup after refreshing its buttons. The folder is checked first,
        /// so with no folder the text reports the missing folder even though a document reference
        /// might exist.
        /// </summary>
        private void AppBar_Documents(object c, RoutedEventArgs _)
            {

            UpdateFileButtons();

            if(documentFolder == null)
                {
                appTitle.Text       = "My Health History - No document folder.";
                myDocument.Text     = "Document folder: Is not defined.";
                }
            else if(document is null)
                {
                appTitle.Text       = "My Health History - No document.";
                myDocument.Text     = "Document: Is not defined.";
                }
            else
                {
                appTitle.Text       = "My Health History - " + GetYearText(document);
                myDocument.Text     = "Document: " + document.Path;
                }

            // Delete and close depend only on whether a document is set, apart from the folder
            // check above.
            fileDelete               .IsEnabled    = document != null;
            fileClose                .IsEnabled    = document != null;
            popupDocumentFile        .IsOpen       = true;

            }

        private async void AppBar_Exit(object c, RoutedEventArgs _)
            {
            // The app exits only when the user confirms. Any other answer leaves the app running.
            if(await MessageYesNo("Exit the Health History App", "Do you really want to close the App now?"))
                Application.Current.Exit();
            }

        /// <summary>
        /// The notes title uses the year stored in the parsed history and not the file name. The
        /// popup opens whether or not a document is loaded.
        /// </summary>
        private void AppBar_Notes(object c, RoutedEventArgs _)
            {
            if(healthHistory != null)
                notesTitle.Text = "My Health History Notes for " + healthHistory.Year.ToString();
            else
                notesTitle.Text = "The document is not opened.";
            popupNotes.IsOpen   = true;
            }

        private void AppBar_Refresh(object c, RoutedEventArgs _)
            {
            // appBarShowPlot is enabled in AppBar_ShowDistribution and disabled in
            // AppBar_ShowPlot. When it is enabled, the distribution view is on screen, so only
            // that view is redrawn.
            if(appBarShowPlot.IsEnabled) // When True, the annual distribution page is being displayed.
                RedrawDistribution();
            else
                RedrawPlot();
            }

        private void AppBar_PlotSettings(object c, RoutedEventArgs _)
            {
            popupPlotSettings.IsOpen   = true;
            }

        private void AppBar_ColorOptions(object c, RoutedEventArgs _)
            {
            popupPlotColorOptions.Height = this.ActualHeight - 50; // The AppBar command position is off the top of the screen, so the AppBar height is subtracted
            popupPlotColorOptions.IsOpen = true;
            }

        /// <summary>
        /// Opens the color list for the button that was clicked. The button's Name is passed to
        /// MakeColorList, and AppBar_PlotColorSelector later matches the clicked item's Name
        /// against the same bn… names to choose which color to set.
        /// </summary>
        private void AppBar_PlotItemColorSelector(object c, RoutedEventArgs _)
            {
            if(c is Button b)
                {
                MakeColorList(b.Name);

                // The data group is shown only when the data color is being chosen. For every
                // other color button it is collapsed.
                if(b.Name == "bnColorData")
                    dataGroup.Visibility = Visibility.Visible;
                else
                    dataGroup.Visibility = Visibility.Collapsed;

                popupColorListView.IsOpen = true;
                }
            }

        /// <summary>
        /// Applies a color picked from the list. The item's Name chooses which of the eight colors
        /// changes, the new value is saved and both views are redrawn.
        /// </summary>
        private void AppBar_PlotColorSelector(object c, RoutedEventArgs _)
            {
            if(c is ListViewItem listViewItem)
                {
                if(listViewItem.Content is StackPanel sp) // Picks up both the C# and XAML defined containers
                    {
                    // The item must hold at least two children with a Border first, because the
                    // color is read from that Border's Tag. Items of any other shape are ignored
                    // and nothing is redrawn.
                    if(sp.Children.Count > 1 && sp.Children[0] is Border b) // The XAML container contains a border, the C# version does not.
                        {
                        Color   color = (Color)b.Tag; // Tag contains the clicked list item's color, in binary form
                        // Each case sets the color field and saves its string form under the case
                        // name without the "bn" prefix and with a lowercase first letter. For
                        // example, "bnColorGrid" is saved as "colorGrid". Color.ToString gives a
                        // "#AARRGGBB" hex string.
                        switch(listViewItem.Name) // The name of the list item clicked indicates which button invoked the color selector
                            {
                            case "bnColorData":
                                colorData            = color;
                                settings.Values["colorData"]           = colorData.ToString();
                                break;
                            case "bnColorGrid":
                                colorGrid            = color;
                                settings.Values["colorGrid"]           = colorGrid.ToString();
                                break;
                            case "bnColorBackground":
                                colorBackground      = color;
                                settings.Values["colorBackground"]     = colorBackground.ToString();
                                break;
                            case "bnColorYears":
                                colorYears           = color;
                                settings.Values["colorYears"]          = colorYears.ToString();
                                break;
                            case "bnColorAverage":
                                colorAverage         = color;
                                settings.Values["colorAverage"]        = colorAverage.ToString();
                                break;
                            case "bnColorRunningAverage":
                                colorRunningAverage  = color;
                                settings.Values["colorRunningAverage"] = colorRunningAverage.ToString();
                                break;
                            case "bnColorSweetZone":
                                colorSweetZone       = color;
                                settings.Values["colorSweetZone"]      = colorSweetZone.ToString();
                                break;
                            case "bnColorLabels":
                                colorLabels          = color;
                                settings.Values["colorLabels"]         = colorLabels.ToString();
                                break;
                            default:
                                // An unknown item name leaves the method before any redraw, so no
                                // view changes.
                                return;
                            }
                        // Both views are redrawn because these colors are used by the distribution
                        // and by the plot.
                        RedrawDistribution();
                        RedrawPlot();
                        }
                    }
                }
            }

        /// <summary>
        /// Restores all eight default colors. Each line sets the field and saves its string in one
        /// expression, so the field and the stored setting can't differ, and then both views are
        /// redrawn.
        /// </summary>
        private void AppBar_PlotDefaultColors(object c, RoutedEventArgs _)
            {
            settings.Values["colorBackground"]       = (colorBackground      = Colors.LightGray).ToString();
            settings.Values["colorYears"]            = (colorYears           = Colors.White).ToString();
            settings.Values["colorSweetZone"]        = (colorSweetZone       = Colors.LightGreen).ToString();
            settings.Values["colorRunningAverage"]   = (colorRunningAverage  = Colors.Red).ToString();
            settings.Values["colorAverage"]          = (colorAverage         = Colors.Blue).ToString();
            settings.Values["colorLabels"]           = (colorLabels          = Colors.Black).ToString();
            settings.Values["colorGrid"]             = (colorGrid            = Colors.Silver).ToString();
            settings.Values["colorData"]             = (colorData            = Colors.Black).ToString();

            RedrawDistribution();
            RedrawPlot();
            }

        /// <summary>
        /// Builds the About message from fixed text, the assembly version and App Center device
        /// details. Both App Center calls are awaited before one message is shown.
        /// </summary>
        private async void AppBar_About(object c, RoutedEventArgs _)
            {

            // The app IMEI is not generated for Windows platforms and there seems to be no reasonable substitute
            string appVersion   = typeof(App).Assembly.GetName().Version.ToString();
            // The body is fixed text; only the version number is inserted at runtime.
            string aboutText    =
                $"This MyHealth application is provided as a free platform-agnostic solution " +
                $"for any registered user, at no cost.\r\n\r\n" +
                $"The other versions are Android, iOS and Windows.\r\n\r\n" +
                $"Version: {appVersion}\r\n\r\n" +
                $"Publisher: Jordan Avery\r\n\r\n" +
                $"Source: https://source.example/MyHealthHistory\r\n\r\n" +
                $"Anonymous crash or usage data may be collected when reasonable to improve your experience.";

            // Gets the platform and device identification
            var deviceInfo  =  await new Microsoft.AppCenter.Utils.DeviceInformationHelper().GetDeviceInformationAsync();
            // The install identifier is included in the diagnostics block below only when device
            // information is available.
            var deviceId    =  await Microsoft.AppCenter.AppCenter.GetInstallIdAsync();

            // If deviceInfo is null, the whole diagnostics block is replaced by one line with no
            // blank lines before it, and deviceId is not formatted.
            string info     = deviceInfo == null ? "Device info: not available." :
                    $"\r\n\r\nApp Center Diagnostics:" +
                    $"\r\n    Id: {deviceId.ToString()}" +
                    $"\r\n    Platform: {deviceInfo.OsName}" +
                    $"\r\n    Version: {deviceInfo.OsVersion}" +
                    $"\r\n    Local time: {deviceInfo.TimeZoneOffset.ToString()}" +
                    $"\r\n    Model: {deviceInfo.Model}" +
                    $"\r\n    Manufacturer: {deviceInfo.OemName}";

            // If documentFolder is null, the ?. operator makes the path null and the title reads
            // just "My Health History for ". Otherwise the local app-data URI prefix is removed
            // from the path before it is shown.
            await Message(true, "My Health History for " + documentFolder?.Path.Replace("ms-appdata:///local",""), aboutText + info);
            }

        /// <summary>
        /// The help content is sized to the page's current actual size each time it opens, so it
        /// fills the page even after a resize.
        /// </summary>
        private void AppBar_Help(object c, RoutedEventArgs _)
            {
            help.Height       = this.ActualHeight;
            help.Width        = this.ActualWidth;
            popupHelp.IsOpen  = true;
            }

        // Event handlers each redraw the plot canvas following timing synchronization triggered
        // by a command in the popups or changes to the various definitions of these elements.

        private void XbDisplayAllYears_Checked(object c, RoutedEventArgs _)
            {
            // Without a folder the change is ignored: nothing is saved and no view is redrawn.
            if(documentFolder == null)
                return; // Ignore the request without associated files
            xbDisplayAllYears.Content = "Display all recorded years";
            if(xbDisplayAllYears.IsChecked.Value)
                {
                // When all years are shown, the records-to-view box is disabled because its count
                // does not apply.
                cbRecordsToView.IsEnabled       = false; // Do not allow to specify the number of years of data to view
                settings.Values["xbDisplayAllYears"]   = true;
                }
            else
                {
                cbRecordsToView.IsEnabled       = true; // Allow to specify the number of years of data to view
                settings.Values["xbDisplayAllYears"]   = false;
                }
            SetTitle();
            // This goes through AppBar_Refresh, so only the view now on screen is redrawn.
            AppBar_Refresh(c, _);
            }

        private void  XbViewRunningAvg_Checked(object c, RoutedEventArgs _)
            {
            // This option redraws only the plot. The distribution view is not redrawn.
            settings.Values["viewRunningAvg"]  = xbViewRunningAvg.IsChecked.Value;
            RedrawPlot();
            }

        private void  XbViewAverage_Checked(object c, RoutedEventArgs _)
            {
            settings.Values["viewAverage"]     = xbViewAverage.IsChecked;
            // The average option affects both views, so both are redrawn.
            RedrawDistribution();
            RedrawPlot();
            }

        /// <summary>
        /// The sweet-zone flag is kept per measurement. The selected canvas decides which field and
        /// setting key get the check box state. If the selected canvas is none of the seven plots,
        /// nothing is saved or redrawn.
        /// </summary>
        private async void XbSweetZone_Checked(object c, RoutedEventArgs _)
            {
            bool isChecked = xbSweetZone.IsChecked.Value;
            try
                {
                if(selectedCanvasControl == plotTempC)
                    {
                    // The chained assignment gives the field and the saved setting the same bool,
                    // so later redraws read the value just saved.
                    settings.Values["szxTempC"]         = szxTempC = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                else if(selectedCanvasControl == plotSpO2)
                    {
                    settings.Values["szxSpO2"]       = szxSpO2 = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                else if(selectedCanvasControl == plotPulse)
                    {
                    settings.Values["szxPulse"]      = szxPulse = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                else if(selectedCanvasControl == plotWeight)
                    {
                    settings.Values["szxWeight"]     = szxWeight = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                else if(selectedCanvasControl == plotGlucose)
                    {
                    settings.Values["szxGlucose"]    = szxGlucose = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                if(selectedCanvasControl == plotSystolic)
                    {
                    settings.Values["szxSystolic"]   = szxSystolic = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                if(selectedCanvasControl == plotDiastolic)
                    {
                    settings.Values["szxDiastolic"]  = szxDiastolic = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                }
            catch(Exception e)
                {
                // An exception from saving or redrawing is shown as a message. It does not leave
                // this async void handler.
                await Message(true, "XbSweetZone_Checked: Unexpected error[1]", e.Message);
                }
            }

        /// <summary>
        /// Uses the same per-measurement pattern as the sweet-zone handler. The selected canvas
        /// chooses which margin flag and xbm… key get the state, then both views are redrawn.
        /// </summary>
        private async void XbPlotMargins_Checked(object c, RoutedEventArgs _)
            {
            // Margins exist for every plot: pulse, weight, glucose, systolic, diastolic, Temp-C and
            // SpO2.
            bool isChecked = xbPlotMargins.IsChecked.Value;
            try
                {
                if(selectedCanvasControl == plotPulse)
                    {
                    // The field and the saved setting are assigned together, as in the sweet-zone
                    // handler.
                    settings.Values["xbmPulse"]      = xbmPulse = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                else if(selectedCanvasControl == plotWeight)
                    {
                    settings.Values["xbmWeight"]     = xbmWeight = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                else if(selectedCanvasControl == plotGlucose)
                    {
                    settings.Values["xbmGlucose"]    = xbmGlucose = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                if(selectedCanvasControl == plotSystolic)
                    {
                    settings.Values["xbmSystolic"]   = xbmSystolic = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                if(selectedCanvasControl == plotDiastolic)
                    {
                    settings.Values["xbmDiastolic"]  = xbmDiastolic = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                if(selectedCanvasControl == plotTempC)
                    {
                    settings.Values["xbmTempC"]      = xbmTempC = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                if(selectedCanvasControl == plotSpO2)
                    {
                    settings.Values["xbmSpO2"]       = xbmSpO2 = isChecked;
                    RedrawDistribution();
                    RedrawPlot();
                    }
                }
            catch(Exception e)
                {
                // An exception from saving or redrawing is shown as a message and does not leave
                // the handler.
                await Message(true, "XbSweetZone_Checked: Unexpected error[2]", e.Message);
                }
            }

        // Responds to event sent each time one of the data source requests is made.
        // Diastolic blood pressure
        private void XbDiastolic_Checked(object c, RoutedEventArgs _)
            {
            // Saves the diastolic choice and then shows or hides its four controls together: the
            // distribution panel, the plot panel, and the edit and add fields.
            settings.Values["xbDiastolic"]  = xbDiastolic.IsChecked;

            // The distribution, plot, edit and add elements always change together, so the forms
            // never show a field for a measurement that is hidden in the views.
            if(xbDiastolic.IsChecked.Value)
                {
                panelDistributionDiastolic.Visibility= Visibility.Visible;
                panelDiastolic             .Visibility= Visibility.Visible;
                editDiastolic              .Visibility= Visibility.Visible;
                addDiastolic               .Visibility= Visibility.Visible;
                }
            else
                {
                panelDistributionDiastolic.Visibility= Visibility.Collapsed;
                panelDiastolic             .Visibility= Visibility.Collapsed;
                editDiastolic              .Visibility= Visibility.Collapsed;
                addDiastolic               .Visibility= Visibility.Collapsed;
                }
            // Both views are redrawn so that panels which appear or disappear are filled or
            // dropped right away.
            RedrawDistribution();
            RedrawPlot();
            }

        // Responds to event sent each time one of the data source requests is made.
        // Systolic blood pressure
        private void XbSystolic_Checked(object c, RoutedEventArgs _)
            {
            // Saves the systolic choice and then shows or hides the same four kinds of controls as
            // the diastolic handler.
            settings.Values["xbSystolic"]  = xbSystolic.IsChecked;

            // The first ticked box in the add form's focus order decides which field gets focus
            // when the add form next opens.
            if(xbSystolic.IsChecked.Value)
                {
                panelDistributionSystolic .Visibility= Visibility.Visible;
                panelSystolic             .Visibility= Visibility.Visible;
                editSystolic              .Visibility= Visibility.Visible;
                addSystolic               .Visibility= Visibility.Visible;
                }
            else
                {
                panelDistributionSystolic .Visibility= Visibility.Collapsed;
                panelSystolic             .Visibility= Visibility.Collapsed;
                editSystolic              .Visibility= Visibility.Collapsed;
                addSystolic               .Visibility= Visibility.Collapsed;
                }
            // Both views are redrawn after the visibility change.
            RedrawDistribution();
            RedrawPlot();
            }

        // Responds to event sent each time one of the data source requests is made.
        // Blood sugar
        private void XbGlucose_Checked(object c, RoutedEventArgs _)
            {
            // Saves the glucose choice and then shows or hides its distribution panel, plot panel,
            // and edit and add fields together.
            settings.Values["xbGlucose"]  = xbGlucose.IsChecked;

            if(xbGlucose.IsChecked.Value)
                {
                panelDistributionGlucose.Visibility= Visibility.Visible;
                panelGlucose             .Visibility= Visibility.Visible;
                editGlucose              .Visibility= Visibility.Visible;
                addGlucose               .Visibility= Visibility.Visible;
                }
            else
                {
                panelDistributionGlucose.Visibility= Visibility.Collapsed;
                panelGlucose             .Visibility= Visibility.Collapsed;
                editGlucose              .Visibility= Visibility.Collapsed;
                addGlucose               .Visibility= Visibility.Collapsed;
                }
            // Both views are redrawn so that they match the new set of visible measurements.
            RedrawDistribution();
            RedrawPlot();
            }

        }
    }
