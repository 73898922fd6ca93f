namespace MallServer
{
    /// <summary>The paths of the app's Hongbao pages.</summary>
    public static class RoutesHongbao
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
