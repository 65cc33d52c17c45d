/*
 * Handles three document menu actions on the main page: importing a csv-file into a yearly health
 * history, creating a new document for the current year, and opening an existing hhd-document.
 * Each action first awaits FileClose, then replaces the page's shared state (document,
 * healthHistory, healthItems, allRecords) and refreshes the view. Import and open clear
 * healthItems and close the documents in healthHistories before loading. After loading, they copy
 * the loaded history's items into healthItems and set allRecords to that count. Most failures are
 * shown through Message and end the action.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Core;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.System;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.ViewManagement;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Automation.Peers;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Imports a csv-file into healthHistories, then links the result to its yearly
        /// hhd-document in documentFolder and shows its items.
        /// </summary>
        private async void Item_Import(object sender, RoutedEventArgs e)
        {
            // Awaited before the picker opens, so the previous document is fully closed before any
            // shared state is replaced.
            await FileClose();

            FileOpenPicker documentPicker = new FileOpenPicker();
            documentPicker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
            documentPicker.CommitButtonText = "Import from csv-file";
            documentPicker.ViewMode = PickerViewMode.List;
            documentPicker.FileTypeFilter.Add(".csv");

            StorageFile document = await documentPicker.PickSingleFileAsync();

            if (document is not null)
            {
                string healthHistoryPath;

                try
                {
                    // Cleared before the import, so a failed import leaves an empty list rather
                    // than the previous items.
                    healthItems.Clear();

                    healthHistories.CloseDocuments();
                    await healthHistories.Import(documentFolder, document);
                }
                catch (Exception ex)
                {
                    await Message(true, "Could not import the csv-file document", $"{document.Path}\r\n{ex.Message}");
                    return;
                }

                try
                {
                    // The imported history is taken to be the last entry of healthHistories; with
                    // three histories the index is 2. Any exception from the lookup ends up in the
                    // catch below.
                    int index = healthHistories.Count - 1;
                    healthHistory = healthHistories.GetHealthHistory(index);

                    if (healthHistory == null)
                    {
                        await Message(true, "Could not import the csv-file document", $"{document.Path}\r\nThe Health-History data is null.");
                        return;
                    }
                }
                catch (Exception ex)
                {
                    await Message(true, "Could not import the csv-file document", $"{document.Path}\r\n{ex.Message}");
                    return;
                }

                // A history whose Year is 0 gets no hhd-document, and nothing is shown for it.
                if (healthHistory.Year != 0)
                {
                    // The name follows the same Year-Health-History.hhd pattern that
                    // Item_NewDocument uses.
                    healthHistoryPath = $"{healthHistory.Year}-Health-History.hhd";

                    try
                    {
                        // Any failure here, not only a missing file, leads to the question whether
                        // to create the document.
                        this.document = await documentFolder.GetFileAsync(healthHistoryPath);
                    }
                    catch (Exception ex)
                    {
                        bool done = await MessageYesNo($"Could not access the import related hhd-document", $"'{healthHistoryPath}'\r\n{ex.Message}\r\n\r\nDo you want to create the document now?");

                        if (!done)
                        {
                            return;
                        }

                        try
                        {
                            // Without a collision option, CreateFileAsync fails if the file
                            // already exists, and that case is reported below.
                            this.document = await documentFolder.CreateFileAsync(healthHistoryPath);
                        }
                        catch (Exception ex0)
                        {
                            await Message(true, "Could not create the new document", $"{healthHistoryPath}\r\n{ex0.Message}");
                            return;
                        }
                    }

                    try
                    {
                        foreach (ClassHealthHistoryItem healthHistoryItem in healthHistory.GetItems())
                        {
                            healthItems.Add(healthHistoryItem);
                        }

                        // allRecords holds the full item count; UpdatePlotSlider and the title are
                        // refreshed after it is set.
                        allRecords = healthItems.Count;

                        UpdateFileButtons();
                        UpdatePlotSlider();
                        SetTitle();

                        // Awaited last, so it runs with the imported items and the document
                        // already in place.
                        await ShouldSave();

                    }
                    catch (Exception ex)
                    {
                        await Message(true, "Could not load the Health-History document", $"{this.document.Path}\r\n{ex.Message}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Creates the hhd-document and the matching history for the current year, then opens the
        /// comment-note editor.
        /// </summary>
        private async void Item_NewDocument(object sender, RoutedEventArgs e)
        {
            await FileClose();

            if (documentFolder is null)
            {
                await Message(true, "Could not create the HealthHistory document", "The HealthHistory document folder is undefined.");
                return;
            }

            // Both folder checks come before any file is created, so a missing folder creates
            // nothing.
            if (!DirectoryExists(documentFolder))
            {
                await Message(true, "Could not create the HealthHistory document", "Could not find the HealthHistory document folder.");
                return;
            }

            {
                // The year comes from UTC time, so near the turn of the year it can differ from
                // the local year.
                int year = DateTime.UtcNow.Year;

                string healthHistoryFileName = $"{year}-Health-History.hhd";

                try
                {
                    // FailIfExists keeps an existing document for this year from being
                    // overwritten; the exception goes to the outer catch, and healthHistories.Add
                    // is then skipped.
                    document = await documentFolder.CreateFileAsync(healthHistoryFileName, CreationCollisionOption.FailIfExists);

                    healthHistory = healthHistories.Add(year);

                    if (healthHistory != null)
                    {
                        try
                        {
                            // A failure to create the notes file or to load the document is
                            // reported, but the action continues to the editor and the record
                            // list.
                            await healthHistory.Notes.Create(documentFolder, year);
                        }
                        catch (Exception ex)
                        {
                            await Message(true, "Could not create the health history notes file", ex.Message);
                        }

                        try
                        {
                            await healthHistories.LoadDocument(documentFolder, document);
                        }
                        catch (Exception ex)
                        {
                            await Message(true, "Could not load the new document", ex.Message);
                        }

                        // Reuses the menu handler with the same sender and arguments, so the new
                        // document opens with the add-comment-note view.
                        ItemEditAddCommentNoteMenu_Click(sender, e);

                        GetRecordsToViewList();
                    }
                }
                catch (Exception ex)
                {
                    await Message(true, "Could not create a the new document", $"{documentFolder.Path}\\{healthHistoryFileName}\r\n{ex.Message}");
                }
            }
        }

        /// <summary>
        /// Lets the user pick an hhd-document, loads it into healthHistories and shows its items.
        /// </summary>
        private async void Item_OpenDocument(object sender, RoutedEventArgs e)
        {
            await FileClose();

            try
            {
                FileOpenPicker documentPicker = new FileOpenPicker();
                documentPicker.SuggestedStartLocation = PickerLocationId.ComputerFolder;
                documentPicker.CommitButtonText = "Select the document";
                documentPicker.ViewMode = PickerViewMode.List;
                // folderID as SettingsIdentifier makes the picker keep its own remembered
                // location, apart from other pickers.
                documentPicker.SettingsIdentifier = folderID;
                documentPicker.FileTypeFilter.Add(".hhd");

                StorageFile document = await documentPicker.PickSingleFileAsync();

                if (document is not null)
                {
                    try
                    {
                        // The field is set before loading, so the other methods see the picked
                        // file as the current document.
                        this.document = document;

                        healthItems.Clear();

                        healthHistories.CloseDocuments();

                        // ConvertFiles runs before LoadDocument so that the chosen file can be
                        // brought into the current format before it is read.
                        await ConvertFiles();

                        healthHistory = await healthHistories.LoadDocument(documentFolder, document);
                        // Called before healthItems is refilled, unlike in Item_Import, which
                        // fills the items first.
                        GetRecordsToViewList();

                        foreach (ClassHealthHistoryItem healthHistoryItem in healthHistory.GetItems())
                        {
                            healthItems.Add(healthHistoryItem);
                        }

                        allRecords = healthItems.Count;

                        UpdatePlotSlider();

                        SetTitle();
                    }
                    catch (Exception ex)
                    {
                        await Message(true, "Could not load the document", ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches errors from the picker itself; load errors are handled by the inner
                // catch.
                await Message(true, "Could not open the document", ex.Message);
            }
        }
    }
}
