// Stand-in for the phone: it installs the platform stand-in, puts the devices named on the command
// line in range (a name holding "SELTEVIAScan" is a station), starts the App as a phone would and
// reads typed lines: show, tap TEXT (a toolbar item, tab, button or list row; "ACTION ROW" for a
// row's held-down action such as "Disconnect SELTEVIAScan 01"), back, quit. It prints the page after
// each line.
using Plugin.BLE;
using SELTEVIA.RemoteManager.Core;
using Syncfusion.SfBusyIndicator.XForms;
using Xamarin.Forms;

StandIn.Phone.Install();
var radio = (StandInRadio)CrossBluetoothLE.Current;
// Stations get a fixed signal strength of -55 and other devices -70, where a phone would measure
// it.
foreach (var name in args)
    radio.InRange.Add(name.Contains("SELTEVIAScan", StringComparison.OrdinalIgnoreCase) ? new StandInStation(name, -55) : new StandInDevice(name, -70));

var navigation = (NavigationPage)new App().MainPage;
Show();
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    line = line.Trim();
    if (line.StartsWith("tap ")) Tap(line.Substring(4).Trim());
    else if (line == "back") await navigation.PopAsync();
    else if (line != "show") Console.WriteLine($"? show, tap TEXT, back or quit");
    Show();
}

Page Content() => navigation.CurrentPage is TabbedPage tabs ? tabs.CurrentPage : navigation.CurrentPage;

IEnumerable<Element> Visible(Element element)
{
    if (element is VisualElement visual && !visual.IsVisible) yield break;
    yield return element;
    if (element is ListView) yield break;
    foreach (var child in ((IElementController)element).LogicalChildren)
        foreach (var descendant in Visible(child)) yield return descendant;
}

IEnumerable<Cell> Rows(ListView list) => Enumerable.Range(0, list.TemplatedItems.Count).Select(i => list.TemplatedItems[i]);

string RowText(Cell cell) => cell is TextCell text ? text.Text : string.Join("  ", Visible(((ViewCell)cell).View).Select(Text).Where(t => t != null))
    + (cell is ViewCell { View.BackgroundColor.IsDefault: false } ? "  (highlighted)" : "");

string Text(Element element) => element switch
{
    Label label when !string.IsNullOrWhiteSpace(label.Text) => label.Text.Trim(),
    Button button => $"[{button.Text}]",
    Image { Source: FileImageSource file } => $"({file.File})",
    SfBusyIndicator { IsBusy: true } busy => $"({busy.Title})",
    ListView list when list.TemplatedItems.Count > 0 => string.Join("\n", Rows(list).Select(row => "  - " + RowText(row)
        + (row.ContextActions.Count > 0 ? $"   (hold: {string.Join(", ", row.ContextActions.Select(a => a.Text))})" : ""))),
    _ => null
};

void Show()
{
    var page = navigation.CurrentPage;
    Console.WriteLine($"=== {page.Title}");
    if (page is TabbedPage tabs)
        Console.WriteLine("tabs: " + string.Join(" | ", tabs.Children.Select(t => t == tabs.CurrentPage ? $"<{t.Title}>" : t.Title)));
    if (page.ToolbarItems.Count > 0)
        Console.WriteLine("toolbar: " + string.Join(" | ", page.ToolbarItems.Select(t => t.Text)));
    foreach (var text in Visible(Content()).Select(Text).Where(t => t != null))
        Console.WriteLine(text);
}

void Tap(string target)
{
    var page = navigation.CurrentPage;
    var elements = Visible(Content()).ToList();
    var rows = elements.OfType<ListView>().SelectMany(list => Rows(list).Select(row => (list, row))).ToList();
    var toolbarItem = page.ToolbarItems.FirstOrDefault(t => t.Text == target);
    var tab = (page as TabbedPage)?.Children.FirstOrDefault(t => t.Title == target);
    var button = elements.OfType<Button>().FirstOrDefault(b => b.Text == target);
    var action = rows.SelectMany(r => r.row.ContextActions.Where(a =>
        target.StartsWith(a.Text + " ") && RowText(r.row).Contains(target.Substring(a.Text.Length + 1)))).FirstOrDefault();
    var tapped = rows.FirstOrDefault(r => RowText(r.row).Contains(target));
    // A target that matches several things goes to the first match in this order: toolbar item,
    // tab, button, held-down action, then row. On a phone the user touches a single element.
    if (toolbarItem != null) ((IMenuItemController)toolbarItem).Activate();
    else if (tab != null) ((TabbedPage)page).CurrentPage = tab;
    else if (button != null) ((IButtonController)button).SendClicked();
    else if (action != null) ((IMenuItemController)action).Activate();
    else if (tapped.row != null) tapped.list.SelectedItem = tapped.row.BindingContext;
    else Console.WriteLine($"nothing shows \"{target}\"");
}
