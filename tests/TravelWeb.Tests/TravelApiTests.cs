/*
 * Runs integration tests that drive the Web API in memory. A shared HttpClient sends requests
 * straight into an HttpServer configured by WebApiConfig.Register, so routing and controllers run
 * without a listener. Nothing here clears the tables between tests, so each test creates its own
 * routes, sceneries and meta rows and checks only their ids. Call fails a test on any status other
 * than OK, so refusals are expected as 200 responses carrying a Message field.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;
using static System.Net.Http.HttpMethod;
using static TravelEntities.TravelMetaKindConst;

namespace TravelWeb.Tests
{
    public class TravelApiTests
    {
        /// <summary>
        /// Internal so that WXTests sends through the same in-memory server.
        /// </summary>
        internal static readonly HttpClient Client = CreateClient();

        private static HttpClient CreateClient()
        {
            var config = new HttpConfiguration();
            WebApiConfig.Register(config);
            // The trailing slash matters: relative paths such as travelroute then resolve to
            // /api/travelroute; without the slash, the api segment would be replaced.
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/api/") };
        }

        private static JToken Call(HttpMethod method, string url, object body = null)
        {
            var request = new HttpRequestMessage(method, url);
            // Only a non-null body gets JSON content; GET and DELETE calls send none.
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
            var response = Client.SendAsync(request).Result;
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            // A null result comes back as the JSON literal null, which parses to a token of type
            // Null, as Route_Delete relies on.
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        private static JToken Read(string url) => Call(Get, url);

        /// <summary>
        /// The RouteId is taken from the response, and the callers treat it as the new row's id.
        /// </summary>
        private static int NewRoute(string name) => (int)Call(Put, "travelroute", new { RouteId = 9, RouteName = name })["RouteId"];

        private static int NewScenery(int routeId, string name, double lat, double lng) =>
            (int)Call(Put, "travelscenery", new { RouteId = routeId, SceneryName = name, Lat = lat, Lng = lng })["SceneryId"];

        private static JToken PutMeta(int kind, int objectId, string key, string value) =>
            Call(Put, "travelmeta", new { ObjectKind = kind, ObjectId = objectId, MetaKey = key, MetaValue = value });

        [Fact]
        public void Route_PutGetAndList()
        {
            var id = NewRoute("West Lake");
            Assert.Equal("West Lake", (string)Read($"travelroute/{id}")["RouteName"]);
            Assert.Contains(Read("travelroute"), r => (int)r["RouteId"] == id);
        }

        [Fact]
        public void Route_PostUpdates_OnlyWithItsOwnId()
        {
            var id = NewRoute("old");
            // The URL id is one above the body's id, so the update must be refused with the
            // mismatch message, still with status 200.
            Assert.Equal("提供的Id不一致！放弃更新", (string)Call(Post, $"travelroute/{id + 1}", new { RouteId = id, RouteName = "x" })["Message"]);
            Call(Post, $"travelroute/{id}", new { RouteId = id, RouteName = "new" });
            Assert.Equal("new", (string)Read($"travelroute/{id}")["RouteName"]);
        }

        [Fact]
        public void Route_Delete()
        {
            var id = NewRoute("gone");
            Assert.True((bool)Call(Delete, $"travelroute/{id}"));
            // After the delete, reading the same id returns a JSON null body.
            Assert.Equal(JTokenType.Null, Read($"travelroute/{id}").Type);
        }

        [Fact]
        public void Scenery_PutGetListAndByRoute()
        {
            var routeId = NewRoute("r");
            var id = NewScenery(routeId, "Broken Bridge", 30.2587, 120.15);
            Assert.Equal(120.15, (double)Read($"travelscenery/{id}")["Lng"]);
            Assert.Contains(Read("travelscenery"), s => (int)s["SceneryId"] == id);
            // The route is new, so listing by its id must return exactly this one scenery.
            Assert.Equal(new[] { id }, Read($"travelscenery/route/{routeId}").Select(s => (int)s["SceneryId"]));
        }

        [Fact]
        public void Scenery_ByCoordinate_LeavesOutThoseBeyondTheRadius()
        {
            // On the same meridian, 0.001° of latitude is about 111 m and 0.02° about 2224 m, so
            // with r=1000 only near qualifies.
            var near = NewScenery(0, "near", 10.001, 20);
            var far = NewScenery(0, "far", 10.02, 20);
            var ids = Read("travelscenery/coordinate?lat=10&lng=20&r=1000").Select(s => (int)s["SceneryId"]).ToList();
            Assert.Contains(near, ids);
            Assert.DoesNotContain(far, ids);
        }

        [Fact]
        public void Scenery_ByName_FindsThoseContainingIt()
        {
            // A fresh Guid makes the name unique, so the search matches only the scenery
            // containing it, not the plain Pagoda one.
            var name = Guid.NewGuid().ToString("N");
            var id = NewScenery(0, "Pagoda " + name, 0, 0);
            NewScenery(0, "Pagoda", 0, 0);
            Assert.Equal(new[] { id }, Read($"travelscenery?sceneryName={name}").Select(s => (int)s["SceneryId"]));
        }

        [Fact]
        public void Scenery_PostUpdates_OnlyWithItsOwnId_AndDelete()
        {
            var id = NewScenery(0, "old", 1, 2);
            Assert.Equal("提供的Id不一致！放弃更新", (string)Call(Post, $"travelscenery/{id + 1}", new { SceneryId = id })["Message"]);
            Call(Post, $"travelscenery/{id}", new { SceneryId = id, SceneryName = "new", Lat = 1, Lng = 2 });
            Assert.Equal("new", (string)Read($"travelscenery/{id}")["SceneryName"]);
            Assert.True((bool)Call(Delete, $"travelscenery/{id}"));
            // The second delete finds no row and must answer false.
            Assert.False((bool)Call(Delete, $"travelscenery/{id}"));
        }

        [Fact]
        public void Meta_ListsByKindObjectAndKey()
        {
            var id = NewRoute("r");
            PutMeta(Route, id, "season", "spring");
            var price = (int)PutMeta(Route, id, "price", "10")["TravelMetaId"];
            PutMeta(Scenery, id, "price", "20");
            // Two Route rows are listed; the Scenery row with the same object id is kept apart by
            // its kind.
            Assert.Equal(2, Read($"travelmeta/route/{id}").Count());
            Assert.Equal(new[] { price }, Read($"travelmeta/route/{id}?key=price").Select(m => (int)m["TravelMetaId"]));
            Assert.Equal("20", (string)Read($"travelmeta/scenery/{id}").Single()["MetaValue"]);
        }

        [Fact]
        public void Meta_PutAndPost_RefuseWhatTheyCannotSave_AndPostUpdates()
        {
            string noKind = "没有指定实体对象类型，无法新增", noKey = "没有指定MetaKey或MetaValue，无法新增";
            var objectId = NewRoute("r");
            var id = (int)PutMeta(Route, objectId, "k", "v")["TravelMetaId"];
            // ObjectKind All counts as no kind and is refused, and an empty MetaValue counts as a
            // missing key or value.
            Assert.Equal(noKind, (string)PutMeta(All, 1, "k", "v")["Message"]);
            Assert.Equal(noKey, (string)PutMeta(Route, 1, "k", "")["Message"]);
            var url = $"travelmeta/{id}";
            // Appending "1" changes the digits, e.g. id 5 becomes 51, so the URL id no longer
            // matches the body's.
            Assert.Equal("提供的 TravelMetaId 不一致！放弃更新", (string)Call(Post, url + "1", new { TravelMetaId = id })["Message"]);
            // POST applies the same checks as PUT: an omitted ObjectKind binds to 0, which is All,
            // and an omitted MetaKey is refused.
            Assert.Equal(noKind, (string)Call(Post, url, new { TravelMetaId = id, MetaKey = "k", MetaValue = "v" })["Message"]);
            Assert.Equal(noKey, (string)Call(Post, url, new { TravelMetaId = id, ObjectKind = Route, MetaValue = "v" })["Message"]);
            Call(Post, url, new { TravelMetaId = id, ObjectKind = Route, ObjectId = objectId, MetaKey = "k", MetaValue = "w" });
            Assert.Equal("w", (string)Read($"travelmeta/route/{objectId}").Single()["MetaValue"]);
        }

        [Fact]
        public void Meta_Deletes()
        {
            var id = NewRoute("r");
            var one = (int)PutMeta(Route, id, "a", "1")["TravelMetaId"];
            PutMeta(Route, id, "b", "2");
            PutMeta(Route, id, "c", "3");
            PutMeta(Scenery, id, "a", "4");
            // Trace: a is deleted by id (1), b by route and key (1), leaving only c, which the
            // route-wide delete then removes (1); the scenery-kind row a is deleted on its own
            // (1).
            Assert.Equal(1, (int)Call(Delete, $"travelmeta/{one}"));
            Assert.Equal(1, (int)Call(Delete, $"travelmeta/route/{id}?key=b"));
            Assert.Equal("c", (string)Read($"travelmeta/route/{id}").Single()["MetaKey"]);
            Assert.Equal(1, (int)Call(Delete, $"travelmeta/route/{id}"));
            Assert.Equal(1, (int)Call(Delete, $"travelmeta/scenery/{id}"));
            Assert.Empty(Read($"travelmeta/scenery/{id}"));
        }
    }
}
