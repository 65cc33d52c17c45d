/*
 * Handles the page's check boxes, folder commands, plot slider, app-bar options and the Add and
 * Edit item popups. Display choices are written to settings.Values and then drawn with
 * RedrawDistribution and RedrawPlot. A reading flows from the popup text boxes through
 * CanCommitAdd or CanCommitEdit, which parse it into numbers where a negative value marks an empty
 * field. It becomes a new ClassHealthHistoryItem that goes into both the flat healthItems list and
 * the healthHistories collection, and SaveDocuments then writes it to documentFolder. After a
 * successful save the code updates allRecords and the sliders, then redraws, so views are rebuilt
 * only from stored data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Graphics.Display;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Text;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        /*   csv view RADIO BUTTON EVENT HANDLERS   */

        private void XbWeight_Checked(object c, RoutedEventArgs _)
        {
            // The nullable IsChecked value is saved as is, so the choice can be read back later
            // under the "xbWeight" key.
            settings.Values["xbWeight"] = xbWeight.IsChecked;

            // The four weight elements are shown or hidden together: the distribution panel, the
            // plot panel, and the edit and add fields.
            if((bool) xbWeight.IsChecked)
            {
                panelDistributionWeight.Visibility = Visibility.Visible;
                panelWeight.Visibility = Visibility.Visible;
                editWeight.Visibility = Visibility.Visible;
                addWeight.Visibility = Visibility.Visible;
            }
            else
            {
                panelDistributionWeight.Visibility = Visibility.Collapsed;
                panelWeight.Visibility = Visibility.Collapsed;
                editWeight.Visibility = Visibility.Collapsed;
                addWeight.Visibility = Visibility.Collapsed;
            }

            // Both views are redrawn so the series shown or dropped appears or disappears at once.
            RedrawDistribution();
            RedrawPlot();
        }

        private void XbPulse_Checked(object c, RoutedEventArgs _)
        {
            // This follows the same pattern as the weight handler, stored under "xbPulse".
            settings.Values["xbPulse"] = xbPulse.IsChecked;

            if((bool) xbPulse.IsChecked)
            {
                panelDistributionPulse.Visibility = Visibility.Visible;
                panelPulse.Visibility = Visibility.Visible;
                editPulse.Visibility = Visibility.Visible;
                addPulse.Visibility = Visibility.Visible;
            }
            else
            {
                panelDistributionPulse.Visibility = Visibility.Collapsed;
                panelPulse.Visibility = Visibility.Collapsed;
                editPulse.Visibility = Visibility.Collapsed;
                addPulse.Visibility = Visibility.Collapsed;
            }

            RedrawDistribution();
            RedrawPlot();
        }

        private void XbTempC_Checked(object c, RoutedEventArgs _)
        {
            // This follows the same pattern, stored under "xbTempC", and toggles the temperature
            // panels and fields.
            settings.Values["xbTempC"] = xbTempC.IsChecked;

            if((bool) xbTempC.IsChecked)
            {
                panelDistributionTempC.Visibility = Visibility.Visible;
                panelTempC.Visibility = Visibility.Visible;
                editTempC.Visibility = Visibility.Visible;
                addTempC.Visibility = Visibility.Visible;
            }
            else
            {
                panelDistributionTempC.Visibility = Visibility.Collapsed;
                panelTempC.Visibility = Visibility.Collapsed;
                editTempC.Visibility = Visibility.Collapsed;
                addTempC.Visibility = Visibility.Collapsed;
            }

            RedrawDistribution();
            RedrawPlot();
        }

        private void XbSpO2_Checked(object c, RoutedEventArgs _)
        {
            // This follows the same pattern, stored under "xbSpO2", and toggles the SpO2 panels
            // and fields.
            settings.Values["xbSpO2"] = xbSpO2.IsChecked;

            if((bool) xbSpO2.IsChecked)
            {
                panelDistributionSpO2.Visibility = Visibility.Visible;
                panelSpO2.Visibility = Visibility.Visible;
                editSpO2.Visibility = Visibility.Visible;
                addSpO2.Visibility = Visibility.Visible;
            }
            else
            {
                panelDistributionSpO2.Visibility = Visibility.Collapsed;
                panelSpO2.Visibility = Visibility.Collapsed;
                editSpO2.Visibility = Visibility.Collapsed;
                addSpO2.Visibility = Visibility.Collapsed;
            }

            RedrawDistribution();
            RedrawPlot();
        }

        /*   FOLDER MENU EVENT HANDLERS   */

        private async void Folder_Close(object c, RoutedEventArgs _)
        {
            // The async void event wrapper awaits the Task-returning FolderClose, which is also
            // callable from other code.
            await FolderClose();
        }

        /// <summary>
        /// Closes the current folder.
        /// </summary>
        private async Task FolderClose()
        {
            // The open file is closed before the folder reference is dropped.
            await FileClose();
            // The chained assignment clears both the in-memory folder and the stored token in one
            // statement, and the folder buttons are then refreshed for the no-folder state.
            settings.Values["documentFolderToken"] = documentFolder = null;
            UpdateFolderButtons();
        }

        private async void Folder_Delete(object c, RoutedEventArgs _)
        {
            // This handler only closes the file and shows instructions; it deletes nothing itself.
            await FileClose();

            // The instructions appear only if documentFolder is still set after FileClose returns.
            if(documentFolder != null)
            {
                await Message(false,
                              "To delete a Health History document folder",
                              "Select the folder 'Open' command.\r\n" +
                              "In the folder browser, select the folder.\r\n" +
                              "Click the mouse right-button on the folder.\r\n" +
                              "Select the 'Delete' menu command.\r\n" +
                              "\r\n" +
                              "In order to delete a folder, you might need to first delete all the files within the folder.");
            }
        }

        /*   POP-UP EVENT HANDLERS   */

        /// <summary>
        /// Popup.Closed event: redisplay the appbar options.
        /// </summary>
        private void Popup_Closed(object c, object _)
        {
            // Both app-bar buttons are re-enabled when a popup closes, as ItemAdd_Cancel and
            // ItemEdit_Cancel also do.
            appBarShowItemEdit.IsEnabled = appBarShowItemAdd.IsEnabled = true;
        }

        /// <summary>
        /// Item/Add Timer event handler: update the ADD popup DateTimeOffset.
        /// </summary>
        private void TimerItemAdd_Tick(object c, object _)
        {
            // If the ADD is open, update the popup datetime to keep it current:
            if(popupItemAdd.IsOpen)
            {
                // The time is shown to the minute on a 24-hour clock, with no seconds. It is only
                // a display; ItemAdd_Commit reads DateTime.Now again when it commits.
                string dateFormat = "yyyy/MM/dd HH:mm";
                itemAddTime.Text = DateTime.Now.ToString(dateFormat) + "  (24H)";
            }
        }

        private void Page_Unloaded(object c, RoutedEventArgs _)
        {
            // The five plot canvases are detached from the visual tree and their fields are
            // nulled.
            try
            {
                plotDiastolic.RemoveFromVisualTree();
                plotSystolic.RemoveFromVisualTree();
                plotGlucose.RemoveFromVisualTree();
                plotWeight.RemoveFromVisualTree();
                plotPulse.RemoveFromVisualTree();
                plotDiastolic = null;
                plotSystolic = null;
                plotGlucose = null;
                plotWeight = null;
                plotPulse = null;
            }
            catch(Exception excep)
            {
                // Any failure is rethrown as a new Exception whose message text carries the
                // original message and stack trace.
                throw new Exception("Page_Unloaded clean-up failed\r\n" + excep.Message + "\r\n" + excep.StackTrace);
            }
        }

        /// <summary>
        /// Page.SizeChanged event: resize the plot canvas.
        /// </summary>
        private async void Page_SizeChanged(object c, SizeChangedEventArgs _)
        {
            // Resizing is handed to the awaitable PageSizeChanged.
            await PageSizeChanged();
        }

        /// <summary>
        /// The main plot slider event handler.
        /// </summary>
        private void Plot_SliderValueChanged(object c,
                                             RangeBaseValueChangedEventArgs _)
        {
            // A value beyond the slider's maximum makes UpdatePlotSlider recompute the range
            // before anything is drawn.
            if(plotSlider.Value > plotSlider.Maximum)
                UpdatePlotSlider();

            RedrawDistribution();
            RedrawPlot();

            // The title is refreshed after the redraw because it depends on the slider position.
            SetTitle();
        }

        /*   APP BAR:  "RUNNING AVERAGE LENGTH", "RECORDS TO VIEW" AND "DATA DOT SIZE" EVENT HANDLERS   */

        private async void Item_RunningAvgLength(object c,
                                                SelectionChangedEventArgs _)
        {
            // Nothing happens until a year's history is loaded.
            if(healthHistory == null)
                return;

            try
            {
                // No selection means the average runs over every item in the current year's
                // history. For example, with 57 items the length becomes 57.
                if(cbRunningAvgLength.SelectedItem == null)
                    runningAvgLength = healthHistory.ItemCount();
                else
                    runningAvgLength = (int) cbRunningAvgLength.SelectedItem;

                // The length is stored only after the cast succeeds; a failed cast goes to the
                // catch and shows a message.
                settings.Values["runningAvgLength"] = runningAvgLength;

                RedrawPlot();
            }
            catch(Exception excep)
            {
                await Message(true, "Could not set the running average length", excep.Message);
            }
        }

        private async void Item_RecordsToView(object c,
                                              SelectionChangedEventArgs _)
        {
            try
            {
                // Selection changes raised while IsLoading is true are ignored, so neither the
                // setting nor the view is touched during a load.
                if(IsLoading)
                    return;

                // No selection means all records, taken from allRecords.
                if(cbRecordsToView.SelectedItem == null)
                    recordsToView = allRecords;
                else
                    recordsToView = (int) cbRecordsToView.SelectedItem;

                settings.Values["recordsToView"] = recordsToView;

                // The slider range is recomputed first because the window size it covers has just
                // changed, and the redraws use the new range.
                UpdatePlotSlider();
                RedrawDistribution();
                RedrawPlot();
            }
            catch(Exception excep)
            {
                await Message(true, "Could not set the number of records to view", excep.Message);
            }
        }

        private void Item_DataDotSizeChanged(object c,
                                      SelectionChangedEventArgs _)
        {
            // While IsLoading is true the selection is not stored or applied.
            if(IsLoading)
                return;

            // The selected item is cast to int both to store it and to apply it to
            // ClassCanvas.DotSize before the plot is redrawn.
            settings.Values["dataDotSize"] = (int)dataDotSize.SelectedItem;
            ClassCanvas.DotSize = (int)dataDotSize.SelectedItem;
            RedrawPlot();
        }

        private void Item_DataDotDraw(object c, RoutedEventArgs _)
        {
            // The check box state is stored and applied to ClassCanvas.DrawDots, which the redraw
            // then uses.
            settings.Values["dataDotDraw"] = dataDotDraw.IsChecked.Value;
            ClassCanvas.DrawDots = dataDotDraw.IsChecked.Value;
            RedrawPlot();
        }

        /*   ADD ITEM POP-UP, EVENT HANDLERS   */

        /// <summary>
        /// Item/Add: by pass popup when ESC is hit.
        /// </summary>
        private void ItemAdd_PreviewKeyDown(object c, KeyRoutedEventArgs e)
        {
            // Escape while the Add popup is open takes the same path as its Cancel button.
            if(e.Key == VirtualKey.Escape)
            {
                if(popupItemAdd.IsOpen == true)
                    ItemAdd_Cancel(c, e);
            }
        }

        /// <summary>
        /// CanCommitAdd is called only for its yes/no answer, and every parsed value is discarded.
        /// The same answer drives both the Edit and the Add Commit buttons. ItemEdit_NoteClear also
        /// calls this handler with null arguments, which it never reads.
        /// </summary>
        private void ItemAdd_DataChanged(object c, TextChangedEventArgs _)
        {
            if(CanCommitAdd(out int _, out int _, out int _, out int _, out int _, out float _, out int _, out List<int> _))
            {
                itemEditCommit.Background = brushLightGreen;
                itemEditCommit.Content = "Commit";
                itemEditCommit.IsEnabled = true;

                itemAddCommit.Background = brushLightGreen;
                itemAddCommit.Content = "Commit";
                itemAddCommit.IsEnabled = true;
            }
            else
            {
                itemEditCommit.Background = brushLightGray;
                itemEditCommit.Content = "Commit";
                itemEditCommit.IsEnabled = false;

                itemAddCommit.Background = brushLightGray;
                itemAddCommit.Content = "Commit";
                itemAddCommit.IsEnabled = false;
            }
        }

        private async void ItemAdd_NoteSelect(object c, RoutedEventArgs _)
        {
            // The flag passed to SelectNote is false here and true from ItemEdit_NoteSelect.
            await SelectNote(false);
        }

        /// <summary>
        /// Item/Add popup COMMIT button event handler.
        /// </summary>
        private async void ItemAdd_Commit(object _, RoutedEventArgs __)
        {
            // The trimmed current time is both the new item's key and the duplicate check. A
            // second add that trims to the same value finds the first item and goes to the else
            // branch, which reports the one-minute spacing.
            DateTimeOffset dateTime = TrimDateTime(DateTime.Now);
            ClassHealthHistoryItem item = healthHistories.Get(dateTime);

            // Commit is disabled at once, and the short delay lets the UI show that before the
            // work starts.
            itemAddCommit.Background = brushLightGray;
            itemAddCommit.Content = "Commit";
            itemAddCommit.IsEnabled = false;

            await Task.Delay(100);

            if(item == null)
            {
                // The yellow "Saving" state is drawn during a second short delay before parsing.
                itemAddCommit.Background = brushYellow;
                itemAddCommit.Content = "Saving";
                await Task.Delay(100);

                // If the fields do not parse, nothing is saved and no message is shown; only the
                // reset at the end of this method runs.
                if(CanCommitAdd(out int systolic, out int diastolic, out int pulse,
                                out int weight, out int glucose, out float tempC, out int spO2,
                                out List<int> noteIndexes))
                {
                    // Every one of the seven values must be negative for the record to count as
                    // empty. A record holding only a weight of 70 passes this check.
                    if( spO2 < 0f && tempC < 0f && weight < 0 && pulse < 0 && systolic < 0 && diastolic < 0 && glucose < 0)
                    {
                        await Message(true, "Could not commit the record", "The record does not have any data.");
                    }
                    else
                    {
                        // The new item carries the trimmed time, all seven readings (negative
                        // where empty) and the selected note indexes.
                        item = new ClassHealthHistoryItem(dateTime,
                                                      systolic, diastolic, pulse,
                                                      weight, glucose, tempC, spO2,
                                                      noteIndexes);

                        try
                        {
                            // The item is flagged as modified and enters both the flat list and
                            // the year collection before the save. If the save throws, the item
                            // stays in both and the popup stays open with its fields.
                            item.IsModified = true;
                            healthItems.Add(item);
                            healthHistories.Add(item);

                            bool saved = true;

                            try
                            {
                                await healthHistories.SaveDocuments(documentFolder);
                                // allRecords is refreshed only after a successful save, and
                                // UpdatePlotSlider then works from the new count.
                                allRecords = healthItems.Count;
                                UpdatePlotSlider();
                            }
                            catch(Exception excep)
                            {
                                await Message(true, "Could not save the health history data", excep.Message);
                                saved = false;
                            }

                            if(saved)
                            {
                                popupItemAdd.IsOpen = false;
                                // The next number is the current year's item count plus one, or #1
                                // when no history is loaded.
                                itemAddTitle.Text = $"Add Item: #{(healthHistory == null ? 0 : healthHistory.ItemCount()) + 1}";
                                itemAddNoteText.Text = "";
                                itemAddNoteText.Tag = null;
                                itemAddDiastolic.Text = "";
                                itemAddSystolic.Text = "";
                                itemAddGlucose.Text = "";
                                itemAddWeight.Text = "";
                                itemAddPulse.Text = "";
                                itemAddTempC.Text = "";
                                itemAddSpO2.Text  = "";
                                SetTitle();
                                RedrawDistribution();
                                RedrawPlot();
                                // After a successful add the Edit popup is opened through its
                                // app-bar handler. Focus moves to its Cancel button after a 20 ms
                                // delay, once the popup is shown.
                                AppBar_ShowItemEdit(_, __);
                                await Task.Delay(20);
                                itemEditCancel.Focus(FocusState.Programmatic);
                            }
                        }
                        catch(Exception excep)
                        {
                            await Message(true, "Could not commit the record", excep.Message);
                        }
                    }
                }
            }
            else
            {
                // The date shown is the trimmed time that collided with the existing item.
                await Message(true,
                              "Could not add the item",
                              $"The item dated \"{dateTime}\" already exists.\r\n\r\n" +
                              "New items must be at least 1-minute apart.");
            }

            // This reset runs on every path, so Commit stays disabled until ItemAdd_DataChanged
            // finds valid input again.
            itemAddCommit.Background = brushLightGray;
            itemAddCommit.Content = "Commit";
            itemAddCommit.IsEnabled = false;
        }

        private void ItemAdd_Cancel(object c, RoutedEventArgs _)
        {
            // Cancel clears the same fields as a successful add. Setting Tag to null drops the
            // chosen notes, since Tag carries the note index list that ItemEdit_NoteClear sets.
            itemAddTitle.Text = $"Add Item: #{(healthHistory == null ? 0 : healthHistory.ItemCount()) + 1}";
            itemAddNoteText.Tag = null;
            itemAddNoteText.Text = "";
            itemAddDiastolic.Text = "";
            itemAddSystolic.Text = "";
            itemAddGlucose.Text = "";
            itemAddWeight.Text = "";
            itemAddPulse.Text = "";
            itemAddTempC.Text = "";
            itemAddSpO2.Text  = "";
            SetTitle();

            itemAddCommit.Background = brushLightGray;
            itemAddCommit.Content = "Commit";
            itemAddCommit.IsEnabled = false;

            // Both app-bar buttons are re-enabled before the popup closes.
            appBarShowItemEdit.IsEnabled = true;
            appBarShowItemAdd.IsEnabled = true;
            popupItemAdd.IsOpen = false;
        }

        /*   EDIT ITEM POP-UP, EVENT HANDLERS   */

        private async void ItemEdit_SliderChanged(object c,
                                            RangeBaseValueChangedEventArgs _)
        {
            // Changes are skipped during component setup, while a previous change is still
            // running, or when the value is below 1. The busy flag is cleared at the end even
            // after errors, because both try blocks catch.
            if(initializeComponents || itemEditSliderBusy || itemEditSlider.Value < 1)
                return;
            itemEditSliderBusy = true;

            try
            {
                // The plot view is moved to the slider's maximum end, and the range is then
                // recomputed.
                plotSlider.Value = plotSlider.Maximum;
                UpdatePlotSlider();
            }
            catch(Exception excep)
            {
                await Message(true, "ItemEdit_SliderChanged error", excep.Message);
            }
            try
            {
                // The last entry of Years() is taken as the year to edit. An empty list gives
                // index -1, which throws and is reported by the catch below.
                int yearSize = healthHistories.Years().Count();
                int year = healthHistories.Years()[yearSize - 1];
                healthHistory = healthHistories.GetYear(year);

                // The slider is 1-based and the item list 0-based. A value beyond the count is
                // clamped, so a value of 12 with 10 items selects index 9.
                int index = (int) (itemEditSlider.Value - 1);

                if(index >= healthHistory.ItemCount())
                    index = healthHistory.ItemCount() - 1;

                ClassHealthHistoryItem item = healthHistory.GetItems()[index];
                SetItemEdit(item);
                // editItem is set to the shown item before the redraw, so the plot draws with the
                // new selection.
                editItem = item;
                RedrawPlot();
            }
            catch(Exception excep)
            {
                await Message(true, "ItemEdit_SliderChanged error", excep.Message);
            }

            itemEditSliderBusy = false;
        }

        /// <summary>
        /// Item/Edit: by pass popup when ESC is hit.
        /// </summary>
        private void ItemEdit_PreviewKeyDown(object c, KeyRoutedEventArgs e)
        {
            // Escape while the Edit popup is open takes the same path as its Cancel button.
            if(e.Key == VirtualKey.Escape)
            {
                if(popupItemEdit.IsOpen == true)
                    ItemEdit_Cancel(c, e);
            }
        }

        private async void ItemEdit_NoteSelect(object c, RoutedEventArgs _)
        {
            // The flag passed to SelectNote is true for the Edit popup.
            await SelectNote(true);
        }

        /// <summary>
        /// Item/Edit popup COMMIT button event handler.
        /// </summary>
        private async void ItemEdit_Commit(object c, RoutedEventArgs _)
        {
            // The slider value is passed directly to healthHistory.Get, and a null result is
            // reported with that number.
            int index = (int) itemEditSlider.Value;
            ClassHealthHistoryItem item = healthHistory.Get(index);

            if(item == null)
            {
                await Message(true, "Could not commit the edited item", $"Could not find item #{index}");
            }
            else
            {
                // Lock out UI buttons while committing changes
                itemEditCancel.Visibility = Visibility.Collapsed;
                // During the save Cancel is hidden and Commit is disabled, so the popup cannot be
                // closed or committed twice.
                itemEditCommit.Content = "Saving";
                itemEditCommit.Background = brushYellow;
                itemEditCommit.IsEnabled = false;

                await Task.Delay(100);

                // Check for original record:
                DateTimeOffset originalDateTime = item.DateTime;

                // CanCommitEdit also returns the date from the form. originalDateTime, captured
                // above, lets a changed date be detected and the old record found again.
                if(CanCommitEdit(out DateTimeOffset dateTime, out int systolic, out int diastolic, out int pulse,
                              out int weight, out int glucose, out float tempC, out int spO2, out List<int> noteIndexes))
                {
                    // A record with every reading empty is refused and nothing is changed.
                    if(spO2 < 0f && tempC < 0f && weight < 0 && pulse < 0 && systolic < 0 && diastolic < 0 && glucose < 0)
                    {
                        await Message(true, "Could not add the item", "The record does not have any data.");
                    }
                    else if(dateTime == originalDateTime ||
                            await MessageYesNo("The record date is changed",
                                $"Old date: {originalDateTime}\r\nNew date: {dateTime}\r\n\r\n" +
                                "The App will delete the old record and add the new record.\r\n\r\n" +
                                "Do you really want to change the date?"))
                    {
                        // MessageYesNo is asked only when the date differs, because of the
                        // short-circuit. Answering No leaves the stored record unchanged.
                        item = new ClassHealthHistoryItem(dateTime,
                                                          systolic, diastolic, pulse,
                                                          weight, glucose, tempC, spO2,
                                                          noteIndexes);
                        try
                        {
                            // The old record is removed by its original date before the new one is
                            // added, so a changed date does not leave two copies. The record list
                            // gets the new one in the old one's place.
                            healthItems[healthItems.IndexOf(healthHistories.Get(originalDateTime))] = item;
                            healthHistories.Remove(originalDateTime);
                            // The replacement is flagged as modified before it joins
                            // healthHistories.
                            item.IsModified = true;
                            healthHistories.Add(item);

                            bool saved = true;

                            try
                            {
                                // fileSave is disabled right after the save returns and is enabled
                                // again only on the saved path below.
                                await healthHistories.SaveDocuments(documentFolder);
                                fileSave.IsEnabled = false;
                            }
                            catch(Exception excep)
                            {
                                await Message(true, "Could not save the health history data", excep.Message);
                                saved = false;
                            }

                            if(saved)
                            {
                                // GetIndex returns -1 when the date is not in the current year's
                                // history; in that case the slider stays where it was.
                                if((index = healthHistory.GetIndex(item.DateTime)) > -1)
                                    itemEditSlider.Value = index;

                                fileSave.IsEnabled = true;
                                UpdateItemEditSlider();
                                SetTitle();
                            }
                        }
                        catch(Exception excep)
                        {
                            await Message(true, "Could not add the item", excep.Message);
                        }
                    }
                }
            }

            // This cleanup runs on every path: Remove is re-enabled, Cancel is shown again, Commit
            // is disabled and relabelled "Commit...", and then Cancel takes focus.
            DisableButtons();
            itemEditRemove.IsEnabled = true;
            itemEditCancel.Visibility = Visibility.Visible;
            itemEditCommit.Background = brushLightGray;
            itemEditCommit.Content = "Commit...";
            itemEditCommit.IsEnabled = false;
            await Task.Delay(20);
            itemEditCancel.Focus(FocusState.Programmatic);
        }

        private async void ItemEdit_Remove(object c, RoutedEventArgs _)
        {
            // Only the readings listed here are shown in the confirmation. Answering No returns
            // before anything is changed.
            if(await MessageYesNo($"Remove item #{itemEditSlider.Value} now?",
                $"Item: {itemEditDatePicker.Date}\r\n" +
                $"Systolic: {itemEditSystolic.Text}\r\n" +
                $"Diastolic: {itemEditDiastolic.Text}\r\n" +
                $"Pulse: {itemEditPulse.Text}\r\n" +
                $"Weight: {itemEditWeight.Text}\r\n" +
                $"Glucose: {itemEditGlucose.Text}\r\n" +
                $"Note: {itemEditNoteText.Text}") == false)
                return;

            try
            {
                // The popup is closed and its enabled marker turned gray while the removal runs.
                popupItemEdit.IsOpen = false;
                itemEditEnabled.Background = brushGray;
                await Task.Delay(20);
                // The item object is fetched by the picker date before it is removed from
                // healthHistories. After the save, that same object is removed from the flat list.
                ClassHealthHistoryItem item = healthHistories.Get(itemEditDatePicker.Date);
                healthHistories.Remove(itemEditDatePicker.Date);
                await healthHistories.SaveDocuments(documentFolder);

                healthItems.Remove(item);

                // allRecords follows the list count, and both sliders are then recomputed from it.
                allRecords = healthItems.Count;

                UpdateItemEditSlider();
                UpdatePlotSlider();

                // The loop runs eight times (i = 0, 20, ... 140), about 160 ms in all, forcing
                // Commit disabled and gray on each pass.
                for(int i = 0; i < 150; i+= 20)
                {
                    itemEditCommit.IsEnabled = false;
                    itemEditCommit.Background = brushLightGray;
                    await Task.Delay(20);
                }

                itemEditCommit.Background = brushLightGray;
                itemEditCommit.IsEnabled = false;
            }
            catch(Exception excep)
            {
                await Message(true, "Could not remove the item", excep.Message);
            }

            // The popup is reopened and Cancel focused whether or not the removal succeeded.
            itemEditEnabled.Background = brushLightGray;
            popupItemEdit.IsOpen = true;
            await Task.Delay(20);
            itemEditCancel.Focus(FocusState.Programmatic);
            await Task.Delay(20);
        }

        private void ItemEdit_Cancel(object c, RoutedEventArgs _)
        {
            // Cancel writes nothing; it only disables Commit, re-enables the app bar and closes
            // the popup.
            itemEditCommit.Background = brushLightGray;
            itemEditCommit.IsEnabled = false;

            appBarShowItemEdit.IsEnabled = true;
            appBarShowItemAdd.IsEnabled = true;
            popupItemEdit.IsOpen = false;
        }

        private void ItemEdit_NoteClear(object c, RoutedEventArgs _)
        {
            // The note is cleared only when one is set. Tag becomes an empty list rather than
            // null, so the commit sees an explicit empty selection.
            if(itemEditNoteText.Tag != null || !string.IsNullOrWhiteSpace(itemEditNoteText.Text))
            {
                itemEditCommit.Background = brushLightGreen;
                itemEditNoteText.Tag = new List<int>();
                itemEditCommit.IsEnabled = true;
                itemEditNoteText.Text = "";
            }

            // The re-check then sets both Commit buttons from CanCommitAdd, which can undo the
            // enable made just above.
            ItemAdd_DataChanged(c, null);
        }
    }
}
