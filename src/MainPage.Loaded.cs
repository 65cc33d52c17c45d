  /*
   * Restores the main page's saved state when the page loads, reading each value from
   * settings.Values and, for most keys, writing the current field or control value back when the
   * key is missing so the next start finds it. It reopens the document folder from its
   * FutureAccessList token and, when the folder cannot be reached or holds no .hhd file, opens
   * popupDocumentFile and polls until the popup is closed. It then loads the document and title if
   * the folder exists, restores plot margins, sweet-zone ranges, display flags and colors, fills
   * the release notes from an embedded resource, starts the timer and draws the first plot. Most
   * failures end the whole sequence in the final catch, while each color restore reports its own
   * error and carries on.
   */
  using System;
  using System.IO;
  using System.Reflection;
  using System.Linq;
  using System.Threading.Tasks;
  using System.Runtime;
  using System.Runtime.InteropServices.WindowsRuntime;
  using Windows.Foundation;
  using Windows.Foundation.Collections;
  using Windows.UI;
  using Windows.UI.Popups;
  using Windows.UI.Xaml;
  using Windows.UI.Xaml.Controls;
  using Windows.UI.Xaml.Controls.Primitives;
  using Windows.UI.Xaml.Data;
  using Windows.UI.Xaml.Input;
  using Windows.UI.Xaml.Media;
  using Windows.UI.Xaml.Navigation;
  using Windows.UI.Xaml.Media.Imaging;
  using Windows.Storage;
  using Windows.Storage.AccessCache;
  using Windows.Storage.Streams;
  using Windows.Storage.FileProperties;
  using Windows.ApplicationModel.Core;
  using Windows.UI.ViewManagement;
  using Windows.Graphics.Display;
  using Windows.UI.Xaml.Shapes;
  using Windows.System;
  using Windows.Security.Cryptography.Certificates;
  using System.Resources;
  using Windows.Networking.Sockets;
  using Windows.ApplicationModel.DataTransfer;


  namespace MyHealthHistory
  {
      public sealed partial class MainPage : Page
      {

          /// <summary>
          /// Async void Loaded handler; its sender and event arguments, named _ and _new, are
          /// passed unchanged to the check box handlers and to AppBar_ShowItemAdd further down, so
          /// those run as if raised by this event.
          /// </summary>
          private async void Page_Loaded( object _, RoutedEventArgs _new )
          {
              // Every step sits in this one try, so an uncaught exception at any point skips all
              // later steps, including the timer start and the first RedrawPlot, and goes to the
              // catch at the end.
              try  // To catch initialization exceptions.
              {
                  // #region Restore a previously saved folder.
                  // Restore the most recently used folder.
                  if (settings.Values["folderID"] != null)
                      folderID = (string) settings.Values["folderID"];
                  // #endregion

                  // #region Set the size of the plotted data point dots.
                  // Fill the dot size combo box choices.
                  dataDotSize.Items.Clear();
                  // Only the sizes 1, 2 and 3 are offered, added as boxed ints, which is why the
                  // selection is read back with an int cast below.
                  dataDotSize.Items.Add( 1 );
                  dataDotSize.Items.Add( 2 );
                  dataDotSize.Items.Add( 3 );

                  // Restore a previously saved size.
                  if (settings.Values["dataDotSize"] == null)
                  {
                      // The chained assignment sets SelectedItem to 1 and stores the same value, a
                      // boxed int, so the int cast on the next start succeeds.
                      settings.Values["dataDotSize"] = dataDotSize.SelectedItem = 1;
                  }
                  else
                  {
                      // An inner try lets a bad stored size be repaired here instead of ending the
                      // whole load in the outer catch.
                      try
                      {
                          // The unboxing cast throws InvalidCastException when the stored object
                          // is not an int, for example a double or a string, which sends control
                          // to the reset below.
                          dataDotSize.SelectedItem = (int)settings.Values["dataDotSize"];
                      }
                      catch (Exception) // Just in case the save value was corrupted.
                      {
                          // Both the stored value and the selection are reset to 1, so the two
                          // agree and the next start reads a valid int.
                          settings.Values["dataDotSize"] = 1;
                          dataDotSize.SelectedItem = 1;
                      }
                  }

                  // The size is read back from the combo box rather than from settings, so
                  // ClassCanvas gets whatever selection ended up in effect after the branches
                  // above.
                  ClassCanvas.DotSize = (int) dataDotSize.SelectedItem;
                  // #endregion

                  // #region Restore draw-data-point dots.
                  // Restore the draw dots check box.
                  if (settings.Values["dataDotDraw"] == null)
                      dataDotDraw.IsChecked = false;
                  else
                      dataDotDraw.IsChecked = (bool) settings.Values["dataDotDraw"];

                  // IsChecked is a bool?; both branches above give it a non-null value, so this
                  // cast does not meet null here.
                  ClassCanvas.DrawDots = (bool) dataDotDraw.IsChecked;
                  // #endregion

                  // #region Restore the recently used number of records to display on the plot.
                  cbRecordsToView.Items.Clear();
                  // Fills 26 choices: 30, 60, and so on up to 780; the next step, 810, fails the i
                  // < 800 test and is never added.
                  for (int i = 30; i < 800; i += 30)
                      cbRecordsToView.Items.Add( i );

                  // A missing count defaults to 360, which is 12 × 30 and so one of the listed
                  // choices.
                  if (settings.Values["recordsToView"] == null)
                      settings.Values["recordsToView"] = 360;

                  // Unlike the dot size, this cast has no inner catch: a non-int stored value
                  // throws into the outer catch and stops the load.
                  recordsToView = (int) settings.Values["recordsToView"];

                  // The field recordsToView holds the count; the combo box selection is set to
                  // mirror it.
                  cbRecordsToView.SelectedItem = recordsToView;
                  // #endregion

                  // #region Open the document folder.
                  if (settings.Values["documentFolderToken"] != null)
                  {
                      // Only this FutureAccessList token is stored, not the folder itself, so it
                      // has to be exchanged for a StorageFolder on each start.
                      string token = (string) settings.Values["documentFolderToken"];

                      // GetFolderAsync fails when the token no longer resolves to an accessible
                      // folder; the catch turns that into a forced document selection instead of
                      // ending the load.
                      try
                      {
                          // Get it.
                          documentFolder = await StorageApplicationPermissions.FutureAccessList.GetFolderAsync( token );
                      }
                      catch (Exception ex)
                      {
                          // The title is changed before the awaited message, so it already shows
                          // the missing-folder state while the message is up.
                          appTitle.Text = "My Health History - No document folder.";
                          await Message( true, "Could not access the document folder", ex.Message );

                          // Show an empty title.
                          documentFolder = null;
                          // Both are cleared so no later step works on a folder or document from
                          // the failed access.
                          document = null;

                          // Force a document selection.
                          popupDocumentFile.IsOpen = true;

                          // The loop yields to the UI every 500 ms through an awaited delay, so
                          // the popup stays usable while this method waits; it continues only once
                          // IsOpen becomes false.
                          while (popupDocumentFile.IsOpen)
                              await Task.Delay( 500 );
                      }
                  // #endregion

                      // #region Open a document.
                      do
                      {
                          // The do-while(false) around this try runs its body once. If
                          // documentFolder is still null here, GetFilesAsync throws and lands in
                          // the catch below, which opens the popup again.
                          try
                          {
                              // Open a document when the document folder contains a document, otherwise, don't force a file selection.
                              bool test = false;

                              // Only the folder's own file list is scanned; the first .hhd file
                              // found ends the scan, since one is enough to skip the popup.
                              foreach (StorageFile f in await documentFolder.GetFilesAsync())
                              {
                                  // Lowercasing the extension makes the match case-insensitive, so
                                  // ".HHD" also counts.
                                  if (f.FileType.ToLower() == ".hhd")
                                  {
                                      test = true;
                                      break;
                                  }
                              }

                              // An existing folder with no .hhd file leads to the same popup wait
                              // as an unreachable folder, but documentFolder is kept.
                              if (!test)
                              {
                                  // Text for the no-document state; the two catch paths use the
                                  // no-folder text instead.
                                  appTitle.Text = "My Health History - No document.";

                                  // Show an empty title.
                                  document = null;

                                  // Force a document selection.
                                  popupDocumentFile.IsOpen = true;

                                  // Same wait as above; because the loop runs once, the folder is
                                  // not scanned again after the popup closes, and control moves on
                                  // to the year load.
                                  while (popupDocumentFile.IsOpen)
                                      await Task.Delay( 500 );
                              }
                          }
                          catch (Exception Ex)
                          {
                              // Any failure while listing files, including a null folder, takes
                              // this path; unlike the folder catch above, it leaves documentFolder
                              // as it is.
                              appTitle.Text = "My Health History - No document folder.";
                              await Message( true, "Could not access the document files", Ex.Message );

                              // Show an empty title.
                              document = null;

                              // Force a document selection.
                              popupDocumentFile.IsOpen = true;

                              // As in the other wait loops, no rescan follows: once the popup
                              // closes, control continues below.
                              while (popupDocumentFile.IsOpen)
                                  await Task.Delay( 500 );
                          }
                      } while (false);
                  }
                  // #endregion

                  // #region Load the previously saved year.
                  do
                  {
                      // Get the dimensions of the page and the calendar.
                      await PageSizeChanged();

                      // Display the year if the document exists.
                      if (!DirectoryExists( documentFolder ))
                          break;

                      // The document is checked only after the load. When LoadDocument returns
                      // true and no document is open, the buttons that need a document are turned
                      // off. When it returns false, they are left as they were.
                      if (await LoadDocument() && document == null)
                          DisableButtons();

                      // SetTitle runs whenever DirectoryExists passed, whatever LoadDocument
                      // returned. When the check fails, the break skips both the load and
                      // SetTitle, while PageSizeChanged has already run and UpdatePlotSlider still
                      // runs after the loop.
                      SetTitle();
                  } while (false);

                  // Set the number of days to scroll the plot.
                  UpdatePlotSlider();
                  // #endregion

                  // #region Restore values used when converting plot pixel positions.
                  // Top and bottom margin values.
                  try
                  {

                      // Each margin key follows one rule: a missing key is filled from the field's
                      // current value, so the field's initial value becomes the saved default,
                      // while an existing key overwrites the field. The casts unbox, so a value
                      // stored as a different type throws here.
                      if (settings.Values["tmDiastolic"] == null)
                          settings.Values["tmDiastolic"] = tmDiastolic;
                      else
                          tmDiastolic = (int)settings.Values["tmDiastolic"];

                      if (settings.Values["bmDiastolic"] == null)
                          settings.Values["bmDiastolic"] = bmDiastolic;
                      else
                          bmDiastolic = (int)settings.Values["bmDiastolic"];

                      if (settings.Values["tmSystolic"] == null)
                          settings.Values["tmSystolic"] = tmSystolic;
                      else
                          tmSystolic = (int)settings.Values["tmSystolic"];

                      if (settings.Values["bmSystolic"] == null)
                          settings.Values["bmSystolic"] = bmSystolic;
                      else
                          bmSystolic = (int)settings.Values["bmSystolic"];

                      if (settings.Values["tmGlucose"] == null)
                          settings.Values["tmGlucose"] = tmGlucose;
                      else
                          tmGlucose = (int)settings.Values["tmGlucose"];

                      if (settings.Values["bmGlucose"] == null)
                          settings.Values["bmGlucose"] = bmGlucose;
                      else
                          bmGlucose = (int)settings.Values["bmGlucose"];

                      if (settings.Values["tmWeight"] == null)
                          settings.Values["tmWeight"] = tmWeight;
                      else
                          tmWeight = (int)settings.Values["tmWeight"];

                      if (settings.Values["bmWeight"] == null)
                          settings.Values["bmWeight"] = bmWeight;
                      else
                          bmWeight = (int)settings.Values["bmWeight"];

                      if (settings.Values["tmPulse"] == null)
                          settings.Values["tmPulse"] = tmPulse;
                      else
                          tmPulse = (int)settings.Values["tmPulse"];

                      if (settings.Values["bmPulse"] == null)
                          settings.Values["bmPulse"] = bmPulse;
                      else
                          bmPulse = (int)settings.Values["bmPulse"];

                      // The TempC margins are unboxed as float, unlike the int keys around them,
                      // so a value stored under these keys has to be a float to read back.
                      if (settings.Values["tmTempC"] == null)
                          settings.Values["tmTempC"] = tmTempC;
                      else
                          tmTempC = (float) settings.Values["tmTempC"];

                      if (settings.Values["bmTempC"] == null)
                          settings.Values["bmTempC"] = bmTempC;
                      else
                          bmTempC = (float) settings.Values["bmTempC"];

                      if (settings.Values["tmSpO2"] == null)
                          settings.Values["tmSpO2"] = tmSpO2;
                      else
                          tmSpO2 = (int)settings.Values["tmSpO2"];

                      if (settings.Values["bmSpO2"] == null)
                          settings.Values["bmSpO2"] = bmSpO2;
                      else
                          bmSpO2 = (int)settings.Values["bmSpO2"];
                  }
                  catch (Exception Ex)
                  {
                      // Wrapping adds the region name to the message that the final catch
                      // displays, so a bad key can be traced to this block; only the message text
                      // is carried forward, not the original exception.
                      throw new Exception( "At the set top and bottom graph margins.\r\n" + Ex.Message );
                  }
                  // #endregion

                  // #region Restore the sweet zone.
                  try
                  {
                      // The sweet-zone ranges.
                      if (settings.Values["zminDiastolic"] == null)
                          settings.Values["zminDiastolic"] = zminDiastolic;
                      else
                          zminDiastolic = (int)settings.Values["zminDiastolic"];

                      // Same fill-or-read rule as the margins, applied to each bound of each range
                      // on its own.
                      if (settings.Values["zmaxDiastolic"] == null)
                          settings.Values["zmaxDiastolic"] = zmaxDiastolic;
                      else
                          zmaxDiastolic = (int)settings.Values["zmaxDiastolic"];

                      if (settings.Values["zminSystolic"] == null)
                          settings.Values["zminSystolic"] = zminSystolic;
                      else
                          zminSystolic = (int)settings.Values["zminSystolic"];

                      if (settings.Values["zmaxSystolic"] == null)
                          settings.Values["zmaxSystolic"] = zmaxSystolic;
                      else
                          zmaxSystolic = (int)settings.Values["zmaxSystolic"];

                      if (settings.Values["zminGlucose"] == null)
                          settings.Values["zminGlucose"] = zminGlucose;
                      else
                          zminGlucose = (int)settings.Values["zminGlucose"];

                      if (settings.Values["zmaxGlucose"] == null)
                          settings.Values["zmaxGlucose"] = zmaxGlucose;
                      else
                          zmaxGlucose = (int)settings.Values["zmaxGlucose"];

                      if (settings.Values["zminWeight"] == null)
                          settings.Values["zminWeight"] = zminWeight;
                      else
                          zminWeight = (int)settings.Values["zminWeight"];

                      if (settings.Values["zmaxWeight"] == null)
                          settings.Values["zmaxWeight"] = zmaxWeight;
                      else
                          zmaxWeight = (int)settings.Values["zmaxWeight"];

                      if (settings.Values["zminPulse"] == null)
                          settings.Values["zminPulse"] = zminPulse;
                      else
                          zminPulse = (int)settings.Values["zminPulse"];

                      if (settings.Values["zmaxPulse"] == null)
                          settings.Values["zmaxPulse"] = zmaxPulse;
                      else
                          zmaxPulse = (int)settings.Values["zmaxPulse"];

                      // The temperature bounds are again unboxed as float.
                      if (settings.Values["zminTempC"] == null)
                          settings.Values["zminTempC"] = zminTempC;
                      else
                          zminTempC = (float) settings.Values["zminTempC"];

                      if (settings.Values["zmaxTempC"] == null)
                          settings.Values["zmaxTempC"] = zmaxTempC;
                      else
                          zmaxTempC = (float) settings.Values["zmaxTempC"];

                      if (settings.Values["zminSpO2"] == null)
                          settings.Values["zminSpO2"] = zminSpO2;
                      else
                          zminSpO2 = (int)settings.Values["zminSpO2"];

                      if (settings.Values["zmaxSpO2"] == null)
                          settings.Values["zmaxSpO2"] = zmaxSpO2;
                      else
                          zmaxSpO2 = (int)settings.Values["zmaxSpO2"];
                  }
                  catch (Exception Ex)
                  {
                      // Same wrapping as the margins block, with its own region name.
                      throw new Exception( "At the set sweet zone ranges.\r\n" + Ex.Message );
                  }
                  // #endregion

                  // #region Restore plot display check box values.
                  try
                  {
                      // Display the average line in the plot.
                      if (settings.Values["viewAverage"] == null)
                          settings.Values["viewAverage"] = xbViewAverage.IsChecked = true;
                      else
                          xbViewAverage.IsChecked = (bool)settings.Values["viewAverage"];

                      // Display the running-average line in the plot.
                      if (settings.Values["viewRunningAvg"] == null)
                          settings.Values["viewRunningAvg"] = xbViewRunningAvg.IsChecked = true;
                      else
                          xbViewRunningAvg.IsChecked = (bool)settings.Values["viewRunningAvg"];

                      // Restore the running-average line length.
                      if (settings.Values["runningAvgLength"] == null)
                          settings.Values["runningAvgLength"] = cbRunningAvgLength.SelectedItem = runningAvgLength;
                      else
                          cbRunningAvgLength.SelectedItem = runningAvgLength = (int)settings.Values["runningAvgLength"];

                      // Display more than one year in the plot.
                      if (settings.Values["xbDisplayAllYears"] == null)
                          settings.Values["xbDisplayAllYears"] = xbDisplayAllYears.IsChecked = false;
                      else
                          xbDisplayAllYears.IsChecked = (bool)settings.Values["xbDisplayAllYears"];

                      // For interpolation if data points are missing from the plot.
                      if (settings.Values["szxDiastolic"] == null)
                          settings.Values["szxDiastolic"] = szxDiastolic = true;
                      else
                          szxDiastolic = (bool)settings.Values["szxDiastolic"];

                      // The szx flags default to true; the chained assignment sets the field and
                      // stores the same bool, so the next start reads it back with the cast.
                      if (settings.Values["szxSystolic"] == null)
                          settings.Values["szxSystolic"] = szxSystolic = true;
                      else
                          szxSystolic = (bool)settings.Values["szxSystolic"];

                      if (settings.Values["szxGlucose"] == null)
                          settings.Values["szxGlucose"] = szxGlucose = true;
                      else
                          szxGlucose = (bool)settings.Values["szxGlucose"];

                      if (settings.Values["szxWeight"] == null)
                          settings.Values["szxWeight"] = szxWeight = true;
                      else
                          szxWeight = (bool)settings.Values["szxWeight"];

                      if (settings.Values["szxPulse"] == null)
                          settings.Values["szxPulse"] = szxPulse = true;
                      else
                          szxPulse = (bool)settings.Values["szxPulse"];

                      if (settings.Values["szxTempC"] == null)
                          settings.Values["szxTempC"] = szxTempC = true;
                      else
                          szxTempC = (bool)settings.Values["szxTempC"];

                      if (settings.Values["szxSpO2"] == null)
                          settings.Values["szxSpO2"] = szxSpO2 = true;
                      else
                          szxSpO2 = (bool)settings.Values["szxSpO2"];

                      // Data display flags.
                      if (settings.Values["xbmDiastolic"] == null)
                          settings.Values["xbmDiastolic"] = xbmDiastolic = true;
                      else
                          xbmDiastolic = (bool)settings.Values["xbmDiastolic"];

                      // The xbm flags are plain fields restored the same way, kept apart from the
                      // xb check box controls with similar names further down.
                      if (settings.Values["xbmSystolic"] == null)
                          settings.Values["xbmSystolic"] = xbmSystolic = true;
                      else
                          xbmSystolic = (bool)settings.Values["xbmSystolic"];

                      if (settings.Values["xbmGlucose"] == null)
                          settings.Values["xbmGlucose"] = xbmGlucose = true;
                      else
                          xbmGlucose = (bool)settings.Values["xbmGlucose"];

                      if (settings.Values["xbmWeight"] == null)
                          settings.Values["xbmWeight"] = xbmWeight = true;
                      else
                          xbmWeight = (bool)settings.Values["xbmWeight"];

                      if (settings.Values["xbmPulse"] == null)
                          settings.Values["xbmPulse"] = xbmPulse = true;
                      else
                          xbmPulse = (bool)settings.Values["xbmPulse"];

                      if (settings.Values["xbmSpO2"] == null)
                          settings.Values["xbmSpO2"] = xbmSpO2 = true;
                      else
                          xbmSpO2 = (bool)settings.Values["xbmSpO2"];

                      if (settings.Values["xbmTempC"] == null)
                          settings.Values["xbmTempC"] = xbmTempC = true;
                      else
                          xbmTempC = (bool)settings.Values["xbmTempC"];

                      // Display sweet zone.
                      if (settings.Values["xbSweetZone"] == null)
                          settings.Values["xbSweetZone"] = xbSweetZone.IsChecked = true;
                      else
                          xbSweetZone.IsChecked = (bool)settings.Values["xbSweetZone"];

                      // Display margins.
                      if (settings.Values["xbPlotMargins"] == null)
                          settings.Values["xbPlotMargins"] = xbPlotMargins.IsChecked = true;
                      else
                          xbPlotMargins.IsChecked = (bool)settings.Values["xbPlotMargins"];

                      // Diastolic.
                      if (settings.Values["xbDiastolic"] == null)
                          settings.Values["xbDiastolic"] = xbDiastolic.IsChecked = true;
                      else
                          xbDiastolic.IsChecked = (bool)settings.Values["xbDiastolic"];

                      // The handler is called directly after IsChecked is restored, with this
                      // method's own arguments, so its work starts from the restored value; these
                      // calls happen before initializeComponents is set to false near the end.
                      XbDiastolic_Checked( _, _new );

                      // Systolic.
                      if (settings.Values["xbSystolic"] == null)
                          settings.Values["xbSystolic"] = xbSystolic.IsChecked = true;
                      else
                          xbSystolic.IsChecked = (bool)settings.Values["xbSystolic"];

                      // Each series repeats the same restore-then-call order, so any reading of
                      // IsChecked inside the handler sees the saved value.
                      XbSystolic_Checked( _, _new );

                      // Glucose.
                      if (settings.Values["xbGlucose"] == null)
                          settings.Values["xbGlucose"] = xbGlucose.IsChecked = true;
                      else
                          xbGlucose.IsChecked = (bool)settings.Values["xbGlucose"];

                      XbGlucose_Checked( _, _new );

                      // Weight.
                      if (settings.Values["xbWeight"] == null)
                          settings.Values["xbWeight"] = xbWeight.IsChecked = true;
                      else
                          xbWeight.IsChecked = (bool)settings.Values["xbWeight"];

                      XbWeight_Checked( _, _new );

                      // Pulse.
                      if (settings.Values["xbPulse"] == null)
                          settings.Values["xbPulse"] = xbPulse.IsChecked = true;
                      else
                          xbPulse.IsChecked = (bool)settings.Values["xbPulse"];

                      XbPulse_Checked( _, _new );

                      // Body temperature.
                      if (settings.Values["xbTempC"] == null)
                          settings.Values["xbTempC"] = xbTempC.IsChecked = true;
                      else
                          xbTempC.IsChecked = (bool)settings.Values["xbTempC"];

                      XbTempC_Checked( _, _new );

                      // SpO2.
                      if (settings.Values["xbSpO2"] == null)
                          settings.Values["xbSpO2"] = xbSpO2.IsChecked = true;
                      else
                          xbSpO2.IsChecked = (bool)settings.Values["xbSpO2"];

                      // All seven series handlers run before the plot colors below are restored.
                      XbSpO2_Checked( _, _new );

                      // Default the sweet zone and the plot margins to displayed when restoring.
                      if (settings.Values["xbSweetZone"] == null)
                          settings.Values["xbSweetZone"] = xbSweetZone.IsChecked = true;
                      else
                          xbSweetZone.IsChecked = (bool)settings.Values["xbSweetZone"];

                      // Both keys were already filled or read earlier in this block, so here the
                      // else branches run and set the same values again.
                      if (settings.Values["xbPlotMargins"] == null)
                          settings.Values["xbPlotMargins"] = xbPlotMargins.IsChecked = true;
                      else
                          xbPlotMargins.IsChecked = (bool)settings.Values["xbPlotMargins"];
                  }
                  catch (Exception Ex)
                  {
                      // Any failed cast in this block, including the check box keys, ends the load
                      // with this region name in the message.
                      throw new Exception( "At the enable plot display.\r\n" + Ex.Message );
                  }
                  // #endregion

                  // #region Plot colors.
                  try
                  {
                      // Each color has its own try, so a stored value that fails the string cast
                      // or GetColor is reported, and the remaining colors and steps still run; the
                      // field is then left as it was before this block.
                      if (settings.Values["colorRunningAverage"] == null)
                          colorRunningAverage = Colors.Red;
                      else
                          colorRunningAverage = GetColor( (string)settings.Values["colorRunningAverage"] );
                  }
                  catch (Exception Ex)
                  {
                      // Unlike the earlier regions, the error is shown and swallowed here rather
                      // than rethrown.
                      await Message( true, "Could not restore the saved plot running average data line color", Ex.Message );
                  }

                  try
                  {
                      // Used only when nothing was saved; unlike the value keys above, no color
                      // default is written back to settings.
                      if (settings.Values["colorSweetZone"] == null)
                          colorSweetZone = Colors.LightGreen;
                      else
                          colorSweetZone = GetColor( (string)settings.Values["colorSweetZone"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot data sweet-zone color", Ex.Message );
                  }

                  try
                  {
                      if (settings.Values["colorAverage"] == null)
                          colorAverage = Colors.Blue;
                      else
                          colorAverage = GetColor( (string)settings.Values["colorAverage"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot average data line color", Ex.Message );
                  }

                  try
                  {
                      if (settings.Values["colorBackground"] == null)
                          colorBackground = Colors.LightGray;
                      else
                          colorBackground = GetColor( (string)settings.Values["colorBackground"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot background color", Ex.Message );
                  }

                  try
                  {
                      if (settings.Values["colorYears"] == null)
                          colorYears = Colors.White;
                      else
                          colorYears = GetColor( (string)settings.Values["colorYears"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot year line color", Ex.Message );
                  }

                  try
                  {
                      if (settings.Values["colorLabels"] == null)
                          colorLabels = Colors.Black;
                      else
                          colorLabels = GetColor( (string)settings.Values["colorLabels"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot labels color", Ex.Message );
                  }

                  try
                  {
                      if (settings.Values["colorGrid"] == null)
                          colorGrid = Colors.Silver;
                      else
                          colorGrid = GetColor( (string)settings.Values["colorGrid"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot data grid line color", Ex.Message );
                  }

                  try
                  {
                      // colorData shares its black default with colorLabels.
                      if (settings.Values["colorData"] == null)
                          colorData = Colors.Black;
                      else
                          colorData = GetColor( (string)settings.Values["colorData"] );
                  }
                  catch (Exception Ex)
                  {
                      await Message( true, "Could not restore the saved plot data line color", Ex.Message );
                  }
                  // #endregion

                  Assembly assembly = GetType().GetTypeInfo().Assembly;
                  // The name is the embedded resource's manifest name; GetManifestResourceStream
                  // returns null for an unknown name, and the StreamReader constructor then throws
                  // into the outer catch.
                  Stream resource = assembly.GetManifestResourceStream("MyHealthHistory.release-notes.txt");
                  StreamReader reader = new StreamReader(resource);
                  // The whole text is read at once into the release notes control.
                  plotReleaseNotes.Text = reader.ReadToEnd();
                  resource.Dispose();
                  reader.Dispose();

                  // Adjust button use conditions based on whether a document exists.
                  UpdateFileButtons();

                  // Reached only when every step above succeeded; after an exception it keeps
                  // whatever value it held.
                  initializeComponents = false;

                  // Gain control after page load.
                  timerItemAdd.Start();
                  // IsLoading is cleared after the timer starts and before the add-item view is
                  // shown.
                  IsLoading = false;
                  // Called with this event's sender and arguments, as the check box handlers were.
                  AppBar_ShowItemAdd( _, _new );

                  // Draw the initial plot when the app starts and a document is open in the folder.
                  RedrawPlot();
              }
              catch (Exception Ex)
              {
                  // The message is shown and tracked, and not thrown again: this is an async void
                  // handler, where a rethrow would end the app.
                  string s = "Page_Loaded: 'MyHealthHistory' initialization failed.";

                  // Ex.Message carries the region prefix added by the inner rethrows, such as "At
                  // the set sweet zone ranges." followed by the cast error, so the message names
                  // the region that failed.
                  await Message( true, s, Ex.Message );
              }
        }
    }
}
