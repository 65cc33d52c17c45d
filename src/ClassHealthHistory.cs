/*
 * Holds one year of health readings in memory, keyed and ordered by date-time, together with a
 * notes table that readings refer to by integer index. Readings come in through Add, through Load,
 * which reads a binary document in one of three record layouts chosen by a leading version double,
 * and through Import, which parses a text export whose first line names its version. Save writes
 * the records back in binary, and Export writes them as pipe-separated text followed by a Notes
 * section. A history-level modified flag, together with each item's own IsModified, tells callers
 * whether Save is needed. Notes must be loaded before binary records are read, because all three
 * binary record readers drop note indexes that the table does not contain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Windows.Storage;
using Windows.Storage.Streams;
using System.Threading.Tasks;
using System.IO;
using Windows.UI.Xaml.Controls;

namespace MyHealthHistory
{
    /// <summary>
    /// Manage the health data for a given year. The data is represented by the ClassHealthHistoryItem class.
    /// </summary>
    public sealed class ClassHealthHistory
    {
        //
        // A list of data organized by date/time (sorted by oldest first)
        //
        private bool modified;
        /// <summary>
        /// Keys are compared by their UTC instant, so two readings at the same moment with
        /// different offsets share one entry. Every walk in this class (Save, Export, Get(int),
        /// GetIndex, GetItems) goes through the keys in ascending order, which is why the 1-based
        /// positions used by Get(int) and GetIndex agree.
        /// </summary>
        private SortedDictionary<DateTimeOffset, ClassHealthHistoryItem> items = new SortedDictionary<DateTimeOffset, ClassHealthHistoryItem>();

        //
        // The 4-year note management object.
        //
        private ClassNotes notes = new ClassNotes();
        /// <summary>
        /// Shared by all the loaders. Load fills it before reading records, Import clears it and
        /// refills it from the export's Notes section, and the binary record readers check indexes
        /// against it.
        /// </summary>
        public ClassNotes Notes    { get { return notes; } }

        //
        // The year of this history.
        //
        private int year;
        /// <summary>
        /// Zero means no year has been chosen yet. In that case Export and Import take the year of
        /// the first item they meet and reject any later item from a different year.
        /// </summary>
        public int  Year { get { return year; } }

        /// <summary>
        /// Set only by Load, and always to 0, 3.0, 4.0 or ClassHealthHistories.DocVersion. Save
        /// uses it to decide whether to write the version-3 end marker, and Load(BinaryReader)
        /// checks it before reading extra note indexes.
        /// </summary>
        public double VersionData { get; private set; }
        public bool UpdateVersion { set; get; }

        //
        // Constructor.
        //
        public ClassHealthHistory(int year)
        {
            // Load uses this year to pick which notes to load. Passing 0 leaves the year to be set
            // by the first item that Export or Import meets.
            this.year = year;
        }

        // 
        // Add a new item to *this* history.
        //
        public void Add(ClassHealthHistoryItem item)
        {
            // A null item is ignored without an error.
            if (item != null)
            {
                // When an item already exists at this date-time, the stored item is kept and the
                // new one is dropped; only the new item's IsModified flag is carried into the
                // history's flag. For example, binary records at 08:30:15 and 08:30:45 both load
                // with the key 08:30:00, so only the first one is kept.
                if (!items.ContainsKey(item.DateTime))
                {
                    items.Add(item.DateTime, item);
                    modified = true;
                }
                else
                {
                    if (item.IsModified)
                    {
                        modified = true;
                    }
                }
            }
        }

        //
        // Return *true* if the data *might* have been modified.
        //
        public bool IsModified()
        {
            // The history-level flag covers additions and removals. Edits made directly to a
            // stored item show up only through that item's IsModified, which is why every item is
            // scanned; the scan stops at the first modified item.
            if (modified)
            {
                return true;
            }

            foreach (var key in items.Keys)
            {
                if (items[key].IsModified)
                {
                    return true;
                }
            }

            return false;
        }

        //
        // Remove the item if it exists.
        //
        public void Remove(DateTimeOffset dateTime)
        {
            // Removing a date-time that is not present does nothing and leaves the modified flag
            // unchanged.
            if (items.ContainsKey(dateTime))
            {
                items.Remove(dateTime);

                modified = true;
            }
        }

        //
        // Save all the items to file. New, change, or deleted items.
        //
        public int Save(BinaryWriter w)
        {
            try
            {   
                // Only the records are written; the leading version double that Load reads first
                // is not written by this method. Each record holds the counter, the date-time
                // string, systolic, diastolic, pulse, weight, glucose, temperature, SpO2 and then
                // the note part, in the order Load3 and Load4 read them. The counter numbers
                // records from 1, and because the readers stop only at a negative id, these ids
                // never end the table.
                int counter = 0;
                foreach (var key in items.Keys)
                {
                    var item = items[key];

                    var dateTime = key;
                    // Rebuilding the value from its parts drops the seconds and milliseconds, and
                    // the result takes the local time zone's offset. For example, 08:30:47 is
                    // written as 08:30:00.
                    dateTime     = new DateTime(dateTime.Year, dateTime.Month, dateTime.Day, dateTime.Hour, dateTime.Minute, second: 0, millisecond: 0);

                    try
                    {
                        w.Write(++counter);
                        // The string uses the current culture's default format, and the readers
                        // parse it back with DateTime.Parse, so reading depends on that culture's
                        // parsing rules.
                        w.Write(dateTime.ToString());
                        w.Write(item.Systolic);
                        w.Write(item.Diastolic);
                        w.Write(item.Pulse);
                        w.Write(item.Weight);
                        w.Write(item.Glucose);
                        // TempC is widened to a double because the readers read it with ReadDouble
                        // and then narrow it back to a float.
                        w.Write((double)item.TempC);
                        w.Write(item.SpO2);

                        // The note part follows the format constant
                        // ClassHealthHistories.DocVersion, not the VersionData of the loaded
                        // document. With 3.0, a single index is written only when the item has
                        // exactly one note. With 4.0, a count, each index and an "EOR" string are
                        // written, and Load4 reads these back.
                        if (ClassHealthHistories.DocVersion == 3.0)
                        {
                            if (item.NoteIndexes.Count == 1)
                            {
                                w.Write(item.NoteIndexes[0]);
                            }
                        }
                        else if (ClassHealthHistories.DocVersion == 4.0)
                        {
                            // The count is cast to a byte to match the single byte Load4 reads
                            // before the indexes. For example, notes {2, 5} are written as the
                            // byte 2, the ints 2 and 5, and then "EOR".
                            w.Write((byte)item.NoteIndexes.Count);
                            foreach (var idx in item.NoteIndexes)
                            {
                                w.Write(idx);
                            }

                            w.Write("EOR");
                        }
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("Could not write item '{0:yyy/MM/dd HH:mm:ss}'.\r\n{1}", item.DateTime, e.Message));
                    }

                    // An item's flag is cleared only after all of its fields were written. If a
                    // later item fails, the earlier items already count as saved.
                    item.IsModified = false;
                }

                // The end marker depends on VersionData from the last Load. Load3 throws on a
                // missing record id instead of treating it as the end, so a version-3 table needs
                // a negative id to stop. Load4 and Load(BinaryReader) also stop at end of stream.
                if (VersionData == 3.0)
                {
                    //
                    // In old version-3 format, Marked (-1) the end of the table with (-1)
                    //
                    w.Write(-1);
                    w.Write(-1);
                }

                // The flag is cleared only when every record has been written; after a failure it
                // keeps its earlier value.
                modified = false;

                //
                // Return the number of items saved;
                //
                return counter;
            }
            catch (Exception e)
            {
                throw new Exception("Could not save the changes\r\n" + e.Message);
            }
        }


        //
        // Export this history to a CV file.
        //
        public async Task
            Export(StorageFile csvFile)
        {
            // The first line is the version header that Import compares against. For example, a
            // DocVersion of 4 is written as "Version 4.0" because of the F1 format.
            string s = string.Format("Version {0:F1}\r\n", ClassHealthHistories.DocVersion);

            // The column-list line starts with "!", and Import skips every line that contains "!"
            // or "Version". It lists SpO2 before TempC, the same order used by the data lines
            // below and by ClassHealthHistoryIndex.
            s += "!Format: (DateTime)DateTime | (int)Systolic | (int)Diastolic | (int)Pulse | (int)Weight | (int)Glucose | (int)SpO2% | (float)TempC | (string)Note\r\n";

            // Holds each distinct "index | text" line for notes used by any item, in order of
            // first use. These lines form the Notes section written after the records.
            List<string> nList = new List<string>();

            foreach (var timeDate in items.Keys)
            {
                // An unset year is taken from the first, oldest item and stored in the field, so
                // Export can change Year as a side effect.
                if (year == 0)
                {
                    year = timeDate.Year;
                }

                if (timeDate.Year != year)
                {
                    throw new Exception(string.Format("Could not export the history. The history contains data for multiple years {0} and {1}", timeDate.Year, year));
                }

                var item = items[timeDate];

                // noteData collects every index of the item, separated by spaces, whether or not
                // the notes table has it. Only indexes found in Notes get a line in the Notes
                // section.
                string noteData = "";
                foreach (var noteIndex in item.NoteIndexes)
                {
                    if (Notes.Contains(noteIndex))
                    {
                        string note = string.Format("{0} | {1}\r\n", noteIndex, Notes.GetNote(noteIndex));

                        //
                        // Add the note used just once.
                        //
                        if (!nList.Contains(note))
                        {
                            nList.Add(note);
                        }
                    }

                    noteData += string.Format("{0} ", noteIndex);
                }

                // Example line: "2021/03/04 08:30:00 | 120 | 80 | 65 | 170 | 95 | 98 | 36.6 | 2
                // 5". An item with no notes ends with "| " and nothing after it, which ImportItem3
                // reads as an empty note list.
                string line = string.Format("{0} | {1} | {2} | {3} | {4} | {5} | {6} | {7} | {8}\r\n", timeDate.ToString("yyyy/MM/dd HH:mm:ss"), item.Systolic, item.Diastolic, item.Pulse, item.Weight, item.Glucose, item.SpO2, item.TempC, noteData.Trim());
                s += line;
            }

            // The Notes header must come after all records. Import treats the first line equal to
            // "Notes" as the start of the note table and reads every line after it as a note.
            s += "Notes\r\n";

            foreach (var note in nList)
            {
                s += note;
            }

            try
            {
                // The whole text is built in memory and written in one call, which replaces the
                // file's contents.
                await FileIO.WriteTextAsync(csvFile, s);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("ClassHeathHistory.Export year {0} to\r\n{1}\r\n{2}", year, csvFile.Path, e.Message));
            }
        }

        //
        // Add a line from a text file to this data history. Expect version-0 data format.
        //
        //  Expect: 
        //    dateTime | systolic | diastolic | pulse | weight | glucose |  note-index 
        //
        // Alt.Expect: 
        //    (string)DateTime | (int)Systolic | (int)Diastolic | (int)Pulse | (int)Weight | (int)Glucose | (int)Note index
        //
        // DateTime      has 32 charactors and looks like: "2020/01/01 00:00:00"
        // Systolic      is an integer",
        // Diastolic     is an integer",
        // Pulse         is an integer value",
        // Weight        is an integer value in pounds",
        // Glucose       is an integer value",
        // note-index    is an index into the notes[] table.",
        //
        private ClassHealthHistoryItem 
            ImportItem(string line)
        {
            // Fields are taken from left to right. Each step finds the next '|', converts the text
            // before it and keeps the rest, so every numeric field must be followed by a '|'. For
            // "2020/01/01 08:00:00 | 120 | 80 | 70 | 180 | 95 | Slept well", the remainder after
            // glucose is "Slept well".
            int n;
            // saveLine keeps the full input for the messages below, because line is shortened
            // after each field.
            var saveLine = line;

            // A line with no '|' at all gives null, and Import skips it without adding anything.
            try
            {
                //
                // Get the first item.
                //
                if ((n = line.IndexOf('|')) < 0)
                {
                    //
                    // Don't expect commont lines.
                    //
                    return null;
                }

                DateTimeOffset dateTime;

                try
                {
                    // DateTime.Parse uses the current culture, and the result becomes a
                    // DateTimeOffset with the local offset. Seconds are kept here, unlike in the
                    // binary loaders.
                    dateTime = DateTime.Parse(line.Substring(0, n).Trim());
                    line = line.Substring(n + 1).Trim();
                }
                catch (Exception e)
                {
                    throw new Exception("Invalid DateTime " + saveLine + "\r\n" + e.Message);
                }

                //
                // Get the systolic
                //
                int systolic;
                int diastolic;
                int pulse;
                int weight;
                int glucose;

                if ((n = line.IndexOf('|')) < 0)
                {
                    throw new Exception("Missing systolic value in: " + saveLine);
                }
                // Convert.ToInt32 throws on text that is not an integer, and the outer catch wraps
                // that error with the line text.
                systolic = Convert.ToInt32(line.Substring(0, n).Trim());
                line = line.Substring(n + 1).Trim();

                //
                // Get diastolic
                //
                if ((n = line.IndexOf('|')) < 0)
                {
                    throw new Exception("Missing diastolic value in: " + saveLine);
                }
                diastolic = Convert.ToInt32(line.Substring(0, n).Trim());
                line = line.Substring(n + 1).Trim();

                //
                // Get pulse
                //
                if ((n = line.IndexOf('|')) < 0)
                {
                    throw new Exception("Missing pulse value in: " + saveLine);
                }
                pulse = Convert.ToInt32(line.Substring(0, n).Trim());
                line = line.Substring(n + 1).Trim();

                //
                // Get weight
                //
                if ((n = line.IndexOf('|')) < 0)
                {
                    throw new Exception("Missing weight value in: " + saveLine);
                }
                weight = Convert.ToInt32(line.Substring(0, n).Trim());
                line = line.Substring(n + 1).Trim();

                //
                // Get glucose
                //
                if ((n = line.IndexOf('|')) < 0)
                {
                    throw new Exception("Missing glucose value in: " + saveLine);
                }
                glucose = Convert.ToInt32(line.Substring(0, n).Trim());
                line = line.Substring(n + 1).Trim();

                //
                // Get the note. It's the index into the notes table.
                //
                List<int> notesList = new List<int>();
                // Whatever follows the glucose field is passed as one string to Notes.Add, and the
                // int it returns becomes the item's only note index. This fills Notes during a
                // version-0 import, which affects the notes fallback at the end of Import.
                if (!string.IsNullOrWhiteSpace(line))
                {
                    //
                    // Notice at this point the index could be invalid and I can't do 
                    // too much about that.
                    //
                    notesList.Add(Notes.Add(line));
                }

                // This constructor takes no temperature or SpO2, which matches the version-0
                // layout.
                var item = new ClassHealthHistoryItem(dateTime, systolic, diastolic, pulse, weight, glucose, notesList);

                return item;
            }
            catch (Exception e)
            {
                throw new Exception("ClassHealthHistory.ImportItem line: " + line + "\r\n" + e.Message);
            }
        }

        //
        // Add a line from a text file to this data history. Expect version-3 data format.
        //
        // Expect (V3.0 data):
        //    dateTime | systolic | diastolic | pulse | weight | glucose | oxygen | tempC | note1 note2 note3 note4
        //
        private ClassHealthHistoryItem 
            ImportItem3(string line, bool version4=false)
        {
            // The line must split into exactly 9 fields on '|', so any field that itself contains
            // '|' makes the line invalid. Fields are addressed through ClassHealthHistoryIndex:
            // date, systolic, diastolic, pulse, weight, glucose, SpO2, TempC, notes.
            try
            {
                string[] items = line.Split('|');
                if (items.Length != 9)
                {
                    throw new Exception("Expect 9-values v0 | v1 | . . . | v7 | v8 in: " + line);
                }

                DateTimeOffset dateTime;
                // When the text has no offset, TryParse assumes the local time zone's offset.
                if (!DateTimeOffset.TryParse(items[(int)ClassHealthHistoryIndex.DateTime].Trim(), out dateTime))
                {
                    throw new Exception("Invalid DateTime value in: " + line);
                }

                int systolic;
                if (!int.TryParse(items[(int)ClassHealthHistoryIndex.Systolic].Trim(), out systolic))
                {
                    throw new Exception("Missing systolic value in: " + line);
                }

                int diastolic;
                if (!int.TryParse(items[(int)ClassHealthHistoryIndex.Diastolic].Trim(), out diastolic))
                {
                    throw new Exception("Missing diastolic value in: " + line);
                }

                int pulse;
                if (!int.TryParse(items[(int)ClassHealthHistoryIndex.Pulse].Trim(), out pulse))
                {
                    throw new Exception("Missing pulse value in: " + line);
                }

                int weight;
                if (!int.TryParse(items[(int)ClassHealthHistoryIndex.Weight].Trim(), out weight))
                {
                    throw new Exception("Missing weight value in: " + line);
                }

                int glucose;
                if (!int.TryParse(items[(int)ClassHealthHistoryIndex.Glucose].Trim(), out glucose))
                {
                    throw new Exception("Missing glucose value in: " + line);
                }

                int SpO2;
                if (!int.TryParse(items[(int)ClassHealthHistoryIndex.SpO2].Trim(), out SpO2))
                {
                    throw new Exception("Missing SP02 value in: " + line);
                }

                float tempC;
                if (!float.TryParse(items[(int)ClassHealthHistoryIndex.TempC].Trim(), out tempC))
                {
                    throw new Exception("Missing temp-C value in: " + line);
                }

                List<int> notesList = new List<int>();
                // Indexes are not checked against Notes here. Import clears Notes first, and in a
                // file laid out as Export writes it the note table comes after the records, so the
                // table is still empty while records are parsed.
                if (!string.IsNullOrWhiteSpace(items[(int)ClassHealthHistoryIndex.Notes]))
                {
                    if (version4)
                    {
                        //
                        // Each item, on the line can contain 0, 1, 2, 3 or (at some point) 4 note indices 
                        // spaced by a space. If each item contains more than one value it contains a space 
                        // so we can't use the Split('|') method.
                        //
                        items = items[(int)ClassHealthHistoryIndex.Notes].Trim().Split(' ');

                        // The local items array is reused for the pieces and hides the class field
                        // of the same name. Split(' ') leaves empty strings for repeated spaces: "
                        // 1  3 " trims to "1  3" and splits into "1", "", "3", which gives notes 1
                        // and 3. Empty or non-numeric pieces are skipped, and a duplicate is kept
                        // only once, at its first position.
                        if (items.Length != 0)
                        {
                            foreach (var noteItem in items)
                            {
                                int value;
                                if (!string.IsNullOrWhiteSpace(noteItem) && int.TryParse(noteItem.Trim(), out value))
                                {
                                    if (!notesList.Contains(value))
                                    {
                                        notesList.Add(value);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        //
                        // Each line contains: index | index | index | index as: -1 | -1 | -1 | 0 or 
                        // -1 | -1 | -1 | 2 or 3 | 2 | -1 | -1 or -1 | -1 | -1 | 1.
                        //
                        if (items[(int)ClassHealthHistoryIndex.Notes].Length > 0)
                        {
                            // Version-3 text holds a single index. Convert.ToInt32 throws for a
                            // field like "1 3", and the error reaches Import as a failed line.
                            int value = Convert.ToInt32(items[(int)ClassHealthHistoryIndex.Notes].Trim());
                            if (!notesList.Contains(value))
                            {
                                notesList.Add(value);
                            }
                        }
                    }
                }

                // This constructor takes tempC before SpO2, which is the reverse of the text
                // column order.
                var item = new ClassHealthHistoryItem(dateTime, systolic, diastolic, pulse, weight, glucose, tempC, SpO2, notesList);

                return item;
            }
            catch (Exception e)
            {
                throw new Exception("ClassHealthHistory.ImportItem line: " + line + "\r\n" + e.Message);
            }
        }

        //
        // Import (read in) an export file.
        //
        public async Task
            Import(StorageFolder documentFolder, StorageFile csvFile)
        {
            // Notes are cleared first, so record parsing starts with an empty table. Records are
            // added on top of the existing items, which are not cleared.
            Notes.Clear();

            IList<string> lines;

            try
            {
                // ReadLinesAsync returns the lines without their line endings, so the comparisons
                // below are made against the bare text.
                lines = await FileIO.ReadLinesAsync(csvFile);
            }
            catch (Exception e)
            {
                throw new Exception("ClassHealthHistory.Import ReadTextAsync\r\n" + csvFile.Path + "\r\n" +  e.Message);
            }

            if (lines.Count != 0)
            {
                string line = lines[0];

                // Any first line other than the current version's header prompts the user; with a
                // DocVersion of 4.0 the expected text is "Version 4.0".
                if (line != string.Format("Version {0:F1}", ClassHealthHistories.DocVersion))
                {
                    //
                    // The file needs to be upgraded.
                    //
                    ContentDialog dlg = new ContentDialog();

                    dlg.Title = "Health History Data import file format has changed";
                    dlg.Content = "The program will convert the file format to the version-4 format.\r\n\r\nDo you want to convert the file now?";

                    dlg.PrimaryButtonText = "Yes";
                    dlg.CloseButtonText = "No";

                    // ShowAsync returns None for the "No" close button and for other ways of
                    // dismissing the dialog; only the primary button goes on. Returning here adds
                    // no items.
                    if (await dlg.ShowAsync() == ContentDialogResult.None)
                    {
                        return;
                    }
                }

                // The version is chosen only by exact header text. A file whose first line is
                // anything else is parsed with the version-0 ImportItem.
                int fileVersion = 0;
                if (line == "Version 4.0")
                {
                    //
                    // We have a csvFile formatted with version-4.0 (V4) of the the application.
                    //
                    fileVersion = 4;
                }
                else if (line == "Version 3.0")
                {
                    //
                    // We have a csvFile formatted with version-3.0 (V3) of the the application. 
                    // C# V4 will always write, read V4 format.
                    //
                    fileVersion = 3;
                }

                // The loop starts at the first line, so the header is skipped only through the
                // "Version" test. A record line that contains "!" or "Version" is skipped in the
                // same way.
                for (int i = 0; i < lines.Count; i++)
                {
                    string item = lines[i];

                    if (!string.IsNullOrWhiteSpace(item) && !item.Contains("!") && !item.Contains("Version"))
                    {
                        //
                        // Old comments or notes.
                        //
                        if (item == "Notes")
                        {
                            //
                            // Process the notes. In C#, V3 and V4 notes are loaded the same.
                            //
                            i++;

                            // Every line after "Notes" is read as a note, with no skipping of '!'
                            // or "Version" lines, and reaching this section ends the import.
                            // Example: "3 | Took medication" splits into two fields and adds note
                            // 3 with the text "Took medication". A negative index, a non-number, a
                            // blank note or an extra '|' makes the line be ignored.
                            for (; i < lines.Count; i++)
                            {
                                item = lines[i];

                                string[] fields = item.Split('|');
                                int index;
                                if (fields.Length == 2 && int.TryParse(fields[(int)ClassNote.Index].Trim(), out index) && 0 <= index)
                                {
                                    if (!string.IsNullOrWhiteSpace(fields[(int)ClassNote.Note]))
                                    {
                                        Notes.Add(index, fields[(int)ClassNote.Note].Trim());
                                    }
                                }
                            }

                            //
                            // Done.
                            //
                            return;
                        }

                        // The parser is chosen by fileVersion: 4 reads space-separated note lists,
                        // 3 reads a single note index, and any other value uses the version-0
                        // layout.
                        ClassHealthHistoryItem history;

                        try
                        {
                            if (fileVersion == 4)
                            {
                                history = ImportItem3(item, true);
                            }
                            else if (fileVersion == 3)
                            {
                                history = ImportItem3(item);
                            }
                            else
                            {
                                history = ImportItem(item);
                            }
                        }
                        catch (Exception e)
                        {
                            throw new Exception(string.Format("Could not import line: {0}\r\n{1}\r\n{2}", item, csvFile, e.Message));
                        }

                        // ImportItem returns null for a version-0 line with no '|', and such a
                        // line is skipped.
                        if (history != null)
                        {
                            try
                            {
                                // The first imported item fixes an unset year. An item from
                                // another year stops the import with an exception, after the
                                // earlier lines were already added.
                                if (year == 0)
                                {
                                    year = history.DateTime.Year;
                                }

                                if (history.DateTime.Year != year)
                                {
                                    throw new Exception(string.Format("Could not import the cvsFile data, the file contains data for multiply years {0} and {1}.", history.DateTime.Year, year));
                                }

                                // Add throws on a date-time already present, whether it came from
                                // earlier in the file or was held before the import; the catch
                                // reports that date-time.
                                items.Add(history.DateTime, history);
                                modified = true;
                            }
                            catch (Exception e)
                            {
                                throw new Exception(string.Format("ClassHealthHistory.Import items.Add {0:yyyy/MM/dd HH:mm:ss}\r\n{1}", history.DateTime, e.Message));
                            }
                        }
                    }
                }

                //
                // Read in the notes for V3 imports.
                //
                if (Notes.Count == 0)
                {
                    // This runs only when the file had no Notes section and no version-0 line
                    // added a note. Notes are then loaded from the document folder for the
                    // history's year, which by now is the imported items' year if it was unset.
                    try
                    {
                        await notes.Load(documentFolder, year, 0);
                    }
                    catch (Exception e)
                    {
                        throw new Exception(string.Format("Could not find the {0} notes for document\r\n{1}\r\n{2}", year, documentFolder.Path, e.Message));
                    }
                }
            }
        }

        //
        // Get a count of the items in *this* history.
        //
        public int ItemCount()
        {
            // This counts distinct date-times, since the dictionary holds one item per key.
            return items.Keys.Count;
        }

        //
        // Load the history of the given doc using version-4, version-3 or version-0 schemas.
        //
        public async Task 
            Load(StorageFolder documentFolder, StorageFile document)
        {
            // Both tables are cleared, so Load replaces the history instead of merging into it.
            // Notes are loaded before records because the record readers keep only note indexes
            // that Notes contains.
            this.Notes.Clear();
            this.items.Clear();

            try
            {
                //
                // Get the notes. 
                //
                await notes.Load(documentFolder, year, fromYear: 0);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not find the {0} notes for document\r\n{1}\r\n{2}", year, document.Path, e.Message));
            }

            //
            // Get the history documents.
            //
            try
            {
                // The first pass reads only the leading double to learn the layout. A read
                // failure, such as a file shorter than 8 bytes, means version 0.
                using (var stream = await document.OpenReadAsync())
                using (var reader = new BinaryReader(stream.AsStreamForRead()))
                {
                    //
                    // Get the verion data 
                    //
                    try
                    {
                        // A version-0 document starts with a record id and a date string instead,
                        // so these bytes decode to some double that is then mapped to 0 below.
                        VersionData = reader.ReadDouble();
                    }
                    catch (Exception)
                    {
                        VersionData = 0;
                    }

                    //
                    // There are, now, 4-versions of the data. Version-0 (before any testing), version-1, 2 and 3 for testing. 
                    //
                    if (VersionData != ClassHealthHistories.DocVersion)
                    {
                        // Any value other than DocVersion, 3.0 and 4.0 is treated as version 0.
                        if (VersionData != 3.0 && VersionData != 4.0)
                        {
                            //
                            // At this point the data is version-0.
                            //
                            VersionData = 0;
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load[1] the history in\r\n" + document.Path + "\r\n" + e.Message);
            }

            try
            {
                // The document is reopened so that reading starts again at the version double,
                // which a version-0 document does not have.
                using (var stream = await document.OpenReadAsync())
                using (var reader = new BinaryReader(stream.AsStreamForRead()))
                {
                    //
                    // History items.
                    //
                    ClassHealthHistoryItem item = null;

                    // Only documents with a version header have these 8 bytes to skip.
                    if (VersionData != 0)
                        reader.ReadDouble();

                    // Version 0 uses the oldest layout, which has no temperature or oxygen
                    // fields.
                    if (VersionData < 3.0)
                    {
                        //
                        // V0 or V1 docs.
                        //
                        while (true)
                        {
                            try
                            {
                                // Load(BinaryReader) returns null at a negative id or when no id
                                // can be read, which ends the loop; any other read error stops the
                                // whole Load.
                                item = Load(reader);
                            }
                            catch (Exception e)
                            {
                                throw new Exception(string.Format("Could not load history-0 item {0} in\r\n{1}\r\n{2}", items.Count + 1, document.Path, e.Message));
                            }

                            if (item == null)
                            {
                                break;
                            }

                            // Add drops a record whose minute-rounded date-time is already present
                            // and keeps the first one.
                            Add(item);
                        }
                    }
                    else if (VersionData == 3.0)
                    {
                        //
                        // V3 docs
                        //
                        while (true)
                        {
                            try
                            {
                                // This loop ends normally only when Load3 returns null for a
                                // negative id.
                                item = Load3(reader);
                            }
                            catch (Exception e)
                            {
                                throw new Exception(string.Format("Could not load history-3 item {0} in\r\n{1}\r\n{2}", items.Count + 1, document.Path, e.Message));
                            }

                            if (item == null)
                            {
                                break;
                            }

                            Add(item);
                        }
                    }
                    else if (VersionData == 4.0)
                    {
                        //
                        // V4 Docs
                        // 
                        while (true)
                        {
                            try
                            {
                                // Load4 ends the loop at a negative id or at the end of the
                                // stream.
                                item = Load4(reader);
                            }
                            catch (Exception e)
                            {
                                throw new Exception(string.Format("Could not load history-4 item {0} in\r\n{1}\r\n{2}", items.Count + 1, document.Path, e.Message));
                            }

                            if (item == null)
                            {
                                break;
                            }

                            Add(item);
                        }
                    }
                    else
                    {
                        // Reached only when VersionData equals ClassHealthHistories.DocVersion and
                        // that value is not below 3.0 and is neither 3.0 nor 4.0.
                        throw new Exception(string.Format("The file version '{0}' is not the expected version '{1}' in:\r\n{2}", VersionData, "4.0", document.Path));
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not load[2] the history in\r\n" + document.Path + "\r\n" + e.Message);
            }

            // Add set the flag for each loaded record, so clearing it here marks the freshly
            // loaded history as unchanged.
            this.modified = false;
        }

        //
        // Load a item from disk.
        //
        public ClassHealthHistoryItem
            Load4(BinaryReader r)
        {
            int id;
            try
            {
                // A negative id, or any failure to read one including end of stream, ends the
                // table and returns null.
                id = r.ReadInt32();
                if (id < 0)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                //
                // Done. No more records.
                //
                return null;
            }

            DateTimeOffset dateTime;
            try
            {
                // Only whole minutes are kept, so "2021/03/04 08:30:47" becomes 08:30:00. The
                // DateTime then converts to a DateTimeOffset with the local offset.
                DateTime reading = DateTime.Parse(r.ReadString());

                //
                // Clear the seconds and milliseconds.
                //
                dateTime = new DateTime(reading.Year, reading.Month, reading.Day, reading.Hour, reading.Minute, second: 0, millisecond: 0);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the date-time in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the systolic reading.
            //
            int systolic;
            try
            {
                systolic = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the systolic in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the diastolic reading.
            int diastolic;
            try
            {
                diastolic = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the diastolic in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the pulse.
            //
            int pulse;
            try
            {
                pulse = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the pulse in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the weight.
            //
            int weight;
            try
            {
                weight = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the weight in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Then the glucose.
            //
            int glucose;
            try
            {
                glucose = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the glucose in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the temperature and oxygen values.
            //
            float tempC;
            try
            {
                // Temperature is stored as a double and narrowed to a float.
                tempC = (float)r.ReadDouble();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the Temp-C in record {0}\r\n{1}", id, e.Message));
            }

            int SpO2;
            try
            {
                SpO2 = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the SpO2% in record {0}\r\n{1}", id, e.Message));
            }

            List<int> notesIndexList = new List<int>();

            //
            // Next, get the notes. Each item can have zero or more notes the count
            // is recorded before the index of each record, at the end.
            //
            byte noteCount;
            try
            {
                // The count is a single byte, so a record can list 0 to 255 note indexes.
                noteCount = r.ReadByte();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the note index count (0 to 255) in record {0}\r\n{1}", id, e.Message));
            }

            for (byte i = 0; i < noteCount; i++)
            {
                int notesIndex;
                try
                {
                    notesIndex = r.ReadInt32();
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format("Could not read the note '{0}' in record {1}\r\n{2}", i, id, e.Message));
                }

                //
                // This should not happen. An unknown index is skipped, and the rest are still read.
                //
                if (notesIndex < 0 || !Notes.Contains(notesIndex))
                {
                    continue;
                }

                notesIndexList.Add(notesIndex);
            }

            //
            // Skip "EOR".
            //
            try
            {
                // ReadString expects a length-prefixed string. Any value other than "EOR" throws,
                // and that exception passes through because only EndOfStreamException is caught.
                var eor = r.ReadString();
                if (eor != "EOR")
                {
                    throw new Exception(string.Format("Expected end-of-record 'EOR' and not '{0}' in record {1}", eor, id));
                }
            }
            catch(EndOfStreamException)
            {
                //
                // Don't crash on reading old documents that end without it. C# always writes out the EOR, even if the item is a dummy.
                //
            }

            return new ClassHealthHistoryItem(dateTime, systolic, diastolic, pulse, weight, glucose, tempC, SpO2, notesIndexList);
        }

        //
        // Load a item from disk. Expect 9-values (v0 - v8) in the schema.
        //
        public ClassHealthHistoryItem 
            Load3(BinaryReader r)
        {
            int id;
            try
            {
                // A read failure here, including end of stream, throws. Only a negative id, such
                // as the -1 that Save writes after a version-3 table, returns null.
                id = r.ReadInt32();
                if (id < 0)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not read the record ID\r\n" + e.Message);
            }

            DateTimeOffset dateTime;
            try
            {
                DateTime reading = DateTime.Parse(r.ReadString());

                //
                // Clear the seconds and milliseconds.
                //
                dateTime = new DateTime(reading.Year, reading.Month, reading.Day, reading.Hour, reading.Minute, second: 0, millisecond: 0);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the date-time in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the systolic reading.
            //
            int systolic;
            try
            {
                systolic = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the systolic in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the diastolic reading.
            //
            int diastolic;
            try
            {
                diastolic = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the diastolic in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the pulse.
            //
            int pulse;
            try
            {
                pulse = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the pulse in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the weight.
            //
            int weight;
            try
            {
                weight = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the weight in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Then the glucose.
            //
            int glucose;
            try
            {
                glucose = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the glucose in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the temperature and oxygen values.
            //
            float tempC;
            try
            {
                tempC = (float)r.ReadDouble();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the Temp-C in record {0}\r\n{1}", id, e.Message));
            }

            int SpO2;
            try
            {
                SpO2 = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the SpO2% in record {0}\r\n{1}", id, e.Message));
            }

            List<int> notesIndexList = new List<int>();

            //
            // Finally, the agreed upon note for the day.
            //
            int notesIndex;
            try
            {
                // Exactly one index follows each record. It is kept only when Notes contains it,
                // so an index such as -1 leaves the item with no notes while the reader stays
                // aligned with the next record.
                notesIndex = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the note index in record {0}\r\n{1}", id, e.Message));
            }

            if (Notes.Contains(notesIndex))
            {
                notesIndexList.Add(notesIndex);
            }

            return new ClassHealthHistoryItem(dateTime, systolic, diastolic, pulse, weight, glucose, tempC, SpO2, notesIndexList);
        }

        //
        // Load a item from disk.
        //
        public ClassHealthHistoryItem 
            Load(BinaryReader r)
        {
            int id;
            try
            {
                // As in Load4, a negative id or a failed read ends the table with null.
                id = r.ReadInt32();
                if (id < 0)
                {
                    return null;
                }
            }
            catch (Exception)
            {
                //
                // Done
                //
                return null;
            }

            DateTimeOffset dateTime;
            try
            {
                DateTime reading = DateTime.Parse(r.ReadString());

                //
                // Clear the seconds and milliseconds.
                //
                dateTime = new DateTime(reading.Year, reading.Month, reading.Day, reading.Hour, reading.Minute, second: 0, millisecond: 0);
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the date-time in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the systolic reading.
            //
            int systolic;
            try
            {
                systolic = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the systolic in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the diastolic reading.
            //
            int diastolic;
            try
            {
                diastolic = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the diastolic in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the pulse.
            //
            int pulse;
            try
            {
                pulse = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the pulse in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Get the weight.
            //
            int weight;
            try
            {
                weight = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the weight in record {0}\r\n{1}", id, e.Message));
            }

            //
            // Then the glucose.
            //
            int glucose;
            try
            {
                glucose = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the glucose in record {0}\r\n{1}", id, e.Message));
            }

            List<int> notesIndexList = new List<int>();

            int notesIndex;

            //
            // Finally, the agreed upon note for the day.
            //
            try
            {
                // The version-0 record has no temperature or SpO2, so the note index comes
                // straight after glucose.
                notesIndex = r.ReadInt32();
            }
            catch (Exception e)
            {
                throw new Exception(string.Format("Could not read the note in record {0}\r\n{1}", id, e.Message));
            }

            if (Notes.Contains(notesIndex))
            {
                notesIndexList.Add(notesIndex);

                //
                // Read the remaining note indices of version-4 data.
                //
                if (VersionData == 4.0)
                {
                    // Further ints are read as extra note indexes until a read fails or a value is
                    // negative or not in Notes. The int that stops the loop has already been taken
                    // from the stream.
                    while (true)
                    {
                        try
                        {
                            notesIndex = r.ReadInt32();
                        }
                        catch
                        {
                            break;
                        }

                        if (notesIndex < 0 || !Notes.Contains(notesIndex))
                        {
                            break;
                        }

                        notesIndexList.Add(notesIndex);
                    }
                }
            }

            // The constructor without temperature and SpO2 is used for this layout.
            return new ClassHealthHistoryItem(dateTime, systolic, diastolic, pulse, weight, glucose, notesIndexList);
        }

        //
        // Return the item for the given date or null if there was no item for that date.
        //
        public ClassHealthHistoryItem 
            Get(DateTimeOffset dateTime)
        {
            // Lookup is by exact key. Keys from Load have their seconds cleared, so asking for
            // 08:30:20 finds nothing when the item is stored at 08:30:00.
            if (items.ContainsKey(dateTime))
            {
                return items[dateTime];
            }
            else
            {
                return null;
            }
        }

        //
        // Return the item count-th items in this history.
        //
        public ClassHealthHistoryItem 
            Get(int i)
        {
            // Positions are 1-based in ascending date order: 1 gives the oldest item, and 0,
            // negatives or values above the count give null. Each call walks the keys from the
            // start.
            int count = 0;
            foreach (var key in items.Keys)
            {
                if (i == ++count)
                {
                    return items[key];
                }
            }

            return null;
        }

        //
        // Return a list containing all the items in this history.
        //
        public List<ClassHealthHistoryItem> 
            GetItems()
        {
            // The list is new, but it holds the same item objects, so changes made to them show up
            // in this history and in IsModified.
            List<ClassHealthHistoryItem> list = new List<ClassHealthHistoryItem>();

            foreach (var key in items.Keys)
            {
                var item = items[key];
                list.Add(item);
            }

            return list;
        }

        //
        // Return the index into *this* history.
        //
        public int
            GetIndex(DateTimeOffset dateTime)
        {
            // This returns the same 1-based position that Get(int) uses, so Get(GetIndex(d))
            // returns the item at d. The result is -1 when d is not a key.
            int count = 0;

            foreach (var key in items.Keys)
            {
                ++count;

                if (dateTime == key)
                {
                    return count;
                }
            }

            return -1;
        }

    }

    /// <summary>
    /// Field positions in an exported record line, in the column order Export writes.
    /// </summary>
    public enum ClassHealthHistoryIndex
    {
        /// <summary>
        /// ImportItem3 casts these values to pick fields from a split line, so changing a value
        /// changes which column is read.
        /// </summary>
        DateTime = 0,
        Systolic = 1,
        Diastolic = 2,
        Pulse = 3,
        Weight = 4,
        Glucose = 5,
        SpO2 = 6,
        TempC = 7,
        Notes = 8
    }
}
