/*
 * Keeps one ClassHealthHistory per calendar year in a SortedDictionary keyed by year, so every
 * walk over the years runs in ascending order. Items and notes are routed to the year of their
 * DateTime, and that year is created on demand; loading takes the year from the first four
 * characters of the file name. SaveDocuments writes each year that needs it to a temp file that
 * starts with DocVersion, renames that file over the document and then builds a summary message
 * from the counts. Index-based lookups depend on the same ascending key order.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.Storage;

#endregion

namespace MyHealthHistory {
  public sealed class ClassHealthHistories {
    /// <summary>
    /// The key is the year. SortedDictionary keeps keys ascending, which fixes the order seen by
    /// Years, GetHealthHistory and Get(int).
    /// </summary>
    private readonly SortedDictionary<int, ClassHealthHistory> healthHistories = new SortedDictionary<int, ClassHealthHistory>();

    // ReSharper disable once InconsistentNaming
    public static double DocVersion = 4.0;

    /// <summary>
    /// Notes are saved for every year. The year file itself is written only when the year is
    /// modified, when Converted is set, or when the year's UpdateVersion is set. Only years whose
    /// rename succeeded count toward the summary.
    /// </summary>
    public async Task<string> SaveDocuments(StorageFolder documentFolder) {
      await Task.Delay(100);
      var healthHistoryYears = 0;
      var healthHistoryItems = 0;
      var healthHistoryNotes = 0;

      // Save all to temp-files
      foreach (var year in healthHistories.Keys) {
        var healthHistory = healthHistories[year];

        // Check if modified notes and save them
        await healthHistory.Notes.Save(documentFolder, year);
        // Counts notes of every year, including years whose document is not rewritten.
        healthHistoryNotes += healthHistory.Notes.Count;

        // Converted applies to the whole collection, so setting it rewrites every year file.
        if (healthHistory.IsModified() || Converted) {
          var fileName = $"{year}-Health-History.hhd";
          // For year 2021 this writes "2021-Health-History.hhd-tmp" and then renames it to
          // "2021-Health-History.hhd".
          var fileNameTemp = fileName + "-tmp";

          {
            StorageFile documentTemp;
            try {
              // The single-argument overload fails when a file of that name already exists, so a
              // temp file left in the folder makes this year's save throw.
              documentTemp = await documentFolder.CreateFileAsync(fileNameTemp);
            }
            catch (Exception e) {
              throw new Exception($"ClassHealthHistory.SaveDocuments\r\n{e.Message}\r\n{e.StackTrace}");
            }

            {
              Stream stream;
              try {
                stream = await documentTemp.OpenStreamForWriteAsync();

                using (var writer = new BinaryWriter(stream)) {
                  // Rename temp-file to document and save file
                  try {
                    // The version header precedes the payload, and readers read it back with
                    // ReadDouble.
                    writer.Write(DocVersion);
                    // Save returns the number of items it wrote, which feeds the item total.
                    healthHistoryItems += healthHistory.Save(writer);
                    writer.Flush();
                    // The temp file replaces the existing document only once it is fully written,
                    // so a failed write deletes the temp file and leaves the old document.
                    await documentTemp.RenameAsync(fileName, NameCollisionOption.ReplaceExisting);
                    // Incremented only after the rename, so a failed write is never counted.
                    healthHistoryYears++;
                  }
                  catch (Exception e) {
                    try {
                      await documentTemp.DeleteAsync();
                    }
                    catch (Exception e2) {
                      throw new Exception($"ClassHealthHistory.SaveDocuments DeleteAsync\r\n{e.Message}\r\n{e2.Message}");
                    }

                    throw new Exception($"ClassHealthHistory.SaveDocuments RenameAsync\r\n{e.Message}\r\n{e.StackTrace}");
                  }
                }
              }
              catch (Exception e) {
                // Wraps every failure from the block, including the already-wrapped ones thrown by
                // the inner catch, so the message can nest earlier exception text.
                throw new Exception($"ClassHealthHistory.SaveDocuments:\r\nCould not save HealthHistory year {year}\r\n{e}");
              }
            }
          }

          // Skips the UpdateVersion branch so that a year already written is not written a second
          // time.
          continue;
        }

        // A year that is neither modified nor converted is rewritten only when its UpdateVersion
        // flag is set, using the same temp-then-rename steps.
        if (!healthHistory.UpdateVersion) {
          continue;
        }

        {
          var fileName1 = $"{year}-Health-History.hhd";
          var fileNameTemp1 = fileName1 + "-tmp";

          StorageFile documentTemp;
          try {
            documentTemp = await documentFolder.CreateFileAsync(fileNameTemp1);
          }
          catch (Exception e) {
            throw new Exception($"ClassHealthHistory.SaveDocuments UpdateVersion\r\n{e.Message}\r\n{e.StackTrace}");
          }

          {
            Stream stream;
            try {
              stream = await documentTemp.OpenStreamForWriteAsync();

              using (var writer = new BinaryWriter(stream)) {
                // Rename temp-file to document and save file
                try {
                  writer.Write(DocVersion);
                  healthHistoryItems += healthHistory.Save(writer);
                  writer.Flush();
                  await documentTemp.RenameAsync(fileName1, NameCollisionOption.ReplaceExisting);
                  healthHistoryYears++;
                }
                catch (Exception e) {
                  try {
                    await documentTemp.DeleteAsync();
                  }
                  catch (Exception e2) {
                    throw new Exception($"ClassHealthHistory.SaveDocuments DeleteAsync\r\n{e.Message}\r\n{e2.Message}");
                  }

                  throw new Exception($"ClassHealthHistory.SaveDocuments RenameAsync\r\n{e.Message}\r\n{e.StackTrace}");
                }
              }
            }
            catch (Exception e) {
              throw new Exception($"ClassHealthHistory.SaveDocuments:\r\nCould not save HealthHistory year {year}\r\n{e}");
            }
          }
        }
      }

      var message = "";

      // Returning here drops the note count. With zero years written, the result is only this
      // sentence.
      if (healthHistoryYears == 0) {
        return "Could not find any health history years to save.";
      }

      if (healthHistoryYears == 1) {
        message += "Saved 1 year of health history.\r\n";
      }
      else {
        message += $"Saved {healthHistoryYears} years of health history files.\r\n";
      }

      // If years were written but no items were, the year line already built is discarded and only
      // this sentence is returned.
      if (healthHistoryItems == 0) {
        return "Could not find any health history items to save.";
      }

      if (healthHistoryItems == 1) {
        message += "Saved 1 health history item.\r\n";
      }
      else {
        message += $"Saved {healthHistoryItems} health history item records.\r\n";
      }

      if (healthHistoryNotes == 0) {
        message += "Could not find any notes to save.";
      }
      else if (healthHistoryNotes == 1) {
        message += "Saved 1 health history note.";
      }
      else {
        message += $"Saved {healthHistoryNotes} health history notes.";
      }

      return message;
    }

    /// <summary>
    /// Returns the four-character year prefix when the header is not 3 or 4, meaning the file needs
    /// converting, and returns an empty string otherwise. A name shorter than four characters, or a
    /// prefix that is not a number, throws before the file is opened.
    /// </summary>
    public async Task<string> GetDocumentVersion(StorageFile document) {
      try {
        var fileName = document.Name.Substring(0, 4);
        var _ = new ClassHealthHistory(Convert.ToInt32(fileName));
        try {
          var stream = await document.OpenReadAsync();
          using (var reader = new BinaryReader(stream.AsStreamForRead())) {
            float version;
            try {
              // The double is narrowed to float. The values 3.0 and 4.0 survive exactly, so the
              // comparison below still matches them.
              version = (float) reader.ReadDouble();
            }
            catch (Exception) {
              // A file too short to hold a double is read as version 0 and is therefore reported
              // as needing conversion.
              version = 0;
            }

            if (version != 3 && version != 4) {
              return fileName;
            }
          }
        }
        catch (Exception e) {
          throw new Exception($"GetDocumentVersion: Could not load the history in\r\n{document.Path}\r\n{e.Message}");
        }

        return "";
      }
      catch (Exception) {
        throw;
      }
    }

    /// <summary>
    /// If the year is already held, the existing instance is returned without reading the file. A
    /// new year is added before Load runs, so if Load throws, an empty entry for that year stays in
    /// the dictionary.
    /// </summary>
    public async Task<ClassHealthHistory> LoadDocument(StorageFolder documentFolder, StorageFile document) {
      try {
        var fileName = Convert.ToInt32(document.Name.Substring(0, 4));
        ClassHealthHistory healthHistory;
        if (healthHistories.ContainsKey(fileName)) {
          healthHistory = healthHistories[fileName];
          return healthHistory;
        }

        healthHistory = new ClassHealthHistory(fileName);
        healthHistories.Add(fileName, healthHistory);

        await healthHistory.Load(documentFolder, document);
        return healthHistory;
      }
      catch (Exception) {
        throw;
      }
    }

    /// <summary>
    /// Discards every year from memory without saving. Callers that want pending changes kept must
    /// call SaveDocuments first.
    /// </summary>
    public void CloseDocuments() {
      healthHistories.Clear();
    }

    /// <summary>
    /// Returns the existing instance for a year already present, so repeated calls never replace
    /// one.
    /// </summary>
    public ClassHealthHistory Add(int year) {
      if (healthHistories.ContainsKey(year)) {
        return healthHistories[year];
      }

      var healthHistory = new ClassHealthHistory(year);
      healthHistories.Add(year, healthHistory);
      return healthHistory;
    }

    /// <summary>
    /// The note goes into the year's Notes first. The index returned by Notes.Add is appended to
    /// the item's NoteIndexes before the item joins the year, so the item can refer to its note.
    /// </summary>
    public void Add(ClassHealthHistoryItem healthHistoryItem, string note) {
      if (!healthHistories.ContainsKey(healthHistoryItem.DateTime.Year)) {
        var tempHistory = new ClassHealthHistory(healthHistoryItem.DateTime.Year);
        healthHistories.Add(healthHistoryItem.DateTime.Year, tempHistory);
      }

      try {
        healthHistoryItem.NoteIndexes.Add(GetYear(healthHistoryItem.DateTime.Year).Notes.Add(note));
        var tempHistory = healthHistories[healthHistoryItem.DateTime.Year];
        tempHistory.Add(healthHistoryItem);
      }
      catch (Exception e) {
        throw new Exception("Could not add item to history " + e.Message);
      }
    }

    /// <summary>
    /// Creates the item's year if it is missing, then hands the item to that year.
    /// </summary>
    public void Add(ClassHealthHistoryItem healthHistoryItem) {
      if (!healthHistories.ContainsKey(healthHistoryItem.DateTime.Year)) {
        var tempHistory = new ClassHealthHistory(healthHistoryItem.DateTime.Year);
        healthHistories.Add(healthHistoryItem.DateTime.Year, tempHistory);
      }

      try {
        var tempHistory = healthHistories[healthHistoryItem.DateTime.Year];
        tempHistory.Add(healthHistoryItem);
      }
      catch (Exception e) {
        throw new Exception("Could not add item to history " + e.Message);
      }
    }

    /// <summary>
    /// Checks both arguments before delegating, then rewraps any export failure with its message.
    /// </summary>
    public async Task Export(ClassHealthHistory healthHistory, StorageFile csvFile) {
      if (healthHistory == null) {
        throw new Exception("Could not export from an undefined health history document.");
      }

      if (csvFile == null) {
        throw new Exception("Could not export to an undefined csv-file.");
      }

      try {
        await healthHistory.Export(csvFile);
      }
      catch (Exception e) {
        throw new Exception($"Could not export the health history data\r\n{e.Message}");
      }
    }

    public async Task Import(StorageFolder documentFolder, StorageFile csvFile) {
      if (csvFile == null) {
        throw new Exception("Could not export to an undefined cvs-file.");
      }

      ClassHealthHistory healthHistory;

      try {
        // Built with year 0. The key used below is whatever Year the history holds after its own
        // Import has run.
        healthHistory = new ClassHealthHistory(0);
        await healthHistory.Import(documentFolder, csvFile);
      }
      catch (Exception e) {
        throw new Exception($"Could not import the csv-file:\r\n{e.Message}");
      }

      try {
        // SortedDictionary.Add throws on a key already present, so importing a year that is
        // already held fails here and is wrapped.
        healthHistories.Add(healthHistory.Year, healthHistory);
      }
      catch (Exception e) {
        throw new Exception($"Could not add the '{csvFile.Name}' healthHistory to healthHistories.\r\n{e.Message}");
      }
    }

    /// <summary>
    /// Removes a single item from its year. A year that is not held is ignored.
    /// </summary>
    public void Remove(DateTimeOffset dateTime) {
      if (healthHistories.ContainsKey(dateTime.Year)) {
        healthHistories[dateTime.Year]?.Remove(dateTime);
      }
    }

    /// <summary>
    /// Drops the whole year from memory only. Nothing here touches the year's file.
    /// </summary>
    public void Remove(int year) {
      if (healthHistories.ContainsKey(year)) {
        healthHistories.Remove(year);
      }
    }

    public List<int> Years() {
      var list = new List<int>();
      foreach (var y in healthHistories.Keys) {
        list.Add(y);
      }

      return list;
    }

    public ClassHealthHistory GetYear(int year) {
      if (healthHistories.ContainsKey(year)) {
        return healthHistories[year];
      }

      return null;
    }

    /// <summary>
    /// Stops at the first modified year. An empty collection reports false.
    /// </summary>
    public bool IsModified() {
      foreach (var y in healthHistories.Keys) {
        var healthHistory = healthHistories[y];
        if (healthHistory.IsModified()) {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Read by SaveDocuments to force a rewrite of every year.
    /// </summary>
    public bool Converted { get; set; }

    public bool ShouldUpdateToVersion4 { get; set; }

    public int Count => healthHistories.Count;

    /// <summary>
    /// The index i counts years in ascending order. For example, with years 2019, 2021 and 2022, i
    /// = 1 returns 2021, while any index outside 0..Count-1 returns null.
    /// </summary>
    public ClassHealthHistory GetHealthHistory(int i) {
      if ((i < 0) || (i > healthHistories.Count - 1)) {
        return null;
      }

      var list = new List<int>();
      foreach (var y in healthHistories.Keys) {
        list.Add(y);
      }

      return healthHistories[list[i]];
    }

    /// <summary>
    /// Sums the item counts of all years, so an empty collection returns 0.
    /// </summary>
    public int ItemCount() {
      var count = 0;
      foreach (var y in healthHistories.Keys) {
        var healthHistory = healthHistories[y];
        count += healthHistory.ItemCount();
      }

      return count;
    }

    /// <summary>
    /// Looks only in the year of dateTime. When that year is not held, the result is null.
    /// </summary>
    public ClassHealthHistoryItem Get(DateTimeOffset dateTime) {
      return healthHistories.ContainsKey(dateTime.Year) ? healthHistories[dateTime.Year].Get(dateTime) : null;
    }

    /// <summary>
    /// Passes the same i to each year in ascending order and returns the first non-null answer. The
    /// index is not offset by earlier years' item counts.
    /// </summary>
    public ClassHealthHistoryItem Get(int i) {
      foreach (var y in healthHistories.Keys) {
        var healthHistory = healthHistories[y];
        var answer = healthHistory.Get(i);
        if (answer != null) {
          return answer;
        }
      }

      return null;
    }
  }
}
