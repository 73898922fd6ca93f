namespace MallServer
{
    /// <summary>The paths of the app's Vip pages.</summary>
    public static class RoutesVip
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
