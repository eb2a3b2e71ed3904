/*
 * Receives production records over Web API, logs each raw body to a CSV file, reads ten fixed
 * fields from the first TAGINFO entry, and queues them as indexed tags. Both Post actions take the
 * same path: log the body, uppercase and parse it, run fnTagAnalysis, build the reply, then call
 * fnDataTranslate to hand the tag JSON to the shared TagValues instance. The static cmTagValues is
 * replaced at the start of every Post and read afterwards by fnDataTranslate, so that order
 * matters. Get returns fixed values, and Put and Delete do nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using AMESRestful.Models;

namespace AMESRestful.Controllers
{
    public class MESInfo_AController : ApiController
    {
        /// <summary>
        /// Static, so one instance is shared by all requests to this controller type, and each Post
        /// replaces it before using it.
        /// </summary>
        private static TagValues cmTagValues;

        // GET: api/MESInfo_A
        public IEnumerable<string> Get()
        {
            return new string[] { "value1", "value2" };
        }

        // GET: api/MESInfo_A/5
        public string Get(int id)
        {
            return "value";
        }
        /// <summary>
        /// Binds the whole body as one JSON string, which is the form the view pages send, and uses
        /// that string for both the log line and the parse.
        /// </summary>
        public HttpResponseMessage Post([FromBody]string value)
        {
            // Must be created before the fnCleanInput call and before fnDataTranslate, because
            // both go through this field.
            cmTagValues = new TagValues();

            string pathName = @"C:\Logs";
            // Makes sure the log folder exists before the CSV append below writes into it.
            if (!Directory.Exists(pathName))
            {
                Directory.CreateDirectory(pathName);
                Console.WriteLine("The directory {0} was created.", pathName);
            }

            //Write csv
            string fileLine = DateTime.Now.ToString() + " " + cmTagValues.fnCleanInput(value);
            cmTagValues.fnMESDataRecodWrite(@"C:\Logs\AMESRestfulReceive_A.csv", fileLine.Trim().ToUpper());
            Console.Write(DateTime.Now.ToString() + " Data Record");
                 
            // Uppercasing the body lets a client send "TagName" and "TagInfo" and still match the
            // "TAGNAME" and "TAGINFO" lookups, but it also uppercases every value. Invalid JSON
            // throws here, outside fnTagAnalysis's catch.
            JObject jo = JObject.Parse(value.ToUpper().Trim());

            Analysis_elments Anly = fnTagAnalysis(jo);
            // fnTagAnalysis returns null when anything inside it fails, such as a missing TAGNAME
            // or TAGINFO. That case is answered with 400 and output1 false.
            if (Anly == null) return Request.CreateResponse(HttpStatusCode.BadRequest, new { output1 = false, output2 = "fail" });

            string ProjName = TagValues.TagValues_ini.ProjName;
            string NodeName = TagValues.TagValues_ini.NodeName;

            // QueCount is read before fnDataTranslate pushes this record, so it is the queue
            // length as found on arrival. The ten array slots follow the order of TagInfoMapping
            // in fnTagAnalysis.
            var msg = new
            {
                TagName = Anly.elment_Name,
                QueCount = TagValues.myQueue.Count,
                UPLOAD_TYPE = Anly.elment_Array[0],
                LINE_DESC = Anly.elment_Array[1],
                WIP_NO = Anly.elment_Array[2],
                PN = Anly.elment_Array[3],
                LOT = Anly.elment_Array[4],
                PLAN_QTY = Anly.elment_Array[5],
                SIDE = Anly.elment_Array[6],
                START_TIME = Anly.elment_Array[7],
                END_TIME = Anly.elment_Array[8],
                STD_WORK_TIME = Anly.elment_Array[9],
                ProjName = ProjName,
                NodeName = NodeName,
                output1 = true,
                output2 = "success"
            };
            fnDataTranslate(Anly.elment_Array, Anly.elment_Name);
            return Request.CreateResponse(HttpStatusCode.OK, msg);
        }

        /// <summary>
        /// Serializes the values as {"Tags":[{"Name":"DEV(0)","Value":"..."}, ...]}, naming each
        /// tag by the device plus its zero-based slot; JsonConvert.ToString quotes and escapes each
        /// name and value. Every exception, including any from fnQuePush, is swallowed, so the
        /// caller still answers success.
        /// </summary>
        void fnDataTranslate(string[] InputArray, string Device)
        {
            try
            {
                string RawData = "{\"Tags\":[";
                for (int i = 0; i < InputArray.Length; i++)
                {
                    RawData = RawData + "{\"Name\":" + JsonConvert.ToString(Device + "(" + i.ToString() + ")") + ",\"Value\":" + JsonConvert.ToString(InputArray[i]) + "}";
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

        /// <summary>
        /// Returns the tag name and a ten-slot array filled from TAGINFO[0], with missing fields
        /// stored as empty strings. Returns null if any step throws.
        /// </summary>
        Analysis_elments fnTagAnalysis(JObject jo)
        {
            try
            {
                Analysis_elments Anly = new Analysis_elments();
                string TAGNAME = jo["TAGNAME"].ToString();
                string TAGINFO = jo["TAGINFO"].ToString();
                // TAGINFO must be a JSON array. An object or a scalar makes this cast throw, and
                // the whole analysis then returns null.
                JArray ary = (JArray)JsonConvert.DeserializeObject(TAGINFO);

                //Write Inpit array
                string[] sr = new string[10];
                string Paramater = "";
                string[] TagInfoMapping = new string[] {"UPLOAD_TYPE", "LINE_DESC", "WIP_NO", "PN", "LOT", "PLAN_QTY",
                    "SIDE", "START_TIME", "END_TIME", "STD_WORK_TIME" };
                for (int i = 0; i < TagInfoMapping.Length; i++)
                {
                    // Builds a SelectToken path such as "TAGINFO[0].LOT", so only the first
                    // element of the array is read.
                    Paramater = "TAGINFO[0]." + TagInfoMapping[i];
                    JToken value = jo.SelectToken(Paramater);
                    if (value != null)
                    {
                        // Slots 7 and 8 are START_TIME and END_TIME, which are normalized to
                        // round-trip ("o") format.
                        if (i == 7 || i == 8)
                        {
                            if (value.ToString() != string.Empty)
                            {
                                // By default JObject.Parse turns date-like strings into Date
                                // tokens, which are cast directly. Other text goes through
                                // DateTime.Parse, which throws on an unreadable time and makes the
                                // analysis return null.
                                DateTime time = value.Type == JTokenType.Date ? (DateTime)value : DateTime.Parse(value.ToString());
                                // A time with no offset has Kind Unspecified and its "o" form
                                // carries no offset, so "+08:00" is appended. A time parsed with
                                // an offset or Z already prints one and gets nothing extra.
                                sr[i] = time.ToString("o") + (time.Kind == DateTimeKind.Unspecified ? "+08:00" : "");
                            }
                            else
                            {
                                sr[i] = "";
                            }
                        }
                        else
                        {
                            sr[i] = value.ToString();
                        }
                    }
                    else
                    {
                        sr[i] = "";
                    }
                }

                Anly.elment_Name = TAGNAME;
                Anly.elment_Array = sr;
                return Anly;
            }
            catch
            {
                return null;
            }
        }

        // POST: api/MESInfo_A/JSON
        public HttpResponseMessage Post(string id, [FromBody]JObject value)
        {
            // Only the route id "json" (in any case) is accepted, and any other id gets 400. The
            // body arrives already parsed, so it is turned back into text to reuse the same
            // logging and uppercase parse as the string Post.
            if (id.ToUpper() == "JSON")
            {
                cmTagValues = new TagValues();

                string pathName = @"C:\Logs";
                if (!Directory.Exists(pathName))
                {
                    Directory.CreateDirectory(pathName);
                    Console.WriteLine("The directory {0} was created.", pathName);
                }

                //Write csv
                string fileLine = DateTime.Now.ToString() + " " + cmTagValues.fnCleanInput(value.ToString());
                cmTagValues.fnMESDataRecodWrite(@"C:\Logs\AMESRestfulReceive_A.csv", fileLine.Trim().ToUpper());
                Console.Write(DateTime.Now.ToString() + " Data Record");

                JObject jo = JObject.Parse(value.ToString().ToUpper().Trim());

                Analysis_elments Anly = fnTagAnalysis(jo);
                if (Anly == null) return Request.CreateResponse(HttpStatusCode.BadRequest, new { output1 = false, output2 = "fail" });

                string ProjName = TagValues.TagValues_ini.ProjName;
                string NodeName = TagValues.TagValues_ini.NodeName;

                var msg = new
                {
                    TagName = Anly.elment_Name,
                    QueCount = TagValues.myQueue.Count,
                    UPLOAD_TYPE = Anly.elment_Array[0],
                    LINE_DESC = Anly.elment_Array[1],
                    WIP_NO = Anly.elment_Array[2],
                    PN = Anly.elment_Array[3],
                    LOT = Anly.elment_Array[4],
                    PLAN_QTY = Anly.elment_Array[5],
                    SIDE = Anly.elment_Array[6],
                    START_TIME = Anly.elment_Array[7],
                    END_TIME = Anly.elment_Array[8],
                    STD_WORK_TIME = Anly.elment_Array[9],
                    ProjName = ProjName,
                    NodeName = NodeName,
                    output1 = true,
                    output2 = "success"
                };
                fnDataTranslate(Anly.elment_Array, Anly.elment_Name);
                return Request.CreateResponse(HttpStatusCode.OK, msg);
            }
            else
            {
                var msg = new
                {
                    output1 = false,
                    output2 = "fail"
                };

                return Request.CreateResponse(HttpStatusCode.BadRequest, msg);
            }
        }

        // PUT: api/MESInfo_A/5
        public void Put(int id, [FromBody]string value)
        {
        }

        // DELETE: api/MESInfo_A/5
        public void Delete(int id)
        {
        }
    }
}
