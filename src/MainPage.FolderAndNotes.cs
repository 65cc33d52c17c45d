/*
 * Handles the page's folder and note commands: choosing a document folder, renaming it, adding
 * notes to the current year's history, and listing the versions reported by the folder's .hhd
 * files. Choosing a folder first closes the current one, saves the picker's settings identifier in
 * app settings, then reloads the document and refreshes the buttons and plots. Both note handlers
 * add the text to healthHistory.Notes and then save the notes to documentFolder under the current
 * year. Caught exceptions are shown through Message rather than rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;

namespace MyHealthHistory
{
	public sealed partial class MainPage : Page
	{
		async void selectExistingFolder(object sender, RoutedEventArgs e)
		{
			Windows.Storage.Pickers.FolderPicker opener = new Windows.Storage.Pickers.FolderPicker();
			opener.SuggestedStartLocation = Windows.Storage.Pickers.PickerLocationId.ComputerFolder;
			opener.CommitButtonText = "Select the document folder";
			opener.ViewMode = Windows.Storage.Pickers.PickerViewMode.List;
			opener.SettingsIdentifier = folderID;
			// FolderClose is awaited before the picker opens, so the current document is closed
			// even if the user then cancels.
			await FolderClose();
			opener.FileTypeFilter.Add("*");
			// PickSingleFolderAsync returns null on cancel, and documentFolder is overwritten
			// either way, so a cancel leaves the page with no folder.
			this.documentFolder = await opener.PickSingleFolderAsync();
			if ((this.documentFolder != null) && (this.DirectoryExists(this.documentFolder)))
			{
				this.folderID = opener.SettingsIdentifier;
				this.settings.Values["folderID"] = folderID;
				// The folder buttons are refreshed before loading, so they match the new folder
				// even when LoadDocument returns false. SetTitle also runs in either case.
				this.UpdateFolderButtons();
				if (await this.LoadDocument())
				{
					this.UpdateFolderButtons();
					this.UpdateFileButtons();
					this.DisableButtons();
					this.RedrawDistribution();
					this.RedrawPlot();
				}
				this.SetTitle();
			}
		}

		async void renameCurrentFolder(object sender, RoutedEventArgs e)
		{
			string inputName;
			ContentDialog inputArea;
			TextBox inputFrame;

			// The inputFrame is where the enter the new folder name.
			inputFrame = new TextBox
			{
				PlaceholderText = "The new folder name",
			};
			// The folder name input dialog to request the new folder name.
			inputArea = new ContentDialog()
			{
				Title = "Enter the new folder name:",
				Content = inputFrame,
				PrimaryButtonText = "Rename now",
				CloseButtonText = "Cancel"
			};
			// RenameAsync is called only when the user presses the primary button and the trimmed
			// name is not blank; any exception it throws is shown as a message.
			if ((await inputArea.ShowAsync()) == ContentDialogResult.Primary)
			{
				// Wait for the user to enter the new name.
				inputName = inputFrame.Text.Trim();
				if (!String.IsNullOrWhiteSpace(inputName))
				{
					try
					{
						await this.documentFolder.RenameAsync(inputName);
						this.UpdateFolderButtons();
					}
					catch (Exception exception)
					{
						await this.Message(true, "Could not rename the folder", exception.Message);
					}
				}
			}
		}

		async void addNoteToCurrentItem(object sender, RoutedEventArgs e)
		{
			int noteNumber;
			ClassNotes noteDB;
			TextBox noteText;
			ContentDialog noteGetter;

			noteText = new TextBox
			{
				Margin = new Thickness(2),
				TextWrapping = TextWrapping.Wrap,
				PlaceholderText = "enter the note here"
			};
			noteGetter = new ContentDialog()
			{
				Title = String.Format("Create a new {0} item note", this.healthHistory.Year),
				Content = noteText,
				PrimaryButtonText = "Okay",
				CloseButtonText = "Cancel"
			};
			if ((await noteGetter.ShowAsync()) == ContentDialogResult.Primary)
			{
				try
				{
					// Add the note.
					noteNumber = this.healthHistory.Notes.Add(noteText.Text.Trim());
					// A negative number from Add means no note was created, and the handler
					// returns without saving.
					if (noteNumber >= 0)
					{
						// Update the dialog area.
						noteDB = this.healthHistory.Notes;
						// The item area shows the new note as "number: text", for example "3:
						// follow-up".
						this.itemAddNoteText.Text = String.Format("{0}: {1}", noteNumber, noteDB.GetNote(noteNumber));
						// Update the note ids list to flag if there are notes for this item.
						if (this.itemAddNoteText.Tag == null)
							this.itemAddNoteText.Tag = new List<int> { noteNumber };
						else
							(this.itemAddNoteText.Tag as List<int>).Add(noteNumber);
					}
					else
						return;
				}
				catch (Exception exception)
				{
					await this.Message(true, "Could not add the note", exception.Message);
					return;
				}
				// Saving has its own try, so a failed Add skips the save. A failed save still
				// leaves the note in memory and its id in Tag.
				try
				{
					// Save the note.
					await this.healthHistory.Notes.Save(this.documentFolder, this.healthHistory.Year);
				}
				catch (Exception exception)
				{
					await this.Message(true, "Could not load the health history notes", exception.Message);
				}
			}
		}

		/// <summary>
		/// Works like addNoteToCurrentItem but does not touch the item display. The inner catch
		/// handles save failures, and the outer catch handles only failures from Add.
		/// </summary>
		async void addYearNote(object sender, RoutedEventArgs e)
		{
			int noteNumber;
			TextBox noteText;
			ContentDialog noteGetter;

			noteText = new TextBox
			{
				Margin = new Thickness(2),
				TextWrapping = TextWrapping.Wrap,
				PlaceholderText = "enter the note here"
			};
			noteGetter = new ContentDialog()
			{
				Title = String.Format("Create a new {0} item note", this.healthHistory.Year),
				Content = noteText,
				PrimaryButtonText = "Okay",
				CloseButtonText = "Cancel"
			};
			if ((await noteGetter.ShowAsync()) == ContentDialogResult.Primary)
			{
				try
				{
					// Add the note.
					noteNumber = this.healthHistory.Notes.Add(noteText.Text.Trim());
					if (noteNumber >= 0)
					{
						try
						{
							// Save the note.
							await this.healthHistory.Notes.Save(this.documentFolder, this.healthHistory.Year);
						}
						catch (Exception exception)
						{
							await this.Message(true, "Could not load the health history notes", exception.Message);
						}
					}
				}
				catch (Exception exception)
				{
					await this.Message(true, "Could not add the note", exception.Message);
				}
			}
		}

		/// <summary>
		/// Returns the non-blank version strings of the folder's .hhd files, matched
		/// case-insensitively, joined with ", ". For example, versions "A" and "B" give "A, B". A
		/// file whose version cannot be read is reported and skipped.
		/// </summary>
		async Task<string> GetYearsToConvert(StorageFolder folder)
		{
			string version;
			string needConversion;
			IReadOnlyList<StorageFile> files;

			needConversion = "";
			try
			{
				files = await folder.GetFilesAsync();
				foreach (StorageFile file in files)
				{
					if (file.FileType.ToLower() == ".hhd") {
						try
						{
							version = await this.healthHistories.GetDocumentVersion(file);
						}
						catch (Exception exception)
						{
							await this.Message(true, "GetYearsToConvert: Could not get the document version", exception.Message);
							continue;
						}
						if (!String.IsNullOrWhiteSpace(version))
						{
							if (String.IsNullOrWhiteSpace(needConversion))
								needConversion = version ?? "";
							else
								needConversion += ", " + version;
						}
					}
				}
			}
			catch (Exception exception)
			{
				// If the file list cannot be read, the title and view controls are reset, and
				// whatever was collected so far is returned, which is empty if GetFilesAsync
				// itself failed.
				this.appTitle.Text = "My Health History - No document folder.";
				await this.Message(true, "Could not access the document files", exception.Message);
				this.xbDisplayAllYears.IsChecked = false;
				this.cbRecordsToView.IsEnabled = true;
			}
			return needConversion;
		}

    }
}
