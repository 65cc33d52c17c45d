/*
 * Checks ClassNotes, a year's list of numbered notes: how Add assigns and reuses indexes, that
 * Change ignores an unknown index and Delete removes a note, how SelectNote resolves when nothing
 * is tapped, and the notes file's save, load and delete.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.UI.Xaml.Controls;
using Xunit;

namespace MyHealthHistory.Tests
{
    /// <summary>
    /// A year's notes, as the note popups use them through healthHistory.Notes.
    /// </summary>
    [Collection("ContentDialog")]
    public class NotesTests
    {
        [Fact]
        public void Add_ReusesARepeatAndStepsPastUsedIndexes()
        {
            var notes = new ClassNotes();

            Assert.Equal(1, notes.Add("Flu"));
            // A repeat that differs only in case gets the existing index 1, and blank text is not
            // added and gives -1.
            Assert.Equal(1, notes.Add("FLU"));
            Assert.Equal(-1, notes.Add("  "));
            notes.Add(3, "Cold");
            // After indexes 1 and 3, Add gives 4: the free 2 is skipped.
            Assert.Equal(4, notes.Add("Headache"));
            Assert.Equal(3, notes.Count);
        }

        [Fact]
        public void Change_AndDelete_TouchOnlyAnExistingIndex()
        {
            var notes = new ClassNotes();
            int index = notes.Add("Flu");

            notes.Change(index, "Fever");
            // Changing an index that does not exist adds no note.
            notes.Change(index + 1, "Nothing");
            Assert.Equal("Fever", notes.GetNote(index));
            Assert.False(notes.Contains(index + 1));

            notes.Delete(index);
            Assert.False(notes.Contains(index));
            Assert.Equal("", notes.GetNote(index));
        }

        [Fact]
        public async Task SelectNote_TakesThePreselectedNote_WhenNoneWasTapped()
        {
            var notes = new ClassNotes();
            int index = notes.Add("Flu");
            notes.Add("Cold");
            ContentDialog.NextResult = ContentDialogResult.Primary;
            try
            {
                // Run on the pool with a 10-second limit, so a SelectNote that waits for a tap
                // fails the test instead of hanging it. With Primary and no tap, it must return
                // the index of Flu, which is 1.
                Task<int> selecting = Task.Run(() => notes.SelectNote(2025, edit: true));
                Assert.Same(selecting, await Task.WhenAny(selecting, Task.Delay(10000)));
                Assert.Equal(index, await selecting);
            }
            finally
            {
                ContentDialog.NextResult = ContentDialogResult.None;
            }
        }

        [Fact]
        public async Task Save_ThenLoad_ThenDelete_TheYearFile()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            var notes = new ClassNotes();
            notes.Add("Flu");
            // The ' | ' inside this note is the separator of csv lines, and the note must still
            // load back whole.
            notes.Add("New cuff | left arm");
            await notes.Save(folder, 2025);

            var loaded = new ClassNotes();
            await loaded.Load(folder, 2025);
            Assert.Equal(2, loaded.Count);
            Assert.Equal("New cuff | left arm", loaded.GetNote(2));

            await loaded.Delete(folder, 2025);
            Assert.False(File.Exists(temp.File("2025-Health-History-Notes.hhn")));
            // Loading after the file is deleted fails with a message naming the file.
            var e = await Assert.ThrowsAsync<Exception>(() => loaded.Load(folder, 2025));
            Assert.Contains("2025-Health-History-Notes.hhn", e.Message);
        }
    }
}
