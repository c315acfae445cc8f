/*
 * Maps a TravelRoute row; RouteId is the key NPoco saves and deletes by.
 */
using NPoco;

namespace TravelEntities
{
    [TableName("TravelRoute")]
    [PrimaryKey("RouteId")]
    public class TravelRouteEntity
    {
        public int RouteId { get; set; }
        public string RouteName { get; set; }
    }
}
