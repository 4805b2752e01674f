using System;

namespace WorldBuilder.Core
{
    /// <summary>Holds the location that is loaded in the location view.</summary>
    public static class LocationManager
    {
        private static Location m_CurrentLocation;

        public static event Action<ILocation> OnLocationLoaded;

        public static Location CurrentLocation => m_CurrentLocation;

        public static void ChangeCurrentLocation(Location location)
        {
            // Set before the event fires, so handlers that read CurrentLocation see the new
            // location.
            m_CurrentLocation = location;
            OnLocationLoaded?.Invoke(location);
        }
    }
}
