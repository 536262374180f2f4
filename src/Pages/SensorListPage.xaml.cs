using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELTEVIA.RemoteManager.Core.Pages
{
    public partial class SensorListPage : BaseTabbedPage
    {
        public SensorListPage()
        {
            InitializeComponent();

            // Each cell is built in code; its styles and converters are looked up on this page
            // first, then on the App.
            SensorList.ItemTemplate = new DataTemplate(() => new SensorItemTemplate { parentValues = new object[] { this } }.LoadDataTemplate());
        }

        private sealed partial class SensorItemTemplate
        {
            /// <summary>
            /// The elements whose resources FindResource searches, in order, before the App's.
            /// </summary>
            internal object[] parentValues;

            /// <summary>
            /// Builds one list cell: a 10-wide alarm colour strip in column 0 and the card in
            /// column 1. A new tree is made on each call, so every cell gets its own views and
            /// binds to its own item.
            /// </summary>
            internal object LoadDataTemplate()
            {
                var parentFrame = new Frame();
                var parentGrid = new Grid();
                var parentStackLayout = new StackLayout();
                var viewCell = new ViewCell();
                var columnDefinition = new ColumnDefinition();
                var columnDefinition1 = new ColumnDefinition();
                var stackLayout = new StackLayout();
                var boxView = new BoxView();
                var grid = new Grid();
                var columnDefinition2 = new ColumnDefinition();
                var columnDefinition3 = new ColumnDefinition();
                var columnDefinition4 = new ColumnDefinition();
                var image = new Image();
                var stackLayout3 = new StackLayout();
                var label = new Label();
                var label2 = new Label();
                var label3 = new Label();
                var stackLayout4 = new StackLayout();
                var frame = new Frame();
                var stackLayout5 = new StackLayout();
                var label4 = new Label();
                var label5 = new Label();
                var grid1 = new Grid();
                var columnDefinition5 = new ColumnDefinition();
                var columnDefinition6 = new ColumnDefinition();
                var columnDefinition7 = new ColumnDefinition();
                var stackLayout7 = new StackLayout();
                var label7 = new Label();
                var stackLayout8 = new StackLayout();
                var label6 = new Label();

                parentStackLayout.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
                parentStackLayout.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                parentStackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                parentStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // No column spacing, so the strip sits flush against the card.
                parentGrid.SetValue(Grid.ColumnSpacingProperty, 0.0);
                columnDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("10"));
                parentGrid.ColumnDefinitions.Add(columnDefinition);
                columnDefinition1.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                parentGrid.ColumnDefinitions.Add(columnDefinition1);
                parentFrame.SetValue(Grid.ColumnProperty, 0);
                parentFrame.SetValue(View.MarginProperty, new Thickness(0));
                parentFrame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                // The strip colour follows AlarmStatus through the shared converter, so the strip
                // changes when the item raises a change for AlarmStatus.
                parentFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("AlarmStatus", converter: (IValueConverter)FindResource("AlarmStatusColorConverter")));
                // Zero corner radius, zero padding and no shadow keep the frame a flat solid bar
                // that fills the 10-wide column.
                parentFrame.SetValue(Frame.CornerRadiusProperty, 0f);
                parentFrame.SetValue(Frame.HasShadowProperty, false);
                parentFrame.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                parentFrame.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                parentFrame.SetValue(VisualElement.WidthRequestProperty, 10.0);
                parentGrid.Children.Add(parentFrame);

                stackLayout.SetValue(Grid.ColumnProperty, 1);
                stackLayout.SetValue(View.MarginProperty, new Thickness(0));
                stackLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                stackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                // The shadow box is added before the card grid, so it is drawn above the card
                // inside the vertical stack.
                boxView.Style = (Style)FindResource("LightShadowStyle");
                stackLayout.Children.Add(boxView);

                grid.Style = (Style)FindResource("CardStyle");
                columnDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("65"));
                grid.ColumnDefinitions.Add(columnDefinition2);
                columnDefinition3.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid.ColumnDefinitions.Add(columnDefinition3);
                // The value box gets a fixed 160 width, so the name column ("*") takes what is
                // left and long names truncate instead of pushing the value off the row.
                columnDefinition4.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("160"));
                grid.ColumnDefinitions.Add(columnDefinition4);
                image.SetValue(Grid.ColumnProperty, 0);
                image.SetValue(Image.AspectProperty, Aspect.AspectFit);
                image.SetValue(VisualElement.ScaleProperty, 1.0);
                image.SetBinding(Image.SourceProperty, new Binding("SensorImage"));
                grid.Children.Add(image);

                stackLayout3.SetValue(Grid.ColumnProperty, 1);
                stackLayout3.SetValue(StackLayout.SpacingProperty, 0.0);
                stackLayout3.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                label.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                label.Style = (Style)FindResource("NameStyle");
                label.SetBinding(Label.TextProperty, new Binding("Name"));
                label.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stackLayout3.Children.Add(label);
                label2.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                label2.Style = (Style)FindResource("SensorTypeStyle");
                label2.SetBinding(Label.TextProperty, new Binding("SensorLabel"));
                label2.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stackLayout3.Children.Add(label2);
                label3.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label3.Style = (Style)FindResource("SensorIndexStyle");
                // The same AlarmStatus drives this text through the "alarmlabel" converter. The
                // colour strip and the text can therefore only differ if the two converters map a
                // status differently.
                label3.SetBinding(Label.TextProperty, new Binding("AlarmStatus", converter: (IValueConverter)FindResource("alarmlabel")));
                label3.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                stackLayout3.Children.Add(label3);
                grid.Children.Add(stackLayout3);

                stackLayout4.SetValue(Grid.ColumnProperty, 2);
                stackLayout4.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackLayout4.SetValue(StackLayout.SpacingProperty, 0.0);
                frame.Style = (Style)FindResource("ValueInnerBoxStyle");
                stackLayout5.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                stackLayout5.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                stackLayout5.SetValue(StackLayout.SpacingProperty, 0.0);
                stackLayout5.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label4.SetValue(View.MarginProperty, new Thickness(0.0));
                // The value is right-aligned and the unit left-aligned, so the two meet in the
                // middle of the centred inner stack.
                label4.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                label4.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                label4.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label4.Style = (Style)FindResource("ValueStyle");
                // AverageValue goes through SensorValueValidationConverter before display. What a
                // rejected value shows as is decided there.
                label4.SetBinding(Label.TextProperty, new Binding("AverageValue", converter: (IValueConverter)FindResource("SensorValueValidationConverter")));
                label4.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label4.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                stackLayout5.Children.Add(label4);
                // The -20 top margin lifts the unit above the value's baseline, so it reads like a
                // superscript beside the number.
                label5.SetValue(View.MarginProperty, new Thickness(0.0, -20.0, 0.0, 0.0));
                label5.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                label5.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
                label5.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label5.Style = (Style)FindResource("ValueUnitTypeStyle");
                label5.SetBinding(Label.TextProperty, new Binding("SensorUnitType"));
                label5.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                label5.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Start);
                stackLayout5.Children.Add(label5);
                frame.SetValue(ContentView.ContentProperty, stackLayout5);
                stackLayout4.Children.Add(frame);
                grid.Children.Add(stackLayout4);
                stackLayout.Children.Add(grid);

                grid1.Style = (Style)FindResource("Footer");
                // The time stamp column is Auto so the NoWrap time keeps its full width. The
                // serial number takes the rest and is tail-truncated when space runs out. The last
                // column leaves a 5-wide right gap.
                columnDefinition5.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                grid1.ColumnDefinitions.Add(columnDefinition5);
                columnDefinition6.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                grid1.ColumnDefinitions.Add(columnDefinition6);
                columnDefinition7.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("5"));
                grid1.ColumnDefinitions.Add(columnDefinition7);
                stackLayout7.SetValue(Grid.ColumnProperty, 0);
                stackLayout7.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout7.SetValue(StackLayout.SpacingProperty, 0.0);
                label7.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
                label7.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                label7.Style = (Style)FindResource("TimeStampStyle");
                // Backslashes escape the colons inside the format. hh is the 12-hour clock and tt
                // is the AM/PM marker, so 14:05:09 shows as "02:05:09 PM" in an English culture.
                // The date part is not shown.
                label7.SetBinding(Label.TextProperty, new Binding("DateTimeStamp", stringFormat: "{0:hh\\:mm\\:ss tt}"));
                stackLayout7.Children.Add(label7);
                grid1.Children.Add(stackLayout7);
                stackLayout8.SetValue(Grid.ColumnProperty, 1);
                stackLayout8.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                stackLayout8.SetValue(StackLayout.SpacingProperty, 0.0);
                label6.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                label6.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                label6.Style = (Style)FindResource("SerialNumberStyle");
                label6.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
                stackLayout8.Children.Add(label6);
                grid1.Children.Add(stackLayout8);
                stackLayout.Children.Add(grid1);

                parentGrid.Children.Add(stackLayout);
                parentStackLayout.Children.Add(parentGrid);
                // The whole tree is wrapped in a ViewCell because the list's template expects
                // cells, not bare views.
                viewCell.View = parentStackLayout;
                return viewCell;
            }

            /// <summary>
            /// Looks the key up in each element of parentValues in order, so the first one holding
            /// it wins over later ones and over the application. Elements that are not
            /// VisualElement or have no Resources are skipped.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        var element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        {
                            return value;
                        }
                    }
                }

                // Application resources are checked only after every element in parentValues has
                // missed, so a page-level style of the same key overrides the app-wide one.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }

                // A missing key throws at once instead of returning null. Otherwise a null style
                // or converter would be applied silently, and the casts at the call sites would
                // pass null through.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
