/*
 * Reads and writes routes, sceneries and their meta rows with NPoco on PostgreSQL. GetPocoDb
 * builds a Database from a named connection string. Every other method takes an IDatabase, so the
 * caller creates, shares and disposes it. The Save-based methods return the entity they were
 * given. The meta methods select rows by object kind, object id and an optional key.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using NPoco;
using Npgsql;
using TravelEntities;

namespace TravelDAL
{
    public static class TravelDbContext
    {
        public static Database GetPocoDb(string position)
        {
            // An unknown name makes the indexer return null, so .ConnectionString throws
            // NullReferenceException; each call builds a new Database.
            var connectionString = ConfigurationManager.ConnectionStrings[position].ConnectionString;
            return new Database(connectionString, DatabaseType.PostgreSQL, NpgsqlFactory.Instance);
        }

        public static List<TravelRouteEntity> ReadRouteList(IDatabase db)
        {
            return db.Fetch<TravelRouteEntity>();
        }

        public static TravelRouteEntity ReadRoute(IDatabase db, int id)
        {
            return db.SingleOrDefaultById<TravelRouteEntity>(id);
        }

        public static TravelRouteEntity UpdateOrInsertRoute(IDatabase db, TravelRouteEntity value)
        {
            // Save inserts while RouteId holds its default 0 and updates otherwise; an insert
            // writes the generated key back into value.
            db.Save(value);
            return value;
        }

        public static int DeleteRoute(IDatabase db, int id)
        {
            return db.Delete<TravelRouteEntity>(id);
        }

        public static List<TravelSceneryEntity> ReadSceneryList(IDatabase db)
        {
            return db.Fetch<TravelSceneryEntity>();
        }

        public static List<TravelSceneryEntity> ReadSceneryList(IDatabase db, int routeId)
        {
            // NPoco turns this predicate into SQL, so the filtering happens in the database.
            return db.Query<TravelSceneryEntity>().Where(x => x.RouteId == routeId).ToList();
        }

        // sceneries within r metres of (lat, lng), by great-circle distance
        public static List<TravelSceneryEntity> ReadSceneryList(IDatabase db, double lat, double lng, int r)
        {
            // Fetches every scenery and filters in memory, so the cost grows with the whole table;
            // a distance exactly equal to r is kept.
            return ReadSceneryList(db).Where(x => Distance(lat, lng, x.Lat, x.Lng) <= r).ToList();
        }

        public static List<TravelSceneryEntity> ReadSceneryList(IDatabase db, string sceneryName)
        {
            return db.Query<TravelSceneryEntity>().Where(x => x.SceneryName.Contains(sceneryName)).ToList();
        }

        public static TravelSceneryEntity ReadScenery(IDatabase db, int id)
        {
            return db.SingleOrDefaultById<TravelSceneryEntity>(id);
        }

        public static TravelSceneryEntity UpdateOrInsertScenery(IDatabase db, TravelSceneryEntity value)
        {
            db.Save(value);
            return value;
        }

        public static bool DeleteScenery(IDatabase db, int id)
        {
            // True when at least one row was removed, unlike DeleteRoute, which returns the count.
            return db.Delete<TravelSceneryEntity>(id) > 0;
        }

        public static List<TravelMetaEntity> ReadTravelRouteMetaList(IDatabase db, int id, string key = null)
        {
            return ReadTravelMetaList(db, TravelMetaKindConst.Route, id, key);
        }

        public static List<TravelMetaEntity> ReadTravelSceneryMetaList(IDatabase db, int id, string key = null)
        {
            return ReadTravelMetaList(db, TravelMetaKindConst.Scenery, id, key);
        }

        private static List<TravelMetaEntity> ReadTravelMetaList(IDatabase db, int kind, int objectId, string key)
        {
            var query = db.Query<TravelMetaEntity>().Where(x => x.ObjectKind == kind && x.ObjectId == objectId);
            // A null key keeps every key; otherwise only rows with exactly that key are returned.
            return key == null ? query.ToList() : query.Where(x => x.MetaKey == key).ToList();
        }

        public static TravelMetaEntity UpdateOrInsertTravelMeta(IDatabase db, TravelMetaEntity value)
        {
            db.Save(value);
            return value;
        }

        public static int DeleteTravelMeta(IDatabase db, int id)
        {
            return db.Delete<TravelMetaEntity>(id);
        }

        public static int DeleteTravelMeta(IDatabase db, int kind, int objectId, string key = null)
        {
            // kind is matched exactly, so All deletes only rows stored with kind 0; the result is
            // the number of rows removed.
            if (key == null)
                return db.DeleteMany<TravelMetaEntity>().Where(x => x.ObjectKind == kind && x.ObjectId == objectId).Execute();
            return db.DeleteMany<TravelMetaEntity>().Where(x => x.ObjectKind == kind && x.ObjectId == objectId && x.MetaKey == key).Execute();
        }

        private static double Distance(double lat1, double lng1, double lat2, double lng2)
        {
            // Haversine distance in metres on a sphere of radius 6371000 m, with inputs in
            // degrees: 0.001° of latitude gives about 111 m.
            const double rad = Math.PI / 180, earthRadius = 6371000;
            double a = Math.Pow(Math.Sin((lat2 - lat1) * rad / 2), 2)
                + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Pow(Math.Sin((lng2 - lng1) * rad / 2), 2);
            return 2 * earthRadius * Math.Asin(Math.Sqrt(a));
        }
    }
}
