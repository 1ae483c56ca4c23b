// Stand-in for the Xamarin.Forms.GoogleMaps package: pins, positions, distances, regions, bounds
// and camera updates, which the map keeps and tests can read back.
using System;
using System.Collections.Generic;

namespace Xamarin.Forms.GoogleMaps
{
    /// <summary>
    /// A point on the map, in degrees.
    /// </summary>
    public struct Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }

    /// <summary>
    /// A length on the ground.
    /// </summary>
    public struct Distance
    {
        Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMeters(double meters)
        {
            return new Distance(meters);
        }
    }

    /// <summary>
    /// A region of the map: a center and a radius around it.
    /// </summary>
    public class MapSpan
    {
        MapSpan(Position center, Distance radius)
        {
            Center = center;
            Radius = radius;
        }

        public Position Center { get; }

        public Distance Radius { get; }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            return new MapSpan(center, radius);
        }
    }

    /// <summary>
    /// The box from the south-west corner to the north-east corner.
    /// </summary>
    public class Bounds
    {
        public Bounds(Position southWest, Position northEast)
        {
            SouthWest = southWest;
            NorthEast = northEast;
        }

        public Position SouthWest { get; }

        public Position NorthEast { get; }

        /// <summary>
        /// The smallest box holding every position. With no positions it is an empty box at 0,0,
        /// which fits nothing.
        /// </summary>
        public static Bounds FromPositions(IEnumerable<Position> positions)
        {
            double south = double.MaxValue, west = double.MaxValue;
            double north = double.MinValue, east = double.MinValue;
            var any = false;

            foreach (var position in positions)
            {
                south = Math.Min(south, position.Latitude);
                north = Math.Max(north, position.Latitude);
                west = Math.Min(west, position.Longitude);
                east = Math.Max(east, position.Longitude);
                any = true;
            }

            if (!any)
            {
                return new Bounds(new Position(0, 0), new Position(0, 0));
            }

            return new Bounds(new Position(south, west), new Position(north, east));
        }
    }

    /// <summary>
    /// Where the camera looks and how far it is zoomed.
    /// </summary>
    public class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    /// <summary>
    /// A camera move: either to fit bounds (with padding) or to a camera position.
    /// </summary>
    public class CameraUpdate
    {
        internal CameraUpdate(Bounds bounds, int padding, CameraPosition cameraPosition)
        {
            Bounds = bounds;
            Padding = padding;
            CameraPosition = cameraPosition;
        }

        /// <summary>
        /// The bounds to fit, or null for a move to a camera position.
        /// </summary>
        public Bounds Bounds { get; }

        public int Padding { get; }

        /// <summary>
        /// The camera position to move to, or null for a move to fit bounds.
        /// </summary>
        public CameraPosition CameraPosition { get; }
    }

    /// <summary>
    /// Makes camera moves.
    /// </summary>
    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewBounds(Bounds bounds, int padding)
        {
            return new CameraUpdate(bounds, padding, null);
        }

        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition)
        {
            return new CameraUpdate(null, 0, cameraPosition);
        }
    }

    /// <summary>
    /// What a pin stands for.
    /// </summary>
    public enum PinType
    {
        Generic,
        Place
    }

    /// <summary>
    /// The look of a pin's marker.
    /// </summary>
    public class BitmapDescriptor
    {
        internal BitmapDescriptor(Color color)
        {
            Color = color;
        }

        /// <summary>
        /// The colour of the default marker.
        /// </summary>
        public Color Color { get; }
    }

    /// <summary>
    /// Makes marker looks.
    /// </summary>
    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor DefaultMarker(Color color)
        {
            return new BitmapDescriptor(color);
        }
    }

    /// <summary>
    /// A marker on the map, with a label and any object the app hangs on it in Tag.
    /// </summary>
    public class Pin
    {
        public string Label { get; set; }

        public Position Position { get; set; }

        public PinType Type { get; set; }

        public BitmapDescriptor Icon { get; set; }

        public object Tag { get; set; }
    }
}
