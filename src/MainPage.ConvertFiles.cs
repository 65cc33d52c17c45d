/*
 * Checks whether any health history years need their item records converted to a newer field
 * layout and, if so, asks the user before going on. Exit closes the folder and quits the app.
 * Convert only sets the Converted flag and returns.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Windows.Storage;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        private async Task ConvertFiles()
        {
            // The returned text is shown verbatim in the dialog; empty or whitespace means nothing
            // needs converting, so no dialog appears.
            String yearsToConvert = await GetYearsToConvert(documentFolder);

            if (!String.IsNullOrWhiteSpace(yearsToConvert))
            {
                ContentDialog FormatFilesDialog = new ContentDialog
                {
                    Title = "Warning: File format conversion is required.",
                    Content = "Before converting your health history files, you should backup your health history folder.\r\n" +
                          "\r\nThe App will add empty 'Temp-C' and 'SpO2%' fields to the item records for the following years:\r\n\r\n" +
                          yearsToConvert +
                          "\r\n\r\nDo you want to convert the files now?",
                    PrimaryButtonText = "Convert",
                    CloseButtonText = "Exit"
                };

                ContentDialogResult result = await FormatFilesDialog.ShowAsync();

                // None comes from the Exit button and also from dismissing the dialog without a
                // button, so both quit.
                if (result == ContentDialogResult.None)
                {
                    // Awaited so the folder is closed before the process exits.
                    await FolderClose();

                    Application.Current.Exit();
                    return;
                }
                else
                {
                    healthHistories.Converted = true;
                }
            }
        }
    }
}
