/*
 * Backs the main page of a health-history app: it validates the typed readings (diastolic,
 * systolic, glucose, weight, pulse, temperature in °C and SpO2), copies the document folder for a
 * backup, and keeps the plot slider in step with how many records are viewed. The add form and the
 * edit form each parse their text boxes into out values. A reading that is left empty, or not
 * selected, stays at -1. Fields are coloured white, yellow or tomato to show their state. A note
 * picked through SelectNote is shown as text, and its index is kept in the note box's Tag as a
 * List<int>, which the commit checks read back later. healthHistory must be loaded before
 * SelectNote or the edit checks run, because both read from it without testing for null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using Windows.Graphics.Imaging;
using Windows.Media.Capture;
using Windows.Media.MediaProperties;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI;
using Windows.UI.Core;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Media;
using Windows.UI.Popups;
using Windows.UI.Xaml.Media.Animation;
using Windows.System.Threading;
using Windows.System;
using Microsoft.AppCenter.Crashes;
using Microsoft.Graphics.Canvas.UI.Xaml;
using System.Runtime.InteropServices.ComTypes;

namespace MyHealthHistory
{
    public sealed partial class MainPage : Page
    {
        private readonly List<ClassHealthHistoryItem> healthItems;
        private readonly ClassHealthHistories healthHistories;
        private readonly SolidColorBrush brushLightGreen, brushLightGray, brushTomato, brushYellow, brushBlack, brushWhite, brushGray;
        private readonly DispatcherTimer timerItemAdd;
        /// <summary>
        /// Drawing colours for the plot parts. The constructor sets their defaults.
        /// </summary>
        private Color colorBackground, colorYears, colorSweetZone, colorRunningAverage, colorAverage, colorLabels, colorGrid, colorData;
        private bool initializeComponents;
        private bool IsLoading;
        /// <summary>
        /// Paired lower and upper values for each measure, set in the constructor; for example
        /// systolic starts at 100 and 140, and temperature is kept as float for 36.5 and 37.5.
        /// </summary>
        private int zminDiastolic, zmaxDiastolic, zminSystolic, zmaxSystolic, zminGlucose, zmaxGlucose;
        private int zminWeight, zmaxWeight, zminPulse, zmaxPulse, zminSpO2, zmaxSpO2;
        private float zminTempC, zmaxTempC;
        /// <summary>
        /// One flag per measure, and every one starts true in the constructor.
        /// </summary>
        private bool szxDiastolic, szxSystolic, szxGlucose, szxWeight, szxPulse, szxTempC, szxSpO2;
        private bool xbmDiastolic, xbmSystolic, xbmGlucose, xbmWeight, xbmPulse, xbmTempC, xbmSpO2;
        /// <summary>
        /// Sizes the rAvg buffer (64). runningAvgLength starts at 32, the largest length the combo
        /// box offers, so the chosen length stays within this buffer.
        /// </summary>
        private readonly int runLength;
        private int runningAvgLength;
        /// <summary>
        /// Number of records shown in the plot. -1 means all of them, which UpdatePlotSlider
        /// handles as its own case.
        /// </summary>
        private int recordsToView;
        private readonly double[] rAvg;
        private string folderID;
        private readonly List<string> TrackedMessages;
        /// <summary>
        /// Lock object only; it holds no data.
        /// </summary>
        private readonly object redrawBusy;
        private readonly ApplicationDataContainer settings;
        /// <summary>
        /// Static handle to the page. It is set in the constructor once InitializeComponent has
        /// run, so other code sees it only after the XAML exists.
        /// </summary>
        internal static MainPage mainPage;
        private StorageFolder documentFolder;
        private StorageFile document;
        private ClassHealthHistory healthHistory;
        private ClassHealthHistoryItem editItem;
        /// <summary>
        /// Total record count; UpdatePlotSlider uses it to work out the slider range.
        /// </summary>
        private int allRecords;
        private bool busyCommitCheck;
        private bool itemEditSliderBusy;
        private double headerH;
        private CanvasControl selectedCanvasControl;
        private int tmDiastolic, bmDiastolic, tmSystolic, bmSystolic, tmGlucose, bmGlucose;
        private int tmWeight, bmWeight, tmPulse, bmPulse, tmSpO2, bmSpO2;
        private float tmTempC, bmTempC;
        private bool canvasCreated, canvasDistributionCreated;
        private ClassCanvas canvasDiastolic, canvasSystolic, canvasGlucose, canvasWeight, canvasPulse, canvasTempC, canvasSpO2;
        private ClassCanvas canvasDistributionDiastolic, canvasDistributionSystolic, canvasDistributionGlucose,
            canvasDistributionWeight, canvasDistributionPulse, canvasDistributionTempC, canvasDistributionSpO2;

        /// <summary>
        /// Every field is given its default before InitializeComponent runs. Work that touches XAML
        /// controls stays inside the try, so a failure there is reported instead of escaping the
        /// constructor.
        /// </summary>
        public MainPage()
        {
            healthItems = new List<ClassHealthHistoryItem>();
            healthHistories = new ClassHealthHistories();
            brushLightGreen = new SolidColorBrush(Colors.LightGreen);
            brushLightGray = new SolidColorBrush(Colors.LightGray);
            brushTomato = new SolidColorBrush(Colors.Tomato);
            brushYellow = new SolidColorBrush(Colors.Yellow);
            brushBlack = new SolidColorBrush(Colors.Black);
            brushWhite = new SolidColorBrush(Colors.White);
            brushGray = new SolidColorBrush(Colors.Gray);
            timerItemAdd = new DispatcherTimer();
            colorBackground = Colors.LightGray;
            colorYears = Colors.White;
            colorSweetZone = Colors.LightGreen;
            colorRunningAverage = Colors.Red;
            colorAverage = Colors.Blue;
            colorLabels = Colors.Black;
            colorGrid = Colors.Silver;
            colorData = Colors.Black;
            // Both flags start true, to mark that the page is still being set up and loaded.
            initializeComponents = true;
            IsLoading = true;
            zminDiastolic = 50;
            zmaxDiastolic = 70;
            zminSystolic = 100;
            zmaxSystolic = 140;
            zminGlucose = 70;
            zmaxGlucose = 90;
            zminWeight = 220;
            zmaxWeight = 230;
            zminPulse = 50;
            zmaxPulse = 70;
            zminTempC = 36.5f;
            zmaxTempC = 37.5f;
            zminSpO2 = 96;
            zmaxSpO2 = 99;
            szxDiastolic = true;
            szxSystolic = true;
            szxGlucose = true;
            szxWeight = true;
            szxPulse = true;
            szxTempC = true;
            szxSpO2 = true;
            xbmDiastolic = true;
            xbmSystolic = true;
            xbmGlucose = true;
            xbmWeight = true;
            xbmPulse = true;
            xbmTempC = true;
            xbmSpO2 = true;
            runLength = 64;
            runningAvgLength = 32;
            // -1 selects "all records" in UpdatePlotSlider.
            recordsToView = -1;
            rAvg = new double[runLength];
            folderID = "";
            TrackedMessages = new List<string>();
            redrawBusy = new object();
            // Per-app local settings store, shared with the rest of the app through this field.
            settings = ApplicationData.Current.LocalSettings;

            try
            {
                // this is the top of the execution stack.
                // the AppCenter.Crashes call must be in this method to get the top of the stack
                // don't move it into another subroutine or an event function

                InitializeComponent();
                // These steps need the controls that InitializeComponent creates, so they must
                // come after it.
                bdVersionUpdate.Visibility = Visibility.Collapsed;
                mainPage = this;
                LoadHelpTopics();
                cbRecordsToView.Items.Clear();
                // The add timer is set to tick once a second, but it is only wired here and not
                // started.
                timerItemAdd.Interval = new TimeSpan(0, 0, 1);
                timerItemAdd.Tick += TimerItemAdd_Tick;
                cbRunningAvgLength.Items.Clear();
                // Offers running-average lengths 5 through 32 inclusive, 28 entries in all. The
                // top entry matches the default runningAvgLength, and each entry fits in rAvg.
                for (int length = 5; length < 33; length++)
                    cbRunningAvgLength.Items.Add(length);
            }
            catch (Exception ex)
            {
                // The error is sent to App Center and then swallowed, so the page can still appear
                // with some setup steps undone.
                Crashes.TrackError(ex);
            }
        }
        /// <summary>
        /// Reads every static property of Colors by reflection; a null target is used because the
        /// properties are static. Returns a map from the colour's name, such as "Tomato", to its
        /// Color value.
        /// </summary>
        private Dictionary<string, Color> NamedColors()
        {
            return typeof(Colors).GetRuntimeProperties().Select(c => new { Color = (Color)c.GetValue(null),Name = c.Name }).ToDictionary(x => x.Name, x => x.Color);
        }
        async private Task CopyFolderAsync(StorageFolder srcFolder, StorageFolder dstContainer, string desiredName = null)
        {
            // Both listings are taken before the destination folder is created. When the
            // destination sits inside the source, as with the backup, the new folder is then not
            // copied into itself, and an earlier backup listed at its path is skipped. Each
            // subfolder is copied under its own name.
            IReadOnlyList<StorageFolder> folders = await srcFolder.GetFoldersAsync();
            IReadOnlyList<StorageFile> files = await srcFolder.GetFilesAsync();
            // With no desiredName, the contents are copied straight into dstContainer and no new
            // subfolder is made.
            StorageFolder dstFolder = dstContainer;
            if (desiredName != null)
                dstFolder = await dstContainer.CreateFolderAsync(desiredName, CreationCollisionOption.ReplaceExisting);
            foreach (StorageFolder storageFolder in folders)
                if (storageFolder.Path != dstFolder.Path)
                    await CopyFolderAsync(storageFolder, dstFolder, storageFolder.Name);
            foreach (StorageFile storageFile in files)
                await storageFile.CopyAsync(dstFolder, storageFile.Name, NameCollisionOption.ReplaceExisting);
        }
        private async Task CreateVersion3BackupFolder()
        {
            // Stops before any copying starts if the document folder is not there.
            if (!DirectoryExists(documentFolder))
            {
                throw (new Exception("Could not find the document folder '" + documentFolder.Path + "'."));
            }
            try
            {
                // The backup folder is created inside the folder it copies. ReplaceExisting
                // deletes an earlier backup first, and each run copies the rest of the document
                // tree again.
                await CopyFolderAsync(documentFolder, documentFolder, "Version-3 Backup");
            }
            catch (Exception ex2)
            {
                // Any copy failure is raised again as a new exception. Its message holds the
                // source path, the backup path and the inner message, but not the original
                // exception object.
                throw (new Exception("Could not copy the document folder: " + ex2.Message +
                    "\r\nfrom: '" + documentFolder.Path + "'.to: '" + documentFolder.Path + "\\Version-3 Backup'"));
            }
        }
        private void UpdatePlotSlider()
        {
            // The slider ends at the first record of the viewed window. For example, 200 records
            // viewing 30 gives 170. When recordsToView is -1 ("all") or larger than allRecords,
            // the slider uses allRecords instead.
            int sliderMaximum = allRecords - recordsToView;
            if (sliderMaximum < 0 || recordsToView < 0)
                sliderMaximum = allRecords;
            plotSlider.Maximum = sliderMaximum;
            // Setting Value to Maximum moves the slider to its last position each time the range
            // is recomputed.
            plotSlider.Value = sliderMaximum;
        }
        /// <summary>
        /// edit picks which form is used: the edit controls when true, the add controls when false.
        /// The user may first choose to append to the note already in the box. The chosen note is
        /// then written as "#index: text", its index is recorded in the box's Tag, and the form's
        /// commit button is enabled.
        /// </summary>
        async private Task SelectNote(bool edit)
        {
            bool append = false;
            if (edit)
            {
                // The append question is asked only when the box already holds text. With an empty
                // box the note always replaces it.
                if (!string.IsNullOrWhiteSpace(itemEditNoteText.Text) && await Append("Append to or replace the current note"))
                    append = true;
            }
            else if (!string.IsNullOrWhiteSpace(itemAddNoteText.Text) && await Append("Append to or replace the current note"))
            {
                append = true;
            }
            // Opens the note picker for the current year. An index of -1 or lower means nothing
            // was picked, and the method returns with nothing changed.
            int index = await healthHistory.Notes.SelectNote(healthHistory.Year, false, false);
            if (index <= -1)
                return;
            string note = healthHistory.Notes.GetNote(index);
            // A blank note changes nothing. The earlier answer to the append question is dropped.
            if (string.IsNullOrWhiteSpace(note))
                return;
            if (append)
            {
                if (edit)
                {
                    List<int> editIndexes = itemEditNoteText.Tag as List<int>;
                    if (editIndexes != null)
                    {
                        // The index is added to Tag only once, but the text line is appended again
                        // each time. For example, Tag [3] plus note 5 gives Tag [3,5] and a second
                        // "#5: …" line.
                        if (!editIndexes.Contains(index))
                            editIndexes.Add(index);
                    }
                    else
                        itemEditNoteText.Tag = new List<int>() { index };
                    itemEditNoteText.Text += string.Format("#{0}: {1}\r\n", index, note);
                }
                else
                {
                    List<int> addIndexes = itemAddNoteText.Tag as List<int>;
                    if (addIndexes != null)
                    {
                        if (!addIndexes.Contains(index))
                            addIndexes.Add(index);
                    }
                    else
                        itemAddNoteText.Tag = new List<int>() { index };
                    itemAddNoteText.Text += string.Format("#{0}: {1}\r\n", index, note);
                }
            }
            else if (edit)
            {
                // Replacing resets Tag to this single index, so indexes picked earlier are
                // forgotten along with their text.
                itemEditNoteText.Tag = new List<int>() { index };
                itemEditNoteText.Text = string.Format("#{0}: {1}\r\n", index, note);
            }
            else
            {
                itemAddNoteText.Tag = new List<int>() { index };
                itemAddNoteText.Text = string.Format("#{0}: {1}\r\n", index, note);
            }
            if (edit)
            {
                // Uses the record at the edit slider's position. IsModified lets CanCommitEdit
                // accept the edit even when no reading differs from the stored one.
                ClassHealthHistoryItem HHI = healthHistory.Get((int)itemEditSlider.Value);
                if (HHI != null)
                {
                    itemEditCommit.Background = brushLightGreen;
                    itemEditNoteClear.IsEnabled = true;
                    itemEditCommit.IsEnabled = true;
                    HHI.IsModified = true;
                }
            }
            else
            {
                // The add path enables the commit button directly. Validation happens later in
                // CanCommitAdd.
                itemAddCommit.Background = brushLightGreen;
                itemAddCommit.IsEnabled = true;
            }
        }
        /// <summary>
        /// Checks only the measures whose checkbox is ticked. A measure that is unticked or empty
        /// stays -1. A bad or out-of-range value turns its box tomato and rejects the edit at once,
        /// so fields after it are not checked. Success also needs the record at the slider to
        /// differ from the form, or to be marked modified, and at least one reading or note to be
        /// present.
        /// </summary>
        private bool CanCommitEdit(out DateTimeOffset dateTime, out int systolic, out int diastolic, out int pulse, out int weight, out int glucose, out float tempC, out int spO2,
            out List<int> noteIndexes)
        {
            // Every rejection disables the buttons but keeps Remove enabled, so a record that
            // cannot be edited can still be deleted.
            bool RejectEdit()
            {
                DisableButtons();
                itemEditRemove.IsEnabled = true;
                return false;
            }

            // Backgrounds are cleared first, so only the field that fails in this call is left
            // tomato.
            itemEditDatePicker.Background = brushWhite;
            itemEditTimePicker.Background = brushWhite;
            itemEditDiastolic.Background = brushWhite;
            itemEditSystolic.Background = brushWhite;
            itemEditGlucose.Background = brushWhite;
            itemEditWeight.Background = brushWhite;
            itemEditPulse.Background = brushWhite;
            itemEditTempC.Background = brushWhite;
            itemEditSpO2.Background = brushWhite;
            // This is a placeholder. It is replaced by the picker values whenever the record at
            // the slider exists.
            dateTime = DateTime.Now;
            diastolic = -1;
            systolic = -1;
            glucose = -1;
            weight = -1;
            pulse = -1;
            tempC = -1f;
            spO2 = -1;
            bool hasSpO2 = false;
            bool hasTempC = false;
            bool hasPulse = false;
            bool hasWeight = false;
            bool hasGlucose = false;
            bool hasSystolic = false;
            bool hasDiastolic = false;
            noteIndexes = new List<int>();
            if (xbDiastolic.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditDiastolic.Text))
                {
                    diastolic = -1;
                }
                else
                {
                    try
                    {
                        // Convert.ToInt32 follows the current culture and throws on text such as
                        // "7a" or "72.5", or on overflow. The catch below treats all of these as
                        // invalid.
                        diastolic = Convert.ToInt32(itemEditDiastolic.Text);
                        // Accepted diastolic range is 10 to 140 inclusive.
                        if (diastolic < 10 || 140 < diastolic)
                        {
                            itemEditDiastolic.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasDiastolic = true;
                    }
                    catch (Exception)
                    {
                        itemEditDiastolic.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            if (xbSystolic.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditSystolic.Text))
                {
                    systolic = -1;
                }
                else
                {
                    try
                    {
                        systolic = Convert.ToInt32(itemEditSystolic.Text);
                        if (systolic < 10 || 250 < systolic)
                        {
                            itemEditSystolic.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasSystolic = true;
                    }
                    catch (Exception)
                    {
                        itemEditSystolic.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            // Diastolic must be below systolic here, so 80 and 80 is rejected. The add form
            // rejects only diastolic greater than systolic.
            if (hasSystolic & hasDiastolic)
            {
                if (diastolic >= systolic)
                {
                    itemEditDiastolic.Background = brushTomato;
                    itemEditSystolic.Background = brushTomato;
                    return RejectEdit();
                }
            }
            if (xbGlucose.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditGlucose.Text))
                {
                    glucose = -1;
                }
                else
                {
                    try
                    {
                        glucose = Convert.ToInt32(itemEditGlucose.Text);
                        if (glucose < 10 || 600 < glucose)
                        {
                            itemEditGlucose.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasGlucose = true;
                    }
                    catch (Exception)
                    {
                        itemEditGlucose.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            if (xbWeight.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditWeight.Text))
                {
                    weight = -1;
                }
                else
                {
                    try
                    {
                        weight = Convert.ToInt32(itemEditWeight.Text);
                        if (weight < 10 || 400 < weight)
                        {
                            itemEditWeight.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasWeight = true;
                    }
                    catch (Exception)
                    {
                        itemEditWeight.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            if (xbPulse.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditPulse.Text))
                {
                    pulse = -1;
                }
                else
                {
                    try
                    {
                        pulse = Convert.ToInt32(itemEditPulse.Text);
                        if (pulse < 30 || pulse > 200)
                        {
                            itemEditPulse.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasPulse = true;
                    }
                    catch (Exception)
                    {
                        itemEditPulse.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            if (xbTempC.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditTempC.Text))
                {
                    tempC = -1f;
                }
                else
                {
                    try
                    {
                        // Parsed with the current culture's decimal separator and then narrowed to
                        // float. Accepted range is 30.0 to 40.0 inclusive.
                        tempC = (float)Convert.ToDouble(itemEditTempC.Text);
                        if (tempC < 30.0 || tempC > 40.0)
                        {
                            itemEditTempC.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasTempC = true;
                    }
                    catch (Exception)
                    {
                        itemEditTempC.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            if (xbSpO2.IsChecked.Value)
            {
                if (string.IsNullOrEmpty(itemEditSpO2.Text))
                {
                    spO2 = -1;
                }
                else
                {
                    try
                    {
                        spO2 = Convert.ToInt32(itemEditSpO2.Text);
                        if (spO2 < 70 || spO2 > 100)
                        {
                            itemEditSpO2.Background = brushTomato;
                            return RejectEdit();
                        }
                        else
                            hasSpO2 = true;
                    }
                    catch (Exception)
                    {
                        itemEditSpO2.Background = brushTomato;
                        return RejectEdit();
                    }
                }
            }
            // The Tag list is used as it is, not copied, so a later SelectNote that adds to the
            // same list also changes what this call returned.
            if (itemEditNoteText.Tag is List<int> noteList)
                noteIndexes = noteList;
            // The slider value is truncated to an int and used as the record index.
            int index = (int)itemEditSlider.Value;
            ClassHealthHistoryItem HHI = healthHistory.Get(index);
            if (HHI != null)
            {
                bool changed = false;
                try
                {
                    DateTimeOffset date = itemEditDatePicker.Date;
                    TimeSpan time = itemEditTimePicker.Time;
                    // Seconds are set to zero and the offset comes from the date picker. A stored
                    // time that has seconds therefore always counts as changed.
                    DateTimeOffset dateTimeOffset = new DateTimeOffset(date.Year, date.Month, date.Day, time.Hours, time.Minutes, 0, date.Offset);
                    if (HHI.DateTime != dateTimeOffset)
                    {
                        changed = true;
                        dateTime = dateTimeOffset;
                    }
                    else
                        dateTime = dateTimeOffset;
                }
                catch (Exception)
                {
                    itemEditDatePicker.Background = brushTomato;
                    itemEditTimePicker.Background = brushTomato;
                    return RejectEdit();
                }
                // Each parsed value, -1 included, is compared with the stored one. Clearing a
                // field, or unticking its box, counts as a change whenever the stored value is not
                // -1.
                if (diastolic != HHI.Diastolic)
                    changed = true;
                if (systolic != HHI.Systolic)
                    changed = true;
                if (glucose != HHI.Glucose)
                    changed = true;
                if (weight != HHI.Weight)
                    changed = true;
                if (pulse != HHI.Pulse)
                    changed = true;
                // Floats are compared exactly, so 36.6 typed again matches only if it parses to
                // the same float.
                if (tempC != HHI.TempC)
                    changed = true;
                if (spO2 != HHI.SpO2)
                    changed = true;
                // Note lists are compared by count and then by membership, so [2,5] and [5,2]
                // count as equal.
                if (noteIndexes.Count != HHI.NoteIndexes.Count)
                {
                    changed = true;
                }
                else
                {
                    foreach (int noteIndex in noteIndexes)
                    {
                        if (!HHI.NoteIndexes.Contains(noteIndex))
                        {
                            changed = true;
                            break;
                        }
                    }
                }
                if (changed || HHI.IsModified)
                {
                    DisableButtons();
                    itemEditRemove.IsEnabled = true;
                    // Buttons are disabled here on success too; CommitEdit then turns the commit
                    // button back on. A change that leaves no readings and no notes still returns
                    // false.
                    return (hasSystolic || hasDiastolic || hasGlucose || hasWeight || hasPulse || hasTempC || hasSpO2) | noteIndexes.Count > 0;
                }
            }
            // Reached when no record sits at the slider position, or when nothing differs and the
            // record is not marked modified.
            return RejectEdit();
        }
        /// <summary>
        /// The out values are filled whatever the outcome, so callers must check the returned bool
        /// before using them. Both branches set the caption back to "Commit".
        /// </summary>
        private bool CommitEdit(out DateTimeOffset dateTime, out int systolic, out int diastolic, out int pulse, out int weight, out int glucose, out float tempC, out int spO2, out List<int> noteIndexes)
        {
            // The outcome is shown on the Edit button, whose fields the check runs on.
            if (CanCommitEdit(out dateTime, out systolic, out diastolic, out pulse, out weight, out glucose, out tempC, out spO2, out noteIndexes))
            {
                itemEditCommit.Background = brushLightGreen;
                itemEditCommit.Content = "Commit";
                itemEditCommit.IsEnabled = true;
                return true;
            }
            itemEditCommit.Background = brushLightGray;
            itemEditCommit.Content = "Commit";
            itemEditCommit.IsEnabled = false;
            return false;
        }
        /// <summary>
        /// Every field is considered, with no checkboxes. An empty field turns yellow but is
        /// allowed. An invalid field turns tomato and returns false at once, leaving the fields
        /// after it white. Order: systolic, diastolic, their pair check, pulse, weight, glucose,
        /// temperature, SpO2.
        /// </summary>
        private bool CanCommitAdd(out int systolic, out int diastolic, out int pulse, out int weight, out int glucose, out float tempC, out int spO2, out List<int> noteIndexes)
        {
            itemAddDiastolic.Background = brushWhite;
            itemAddSystolic.Background = brushWhite;
            itemAddGlucose.Background = brushWhite;
            itemAddWeight.Background = brushWhite;
            itemAddPulse.Background = brushWhite;
            itemAddTempC.Background = brushWhite;
            itemAddSpO2.Background = brushWhite;
            noteIndexes = new List<int>();
            diastolic = -1;
            systolic = -1;
            glucose = -1;
            weight = -1;
            pulse = -1;
            tempC = -1f;
            spO2 = -1;
            bool hasSpO2 = false;
            bool hasTempC = false;
            bool hasPulse = false;
            bool hasWeight = false;
            bool hasGlucose = false;
            bool hasSystolic = false;
            bool hasDiastolic = false;
            if (string.IsNullOrEmpty(itemAddSystolic.Text))
            {
                itemAddSystolic.Background = brushYellow;
            }
            else
            {
                try
                {
                    systolic = Convert.ToInt32(itemAddSystolic.Text);
                    if (systolic < 10 || 250 < systolic)
                    {
                        itemAddSystolic.Background = brushTomato;
                        return false;
                    }
                    else
                        hasSystolic = true;
                }
                catch (Exception)
                {
                    itemAddSystolic.Background = brushTomato;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(itemAddDiastolic.Text))
            {
                itemAddDiastolic.Background = brushYellow;
            }
            else
            {
                try
                {
                    diastolic = Convert.ToInt32(itemAddDiastolic.Text);
                    if (diastolic < 10 || 140 < diastolic)
                    {
                        itemAddDiastolic.Background = brushTomato;
                        return false;
                    }
                    else
                        hasDiastolic = true;
                }
                catch (Exception)
                {
                    itemAddDiastolic.Background = brushTomato;
                    return false;
                }
            }
            if (hasSystolic & hasDiastolic)
            {
                // Only diastolic above systolic is rejected. For example 130 over 120 fails, while
                // 80 over 80 passes here but fails on the edit form.
                if (diastolic > systolic)
                {
                    itemAddDiastolic.Background = brushTomato;
                    itemAddSystolic.Background = brushTomato;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(itemAddPulse.Text))
            {
                itemAddPulse.Background = brushYellow;
            }
            else
            {
                try
                {
                    pulse = Convert.ToInt32(itemAddPulse.Text);
                    if (pulse < 30 || pulse > 200)
                    {
                        itemAddPulse.Background = brushTomato;
                        return false;
                    }
                    else
                        hasPulse = true;
                }
                catch (Exception)
                {
                    itemAddPulse.Background = brushTomato;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(itemAddWeight.Text))
            {
                itemAddWeight.Background = brushYellow;
            }
            else
            {
                try
                {
                    weight = Convert.ToInt32(itemAddWeight.Text);
                    if (weight < 10 || 400 < weight)
                    {
                        itemAddWeight.Background = brushTomato;
                        return false;
                    }
                    else
                        hasWeight = true;
                }
                catch (Exception)
                {
                    itemAddWeight.Background = brushTomato;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(itemAddGlucose.Text))
            {
                itemAddGlucose.Background = brushYellow;
            }
            else
            {
                try
                {
                    glucose = Convert.ToInt32(itemAddGlucose.Text);
                    if (glucose < 10 || 600 < glucose)
                    {
                        itemAddGlucose.Background = brushTomato;
                        return false;
                    }
                    else
                        hasGlucose = true;
                }
                catch (Exception)
                {
                    itemAddGlucose.Background = brushTomato;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(itemAddTempC.Text))
            {
                itemAddTempC.Background = brushYellow;
            }
            else
            {
                try
                {
                    tempC = (float)Convert.ToDouble(itemAddTempC.Text);
                    if (tempC < 30.0 || 40.0 < tempC)
                    {
                        itemAddTempC.Background = brushTomato;
                        return false;
                    }
                    else
                        hasTempC = true;
                }
                catch (Exception)
                {
                    itemAddTempC.Background = brushTomato;
                    return false;
                }
            }
            if (string.IsNullOrEmpty(itemAddSpO2.Text))
            {
                itemAddSpO2.Background = brushYellow;
            }
            else
            {
                try
                {
                    // Accepted SpO2 range is 70 to 100 inclusive.
                    spO2 = Convert.ToInt32(itemAddSpO2.Text);
                    if (spO2 < 70 || 100 < spO2)
                    {
                        itemAddSpO2.Background = brushTomato;
                        return false;
                    }
                    else
                        hasSpO2 = true;
                }
                catch (Exception)
                {
                    itemAddSpO2.Background = brushTomato;
                    return false;
                }
            }
            // Unlike the edit check, the Tag indexes are copied into a new list, so later changes
            // to Tag do not reach the caller's list.
            if (itemAddNoteText.Tag is List<int> noteList)
            {
                foreach (int noteIndex in noteList)
                    noteIndexes.Add(noteIndex);
            }
            // True when at least one reading or note is present. If every box is empty and no note
            // was picked, all seven fields end up yellow and the result is false.
            return hasSystolic | hasDiastolic || hasGlucose || hasWeight || hasPulse || hasTempC || hasSpO2 || noteIndexes.Count > 0;
        }
    }
}
