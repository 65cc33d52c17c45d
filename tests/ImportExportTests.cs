/*
 * Exports a year to a csv-file and imports csv-files through ClassHealthHistories. Import asks a
 * ContentDialog question before converting an older format. The Import helper sets
 * ContentDialog.NextResult to the wanted answer and resets it to None in finally, so even a
 * failing import leaves no answer behind for the next test. An exported file has a version line
 * and one more line, then one pipe-separated line per reading, then a Notes line and 'index |
 * text' lines.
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
    /// Export and Import of csv-files, as the Documents popup does through ClassHealthHistories.
    /// The conversion question is answered through ContentDialog.NextResult, so these tests share
    /// one collection with the note selector's and run one at a time.
    /// </summary>
    [Collection("ContentDialog")]
    public class ImportExportTests
    {
        /// <summary>
        /// Always writes import.csv, replacing the previous one, so several imports in one test
        /// reuse the same file.
        /// </summary>
        private static async Task<StorageFile> WriteCsv(TempFolder temp, string text)
        {
            File.WriteAllText(temp.File("import.csv"), text);
            return await StorageFile.GetFileFromPathAsync(temp.File("import.csv"));
        }

        /// <summary>
        /// The default answer, None, declines the conversion, as closing the dialog would.
        /// </summary>
        private static async Task<ClassHealthHistories> Import(TempFolder temp, string text, ContentDialogResult answer = ContentDialogResult.None)
        {
            var histories = new ClassHealthHistories();
            ContentDialog.NextResult = answer;
            try
            {
                await histories.Import(await temp.Open(), await WriteCsv(temp, text));
            }
            finally
            {
                ContentDialog.NextResult = ContentDialogResult.None;
            }
            return histories;
        }

        [Fact]
        public async Task Export_ThenImport_GivesTheSameReadingsAndNotes()
        {
            using var temp = new TempFolder();
            StorageFolder folder = await temp.Open();
            var histories = new ClassHealthHistories();
            ClassHealthHistory exported = HealthHistoriesTests.AddYear(histories);
            // The one-argument CreateFileAsync fails if the file exists, so this must be a new
            // file.
            StorageFile csvFile = await folder.CreateFileAsync("2025.csv");

            await histories.Export(exported, csvFile);

            string[] lines = File.ReadAllLines(csvFile.Path);
            Assert.Equal("Version 4.0", lines[0]);
            // Csv fields: date with seconds, systolic, diastolic, pulse, weight, glucose, SpO2,
            // temperature, then the note indexes separated by spaces. SpO2 comes before
            // temperature here, the reverse of the Values order.
            Assert.Equal("2025/03/05 08:15:42 | 121 | 81 | 71 | 181 | 96 | 97 | 36.6 | 1 2", lines[2]);
            Assert.Equal(new[] { "Notes", "1 | Felt dizzy", "2 | After a run" }, lines[4..]);

            var target = new ClassHealthHistories();
            await target.Import(folder, csvFile);

            // secondsCleared is false because the csv keeps 08:15:42.
            HealthHistoriesTests.AssertSameReadings(exported, target.GetYear(2025), secondsCleared: false);
            Assert.Equal(2, target.GetYear(2025).Notes.Count);
        }

        [Fact]
        public async Task Import_OlderCsvFiles_OnlyAfterTheConversionIsAccepted()
        {
            using var temp = new TempFolder();
            const string version3 = "Version 3.0\r\n!Format: v3\r\n2024/02/01 07:00:00 | 130 | 85 | 72 | 190 | 100 | 98 | 36.8 | 1\r\nNotes\r\n1 | Morning\r\n";
            // A version-0 line has no version header, no temperature or SpO2, and the note written
            // as text in its last field. Import turns that text into a note with an index.
            const string version0 = "2023/01/10 07:00:00 | 125 | 82 | 70 | 185 | 90 | Coffee before\r\n";

            ClassHealthHistory v3 = (await Import(temp, version3, ContentDialogResult.Primary)).GetYear(2024);
            ClassHealthHistoryItem item = Assert.Single(v3.GetItems());
            Assert.Equal(new object[] { 130, 85, 72, 190, 100, 36.8f, 98 }, HealthHistoriesTests.Values(item));
            Assert.Equal("Morning", v3.Notes.GetNote(Assert.Single(item.NoteIndexes)));

            ClassHealthHistory v0 = (await Import(temp, version0, ContentDialogResult.Primary)).GetYear(2023);
            item = Assert.Single(v0.GetItems());
            Assert.Equal(new object[] { 125, 82, 70, 185, 90, -1f, -1 }, HealthHistoriesTests.Values(item));
            Assert.Equal("Coffee before", v0.Notes.GetNote(Assert.Single(item.NoteIndexes)));

            // Declining the conversion imports no readings from either older file.
            Assert.Equal(0, (await Import(temp, version3)).ItemCount());
            Assert.Equal(0, (await Import(temp, version0)).ItemCount());
        }

        [Theory]
        [InlineData("2025/01/01 07:00:00 |  | 80 | 70 | 180 | 95 | 97 | 36.6 | ", "Missing systolic value")]
        [InlineData("2025/01/01 07:00:00 | 120 | 80 | 70 | 180 | 95 | 97 | 36.6 | \r\n2024/12/31 07:00:00 | 120 | 80 | 70 | 180 | 95 | 97 | 36.6 | ", "multiply years 2024 and 2025")]
        [InlineData("2025/01/01 07:00:00 | 120 | 80 | 70 | 180 | 95 | 97 | 36.6 | \r\n2025/01/01 07:00:00 | 121 | 81 | 71 | 181 | 96 | 98 | 36.7 | ", "items.Add 2025/01/01 07:00:00")]
        public async Task Import_RejectsABadCsvFile(string records, string error)
        {
            using var temp = new TempFolder();

            // Each case is wrapped in a version line and a Notes line with no notes.
            var e = await Assert.ThrowsAsync<Exception>(() => Import(temp, "Version 4.0\r\n" + records + "\r\nNotes\r\n"));

            Assert.Contains(error, e.Message);
        }

        [Fact]
        public async Task Export_NeedsAHistoryAndAFile()
        {
            using var temp = new TempFolder();
            var histories = new ClassHealthHistories();
            StorageFile csvFile = await (await temp.Open()).CreateFileAsync("2025.csv");

            // A null history and a null file each give their own message.
            var noHistory = await Assert.ThrowsAsync<Exception>(() => histories.Export(null, csvFile));
            var noFile = await Assert.ThrowsAsync<Exception>(() => histories.Export(HealthHistoriesTests.AddYear(histories), null));

            Assert.Equal("Could not export from an undefined health history document.", noHistory.Message);
            Assert.Equal("Could not export to an undefined csv-file.", noFile.Message);
        }
    }
}
