// Stand-in for the Plugin.Geolocator package (the device's GPS), which NuGet does not serve here:
// the fix is the position that the setting CLOCK_POSITION names ("latitude,longitude"), and there
// is no fix (null) when it is unset.
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }
}

namespace Plugin.Geolocator
{
    public class Geolocator
    {
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            string setting = Environment.GetEnvironmentVariable("CLOCK_POSITION");
            if (string.IsNullOrEmpty(setting))
                return Task.FromResult<Position>(null);
            string[] parts = setting.Split(',');
            return Task.FromResult(new Position
            {
                Latitude = double.Parse(parts[0], CultureInfo.InvariantCulture),
                Longitude = double.Parse(parts[1], CultureInfo.InvariantCulture),
                Timestamp = DateTimeOffset.Now,
            });
        }
    }

    public static class CrossGeolocator
    {
        public static Geolocator Current { get; } = new Geolocator();
    }
}
