/*
 * Draws one health measurement as a line plot on a Win2D canvas, and handles page layout, the
 * item-edit panel, the color list and folder state for the main page. DrawPlot plots either every
 * year's history or a window of records picked with the slider. Both paths make two kinds of pass
 * over the readings. The first finds the lower and upper bounds and the mean, and the bounds are
 * then widened. After sizing the canvas, the drawing passes paint the sweet zone, grid, title,
 * data line, running average and mean line, in that order. Every drawn value is shifted down by
 * the lower bound, so the canvas works in offsets from that bound. PageSizeChanged recomputes
 * control heights from the header and redraws whichever canvases have been created.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Microsoft.AppCenter.Crashes;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.UI.Xaml;

using Windows.Foundation;
using Windows.Graphics.Display;
using Windows.Graphics.Printing;
using Windows.System;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Input;
using Windows.UI.Popups;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Input;
using Windows.UI.Xaml.Media;
using Windows.UI.Xaml.Navigation;

using Windows.Storage;
using Windows.Storage.AccessCache;
using Windows.Storage.Pickers;
using Windows.Storage.Provider;
using Windows.Storage.Search;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        /// <summary>
        /// Plots the readings named by type, one of "Diastolic", "Systolic", "Glucose", "Weight",
        /// "Pulse", "Temp-C" or "SpO2%". A reading below zero (for Temp-C, not above -1) counts as
        /// missing and is never plotted. With any other type string every reading is skipped, so
        /// the method returns after clearing the canvas. The item index drives the x axis, so gaps
        /// in one measurement still keep later points aligned with their records.
        /// </summary>
        private async Task DrawPlot(CanvasDrawingSession cds, ClassCanvas canvas, string type)
        {
            bool first;
            // val is reused: in the drawing passes it is the x position (the running item index),
            // and in the windowed scan it holds the reading itself.
            float val, max, min, histVal;
            try
            {
                // While the page is still initializing or no document is open, nothing is drawn
                // and the canvas keeps whatever it had.
                if (document == null || initializeComponents)
                { // give up trying to draw until document is loaded
                    return;
                }

                // The colors are handed to the canvas on every draw, so a color change in the
                // settings shows on the next redraw without any other step.
                canvas.SetColors(colorGrid, colorData,
                    colorAverage, colorRunningAverage,
                    colorLabels, colorSweetZone, colorBackground, 
                    colorYears);
                canvas.Clear(cds);

                // IsChecked is a nullable bool, so comparing with true treats an indeterminate box
                // as unchecked.
                if (xbDisplayAllYears.IsChecked == true)
                { // Display the complete history
                    plotSlider.Visibility = Visibility.Collapsed;
                    // The extreme starting values make the first accepted reading replace both
                    // bounds.
                    min = float.MaxValue;
                    max = float.MinValue;
                    // div counts accepted readings and avg sums them; the mean is avg / div once
                    // every year has been scanned.
                    float div = 0;
                    double avg = 0;
                    // First whole-history pass: only bounds and the mean are gathered here,
                    // nothing is drawn.
                    foreach (int year in healthHistories.Years())
                    {
                        ClassHealthHistory healthHistory = healthHistories.GetYear(year);
                        if (healthHistory == null)
                        {
                            continue;
                        }
                        List<ClassHealthHistoryItem> healthItems = healthHistory.GetItems();
                        if (healthItems.Count == 0)
                        {
                            continue;
                        }
                        foreach (ClassHealthHistoryItem item in healthItems)
                        {
                            if (item == null)
                            {
                                continue;
                            }
                            // Each branch copies the chosen measurement into histVal and skips the
                            // item when it is missing, so histVal is always assigned before it is
                            // used below.
                            if (type == "Diastolic")
                            {
                                if ((histVal = item.Diastolic) < 0)
                                {
                                    continue;
                                }
                            }
                            else if (type == "Systolic")
                            {
                                if ((histVal = item.Systolic) < 0)
                                {
                                    continue;
                                }
                            }
                            else if (type == "Glucose")
                            {
                                if ((histVal = item.Glucose) < 0)
                                {
                                    continue;
                                }
                            }
                            else if (type == "Weight")
                            {
                                if ((histVal = item.Weight) < 0)
                                {
                                    continue;
                                }
                            }
                            else if (type == "Pulse")
                            {
                                if ((histVal = item.Pulse) < 0)
                                {
                                    continue;
                                }
                            }
                            else if (type == "Temp-C")
                            {
                                // Unlike the other types, Temp-C keeps a reading that is above -1,
                                // so a value between -1 and 0 is accepted. Because the test is
                                // negated, NaN is also dropped.
                                if (!((histVal = item.TempC) > -1))
                                {
                                    continue;
                                }
                            }
                            else if (type == "SpO2%")
                            {
                                if ((histVal = item.SpO2) < 0)
                                {
                                    continue;
                                }
                            }
                            else
                            {
                                // An unrecognized type skips every item, leaves div at zero and
                                // ends the draw at the check below.
                                continue;
                            }
                            // Example: readings 72, 138 and 95 leave min at 72 and max at 138.
                            if (min > histVal)
                            {
                                min = histVal;
                            }
                            if (max < histVal)
                            {
                                max = histVal;
                            }
                            avg += histVal;
                            ++div;
                        }
                    }
                    // With no reading of this type there is nothing to plot.
                    if (div == 0)
                    {
                        return;
                    }

                    // The range is padded once, after every year has been read. Temp-C and SpO2%
                    // use fixed ranges.
                    if (type == "Temp-C")
                    {
                        // Temp-C always spans 35 to 40 and SpO2% spans 70 to 100, however far the
                        // readings run.
                        min = 35F;
                        max = 40F;
                    }
                    else if (type == "SpO2%")
                    {
                        min = 70F;
                        max = 100F;
                    }
                    else
                    {
                        // Other types get 10 units of room at each end; readings from 72 to 138
                        // give bounds of 62 and 148.
                        min -= 10F;
                        max += 10F;
                        min = 10F * (min / 10F);
                        max = 10F * (max / 10F);
                    }
                    // When a type's xbm flag is set, its tm value is added to the top and its bm
                    // value is taken from the bottom. Example: with tmSystolic 5 and bmSystolic
                    // 20, bounds of 62 and 148 become 42 and 153.
                    if (type == "Diastolic")
                    {
                        if (xbmDiastolic)
                        {
                            max += tmDiastolic;
                            min -= bmDiastolic;
                        }
                    }
                    else if (type == "Systolic")
                    {
                        if (xbmSystolic)
                        {
                            max += tmSystolic;
                            min -= bmSystolic;
                        }
                    }
                    else if (type == "Glucose")
                    {
                        if (xbmGlucose)
                        {
                            max += tmGlucose;
                            min -= bmGlucose;
                        }
                    }
                    else if (type == "Weight")
                    {
                        if (xbmWeight)
                        {
                            max += tmWeight;
                            min -= bmWeight;
                        }
                    }
                    else if (type == "Pulse")
                    {
                        if (xbmPulse)
                        {
                            max += tmPulse;
                            min -= bmPulse;
                        }
                    }
                    else if (type == "Temp-C")
                    {
                        if (xbmTempC)
                        {
                            max += tmTempC;
                            min -= bmTempC;
                        }
                    }
                    else if (type == "SpO2%")
                    {
                        if (xbmSpO2)
                        {
                            max += tmSpO2;
                            min -= bmSpO2;
                        }
                    }
                    // The lower bound is clamped at zero, so a padding or margin that reaches
                    // below zero still leaves a baseline at 0. Example: a minimum Pulse of 4 pads
                    // to -6 and ends at 0.
                    if (min < 0)
                    {
                        min = 0;
                    }
                    // The average is shifted by min so it sits in the same offset space as the
                    // plotted points.
                    avg /= div;
                    avg -= min;

                    // The width is one unit per record in allRecords plus 8 spare units, and the
                    // height is the value span. For bounds 42 and 153 the height is 111.
                    float w = allRecords + 8;
                    float h = max - min;
                    try
                    {
                        // CanvasSizeChanged runs right after the new data size is set, so the
                        // canvas geometry is recomputed before anything is drawn with it.
                        canvas.SetDataSize(w, h);
                        CanvasSizeChanged();
                    }
                    catch (Exception e)
                    {
                        // A sizing failure is shown to the user but not rethrown, and drawing
                        // continues with whatever size the canvas already had.
                        await Message(true, "Could not set the " + type + " data size", e.Message);
                    }

                    // Zone limits are shifted by min like the data. The zone is drawn before the
                    // grid and the data, so those are painted over it.
                    if (type == "Diastolic")
                    {
                        if (szxDiastolic)
                        {
                            canvas.DrawSweetZone(cds,
                                zminDiastolic - min,
                                zmaxDiastolic - min);
                        }
                    }
                    else if (type == "Systolic")
                    {
                        if (szxSystolic)
                        {
                            canvas.DrawSweetZone(cds,
                                zminSystolic - min,
                                zmaxSystolic - min);
                        }
                    }
                    else if (type == "Glucose")
                    {
                        if (szxGlucose)
                        {
                            canvas.DrawSweetZone(cds,
                                zminGlucose - min,
                                zmaxGlucose - min);
                        }
                    }
                    else if (type == "Weight")
                    {
                        if (szxWeight)
                        {
                            canvas.DrawSweetZone(cds,
                                zminWeight - min,
                                zmaxWeight - min);
                        }
                    }
                    else if (type == "Pulse")
                    {
                        if (szxPulse)
                        {
                            canvas.DrawSweetZone(cds,
                                zminPulse - min,
                                zmaxPulse - min);
                        }
                    }
                    else if (type == "Temp-C")
                    {
                        if (szxTempC)
                        {
                            canvas.DrawSweetZone(cds,
                                zminTempC - min,
                                zmaxTempC - min);
                        }
                    }
                    else if (type == "SpO2%")
                    {
                        if (szxSpO2)
                        {
                            canvas.DrawSweetZone(cds,
                                zminSpO2 - min,
                                zmaxSpO2 - min);
                        }
                    }
                    // The grid gets the real bounds, while the data drawn after it uses values
                    // offset by min.
                    canvas.DrawGrid(cds, min, max);
                    canvas.DrawTitle(cds);

                    // Second pass: val counts every non-null item, plotted or not, so each record
                    // keeps its own x position across years.
                    val = 0;
                    first = true;
                    foreach (int year in healthHistories.Years())
                    {
                        // A year line is drawn at the x where the year's first item will fall, but
                        // only after some item has been placed. The first year gets no line, and a
                        // year with no history or no items still gets one. Example: if the first
                        // year holds 120 items, the next year's line is drawn at x 120.
                        if (val > 0)
                        {
                            canvas.DrawYear(cds, val, year);
                        }
                        ClassHealthHistory healthHistory = healthHistories.GetYear(year);
                        if (healthHistory == null)
                        {
                            continue;
                        }
                        List<ClassHealthHistoryItem> healthItems = healthHistory.GetItems();
                        if (healthItems.Count == 0)
                        {
                            continue;
                        }
                        foreach (ClassHealthHistoryItem item in healthItems)
                        {
                            if (item == null)
                            {
                                continue;
                            }
                            // The || chain short-circuits, so histVal is assigned only by the
                            // clause whose type matches. An item whose reading is missing is
                            // skipped but still advances val below.
                            if ((type == "Diastolic" && ((histVal = item.Diastolic) > -1))
                            || (type == "Systolic" && ((histVal = item.Systolic) > -1))
                            || (type == "Glucose" && ((histVal = item.Glucose) > -1))
                            || (type == "Weight" && ((histVal = item.Weight) > -1))
                            || (type == "Pulse" && ((histVal = item.Pulse) > -1))
                            || (type == "Temp-C" && ((histVal = item.TempC) > -1))
                            || (type == "SpO2%" && ((histVal = item.SpO2) > -1)))
                            {
                                histVal -= min;
                                // first is true only for the first point drawn in this pass and is
                                // cleared after it.
                                canvas.DrawData(cds, first, val, histVal);
                                first = false;
                            }
                            // val advances for every non-null item, including those with no
                            // reading of this type.
                            ++val;
                        }
                    }
                    // Flush sends the data drawn so far before the optional overlays are drawn.
                    cds.Flush();

                    if (xbViewRunningAvg.IsChecked == true)
                    {
                        val = 0;
                        first = true;
                        // vIx is the last slot of the window; once the window is full, new
                        // readings always go there.
                        int vIx = runLength - 1;
                        int nVal = 0;
                        // The window buffer rAvg is shared with the windowed path, so it is zeroed
                        // here and must hold at least runLength entries.
                        for (int ix = 0; ix < runLength; ++ix)
                        {
                            rAvg[ix] = 0;
                        }
                        foreach (int year in healthHistories.Years())
                        {
                            ClassHealthHistory healthHistory = healthHistories.GetYear(year);
                            if (healthHistory == null)
                            {
                                continue;
                            }
                            List<ClassHealthHistoryItem> healthItems = healthHistory.GetItems();
                            if (healthItems.Count == 0)
                            {
                                continue;
                            }
                            foreach (ClassHealthHistoryItem item in healthItems)
                            {
                                if (item == null)
                                {
                                    continue;
                                }
                                if ((type == "Diastolic"
                                    && ((histVal = item.Diastolic) > -1))
                                    || (type == "Systolic"
                                    && ((histVal = item.Systolic) > -1))
                                    || (type == "Glucose"
                                    && ((histVal = item.Glucose) > -1))
                                    || (type == "Weight"
                                    && ((histVal = item.Weight) > -1))
                                    || (type == "Pulse"
                                    && ((histVal = item.Pulse) > -1))
                                    || (type == "Temp-C"
                                    && ((histVal = item.TempC) > -1))
                                    || (type == "SpO2%"
                                    && ((histVal = item.SpO2) > -1)))
                                {
                                    histVal -= min;
                                    double raVal = 0;
                                    // A reading below min after shifting is set to the average
                                    // before it joins the window.
                                    if (histVal < 0)
                                    {
                                        histVal = (float)avg;
                                    }
                                    // While the window is filling, all readings seen so far are
                                    // averaged. The loop also adds rAvg[nVal], which is still zero
                                    // from the reset. Example with runLength 3: readings 10 then
                                    // 20 give averages 10 then 15.
                                    if (nVal < runLength)
                                    {
                                        for (int ix = 0; ix < nVal + 1; ++ix)
                                        {
                                            raVal += rAvg[ix];
                                        }
                                        rAvg[nVal] = histVal;
                                        raVal += histVal;
                                        raVal /= ++nVal;
                                    }
                                    else
                                    {
                                        // Once the window is full, the values slide one slot left,
                                        // dropping the oldest, and the sum of slots 1 to the end
                                        // is taken on the way. The new reading then fills the last
                                        // slot. Example: window [10, 20, 30] and reading 40 become
                                        // [20, 30, 40] with average 30.
                                        int ixx = 0;
                                        for (int ix = 1; ix < runLength; ++ix)
                                        {
                                            raVal += rAvg[ix];
                                            rAvg[ixx] = rAvg[ix];
                                            ++ixx;
                                        }
                                        rAvg[vIx] = histVal;
                                        raVal += histVal;
                                        raVal /= runLength;
                                    }
                                    // raVal is already offset by min, like the data points, so it
                                    // shares their vertical scale.
                                    canvas.DrawRunningAvg(cds, first, val, raVal);
                                    first = false;
                                }
                                ++val;
                            }
                        }
                    }
                    // avg was shifted by min above, so the mean line lines up with the offset
                    // data.
                    if (xbViewAverage.IsChecked == true)
                    {
                        canvas.DrawAverage(cds, avg);
                    }
                    cds.Flush();
                    // Returning here keeps the windowed path below from also drawing on the same
                    // session.
                    return;
                }

                // Windowed path: the slider value is the index of the first record shown.
                int startIx = (int)plotSlider.Value;
                // When there are fewer records than fit in the view, the slider is hidden and
                // reset to zero, and the window starts at the first record.
                if (allRecords < recordsToView)
                { // show everything, plot is too small for scroll
                    plotSlider.Visibility = Visibility.Collapsed;
                    plotSlider.Maximum = 0;
                    plotSlider.Value = 0;
                    startIx = 0;
                }
                else
                {
                    plotSlider.Visibility = Visibility.Visible;
                }
                List<ClassHealthHistoryItem> items =
                    new List<ClassHealthHistoryItem>();
                // Copies consecutive items of healthItems from startIx onward. The loop stops
                // after recordsToView items or after healthItems.Count iterations, whichever is
                // fewer.
                for (int ix = 0;
                    ix < recordsToView && ix < healthItems.Count; ++ix)
                {
                    ClassHealthHistoryItem item =
                        healthItems[ix + startIx];
                    items.Add(item);
                }
                // Same bounds and mean scan as the whole-history path, limited to the items in the
                // window. Here val holds the reading and div2 counts the accepted ones.
                min = float.MaxValue;
                max = float.MinValue;
                float div2 = 0;
                double avg2 = 0;
                foreach (ClassHealthHistoryItem item in items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    if (type == "Diastolic")
                    {
                        if ((val = item.Diastolic) < 0)
                        {
                            continue;
                        }
                    }
                    else if (type == "Systolic")
                    {
                        if ((val = item.Systolic) < 0)
                        {
                            continue;
                        }
                    }
                    else if (type == "Glucose")
                    {
                        if ((val = item.Glucose) < 0)
                        {
                            continue;
                        }
                    }
                    else if (type == "Weight")
                    {
                        if ((val = item.Weight) < 0)
                        {
                            continue;
                        }
                    }
                    else if (type == "Pulse")
                    {
                        if ((val = item.Pulse) < 0)
                        {
                            continue;
                        }
                    }
                    else if (type == "Temp-C")
                    {
                        if (!((val = item.TempC) > -1))
                        {
                            continue;
                        }
                    }
                    else if (type == "SpO2%")
                    {
                        if ((val = item.SpO2) < 0)
                        {
                            continue;
                        }
                    }
                    else
                    {
                        continue;
                    }
                    if (min > val)
                    {
                        min = val;
                    }
                    if (max < val)
                    {
                        max = val;
                    }
                    avg2 += val;
                    ++div2;
                }
                // With no reading of this type in the window there is nothing to plot.
                if (div2 == 0)
                {
                    return;
                }
                // The mean is taken from the readings before any padding or fixed range, so it
                // reflects the real values in the window.
                avg2 /= div2;
                // The range is fixed at 35 to 40 for Temp-C and at 70 to 100 for SpO2%.
                if (type == "Temp-C")
                {
                    min = 35F;
                    max = 40F;
                }
                else if (type == "SpO2%")
                {
                    min = 70F;
                    max = 100F;
                }
                else
                {
                    // Example: window readings from 55 to 90 pad to 45 and 100.
                    min -= 10F;
                    max += 10F;
                    min = 10F * (min / 10F);
                    max = 10F * (max / 10F);
                }
                if (type == "Diastolic")
                {
                    if (xbmDiastolic)
                    {
                        max += tmDiastolic;
                        min -= bmDiastolic;
                    }
                }
                else if (type == "Systolic")
                {
                    if (xbmSystolic)
                    {
                        max += tmSystolic;
                        min -= bmSystolic;
                    }
                }
                else if (type == "Glucose")
                {
                    if (xbmGlucose)
                    {
                        max += tmGlucose;
                        min -= bmGlucose;
                    }
                }
                else if (type == "Weight")
                {
                    if (xbmWeight)
                    {
                        max += tmWeight;
                        min -= bmWeight;
                    }
                }
                else if (type == "Pulse")
                {
                    if (xbmPulse)
                    {
                        max += tmPulse;
                        min -= bmPulse;
                    }
                }
                else if (type == "Temp-C")
                {
                    if (xbmTempC)
                    {
                        // In this path the Temp-C margins are rounded to whole degrees before they
                        // are applied: Ceiling on the top margin, Floor on the bottom. Example: a
                        // top margin of 0.5 raises max from 40 to 41, and a bottom margin of 0.5
                        // removes nothing.
                        max += (float)Math.Ceiling(tmTempC);
                        min -= (float)Math.Floor(bmTempC);
                    }
                }
                else if (type == "SpO2%")
                {
                    if (xbmSpO2)
                    {
                        max += tmSpO2;
                        min -= bmSpO2;
                    }
                }
                // Clamped at zero so the baseline never falls below 0, as in the whole-history
                // path.
                if (min < 0)
                {
                    min = 0;
                }
                // The mean moves into the same offset space as the points drawn below.
                avg2 -= min;

                // The width follows the number of items in the window plus 8 spare units, not the
                // total record count.
                float w2 = items.Count + 8;
                float h2 = max - min;
                try
                {
                    canvas.SetDataSize(w2, h2);
                    CanvasSizeChanged();
                }
                catch (Exception e)
                {
                    await Message(true, "Could not set the " + type + " data size", e.Message);
                }

                // Zone limits are shifted by the lower bound.
                if (type == "Diastolic")
                {
                    if (szxDiastolic)
                    {
                        canvas.DrawSweetZone(cds,
                            zminDiastolic - min,
                            zmaxDiastolic - min);
                    }
                }
                else if (type == "Systolic")
                {
                    if (szxSystolic)
                    {
                        canvas.DrawSweetZone(cds,
                            zminSystolic - min,
                            zmaxSystolic - min);
                    }
                }
                else if (type == "Glucose")
                {
                    if (szxGlucose)
                    {
                        canvas.DrawSweetZone(cds,
                            zminGlucose - min,
                            zmaxGlucose- min);
                    }
                }
                else if (type == "Weight")
                {
                    if (szxWeight)
                    {
                        canvas.DrawSweetZone(cds,
                            zminWeight - min,
                            zmaxWeight - min);
                    }
                }
                else if (type == "Pulse")
                {
                    if (szxPulse)
                    {
                        canvas.DrawSweetZone(cds,
                            zminPulse - min,
                            zmaxPulse - min);
                    }
                }
                else if (type == "Temp-C")
                {
                    if (szxTempC)
                    {
                        canvas.DrawSweetZone(cds,
                            zminTempC - min,
                            zmaxTempC - min);
                    }
                }
                else if (type == "SpO2%")
                {
                    if (szxSpO2)
                    {
                        canvas.DrawSweetZone(cds,
                            zminSpO2 - min,
                            zmaxSpO2 - min);
                    }
                }
                canvas.DrawGrid(cds, min, max);
                canvas.DrawTitle(cds);

                // lastYear tracks the year of the previous item so a year line appears only where
                // the year changes inside the window.
                val = 0;
                int lastYear = 0;
                first = true;
                foreach (ClassHealthHistoryItem item in items)
                {
                    if (item == null)
                    {
                        continue;
                    }
                    // The first item is never given a year line; it sets lastYear. After that, a
                    // line is drawn whenever the year changes.
                    if (val > 0) //draw year line between years
                    {
                        if (item.DateTime.Year != lastYear)
                        {
                            lastYear = item.DateTime.Year;
                            canvas.DrawYear(cds, val, lastYear);
                        }
                    }
                    else
                    {
                        lastYear = item.DateTime.Year;
                    }
                    // The record being edited gets a marker line, except when it sits at the first
                    // x position.
                    if (val > 0 && item == editItem)
                    {
                        canvas.DrawEditItemLine(cds, val);
                    }
                    // The same type test as the whole-history path; histVal is set only by the
                    // matching clause.
                    if ((type == "Diastolic"
                        && ((histVal = item.Diastolic) > -1))
                        || (type == "Systolic"
                        && ((histVal = item.Systolic) > -1))
                        || (type == "Glucose"
                        && ((histVal = item.Glucose) > -1))
                        || (type == "Weight"
                        && ((histVal = item.Weight) > -1))
                        || (type == "Pulse"
                        && ((histVal = item.Pulse) > -1))
                        || (type == "Temp-C"
                        && ((histVal = item.TempC) > -1))
                        || (type == "SpO2%"
                        && ((histVal = item.SpO2) > -1)))
                    {
                        histVal -= min;
                        canvas.DrawData(cds, first, val, histVal);
                        first = false;
                    }
                    // val advances for every non-null item, so markers, year lines and points
                    // share one x index.
                    ++val;
                }
                // The windowed running average uses runningAvgLength for its window size and the
                // same rAvg buffer, so rAvg must hold at least that many entries.
                if (xbViewRunningAvg.IsChecked == true)
                {
                        for (int ix = 0; ix < runningAvgLength; ++ix)
                        {
                            rAvg[ix] = 0;
                        }
                        int vIx = runningAvgLength - 1;
                        int nVal = 0;
                        val = 0;
                        first = true;
                        foreach (ClassHealthHistoryItem item in items)
                        {
                            if (item == null)
                            {
                                continue;
                            }
                            if ((type == "Diastolic"
                                && ((histVal = item.Diastolic) > -1))
                                || (type == "Systolic"
                                && ((histVal = item.Systolic) > -1))
                                || (type == "Glucose"
                                && ((histVal = item.Glucose) > -1))
                                || (type == "Weight"
                                && ((histVal = item.Weight) > -1))
                                || (type == "Pulse"
                                && ((histVal = item.Pulse) > -1))
                                || (type == "Temp-C"
                                && ((histVal = item.TempC) > -1))
                                || (type == "SpO2%"
                                && ((histVal = item.SpO2) > -1)))
                            {
                                histVal -= min;
                                double raVal = 0;
                                if (histVal < 0)
                                {
                                    // A shifted reading below zero is replaced by the window's
                                    // offset mean before it enters the running window.
                                    histVal = (float)avg2;
                                }
                                // Fill phase and full phase work as in the whole-history running
                                // average: average of the readings so far, then a sliding window
                                // of runningAvgLength readings.
                                if (nVal < runningAvgLength)
                                {
                                    for (int ix = 0; ix < nVal + 1; ++ix)
                                    {
                                        raVal += rAvg[ix];
                                    }
                                    rAvg[nVal] = histVal;
                                    raVal += histVal;
                                    raVal /= ++nVal;
                                }
                                else
                                {
                                    int ixx = 0;
                                    for (int ix = 1; ix < runningAvgLength; ++ix)
                                    {
                                        raVal += rAvg[ix];
                                        rAvg[ixx] = rAvg[ix];
                                        ++ixx;
                                    }
                                    rAvg[vIx] = histVal;
                                    raVal += histVal;
                                    raVal /= runningAvgLength;
                                }
                                canvas.DrawRunningAvg(cds, first, val, raVal);
                                first = false;
                            }
                            ++val;
                        }
                }
                // avg2 is the window's mean, so the mean line changes as the slider moves.
                if (xbViewAverage.IsChecked == true)
                {
                    canvas.DrawAverage(cds, avg2);
                }
                cds.Flush();
            }
            catch (Exception e)
            {
                // Any failure in drawing is rethrown with the type, the message and the stack
                // trace, so the caller must handle it. Only data-size failures are reported to the
                // user and not thrown.
                throw new Exception("Could not draw the " + type + " graphs\r\n"
                    + e.Message + "\r\n" + e.StackTrace);
            }
        }
        /// <summary>
        /// Recomputes the height of the main scroll viewer and the color panels from the current
        /// page height, then repositions the edit panels, resizes the canvas and redraws. Any error
        /// is shown in a message instead of being thrown.
        /// </summary>
        private async Task PageSizeChanged()
        {
            try
            {
                // While the distribution panel is shown, the page is held to 320 wide; otherwise
                // the width is left effectively unbounded.
                if (distributionPanel.Visibility == Visibility.Visible)
                {
                    MaxWidth = 320;
                }
                else
                {
                    MaxWidth = 99999;
                }
                // headerH adds the title height and its bottom margin minus its top margin, plus
                // the app bar, plus the slider when visible, then subtracts 10. Example: title 40,
                // margins 4 top and 8 bottom, app bar 48, slider hidden gives 82, so an 800-high
                // page gets a 718-high scroll viewer.
                headerH = appTitle.ActualHeight;
                headerH += appTitle.Margin.Bottom - appTitle.Margin.Top;
                headerH += appBar.ActualHeight;
                if (plotSlider.Visibility == Visibility.Visible)
                {
                    headerH += plotSlider.ActualHeight;
                }
                headerH -= 10;
                appScrollViewer.Height = ActualHeight - headerH;

                // The color options viewer is capped at the main viewer's height only when its
                // content is taller; otherwise it gets a fixed 350.
                if (popupPlotColorOptionsScrollViewer.ExtentHeight > appScrollViewer.Height)
                {
                    popupPlotColorOptionsScrollViewer.Height = appScrollViewer.Height;
                }
                else
                {
                    popupPlotColorOptionsScrollViewer.Height = 350;
                }
                
                // The color list border is 20 taller than the main viewer. The list inside gives
                // up the header height only when its content would not fit, and otherwise gets a
                // fixed 550.
                colorListViewBorder.Height = appScrollViewer.Height + 20;
                if (plotColorListScrollViewer.ExtentHeight > colorListViewBorder.Height)
                {
                    plotColorListScrollViewer.Height = colorListViewBorder.Height - headerH;
                }
                else
                {
                    plotColorListScrollViewer.Height = 550;
                }

                // The edit and add panels are placed and the canvas is resized before redrawing,
                // so the plots use the new geometry.
                SetItemEditLocation();
                SetItemAddLocation();
                CanvasSizeChanged();
                // Redraws only canvases that already exist; before creation there is no drawing
                // surface.
                if (canvasCreated)
                {
                    RedrawPlot();
                }
                if (canvasDistributionCreated)
                {
                    RedrawDistribution();
                }
            }
            catch (Exception e)
            {
                await Message(true, "An unexpected error occurred", "Page_SizeChanged " + e.Message);
            }
        }
        /// <summary>
        /// Keeps the date, hour and minute and drops seconds and fractions. Because a DateTime
        /// built this way has unspecified kind, it converts to DateTimeOffset with the local time
        /// zone's offset rather than dt's own offset.
        /// </summary>
        private DateTimeOffset TrimDateTime(DateTimeOffset dt)
        {
            DateTimeOffset ndt = new DateTime( // trim off seconds and fractions
                dt.Year, dt.Month, dt.Day,
                dt.Hour, dt.Minute, 0, 0);
            return ndt;
        }
        /// <summary>
        /// Returns true for Yes (append), false for No (replace) and null for Cancel.
        /// </summary>
        private async Task<bool?> AppendOrReplace(string title)
        {
            ContentDialog dialog = new ContentDialog()
            {
                Title = title,
                Content = "Would you like to just append the file?\r\n\r\n" +
                "'Yes' appends the file (the safest option if the new record replaces one of the old records),\r\n" +
                "'No' completely replaces the file (the new file has all the old records and no dupplications, and all notes in the notebook),\r\n" +
                "or 'Cancel' to cancel this import?",
                PrimaryButtonText = "Yes",
                SecondaryButtonText = "No",
                CloseButtonText = "Cancel",
                DefaultButton = ContentDialogButton.Primary
            };
            // Closing the dialog with the Cancel button or the Escape key yields None. Enter picks
            // Yes because Primary is the default button.
            ContentDialogResult result = await dialog.ShowAsync();
            if (result == ContentDialogResult.None) // cancel
            {
                return null;
            }
            // Any non-cancel result other than Primary, which here can only be No, returns false.
            return result == ContentDialogResult.Primary;
        }

        /// <summary>
        /// Fills the edit panel from item. A null item clears the fields, shows the no-data notice
        /// and disables the note and remove buttons. Measurements stored as -1 or less show as
        /// empty boxes, so a blank field means no reading.
        /// </summary>
        private void SetItemEdit(ClassHealthHistoryItem item)
        {
            if (item == null)
            {
                itemEditNoData.Visibility = Visibility.Visible;
                itemEditTitle.Text = "";
                itemEditDatePicker.Date = DateTime.Now;
                itemEditSystolic.Text = "";
                itemEditDiastolic.Text = "";
                itemEditPulse.Text = "";
                itemEditWeight.Text = "";
                itemEditGlucose.Text = "";
                itemEditTempC.Text = "";
                itemEditSpO2.Text = "";
                itemEditNoteText.Text = "";
                itemEditNoteSelect.IsEnabled = false;
                itemEditNoteClear.IsEnabled = false;
                itemEditNoteEdit.IsEnabled = false;
                itemEditNoteAdd.IsEnabled = false;
                itemEditRemove.IsEnabled = false;
                return;
            }
            itemEditNoData.Visibility = Visibility.Collapsed;
            // The item number in the title comes from the edit slider's current value, not from
            // the item itself.
            itemEditTitle.Text = string.Format(
                "Edit {0} item # {1}",
                item.DateTime.Year,
                itemEditSlider.Value);
            DateTimeOffset odt = item.DateTime;
            itemEditDatePicker.Date = odt;
            // Only hour and minute go to the time picker; seconds are dropped.
            TimeSpan ots =
                new TimeSpan(odt.Hour, odt.Minute, 0);
            itemEditTimePicker.Time = ots;
            if (item.Systolic > -1)
            {
                itemEditSystolic.Text = item.Systolic.ToString();
            }
            else
            {
                itemEditSystolic.Text = "";
            }
            if (item.Diastolic > -1)
            {
                itemEditDiastolic.Text = item.Diastolic.ToString();
            }
            else
            {
                itemEditDiastolic.Text = "";
            }
            if (item.Pulse > -1)
            {
                itemEditPulse.Text = item.Pulse.ToString();
            }
            else
            {
                itemEditPulse.Text = "";
            }
            if (item.Weight > -1)
            {
                itemEditWeight.Text = item.Weight.ToString();
            }
            else
            {
                itemEditWeight.Text = "";
            }
            if (item.Glucose > -1)
            {
                itemEditGlucose.Text = item.Glucose.ToString();
            }
            else
            {
                itemEditGlucose.Text = "";
            }
            if (item.TempC > -1)
            {
                itemEditTempC.Text = item.TempC.ToString();
            }
            else
            {
                itemEditTempC.Text = "";
            }
            if (item.SpO2 > -1)
            {
                itemEditSpO2.Text = item.SpO2.ToString();
            }
            else
            {
                itemEditSpO2.Text = "";
            }
            if (item.NoteIndexes.Count > 0)
            {
                itemEditNoteText.Text = "";
                // Each note index is listed with its text from the open history's notebook, one
                // "#index: text" line per note.
                foreach (int ix in item.NoteIndexes)
                {
                    itemEditNoteText.Text += string.Format(
                        "#{0}: {1}\r\n",
                        ix,
                        healthHistory.Notes.GetNote(ix));
                }
                // The note index list is kept in the Tag, so later note actions can read it from
                // there.
                itemEditNoteText.Tag = item.NoteIndexes;
            }
            else
            {
                itemEditNoteText.Tag = new List<int>();
                itemEditNoteText.Text = "";
            }
            // A freshly loaded item has nothing to commit, so Commit starts gray and disabled.
            itemEditCommit.Background = brushLightGray;
            itemEditCommit.IsEnabled = false;
            itemEditRemove.IsEnabled = true;
            // Both branches above set Tag to a list, so Clear is enabled whenever an item is
            // loaded.
            itemEditNoteClear.IsEnabled = itemEditNoteText.Tag != null;
            itemEditNoteSelect.IsEnabled = true;
            itemEditNoteEdit.IsEnabled = true;
            itemEditNoteAdd.IsEnabled = true;
        }        
        /// <summary>
        /// Reports whether the folder reference is usable by reading its creation date and
        /// provider. Any exception raised while reading them is swallowed and reported as false.
        /// </summary>
        private bool DirectoryExists(StorageFolder folder)
        {
            try
            {
                if (folder != null
                    && folder.DateCreated != null
                    && folder.Provider != null)
                    return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }
        /// <summary>
        /// Builds the year label from the first four characters of the document's file name; a file
        /// named "2021.txt" gives "2021 data".
        /// </summary>
        private string GetYearText(StorageFile document)
        {
            if(document == null)
            {
                return "No document.";
            }
            return document.Name.Substring(0, 4) + " data";
        }
        /// <summary>
        /// Rebuilds the color picker list with one row per named color: a 12-by-12 swatch whose Tag
        /// holds the Color, followed by the color's name. Every row carries dataName as its Name
        /// and shares the AppBar_PlotColorSelector tap handler. The list is cleared first, so
        /// calling this again does not duplicate rows.
        /// </summary>
        private void MakeColorList(string dataName)
        {
            Dictionary<string, Color> namedColors = NamedColors();
            plotColorList.Items.Clear();
            foreach (string colorName in namedColors.Keys)
            {
                Color color = namedColors[colorName];
                StackPanel sp = new StackPanel();
                sp.Orientation = Orientation.Horizontal;
                Border b = new Border();
                b.Width = 12;
                b.Height = 12;
                b.BorderBrush = brushBlack;
                b.BorderThickness = new Thickness(1);
                b.Background = new SolidColorBrush(color);
                b.Margin = new Thickness(2);
                b.Tag = color;
                sp.Children.Add(b);
                TextBlock t = new TextBlock();
                t.Text = colorName;
                t.Margin = new Thickness(2);
                sp.Children.Add(t);
                ListViewItem lvi = new ListViewItem();
                lvi.Content = sp;
                lvi.Name = dataName;
                lvi.MinHeight = 24;
                lvi.Height = 24;
                lvi.Tapped += AppBar_PlotColorSelector;
                plotColorList.Items.Add(lvi);
            }
        }
        /// <summary>
        /// Brings the folder controls in line with documentFolder. With no folder, the folder
        /// buttons are disabled and any open document is closed before the file buttons are
        /// updated. Being async void, callers cannot await it, and an exception from FileClose is
        /// not passed back to them.
        /// </summary>
        private async void UpdateFolderButtons()
        {
            if (documentFolder == null)
            {
                myDocumentFolder.Text = "Documents folder is not defined.";
                folderRename.IsEnabled = false;
                folderDelete.IsEnabled = false;
                folderClose.IsEnabled = false;
                if (document != null)
                {
                    await FileClose();
                }
                UpdateFileButtons();
                return;
            }
            // The folder replaces its one fixed token in the future access list on every call, and
            // the token is saved so the folder can be reopened in a later session without the
            // picker.
            string token = "documentFolderToken";
            // AddOrReplace under a single token means only the most recent folder is kept in the
            // future access list.
            StorageApplicationPermissions.
                    FutureAccessList.AddOrReplace(token, documentFolder);
            settings.Values["documentFolderToken"] = token;
            myDocumentFolder.Text = "Documents: " + documentFolder.Path;
            folderRename.IsEnabled = true;
            folderDelete.IsEnabled = true;
            folderClose.IsEnabled = true;
            UpdateFileButtons();
        }
    }
}
