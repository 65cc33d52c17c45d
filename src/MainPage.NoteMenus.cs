/*
 * Menu handlers for the current year's notes: importing notes from another year, editing notes one
 * at a time, and deleting notes. Each handler asks the user through ContentDialog prompts and then
 * works on healthHistory.Notes and the documentFolder files. Edit and delete repeat until the user
 * cancels or SelectNote returns a negative index. Delete first strips the note's index from every
 * health history item and saves those documents, and only then deletes the note and saves the
 * notes file.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;
using MyHealthHistory;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using System.Collections.Generic;
using Windows.ApplicationModel.DataTransfer;
using Windows.ApplicationModel;
using Windows.Storage;
using Windows.UI;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        // Import the notes from another years file.
        private async void ItemEditAddCommentNoteMenu_Click(object sender, RoutedEventArgs e)
        {
            // Answering No ends the import before the year prompt is shown.
            if (!await MessageYesNo("Import prior year's document notes",
                "When starting a new year, use this option to copy last year's notes for use with this year's document.\r\n\r\nIf you do not have prior year Health History files, select 'No'.\r\n\r\nDo you want to import the notes now?")) return;

            // Select the year to import from.
            var inputYear = new Windows.UI.Xaml.Controls.TextBox()
            {
                Text = "",
                PlaceholderText = "Year",
                Margin = new Windows.UI.Xaml.Thickness(2)
            };
            ContentDialog dialog = new ContentDialog()
            {
                Title = "Import notes from a document year",
                Content = inputYear,
                PrimaryButtonText = "Import",
                CloseButtonText = "Close"
            };
            // Closing the dialog returns without changes, and so does a blank or whitespace year.
            if (await dialog.ShowAsync() != ContentDialogResult.Primary) return;
            if (String.IsNullOrWhiteSpace(inputYear.Text)) return;

            // Import notes from that year.
            try
            {
                // The text is trimmed before conversion, so " 2023 " becomes 2023. Non-numeric or
                // out-of-range text throws, and the outer catch reports it together with the typed
                // year.
                int year = Convert.ToInt32(inputYear.Text.Trim());
                // Load the notes from items year file.
                try { await healthHistory.Notes.Load(documentFolder, year, 0); }
                catch (Exception ex) { await Message(true, "Could not import the notes", ex.Message); }

                // Update the UI.
                itemEditCommit.Background = brushLightGreen;
                // The Commit button is highlighted and enabled after the load attempt, including
                // when the inner catch has already reported a load failure.
                itemEditCommit.IsEnabled = true;
            }
            catch (Exception ex) { await Message(true, "Could not import the notes", "Document year: " + inputYear.Text.Trim() + "\r\n" + ex.Message); }
        }

        // Edit a note.
        private async void ItemEditEditNoteMenu_Click(object sender, RoutedEventArgs e)
        {
            int noteIndex;
            // Each committed edit is followed by a new selection, so several notes can be edited
            // in one pass. A negative index from SelectNote ends the loop.
            while ((noteIndex = await healthHistory.Notes.SelectNote(healthHistory.Year, true, false)) > -1)
            {
                var noteInput = new Windows.UI.Xaml.Controls.TextBox()
                {
                    Text = healthHistory.Notes.GetNote(noteIndex),
                    TextWrapping = TextWrapping.Wrap,
                    Padding = new Thickness(2),
                    Margin = new Thickness(2),
                    Width = 300
                };
                ContentDialog dialog = new ContentDialog()
                {
                    Title = "Edit the " + healthHistory.Year + " note",
                    Content = noteInput,
                    PrimaryButtonText = "Commit",
                    CloseButtonText = "Cancel"
                };
                var result = await dialog.ShowAsync();
                // Cancel or dismissing the dialog leaves the loop, and the selected note is not
                // changed.
                if (result != ContentDialogResult.Primary) break;

                // The trimmed text replaces the note, and the notes file is saved after each
                // commit rather than once at the end.
                healthHistory.Notes.Change(noteIndex, noteInput.Text.Trim());
                try { await healthHistory.Notes.Save(documentFolder, healthHistory.Year); }
                catch (Exception ex)
                {
                    await Message(true, "Could not save the notes document changes.", ex.Message);
                    // A failed save ends the handler, so no further notes are offered.
                    return;
                }
            }
        }

        // Delete a note from the notes dictionary and remove references from the health history items.
        private async void ItemEditDeleteNoteMenu_Click(object sender, RoutedEventArgs e)
        {
            int noteIndex = await healthHistory.Notes.SelectNote(healthHistory.Year, false, true);
            // Each pass deletes one note and then selects again. The loop ends when SelectNote
            // returns a negative index or the user cancels.
            while (noteIndex > -1)
            {
                string note = healthHistory.Notes.GetNote(noteIndex);
                ContentDialog dialog = new ContentDialog()
                {
                    Title = "Delete the " + healthHistory.Year + " note #" + noteIndex,
                    Content = note + "\r\n\r\n" +
                    "The App will delete the selected note from the " + healthHistory.Year + " notes file and " +
                    "the App will remove all the note references from the " + healthHistory.Year + " health history file.\r\n\r\n" +
                    "Do you want to delete the note now?",
                    PrimaryButtonText = "Delete",
                    CloseButtonText = "Cancel"
                };
                var result = await dialog.ShowAsync();
                if (result != ContentDialogResult.Primary) break;

                // Remove the note references from the health history items.
                bool modified = false;
                // Every item that holds the index has it removed and is flagged IsModified. For
                // example, if two items reference note 3, both lose index 3, and the documents are
                // then saved once.
                foreach (ClassHealthHistoryItem item in healthHistory.GetItems())
                {
                    if (item.NoteIndexes.Contains(noteIndex))
                    {
                        item.NoteIndexes.Remove(noteIndex);
                        item.IsModified = true;
                        modified = true;
                    }
                }

                // Save the changes to the health history document files.
                if (modified)
                {
                    // The item documents are saved only when some item changed. This happens
                    // before the note is deleted, so a failed save returns with the note and the
                    // notes file untouched.
                    try { await healthHistories.SaveDocuments(documentFolder); }
                    catch (Exception ex)
                    {
                        await Message(true, "Could not save the health history document changes.", ex.Message);
                        return;
                    }
                }

                // Delete the note from the notes dictionary.
                healthHistory.Notes.Delete(noteIndex);
                // The notes file is saved only after the item references are already gone.
                try { await healthHistory.Notes.Save(documentFolder, healthHistory.Year); }
                catch (Exception ex)
                {
                    await Message(true, "Could not save the notes document changes.", ex.Message);
                    return;
                }
                // The Commit button is enabled only here, because every failure above returns
                // before this point.
                itemEditCommit.Background = brushLightGreen;
                itemEditCommit.IsEnabled = true;

                // Select the next note.
                noteIndex = await healthHistory.Notes.SelectNote(healthHistory.Year, false, true);
            }
        }
    }
}
