using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Text;

// The Notes Class provides a notes index for the app

namespace MyHealthHistory
{
    /// <summary>
    /// Holds one year's notes as an index-to-text map. The year is set by Create, Load and Save,
    /// and each year's notes live in a file named "&lt;year&gt;-" plus the fixed file name.
    /// </summary>
    public sealed class ClassNotes
    {
        // ***************************************************
        // Class notes and methods
        // ***************************************************
        readonly Dictionary<int, string> notes = new Dictionary<int, string>(); // An index to the notes
        readonly string noteFile = "Health-History-Notes.hhn";                  // Notes file name
        int selectedNoteIndex = -1;                                             // Currently selected note index
        ContentDialog itemSelectDlg = null;                                     // The item selector dialog
        int year = -1;                                                          // The current note year

        #region async Notes.Create(StorageFolder documentFolder, int year) // Creates a new notes list
        /// <summary>
        /// Notes.Create returns when the notes are created
        /// </summary>
        /// <param name="documentFolder"></param>
        /// <param name="year"></param>
        public async Task Create(StorageFolder documentFolder, int year)
        {
            this.year = year;                                   // Note the year
            string path = $"{this.year}-{noteFile}";            // The note's path
            try
            {
                // OpenIfExists leaves an existing year's notes untouched; only a missing file is
                // created empty.
                StorageFile sf = await documentFolder.CreateFileAsync(path, CreationCollisionOption.OpenIfExists);   // Create the notes file  ***UWP***
            }
            catch (Exception mex)
            {
                // Failures are rethrown with the file name added; the original exception type is
                // not kept.
                throw new Exception($"'{path}'\r\n" + mex.Message);
            }
        }
        #endregion

        #region async Notes.Load(StorageFolder documentFolder, int year) // Loads the current notes
        /// <summary>
        /// Notes.Load read in the notes
        /// </summary>
        /// <param name="year"></param>
        /// <param name="documentFolder"></param>
        /// <param name="fromYear"></param>
        public async Task Load(StorageFolder documentFolder, int year, int fromYear = 0)
        {
            // With fromYear given, another year's file is read while the current year stays set,
            // so the next Save writes those notes under the current year's file name.
            this.year = year;           // Current year
            if (fromYear == 0) fromYear = this.year;    // Default to the current year
            // The index is cleared before the file is located, so a failed load leaves it empty
            // rather than holding the previous year.
            notes.Clear();              // Clear the index

            // Read in the notes
            string path = $"{fromYear}-{noteFile}"; // The note's path
            StorageFile sf;
            try
            {
                sf = await documentFolder.GetFileAsync(path);   // Locate the file  ***UWP***
            }
            catch (Exception mex)
            {
                // The message tells the user how to retry from the command bar.
                throw new Exception($"Could not find the file: '{path}'\r\n{mex.Message}\r\nTo retry, tap 'Note file' on the command bar.");
            }

            try
            {
                // Records are read until a negative index or until ReadInt32 throws at the end of
                // the stream, so a file that lacks the -1 marker still loads.
                using (BinaryReader br = new BinaryReader((await sf.OpenReadAsync()).AsStreamForRead())) // Now read in the data  ***UWP***
                {
                    while (true)
                    {
                        int noteIndex;                                  // The current note index
                        // The catch only covers reading the index; if the file ends partway
                        // through a record, ReadString throws and the outer handler reports a
                        // failed load.
                        try
                        {
                            noteIndex = br.ReadInt32();                 // Is next
                            if (noteIndex < 0)
                                break;                                  // End of file marker
                        }
                        catch (Exception)                               // End of file
                        {
                            break;
                        }

                        string note = br.ReadString();                  // Current note
                        // When an index appears twice in a file, the first note wins and later
                        // ones are skipped.
                        if (!notes.ContainsKey(noteIndex))
                            notes.Add(noteIndex, note);                 // Inter new note
                    }
                }

            }
            catch (Exception mex)
            {
                throw new Exception($"Load item notes failed:\r\n{mex.Message}");
            }
        }
        #endregion
        #region async Notes.Delete(StorageFolder documentFolder, int year) // Deletes a year's notes
        /// <summary>
        /// Notes.Delete removes the notes file
        /// </summary>
        /// <param name="year"></param>
        /// <param name="documentFolder"></param>
        public async Task Delete(StorageFolder documentFolder, int year)
        {
            string path = $"{year}-{noteFile}";     // The notes file path
            try
            {
                // This throws if the year has no notes file, and that error is rethrown with the
                // file name.
                await (await documentFolder.GetFileAsync(path)).DeleteAsync();      // Remove the file  ***UWP***
            }
            catch (Exception mex)
            {
                throw new Exception($"{year}-{noteFile} {mex.Message}");
            }
        }
        #endregion
        #region async Notes.Save(StorageFolder documentFolder, int year) // Save the notes
        /// <summary>
        /// Notes.Save generates a file of the notes
        /// </summary>
        /// <param name="documentFolder"></param>
        /// <param name="year"></param>
        public async Task Save(StorageFolder documentFolder, int year)
        {
            this.year = year;               // Note the year
            string path = $"{this.year}-{noteFile}"; // The notes file path
            try
            {
                // ReplaceExisting truncates the old file, so the year's file always ends up
                // holding exactly the current index.
                StorageFile sf = await documentFolder.CreateFileAsync(path, CreationCollisionOption.ReplaceExisting);       // Create the notes file  ***UWP***
                using (BinaryWriter bw = new BinaryWriter(await sf.OpenStreamForWriteAsync()))              // Write out the notes  ***UWP***
                {
                    // Each record is a 4-byte index followed by BinaryWriter's length-prefixed
                    // string; Load reads this same layout back.
                    foreach (int noteIndex in notes.Keys)                   // Go through the notes indexes
                    {
                        bw.Write(noteIndex);                                // Save the index
                        bw.Write(notes[noteIndex]);                         // Save the text
                    }

                    // The -1 index followed by an empty string marks the end, matching the reader
                    // in Load, which stops on any negative index.
                    bw.Write(-1);                                           // End of file marker
                    bw.Write("");
                }    // Close the file
            }
            catch (Exception mex)
            {
                throw new Exception($"MyHealthHistory.Save \r\n{documentFolder.Path}\r\n{this.year}-{noteFile}\r\n{mex.Message}");
            }
        }
        #endregion

        // ***************************************************
        // Notes Implementation
        // ***************************************************
        #region SubClass Notes.Clear() // Clears the notes index
        /// <summary>
        /// Notes.Clear clears the Notes index
        /// </summary>
        public void Clear()
        {
            notes.Clear();          // Clear the index
        }
        #endregion
        #region SubClass Notes.Count { get; } // The number of notes
        /// <summary>
        /// Notes.Count provides the number of notes in the index
        /// </summary>
        /// <returns></returns>
        public int Count { get { return notes.Count; } }
        #endregion

        #region SubClass Notes.Add(string note) // Adds a new note
        /// <summary>
        /// Notes.Add adds a new item note to the index
        /// </summary>
        /// <param name="note"></param>
        /// <returns></returns>
        public int Add(string note)
        {
            // Null, empty or whitespace-only text is never stored and yields -1.
            if (string.IsNullOrWhiteSpace(note))
                return -1;                                  // Ignore empty notes

            foreach (int noteIndex in notes.Keys)
            {
                // Duplicates are matched case-insensitively, so "Flu" and "flu" share one index
                // and the existing index is returned.
                if (notes[noteIndex].ToLower() == note.ToLower())
                    return noteIndex;                       // Return any matching note
            }

            // Create a new note
            int index = notes.Count + 1;                    // This note's index
            // Numbering starts at Count + 1 and steps past used keys; with keys {1, 3}, Count is
            // 2, index 3 is taken, so the new note gets 4.
            while (notes.ContainsKey(index))
                index++;                                    // Skip indexes still in use
            notes.Add(index, note);                         // Add the note to the index
            return index;                                   // Return the index
        }
        #endregion
        #region SubClass Notes.Add(int noteIndex, string note) // Adds a note str at noteIndex
        /// <summary>
        /// Notes.Add adds a new item note to the index
        /// </summary>
        /// <param name="noteIndex"></param>
        /// <param name="note"></param>
        /// <returns></returns>
        public void Add(int noteIndex, string note)
        {
            // An index already in use keeps its old text; use Change to replace it.
            if (!notes.ContainsKey(noteIndex))                  // Create a new note
                notes.Add(noteIndex, note);                     // Add the note to the index
        }
        #endregion

        #region SubClass Notes.GetNote(int index)* // Gets a note text
        /// <summary>
        /// Notes.GetNote provides the item note text at a specific index
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public string GetNote(int index)
        {
            if (notes.ContainsKey(index))
                return notes[index];            // Return the note
            // A missing index gives an empty string rather than throwing.
            return "";
        }
        #endregion
        #region SubClass Notes.Contains(int index)* // Determines if the note index is present
        /// <summary>
        /// Notes.Contains determines if the index is present
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public bool Contains(int index)
        {
            return notes.ContainsKey(index); 
        }
        #endregion
        #region SubClass Notes.Delete(int noteIndex)* // Deletes an index into the notes
        /// <summary>
        /// Notes.Delete deletes the note at noteIndex, if it exists
        /// </summary>
        /// <param name="noteIndex"></param>
        /// <returns></returns>
        public void Delete(int noteIndex)
        {
            // Deleting an absent index does nothing, and the removed index may be reused by a
            // later Add.
            if (notes.ContainsKey(noteIndex))
                notes.Remove(noteIndex);        // Delete the note from the index
        }
        #endregion

        #region SubClass async Notes.SelectNote((int year, bool edit = false, bool delete = false))
        /// <summary>
        /// Notes.SelectNote displays the Notes index and allows for Edit, Delete and Filter functions
        /// </summary>
        /// <param name="year"></param>
        /// <param name="edit"></param>
        /// <param name="delete"></param>
        /// <returns></returns>
        public async Task<int> SelectNote(int year, bool edit = false, bool delete = false)
        {
            try
            {
                string match = "";                              // The partial note match
                while (true)
                {
                    // The selection is reset for each rebuilt list so an index from the previous
                    // filter is not returned.
                    selectedNoteIndex = -1;                     // Clear the selected index
                    ListView lView = new ListView();            // The contents list
                    foreach (int index in notes.Keys)
                    {
                        string note = notes[index];             // The current note
                        // Filtering here is case-sensitive, unlike the duplicate check in Add. An
                        // empty or blank match lists every note.
                        if (string.IsNullOrWhiteSpace(match) ||
                            note.Contains(match))
                        {
                            // Item not filtered
                            TextBlock tb = new TextBlock();     // The content text
                            // The "index: note" format is parsed back in NoteSelected, which takes
                            // the digits before the first colon, so colons inside the note text do
                            // not matter.
                            tb.Text = $"{index}: {note}";       // Assign the text
                            tb.TextWrapping = TextWrapping.WrapWholeWords;      // Wrap the content for this item

                            ListViewItem lvItem = new ListViewItem()    // The current item
                            {
                                MinHeight = 24,
                                Content = tb,
                                Margin = new Thickness(2),              // Inset the content
                            };
                            lvItem.Tapped += NoteSelected;              // Add a tapped event handler
                            lView.Items.Add(lvItem);                    // Add the relative item
                        }
                    }
   
                    ListView messageView = lView;
                    messageView.KeyUp += ListView_KeyUp;
                    // Preselecting the first item lets Enter choose it without a tap.
                    lView.SelectedIndex = 0;

                    // Check for no notes
                    if (lView.Items.Count == 0)
                    {
                        // Handle no matching contents
                        if (string.IsNullOrWhiteSpace(match))
                        {
                            // No notes at all
                            await new ContentDialog()
                            {
                                Title = $"Could not find any {year} notes",
                                CloseButtonText = "Close"
                            }.ShowAsync();

                            return -1;
                        }

                        // No match
                        ContentDialogResult res = await new ContentDialog()
                        {
                            Title = $"Could not find any matching {year} notes",
                            PrimaryButtonText = "Retry...",
                            CloseButtonText = "Close"
                        }.ShowAsync();

                        if (res != ContentDialogResult.Primary)
                            return -1;

                        // Retry rebuilds the list without the match text, so every note is
                        // shown again.
                        match = "";
                        continue;
                    }

                    // Show the contents
                    string title;                                   // The content dialog title
                    string btnText;                                 // The primary button's text         
                    if (delete)
                    {
                        title = $"Delete the selected {year} note:";
                        btnText = "Delete...";
                    }
                    else if (edit)
                    {
                        title = $"Edit the {year} Health History Notes:";
                        btnText = "Edit...";
                    }
                    else
                    {
                        title = $"Select the {year} Health History Note:";
                        btnText = "Select...";
                    }

                    itemSelectDlg = new ContentDialog()            // The item selector dialog
                    {
                        Title = title,     // The dialog title
                        Content = lView,                // The content list
                        PrimaryButtonText = btnText,    // Continue button text
                        SecondaryButtonText = "Filter...",  // Filter button text
                        CloseButtonText = "Close"       // The dialog exit button text
                    };


                    // The inner loop re-shows the same dialog after the "no selection" warning
                    // without rebuilding the list.
                    while (true)
                    {
                        // show the content dialog
                        ContentDialogResult result = await itemSelectDlg.ShowAsync();

                        // get  the selection and any filter match
                        if (result == ContentDialogResult.Primary)
                        {
                            // Continue with the selected note; the preselected item counts
                            // when none was tapped.
                            if (selectedNoteIndex < 0 && lView.SelectedIndex > -1)
                                NoteSelected((ListViewItem)lView.SelectedItem);
                            if (selectedNoteIndex < 0)
                            {
                                // Note not selected
                                await new ContentDialog()
                                {
                                    Title = $"You did not select a note",
                                    Content = $"Please try again.",
                                    CloseButtonText = "Okay"
                                }.ShowAsync();

                                continue;
                            }

                            return selectedNoteIndex;
                        }


                        // Enter in the list hides the dialog and drops it, and returns the
                        // selected note; the Close button returns -1.
                        if(result == ContentDialogResult.None)
                            return itemSelectDlg == null ? selectedNoteIndex : -1;

                        // Filter by partial match
                        TextBox tBox = new TextBox()        // The filter text
                        {
                            PlaceholderText = "Match text . . .",   // Placeholder text
                            Margin = new Thickness(2),      // Inset
                            Width = 300                     // Fixed width
                        };
                        ContentDialog filterDlg = new ContentDialog()        // The filter dialog
                        {
                            Title = $"Note filter",       // Title
                            Content = tBox,
                            PrimaryButtonText = "Find match...",
                            CloseButtonText = "Cancel"
                        };

                        // Cancelling the filter ends the whole selection with -1 rather than
                        // returning to the list.
                        result = await filterDlg.ShowAsync();    // Get the match string or cancel
                        if (result == ContentDialogResult.None)
                            return -1;
                        
                        // The trimmed text becomes the new filter, and the outer loop rebuilds the
                        // list with it.
                        match = tBox.Text.Trim();       // Setup denoting a match is reuquired and retry
                        break;
                    }
                }
            }
            catch (Exception mex)
            {
                throw new Exception($"SelectNote failed:\r\n{mex.Message}");
            }
        }
        #endregion

        #region SubClass Notes.Change(int index, string note)
        /// <summary>
        /// Notes.Change changes the note at index
        /// </summary>
        /// <param name="index"></param>
        /// <param name="note"></param>
        public void Change(int index, string note)
        {
            // An unknown index is ignored, so Change never adds a note.
            if (notes.ContainsKey(index))      // If the note index exists
                notes[index] = note;            // Change the current note
        }
        #endregion

        #region ClassNotes.NoteSelected event handlers
        private void NoteSelected(object sender, TappedRoutedEventArgs e)
        {
            // The index is cleared first so a tap on an unrecognised sender leaves no earlier
            // selection behind.
            selectedNoteIndex = -1;                                         // Initalize the index
            if (sender is ListViewItem)
            {
                ListViewItem lvItem = sender as ListViewItem; // Get the cirrent content item
                NoteSelected(lvItem);
            }
        }
        private void NoteSelected(ListViewItem item)
        {
            selectedNoteIndex = -1;                                         // Initalize the selected index
            string content = (item.Content as TextBlock).Text;              // Get the current content
            int pos = content.IndexOf(':');                                 // Locate the ":" after the index
            if (pos < 0)                                                    // Not found
                return;
            try
            {
                // A prefix that is not a valid integer leaves the selection at -1, which the
                // Select button reports as "no selection".
                selectedNoteIndex = Convert.ToInt32(content.Substring(0, pos)); // Save the index to the content
            }
            catch (Exception)
            {
                selectedNoteIndex = -1;
            }
        }
        #endregion
        #region ClassNotes.ListView_KeyUp
        private void ListView_KeyUp(object sender, KeyRoutedEventArgs e)
        {
            if (e.Key == Windows.System.VirtualKey.Enter)
            {
                if (sender is ListView)
                {
                    ListView lv = sender as ListView;
                    // Enter with no highlighted item is ignored and the dialog stays open.
                    if (lv.SelectedIndex > -1)
                    {
                        NoteSelected((ListViewItem)lv.SelectedItem);

                        // Hiding the dialog makes ShowAsync return None; SelectNote then returns
                        // the index just set.
                        itemSelectDlg.Hide();
                        // The dialog reference is dropped here; SelectNote creates a new one each
                        // time it rebuilds the list.
                        itemSelectDlg = null;
                        GC.Collect();
                    }
                    return;
                }
            }
        }
        #endregion
    }

    /// <summary>
    /// Field positions in an exported note line "index | text".
    /// </summary>
    public enum ClassNote
    {
        Index = 0,
        Note = 1
    }
}
