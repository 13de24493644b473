// Stand-in for WPF's message box, which does not run on these machines: it writes the caption
// and the text to standard error.
namespace System.Windows
{
    public enum MessageBoxButton
    {
        OK
    }

    public static class MessageBox
    {
        public static void Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            Console.Error.WriteLine($"{caption}: {messageBoxText}");
        }
    }
}
