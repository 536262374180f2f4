using System.Collections.Generic;

namespace SELTEVIA.RemoteManager.Core.Models
{
    /// <summary>
    /// What the app knows of a kind of sensor: the unit its values are shown in.
    /// </summary>
    public class SensorType
    {
        private static readonly Dictionary<string, string> UnitTypes = new Dictionary<string, string>
        {
            { "Temperature", "°C" },
            { "Humidity", "%RH" },
            { "Pressure", "hPa" }
        };

        public string SensorUnitType { get; private set; }

        /// <summary>
        /// A type not in the table has no unit.
        /// </summary>
        public static SensorType GetSensorTypeResult(string type)
        {
            string unitType;
            UnitTypes.TryGetValue(type, out unitType);
            return new SensorType { SensorUnitType = unitType ?? "" };
        }
    }
}
