/*
 * Switches the window pointer to a wait cursor and back to the pointer captured when the static
 * fields initialize.
 */
using Windows.UI.Core;
using Windows.UI.Xaml;

namespace MyHealthHistory {
  public static class ClassCursor {
    private static readonly CoreCursor
      pointerCursor = Window.Current.CoreWindow.PointerCursor,
      waitCursor = new CoreCursor(CoreCursorType.Wait, 0);
    public static void Wait(bool show) =>
      Window.Current.CoreWindow.PointerCursor = show ? waitCursor : pointerCursor;
  }
}
