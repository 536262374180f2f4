/*
 * Checks the sensor list page and the pieces behind it: the cells rendered for sensors placed in
 * CachingEntity.cache, the alarm and value converters, CachingEntity's derived values and
 * FullyObservableCollection's item events. Page tests seed the shared SensorCollection before
 * connecting, then read cell texts through AppDriver and change a sensor to see the cell follow
 * it. Converter tests call Convert directly with the invariant culture.
 */
using Plugin.BLE;
using System.Globalization;
using SELTEVIA.RemoteManager.Core.Converters;
using SELTEVIA.RemoteManager.Core.Helpers;
using SELTEVIA.RemoteManager.Core.Models;
using Xamarin.Forms;
using Xunit;

namespace SELTEVIA.RemoteManager.Core.Tests
{
    public class SensorListTests
    {
        /// <summary>
        /// Every sensor shares one timestamp, so the expected time text can be computed once;
        /// SensorLabel is the type plus " probe" and the serial is "SN-" plus the index.
        /// </summary>
        private static Sensor NewSensor(int index, string name, string type, int alarmStatus, double value) => new Sensor
        {
            SensorIndex = index, Name = name, SensorLabel = type + " probe", SensorType = type, AlarmStatus = alarmStatus,
            AverageValue = value, TimeStamp = 1700000000, SerialNumber = "SN-" + index
        };

        [Fact]
        public void TheOpenedPageShowsACellPerSensorThatFollowsItsSensor()
        {
            var station = new StandInStation("SELTEVIAScan 01", -55);
            var app = new AppDriver(station);
            var cooler = NewSensor(1, "Cooler", "Temperature", 0, 4.5);
            // Sensors are added before Connect so the list opens with them already present.
            CachingEntity.cache.SensorCollection.Add(cooler);
            CachingEntity.cache.SensorCollection.Add(NewSensor(2, "Room", "Humidity", 2, double.NaN));

            var rows = AppDriver.Rows(AppDriver.List(app.Connect(station)));

            // Formatted with the same helper and 12-hour pattern as the cell, so the expectation
            // holds whatever local time zone the helper applies.
            var time = DateTimeHelper.UnixTimeStampToDateTime(1700000000).ToString("hh:mm:ss tt");
            // Alarm code 0 reads "OK"; in the next row a NaN value shows "--", Humidity's unit is
            // "%RH" and code 2 reads "Low Warning".
            Assert.Equal(new[] { "Cooler", "Temperature probe", "OK", "4.5", "°C", time, "SN-1" }, AppDriver.Texts(rows[0]));
            Assert.Equal(new[] { "Room", "Humidity probe", "Low Warning", "--", "%RH", time, "SN-2" }, AppDriver.Texts(rows[1]));
            // The first Frame in the cell is the alarm colour strip checked below.
            var strip = AppDriver.Descendants(((ViewCell)rows[0]).View).OfType<Frame>().First();
            Assert.Equal(Color.Green, strip.BackgroundColor);

            // Changing the sensor alone turns the strip red and the label to "High Alarm", so the
            // cell is bound to the live sensor rather than a copy of its values.
            cooler.AlarmStatus = 8;

            Assert.Equal(Color.Red, strip.BackgroundColor);
            Assert.Equal("High Alarm", AppDriver.Texts(rows[0])[2]);
        }

        [Fact]
        public void TheTemplateTwinShowsTheIndexWithTheAlarmLabel()
        {
            new AppDriver();
            var sensor = NewSensor(3, "Cooler", "Pressure", 8, 4.5);

            // SensorItemTemplate puts the sensor index before the alarm label, as in "3 High
            // Alarm"; only its first five texts are compared.
            var template = new Templates.SensorItemTemplate { BindingContext = sensor };

            Assert.Equal(new[] { "Cooler", "Pressure probe", "3 High Alarm", "4.5", "hPa" }, AppDriver.Texts(template).Take(5));
            sensor.SensorIndex = 4;
            Assert.Equal("4 High Alarm", AppDriver.Texts(template)[2]);
        }

        /// <summary>
        /// Codes 1, 2, 4, 8 and 128 each have their own label, while 0, an unlisted 16 and a
        /// non-numeric "high" all fall back to "normal" and "OK".
        /// </summary>
        [Theory]
        [InlineData(0, "normal", "OK")]
        [InlineData(1, "alarm", "Low Alarm")]
        [InlineData(2, "warning", "Low Warning")]
        [InlineData(4, "warning", "High Warning")]
        [InlineData(8, "alarm", "High Alarm")]
        [InlineData(128, "error", "Error")]
        [InlineData(16, "normal", "OK")]
        [InlineData("high", "normal", "OK")]
        public void AlarmConvertersNameEachCodeAndTheStripAgreesWithTheName(object code, string name, string label)
        {
            // Maps each status name to its colour, so the colour converter is checked against the
            // name the status converter gives for the same code.
            var colors = new Dictionary<string, Color> { { "normal", Color.Green }, { "warning", Color.Orange }, { "alarm", Color.Red }, { "error", Color.Gray } };

            Assert.Equal(name, new AlarmStatusConverter().Convert(code, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(label, new AlarmStatusLabelConverter().Convert(code, typeof(string), null, CultureInfo.InvariantCulture));
            Assert.Equal(colors[name], new AlarmStatusColorConverter().Convert(code, typeof(Color), null, CultureInfo.InvariantCulture));
        }

        [Fact]
        public void TheOtherConvertersKeepTheirRules()
        {
            var culture = CultureInfo.InvariantCulture;
            // The "Grey" spelling is rewritten as "Gray", and null gives an empty string.
            Assert.Equal("LightGray and Gray", new ColorValidationConverter().Convert("LightGrey and Grey", typeof(string), null, culture));
            Assert.Equal("", new ColorValidationConverter().Convert(null, typeof(string), null, culture));
            // A byte array yields a StreamImageSource, but a file name string yields null.
            Assert.IsType<StreamImageSource>(new FileToImageSourceConverter().Convert(new byte[] { 1 }, typeof(ImageSource), null, culture));
            Assert.Null(new FileToImageSourceConverter().Convert("photo.png", typeof(ImageSource), null, culture));
            var list = new CollectionView { SelectionMode = SelectionMode.Single, ItemsSource = new[] { "a", "b" } };
            SelectionChangedEventArgs selection = null;
            list.SelectionChanged += (s, args) => selection = args;
            // Selecting an item raises SelectionChanged, capturing real event args for the
            // converter to pass through unchanged; any other input throws ArgumentException.
            list.SelectedItem = "b";
            Assert.Same(selection, new SelectionChangedEventArgsConverter().Convert(selection, typeof(object), null, culture));
            Assert.Throws<ArgumentException>(() => new SelectionChangedEventArgsConverter().Convert("x", typeof(object), null, culture));
            Assert.Equal(false, new BooleanToFalseConverter().Convert(true, typeof(bool), null, culture));
            Assert.Equal("--", new SensorValueValidationConverter().Convert(double.PositiveInfinity, typeof(string), null, culture));
        }

        [Fact]
        public void CachingEntityDerivesItsReadValues()
        {
            // TotalRecordsInHistoryBuffer is set to 1300 here but is expected to read 5 once
            // CurrentDateTime has been set.
            var cache = new CachingEntity { TotalRecordsInHistoryBuffer = 1300 };
            var changed = new List<string>();
            cache.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            cache.CurrentDateTime = 1700000000;

            Assert.Equal(5, cache.TotalRecordsInHistoryBuffer);
            // Setting CurrentDateTime also raises the change for CurrentDateTimeStamp, in that
            // order.
            Assert.Equal(new[] { "CurrentDateTime", "CurrentDateTimeStamp" }, changed);
            Assert.Equal(DateTimeHelper.UnixTimeStampToDateTime(1700000000), cache.CurrentDateTimeStamp);
            // SensorUnitType is empty until SensorType names a known type; "Pressure" gives "hPa",
            // and an unknown "Wind" returns it to empty.
            Assert.Equal("", cache.SensorUnitType);
            cache.SensorType = "Pressure";
            Assert.Equal("hPa", cache.SensorUnitType);
            cache.SensorType = "Wind";
            Assert.Equal("", cache.SensorUnitType);
            // The raw value 235 reads back as 23.5, one tenth of what was stored.
            Assert.Equal(23.5, new SensorPlot { CurrentValue = 235 }.CurrentValue);
        }

        [Fact]
        public void FullyObservableCollectionReportsChangesOfTheItemsItHoldsOnly()
        {
            var first = NewSensor(1, "Cooler", "Temperature", 0, 1);
            var second = NewSensor(2, "Room", "Humidity", 0, 2);
            var collection = new FullyObservableCollection<Sensor> { first, second };
            var reported = new List<string>();
            // Each report carries the item's current index in the collection, not the index it had
            // when added.
            collection.ItemPropertyChanged += (s, e) => reported.Add($"{e.CollectionIndex} {e.PropertyName}");

            second.Name = "Hall";
            collection.Remove(first);
            first.Name = "Freezer";
            second.AverageValue = 3;

            // Renaming second reports index 1; after first is removed its rename is not reported,
            // and second now reports index 0.
            Assert.Equal(new[] { "1 Name", "0 AverageValue" }, reported);
        }

        [Fact]
        public void ACellWhoseResourceIsMissingThrowsKeyNotFound()
        {
            var station = new StandInStation("SELTEVIAScan 01", -55);
            var app = new AppDriver(station);
            CachingEntity.cache.SensorCollection.Add(NewSensor(1, "Cooler", "Temperature", 0, 1));
            // Removed after AppDriver has loaded the resources but before the page is built.
            Application.Current.Resources.Remove("Footer");

            var list = AppDriver.List(app.Connect(station));

            // Opening the page succeeds; the missing key only fails when the first cell is created
            // from the template.
            var error = Assert.Throws<KeyNotFoundException>(() => list.TemplatedItems[0]);
            Assert.Equal("StaticResource not found for key Footer", error.Message);
        }
    }
}
