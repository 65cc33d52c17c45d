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
    public sealed partial class MainPage : Windows.UI.Xaml.Controls.Page
    {
        /*   csv view RADIO BUTTON EVENT HANDLERS   */

        private void XbWeight_Checked(object c, RoutedEventArgs _)
        {
            settings.Values["xbWeight"] = xbWeight.IsChecked;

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

            RedrawDistribution();
            RedrawPlot();
        }

        private void XbPulse_Checked(object c, RoutedEventArgs _)
        {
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

        private async void Folder_Open(object c, RoutedEventArgs _)
        {
            // IsLoading keeps a second click from starting another open while the picker or the
            // reload is still running.
            if(IsLoading)
                return;
            IsLoading = true;

            try
            {
                // The current file is closed before the picker opens, so a cancelled pick still
                // leaves no document open.
                await FileClose();

                FolderPicker picker = new FolderPicker();

                picker.ViewMode = PickerViewMode.Thumbnail;
                picker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
                picker.FileTypeFilter.Add(".mhh");

                documentFolder = await picker.PickSingleFolderAsync();

                // A null result means the user cancelled the picker, and nothing is reloaded.
                if(documentFolder != null)  // User picked a folder.
                {
                    await ResetPlotData();
                }
            }
            catch(Exception excep)
            {
                await Message(true, "Could not select the Health History document folder", excep.Message);
            }

            IsLoading = false;
        }

        private async void Folder_Close(object c, RoutedEventArgs _)
        {
            await FolderClose();
        }

        /// <summary>
        /// Closes the current folder.
        /// </summary>
        private async Task FolderClose()
        {
            await FileClose();
            // The chained assignment clears both the saved access token and the in-memory folder,
            // so the next launch does not reopen it.
            settings.Values["documentFolderToken"] = documentFolder = null;
            UpdateFolderButtons();
        }

        private async void Folder_Rename(object c, RoutedEventArgs _)
        {
            if(IsLoading || documentFolder == null)
                return;
            IsLoading = true;

            try
            {
                string message = "";
                System.Collections.Generic.IReadOnlyList<IStorageItem> list = await documentFolder.GetItemsAsync();

                if(list != null && list.Count > 0)
                    message = "\r\n\r\n   ** Any related OneDrive folder with the old name\r\n   ** must be renamed to match.";

                var renameBox = new DialogRename(documentFolder.Name, documentFolder.Name, message)
                {
                    Title = "Rename The Health History Document's Folder" + ("    " + versionInfo).PadLeft(760- "Rename The Health History Document's Folder".Length * 7)
                };
#pragma warning disable CS4014
                // The dialog is not awaited here. The loop below polls Result instead.
                renameBox.ShowAsync();
#pragma warning restore CS4014

                // Result stays None until the dialog closes, so this waits in 100 ms steps without
                // blocking the UI thread.
                while(renameBox.Result == ContentDialogResult.None)
                    await Task.Delay(100);

                // Anything other than the primary button, such as cancel or close, leaves the
                // folder as it is and releases the loading flag.
                if(renameBox.Result != ContentDialogResult.Primary)
                {
                    IsLoading = false;
                    return;
                }

                // The open file is closed before the rename so that nothing under the folder is
                // held while its name changes.
                await FileClose();
                // If the new name collides with an existing folder, a unique name is generated
                // rather than failing.
                await documentFolder.RenameAsync(renameBox.RenameText,
                                                 NameCollisionOption.GenerateUniqueName);

                ResetPlotData();
            }
            catch(Exception excep)
            {
                await Message(true, "Could not rename the folder", excep.Message);
            }
            IsLoading = false;
        }

        private async void Folder_Delete(object c, RoutedEventArgs _)
        {
            await FileClose();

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
        /// Popup/Convert event.  Simply close the pop-up box.
        /// </summary>
        private void Popup_ConvertClose(object c, RoutedEventArgs _)
        {
            popupConvert.IsOpen = false;
        }

        /// <summary>
        /// Popup.Closed event: redisplay the appbar options.
        /// </summary>
        private void Popup_Closed(object c, object _)
        {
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
                string dateFormat = "yyyy/MM/dd HH:mm";
                // The time is shown with a 24-hour clock to the minute, refreshed on each timer
                // tick while the add popup is open.
                itemAddTime.Text = DateTime.Now.ToString(dateFormat) + "  (24H)";
            }
        }

        private void Page_Unloaded(object c, RoutedEventArgs _)
        {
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
                throw new Exception("Page_Unloaded clean-up failed\r\n" + excep.Message + "\r\n" + excep.StackTrace);
            }
        }

        private async void Page_Loaded(object _, RoutedEventArgs __)
        {
            if(IsLoading)
                return;
            IsLoading = true;

            await FileClose();

            // TryGetValue leaves the value null when the setting was never stored, which selects
            // the defaults below.
            settings.Values.TryGetValue("xbWeight", out object xen);
            settings.Values.TryGetValue("xbPulse", out object xep);
            settings.Values.TryGetValue("xbTempC", out object xet);
            settings.Values.TryGetValue("xbSpO2", out object xeo);

            // On first run, weight and pulse are shown, temperature and SpO2 are hidden, and these
            // defaults are saved at once.
            if(xen == null)
                settings.Values["xbWeight"] = xbWeight.IsChecked = true;
            else
                xbWeight.IsChecked = (bool)xen;

            if(xep == null)
                settings.Values["xbPulse"] = xbPulse.IsChecked = true;
            else
                xbPulse.IsChecked = (bool)xep;

            if(xet == null)
                settings.Values["xbTempC"] = xbTempC.IsChecked = false;
            else
                xbTempC.IsChecked = (bool)xet;

            if(xeo == null)
                settings.Values["xbSpO2"] = xbSpO2.IsChecked = false;
            else
                xbSpO2.IsChecked = (bool)xeo;

            // Panel visibility is set here directly because restoring IsChecked from settings is
            // not relied on to raise the checked handlers.
            panelDistributionWeight.Visibility = ((bool) xbWeight.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            panelWeight.Visibility = ((bool) xbWeight.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            editWeight.Visibility = ((bool) xbWeight.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            addWeight.Visibility = ((bool) xbWeight.IsChecked) ? Visibility.Visible : Visibility.Collapsed;

            panelDistributionTempC.Visibility = ((bool) xbTempC.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            panelTempC.Visibility = ((bool) xbTempC.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            editTempC.Visibility = ((bool) xbTempC.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            addTempC.Visibility = ((bool) xbTempC.IsChecked) ? Visibility.Visible : Visibility.Collapsed;

            panelDistributionPulse.Visibility = ((bool) xbPulse.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            panelPulse.Visibility = ((bool) xbPulse.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            editPulse.Visibility = ((bool) xbPulse.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            addPulse.Visibility = ((bool) xbPulse.IsChecked) ? Visibility.Visible : Visibility.Collapsed;

            panelDistributionSpO2.Visibility = ((bool) xbSpO2.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            panelSpO2.Visibility = ((bool) xbSpO2.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            editSpO2.Visibility = ((bool) xbSpO2.IsChecked) ? Visibility.Visible : Visibility.Collapsed;
            addSpO2.Visibility = ((bool) xbSpO2.IsChecked) ? Visibility.Visible : Visibility.Collapsed;

            #region Handle configuration error which we would like not to do
            try
            {
                // The diastolic canvas serves as the reference canvas, and its current height sets
                // the running window.
                plotCanvas = plotDiastolic;
                ClassCanvas.RunningWindow = plotCanvas.ActualHeight;

                InitializePlots();
                UpdateFolderButtons();
                InitializeComboBoxes();

                // The release notes are read from a resource embedded in the assembly under this
                // exact name.
                Assembly assembly = GetType().GetTypeInfo().Assembly;
                Stream resource = assembly.GetManifestResourceStream("MyHealthHistory.release-notes.txt");
                StreamReader reader = new StreamReader(resource);
                plotReleaseNotes.Text = reader.ReadToEnd();
                resource.Dispose();
                reader.Dispose();
            }
            catch(Exception ex)
            {
                await Message(false,
                    "INITIALIZATION FAILED",
                    "\r\n     " + ex.Message + "\t\r\n" + ex.StackTrace +
                    "\r\n\r\n     The App will now close.");

                // Exit is attempted after the message, and any failure from it is ignored so the
                // handler can still finish.
                try
                {
                    CoreApplication.Exit();
                }
                catch
                {
                }
            }
            #endregion

            IsLoading = false;
        }

        /// <summary>
        /// Page.SizeChanged event: resize the plot canvas.
        /// </summary>
        private async void Page_SizeChanged(object c, SizeChangedEventArgs _)
        {
            await PageSizeChanged();
        }

        /// <summary>
        /// The main plot slider event handler.
        /// </summary>
        private void Plot_SliderValueChanged(object c,
                                             RangeBaseValueChangedEventArgs _)
        {
            // When the slider value is beyond its maximum, the range is recomputed before drawing.
            if(plotSlider.Value > plotSlider.Maximum)
                UpdatePlotSlider();

            RedrawDistribution();
            RedrawPlot();

            SetTitle();
        }

        /*   APP BAR:  "RUNNING AVERAGE LENGTH", "RECORDS TO VIEW" AND "DATA DOT SIZE" EVENT HANDLERS   */

        private async void Item_RunningAvgLength(object c,
                                                SelectionChangedEventArgs _)
        {
            if(healthHistory == null)
                return;

            try
            {
                // No selection means the running average spans every item in the current history.
                if(cbRunningAvgLength.SelectedItem == null)
                    runningAvgLength = healthHistory.ItemCount();
                else
                    runningAvgLength = (int) cbRunningAvgLength.SelectedItem;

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
                if(IsLoading)
                    return;

                // No selection means all records are in view.
                if(cbRecordsToView.SelectedItem == null)
                    recordsToView = allRecords;
                else
                    recordsToView = (int) cbRecordsToView.SelectedItem;

                settings.Values["recordsToView"] = recordsToView;

                // The slider range depends on how many records are viewed, so it is updated before
                // the redraw.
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
            if(IsLoading)
                return;

            // This handler is skipped while loading, so that filling the combo box does not
            // overwrite the saved size.
            settings.Values["dataDotSize"] = (int)dataDotSize.SelectedItem;
            ClassCanvas.DotSize = (int)dataDotSize.SelectedItem;
            RedrawPlot();
        }

        private void Item_DataDotDraw(object c, RoutedEventArgs _)
        {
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
            if(e.Key == VirtualKey.Escape)
            {
                if(popupItemAdd.IsOpen == true)
                    ItemAdd_Cancel(c, e);
            }
        }

        private void ItemAdd_DataChanged(object c, TextChangedEventArgs _)
        {
            // Only the yes or no answer matters here. The parsed values are discarded.
            if(CanCommitAdd(out int _, out int _, out int _, out int _, out int _, out float _, out int _, out List<int> _))
            {
                // The add and edit commit buttons are enabled together, both driven by the add
                // form's validity.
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
            await SelectNote(false);
        }

        /// <summary>
        /// Item/Add popup NOTE ADD button event handler.
        /// </summary>
        private async void ItemAdd_NoteAdd(object c, RoutedEventArgs _)
        {
            if(IsLoading)
                return;
            IsLoading = true;

            string important = itemAddNoteText.Text.Trim();
            List<int> originalIndexes = (List<int>) itemAddNoteText.Tag;
            // With no notes attached this is 0; otherwise it is one past the first attached index.
            // For example, the list [4] gives 5.
            int originalIndex = originalIndexes == null || originalIndexes.Count == 0 ? 0 : originalIndexes[0] + 1;

            // Blank or whitespace note text is never stored.
            if(!string.IsNullOrWhiteSpace(important))
            {
                if(originalIndexes == null)
                    originalIndexes = new List<int>();

                // AddAtEnd returns the index of the new note, and that index is recorded against
                // this item.
                originalIndexes.Add(notes.AddAtEnd(important));
                itemAddNoteText.Tag = originalIndexes;
                itemAddNoteText.Text = originalIndexes.Count.ToString() + original(originalIndex) + ",\r\n" + notes.Get(originalIndex);
                ItemAdd_DataChanged(c, null);
            }

            IsLoading = false;
        }

        /// <summary>
        /// Item/Add popup COMMIT button event handler.
        /// </summary>
        private async void ItemAdd_Commit(object _, RoutedEventArgs __)
        {
            // The time is trimmed before lookup, so two adds within the same trimmed time collide
            // with each other.
            DateTimeOffset dateTime = TrimDateTime(DateTime.Now);
            // A non-null result means a record already exists at this time, and the add is
            // refused.
            ClassHealthHistoryItem item = healthHistories.Get(dateTime);

            itemAddCommit.Background = brushLightGray;
            itemAddCommit.Content = "Commit";
            itemAddCommit.IsEnabled = false;

            // The short delay gives the UI a frame to show the disabled state before the save work
            // begins.
            await Task.Delay(100);

            if(item == null)
            {
                itemAddCommit.Background = brushYellow;
                itemAddCommit.Content = "Saving";
                await Task.Delay(100);

                if(CanCommitAdd(out int systolic, out int diastolic, out int pulse,
                                out int weight, out int glucose, out float tempC, out int spO2,
                                out List<int> noteIndexes))
                {
                    // Negative values mark fields left empty, so a record in which every field is
                    // negative has no data to save.
                    if( spO2 < 0f && tempC < 0f && weight < 0 && pulse < 0 && systolic < 0 && diastolic < 0 && glucose < 0)
                    {
                        await Message(true, "Could not commit the record", "The record does not have any data.");
                    }
                    else
                    {
                        item = new ClassHealthHistoryItem(dateTime,
                                                      systolic, diastolic, pulse,
                                                      weight, glucose, tempC, spO2,
                                                      noteIndexes);

                        try
                        {
                            // The new item is flagged as modified so that the save below writes it
                            // out.
                            item.IsModified = true;
                            healthItems.Add(item);
                            healthHistories.Add(item);

                            bool saved = true;

                            try
                            {
                                await healthHistories.SaveDocuments(documentFolder);
                                // allRecords follows the item count so that the slider range
                                // includes the new record.
                                allRecords = healthItems.Count;
                                UpdatePlotSlider();
                            }
                            catch(Exception excep)
                            {
                                await Message(true, "Could not save the health history data", excep.Message);
                                saved = false;
                            }

                            // The form is cleared only after a successful save. On failure, the
                            // entered values stay in the popup for another try.
                            if(saved)
                            {
                                popupItemAdd.IsOpen = false;
                                // The title shows the number the next added item will take.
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
                                // After a successful add, the edit popup is opened on the records.
                                AppBar_ShowItemEdit(_, __);
                                await Task.Delay(20);
                                // The short wait lets the edit popup appear before focus is moved
                                // to its Cancel button.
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
                await Message(true,
                              "Could not add the item",
                              $"The item dated \"{itemEditDatePicker.Date}\" already exists.\r\n\r\n" +
                              "New items must be at least 1-minute apart.");
            }

            // The commit button always ends up disabled until the input changes again.
            itemAddCommit.Background = brushLightGray;
            itemAddCommit.Content = "Commit";
            itemAddCommit.IsEnabled = false;
        }

        private void ItemAdd_Cancel(object c, RoutedEventArgs _)
        {
            // This reads healthHistory directly, so it needs a history to be loaded.
            itemAddTitle.Text = $"Add Item: #{healthHistory.ItemCount() + 1}";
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

            appBarShowItemEdit.IsEnabled = true;
            appBarShowItemAdd.IsEnabled = true;
            popupItemAdd.IsOpen = false;
        }

        /*   EDIT ITEM POP-UP, EVENT HANDLERS   */

        private async void ItemEdit_SliderChanged(object c,
                                            RangeBaseValueChangedEventArgs _)
        {
            // Setting the plot slider below raises further value-changed events. The busy flag
            // keeps this handler from running again inside itself.
            if(initializeComponents || itemEditSliderBusy)
                return;
            itemEditSliderBusy = true;

            try
            {
                plotSlider.Value = plotSlider.Maximum;
                UpdatePlotSlider();
            }
            catch(Exception excep)
            {
                await Message(true, "ItemEdit_SliderChanged error", excep.Message);
            }
            try
            {
                // The edit slider always works on the most recent year in the histories.
                int yearSize = healthHistories.Years().Count();
                int year = healthHistories.Years()[yearSize - 1];
                healthHistory = healthHistories.GetYear(year);

                // The slider is 1-based while the item list is 0-based.
                int index = (int) (itemEditSlider.Value - 1);

                // An index past the end is clamped to the last item. For example, slider 10 with 8
                // items selects index 7.
                if(index >= healthHistory.ItemCount())
                    index = healthHistory.ItemCount() - 1;

                ClassHealthHistoryItem item = healthHistory.GetItems()[index];
                SetItemEdit(item);
                editItem = item;
                RedrawPlot();
            }
            catch(Exception excep)
            {
                throw new Exception("ItemEdit_SliderChanged " + excep.Message);
            }

            itemEditSliderBusy = false;
        }

        /// <summary>
        /// Item/Edit: by pass popup when ESC is hit.
        /// </summary>
        private void ItemEdit_PreviewKeyDown(object c, KeyRoutedEventArgs e)
        {
            if(e.Key == VirtualKey.Escape)
            {
                if(popupItemEdit.IsOpen == true)
                    ItemEdit_Cancel(c, e);
            }
        }

        private async void ItemEdit_NoteSelect(object c, RoutedEventArgs _)
        {
            await SelectNote(true);
        }

        /// <summary>
        /// Item/Edit popup NoteEdit button event handler.
        /// </summary>
        private async void ItemEdit_NoteEdit(object c, RoutedEventArgs _)
        {
            if(IsLoading)
                return;
            IsLoading = true;

            // When the note box is empty, a hint text is offered for editing instead of an empty
            // string.
            string onlyList = "", numberedList = "", textToEdit = itemEditNoteText.Text.ToString() == "" ?
                "Click this button after selecting or entering text to edit or enhance.\r\n\r\n" :
                itemEditNoteText.Text.ToString();

            if(((List<int>) itemEditNoteText.Tag) != null && ((List<int>) itemEditNoteText.Tag).Count > 0)
            {
                List<int> indexes = (List<int>) itemEditNoteText.Tag;

                foreach(int index in indexes)
                {
                    numberedList += index.ToString() + original(index) + ",\r\n" + notes.Get(index) + "\r\n\r\n";
                    onlyList += notes.Get(index) + "\r\n\r\n";
                }

                // The last two characters are removed, dropping one of the trailing line breaks
                // after the final entry.
                numberedList = numberedList.Substring(0, numberedList.Length - 2);
                onlyList = onlyList.Substring(0, onlyList.Length - 2);
                textToEdit = itemEditNoteText.Text.ToString();
            }

            noteEdit.Title = "Edit" + ("m" + versionInfo).PadLeft(63);
            noteEdit.NoteIndex.Text = notes.Count().ToString();
            noteEdit.NoteList.Text = numberedList;

            // With no attached notes, an italic placeholder replaces the list and the editable box
            // gets its default text.
            if(noteEdit.NoteList.Text == "")
            {
                noteEdit.NoteList.Text = "Notes List\r\n\r\n";
                noteEdit.NoteList.FontStyle = FontStyle.Italic;
                noteEdit.TextEditable.Text = noteEdit.NoteTextDefault;
            }
            else
            {
                noteEdit.TextEditable.Text = onlyList;
                noteEdit.NoteList.FontStyle = FontStyle.Normal;
            }

            noteEdit.TextSelect.Text = noteEdit.TextNew.Text = textToEdit;
            noteEdit.ShowAsync();

            // The dialog's Result is polled in 100 ms steps until it closes.
            while(noteEdit.Result == ContentDialogResult.None)
                await Task.Delay(100);

            if(noteEdit.Result == ContentDialogResult.Primary)
            {
                // Actually "Update" text button:
                if(noteEdit.NoteListIndex >= noteEdit.NoteList.Text.Length)
                    await Message(true, "Cannot edit note item", $"Select a valid note number.");
                else
                {
                    // What's to update?
                    bool textFieldsChanged = noteEdit.OriginalText.Trim() != noteEdit.TextNew.Text.Trim() ||
                                             noteEdit.NoteBoxDefault != noteEdit.TextEditable.Text.Trim();

                    // Text left equal to the box default never counts as a change, even if the
                    // other comparison differed.
                    if(noteEdit.NoteBoxDefault == noteEdit.TextEditable.Text.Trim())
                        textFieldsChanged = false;

                    if(!textFieldsChanged)
                    {
                        await Message(true, "Cannot update note", $"Neither the note nor the editable text has been modified.");
                    }
                    else
                    {
                        // Update one option or the other... logic ensures a single change.
                        if(noteEdit.OriginalText.Trim() != noteEdit.TextNew.Text.Trim())
                        {
                            string fileNote = notes.Get(noteEdit.NoteListIndex);
                            // The replacement affects every occurrence of the original text within
                            // the stored note.
                            fileNote = fileNote.Replace(noteEdit.OriginalText.Trim(), noteEdit.TextNew.Text.Trim());
                            noteEdit.TextSelect.Text = noteEdit.TextNew.Text;
                            notes.Update(noteEdit.NoteListIndex, fileNote);
                        }
                        else
                        {
                            string fileNote = notes.Get(noteEdit.NoteListIndex);
                            fileNote = fileNote.Replace(noteEdit.NoteBoxDefault, noteEdit.TextEditable.Text.Trim());
                            noteEdit.TextSelect.Text = noteEdit.TextEditable.Text.Trim();
                            notes.Update(noteEdit.NoteListIndex, fileNote);
                        }

                        // The notes are written to disk at once only when the dialog asks for it.
                        if(noteEdit.SaveOnUpdate == true)
                            await notes.SaveDocuments(documentFolder);
                    }
                }
            }
            // Actually "Delete" text button:
            else if(noteEdit.Result == ContentDialogResult.Secondary)
            {
                if(noteEdit.NoteListIndex >= noteEdit.NoteList.Text.Length)
                    await Message(true, "Cannot remove note item", $"Select a valid note number.");
                else
                {
                    string fileNote = notes.Get(noteEdit.NoteListIndex);
                    string[] noteCsvFields = fileNote.Split(',');

                    if(noteEdit.RemoveKeepCheckBox.IsChecked == true)
                    {
                        noteEdit.TextSelect.Text = noteEdit.TextNew.Text = noteCsvFields[1];
                        itemAddNoteText.Text = itemEditNoteText.Text = noteCsvFields[1];
                        itemAddNoteText.Tag = itemEditNoteText.Tag = new List<int> { (int) noteCsvFields[0][0] };
                        ItemAdd_DataChanged(c, null);
                    }
                    else
                    {
                        noteEdit.TextSelect.Text = "";
                        itemAddNoteText.Text = itemEditNoteText.Text = "";
                        itemAddNoteText.Tag = itemEditNoteText.Tag = new List<int>();
                        ItemAdd_DataChanged(c, null);
                    }

                    // Remove the note by setting it to blank:
                    notes.Update(noteEdit.NoteListIndex, "");

                    if(noteEdit.SaveOnUpdate == true)
                        await notes.SaveDocuments(documentFolder);
                }
            }

            IsLoading = false;
        }

        /// <summary>
        /// Item/Edit popup NOTE ADD button event handler.
        /// </summary>
        private async void ItemEdit_NoteAdd(object c, RoutedEventArgs _)
        {
            if(IsLoading)
                return;
            IsLoading = true;

            string important = itemEditNoteText.Text.Trim();
            List<int> noteIndexes = (List<int>) itemEditNoteText.Tag;
            // This is 0 when no notes are attached; otherwise it is one past the first attached
            // index.
            int noteIndex = noteIndexes == null || noteIndexes.Count == 0 ? 0 : noteIndexes[0] + 1;

            if(noteIndexes == null)
                noteIndexes = new List<int>();

            noteIndexes.Add(notes.AddAtEnd(important));
            itemEditNoteText.Tag = noteIndexes;
            itemEditNoteText.Text = noteIndexes.Count.ToString() + original(noteIndex) + ",\r\n" + notes.Get(noteIndex);

            IsLoading = false;
        }

        /// <summary>
        /// Item/Edit popup COMMIT button event handler.
        /// </summary>
        private async void ItemEdit_Commit(object c, RoutedEventArgs _)
        {
            // The slider value is used as the item index for the lookup in the current history.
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
                itemEditCommit.Content = "Saving";
                itemEditCommit.Background = brushYellow;
                itemEditCommit.IsEnabled = false;

                // The short delay lets the "Saving" state appear before the work starts.
                await Task.Delay(100);

                // Check for original record:
                DateTimeOffset originalDateTime = item.DateTime;

                if(CommitEdit(out DateTimeOffset dateTime, out int diastolic, out int systolic, out int pulse,
                              out int weight, out int glucose, out float tempC, out int spO2, out List<int> noteIndexes))
                {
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
                        item = new ClassHealthHistoryItem(dateTime,
                                                          diastolic, systolic, pulse,
                                                          weight, glucose, tempC, spO2,
                                                          noteIndexes);
                        try
                        {
                            // The old record is removed by its original date before the new one is
                            // added, so a changed date does not leave two copies.
                            healthHistories.Remove(originalDateTime);
                            item.IsModified = true;
                            healthHistories.Add(item);

                            bool saved = true;

                            try
                            {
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
                                // GetIndex returns -1 when the item is not in the current history,
                                // and the slider is then left where it is.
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

            // Whatever the outcome, the buttons return to their idle state and the Cancel button
            // becomes visible again.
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
                popupItemEdit.IsOpen = false;
                itemEditEnabled.Background = brushGray;
                await Task.Delay(20);
                // The removal is keyed by the date shown in the edit popup, not by the slider
                // index.
                healthHistories.Remove(itemEditDatePicker.Date);
                await healthHistories.SaveDocuments(documentFolder);

                ClassHealthHistoryItem item = healthHistories.Get(itemEditDatePicker.Date);
                healthItems.Remove(item);

                // The record count is refreshed before both sliders recompute their ranges.
                allRecords = healthItems.Count;

                UpdateItemEditSlider();
                UpdatePlotSlider();

                // This loop runs 8 times (i = 0, 20, …, 140), about 160 ms in all, holding Commit
                // disabled while the popup reopens.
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

            itemEditEnabled.Background = brushLightGray;
            // The edit popup is reopened even when removal fails, so the user returns to the same
            // view.
            popupItemEdit.IsOpen = true;
            await Task.Delay(20);
            itemEditCancel.Focus(FocusState.Programmatic);
            await Task.Delay(20);
        }

        private void ItemEdit_Cancel(object c, RoutedEventArgs _)
        {
            itemEditCommit.Background = brushLightGray;
            itemEditCommit.IsEnabled = false;

            appBarShowItemEdit.IsEnabled = true;
            appBarShowItemAdd.IsEnabled = true;
            popupItemEdit.IsOpen = false;
        }

        /// <summary>
        /// Event handler for removing notes from the ADD and EDIT pop-ups
        /// </summary>
        private async void Item_NoteDelete(object c, RoutedEventArgs _)
        {
            if(IsLoading)
                return;
            IsLoading = true;

            string onlyList = "";
            List<int> indexes = null;

            try
            {
                // A Tag of "A" marks the button in the add popup, and any other tag marks the edit
                // popup.
                if(c is AppBarButton ab)
                {
                    if(ab.Tag.ToString() == "A")
                        indexes = (List<int>) itemAddNoteText.Tag;
                    else
                        indexes = (List<int>) itemEditNoteText.Tag;
                }

                // With no attached indexes, the note text was typed or modified rather than
                // selected, so there is nothing to delete.
                if(indexes?.Count > 0)
                {
                    foreach(int index in indexes)
                        onlyList += "\r\n" + original(index) + ",\r\n" + notes.Get(index);
                }
                else
                {
                    await Message(true, "Cannot delete note item",
                        "The current note is of modified text.\r\n" +
                        "Please select a note and then \'OK\' to delete.");

                    IsLoading = false;                    
                    return;
                }
            }
            catch(Exception excep)
            {
                await Message(true, "Cannot delete note item", excep.Message);

                IsLoading = false;
                return;
            }

            if(!await MessageYesNo("Are you sure?", "Really delete this note and text?\r\n\r\n" + onlyList))
            {
                IsLoading = false;
                return;
            }

            // Remove the note by setting it to blank:
            notes.Update(indexes[0], "");

            // This cast requires the sender to be a Button, which the AppBarButton check above
            // satisfies.
            if(((Button)c).Tag.ToString() == "A")
            {
                itemAddNoteText.Tag = null;
                itemAddNoteText.Text = "";
                ItemAdd_DataChanged(c, null);
            }
            else
            {
                itemEditNoteText.Tag = null;
                itemEditNoteText.Text = "";
                // In the edit popup, the item is marked changed and Save is enabled so that the
                // cleared note gets written.
                editItem.IsModified = true;
                fileSave.IsEnabled = true;
            }
            IsLoading = false;
        }

        private void ItemEdit_NoteClear(object c, RoutedEventArgs _)
        {
            // The Tag is reset to an empty list rather than null, so the item commits with no
            // notes.
            if(itemEditNoteText.Tag != null || !string.IsNullOrWhiteSpace(itemEditNoteText.Text))
            {
                itemEditCommit.Background = brushLightGreen;
                itemEditNoteText.Tag = new List<int>();
                itemEditCommit.IsEnabled = true;
                itemEditNoteText.Text = "";
            }

            ItemAdd_DataChanged(c, null);
        }

        /// <summary>
        /// Event handler for the Item Edit flyout button that imports the notes of another notes document.
        /// </summary>
        private async void Item_ImportNotes(object c, RoutedEventArgs _)
        {
            if(IsLoading)
                return;
            IsLoading = true;

            ClassNotes importNotes = new ClassNotes();

            FileOpenPicker fileOpenPicker = new FileOpenPicker();
            fileOpenPicker.ViewMode = PickerViewMode.List;
            fileOpenPicker.FileTypeFilter.Add(ClassNotes.noteType);
            fileOpenPicker.SuggestedStartLocation = PickerLocationId.DocumentsLibrary;
            StorageFile notesFile = await fileOpenPicker.PickSingleFileAsync();

            // The previous token is kept so that it can be restored if the pick is cancelled or
            // the import fails.
            string previousToken = settings.Values["notesFileToken"] == null ? "" : (string) settings.Values["notesFileToken"];

            if(notesFile == null)
            {
                settings.Values["notesFileToken"] = previousToken;
                IsLoading = false;
                return;
            }

            try
            {
                await importNotes.Convert(notesFile.Path);

                // New notes are appended starting at the current count, so the existing indexes
                // never move.
                int addCount = notes.Count();

                for(int i = 0; i < healthItems.Count; ++i)
                {
                    ClassHealthHistoryItem item = healthItems[i];
                    List<int> itemNotes = item.NoteIndexes();
                    List<int> replacements = new List<int>();

                    for(int j = 0; j < itemNotes.Count; ++j)
                    {
                        string note = importNotes.Get(itemNotes[j]);

                        // Imported notes whose text already exists reuse the existing index
                        // instead of being stored twice.
                        if(notes.Contains(note))
                        {
                            replacements.Add(notes.GetIndex(note));
                            item.IsModified = true;
                        }
                        else
                        {
                            // Each note not yet present takes the next free index, which then
                            // advances by one.
                            replacements.Add(addCount);
                            notes.Update(addCount, note);
                            ++addCount;
                            item.IsModified = true;
                        }
                    }

                    // The item's note indexes are replaced with ones that point into this
                    // document's notes.
                    item.NoteIndexes(replacements);
                }

                await notes.SaveDocuments(documentFolder);
                // The file's access token is stored so that the imported notes file can be reached
                // again later.
                settings.Values["notesFileToken"] = StorageApplicationPermissions.FutureAccessList.Add(notesFile);
                AppBar_ShowItemEdit(c, null);
            }
            catch(Exception excep)
            {
                await Message(true, "Could not import the health history notes", excep.Message);
                settings.Values["notesFileToken"] = previousToken;
            }

            IsLoading = false;
        }
    }
}
