namespace MallServer
{
    /// <summary>The paths of the member's order pages (lists, receipt, comments, returns, logistics, collections).</summary>
    public static class RoutesMyOrders
    {
        public static void Map(WebApplication app)
        {
        }
    }
}
