using System;
using System.Linq;
using System.Threading.Tasks;
using System.IO;
using Windows.Foundation;
using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.UI;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Controls.Primitives;
using Windows.UI.Xaml.Navigation;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Geometry;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.Foundation.Collections;
using Windows.UI.Input;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media.Animation;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Controls.Maps;
using Windows.Graphics.Display;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Update the Item Edit Slider
        /// </summary>
        private void UpdateItemEditSlider()
        {
            // Set the plot slider to its default state
            plotSlider.Value = plotSlider.Maximum;

            // Save the old slider value while we update the maximum
            double prevValue = itemEditSlider.Value;

            double records;

            // With no history loaded the record count is zero, which disables the slider below.
            if (healthHistory is null)
            {
                records = 0;
            }
            else
            {
                records = healthHistory.ItemCount();
            }

            // Zeroing the value before changing Maximum keeps the slider from clamping or firing
            // against a stale range; the saved value is put back afterwards.
            itemEditSlider.Value = 0;
            itemEditSlider.Maximum = records;
            // One large step is about a twelfth of the records, never less than one. For example,
            // 360 records give a step of 30 and 5 records give 1.
            itemEditSlider.LargeChange = Math.Max(1.0d, records / 12.0);

            // With no history or an empty one the slider is disabled and stays at zero.
            if (records == 0)
            {
                itemEditSlider.IsEnabled = false;
            }
            else
            {
                // A document with fewer records than before would leave the old position past the
                // end, so the saved value is clamped to the new maximum.
                if (prevValue > records) prevValue = records;
                itemEditSlider.Value = prevValue;
                itemEditSlider.IsEnabled = true;
            }

            // Any pending edit is dropped on a refresh, so commit stays off until the user changes
            // an item again.
            itemEditCommit.Background = brushLightGray;
            itemEditCommit.IsEnabled = false;

            SetTitle();
        }

        /// <summary>
        /// Update the file operations button having been loaded with the document
        /// </summary>
        private void UpdateFileButtons()
        {
            // Without both a folder and a document, the stored token is cleared so the next start
            // does not try to reopen a stale file.
            if (documentFolder is null || document is null) // We don't have a valid document opened
            {
                settings.Values["documentToken"] = null;
                myDocument.Text = "Document is not defined.";
                fileNew.IsEnabled = (documentFolder is not null);
                fileOpen.IsEnabled = (documentFolder is not null);
                // Saving needs a folder and modified histories; it does not need an open document.
                fileSave.IsEnabled = (documentFolder is not null && healthHistories.IsModified());
                fileDelete.IsEnabled = false;
                fileClose.IsEnabled = false;
                fileImport.IsEnabled = (documentFolder is not null);
                fileExport.IsEnabled = false;

                itemEditSlider.Value = 0;
                itemEditSlider.Maximum = 0;

                SetTitle();
                // The early return skips the token and enable-all steps, which need an opened
                // document.
                return;
            }

            // The token from the future access list lets the app reopen this file on a later start
            // without asking the user again; it is stored in settings just below. The one fixed
            // token is replaced on every call, so the limited list does not fill up.
            string token = "documentToken";
            StorageApplicationPermissions.FutureAccessList.AddOrReplace(token, document); // Keep the document for its future use

            myDocument.Text = "Document: " + document.Path; // Update the display to show the new document name

            settings.Values["documentToken"] = token;

            fileNew.IsEnabled = true;
            fileOpen.IsEnabled = true;
            fileSave.IsEnabled = healthHistories.IsModified();
            fileDelete.IsEnabled = true;
            fileClose.IsEnabled = true;
            fileImport.IsEnabled = true;
            fileExport.IsEnabled = true;
        }

        /// <summary>
        /// Given a hash:# color display, convert it to a Color that can be used by Direct2D
        /// </summary>
        /// <param name="hex">Hash:#aarrggbb hex string</param>
        /// <returns>Color for drawing</returns>
        private Color GetColor(string hex)
        {
            // The "#" is stripped first, so both "#aarrggbb" and "aarrggbb" are read. The next
            // eight characters must be hex digits in alpha, red, green, blue order. For example,
            // "FF0080C0" gives a=255, r=0, g=128, b=192. A string shorter than eight characters
            // makes Substring throw.
            hex = hex.Replace("#", string.Empty);
            byte a = (byte)(Convert.ToUInt32(hex.Substring(0, 2), 16));
            byte r = (byte)(Convert.ToUInt32(hex.Substring(2, 2), 16));
            byte g = (byte)(Convert.ToUInt32(hex.Substring(4, 2), 16));
            byte b = (byte)(Convert.ToUInt32(hex.Substring(6, 2), 16));
            // The color goes through a brush and is read back from it, so the result is the same
            // ARGB value.
            SolidColorBrush? dummy = new SolidColorBrush(Color.FromArgb(a, r, g, b));
            if (dummy is null) throw new Exception($"GetColor {hex} ... could not convert to a System Color.");
            return dummy.Color;
        }

        /// <summary>
        /// Should we save the current document? Ask the user when the health history data has changed.
        /// This is used when backing up in the navigation.
        /// </summary>
        private async Task ShouldSave()
        {
            // Without an existing document folder there is nowhere to save, so the user is not
            // asked.
            if (!DirectoryExists(documentFolder)) return;

            if (healthHistories.IsModified())
            {
                // The user is asked only when the histories report changes, and nothing is saved
                // on "No".
                if (await MessageYesNo("The health history data has changed", "Do you want to save the changes?"))
                {
                    try
                    {
                        // Try to save the changes
                        string result = await healthHistories.SaveDocuments(documentFolder);
                        // Save is disabled only after a successful save, so on failure it stays
                        // available for a retry.
                        await Message(false, "Saved the health history files", result);
                        fileSave.IsEnabled = false;
                    }
                    catch (Exception error)
                    {
                        // An error, inform the user
                        await Message(true, "Could not save the health history changes", error.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Disable update commands with a document closed.
        /// </summary>
        private void DisableButtons()
        {
            // The update buttons which require a document
            itemEditCommit.IsEnabled = false;
            itemEditRemove.IsEnabled = false;
            fileExport.IsEnabled = false;
            fileDelete.IsEnabled = false;
            fileClose.IsEnabled = false;
            fileSave.IsEnabled = false;
        }

        /// <summary>
        /// Close the document
        /// </summary>
        private async Task FileClose()
        {
            // The user gets the save prompt before anything is closed, because the histories are
            // discarded on the next steps.
            await ShouldSave();
            plotSlider.Visibility = Visibility.Collapsed;
            // The plot slider is hidden and reset so a later document starts from a clean window.
            plotSlider.Value = 0;
            healthHistories.CloseDocuments();
            healthItems.Clear();
            allRecords = 0;
            popupItemEdit.IsOpen = false;
            popupItemAdd.IsOpen = false;

            // The document is cleared before UpdateFileButtons, so that method takes its
            // no-document branch and clears the stored token.
            document = null;
            UpdateFileButtons();
            // DisableButtons runs after UpdateFileButtons so the update commands end disabled,
            // whatever the file buttons were set to.
            DisableButtons();
            RedrawDistribution();
            RedrawPlot();
            SetTitle();
        }

        /// <summary>
        /// Set the app title
        /// </summary>
        private void SetTitle()
        {
            // The folder popup is closed first and reopened only when no folder is set, so it
            // shows exactly while the folder is missing.
            popupDocumentFolder.IsOpen = false;

            if (documentFolder is null)
            {
                appTitle.Text = "My Health History - No document folder";
                popupDocumentFolder.IsOpen = true;
                return;
            }

            if (document is null)
            {
                appTitle.Text = "My Health History - No document file";
                return;
            }

            string view = "";

            // The view tag is "PLOT" or "STATS" by the visible panel, and empty when neither is
            // shown.
            if (plotPanel.Visibility == Visibility.Visible)
            {
                view = "PLOT";
            }
            else
            {
                if (distributionPanel.Visibility == Visibility.Visible) view = "STATS";
            }

            int years = healthHistories.Years().Count();
            if (years == 0)
            {
                appTitle.Text = $"My Health History: {view} years undefined";
                return;
            }

            // A single year shows that year and the whole record count; several years show either
            // the full span or the windowed range below.
            if (years == 1)
            {
                appTitle.Text = $"My Health History: {healthHistories.Years()[0]} {view} {allRecords}-items";
                return;
            }
            else
            {
                // With all years shown, the title spans the first to the last year held by the
                // histories.
                if (xbDisplayAllYears.IsChecked.Value == true)
                {
                    // The app is holding all years collectively, ignore plot slider
                    appTitle.Text = $"My Health History: {healthHistories.Years()[0]} to {healthHistories.Years()[years - 1]} {view} {allRecords}-items";
                }
                else
                {
                    // The app is holding a window of records. Get the date of the record where the yellow line cuts through; the visible range.
                    if (plotSlider.Value < plotSlider.Maximum)
                    {
                        // When the item is null the title is left unchanged.
                        ClassHealthHistoryItem? item = healthItems[(int)plotSlider.Value];
                        if (item is not null)
                        {
                            appTitle.Text = $"My Health History: {item.DateTime.Year} {view} {recordsToView}-record range";
                        }
                    }
                    else
                    {
                        // The plot slider is at the end, the yellow line is at the right, so display the last year
                        appTitle.Text = $"My Health History: {healthHistories.Years()[years - 1]} {view} {recordsToView}-record range";
                    }
                }
            }
        }

        /// <summary>
        /// Set the popup item edit view location
        /// </summary>
        private void SetItemEditLocation()
        {
            // Both popups are placed at the top left of their parent.
            popupItemEdit.HorizontalOffset = 0;
            popupItemEdit.VerticalOffset = 0;
        }

        /// <summary>
        /// Set the popup item add view location
        /// </summary>
        private void SetItemAddLocation()
        {
            popupItemAdd.HorizontalOffset = 0;
            popupItemAdd.VerticalOffset = 0;
        }

        /// <summary>
        /// Difficult to recompute all for window size change.... 
        /// </summary>
        private void CanvasSizeChanged()
        {
            // Each checked vital sign adds one plot that shares the height.
            int count = 0;
            if (xbDiastolic.IsChecked.Value == true) count++;
            if (xbSystolic.IsChecked.Value == true) count++;
            if (xbGlucose.IsChecked.Value == true) count++;
            if (xbWeight.IsChecked.Value == true) count++;
            if (xbPulse.IsChecked.Value == true) count++;
            if (xbTempC.IsChecked.Value == true) count++;
            if (xbSpO2.IsChecked.Value == true) count++;

            // With nothing checked, the count is taken as all seven so the division below is never
            // by zero.
            if (count == 0) count = 7; // When nothing is showing, everything is turned off

            // Get the plot height
            double plotHeight = (appScrollViewer.Height - 38.0) / count;
            // Below 92 the plots are held at 92 and the scroll viewer scrolls instead of shrinking
            // them further.
            if (plotHeight < 92)
            {
                // Don't let plots go smaller than a minimum height
                plotHeight = 92;
            }

            double plotWidth = appScrollViewer.ActualWidth;

            // The canvas objects exist only after resource creation; before that, the sizes are
            // skipped and the plots are sized when they are created.
            if (canvasCreated)
            {
                canvasDistributionDiastolic.SizeChanged(plotWidth, plotHeight);
                canvasDistributionSystolic.SizeChanged(plotWidth, plotHeight);
                canvasDistributionGlucose.SizeChanged(plotWidth, plotHeight);
                canvasDistributionWeight.SizeChanged(plotWidth, plotHeight);
                canvasDistributionPulse.SizeChanged(plotWidth, plotHeight);
                canvasDistributionTempC.SizeChanged(plotWidth, plotHeight);
                canvasDistributionSpO2.SizeChanged(plotWidth, plotHeight);

                canvasDiastolic.SizeChanged(plotWidth, plotHeight);
                canvasSystolic.SizeChanged(plotWidth, plotHeight);
                canvasGlucose.SizeChanged(plotWidth, plotHeight);
                canvasWeight.SizeChanged(plotWidth, plotHeight);
                canvasPulse.SizeChanged(plotWidth, plotHeight);
                canvasTempC.SizeChanged(plotWidth, plotHeight);
                canvasSpO2.SizeChanged(plotWidth, plotHeight);
            }
        }

        /// <summary>
        /// Redraw all the distribution plots, forcing a redraw of the canvas. On many platforms the canvas
        /// is cached between operations. In a Universal Windows app, we need to force the issue. This is the
        /// mechanism.
        /// </summary>
        private void RedrawDistribution()
        {
            // The same lock as RedrawPlot serializes the two redraw paths.
            lock (redrawBusy)
            {
                // A hidden distribution panel is not redrawn; showing it again needs a fresh call.
                if (distributionPanel.Visibility != Visibility.Visible) return;

                // The canvas need not be displayed, redraw anyway as the option may get turned on
                if (xbSpO2.IsChecked.Value == true
                    || xbTempC.IsChecked.Value == true
                    || xbPulse.IsChecked.Value == true
                    || xbWeight.IsChecked.Value == true
                    || xbGlucose.IsChecked.Value == true
                    || xbSystolic.IsChecked.Value == true
                    || xbDiastolic.IsChecked.Value == true)
                {
                    // When any vital sign is checked, all seven are invalidated, so a plot turned
                    // on later already has current data.
                    plotDisabled.Visibility = Visibility.Collapsed;
                    plotDistributionDiastolic.Invalidate();
                    plotDistributionSystolic.Invalidate();
                    plotDistributionGlucose.Invalidate();
                    plotDistributionWeight.Invalidate();
                    plotDistributionPulse.Invalidate();
                    plotDistributionTempC.Invalidate();
                    plotDistributionSpO2.Invalidate();
                    return;
                }
                else
                {
                    // With every vital sign unchecked, only the disabled notice is shown and no
                    // canvas is invalidated.
                    plotDisabled.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Redraw all the plot UI elements, forcing a redraw of the canvas. On many platforms the canvas
        /// is cached between operations. In a Universal Windows app, we need to force the issue. This is the
        /// mechanism.
        /// </summary>
        private void RedrawPlot()
        {
            // Redraws are skipped while loading, so partly loaded data is never drawn; the caller
            // must redraw once loading ends.
            if (IsLoading)
            {
                // do not update the view while loading
                return;
            }

            lock (redrawBusy)
            {
                // A hidden plot panel is not redrawn.
                if (plotPanel.Visibility != Visibility.Visible) return;

                // The canvas need not be displayed, redraw anyway as the option may get turned on
                if (xbSpO2.IsChecked.Value == true
                    || xbTempC.IsChecked.Value == true
                    || xbPulse.IsChecked.Value == true
                    || xbWeight.IsChecked.Value == true
                    || xbGlucose.IsChecked.Value == true
                    || xbSystolic.IsChecked.Value == true
                    || xbDiastolic.IsChecked.Value == true)
                {
                    plotDisabled.Visibility = Visibility.Collapsed;

                    // The canvas need not be displayed, redraw anyway as the data may be added when the item (vital signs) need not be displayed
                    plotDiastolic.Invalidate();
                    plotSystolic.Invalidate();
                    plotGlucose.Invalidate();
                    plotWeight.Invalidate();
                    plotPulse.Invalidate();
                    plotTempC.Invalidate();
                    plotSpO2.Invalidate();
                    return;
                }
                else
                {
                    // With every vital sign unchecked, only the disabled notice is shown and no
                    // canvas is invalidated.
                    plotDisabled.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Get records to view list
        /// </summary>
        private void GetRecordsToViewList()
        {
            // Refresh after a slider update or notebook switch
            GetRecordsToView();

            // Update form state, insert etc.
            DisableButtons();
            // UpdateFileButtons runs after DisableButtons and turns the file commands back on when
            // a document is open; the edit commands are then enabled explicitly.
            UpdateFileButtons();
            itemEditNoteClear.IsEnabled = true;
            itemEditNoteEdit.IsEnabled = true;
            itemEditRemove.IsEnabled = true;
            // The item slider is refreshed before the redraws so the title and slider match the
            // new record count.
            UpdateItemEditSlider();
            RedrawDistribution();
            RedrawPlot();
        }

        /// <summary>
        /// Get records to view
        /// </summary>
        private void GetRecordsToView()
        {
            // With no selection the default window is 360 records; the combo box items must be
            // boxed ints or the cast throws.
            if (cbRecordsToView.SelectedItem is null) cbRecordsToView.SelectedItem = 360;
            recordsToView = (int)cbRecordsToView.SelectedItem;
        }

        /// <summary>
        /// Create the Diastolic canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDiastolic(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // TrackAsyncAction makes Win2D wait for the creation task before drawing this canvas;
            // the other plot handlers follow the same pattern.
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncDiastolic(c).AsAsyncAction());
        }

        /// <summary>
        /// Create the Systolic canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceSystolic(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncSystolic(c).AsAsyncAction());
        }

        /// <summary>
        /// Create the Glucose canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceGlucose(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncGlucose(c).AsAsyncAction());
        }

        /// <summary>
        /// Create the Weight canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceWeight(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncWeight(c).AsAsyncAction());
        }

        /// <summary>
        /// Create the Pulse canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourcePulse(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncPulse(c).AsAsyncAction());
        }

        /// <summary>
        /// Create the TempC canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceTempC(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncTempC(c).AsAsyncAction());
        }

        /// <summary>
        /// Create the SpO2 canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceSpO2(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            _1.TrackAsyncAction(Canvas_CreateResourceAsyncSpO2(c).AsAsyncAction());
        }


        /// <summary>
        /// Create the canvas resource for the Diastolic plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncDiastolic(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDiastolic = new ClassCanvas(plotDiastolic, "Diastolic");
            // A single created plot sets this flag, and CanvasSizeChanged then sizes all fourteen
            // canvases, so all must exist by the time a size change arrives.
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            // Task.Delay(0) only gives the method an await; the work above runs synchronously on
            // the UI thread.
            await Task.Delay(0);
        }

        /// <summary>
        /// Create the canvas resource for the Systolic plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncSystolic(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasSystolic = new ClassCanvas(plotSystolic, "Systolic");
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            await Task.Delay(0);
        }

        /// <summary>
        /// Create the canvas resource for the Glucose plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncGlucose(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasGlucose = new ClassCanvas(plotGlucose, "Glucose");
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            await Task.Delay(0);
        }

        /// <summary>
        /// Create the canvas resource for the Weight plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncWeight(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasWeight = new ClassCanvas(plotWeight, "Weight");
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            await Task.Delay(0);
        }

        /// <summary>
        /// Create the canvas resource for the Pulse plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncPulse(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasPulse = new ClassCanvas(plotPulse, "Pulse");
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            await Task.Delay(0);
        }

        /// <summary>
        /// Create the canvas resource for the TempC plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncTempC(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasTempC = new ClassCanvas(plotTempC, "Temp-C");
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            await Task.Delay(0);
        }

        /// <summary>
        /// Create the canvas resource for the SpO2 plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        private async Task Canvas_CreateResourceAsyncSpO2(CanvasControl c)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasSpO2 = new ClassCanvas(plotSpO2, "SpO2%");
            canvasCreated = true; // NOTE the other plots depend upon one resource being created...
            await Task.Delay(0);
        }

        /// <summary>
        /// Draw the Diastolic distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionDiastolic(CanvasControl c, CanvasDrawEventArgs _1)
        {
            // Draw requests that arrive while the statistics panel is hidden are ignored.
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionDiastolic, "Diastolic");
        }

        /// <summary>
        /// Draw the Systolic distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionSystolic(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionSystolic, "Systolic");
        }

        /// <summary>
        /// Draw the Glucose distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionGlucose(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionGlucose, "Glucose");
        }

        /// <summary>
        /// Draw the Weight distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionWeight(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionWeight, "Weight");
        }

        /// <summary>
        /// Draw the Pulse distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionPulse(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionPulse, "Pulse");
        }

        /// <summary>
        /// Draw the TempC distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionTempC(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionTempC, "Temp-C");
        }

        /// <summary>
        /// Draw the SpO2 distribution plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private void Canvas_DrawDistributionSpO2(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (distributionPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            DrawDistribution(args, canvasDistributionSpO2, "SpO2%");
        }

        /// <summary>
        /// Draw the Diastolic plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawDiastolic(CanvasControl c, CanvasDrawEventArgs _1)
        {
            // This handler is async void, so every exception must be caught here, or it would
            // escape to the dispatcher.
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                // Failures in drawing are swallowed; the plot stays blank until the next size
                // change or invalidate draws it again.
                await DrawPlot(args, canvasDiastolic, "Diastolic");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Draw the Systolic plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawSystolic(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                await DrawPlot(args, canvasSystolic, "Systolic");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Draw the Glucose plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawGlucose(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                await DrawPlot(args, canvasGlucose, "Glucose");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Draw the Weight plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawWeight(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                await DrawPlot(args, canvasWeight, "Weight");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Draw the Pulse plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawPulse(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                await DrawPlot(args, canvasPulse, "Pulse");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Draw the TempC plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawTempC(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                await DrawPlot(args, canvasTempC, "Temp-C");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Draw the SpO2 plot
        /// </summary>
        /// <param name="c">CanvasControl</param>
        /// <param name="_1">CanvasDrawEventArgs</param>
        private async void Canvas_DrawSpO2(CanvasControl c, CanvasDrawEventArgs _1)
        {
            if (plotPanel.Visibility != Visibility.Visible) return;

            var args = _1.DrawingSession;
            try
            {
                await DrawPlot(args, canvasSpO2, "SpO2%");
            }
            catch (Exception)
            {
                // Tolerate occasional size issues, next SizeChanged should handle the error
            }
        }

        /// <summary>
        /// Create the distribution Diastolic canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionDiastolic(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionDiastolic = new ClassCanvas(plotDistributionDiastolic, "Diastolic");
            // The distribution canvases are made synchronously, so Win2D tracks no task for them.
            canvasDistributionCreated = true;
        }

        /// <summary>
        /// Create the distribution Systolic canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionSystolic(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionSystolic = new ClassCanvas(plotDistributionSystolic, "Systolic");
            canvasDistributionCreated = true;
        }

        /// <summary>
        /// Create the distribution Glucose canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionGlucose(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionGlucose = new ClassCanvas(plotDistributionGlucose, "Glucose");
            canvasDistributionCreated = true;
        }

        /// <summary>
        /// Create the distribution Weight canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionWeight(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionWeight = new ClassCanvas(plotDistributionWeight, "Weight");
            canvasDistributionCreated = true;
        }

        /// <summary>
        /// Create the distribution Pulse canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionPulse(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionPulse = new ClassCanvas(plotDistributionPulse, "Pulse");
            canvasDistributionCreated = true;
        }

        /// <summary>
        /// Create the distribution TempC canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionTempC(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionTempC = new ClassCanvas(plotDistributionTempC, "Temp-C");
            canvasDistributionCreated = true;
        }

        /// <summary>
        /// Create the distribution SpO2 canvas resource
        /// </summary>
        /// <param name="c">Canvas Control</param>
        /// <param name="_1">Create Resource Event Arguments</param>
        private void Canvas_CreateResourceDistributionSpO2(CanvasControl c, CanvasCreateResourcesEventArgs _1)
        {
            // Create the canvas class in the UI thread once the plot canvases is set
            canvasDistributionSpO2 = new ClassCanvas(plotDistributionSpO2, "SpO2%");
            canvasDistributionCreated = true;
        }
    }
}
