/*
 * Stand-in for the Plugin.Geolocator package (not served here): the device position. The host sets
 * the position from its settings or a command through SetPosition; listeners hear it as a move.
 */
using System;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public DateTimeOffset Timestamp { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public double Accuracy { get; set; }
        public double AltitudeAccuracy { get; set; }
        public double Heading { get; set; }
        public double Speed { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }

    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }
        event EventHandler<PositionEventArgs> PositionChanged;
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance);
    }
}

namespace Plugin.Geolocator
{
    public class CrossGeolocator : IGeolocator
    {
        public static CrossGeolocator Current { get; } = new CrossGeolocator();

        Position position;
        public bool IsListening { get; private set; }
        public double DesiredAccuracy { get; set; } = 100;
        public event EventHandler<PositionEventArgs> PositionChanged;

        /// <summary>Moves the device; a running listener hears the new position.</summary>
        public void SetPosition(double latitude, double longitude)
        {
            position = new Position { Latitude = latitude, Longitude = longitude, Accuracy = DesiredAccuracy, Timestamp = DateTimeOffset.Now };
            if (IsListening)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }

        /// <summary>The set position; with none set the fix times out as a device without signal does.</summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            if (position == null)
                return Task.FromException<Position>(new TimeoutException("No position fix"));
            return Task.FromResult(position);
        }

        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance)
        {
            IsListening = true;
            return Task.FromResult(true);
        }
    }
}
