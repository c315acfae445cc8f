/*
 * Maps a TravelMeta row: a key–value pair attached to the object whose ObjectKind and ObjectId it
 * names.
 */
using NPoco;

namespace TravelEntities
{
    [TableName("TravelMeta")]
    [PrimaryKey("TravelMetaId")]
    public class TravelMetaEntity
    {
        public int TravelMetaId { get; set; }
        public int ObjectKind { get; set; }
        public int ObjectId { get; set; }
        public string MetaKey { get; set; }
        public string MetaValue { get; set; }
    }
}
