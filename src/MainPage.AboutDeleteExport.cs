/*
 * Handles the page's About, Delete and Export actions, plus two helpers that ask the user a choice
 * and copy a folder. Each handler opens a ContentDialog or a file picker and awaits it before
 * acting on the page's shared document, documentFolder and healthHistory fields. Delete and export
 * failures are caught and shown through Message instead of escaping the async void handlers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Windows.ApplicationModel.Core;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.Pickers;
using Windows.Storage.Streams;
using Windows.System.UserProfile;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Navigation;

namespace MyHealthHistory
{
  public sealed partial class MainPage : Page
  {
    private async void ItemAboutButton_Click(object sender, RoutedEventArgs e)
    {
      // A fixed information dialog with a single Close button and no other effect.
      ContentDialog alert = new ContentDialog();

      alert.Title = "About MyHealthHistory";
      alert.Content = $"Version 4.0.1.0\r\n"
                    + $"\r\n"
                    + $"Copyright 2020 Example Software\r\n"
                    + $"\r\n"
                    + $"Email:\r\n"
                    + $"Address: contact@software.example\r\n"
                    + $"Subject: MyHealthHistory 4.0.1.0\r\n"
                    + $"Contact: Sam";
      alert.PrimaryButtonText = "Close";

      await alert.ShowAsync();
    }

    /// <summary>
    /// Returns true only when the user picks the primary append button; the replace button and
    /// dismissing the dialog both give false.
    /// </summary>
    async Task<bool> Append(
      string title)
    {
      ContentDialog alert = new ContentDialog();

      alert.Title = title;
      alert.PrimaryButtonText = "Append a new note";
      alert.CloseButtonText = "Replace the note";
      return (await alert.ShowAsync() == ContentDialogResult.Primary);
    }

    /// <summary>
    /// Creates a folder named desiredName, or the source folder's name when desiredName is null,
    /// inside dstContainer and copies the source's files into it.
    /// </summary>
    static async public Task Duplicate(
      StorageFolder dstContainer,
      string desiredName,
      StorageFolder srcFolder)
    {
      StorageFolder dstFolder;

      //
      // Copy the folder and all contents to the destination folder
      //
      try {
        // ReplaceExisting means an existing folder with this name is replaced rather than causing
        // an error.
        dstFolder = await dstContainer.CreateFolderAsync(
          desiredName ?? srcFolder.Name,
          CreationCollisionOption.ReplaceExisting);

        // Only files directly inside srcFolder are listed, so subfolders are not copied.
        var files = await srcFolder.GetFilesAsync();

        foreach (var file in files)
        {
          try {
            await file.CopyAsync(dstFolder, file.Name, NameCollisionOption.ReplaceExisting);
          }
          catch (Exception exception)
          {
            // This exception is caught by the outer handler as well, so its text ends up after the
            // backup-folder message.
            throw new Exception($"Could not copy the file: {exception.Message}\r\n'{dstFolder.Path}\\{file.Name}'\r\n");
          }
        }
      }
      catch (Exception exception)
      {
        throw new Exception($"Could not create the backup folder: {exception.Message}");
      }
    }

    /// <summary>
    /// Does nothing when no document is open or the user answers No.
    /// </summary>
    async void ItemDeleteButton_Click(
      object sender,
      RoutedEventArgs e)
    {
      if (document != null)
      {
        ContentDialog alert = new ContentDialog();

        alert.Title = "Delete the document file:";
        alert.Content = document.Path + "\r\n\r\nDo you want to delete the document now?";
        alert.PrimaryButtonText = "Yes";
        alert.CloseButtonText = "No";
        if (await alert.ShowAsync() == ContentDialogResult.Primary)
        {
          try
          {
            // The year's notes are deleted before the file; if this throws, the document file
            // stays and the page state is left unchanged.
            await healthHistory.Notes.Delete(documentFolder, healthHistory.Year);
            await document.DeleteAsync();
            // Clearing document before the UI refresh lets the later calls see that no document is
            // open.
            document = null;
            itemEditNoteText.Text = "";
            UpdateFileButtons();
            DisableButtons();
            RedrawDistribution();
            RedrawPlot();
          }
          catch (Exception exception)
          {
            await Message(
              true,
              "Could not delete the document file",
              exception.Message);
          }
        }
      }
    }

    async private void ItemExportFileSave_Click(
      object sender,
      RoutedEventArgs e)
    {
      if (healthHistory == null)
        await Message(true, "Could not export the health history data", "The health history document is closed.");
      else
      {
        // For Year 2020 this suggests "2020-Health-History-Backup.csv".
        string suggestedFileName = $"{healthHistory.Year}-Health-History-Backup.csv";
        var savePicker = new Windows.Storage.Pickers.FileSavePicker();

        savePicker.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
        savePicker.CommitButtonText = "Export to csv-file";
        savePicker.SuggestedFileName = suggestedFileName;
        savePicker.FileTypeChoices.Add("Backup(*.csv)", new List<string> { ".csv" });
        StorageFile file;

        try { file = await savePicker.PickSaveFileAsync(); }
        catch (Exception exception)
        {
          await Message(true, "Could not save the Health-History", exception.Message);
          return;
        }
        // A cancelled picker returns null, and then nothing is exported and no message is shown.
        if (file != null)
        {
          try { await healthHistories.Export(healthHistory, file); }
          catch (Exception exception)
          {
            await Message(true, "Could not save the Health-History", exception.Message);
            return;
          }
          // Reached only when Export completed without throwing.
          await Message(false, "Export completed", $"Created the csv-file\r\n{file.Path}");
        }
      }
    }
  }
}
