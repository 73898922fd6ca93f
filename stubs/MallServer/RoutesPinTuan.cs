namespace MallServer
{
    /// <summary>The paths of the app's PinTuan pages.</summary>
    public static class RoutesPinTuan
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
