/*
 * Draws charts on a Win2D CanvasControl: a distribution histogram, a time series with running
 * average and average line, a sweet-zone band, value grid, year markers and a repeated title. Data
 * coordinates become pixels through a 23-pixel left margin and scales sx and sy, with y flipped so
 * larger values sit higher. SetDataSize must come before SizeChanged, because the scales are only
 * recomputed there. DrawData and DrawRunningAvg share one pen position, so each series opens with
 * a start call and runs to its end before another begins.
 */
using System;
using Microsoft.Graphics.Canvas;
using Microsoft.Graphics.Canvas.Brushes;
using Microsoft.Graphics.Canvas.Text;
using Microsoft.Graphics.Canvas.UI.Xaml;
using Windows.Foundation;
using Windows.UI;

namespace MyHealthHistory {
  public sealed class ClassCanvas : IDisposable {
    /// <summary>
    /// Static, so the dot setting and DotSize apply to every chart instance at once.
    /// </summary>
    public static bool DrawDots { get; set; } = false; 
    private readonly CanvasTextFormat formatDistribution = new CanvasTextFormat { FontSize = 12 };
    private readonly CanvasTextFormat formatGrid = new CanvasTextFormat {
      FontSize = 12,
      FontWeight = Windows.UI.Text.FontWeights.Normal
    };
    private readonly CanvasTextFormat formatTitle = new CanvasTextFormat {
      FontSize = 12,
      FontWeight = Windows.UI.Text.FontWeights.Bold
    };
    private readonly CanvasTextFormat formatYear = new CanvasTextFormat { FontSize = 10 };
    private readonly CanvasControl canvasControl;
    public static int DotSize { get; set; } = 4;
    private readonly double margin = 23;
    private readonly string title = "";
    private readonly CanvasSolidColorBrush brushSweetZone; 
    private Color colorRunningAverageLine = Colors.Red;
    private Color colorBackground = Colors.LightGray;
    private Color colorEditItemLine = Colors.Yellow;
    private Color colorYears = Colors.White;
    private Color colorAverageLine = Colors.Blue;
    private Color colorTitleLabels = Colors.Black;
    private Color colorGridLines = Colors.Silver;
    private Color colorDataLines = Colors.Black;

    public ClassCanvas(CanvasControl canvasControl, string title) {
      this.title = title;
      this.canvasControl = canvasControl;
      // The brush is created once against the control and recoloured later by SetColors rather
      // than replaced.
      brushSweetZone = new CanvasSolidColorBrush(canvasControl, Colors.LightGreen);
    }

    /// <summary>
    /// Replaces every chart colour except the edit-item line, which stays yellow.
    /// </summary>
    public void SetColors(Color grid, Color data, Color average, Color runningAvg,
        Color labels, Color sweetZone, Color background, Color years) {
      colorRunningAverageLine = runningAvg;
      colorBackground = background;
      colorYears = years;
      colorAverageLine = average;
      colorTitleLabels = labels;
      colorDataLines = data;
      colorGridLines = grid;
      brushSweetZone.Color = sweetZone;
    }

    private double canvasW, canvasH;
    public void SizeChanged(double canvasW, double canvasH) {
      canvasControl.Height = this.canvasH = canvasH;
      canvasControl.Width = this.canvasW = canvasW;
      // With a zero data size both scales become 0, so every point lands on the left margin at the
      // bottom. Example: a canvas 823 wide and data 400 wide give sx = (823 - 23) / 400 = 2.
      if (dataW > 0 && dataH > 0) {
        sx = (canvasW - margin) / dataW;
        sy = (canvasH) / dataH;
      } else {
        sx = sy = 0;
      }
    }

    private double dataH, dataW, sx = 1, sy = 1;
    public void SetDataSize(double dataW, double dataH) {
      this.dataH = dataH;
      this.dataW = dataW;
    }

    public void Clear(CanvasDrawingSession cds) => cds.Clear(colorBackground);

    /// <summary>
    /// Pen position shared by DrawData and DrawRunningAvg: the start of the next segment.
    /// </summary>
    private float x0, y0, x1, y1;
    public void DrawDistribution(CanvasDrawingSession cds, int[] bins, float minV,
      float maxV, float minW, float maxW, float maxH, float szMin,
      float szMax, float avg, bool drawAverage, bool tempC = false, float a1c = -1) {
      DrawTitle(cds);
      if (bins.Length == 0) return;
      // Bars start 50 pixels in, leaving room for the statistics text, and deltaY reserves 30
      // extra hits of headroom above the tallest bar.
      float marginV = 50;
      var deltaX = (canvasW - marginV) / bins.Length;
      var deltaY = canvasH / (maxH + 30);
      // In Celsius mode each bin is a tenth of a unit: 100 bins over 500 pixels still give 5
      // pixels a bin, but the sweet zone and average are placed at 50 pixels per unit.
      if (tempC) deltaX *= 10;
      var bottomH = (float)canvasH - 15;
      var sz0 = (float)(deltaX * (szMin - minW));
      var sz1 = (float)(deltaX * (szMax - minW));
      cds.FillRectangle(sz0 + marginV, 15, sz1 - sz0, (float)(canvasH - 30), brushSweetZone);
      cds.DrawText($"Max-hits: {maxH}", 1, 15, colorTitleLabels, formatDistribution);
      cds.DrawText($"Min-value: {minV}", 1, 30, colorTitleLabels, formatDistribution);
      cds.DrawText($"Avg-value: {avg:F1}", 1, 45, colorTitleLabels, formatDistribution);
      cds.DrawText($"Max-value: {maxV}", 1, 60, colorTitleLabels, formatDistribution);
      // The estimate is printed only between 4 and 14 exclusive; other positive values show NA,
      // and zero or below, including the default -1, prints nothing.
      if (a1c is > 4 and < 14) {
        cds.DrawText($"Estimated A1C {a1c:F1}", 1, 75, colorTitleLabels, formatDistribution);
      } else if (a1c > 0) {
        cds.DrawText($"Estimated A1C NA", 1, 75, colorTitleLabels, formatDistribution);
      }

      for (int i = 0; i < bins.Length; i++) {
        var size = bins[i];
        var y = (float)(canvasH - deltaY * size) - 15;
        var x = (float)(deltaX * i / (tempC ? 10 : 1)) + marginV;
        cds.DrawLine(x, bottomH, x, y, colorDataLines, 1);
      }
      if (drawAverage) {
        var avgX = (float)(deltaX * (avg - minW)) + marginV;
        cds.DrawLine(avgX, 15, avgX, bottomH, colorAverageLine, 3);
      }
    }

    public void DrawSweetZone(CanvasDrawingSession cds, float miny, float maxy) {
      // Both edges are clamped to the canvas and the height taken as an absolute difference, so
      // miny and maxy may come in either order.
      var sz0 = canvasH - sy * miny;
      var sz1 = canvasH - sy * maxy;
      if (sz0 < 0) sz0 = 0; else if (sz0 > canvasH) sz0 = canvasH;
      if (sz1 < 0) sz1 = 0; else if (sz1 > canvasH) sz1 = canvasH;
      var deltaY = sz0 - sz1;
      if (deltaY < 0) deltaY = -deltaY;
      cds.FillRectangle(new Rect(margin, sz1, canvasW - margin, deltaY), brushSweetZone);
    }

    public void DrawGrid(CanvasDrawingSession cds, float miny, float maxy) {
      if (miny < maxy) {
        var x0 = (float)margin;
        var x1 = (float)canvasW;
        var gap = 1f; var dv = 5; var nh = 0;
        // Tries steps of 5 to 30 and stops at the first one whose rows are more than 11 pixels
        // apart. Example: a range of 200 on a 400-pixel canvas with a step of 5 gives 40 rows, 10
        // pixels apart, so a step of 10 is used instead. The rows are one step dv apart in value.
        for (; dv < 35; dv += 5) { // find out the best number of ints.
          nh = (int)((maxy - miny) / dv);
          gap = (float)(canvasH * dv / (maxy - miny));
          if (gap > 11) break;
        }
        // Too few rows fall back to finer steps: a range of 20 on a 400-pixel canvas first gets a
        // step of 5 with 4 rows, then a step of 2 giving 10 rows 40 pixels apart.
        if (nh == 1) {
          nh = (int)(maxy - miny); gap = (float)(canvasH / (maxy - miny)); dv = 1;
        } else if (nh < 5) {
          nh = (int)((maxy - miny) / 2); gap = (float)(canvasH * 2 / (maxy - miny)); dv = 2;
        }
        // Rows go upward from the bottom, each labelled one step higher, so the first reads miny
        // plus dv; only the local copy of miny changes.
        for (float y = gap; y < canvasH; y += gap) {
          miny += dv;
          var yText = miny.ToString();
          var newY = (float)(canvasH - y);
          cds.DrawLine(x0, newY, x1, newY, colorGridLines, 1);
          cds.DrawText(yText, 1, newY - 9, colorTitleLabels, formatGrid);
        }
      }
    }

    public void DrawData(CanvasDrawingSession cds, bool start, double x, double y) {
      x = margin + sx * x;
      y = canvasH - sy * y;
      // Values beyond the range are clamped to the top or bottom edge.
      if (y < 0) y = 0; else if (y > canvasH) y = (float)canvasH;
      if (start) {
        x0 = (float)x;
        y0 = (float)y;
        cds.DrawCircle(x0, y0, 1, Colors.Black);
      } else {
        x1 = (float)x;
        y1 = (float)y;
        // Points on exactly the same x merge into one pen point, the one lowest on screen, and
        // nothing is drawn for them.
        if (x0 == x1) {
          if (y1 > y0) y0 = y1;
          return;
        }
        // When both ends fall in the same whole pixel, x1 is moved one pixel right so the segment
        // has width.
        if ((int)x0 == (int)x1) x1++;
        cds.DrawLine(x0, y0, x1, y1, colorDataLines);
        if (DrawDots) cds.DrawCircle(x1, y1, DotSize, Colors.Black);
        x0 = x1;
        y0 = y1;
      }
    }

    public void DrawRunningAvg(CanvasDrawingSession cds, bool start, double x, double y) {
      x = margin + sx * x;
      y = canvasH - sy * y;
      if (y < 0) y = 0; else if (y > canvasH) y = (float)canvasH;
      if (start) {
        x0 = (float)x;
        y0 = (float)y;
      } else {
        x1 = (float)x;
        y1 = (float)y;
        if (y1 < 0) y1 = 0; else if (y1 > canvasH) y1 = (float)canvasH;
        if (x0 == x1) {
          if (y1 > y0) y0 = y1;
          return;
        }
        // Segments are two pixels wide and always one pixel longer to the right, so neighbouring
        // pieces overlap.
        cds.DrawLine(x0, y0, x1 + 1, y1, colorRunningAverageLine, 2);
        x0 = x1;
        y0 = y1;
      }
    }

    public void DrawAverage(CanvasDrawingSession cds, double avg) {
      avg = canvasH - sy * avg;
      cds.DrawLine((float)margin, (float)avg, (float)canvasW, (float)avg, colorAverageLine, 1);
    }

    public void DrawTitle(CanvasDrawingSession cds) {
      // The title repeats every third of the width from x = 30 along top and bottom: a 900-pixel
      // canvas gets copies at 30, 330 and 630.
      int titleInc = (int)(canvasW / 3), titleStart = 30;
      for (int posX = titleStart; posX < canvasW - 2 * titleStart; posX += titleInc) {
        cds.DrawText(title, posX, 0, colorTitleLabels, formatTitle);
        cds.DrawText(title, posX, (int)(canvasH - 15), colorTitleLabels, formatTitle);
      }
    }

    public void DrawYear(CanvasDrawingSession cds, float x, int year) {
      var x0 = (float)(margin + sx * x);
      cds.DrawLine(x0, 0, x0, (float)canvasH, colorYears);
      cds.DrawText($"{year}", x0, 20, colorTitleLabels, formatYear);
      cds.DrawText($"{year}", x0, (int)(canvasH - 25), colorTitleLabels, formatYear);
    }

    public void DrawEditItemLine(CanvasDrawingSession cds, float x) {
      var x0 = (float)(margin + sx * x);
      cds.DrawLine(x0, 0, x0, (float)canvasH, colorEditItemLine);
    }

    private bool disposed = false;
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
    /// <summary>
    /// Safe to call again: the brush and the text formats are released only once.
    /// </summary>
    protected void Dispose(bool disposing) {
      // Only resources created here are released; the CanvasControl stays with the caller.
      if (disposed) return;
      brushSweetZone?.Dispose();
      formatDistribution.Dispose();
      formatGrid.Dispose();
      formatTitle.Dispose();
      formatYear.Dispose();
      disposed = true;
    }
  }
}
