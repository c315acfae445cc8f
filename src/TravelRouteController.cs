/*
 * Serves CRUD endpoints for travel routes. Each action opens a Write-position database handle from
 * TravelDbContext, passes it to one TravelDbContext call and disposes it before returning. Post
 * updates or inserts an entity whose RouteId matches the URL id. Put clears the id before the same
 * update-or-insert call, and Delete removes a route by id.
 */
using System.Transactions;
using System.Collections.Generic;
using System.Net.Http;
using System.Web.Http;

using TravelEntities;
using TravelEntities.Extersions;
using TravelDAL;
using NPoco;
using System.Data.SqlClient;

namespace TravelWeb.Controllers
{
    [RoutePrefix("api/travelroute")]
    public class TravelRouteController : ApiController
    {
        // GET api/<controller>
        public IEnumerable<TravelRouteEntity> Get()
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                return TravelDbContext.ReadRouteList(poco);
            }
        }

        // GET api/<controller>/5
        public TravelRouteEntity Get(int id)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // The int id is converted with ToDbInt before the lookup, and like the writes, the
                // reads use the Write handle.
                return TravelDbContext.ReadRoute(poco, id.ToDbInt());
            }
        }

        // POST api/<controller>
        [HttpPost]
        public HttpResponseMessage Post(int id, [FromBody] TravelRouteEntity value)
        {
            // When the URL id and the body RouteId differ, nothing is written and the error
            // dictionary is returned as the body with the default success status.
            if (id != value.RouteId)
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
                var ret = TravelDbContext.UpdateOrInsertRoute(poco, value);
                return Request.CreateResponse(ret);
            }
        }

        // PUT api/<controller>/5
        [HttpPut]
        public HttpResponseMessage Put([FromBody] TravelRouteEntity value)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Zeroing RouteId discards any client-supplied id, and the request object itself
                // is returned rather than the call's result.
                value.RouteId = 0;
                TravelDbContext.UpdateOrInsertRoute(poco, value);

                return Request.CreateResponse(value);
            }
        }


        // DELETE api/<controller>/5
        [HttpDelete]
        public HttpResponseMessage Delete(int id)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // The reply is always true once DeleteRoute returns, whatever it reports; an
                // exception from it propagates instead.
                TravelDbContext.DeleteRoute(poco, id.ToDbInt());
                    return Request.CreateResponse(true);
            }
        }
    }
}
