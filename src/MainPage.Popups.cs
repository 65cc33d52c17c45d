using System;
using System.Threading.Tasks;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Re-checks the whole edit form when the date changes and enables the commit button only
        /// when CommitEdit accepts the form. The values CommitEdit parses are discarded here.
        /// Events raised while the form is being filled (initializeComponents) or while a check
        /// runs are ignored.
        /// </summary>
        private void ItemEdit_DateChanged(object c, DatePickerValueChangedEventArgs _) 
        {
            if (this.initializeComponents || this.itemEditSliderBusy)
                return;
            // Set before CommitEdit so that any date or time event raised during the check returns
            // at once instead of running a nested check. Both exit paths clear it again.
            this.itemEditSliderBusy = true;
            if (this.CommitEdit(out var editTime, out var systolic, out var diastolic, out var pulse, out var weight, out var glucose, out var tempC, out var spO2, out var noteIndexes))
            {
                this.itemEditCommit.Background = this.brushLightGreen;
                this.itemEditCommit.IsEnabled = true;
                this.itemEditSliderBusy = false;
                return;
            }
            this.itemEditCommit.Background = this.brushLightGray;
            this.itemEditCommit.IsEnabled = false;
            this.itemEditSliderBusy = false;
        }


        /// <summary>
        /// Same check as ItemEdit_DateChanged, for the time picker. Both handlers share
        /// itemEditSliderBusy.
        /// </summary>
        private void ItemEdit_TimeChanged(object c, TimePickerValueChangedEventArgs _) 
        {
            if (this.initializeComponents || this.itemEditSliderBusy)
                return;
            this.itemEditSliderBusy = true;
            if (this.CommitEdit(out var editTime, out var systolic, out var diastolic, out var pulse, out var weight, out var glucose, out var tempC, out var spO2, out var noteIndexes))
            {
                this.itemEditCommit.Background = this.brushLightGreen;
                this.itemEditCommit.IsEnabled = true;
                this.itemEditSliderBusy = false;
                return;
            }
            this.itemEditCommit.Background = this.brushLightGray;
            this.itemEditCommit.IsEnabled = false;
            this.itemEditSliderBusy = false;
        }
        /// <summary>
        /// Toggles the time picker between 12-hour and 24-hour display, and the button caption
        /// names the format now in use. Any identifier other than "12HourClock" switches to
        /// 12-hour.
        /// </summary>
        private void ItemEdit_TimeFormatChanged(object c, RoutedEventArgs _) 
        {
            if (this.busyCommitCheck)
                return;
            // While this flag is set, ItemEdit_DataChanged returns at once, so no commit check
            // runs in the middle of the switch.
            this.busyCommitCheck = true;
            if (this.itemEditTimePicker.ClockIdentifier == "12HourClock")
            {
                this.itemEditTimePicker.ClockIdentifier = "24HourClock";
                this.itemEditTimeFormat.Content = "24H";
                this.busyCommitCheck = false;
                return;
            }
            this.itemEditTimePicker.ClockIdentifier = "12HourClock";
            this.itemEditTimeFormat.Content = "12H";
            this.busyCommitCheck = false;
        }
        /// <summary>
        /// Runs the commit check on every text change in the edit form. It shares busyCommitCheck
        /// with the clock toggle, not itemEditSliderBusy with the pickers, so a picker check and a
        /// text check do not block each other.
        /// </summary>
        private void ItemEdit_DataChanged(object c, TextChangedEventArgs _) 
        {
           if (this.busyCommitCheck) 
               return;
           this.busyCommitCheck = true;
           if (this.CommitEdit(out var editTime, out var systolic, out var diastolic, out var pulse, out var weight, out var glucose, out var tempC, out var spO2, out var noteIndexes))
            {
                this.itemEditCommit.Background = this.brushLightGreen;
                this.itemEditCommit.IsEnabled = true;
                this.busyCommitCheck = false;
                return;
            }
            this.itemEditCommit.Background = this.brushLightGray;
            this.itemEditCommit.IsEnabled = false;
            this.busyCommitCheck = false;
        }


        /// <summary>
        /// Opens the settings popup for one plot. Only a tap whose source is an Image sitting
        /// directly in a CanvasControl counts; any other tap is ignored. The control is kept in
        /// selectedCanvasControl, which the four setter handlers below use to decide which values
        /// to change.
        /// </summary>
        private void Item_PopupOptions(object c, TappedRoutedEventArgs e)
        {
            if (!(e.OriginalSource is Image image))
                return;
            if (!(image.Parent is CanvasControl canvasControl))
                return;
            this.selectedCanvasControl = canvasControl;
            // Each case compares against nameof(field), so a plot element's Name must equal its
            // field name. For a name that matches no case, the boxes keep what they last showed
            // and the popup still opens.
            switch (this.selectedCanvasControl.Name)
            {
            case nameof(this.plotTempC):
                this.popupItemSettingTitle.Text = "Temp-C options";
                this.sweetZoneMin.Text = this.zminTempC.ToString();
                this.sweetZoneMax.Text = this.zmaxTempC.ToString();
                this.itemMarginTop.Text = this.tmTempC.ToString();
                this.itemMarginBottom.Text = this.bmTempC.ToString();
                break;
            case nameof(this.plotSpO2):
                this.popupItemSettingTitle.Text = "SpO2% options";
                this.sweetZoneMin.Text = this.zminSpO2.ToString();
                this.sweetZoneMax.Text = this.zmaxSpO2.ToString();
                this.itemMarginTop.Text = this.tmSpO2.ToString();
                this.itemMarginBottom.Text = this.bmSpO2.ToString();
                break;
            case nameof(this.plotPulse):
                this.popupItemSettingTitle.Text = "Pulse options";
                this.sweetZoneMin.Text = this.zminPulse.ToString();
                this.sweetZoneMax.Text = this.zmaxPulse.ToString();
                this.itemMarginTop.Text = this.tmPulse.ToString();
                this.itemMarginBottom.Text = this.bmPulse.ToString();
                break;
            case nameof(this.plotWeight):
                this.popupItemSettingTitle.Text = "Weight options";
                this.sweetZoneMin.Text = this.zminWeight.ToString();
                this.sweetZoneMax.Text = this.zmaxWeight.ToString();
                this.itemMarginTop.Text = this.tmWeight.ToString();
                this.itemMarginBottom.Text = this.bmWeight.ToString();
                break;
            case nameof(this.plotGlucose):
                this.popupItemSettingTitle.Text = "Glucose options";
                this.sweetZoneMin.Text = this.zminGlucose.ToString();
                this.sweetZoneMax.Text = this.zmaxGlucose.ToString();
                this.itemMarginTop.Text = this.tmGlucose.ToString();
                this.itemMarginBottom.Text = this.bmGlucose.ToString();
                break;
            case nameof(this.plotSystolic):
                this.popupItemSettingTitle.Text = "Systolic options";
                this.sweetZoneMin.Text = this.zminSystolic.ToString();
                this.sweetZoneMax.Text = this.zmaxSystolic.ToString();
                this.itemMarginTop.Text = this.tmSystolic.ToString();
                this.itemMarginBottom.Text = this.bmSystolic.ToString();
                break;
            case nameof(this.plotDiastolic):
                this.popupItemSettingTitle.Text = "Diastolic options";
                this.sweetZoneMin.Text = this.zminDiastolic.ToString();
                this.sweetZoneMax.Text = this.zmaxDiastolic.ToString();
                this.itemMarginTop.Text = this.tmDiastolic.ToString();
                this.itemMarginBottom.Text = this.bmDiastolic.ToString();
                break;
            }
            this.popupItemSettings.IsOpen = true;
        }
        /// <summary>
        /// Parses the sweet-zone minimum for the selected plot, stores it in the field and in
        /// settings, then redraws both the distribution and the plot. Any parse failure, including
        /// an empty box or a number outside Int32, lands in the catch and changes nothing.
        /// </summary>
        private async void Item_SetMinSweetZone(object c, RoutedEventArgs _)
        {
            var swVal = this.sweetZoneMin.Text.Trim();
            try
            {
                if (this.selectedCanvasControl == this.plotTempC)
                {
                    // The value goes both into the field and into the settings store, under a key
                    // spelled like the field name.
                    this.settings.Values["zminTempC"] = this.zminTempC = (float)Convert.ToDouble(swVal);
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                var swVal2 = Convert.ToInt32(swVal);
                if (this.selectedCanvasControl == this.plotSpO2)
                {
                    this.settings.Values["zminSpO2"] = this.zminSpO2 = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotPulse)
                {
                    this.settings.Values["zminPulse"] = this.zminPulse = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotWeight)
                {
                    this.settings.Values["zminWeight"] = this.zminWeight = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotGlucose)
                {
                    this.settings.Values["zminGlucose"] = this.zminGlucose = swVal2;
                    RedrawDistribution();
                    this.RedrawPlot();
                }
                if (this.selectedCanvasControl == this.plotSystolic)
                {
                    this.settings.Values["zminSystolic"] = this.zminSystolic = swVal2;
                    RedrawDistribution();
                    this.RedrawPlot();
                }
                if (this.selectedCanvasControl == this.plotDiastolic)
                {
                    this.settings.Values["zminDiastolic"] = this.zminDiastolic = swVal2;
                    RedrawDistribution();
                    this.RedrawPlot();
                }
            }
            catch (Exception ex)
            {
                await Message(true, "Invalid sweet zone Min-value: '" + swVal + "'", ex.Message);
            }
        }
        /// <summary>
        /// Same rules as Item_SetMinSweetZone, for the maximum: TempC is parsed as a float and
        /// every other plot as Int32.
        /// </summary>
        private async void Item_SetMaxSweetZone(object c, RoutedEventArgs _)
        {
            var swVal = this.sweetZoneMax.Text.Trim();
            try
            {
                if (this.selectedCanvasControl == this.plotTempC)
                {
                    this.settings.Values["zmaxTempC"] = this.zmaxTempC = (float)Convert.ToDouble(swVal);
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                var swVal2 = Convert.ToInt32(swVal);
                if (this.selectedCanvasControl == this.plotSpO2)
                {
                    this.settings.Values["zmaxSpO2"] = this.zmaxSpO2 = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotPulse)
                {
                    this.settings.Values["zmaxPulse"] = this.zmaxPulse = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotWeight)
                {
                    this.settings.Values["zmaxWeight"] = this.zmaxWeight = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotGlucose)
                {
                    this.settings.Values["zmaxGlucose"] = this.zmaxGlucose = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotSystolic)
                {
                    this.settings.Values["zmaxSystolic"] = this.zmaxSystolic = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotDiastolic)
                {
                    this.settings.Values["zmaxDiastolic"] = this.zmaxDiastolic = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
            }
            catch (Exception ex)
            {
                await Message(true, "Invalid sweet zone Max-value: '" + swVal + "'", ex.Message);
            }
        }
        /// <summary>
        /// Bottom margin for the selected plot. Unlike the sweet zone, margins are whole numbers
        /// for every plot, TempC included, so the Int32 parse comes first.
        /// </summary>
        private async void Item_SetMarginBottom(object c, RoutedEventArgs _)
        {
            var swVal = this.itemMarginBottom.Text.Trim();
            try
            {
                var swVal2 = Convert.ToInt32(swVal);
                if (this.selectedCanvasControl == this.plotSpO2)
                {
                    this.settings.Values["bmSpO2"] = this.bmSpO2 = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotTempC)
                {
                    this.settings.Values["bmTempC"] = this.bmTempC = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotPulse)
                {
                    this.settings.Values["bmPulse"] = this.bmPulse = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotWeight)
                {
                    this.settings.Values["bmWeight"] = this.bmWeight = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotGlucose)
                {
                    this.settings.Values["bmGlucose"] = this.bmGlucose = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                }
                if (this.selectedCanvasControl == this.plotSystolic)
                {
                    this.settings.Values["bmSystolic"] = this.bmSystolic = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                }
                if (this.selectedCanvasControl == this.plotDiastolic)
                {
                    this.settings.Values["bmDiastolic"] = this.bmDiastolic = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                }
            }
            catch (Exception ex)
            {
                await Message(true, "Invalid bottom-margin value: '" + swVal + "'", ex.Message);
            }
        }
        /// <summary>
        /// Top margin for the selected plot, accepted only from 0 through 99. A value outside that
        /// range keeps the previous margin, and nothing is stored.
        /// </summary>
        private async void Item_SetMarginTop(object c, RoutedEventArgs _)
        {
            var swVal = this.itemMarginTop.Text.Trim();
            try
            {
                var swVal2 = Convert.ToInt32(swVal);
                if (swVal2 < 0 || swVal2 > 99)
                {
                    await Message(true, "Invalid ", "");
                    return;
                }
                if (this.selectedCanvasControl == this.plotSpO2)
                {
                    this.settings.Values["tmSpO2"] = this.tmSpO2 = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotTempC)
                {
                    this.settings.Values["tmTempC"] = this.tmTempC = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotPulse)
                {
                    this.settings.Values["tmPulse"] = this.tmPulse = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotWeight)
                {
                    this.settings.Values["tmWeight"] = this.tmWeight = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                    return;
                }
                if (this.selectedCanvasControl == this.plotGlucose)
                {
                    this.settings.Values["tmGlucose"] = this.tmGlucose = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                }
                if (this.selectedCanvasControl == this.plotSystolic)
                {
                    this.settings.Values["tmSystolic"] = this.tmSystolic = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                }
                if (this.selectedCanvasControl == this.plotDiastolic)
                {
                    this.settings.Values["tmDiastolic"] = this.tmDiastolic = swVal2;
                    this.RedrawDistribution();
                    this.RedrawPlot();
                }
            }
            catch (Exception ex)
            {
                await Message(true, "Invalid top-margin value: '" + swVal + "'", ex.Message);
            }
        }


        private async void File_Save(object c, RoutedEventArgs _) 
        {
            await FileSave();
        }
        /// <summary>
        /// Writes the changed documents and shows the result text. The save button is disabled only
        /// after SaveDocuments returns without throwing. On failure it stays enabled, so the save
        /// can be retried.
        /// </summary>
        private async Task FileSave()
        {
            try
            {
                var dataOut = await healthHistories.SaveDocuments(this.documentFolder);
                if (this.healthHistories.Converted)
                {
                    await this.Message(true, "Converted document save results", dataOut);
                    // Cleared after the converted report is shown, so the next save reports
                    // normally. If SaveDocuments throws, Converted stays set.
                    healthHistories.Converted = false;
                }
                else
                    await this.Message(false, "Document save results", dataOut);
                this.fileSave.IsEnabled = false;
            }
            catch (Exception e)
            {
                await this.Message(true, "Could not save the document changes", e.Message);
            }
        }
        private async void File_Close(object c, RoutedEventArgs _) 
        {
            await FileClose();
        }
        /// <summary>
        /// Returns to the Content topic. Clearing the selection first turns setting "Content" into
        /// a real change even when it was already selected, so Help_SelectChanged navigates again.
        /// Help_SelectChanged ignores the -1 step itself.
        /// </summary>
        private void Help_Home(object c, RoutedEventArgs _)
        {
            this.helpTopics.SelectedIndex = -1;
            this.helpTopics.SelectedItem = "Content";
            this.helpBack.IsEnabled = this.help.CanGoBack;
            this.helpNext.IsEnabled = this.help.CanGoForward;
        }
        private void Help_Back(object c, RoutedEventArgs _)
        {
            if (this.help.CanGoBack) this.help.GoBack();
            this.helpBack.IsEnabled = this.help.CanGoBack;
            this.helpNext.IsEnabled = this.help.CanGoForward;
        }
        private void Help_Next(object c, RoutedEventArgs _)
        {
            if (this.help.CanGoForward) this.help.GoForward();
            this.helpBack.IsEnabled = this.help.CanGoBack;
            this.helpNext.IsEnabled = this.help.CanGoForward;
        }
        private void Help_Close(object c, RoutedEventArgs _)
        {
            this.popupHelp.IsOpen = false;
        }
        /// <summary>
        /// Navigates to the page named by the topic text, so each list entry must match a file
        /// under Help/Topics: "Command bar" loads Help/Topics/Command bar.html. An index of -1 (a
        /// cleared selection) does nothing.
        /// </summary>
        private void Help_SelectChanged(object c, SelectionChangedEventArgs _)
        {
            if (this.helpTopics.SelectedIndex < 0)
                return;
            // The cast holds because LoadHelpTopics adds only strings.
            var item = (string)this.helpTopics.SelectedItem;
            this.help.Navigate(new Uri("ms-appx-web:///Help/Topics/" + item + ".html"));
            this.helpBack.IsEnabled = this.help.CanGoBack;
            this.helpNext.IsEnabled = this.help.CanGoForward;
        }
        /// <summary>
        /// Cleared first so that a second call does not duplicate the entries. "Content" must stay
        /// in the list, since Help_Home selects it by value.
        /// </summary>
        private void LoadHelpTopics()
        {
            this.helpTopics.Items.Clear();
            this.helpTopics.Items.Add("Background");
            this.helpTopics.Items.Add("Command bar");
            this.helpTopics.Items.Add("Contact");
            this.helpTopics.Items.Add("Content");
            this.helpTopics.Items.Add("Create a sample test document");
            this.helpTopics.Items.Add("Data entry");
            this.helpTopics.Items.Add("Document file");
            this.helpTopics.Items.Add("Document folder");
            this.helpTopics.Items.Add("Documents");
            this.helpTopics.Items.Add("File picker");
            this.helpTopics.Items.Add("Folder picker");
            this.helpTopics.Items.Add("Group Settings");
            this.helpTopics.Items.Add("Health history backup csv-files");
            this.helpTopics.Items.Add("How to convert BloodPressureHistory data");
            this.helpTopics.Items.Add("How to create a document folder");
            this.helpTopics.Items.Add("How to start Method-1");
            this.helpTopics.Items.Add("How to start method-2");
            this.helpTopics.Items.Add("How to start");
            this.helpTopics.Items.Add("Item add");
            this.helpTopics.Items.Add("Item edit");
            this.helpTopics.Items.Add("License");
            this.helpTopics.Items.Add("Overview");
            this.helpTopics.Items.Add("Plot settings");
            this.helpTopics.Items.Add("Sample images");
            this.helpTopics.Items.Add("Statistical data distribution plot");
            this.helpTopics.Items.Add("The data graphical plot");
        }
    }
}
