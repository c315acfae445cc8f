/*
 * Maps a TravelScenery row: a place tied to a route by RouteId, with Lat and Lng in degrees for
 * the distance search.
 */
using NPoco;

namespace TravelEntities
{
    [TableName("TravelScenery")]
    [PrimaryKey("SceneryId")]
    public class TravelSceneryEntity
    {
        public int SceneryId { get; set; }
        public int RouteId { get; set; }
        public string SceneryName { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
    }
}
