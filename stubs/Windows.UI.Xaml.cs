// Plain stand-ins for the few Windows.UI.Xaml types (and the empty namespaces) that the model
// classes name, used only by the Linux test build. They draw nothing. ContentDialog.ShowAsync
// returns ContentDialog.NextResult, which only a test sets; it starts as None, as if the user
// closed the dialog.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.UI
{
}

namespace Windows.UI.Text
{
}

namespace Windows.System
{
    public enum VirtualKey
    {
        Enter = 13
    }
}

namespace Windows.UI.Xaml
{
    public struct Thickness
    {
        public Thickness(double uniformLength)
        {
            Left = Top = Right = Bottom = uniformLength;
        }

        public double Left, Top, Right, Bottom;
    }

    public enum TextWrapping
    {
        WrapWholeWords
    }
}

namespace Windows.UI.Xaml.Input
{
    public sealed class TappedRoutedEventArgs
    {
    }

    public sealed class KeyRoutedEventArgs
    {
        public Windows.System.VirtualKey Key { get; set; }
    }
}

namespace Windows.UI.Xaml.Controls
{
    using Windows.UI.Xaml.Input;

    public enum ContentDialogResult
    {
        None,
        Primary,
        Secondary
    }

    public class ContentDialog
    {
        public static ContentDialogResult NextResult { get; set; } = ContentDialogResult.None;

        public object Title { get; set; }
        public object Content { get; set; }
        public string PrimaryButtonText { get; set; }
        public string SecondaryButtonText { get; set; }
        public string CloseButtonText { get; set; }

        public Task<ContentDialogResult> ShowAsync()
        {
            return Task.FromResult(NextResult);
        }

        /// <summary>
        /// Does nothing here, whereas the Windows ContentDialog closes an open dialog.
        /// </summary>
        public void Hide()
        {
        }
    }

    public class TextBlock
    {
        public string Text { get; set; } = "";
        /// <summary>
        /// Starts as WrapWholeWords, the only member here, where a Windows TextBlock starts with
        /// NoWrap.
        /// </summary>
        public Windows.UI.Xaml.TextWrapping TextWrapping { get; set; }
    }

    public class TextBox
    {
        public string Text { get; set; } = "";
        public string PlaceholderText { get; set; }
        public Windows.UI.Xaml.Thickness Margin { get; set; }
        public double Width { get; set; }
    }

    public class ListViewItem
    {
        public double MinHeight { get; set; }
        public object Content { get; set; }
        public Windows.UI.Xaml.Thickness Margin { get; set; }
        public event EventHandler<TappedRoutedEventArgs> Tapped;
    }

    public class ListView
    {
        public IList<object> Items { get; } = new List<object>();
        public int SelectedIndex { get; set; } = -1;
        /// <summary>
        /// Read-only here and derived from SelectedIndex, while the Windows ListView also lets it
        /// be set.
        /// </summary>
        public object SelectedItem { get { return SelectedIndex >= 0 && SelectedIndex < Items.Count ? Items[SelectedIndex] : null; } }
        public event EventHandler<KeyRoutedEventArgs> KeyUp;
    }
}
