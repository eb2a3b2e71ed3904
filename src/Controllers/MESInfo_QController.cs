/*
 * Receives quality records over Web API. It logs each raw body to its own CSV file, reads seven
 * fixed fields from the first TAGINFO entry, replies with them, and queues them as indexed tags
 * through the shared TagValues instance. Parsing happens inline with no catch, so malformed input
 * throws out of Post instead of returning 400.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using AMESRestful.Models;

namespace AMESRestful.Controllers
{
    public class MESInfo_QController : ApiController
    {
        /// <summary>
        /// Shared by all requests; it is replaced at the start of each Post and then used by
        /// fnDataTranslate.
        /// </summary>
        private static TagValues cmTagValues;

        // GET: api/MESInfo_Q
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET: api/MESInfo_Q/5
        public string Get(int id)
        {
            return "value";
        }

        // POST: api/MESInfo_Q
        public HttpResponseMessage Post([FromBody]string value)
        {
            cmTagValues = new TagValues();

            string pathName = @"C:\Logs";
            if (!Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);
                Console.WriteLine("The directory {0} was created.", pathName);
            }

            //Write csv
            string fileLine = DateTime.Now.ToString() + " " + cmTagValues.fnCleanInput(value);
            cmTagValues.fnMESDataRecodWrite(@"C:\Logs\AMESRestfulReceive_Q.csv", fileLine.Trim().ToUpper());
            Console.Write(DateTime.Now.ToString() + " Data Record");

            // The body is uppercased before parsing so that mixed-case keys such as "TagName"
            // match "TAGNAME"; values are uppercased as well.
            JObject jo = JObject.Parse(value.ToUpper().Trim());
            // The opening parenthesis is added here, so fnDataTranslate adds only the index and
            // the closing one. For example, tag "L1" yields the names "L1(0)" through "L1(6)".
            string TAGNAME = jo["TAGNAME"].ToString() + "(";

            string TAGINFO = jo["TAGINFO"].ToString();

            JArray ary = (JArray)JsonConvert.DeserializeObject(TAGINFO);

            // Slot order matches TagInfoMapping and the reply fields, and missing fields become
            // empty strings.
            string[] sr = new string[7];
            string Paramater = "";
            string[] TagInfoMapping = new string[] {"LINE_DESC", "WIP_NO", "PN", "LOT","SIDE", "TOTAL_QTY", "FAIL_QTY"}; 
            for (int i = 0; i < TagInfoMapping.Length; i++)
            {
                Paramater = "TAGINFO[0]." + TagInfoMapping[i];
                JToken value2 = jo.SelectToken(Paramater);

                if (value2 != null)
                {
                    sr[i] = value2.ToString();
                }
                else
                {
                    sr[i] = "";
                }
            }

            var msg = new
            {
                
                LINE_DESC = sr[0],
                WIP_NO = sr[1],
                PN = sr[2],
                LOT = sr[3],
                SIDE = sr[4],
                TOTAL_QTY = sr[5],
                FAIL_QTY = sr[6],
                output1 = true,
                output2 = "success"
            };

            fnDataTranslate(sr, TAGNAME);
            return Request.CreateResponse(HttpStatusCode.OK, msg);
        }

        /// <summary>
        /// Builds the same tag JSON as the A controller, except that Device already ends with "(".
        /// Exceptions are swallowed, so the reply still reports success.
        /// </summary>
        void fnDataTranslate(string[] InputArray, string Device)
        {
            try
            {
                string RawData = "{\"Tags\":[";
                for (int i = 0; i < InputArray.Length; i++)
                {
                    RawData = RawData + "{\"Name\":" + JsonConvert.ToString(Device + i.ToString() + ")") + ",\"Value\":" + JsonConvert.ToString(InputArray[i]) + "}";
                    if (i != InputArray.Length - 1)
                    {
                        RawData = RawData + ", ";
                    }
                }
                RawData = RawData + "]}";
                cmTagValues.fnQuePush(RawData, Device, InputArray, 0);
            }
            catch
            {
            }
        }

        // PUT: api/MESInfo_Q/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE: api/MESInfo_Q/5
        public void Delete(int id)
        {
        }
    }
}
