/*
 * Loads every ".hhd" file in the document folder into one shared item list while a banner shows
 * progress, then runs file conversion. When any file holds version-3 data, it asks the user to
 * back up and rewrite the files, or else exits. LoadDocument returns false when the folder is
 * missing, or when that upgrade is declined or fails, and true otherwise. Message and MessageYesNo
 * wrap ContentDialog for the errors and prompts. Message also reports a title-and-text pair to App
 * Center Crashes unless the same text is already in TrackedMessages.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Data;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Popups;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;

namespace MyHealthHistory
{
	public sealed partial class MainPage : Page
	{
		//====================================================================
		private async Task<bool> LoadDocument() {
			// Both folder checks throw so that they share one catch, which resets the title and
			// view options before returning false.
			try {
				if(documentFolder == null) {
					throw new Exception("The 'MyHealthHistory' document folder is undefined.");
				}
				if(!DirectoryExists(documentFolder)) {
					throw new Exception("Could not find the 'MyHealthHistory' " +
											$"document folder: '{documentFolder.Path}'.");
				}
			} catch(Exception e) {
				bdVersionUpdate.Visibility = Visibility.Collapsed;
				appTitle.Text = "My Health History - No document folder.";
				await Message(true,"Could not access the document files",e.Message);
				xbDisplayAllYears.IsChecked = false;
				cbRecordsToView.IsEnabled = true;
				return false;
			}
			var files = await documentFolder.GetFilesAsync();
			ClassHealthHistory healthHistory = null;
			allRecords = 0;
			healthHistories.ShouldUpdateToVersion4 = false;
			var index = 0;
			var totalFiles = 0;
			// The first pass only counts matching files so the banner can show "n of total"; the
			// extension test ignores case, so ".HHD" also counts.
			foreach(StorageFile file in files) {
				if(file.FileType.ToLower() == ".hhd") {
					totalFiles++;
				}
			}
			foreach(StorageFile file in files) {
				if(file.FileType.ToLower() == ".hhd") {
					try {
						// A null result skips the file silently, while an exception is shown and
						// loading goes on with the next file.
						if((healthHistory = await healthHistories.LoadDocument(documentFolder,file))
															!= null) {
							// Version-3 files are only flagged here; the backup and save happen
							// once all files have loaded.
							if(healthHistory.VersionData == 3) {
								bdVersionUpdate.Visibility = Visibility.Visible;
								tbVersionUpdate.Text = $"Should update {++index} of {totalFiles}: " +
									$"{Path.GetFileNameWithoutExtension(file.Path)} ... please wait";
								healthHistories.ShouldUpdateToVersion4 = true;
								healthHistory.UpdateVersion = true;
								// Awaiting the short delay yields the UI thread so the banner text
								// can redraw before the next file loads.
								await Task.Delay(20);
							} else {
								bdVersionUpdate.Visibility = Visibility.Visible;
								tbVersionUpdate.Text = $"Loading history {++index} " +
										$"of {totalFiles}: {Path.GetFileNameWithoutExtension(file.Path)} " +
										"... please wait";
								await Task.Delay(20);
							}
							foreach(ClassHealthHistoryItem item in healthHistory.GetItems()) {
								healthItems.Add(item);
							}
							// allRecords mirrors the shared list's count after each added file,
							// e.g. files of 10 and 5 items give 15.
							allRecords = healthItems.Count;
							// Only a file that loaded successfully is kept, so document ends up as
							// the last good file, even when a later one fails.
							document = file;
						}
					} catch(Exception e) {
						await Message(true,"LoadDocument: Could not load the document[1]",e.Message);
					}
				}
			}
			// With no records, 360 is selected as the records-to-view choice and that control is
			// enabled.
			if(allRecords == 0) {
				appTitle.Text = "My Health History - No document records.";
				xbDisplayAllYears.IsChecked = false;
				cbRecordsToView.SelectedItem = 360;
				cbRecordsToView.IsEnabled = true;
			}
			bdVersionUpdate.Visibility = Visibility.Collapsed;
			// The field gets the result of the last file that returned or was null, not
			// necessarily a file that loaded.
			this.healthHistory = healthHistory;
			UpdatePlotSlider();
			await ConvertFiles();
			// A failed save of converted files is only reported; loading still returns true.
			if(healthHistories.Converted) {
				try {
					await FileSave();
				} catch(Exception e) {
					await Message(true,"Could not save the converted file",e.Message);
				}
			}
			if(healthHistories.ShouldUpdateToVersion4) {
				// Declining exits the app, because version-3 data cannot be used.
				if(!await MessageYesNo(
							"Warning: File format conversion is required.",
							"The health history data file format has changed."
									+$"\r\n\r\n1 - The program will backup your health history "
									+$"to a sub-folder named 'Version-3 Backup'."
									+$"\r\n\r\n2 - The program will convert the 'hhd-file' "
									+$"version-3 data to the new version-4 format."
									+$"\r\n\r\n3 - After a successful conversion, you can "
									+$"delete the 'Version-3 Backup' folder."
									+$"\r\n\r\nIf you select 'No' the program cannot use "
									+$"the version-3 data and will exit."
									+$"\r\n\r\nDo you want to reformat and save the data now?")
				) {
					Application.Current.Exit();
					return false;
				}
				tbVersionUpdate.Text = "Saving the updates . . . please wait.";
				bdVersionUpdate.Visibility = Visibility.Visible;
				try {
					// The backup must finish before FileSave rewrites the files; a failure in
					// either step is reported and the app exits.
					await CreateVersion3BackupFolder();
				} catch(Exception e) {
					bdVersionUpdate.Visibility = Visibility.Collapsed;
					await Message(true,"Could not save the updated files",e.Message);
					Application.Current.Exit();
					return false;
				}
				try {
					await FileSave();
				} catch(Exception e) {
					bdVersionUpdate.Visibility = Visibility.Collapsed;
					await Message(true,"Could not save the updated files",e.Message);
					Application.Current.Exit();
					return false;
				}
			}
			bdVersionUpdate.Visibility = Visibility.Collapsed;
			// If no file has loaded successfully, document is still null and the buttons are
			// disabled.
			if(document == null) {
				DisableButtons();
			}
			SetTitle();
			return true;
		}

		//====================================================================
		private async Task Message(bool track, string title, string text) {
			ContentDialog dialog = new ContentDialog() {
				Title = title,
				Content = text,
				CloseButtonText = "Close",
			};
			await dialog.ShowAsync();
			if(track) {
				string message = title + ": " + text;
				// Repeats of the same message are still shown but are reported only once.
				if(!TrackedMessages.Contains(message)) {
					TrackedMessages.Add(message);
					Crashes.TrackError(new Exception(message));
				}
			}
		}

		//====================================================================
		private async Task<bool> MessageYesNo(string title, string text) {
			ContentDialog dialog = new ContentDialog() {
				Title = title,
				Content = text,
				PrimaryButtonText = "Yes",
				CloseButtonText = "No"
			};
			// Only "Yes" gives Primary; "No" or dismissing the dialog returns false.
			return await dialog.ShowAsync() 
									== ContentDialogResult.Primary;
		}

	}
}
