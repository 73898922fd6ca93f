namespace MallServer
{
    /// <summary>The paths of the app's Distribution pages.</summary>
    public static class RoutesDistribution
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
