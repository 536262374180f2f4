// Stand-in for the phone's clipboard (Xam.Plugins.Clipboard): it keeps the text.
namespace Plugin.Clipboard
{
    public static class CrossClipboard
    {
        public static Clipboard Current { get; } = new Clipboard();
    }

    public class Clipboard
    {
        string _text;

        public void SetText(string text) => _text = text;
        public string GetText() => _text;
    }
}
