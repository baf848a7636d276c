/*
 * Wraps four calls on the WebService1 proxy, two for orders and two for appointments, turning each
 * string reply into a JObject. Every method builds its own proxy, passes its arguments through
 * unchanged and keeps no state.
 */
using GalveTro.com.ralrabex.bizapi;
using Newtonsoft.Json;

namespace GalveTro
{
    public class WebService
    {
        /// <summary>
        /// 未打印订单
        /// </summary>
        public Newtonsoft.Json.Linq.JObject OrdersAutoPrintingQuery(string branchId, string authCode, string isOnlineOrder)
        {
            WebService1 webService = new WebService1();
            // DeserializeObject turns the reply into a JToken, ToString writes it back as JSON,
            // and JObject.Parse reads it again. A reply whose top level isn't a JSON object makes
            // JObject.Parse throw.
            return Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(webService.OrderAutoPrintingQuery(branchId, authCode, isOnlineOrder)).ToString());
        }

        /// <summary>
        /// 上报订单打印记录
        /// </summary>
        public Newtonsoft.Json.Linq.JObject OrdersAutoPrintingUpdateTimes(string branchId, string authCode, string lastCreateTime)
        {
            WebService1 webService = new WebService1();
            // lastCreateTime is forwarded as a plain string with no format check here.
            return Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(webService.OrdersAutoPrintingUpdateTimes(branchId, authCode, lastCreateTime)).ToString());
        }


        /// <summary>
        /// 预约单未打印
        /// </summary>
        public Newtonsoft.Json.Linq.JObject ApptsAutoPrintingQuery(string branchId, string authCode)
        {
            WebService1 webService = new WebService1();
            // Unlike the order query, this call takes no online-order flag.
            return Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(webService.ApptAutoPrintingQuery(branchId, authCode)).ToString());
        }

        /// <summary>
        /// 预约单上报记录
        /// </summary>
        public Newtonsoft.Json.Linq.JObject ApptsAutoPrintingUpdateTimes(string branchId, string authCode, string lastCreateTime)
        {
            WebService1 webService = new WebService1();
            return Newtonsoft.Json.Linq.JObject.Parse(JsonConvert.DeserializeObject(webService.ApptAutoPrintingUpdateTimes(branchId, authCode, lastCreateTime)).ToString());
        }
    }
}
