/*
 * Kinds stored in TravelMetaEntity.ObjectKind; the meta queries compare them exactly, All
 * included.
 */
namespace TravelEntities
{
    public static class TravelMetaKindConst
    {
        public const int All = 0;
        public const int Route = 1;
        public const int Scenery = 2;
    }
}
