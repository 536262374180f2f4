/*
 * Builds the sensor list page and, for each row of its list, a card built entirely in code. The
 * constructor loads the page's XAML, then gives the list a template factory that creates a fresh
 * SensorItemTemplate for every row and calls LoadDataTemplate on it. LoadDataTemplate builds one
 * row's element tree and binds it to the item's AlarmStatus, SensorImage, Name, SensorLabel,
 * AverageValue, SensorUnitType, DateTimeStamp and SerialNumber properties. It fetches styles and
 * converters through FindResource, which checks the elements in parentValues first and the
 * application's resources last.
 */
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SELTEVIA.RemoteManager.Core.Pages
{
    public partial class SensorListPage : BaseTabbedPage
    {
        /// <summary>
        /// InitializeComponent has to run first, because SensorList is only assigned once the
        /// page's XAML has been loaded.
        /// </summary>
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
            /// Builds one row and returns it as a ViewCell. The list calls this through the
            /// DataTemplate factory, so every row gets its own element tree. A missing resource key
            /// makes FindResource throw, which stops the row from being created.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Every element is created up front. The tree is then put together from the inside
                // out, and each child is configured before it is added to its parent.
                var alarmStripFrame = new Frame();
                var parentGrid = new Grid();
                var parentStackLayout = new StackLayout();
                var viewCell = new ViewCell();
                var alarmStripColumn = new ColumnDefinition();
                var cardColumn = new ColumnDefinition();
                var cardStackLayout = new StackLayout();
                var boxView = new BoxView();
                var cardGrid = new Grid();
                var imageColumn = new ColumnDefinition();
                var nameColumn = new ColumnDefinition();
                var valueColumn = new ColumnDefinition();
                var image = new Image();
                var nameStackLayout = new StackLayout();
                var nameLabel = new Label();
                var sensorLabel = new Label();
                var alarmStatusLabel = new Label();
                var valueStackLayout = new StackLayout();
                var valueBoxFrame = new Frame();
                var valueUnitStackLayout = new StackLayout();
                var valueLabel = new Label();
                var unitTypeLabel = new Label();
                var footerGrid = new Grid();
                var timeStampColumn = new ColumnDefinition();
                var serialNumberColumn = new ColumnDefinition();
                var rightGapColumn = new ColumnDefinition();
                var timeStampStackLayout = new StackLayout();
                var timeStampLabel = new Label();
                var serialNumberStackLayout = new StackLayout();
                var serialNumberLabel = new Label();

                // The outer vertical stack wraps the whole row with a zero margin and a
                // transparent background.
                parentStackLayout.SetValue(View.MarginProperty, new Thickness(0, 0, 0, 0));
                parentStackLayout.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
                parentStackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Vertical);
                parentStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                // With zero column spacing, the alarm strip sits directly against the card with no
                // gap.
                parentGrid.SetValue(Grid.ColumnSpacingProperty, 0.0);
                // The strip column is fixed at 10 units and the star column takes the rest, so on
                // a 360-wide row the card gets 350.
                alarmStripColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("10"));
                parentGrid.ColumnDefinitions.Add(alarmStripColumn);
                cardColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                parentGrid.ColumnDefinitions.Add(cardColumn);
                alarmStripFrame.SetValue(Grid.ColumnProperty, 0);
                alarmStripFrame.SetValue(View.MarginProperty, new Thickness(0));
                alarmStripFrame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                // The strip's colour follows the item's AlarmStatus through the converter. If the
                // resource is not an IValueConverter, the cast throws.
                alarmStripFrame.SetBinding(VisualElement.BackgroundColorProperty, new Binding("AlarmStatus", converter: (IValueConverter)FindResource("AlarmStatusColorConverter")));
                // Square corners and no shadow make the strip draw as a flat bar.
                alarmStripFrame.SetValue(Frame.CornerRadiusProperty, 0f);
                alarmStripFrame.SetValue(Frame.HasShadowProperty, false);
                alarmStripFrame.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                alarmStripFrame.SetValue(View.VerticalOptionsProperty, LayoutOptions.FillAndExpand);
                // The width request matches the 10-unit column, so the frame neither asks for more
                // nor less room than the column gives.
                alarmStripFrame.SetValue(VisualElement.WidthRequestProperty, 10.0);
                parentGrid.Children.Add(alarmStripFrame);

                // This zero-spacing stack fills the card column and holds, from top to bottom, the
                // shadow box, the card grid and the footer.
                cardStackLayout.SetValue(Grid.ColumnProperty, 1);
                cardStackLayout.SetValue(View.MarginProperty, new Thickness(0));
                cardStackLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0));
                cardStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                // The BoxView goes in first so its shadow style sits above the card itself.
                boxView.Style = (Style)FindResource("LightShadowStyle");
                cardStackLayout.Children.Add(boxView);

                cardGrid.Style = (Style)FindResource("CardStyle");
                // The card has three columns: 65 for the image, the rest for the name, and 160 for
                // the value. For a 400-wide card, and before any spacing or padding that CardStyle
                // adds, the name column gets 175.
                imageColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("65"));
                cardGrid.ColumnDefinitions.Add(imageColumn);
                nameColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                cardGrid.ColumnDefinitions.Add(nameColumn);
                valueColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("160"));
                cardGrid.ColumnDefinitions.Add(valueColumn);
                image.SetValue(Grid.ColumnProperty, 0);
                image.SetValue(Image.AspectProperty, Aspect.AspectFit);
                image.SetValue(VisualElement.ScaleProperty, 1.0);
                // AspectFit scales the bound image to fit whole inside the 65-unit column without
                // cropping.
                image.SetBinding(Image.SourceProperty, new Binding("SensorImage"));
                cardGrid.Children.Add(image);

                nameStackLayout.SetValue(Grid.ColumnProperty, 1);
                nameStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                nameStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                // The name and sensor labels truncate at the end, so long text is cut off instead
                // of growing the row.
                nameLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                nameLabel.Style = (Style)FindResource("NameStyle");
                nameLabel.SetBinding(Label.TextProperty, new Binding("Name"));
                nameLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                nameStackLayout.Children.Add(nameLabel);
                sensorLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                sensorLabel.Style = (Style)FindResource("SensorTypeStyle");
                sensorLabel.SetBinding(Label.TextProperty, new Binding("SensorLabel"));
                sensorLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                nameStackLayout.Children.Add(sensorLabel);
                alarmStatusLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                alarmStatusLabel.Style = (Style)FindResource("SensorIndexStyle");
                // The status text uses the same AlarmStatus property as the strip, through a
                // separate converter. The colour and the wording therefore change together.
                alarmStatusLabel.SetBinding(Label.TextProperty, new Binding("AlarmStatus", converter: (IValueConverter)FindResource("alarmlabel")));
                alarmStatusLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
                nameStackLayout.Children.Add(alarmStatusLabel);
                cardGrid.Children.Add(nameStackLayout);

                valueStackLayout.SetValue(Grid.ColumnProperty, 2);
                valueStackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                valueStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                // The styled frame holds the value and its unit side by side, centred inside the
                // 160-unit column.
                valueBoxFrame.Style = (Style)FindResource("ValueInnerBoxStyle");
                valueUnitStackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.CenterAndExpand);
                valueUnitStackLayout.SetValue(StackLayout.OrientationProperty, StackOrientation.Horizontal);
                valueUnitStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                valueUnitStackLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                valueLabel.SetValue(View.MarginProperty, new Thickness(0.0));
                valueLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
                valueLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                valueLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                valueLabel.Style = (Style)FindResource("ValueStyle");
                // AverageValue is passed through the validation converter before it is shown, and
                // NoWrap keeps it on one line.
                valueLabel.SetBinding(Label.TextProperty, new Binding("AverageValue", converter: (IValueConverter)FindResource("SensorValueValidationConverter")));
                valueLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                valueLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Center);
                valueUnitStackLayout.Children.Add(valueLabel);
                // A -20 top margin raises the unit label above the value's centre line, so it sits
                // high beside the number.
                unitTypeLabel.SetValue(View.MarginProperty, new Thickness(0.0, -20.0, 0.0, 0.0));
                unitTypeLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
                unitTypeLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
                unitTypeLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                unitTypeLabel.Style = (Style)FindResource("ValueUnitTypeStyle");
                unitTypeLabel.SetBinding(Label.TextProperty, new Binding("SensorUnitType"));
                unitTypeLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.CenterAndExpand);
                unitTypeLabel.SetValue(Label.VerticalTextAlignmentProperty, TextAlignment.Start);
                valueUnitStackLayout.Children.Add(unitTypeLabel);
                // The frame's content is set through ContentProperty; the value and unit stack is
                // its only child.
                valueBoxFrame.SetValue(ContentView.ContentProperty, valueUnitStackLayout);
                valueStackLayout.Children.Add(valueBoxFrame);
                cardGrid.Children.Add(valueStackLayout);
                cardStackLayout.Children.Add(cardGrid);

                // In the footer, the Auto column sizes to the timestamp text, the star column
                // gives the serial number whatever remains, and the last 5 units leave a
                // right-hand gap.
                footerGrid.Style = (Style)FindResource("Footer");
                timeStampColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
                footerGrid.ColumnDefinitions.Add(timeStampColumn);
                serialNumberColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
                footerGrid.ColumnDefinitions.Add(serialNumberColumn);
                rightGapColumn.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("5"));
                footerGrid.ColumnDefinitions.Add(rightGapColumn);
                timeStampStackLayout.SetValue(Grid.ColumnProperty, 0);
                timeStampStackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                timeStampStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                timeStampLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.Start);
                timeStampLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.NoWrap);
                timeStampLabel.Style = (Style)FindResource("TimeStampStyle");
                // The escaped colons are emitted as literal colons instead of the culture's time
                // separator. For a DateTime of 14:05:09, in a culture whose PM designator is "PM",
                // this shows "02:05:09 PM".
                timeStampLabel.SetBinding(Label.TextProperty, new Binding("DateTimeStamp", stringFormat: "{0:hh\\:mm\\:ss tt}"));
                timeStampStackLayout.Children.Add(timeStampLabel);
                footerGrid.Children.Add(timeStampStackLayout);
                serialNumberStackLayout.SetValue(Grid.ColumnProperty, 1);
                serialNumberStackLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
                serialNumberStackLayout.SetValue(StackLayout.SpacingProperty, 0.0);
                // The serial number is right-aligned in the remaining space and truncated at the
                // end. Because the timestamp column is sized to its content, the timestamp itself
                // is not cut off.
                serialNumberLabel.SetValue(Label.HorizontalTextAlignmentProperty, TextAlignment.End);
                serialNumberLabel.SetValue(Label.LineBreakModeProperty, LineBreakMode.TailTruncation);
                serialNumberLabel.Style = (Style)FindResource("SerialNumberStyle");
                serialNumberLabel.SetBinding(Label.TextProperty, new Binding("SerialNumber"));
                serialNumberStackLayout.Children.Add(serialNumberLabel);
                footerGrid.Children.Add(serialNumberStackLayout);
                cardStackLayout.Children.Add(footerGrid);

                parentGrid.Children.Add(cardStackLayout);
                parentStackLayout.Children.Add(parentGrid);
                // The cell is returned as object because the DataTemplate factory takes a function
                // returning object.
                viewCell.View = parentStackLayout;
                return viewCell;
            }

            /// <summary>
            /// Looks up a key in the resources of each entry of parentValues, in array order, and
            /// returns the first match. If none has it, the application's resources are checked. A
            /// stored null counts as a match and is returned.
            /// </summary>
            private object FindResource(string key)
            {
                object value;
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        // The as cast skips null entries and entries that are not VisualElements,
                        // so those are never searched.
                        var element = parent as VisualElement;
                        if (element != null && element.Resources != null && element.Resources.TryGetValue(key, out value))
                        {
                            return value;
                        }
                    }
                }

                // This is only reached when no parent had the key or parentValues is null. A null
                // Application.Current or resource dictionary moves straight on to the throw.
                if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
                {
                    return value;
                }

                // The exception message includes the missing key, so the failing style or
                // converter name shows up when the row is built.
                throw new KeyNotFoundException($"StaticResource not found for key {key}");
            }
        }
    }
}
