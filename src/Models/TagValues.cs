using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using AMESRestful.Controllers;
using RestSharp;
using RestSharp.Authenticators;

namespace AMESRestful.Models
{
    public class TagValues
    {
        // One record waiting for the SCADA server; FailCount counts the sends it refused.
        public class QueItem
        {
            public string RawData;
            public string Device;
            public string[] InputArray;
            public int FailCount;
        }

        private static readonly CIniFile ini = new CIniFile(AppDomain.CurrentDomain.BaseDirectory + "Setup.ini");
        private static readonly object fileLock = new object();

        public static MESInfo_ViewController.ini_para TagValues_ini = new MESInfo_ViewController.ini_para
        {
            ProjName = ini.IniReadValue("SCADA_Server", "ProjName"),
            NodeName = ini.IniReadValue("SCADA_Server", "NodeName"),
            UserName = ini.IniReadValue("SCADA_Server", "UserName"),
            Password = ini.IniReadValue("SCADA_Server", "Password"),
            BasicAuth = ini.IniReadValue("SCADA_Server", "BasicAuth")
        };

        public static ConcurrentQueue<QueItem> myQueue = new ConcurrentQueue<QueItem>();

        // The received text as one line of the CSV log
        public string fnCleanInput(string input)
        {
            return input.Replace("\r", "").Replace("\n", "");
        }

        public void fnMESDataRecodWrite(string path, string line)
        {
            lock (fileLock)
            {
                File.AppendAllText(path, line + Environment.NewLine);
            }
        }

        public void fnQuePush(string RawData, string Device, string[] InputArray, int FailCount)
        {
            myQueue.Enqueue(new QueItem { RawData = RawData, Device = Device, InputArray = InputArray, FailCount = FailCount });
        }

        // Started with the application: sends the queued items to the SCADA server in order.
        // An item that the server refuses stays first in the queue, its FailCount raised, and is sent again later.
        public static void fnQueSend()
        {
            var client = new RestClient(ini.IniReadValue("SCADA_Server", "TagUrl") + TagValues_ini.ProjName);
            client.Authenticator = new HttpBasicAuthenticator(TagValues_ini.UserName, TagValues_ini.Password);
            while (true)
            {
                QueItem item;
                if (!myQueue.TryPeek(out item))
                {
                    Thread.Sleep(200);
                    continue;
                }
                var req = new RestRequest(Method.POST);
                req.AddParameter("application/json", item.RawData, ParameterType.RequestBody);
                if (client.Execute(req).IsSuccessful)
                {
                    myQueue.TryDequeue(out item);
                }
                else
                {
                    item.FailCount++;
                    Thread.Sleep(1000);
                }
            }
        }
    }
}
