/*
 * Serves MVC form pages that turn query-string input into a JSON body, post it back to this site's
 * own Web API endpoints, and show the raw reply. Each action copies its parameters into ViewData
 * and takes the line description from the route id. When no tag name is given, it looks the tag up
 * in Setup.ini under a section for that page and marks the tag field read-only. A post is sent
 * only when the page's required fields are present; otherwise the page shows "format error".
 * fnSendRequestJSON makes the HTTP call for all four pages.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using RestSharp;
using RestSharp.Serializers;
using RestSharp.Deserializers;
using RestSharp.Authenticators;

namespace AMESRestful.Controllers
{
    public class MESInfo_ViewController : Controller
    {
        public class ini_para
        {
            public string ProjName;
            public string NodeName;
            public string UserName;
            public string Password;
            public string BasicAuth;
        }

        // GET: MESInfo_View
        //to index.cshtml
        public ActionResult Index()
        {
            return View();
        }

        public ActionResult Q_Input(string id=null, string TagName=null, string LINE_DESC=null, string WIP_NO=null, string PN=null, string LOT=null, string SIDE=null, string TOTAL_QTY=null, string FAIL_QTY=null)
        {
            //Initial view value
            ViewData["POST_MSG_Q"] = "";
            // An empty TagName from the form is treated as absent, so the Setup.ini lookup below
            // can fill it.
            ViewData["TagName_Q"] = TagName == "" ? null : TagName;

            // The route id always replaces any LINE_DESC query value.
            LINE_DESC = id;
            ViewData["LINE_DESC_Q"] = LINE_DESC;

            ViewData["WIP_NO_Q"] = WIP_NO;
            ViewData["PN_Q"] = PN;
            ViewData["LOT_Q"] = LOT;
            ViewData["SIDE_Q"] = SIDE;
            ViewData["TOTAL_QTY_Q"] = TOTAL_QTY;
            ViewData["FAIL_QTY_Q"] = FAIL_QTY;

            string iniPath = AppDomain.CurrentDomain.BaseDirectory + "Setup.ini";
            CIniFile ini = new CIniFile(iniPath);

            if (id != null)
            {
                if (ViewData["TagName_Q"] == null)
                {
                    // Maps the line to a tag: with id "L1" this reads key L1 of section
                    // Line_Tag_Mapping_Q. The read-only flag locks the tag field in the view.
                    ViewData["TagName_Q"] = ini.IniReadValue("Line_Tag_Mapping_Q", id);

                    ViewData["TEXT_READONLY_Q"] = "true";
                }
                else
                {
                    ViewData["TagName_Q"] = TagName;
                }
            }
            else
            {
                // Without a line id no tag is sent, even if one was typed.
                ViewData["TagName_Q"] = null;
            }

            // The JSON object is wrapped in single quotes, so it reaches the api controller as one
            // JSON string, which binds to its string value parameter and is parsed there. Values
            // are concatenated as given, and null ViewData entries become empty text.
            string sBody = "'{\"TagName\":\"" + ViewData["TagName_Q"] + "\",\"TagInfo\":[{\"LINE_DESC\":\""
                + ViewData["LINE_DESC_Q"] + "\",\"WIP_NO\":\""
                + ViewData["WIP_NO_Q"] + "\",\"PN\":\""
                + ViewData["PN_Q"] + "\",\"LOT\":\""
                + ViewData["LOT_Q"] + "\",\"SIDE\":\""
                + ViewData["SIDE_Q"] + "\",\"TOTAL_QTY\":\""
                + ViewData["TOTAL_QTY_Q"] + "\",\"FAIL_QTY\":\""
                + ViewData["FAIL_QTY_Q"] + "\",}]}'";

            //post

            if (ViewData["LINE_DESC_Q"] != null && ViewData["WIP_NO_Q"] != null && ViewData["SIDE_Q"] != null && ViewData["TOTAL_QTY_Q"] != null && ViewData["FAIL_QTY_Q"] != null)
            {
                // Sent only when the line, WIP_NO, SIDE and both quantities were supplied;
                // TagName, PN and LOT may be missing.
                string sreturn = fnSendRequestJSON(sBody, "mesinfo_Q");

                ViewData["POST_MSG_Q"] = sreturn;
            }
            else
            {
                ViewData["POST_MSG_Q"] = "format error";
            }


            return View();
        }

        public ActionResult A_Input(string id = null, string TagName = null,
                                    string UPLOAD_TYPE = null, string LINE_DESC = null, string WIP_NO = null, string PN = null,
                                    string LOT = null, string PLAN_QTY = null,
                                    string SIDE = null, string START_TIME = null, string END_TIME = null, string STD_WORK_TIME = null)
        {

            ViewData["POST_MSG_A"] = "";
            ViewData["TagName_A"] = TagName == "" ? null : TagName;

            LINE_DESC = id;
            ViewData["LINE_DESC_A"] = LINE_DESC;

            ViewData["UPLOAD_TYPE_A"] = UPLOAD_TYPE;
            ViewData["WIP_NO_A"] = WIP_NO;
            ViewData["PN_A"] = PN;
            ViewData["LOT_A"] = LOT;
            ViewData["PLAN_QTY_A"] = PLAN_QTY;
            ViewData["SIDE_A"] = SIDE;
            ViewData["START_TIME_A"] = START_TIME;
            ViewData["END_TIME_A"] = END_TIME;
            ViewData["STD_WORK_TIME_A"] = STD_WORK_TIME;

            string iniPath = AppDomain.CurrentDomain.BaseDirectory + "Setup.ini";
            CIniFile ini = new CIniFile(iniPath);

            if (id != null)
            {
                if (ViewData["TagName_A"] == null)
                {
                    ViewData["TagName_A"] = ini.IniReadValue("Line_Tag_Mapping_A", id);

                    ViewData["TEXT_READONLY_A"] = "true";
                }
                else
                {
                    ViewData["TagName_A"] = TagName;
                }
            }
            else
            {
                ViewData["TagName_A"] = null;
            }

            //default string
            if (ViewData["START_TIME_A"] == null)
            {
                // When no START_TIME is given, the current local time in round-trip format is used
                // instead, so a start time is always present in the body.
                ViewData["START_TIME_A"] = DateTime.Now.ToString("o");
            }

            string sBody = "'{\"TagName\":\"" + ViewData["TagName_A"] + "\",\"TagInfo\":[{\"UPLOAD_TYPE\":\""
                + ViewData["UPLOAD_TYPE_A"] + "\",\"LINE_DESC\":\""
                + ViewData["LINE_DESC_A"] + "\",\"WIP_NO\":\""
                + ViewData["WIP_NO_A"] + "\",\"PN\":\""
                + ViewData["PN_A"] + "\",\"LOT\":\""
                + ViewData["LOT_A"] + "\",\"PLAN_QTY\":\""
                + ViewData["PLAN_QTY_A"] + "\",\"SIDE\":\""
                + ViewData["SIDE_A"] + "\",\"START_TIME\":\""
                + ViewData["START_TIME_A"] + "\",\"END_TIME\":\""
                + ViewData["END_TIME_A"] + "\",\"STD_WORK_TIME\":\""
                + ViewData["STD_WORK_TIME_A"] + "\",}]}'";

            //post
            if (ViewData["UPLOAD_TYPE_A"] != null && ViewData["LINE_DESC_A"] != null && ViewData["WIP_NO_A"] != null && ViewData["PLAN_QTY_A"] != null && ViewData["SIDE_A"] != null && ViewData["STD_WORK_TIME_A"] != null)
            {
                // Requires UPLOAD_TYPE, the line, WIP_NO, PLAN_QTY, SIDE and STD_WORK_TIME.
                // START_TIME is always set by this point, while END_TIME, PN and LOT are optional.
                string sreturn = fnSendRequestJSON(sBody, "mesinfo_A");

                ViewData["POST_MSG_A"] = sreturn;
            }
            else
            {
                ViewData["POST_MSG_A"] = "format error";
            }

            return View();

        }
        // GET: MESInfo_View/Quality_Defect
        public ActionResult Quality_Defect(string id = null, string QD_CODE = null, string TagName = null)
        {
            // Quality defects and equipment errors share the Line_Tag_Mapping_E section and post
            // the same ERR_CODE body to api/ErrorCode.
            ViewData["QD_CODE"] = QD_CODE;
            ViewData["LINE_DESC_E"] = id;
            ViewData["TagName_E"] = TagName == "" ? null : TagName;

            string iniPath = AppDomain.CurrentDomain.BaseDirectory + "Setup.ini";
            CIniFile ini = new CIniFile(iniPath);

            if (id != null)
            {
                if (ViewData["TagName_E"] == null)
                {
                    ViewData["TagName_E"] = ini.IniReadValue("Line_Tag_Mapping_E", id);
                    ViewData["TEXT_READONLY_QD"] = "true";
                }
                else
                {
                    ViewData["TagName_E"] = TagName;
                }
            }
            else
            {
                ViewData["TagName_E"] = null;
            }

            string sBody = "'{\"TagName\":\"" + ViewData["TagName_E"] + "\",\"TagInfo\":[{\"ERR_CODE\":\"" + ViewData["QD_CODE"] + "\",}]}'";

            //post

            if (ViewData["LINE_DESC_E"] != null && ViewData["TagName_E"] != null)
            {
                // Needs a line and a tag. QD_CODE may be null, in which case an empty code is
                // sent.
                string sreturn = fnSendRequestJSON(sBody, "ErrorCode");

                ViewData["POST_MSG_E"] = sreturn;
            }
            else
            {
                ViewData["POST_MSG_E"] = "format error";
            }


            return View();

        }
        // GET: MESInfo_View/Equipment_Error
        public ActionResult Equipment_Error(string id = null, string EE_CODE = null, string TagName = null, string Equipment_code_temp = null, string Equipment_code = null)
        {
            ViewData["EE_CODE"] = EE_CODE;
            ViewData["LINE_DESC_EE"] = id;
            ViewData["TagName_EE"] = TagName == "" ? null : TagName;

            // Carries the previous page's equipment code through as EE_CODE_TEMP.
            ViewData["EE_CODE_TEMP"] = Equipment_code_temp;

            string iniPath = AppDomain.CurrentDomain.BaseDirectory + "Setup.ini";
            CIniFile ini = new CIniFile(iniPath);



            if (id != null)
            {
                if (ViewData["TagName_EE"] == null)
                {
                    ViewData["TagName_EE"] = ini.IniReadValue("Line_Tag_Mapping_E", id);
                   
                    ViewData["TEXT_READONLY_EE"] = "true";
                }
                else
                {
                    ViewData["TagName_EE"] = TagName;                    
                }
            }
            else
            {
                ViewData["TagName_EE"] = null;
            }



            // An error code equal to the equipment code is reported as "NO_ERR": EE_CODE "E12"
            // with Equipment_code "E12" sends NO_ERR. Two nulls also compare equal, so NO_ERR is
            // sent in that case too.
            if (EE_CODE == Equipment_code) { 
                ViewData["EE_CODE"] = "NO_ERR"; 
                EE_CODE = "NO_ERR"; 
            }
            
            string sBody = "'{\"TagName\":\"" + ViewData["TagName_EE"] + "\",\"TagInfo\":[{\"ERR_CODE\":\"" + ViewData["EE_CODE"] + "\",}]}'";


            //post
            if (ViewData["EE_CODE"] != null && ViewData["TagName_EE"] != null)
            {
                string sreturn = fnSendRequestJSON(sBody, "ErrorCode");

                ViewData["POST_MSG_EE"] = sreturn;
            }
            else
            {
                ViewData["POST_MSG_EE"] = "format error";
            }

            // Set after the post so the page shows this request's equipment code as the next
            // EE_CODE_TEMP.
            ViewData["EE_CODE_TEMP"] = Equipment_code;


            return View();

        }

        /// <summary>
        /// Posts sBody synchronously as application/json to api/{info_type} on the host that served
        /// this request, and returns the reply body text as received.
        /// </summary>
        public string fnSendRequestJSON(string sBody, string info_type)
        {
            string serviceUrl = "http://" + Request.Url.Authority + "//api/" + info_type;

            var client = new RestClient(serviceUrl);
            
            var req = new RestRequest(Method.POST);

            req.AddHeader("Content-Type", "application/json");
            req.AddParameter("application/json", sBody, ParameterType.RequestBody);

            var response = client.Execute(req);

            return response.Content;
        }
    }

}
