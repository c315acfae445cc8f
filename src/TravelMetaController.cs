/*
 * Exposes HTTP endpoints that read, create, update and delete meta key/value records attached to
 * routes and sceneries. Each action opens its own database handle through TravelDbContext and
 * disposes it once the response is built. The route/{id} and scenery/{id} templates serve both GET
 * and DELETE, told apart by the verb. Both take an optional key query value that narrows the work
 * to one MetaKey when present. Post and Put validate the incoming entity first and, when a check
 * fails, reply with an error dictionary without touching the database. When the checks pass, both
 * go through the same update-or-insert call.
 */
using System.Transactions;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using TravelEntities;
using TravelDAL;
using NPoco;
using TravelExternals;

namespace TravelWeb.Controllers
{
    /// <summary>
    /// Only the actions with their own Route attribute use this prefix; Post, Put and Delete here
    /// carry no Route attribute, so it does not apply to them.
    /// </summary>
    [RoutePrefix("api/travelmeta")]
    public class TravelMetaController : ApiController
    {
        [Route("route/{id}")]
        public HttpResponseMessage GetTravelRouteMetaList(int id, string key = "")
        {
            // Every action opens the handle with the Write position, reads included, and the using
            // block disposes it after the response object is created.
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // A null or empty key selects the overload without a key, which reads the whole
                // meta list for route id; any other key is passed on to narrow the list.
                if (string.IsNullOrEmpty(key))
                    return Request.CreateResponse(TravelDbContext.ReadTravelRouteMetaList(poco, id));
                else
                    return Request.CreateResponse(TravelDbContext.ReadTravelRouteMetaList(poco, id, key));
            }
        }

        [Route("scenery/{id}")]
        public HttpResponseMessage GetTravelSceneryMetaList(int id, string key = "")
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Same key rule as the route list, applied to scenery metadata.
                if (string.IsNullOrEmpty(key))
                    return Request.CreateResponse(TravelDbContext.ReadTravelSceneryMetaList(poco, id));
                else
                    return Request.CreateResponse(TravelDbContext.ReadTravelSceneryMetaList(poco, id, key));
            }
        }


        // POST api/<controller>
        public HttpResponseMessage Post(int id, [FromBody] TravelMetaEntity value)
        {
            // The id from the URL must equal the body's TravelMetaId, so id 7 with TravelMetaId 8
            // stops here. The error goes back through CreateResponse, so the HTTP status is the
            // default success status and the 400 appears only in the body.
            if (id != value.TravelMetaId)
            {
                var erroMsg = new Dictionary<string, object>
                {
                    { "Error", 400 },
                    { "Message", "提供的 TravelMetaId 不一致！放弃更新" }
                };
                return Request.CreateResponse(erroMsg);
            }

            // ObjectKind All names no single entity type, so a record carrying it is refused.
            if (value.ObjectKind == TravelMetaKindConst.All)
            {
                // Here and in the next check, Error holds the string "400", while the id check
                // above uses the integer 400.
                var erroMsg = new Dictionary<string, object>
                {
                    { "Error", "400" },
                    { "Message", "没有指定实体对象类型，无法新增" }
                };
                return Request.CreateResponse(erroMsg);
            }

            // Both MetaKey and MetaValue must be non-empty; a null or empty value in either one
            // rejects the request.
            if (string.IsNullOrEmpty(value.MetaKey) || string.IsNullOrEmpty(value.MetaValue))
            {
                var erroMsg = new Dictionary<string, object>
                {
                    { "Error", "400" },
                    { "Message", "没有指定MetaKey或MetaValue，无法新增" }
                };
                return Request.CreateResponse(erroMsg);
            }

            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // The reply carries what UpdateOrInsertTravelMeta returns, unlike Put, which
                // echoes its input.
                var newValue = TravelDbContext.UpdateOrInsertTravelMeta(poco, value);
                return Request.CreateResponse(newValue);
            }
        }

        // PUT api/<controller>/5
        public HttpResponseMessage Put([FromBody] TravelMetaEntity value)
        {
            // Put repeats Post's kind and key/value checks but has no id to compare, because the
            // id is cleared below.
            if (value.ObjectKind == TravelMetaKindConst.All)
            {
                var erroMsg = new Dictionary<string, object>
                {
                    { "Error", "400" },
                    { "Message", "没有指定实体对象类型，无法新增" }
                };
                return Request.CreateResponse(erroMsg);
            }

            if (string.IsNullOrEmpty(value.MetaKey) || string.IsNullOrEmpty(value.MetaValue))
            {
                var erroMsg = new Dictionary<string, object>
                {
                    { "Error", "400" },
                    { "Message", "没有指定MetaKey或MetaValue，无法新增" }
                };
                return Request.CreateResponse(erroMsg);
            }

            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Clearing TravelMetaId discards any id the client sent, so the shared
                // update-or-insert call always receives 0 as the id.
                value.TravelMetaId = 0;
                TravelDbContext.UpdateOrInsertTravelMeta(poco, value);

                // The response is the request object itself; the call's return value is dropped.
                return Request.CreateResponse(value);
            }
        }


        // DELETE api/<controller>/5
        public HttpResponseMessage Delete(int id)
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Deletes one record by its own meta id and returns whatever DeleteTravelMeta
                // reports.
                var ret = TravelDbContext.DeleteTravelMeta(poco, id);

                return Request.CreateResponse(ret);
            }
        }

        [Route("route/{id}")]
        public HttpResponseMessage DeleteTravelRouteMetaList(int id, string key = "")
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Without a key, all metadata of kind Route for this id is deleted; with a key,
                // only the entries under that key are deleted.
                if (string.IsNullOrEmpty(key))
                {
                    var ret = TravelDbContext.DeleteTravelMeta(poco, TravelMetaKindConst.Route, id);
                    return Request.CreateResponse(ret);
                }
                else
                {
                    var ret = TravelDbContext.DeleteTravelMeta(poco, TravelMetaKindConst.Route, id, key);
                    return Request.CreateResponse(ret);
                }
            }
        }

        [Route("scenery/{id}")]
        public HttpResponseMessage DeleteTravelSceneryMetaList(int id, string key = "")
        {
            using (var poco = TravelDbContext.GetPocoDb(UseDbPostionConst.Write))
            {
                // Mirrors the route delete, using kind Scenery.
                if (string.IsNullOrEmpty(key))
                {
                    var ret = TravelDbContext.DeleteTravelMeta(poco, TravelMetaKindConst.Scenery, id);
                    return Request.CreateResponse(ret);
                }
                else
                {
                    var ret = TravelDbContext.DeleteTravelMeta(poco, TravelMetaKindConst.Scenery, id, key);
                    return Request.CreateResponse(ret);
                }
            }
        }
        
    }
}
