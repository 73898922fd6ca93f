namespace MallServer
{
    /// <summary>The paths of the app's Company pages.</summary>
    public static class RoutesCompany
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
