/// <summary>
/// The radar rules of the area being played.
/// </summary>
public static class Radar
{
    /// <summary>
    /// The feed of the current custom area; outside one, the ComStar feed.
    /// </summary>
    public static CustomAreaData.RadarFeed radarFeed
    {
        get
        {
            if (Main.reader != null && Main.reader.cCustomArea != null)
                return Main.reader.cCustomArea.radarFeed;
            return CustomAreaData.RadarFeed.ComStar;
        }
    }
}
