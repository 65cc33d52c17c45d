/*
 * Round-trips year documents through ClassHealthHistories in a temporary folder. AddYear builds a
 * 2025 history with two readings, SaveDocuments writes it, a fresh ClassHealthHistories loads it
 * with LoadDocument, and AssertSameReadings compares the two. Other tests use WriteDocument to
 * write binary documents by hand in older layouts (no version header, 3.0 and 4.0) and check how
 * LoadDocument and GetDocumentVersion read them. Each year's notes live in their own notes file,
 * so tests that load a document first write one with SaveNote.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;
using Xunit;

namespace MyHealthHistory.Tests
{
    /// <summary>
    /// Saving and loading the year documents, as MainPage does through ClassHealthHistories.
    /// </summary>
    public class HealthHistoriesTests
    {
        /// <summary>
        /// Morning carries 42 seconds so a test can see whether seconds survive. After a binary
        /// save and load it comes back as 08:15:00, while Evening has no seconds to lose.
        /// </summary>
        internal static readonly DateTimeOffset Morning = new DateTimeOffset(new DateTime(2025, 3, 5, 8, 15, 42));
        internal static readonly DateTimeOffset Evening = new DateTimeOffset(new DateTime(2025, 6, 1, 19, 30, 0));

        /// <summary>
        /// A 2025 history with two readings, the first with two notes, added as ItemAdd_Commit does.
        /// </summary>
        internal static ClassHealthHistory AddYear(ClassHealthHistories histories)
        {
            ClassHealthHistory healthHistory = histories.Add(2025);
            // Notes.Add returns each note's index, which on an empty year is 1 and then 2, so the
            // first reading refers to notes 1 and 2.
            var notes = new List<int> { healthHistory.Notes.Add("Felt dizzy"), healthHistory.Notes.Add("After a run") };
            var items = new[]
            {
                new ClassHealthHistoryItem(Morning, 121, 81, 71, 181, 96, 36.6f, 97, notes),
                new ClassHealthHistoryItem(Evening, 135, 88, 64, 179, 104, 37.1f, 99, new List<int>())
            };
            foreach (var item in items)
            {
                // Marked modified, as a reading from the add form would be, so that SaveDocuments
                // treats this year as changed.
                item.IsModified = true;
                histories.Add(item);
            }
            return healthHistory;
        }

        /// <summary>
        /// The seven values of a reading, in the order of the add and edit forms.
        /// </summary>
        internal static object[] Values(ClassHealthHistoryItem item)
        {
            // The values are boxed with their own types: ints, and a float for TempC. Assert.Equal
            // on these arrays therefore needs a float such as 36.6f, because a double 36.6 would
            // not match.
            return new object[] { item.Systolic, item.Diastolic, item.Pulse, item.Weight, item.Glucose, item.TempC, item.SpO2 };
        }

        internal static void AssertSameReadings(ClassHealthHistory expected, ClassHealthHistory actual, bool secondsCleared)
        {
            // Readings are compared by position, so both histories must list them in the same
            // order. Notes are compared by index and text, not by count.
            List<ClassHealthHistoryItem> want = expected.GetItems(), got = actual.GetItems();
            Assert.Equal(want.Count, got.Count);
            for (int i = 0; i < want.Count; i++)
            {
                var time = want[i].DateTime;
                // With secondsCleared, an expected 08:15:42 becomes 08:15:00 (42 seconds
                // subtracted), matching a binary save and load. A csv round trip keeps the seconds
                // and passes false.
                Assert.Equal(secondsCleared ? time.AddSeconds(-time.Second) : time, got[i].DateTime);
                Assert.Equal(Values(want[i]), Values(got[i]));
                Assert.Equal(want[i].NoteIndexes, got[i].NoteIndexes);
                foreach (int index in want[i].NoteIndexes)
                    Assert.Equal(expected.Notes.GetNote(index), actual.Notes.GetNote(index));
            }
        }

        /// <summary>
        /// A null version writes no header, which gives the version-0 layout. Each record action
        /// then writes its fields in order with BinaryWriter, so ints take 4 bytes, doubles 8, and
        /// strings carry a length prefix.
        /// </summary>
        private static void WriteDocument(string path, double? version, params Action<BinaryWriter>[] records)
        {
            using (var writer = new BinaryWriter(File.Create(path)))
            {
                if (version != null)
                    writer.Write(version.Value);
                foreach (var record in records)
                    record(writer);
            }
        }

        /// <summary>
        /// Writes a notes file holding one note at a chosen index. LoadDocument needs the year's
        /// notes file, as the last test shows.
        /// </summary>
        private static async Task SaveNote(StorageFolder folder, int year, int index, string note)
        {
            var notes = new ClassNotes();
            notes.Add(index, note);
            await notes.Save(folder, year);
        }

        [Fact]
        public async Task SaveDocuments_ThenLoadDocument_ReadsEveryReadingBack()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            var histories = new ClassHealthHistories();
            ClassHealthHistory saved = AddYear(histories);

            string message = await histories.SaveDocuments(folder);

            // The message joins three counts, for years, readings and notes, with CRLF line
            // breaks.
            Assert.Equal("Saved 1 year of health history.\r\nSaved 2 health history item records.\r\nSaved 2 health history notes.", message);
            using (var reader = new BinaryReader(File.OpenRead(temp.File("2025-Health-History.hhd"))))
                Assert.Equal(4.0, reader.ReadDouble());
            Assert.True(File.Exists(temp.File("2025-Health-History-Notes.hhn")));
            // Saving must leave no temporary .hhd-tmp file behind.
            Assert.False(File.Exists(temp.File("2025-Health-History.hhd-tmp")));

            var fresh = new ClassHealthHistories();
            ClassHealthHistory loaded = await fresh.LoadDocument(folder, await folder.GetFileAsync("2025-Health-History.hhd"));

            AssertSameReadings(saved, loaded, secondsCleared: true);
            // A freshly loaded history must count as unmodified.
            Assert.False(fresh.IsModified());
        }

        [Fact]
        public async Task SaveDocuments_RewritesOnlyModifiedYears()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            var histories = new ClassHealthHistories();
            AddYear(histories);
            await histories.SaveDocuments(folder);

            // Nothing changed since the last save, so no year is written again.
            Assert.Equal("Could not find any health history years to save.", await histories.SaveDocuments(folder));

            // Removing a reading by its date and time marks the year modified. After the next
            // save, a reload finds only Morning.
            histories.Remove(Evening);
            Assert.True(histories.IsModified());
            await histories.SaveDocuments(folder);
            var fresh = new ClassHealthHistories();
            ClassHealthHistory loaded = await fresh.LoadDocument(folder, await folder.GetFileAsync("2025-Health-History.hhd"));
            Assert.Equal(1, loaded.ItemCount());
        }

        [Fact]
        public async Task GetDocumentVersion_NamesTheYearOfAnOlderDocumentOnly()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            WriteDocument(temp.File("2022-Health-History.hhd"), 0.0);
            WriteDocument(temp.File("2023-Health-History.hhd"), 3.0);
            WriteDocument(temp.File("2024-Health-History.hhd"), 4.0);
            var histories = new ClassHealthHistories();

            // A document with header 0.0 gives the year from its file name, while 3.0 and 4.0
            // documents give no year.
            Assert.Equal("2022", await histories.GetDocumentVersion(await folder.GetFileAsync("2022-Health-History.hhd")));
            Assert.Equal("", await histories.GetDocumentVersion(await folder.GetFileAsync("2023-Health-History.hhd")));
            Assert.Equal("", await histories.GetDocumentVersion(await folder.GetFileAsync("2024-Health-History.hhd")));
        }

        [Fact]
        public async Task LoadDocument_ReadsAVersion3Document()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            await SaveNote(folder, 2023, 1, "Morning walk");
            // Version-3 record: id, date string, five ints, temperature as a double, SpO2, then
            // one note index. A -1 marks a missing value or no note. The two -1 ints at the end
            // follow the readings and do not become a third reading.
            WriteDocument(temp.File("2023-Health-History.hhd"), 3.0,
                w => { w.Write(1); w.Write("2023/02/01 07:00:42"); w.Write(130); w.Write(85); w.Write(72); w.Write(190); w.Write(100); w.Write(36.8); w.Write(98); w.Write(1); },
                w => { w.Write(2); w.Write("2023/02/02 07:05:00"); w.Write(128); w.Write(84); w.Write(70); w.Write(189); w.Write(-1); w.Write(-1.0); w.Write(-1); w.Write(-1); },
                w => { w.Write(-1); w.Write(-1); });

            ClassHealthHistory loaded = await new ClassHealthHistories().LoadDocument(folder, await folder.GetFileAsync("2023-Health-History.hhd"));

            Assert.Equal(3.0, loaded.VersionData);
            List<ClassHealthHistoryItem> items = loaded.GetItems();
            Assert.Equal(2, items.Count);
            // The seconds in 07:00:42 are dropped on loading, and the double 36.8 comes back as
            // the float 36.8f.
            Assert.Equal(new DateTimeOffset(new DateTime(2023, 2, 1, 7, 0, 0)), items[0].DateTime);
            Assert.Equal(new object[] { 130, 85, 72, 190, 100, 36.8f, 98 }, Values(items[0]));
            Assert.Equal(new[] { 1 }, items[0].NoteIndexes);
            Assert.Empty(items[1].NoteIndexes);
            Assert.Equal("Morning walk", loaded.Notes.GetNote(1));
        }

        [Fact]
        public async Task LoadDocument_ReadsAVersion0Document()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            await SaveNote(folder, 2020, 3, "New cuff");
            // Version-0 record with no header: id, date, systolic, diastolic, pulse, weight,
            // glucose and one note index. There is no temperature or SpO2, and both load as -1.
            WriteDocument(temp.File("2020-Health-History.hhd"), null,
                w => { w.Write(1); w.Write("2020/01/01 08:00:00"); w.Write(140); w.Write(90); w.Write(75); w.Write(200); w.Write(110); w.Write(3); });

            ClassHealthHistory loaded = await new ClassHealthHistories().LoadDocument(folder, await folder.GetFileAsync("2020-Health-History.hhd"));

            ClassHealthHistoryItem item = Assert.Single(loaded.GetItems());
            Assert.Equal(new object[] { 140, 90, 75, 200, 110, -1f, -1 }, Values(item));
            Assert.Equal(new[] { 3 }, item.NoteIndexes);
        }

        /// <summary>
        /// Version-4 record: the version-3 fields up to SpO2, then a byte holding the note count,
        /// that many int indexes, and an end-of-record string.
        /// </summary>
        private static Action<BinaryWriter> Version4Record(int id, string dateTime, string endOfRecord, params int[] noteIndexes)
        {
            return w =>
            {
                w.Write(id); w.Write(dateTime); w.Write(120); w.Write(80); w.Write(70); w.Write(180); w.Write(95); w.Write(36.6); w.Write(97);
                w.Write((byte)noteIndexes.Length);
                foreach (int index in noteIndexes)
                    w.Write(index);
                w.Write(endOfRecord);
            };
        }

        [Fact]
        public async Task LoadDocument_SkipsAnUnknownNoteIndex_AndReportsAWrongEndOfRecord()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            await SaveNote(folder, 2024, 2, "Morning walk");
            WriteDocument(temp.File("2024-Health-History.hhd"), 4.0,
                Version4Record(1, "2024/02/01 07:00:00", "EOR", 9, 2),
                Version4Record(2, "2024/02/02 07:00:00", "EOR"));

            ClassHealthHistory loaded = await new ClassHealthHistories().LoadDocument(folder, await folder.GetFileAsync("2024-Health-History.hhd"));

            Assert.Equal(2, loaded.ItemCount());
            Assert.Equal(new[] { 2 }, loaded.GetItems()[0].NoteIndexes);

            // The same file rewritten with 'EOX' as the first record's end marker, which
            // LoadDocument must reject, naming record 1.
            WriteDocument(temp.File("2024-Health-History.hhd"), 4.0,
                Version4Record(1, "2024/02/01 07:00:00", "EOX"),
                Version4Record(2, "2024/02/02 07:00:00", "EOR"));
            var e = await Assert.ThrowsAsync<Exception>(async () =>
                await new ClassHealthHistories().LoadDocument(folder, await folder.GetFileAsync("2024-Health-History.hhd")));
            Assert.Contains("Expected end-of-record 'EOR' and not 'EOX' in record 1", e.Message);
        }

        [Fact]
        public async Task LoadDocument_FailsWhenTheYearHasNoNotesFile()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            // A header-only 2024 document with no notes file, so loading must fail on the missing
            // notes.
            WriteDocument(temp.File("2024-Health-History.hhd"), 4.0);

            var e = await Assert.ThrowsAsync<Exception>(async () =>
                await new ClassHealthHistories().LoadDocument(folder, await folder.GetFileAsync("2024-Health-History.hhd")));

            Assert.Contains("Could not find the 2024 notes", e.Message);
        }
    }
}
