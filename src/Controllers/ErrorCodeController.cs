/*
 * Receives an error-code record as a JSON string and appends it to a CSV log. It answers the tag
 * name and code, then queues one tag value for the background sender in TagValues to forward to
 * the SCADA server.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AMESRestful.Models;

namespace AMESRestful.Controllers
{
    public class ErrorCodeController : ApiController
    {
        private static TagValues cmTagValues;

        // POST: api/ErrorCode
        public HttpResponseMessage Post([FromBody]string value)
        {
            // The queue and file lock that TagValues uses are static, so this fresh instance
            // shares them with every other request and with the sender thread.
            cmTagValues = new TagValues();

            Directory.CreateDirectory(@"C:\Logs");

            //Write csv
            string fileLine = DateTime.Now.ToString() + " " + cmTagValues.fnCleanInput(value);
            cmTagValues.fnMESDataRecodWrite(@"C:\Logs\AMESRestfulReceive_E.csv", fileLine.Trim().ToUpper());

            // The whole body is upper-cased before parsing, so the lookups use upper-case names. A
            // client's TagName and TagInfo become TAGNAME and TAGINFO, and the values are
            // upper-cased too.
            JObject jo = JObject.Parse(value.ToUpper().Trim());
            string TAGNAME = jo["TAGNAME"].ToString();
            JToken code = jo.SelectToken("TAGINFO[0].ERR_CODE");
            // A missing first TAGINFO entry or ERR_CODE gives an empty code instead of an
            // exception.
            string ERR_CODE = code != null ? code.ToString() : "";

            var msg = new
            {
                TagName = TAGNAME,
                ERR_CODE = ERR_CODE,
                output1 = true,
                output2 = "success"
            };

            // One tag named after the record with index 0, e.g. LINE1_E(0). JsonConvert.ToString
            // quotes and escapes both strings.
            string RawData = "{\"Tags\":[{\"Name\":" + JsonConvert.ToString(TAGNAME + "(0)") + ",\"Value\":" + JsonConvert.ToString(ERR_CODE) + "}]}";
            cmTagValues.fnQuePush(RawData, TAGNAME + "(", new string[] { ERR_CODE }, 0);
            return Request.CreateResponse(HttpStatusCode.OK, msg);
        }
    }
}
