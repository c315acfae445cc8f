/*
 * Provides scenery endpoints for the full list, a single lookup, lists filtered by route id, by a
 * latitude/longitude/r query or by name, plus create, update and delete. Each action gets a
 * Write-position handle from TravelDbContext, calls one overload of its read or write methods, and
 * disposes the handle when the using block ends. The three filtered lists all call
 * ReadSceneryList, and the overload chosen by argument types decides which filter applies.
 */
using System.Transactions;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

using TravelEntities;
using TravelEntities.Extersions;
using TravelDAL;
using NPoco;
using TravelExternals;

namespace TravelWeb.Controllers
{
    [RoutePrefix("api/travelscenery")]
    public class TravelSceneryController : ApiController
    {
        // GET api/<controller>
        public IEnumerable<TravelSceneryEntity> Get()
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                return TravelDbContext.ReadSceneryList(poco);
            }
        }

        // GET api/<controller>/5
        public TravelSceneryEntity Get(int id)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                return TravelDbContext.ReadScenery(poco, id.ToDbInt());
            }
        }

        /// <summary>
        /// Lists the sceneries belonging to the given route id, which is passed as a plain int
        /// without ToDbInt.
        /// </summary>
        [Route("route/{routeId}")]
        public IList<TravelSceneryEntity> GetSceneryListByRouteId(int routeId)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                return TravelDbContext.ReadSceneryList(poco, routeId);
            }

        }


        /// <summary>
        /// lat, lng and r come from the query string and go unchanged to the coordinate overload of
        /// ReadSceneryList; this action does no range checks.
        /// </summary>
        [Route("coordinate")]
        public IList<TravelSceneryEntity> GetSceneryListByCoordinate(double lat, double lng, int r)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {

                return TravelDbContext.ReadSceneryList(poco, lat, lng, r);
            }
        }


        /// <summary>
        /// A GET carrying a sceneryName query value selects this overload, which hands the name to
        /// the string overload of ReadSceneryList.
        /// </summary>
        public IList<TravelSceneryEntity> Get(string sceneryName)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                return TravelDbContext.ReadSceneryList(poco, sceneryName);
            }
        }


        // POST api/<controller>
        public HttpResponseMessage Post(int id, [FromBody] TravelSceneryEntity value)
        {
            // If the URL id differs from the body SceneryId, nothing is saved and the error
            // dictionary is returned as the body with the default status.
            if (id != value.SceneryId)
            {
                var erroMsg = new Dictionary<string, object>
                {
                    { "Error", 400 },
                    { "Message", "提供的Id不一致！放弃更新" }
                };
                return Request.CreateResponse(erroMsg);
            }
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Unlike Put, the reply is the value UpdateOrInsertScenery returns.
                var newValue = TravelDbContext.UpdateOrInsertScenery(poco, value);

                return Request.CreateResponse(newValue);
            }
        }

        // PUT api/<controller>/5
        public HttpResponseMessage Put([FromBody] TravelSceneryEntity value)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // SceneryId is cleared so the shared update-or-insert call never receives a client
                // id; the request object is echoed back.
                value.SceneryId = 0;
                TravelDbContext.UpdateOrInsertScenery(poco, value);

                return Request.CreateResponse(value);
            }
        }


        // DELETE api/<controller>/5
        public HttpResponseMessage Delete(int id)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Returns DeleteScenery's result, unlike the route controller, which always
                // answers true.
                var result = TravelDbContext.DeleteScenery(poco, id.ToDbInt());
                return Request.CreateResponse(result);
            }
        }
    }
}
