namespace TravelEntities
{
    public static class UseDbPostionConst
    {
        // the name of a connection string in App.config
        public const string Write = "Write";
    }
}
