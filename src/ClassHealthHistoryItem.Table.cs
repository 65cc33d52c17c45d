/*
 * Renders one health-history entry as a row of TextBlocks in a caller-supplied Grid, using the
 * fields held in the other part of ClassHealthHistoryItem. The timestamp is always placed in
 * column 0, each measurement goes in a fixed column from 1 to 7 only when it is above -1, and the
 * note indexes go in column 8 as a comma-separated list. No cell is created for a missing value,
 * so the grid needs at least nine columns and the caller picks the row.
 */
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;

namespace MyHealthHistory
{
    public sealed partial class ClassHealthHistoryItem
    {
        /// <summary>
        /// Only adds cells and never removes existing ones, so redrawing the same row without first
        /// clearing table.Children stacks duplicate TextBlocks.
        /// </summary>
        public void UpdateTable(Grid table, int row)
        {
            // A 2-pixel left margin keeps the text off the previous column's edge; Thickness is a
            // struct, so each cell gets its own copy.
            var margin = new Windows.UI.Xaml.Thickness(2, 0, 0, 0);

            var editDate = new TextBlock();
            // In a custom format, '/' is replaced by the current culture's date separator and HH
            // gives 24-hour time.
            editDate.Text = dateTime.ToString("yyyy/MM/dd HH:mm:ss");
            editDate.Margin = margin;

            Grid.SetRow(editDate, row);
            Grid.SetColumn(editDate, 0);
            table.Children.Add(editDate);

            // -1 is the "not recorded" default, so -1 or any lower value leaves column 1 empty,
            // while 0 is still shown.
            if (systolic > -1)
            {
                var editSystolic = new TextBlock();
                editSystolic.Text = systolic.ToString();
                editSystolic.Margin = margin;

                Grid.SetRow(editSystolic, row);
                Grid.SetColumn(editSystolic, 1);
                table.Children.Add(editSystolic);
            }

            if (diastolic > -1)
            {
                var editDiastolic = new TextBlock();
                editDiastolic.Text = diastolic.ToString();
                editDiastolic.Margin = margin;

                Grid.SetRow(editDiastolic, row);
                Grid.SetColumn(editDiastolic, 2);
                table.Children.Add(editDiastolic);
            }

            if (pulse > -1)
            {
                var editPulse = new TextBlock();
                editPulse.Text = pulse.ToString();
                editPulse.Margin = margin;

                Grid.SetRow(editPulse, row);
                Grid.SetColumn(editPulse, 3);
                table.Children.Add(editPulse);
            }

            if (weight > -1)
            {
                var editWeight = new TextBlock();
                editWeight.Text = weight.ToString();
                editWeight.Margin = margin;

                Grid.SetRow(editWeight, row);
                Grid.SetColumn(editWeight, 4);
                table.Children.Add(editWeight);
            }

            if (glucose > -1)
            {
                var editGlucose = new TextBlock();
                editGlucose.Text = glucose.ToString();
                editGlucose.Margin = margin;

                Grid.SetRow(editGlucose, row);
                Grid.SetColumn(editGlucose, 5);
                table.Children.Add(editGlucose);
            }

            // tempC is a float, so a value such as -0.5 passes this test and is displayed.
            if (tempC > -1)
            {
                var editTempC = new TextBlock();
                editTempC.Text = tempC.ToString();
                editTempC.Margin = margin;

                Grid.SetRow(editTempC, row);
                Grid.SetColumn(editTempC, 6);
                table.Children.Add(editTempC);
            }

            if (spO2 > -1)
            {
                var editSpO2 = new TextBlock();
                editSpO2.Text = spO2.ToString();
                editSpO2.Margin = margin;

                Grid.SetRow(editSpO2, row);
                Grid.SetColumn(editSpO2, 7);
                table.Children.Add(editSpO2);
            }

            // noteIndexes must be non-null because Count is read directly; an empty list leaves
            // column 8 empty.
            if (noteIndexes.Count > 0)
            {
                string value = "";
                // Every index except the last gets ", " appended, and the last is added alone, so
                // [3, 7, 9] becomes "3, 7, 9" and [4] becomes "4".
                for (int i = 0; i < noteIndexes.Count - 1; i++)
                {
                    value += string.Format("{0}, ", noteIndexes[i]);
                }
                value += string.Format("{0}", noteIndexes[noteIndexes.Count - 1]);

                var editNote = new TextBlock();
                editNote.Text = value;
                editNote.Margin = margin;

                Grid.SetRow(editNote, row);
                Grid.SetColumn(editNote, 8);
                table.Children.Add(editNote);
            }
        }
    }
}
