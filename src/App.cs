/*
 * Sets up the application: the constructor hooks suspension and unhandled-error handlers and
 * starts App Center analytics and crash reporting, and a launch puts a Frame in the window, shows
 * MainPage in it and activates the window. Navigation failures and unhandled errors are thrown
 * again as new exceptions carrying the message and sender text.
 */
using System;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Windows.ApplicationModel;
using Windows.ApplicationModel.Activation;
using Windows.UI.Xaml;
using Windows.UI.Xaml.Controls;
using Windows.UI.Xaml.Navigation;
using UnhandledExceptionEventArgs = Windows.UI.Xaml.UnhandledExceptionEventArgs;

namespace MyHealthHistory {
  sealed partial class App : Application {
    public App() {
      InitializeComponent();
      Suspending += OnSuspending;
      UnhandledException += App_UnhandledException;
      AppCenter.Start("YOUR-APP-CENTER-SECRET",
          typeof(Analytics), typeof(Crashes));
    }

    private void App_UnhandledException(object sender, UnhandledExceptionEventArgs e) {
      e.Handled = true;
      throw new Exception($"An un-handled exception occurred:\r\n" +
        $"{e.Message}\r\nSender: {sender}");
    }

    protected override void OnLaunched(LaunchActivatedEventArgs e) {
      // An existing Frame is reused, so a repeated launch keeps its page history; otherwise a new
      // one is made and wired for navigation failures.
      if (!(Window.Current.Content is Frame myFrame)) {
        myFrame = new Frame();
        myFrame.NavigationFailed += OnNavigationFailed;
        Window.Current.Content = myFrame;
      }
      // A prelaunch neither navigates nor activates the window.
      if (e.PrelaunchActivated != true) {
        if (myFrame.Content == null) {
          myFrame.Navigate(typeof(MainPage), e.Arguments);
        }
        Window.Current.Activate();
      }
    }

    private void OnNavigationFailed(object sender, NavigationFailedEventArgs e) {
      throw new Exception($"Failed to load Page:\r\nSource: {e.SourcePageType.FullName}\r\n" +
        $"{e.Exception.Message}\r\n{e.Exception.StackTrace}\r\nSender {sender}");
    }

    /// <summary>
    /// The deferral is completed at once, so nothing is saved before suspension.
    /// </summary>
    private void OnSuspending(object sender, SuspendingEventArgs e) =>
        e.SuspendingOperation.GetDeferral().Complete();
  }
}
