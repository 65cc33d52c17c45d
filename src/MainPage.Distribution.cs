/*
 * Builds and draws a histogram of one health measurement, chosen by the type string, on a Win2D
 * drawing session. DrawDistribution first clears the given canvas with the page's colors. It then
 * reads either every item of every year in healthHistories or a window of up to recordsToView
 * items from healthItems, starting at the slider position. Both paths make the same two passes:
 * the first finds the minimum, maximum and mean of the usable readings and fixes the axis bounds,
 * and the second counts each reading into an integer bin. The bins, bounds, mean and the page's
 * per-type settings then go to that type's distribution canvas field, which draws only when the
 * matching szx flag is set.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;

using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.ApplicationModel.Core;
using Windows.Data.Html;
using Windows.Foundation;
using Windows.Globalization.DateTimeFormatting;
using Windows.Storage;
using Windows.Storage.Pickers;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Popups;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;



namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {

        /// <summary>
        /// The type strings handled are "Diastolic", "Systolic", "Glucose", "Weight", "Pulse",
        /// "Temp-C" and "SpO2%". Any other string counts no readings and returns after the canvas
        /// is cleared. The canvas parameter is used only for colors and clearing; the histogram
        /// itself is drawn by the per-type canvas fields further down.
        /// </summary>
        private void DrawDistribution(CanvasDrawingSession cds, ClassCanvas canvas, string type)
        {
            try
            {
                // Returns silently, before anything is cleared, while there is no document or
                // while initializeComponents is set.
                if (document == null || initializeComponents)
                    return;
                canvas.SetColors(colorGrid, colorData,
                                 colorAverage, colorRunningAverage, colorLabels,
                                 colorSweetZone, colorBackground, colorYears);
                // Clearing comes before any data check, so a type with no readings is left as an
                // empty canvas.
                canvas.Clear(cds);
            }
            catch (Exception ex)
            {
                // The "[1]" tag marks a failure in the color and clear stage, so it can be told
                // apart from the "[2]" and "[3]" drawing stages.
                throw new Exception("DrawDistribution[1]: Could not draw the " +
                                    type + " graph\r\n" +
                                    ex.Message + "\r\n" + ex.StackTrace);
            }
            // IsChecked is a nullable bool, so comparing it with true sends a null state to the
            // windowed branch below.
            if(xbDisplayAllYears.IsChecked == true)
            {
                try
                {
                    // The whole history is shown here, so the window slider is hidden.
                    plotSlider.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    // These seeds let the first real reading replace both the minimum and the
                    // maximum.
                    float minValue = float.MaxValue;
                    float maxValue = float.MinValue;
                    float value;
                    float minimumGraph, maximumGraph;
                    // scfact is set only for Glucose. Every other type passes -1 in its place
                    // instead.
                    float scfact = 0;
                    float sum = 0;
                    float records = 0;
                    // First pass: collects the range and sum over all years; null years and years
                    // with no items are skipped.
                    foreach(int year in healthHistories.Years())
                    {
                        ClassHealthHistory healthHistory = healthHistories.GetYear(year);
                        if (healthHistory == null)
                            continue;
                        List<ClassHealthHistoryItem> healthHistoryItems = healthHistory.GetItems();
                        if (healthHistoryItems.Count == 0)
                            continue;
                        foreach(ClassHealthHistoryItem item in healthHistoryItems)
                        {
                            if (item == null) continue;
                            // Each test assigns value from the matching field and passes only when
                            // that reading is above -1, so the empty statement falls through with
                            // value set. A reading of -1 or lower counts as absent and reaches the
                            // continue. A reading of 0 is kept, for example a Pulse of 0 is
                            // counted but a Pulse of -1 is not.
                            if ((type == "Diastolic") && ((value= item.Diastolic) > -1)) ;
                            else if ((type == "Systolic") && ((value=item.Systolic) > -1)) ;
                            else if ((type == "Glucose") && ((value=(item.Glucose)) > -1)) ;
                            else if ((type == "Weight") && ((value=(item.Weight)) > -1)) ;
                            else if ((type == "Pulse") && ((value=(item.Pulse)) > -1)) ;
                            else if ((type == "Temp-C") && ((value=(item.TempC)) > -1)) ;
                            else if ((type == "SpO2%") && ((value=(item.SpO2)) > -1)) ;
                            else continue;
                            // Minimum and maximum come from the real readings and are passed on
                            // separately from the padded axis bounds.
                            if (minValue > value) minValue = value;
                            if (maxValue < value) maxValue = value;
                            sum += value;
                            records++;
                        }
                    }
                    // No usable reading of this type exists, so the method returns with the canvas
                    // cleared. Returning here also skips both Flush calls.
                    if (records == 0)
                        return;
                    // sum now holds the mean. Example: readings 120, 130 and 140 give 390 / 3 =
                    // 130.
                    sum /= records;
                    // Example: a mean glucose of 140 gives (46.7 + 140) / 28.7 ≈ 6.51, which is
                    // passed only to the Glucose canvas.
                    if (type== "Glucose")
                        scfact = (float) ((46.7 + sum)/28.7);
                    if (type == "Temp-C")
                    {
                        // Temp-C and SpO2% use fixed axis bounds regardless of the data range;
                        // readings outside them fall into the end bins.
                        minimumGraph = 35;
                        maximumGraph = 40;
                    }
                    else if (type == "SpO2%")
                    {
                        minimumGraph = 70;
                        maximumGraph = 100;
                    }
                    else
                    {
                        // Other types pad the data range by 10 on each side. Example: readings
                        // from 62 to 95 give bounds of 52 and 105.
                        minimumGraph = minValue - 10;
                        maximumGraph = maxValue + 10;
                        minimumGraph = 10 * (minimumGraph / 10);
                        maximumGraph = 10 * (maximumGraph / 10);
                    }
                    // Each type widens its bounds by its own tm value at the top and bm value at
                    // the bottom.
                    if (type == "Diastolic")
                    {
                        maximumGraph += tmDiastolic;
                        minimumGraph -= bmDiastolic;
                    }
                    else if (type == "Systolic")
                    {
                        maximumGraph += tmSystolic;
                        minimumGraph -= bmSystolic;
                    }
                    else if (type == "Glucose")
                    {
                        maximumGraph += tmGlucose;
                        minimumGraph -= bmGlucose;
                    }
                    else if (type == "Weight")
                    {
                        maximumGraph += tmWeight;
                        minimumGraph -= bmWeight;
                    }
                    else if (type == "Pulse")
                    {
                        maximumGraph += tmPulse;
                        minimumGraph -= bmPulse;
                    }
                    else if (type == "Temp-C")
                    {
                        maximumGraph += tmTempC;
                        minimumGraph -= bmTempC;
                    }
                    else if (type == "SpO2%")
                    {
                        maximumGraph += tmSpO2;
                        minimumGraph -= bmSpO2;
                    }
                    // Keeps the axis non-negative. Example: a minimum reading of 5 padded to -5
                    // becomes 0.
                    if (minimumGraph < 0) minimumGraph = 0;
                    // The maximum must be strictly above the minimum. Otherwise the method returns
                    // without drawing or flushing.
                    if (maximumGraph <= minimumGraph) return;
                    // One bin per whole unit, or one per tenth of a degree for Temp-C. Example: 35
                    // to 40 gives (5 + 1) × 10 = 60 bins.
                    int cases = (int)(maximumGraph - minimumGraph) + 1;
                    if (type == "Temp-C")
                        cases *= 10;
                    // One counter per bin. Every index below is clamped into 0 to cases - 1 before
                    // it is used.
                    int[] totals = new int[cases];
                    int i;
                    // Second pass: uses the same year scan and the same -1 filter as the first, so
                    // it counts the readings that set the bounds and the mean.
                    foreach (int year in healthHistories.Years())
                    {
                        ClassHealthHistory healthHistory = healthHistories.GetYear(year);
                        if (healthHistory == null)
                            continue;
                        List<ClassHealthHistoryItem> healthHistoryItems = healthHistory.GetItems();
                        if (healthHistoryItems.Count == 0)
                            continue;
                        foreach (ClassHealthHistoryItem item in healthHistoryItems)
                        {
                            if (item == null) continue;
                            if ((type == "Diastolic") && ((value = item.Diastolic) > -1)) ;
                            else if ((type == "Systolic") && ((value = item.Systolic) > -1)) ;
                            else if ((type == "Glucose") && ((value = (item.Glucose)) > -1)) ;
                            else if ((type == "Weight") && ((value = (item.Weight)) > -1)) ;
                            else if ((type == "Pulse") && ((value = (item.Pulse)) > -1)) ;
                            else if ((type == "Temp-C") && ((value = (item.TempC)) > -1)) ;
                            else if ((type == "SpO2%") && ((value = (item.SpO2)) > -1)) ;
                            else continue;
                            // The bin is the offset from the axis bottom. Example: 36.7 °C with a
                            // bottom of 35 lands in bin (int)(10 × 1.7) = 17. A weight of 72.4
                            // with a bottom of 50 lands in bin 22. A reading outside the fixed
                            // Temp-C or SpO2% axis is counted in its end bin.
                            if (type == "Temp-C")
                                i = (int)(10 * (value - minimumGraph));
                            else
                                i = (int)(value - minimumGraph);
                            // Clamping keeps an index inside the array. Example with bounds 52 to
                            // 105: cases is 54, a reading of 95 lands in bin 43, and 105 lands in
                            // bin 53, the last one.
                            totals[Math.Min(Math.Max(i, 0), cases - 1)]++;
                        }
                    }
                    // maxCases becomes the tallest bin count and is passed to the canvas with the
                    // bins.
                    float maxCases = float.MinValue;
                    i = 0;
                    while (i < cases)
                    {
                        value = totals[i];
                        if (maxCases < value) maxCases = value;
                        i++;
                    }
                    // The cast of the nullable IsChecked throws on a null state. The catch below
                    // wraps that as a "[2]" error.
                    bool viewAverage = (bool)xbViewAverage.IsChecked;
                    // CanvasSizeChanged runs after the bins are built and before the type's canvas
                    // draws.
                    CanvasSizeChanged();
                    // Exactly one branch matches the type, and it draws only when that type's szx
                    // flag is true. Each call passes the real minimum and maximum, the padded
                    // bounds, the tallest bin, the type's zmin and zmax, and the mean. The flag is
                    // true only for Temp-C, whose bins are tenths. scfact goes only to Glucose;
                    // the other types get -1.
                    if (type == "Systolic" && szxSystolic)
                        canvasDistributionSystolic.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminSystolic, zmaxSystolic,
                                          sum, viewAverage,
                                          false, -1);
                    else if (type == "Diastolic" && szxDiastolic)
                        canvasDistributionDiastolic.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminDiastolic, zmaxDiastolic,
                                          sum, viewAverage,
                                          false, -1);

                    else if (type == "Pulse" && szxPulse)
                        canvasDistributionPulse.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminPulse, zmaxPulse,
                                          sum, viewAverage,
                                          false, -1);

                    else if (type == "Weight" && szxWeight)
                        canvasDistributionWeight.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminWeight, zmaxWeight,
                                          sum, viewAverage,
                                          false, -1);

                    else if (type == "Glucose" && szxGlucose)
                        canvasDistributionGlucose.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminGlucose, zmaxGlucose,
                                          sum, viewAverage,
                                          false, scfact);

                    else if (type == "Temp-C" && szxTempC)
                        canvasDistributionTempC.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminTempC, zmaxTempC,
                                          sum, viewAverage, true, -1);

                    else if (type == "SpO2%" && szxSpO2)
                        canvasDistributionSpO2.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminSpO2, zmaxSpO2,
                                          sum, viewAverage,
                                          false, -1);

                    // Flushes the session inside this branch. The end of the method flushes it
                    // again.
                    cds.Flush();
                }
                catch (Exception ex)
                {
                    // The "[2]" tag marks a failure while binning or drawing the all-years
                    // histogram.
                    throw new Exception("DrawDistribution[2]: Could not draw the " +
                                        type + " graph\r\n" +
                                        ex.Message + "\r\n" + ex.StackTrace);
                }
            }
            else
            {
                /*
                 * Display only the last plotValue items
                 */
                try
                {
                    // i counts the items taken into the window, then is reused as the bin index
                    // and the scan index.
                    int i = 0;
                    // The slider value is the index in healthItems where the window starts.
                    int pv = (int)plotSlider.Value;
                    // The slider is shown only when allRecords is at least recordsToView.
                    if(allRecords < recordsToView)
                    {
                        plotSlider.Visibility = Windows.UI.Xaml.Visibility.Collapsed;
                    }
                    else
                    {
                        plotSlider.Visibility = Windows.UI.Xaml.Visibility.Visible;
                    }
                    List<ClassHealthHistoryItem> hisItems = new List<ClassHealthHistoryItem>();
                    // Takes up to recordsToView items from pv onward and stops at the end of the
                    // list. Example: pv 40, recordsToView 30 and 50 items give items 40 to 49,
                    // which is 10 items.
                    while(i < recordsToView && pv < healthItems.Count)
                    {
                        ClassHealthHistoryItem item = healthItems[pv];
                        hisItems.Add(item);
                        i++;pv++;
                    }

                    float value;
                    float minValue = float.MaxValue;
                    float maxValue = float.MinValue;
                    float minimumGraph, maximumGraph, scfact = 0, sum = 0;
                    float records = 0;
                    // First pass over the window: the same -1 filter, range and sum as the
                    // all-years branch, limited to hisItems.
                    foreach (ClassHealthHistoryItem item in hisItems)
                    {
                        if (item == null) continue;
                        if ((type == "Diastolic") && ((value = item.Diastolic) > -1)) ;
                        else if ((type == "Systolic") && ((value = item.Systolic) > -1)) ;
                        else if ((type == "Glucose") && ((value = (item.Glucose)) > -1)) ;
                        else if ((type == "Weight") && ((value = (item.Weight)) > -1)) ;
                        else if ((type == "Pulse") && ((value = (item.Pulse)) > -1)) ;
                        else if ((type == "Temp-C") && ((value = (item.TempC)) > -1)) ;
                        else if ((type == "SpO2%") && ((value = (item.SpO2)) > -1)) ;
                        else continue;
                        if (minValue > value) minValue = value;
                        if (maxValue < value) maxValue = value;
                        sum += value;
                        records++;
                    }
                    // Returning here skips the Flush at the end of the method.
                    if (records == 0)
                        return;
                    sum /= records;
                    // Same Glucose value as the all-years branch, but computed from the window's
                    // mean.
                    if (type== "Glucose")
                        scfact = (float) ((46.7 + sum)/28.7);
                    if (type == "Temp-C")
                    {
                        minimumGraph = 35;
                        maximumGraph = 40;
                    }
                    else if (type == "SpO2%")
                    {
                        minimumGraph = 70;
                        maximumGraph = 100;
                    }
                    else
                    {
                        // Same 10-unit padding as above, based on the window's own minimum and
                        // maximum.
                        minimumGraph = minValue - 10;
                        maximumGraph = maxValue + 10;
                        minimumGraph = 10 * (minimumGraph / 10);
                        maximumGraph = 10 * (maximumGraph / 10);
                    }
                    if (type == "Diastolic")
                    {
                        maximumGraph += tmDiastolic;
                        minimumGraph -= bmDiastolic;
                    }
                    else if (type == "Systolic")
                    {
                        maximumGraph += tmSystolic;
                        minimumGraph -= bmSystolic;
                    }
                    else if (type == "Glucose")
                    {
                        maximumGraph += tmGlucose;
                        minimumGraph -= bmGlucose;
                    }
                    else if (type == "Weight")
                    {
                        maximumGraph += tmWeight;
                        minimumGraph -= bmWeight;
                    }
                    else if (type == "Pulse")
                    {
                        maximumGraph += tmPulse;
                        minimumGraph -= bmPulse;
                    }
                    else if (type == "Temp-C")
                    {
                        // The Temp-C margins are rounded outward to whole degrees here. Example: a
                        // tmTempC of 0.3 raises the top from 40 to 41, and a bmTempC of 1.7 lowers
                        // the bottom by 1 to 34.
                        maximumGraph += (float) Math.Ceiling(tmTempC);
                        minimumGraph -= (float) Math.Floor(bmTempC);
                    }
                    else if (type == "SpO2%")
                    {
                        maximumGraph += tmSpO2;
                        minimumGraph -= bmSpO2;
                    }
                    // The same clamp to zero as the all-years branch.
                    if (minimumGraph < 0) minimumGraph = 0;
                    // Equal bounds pass this test here and produce a single whole-unit bin.
                    if (maximumGraph < minimumGraph) return;
                    // Example: a bottom of 34 and a top of 41 give 8 whole units, so Temp-C gets
                    // 80 bins.
                    int cases = (int)(maximumGraph - minimumGraph) + 1;
                    if (type == "Temp-C")
                        cases *= 10;
                    int[] totals = new int[cases];
                    // Second pass over the same window list, counting each usable reading into its
                    // bin.
                    foreach (ClassHealthHistoryItem item in hisItems)
                    {
                        if (item == null) continue;
                        if ((type == "Diastolic") && ((value = item.Diastolic) > -1)) ;
                        else if ((type == "Systolic") && ((value = item.Systolic) > -1)) ;
                        else if ((type == "Glucose") && ((value = (item.Glucose)) > -1)) ;
                        else if ((type == "Weight") && ((value = (item.Weight)) > -1)) ;
                        else if ((type == "Pulse") && ((value = (item.Pulse)) > -1)) ;
                        else if ((type == "Temp-C") && ((value = (item.TempC)) > -1)) ;
                        else if ((type == "SpO2%") && ((value = (item.SpO2)) > -1)) ;
                        else continue;
                        // A tenth-degree bin for Temp-C, a whole-unit bin for every other type.
                        if (type == "Temp-C")
                            i = (int)(10 * (value - minimumGraph));
                        else
                            i = (int)(value - minimumGraph);
                        // Out-of-range indices go to the first or last bin, as in the all-years
                        // branch.
                        totals[Math.Min(Math.Max(i, 0), cases - 1)]++;
                    }

                    // The tallest bin of the window is found the same way as above.
                    float maxCases = float.MinValue;
                    i = 0;
                    while (i < cases)
                    {
                        value = totals[i];
                        if (maxCases < value) maxCases = value;
                        i++;
                    }
                    // The same cast as above: a null state throws here and is wrapped as a "[3]"
                    // error.
                    bool viewAverage = (bool)xbViewAverage.IsChecked;
                    CanvasSizeChanged();
                    // The same per-type dispatch as the all-years branch. There is no Flush inside
                    // this try; the Flush at the end of the method covers it.
                    if (type == "Systolic" && szxSystolic)
                        canvasDistributionSystolic.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminSystolic, zmaxSystolic,
                                          sum, viewAverage,
                                          false, -1);
                    else if (type =="Diastolic" && szxDiastolic)
                        canvasDistributionDiastolic.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminDiastolic, zmaxDiastolic,
                                          sum, viewAverage,
                                          false, -1);
                    else if (type == "Pulse" && szxPulse)
                        canvasDistributionPulse.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                    maxCases,
                                          zminPulse, zmaxPulse,
                                          sum, viewAverage,
                                          false, -1);
                    else if (type == "Weight" && szxWeight)
                        canvasDistributionWeight.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminWeight, zmaxWeight,
                                          sum, viewAverage,
                                          false, -1);

                    else if (type == "Glucose" && szxGlucose)
                        canvasDistributionGlucose.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminGlucose, zmaxGlucose,
                                          sum, viewAverage,
                                          false, scfact);
                    else if (type == "Temp-C" && szxTempC)
                        canvasDistributionTempC.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminTempC, zmaxTempC,
                                          sum, viewAverage, true, -1);
                    else if (type == "SpO2%" && szxSpO2)
                        canvasDistributionSpO2.DrawDistribution(cds, totals,
                                          minValue, maxValue,
                                          minimumGraph, maximumGraph,
                                          maxCases,
                                          zminSpO2, zmaxSpO2,
                                          sum, viewAverage,
                                          false, -1);
                }
                catch (Exception ex)
                {
                    // The "[3]" tag marks the windowed branch. Unlike the other two wrappers, it
                    // leaves out the stack trace.
                    throw new Exception("DrawDistribution[3]: Could not draw the " +
                                        type + " graph\r\n" +
                                        ex.Message);

                }
            }
            // Reached by both branches unless they returned early. In the all-years case it is the
            // second flush.
            cds.Flush();

        }
    }
}
