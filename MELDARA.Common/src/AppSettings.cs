/*
 * Holds one user's application setting record and moves it through the web API connection named
 * "WEBAPI", with each URL built by appending the app name, user ID and setting name to a fixed
 * route. Value can carry a JSON object: DeserializeParameters unpacks it into Parameters, and
 * SerializeParameters writes Parameters back into Value. Edits to Parameters therefore reach the
 * server only after SerializeParameters and then SaveAppSetting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;

namespace MELDARA.Common
{
    public class AppSettings:WebApis
    {
        private static string apiRoute = "api/AppSettings/";
        //Properties
        public int  AppSettingID { get; set; }
        public string AppName { get; set; }
        public string UserID { get; set; }
        public string Setting { get; set; }
        public string  Value { get; set; }
        public Dictionary<string, string> Parameters;

        //return a list of app settings for a user
        public static List<AppSettings> GetAppSettings(string appname,string userid)
        {
            // The URL is route/appname/userid, for example "api/AppSettings/Notes/u1", and the
            // result of GetListAysnc is cast to List<AppSettings>.
            return (List<AppSettings>)WebApis.getConnection("WEBAPI").GetListAysnc<AppSettings>(AppSettings.apiRoute + appname + "/" + userid);
        }
        //return entire setting record
        public static AppSettings GetAppSetting(string appname, string userid, string setting)
        {
           return WebApis.getConnection("WEBAPI").GetObjectAysnc<AppSettings>(AppSettings.apiRoute + appname + "/" + userid +"/"+setting);
        }
        public string DeleteSetting()
        {
            return WebApis.getConnection("WEBAPI").DeleteAsync<AppSettings>(apiRoute??"", AppSettingID);
        }
        public string SaveAppSetting()
        {
            // An AppSettingID of 0 marks a record with no stored ID yet and is sent with
            // PutAsJsonAsync; any other ID is sent with PostAsJsonAsync.
            if (AppSettingID==0)
            return WebApis.getConnection("WEBAPI").PutAsJsonAsync<AppSettings>(apiRoute, this);
            else
                return WebApis.getConnection("WEBAPI").PostAsJsonAsync<AppSettings>(apiRoute, this);
        }

        bool IsValidJson(string strInput)
        {
            // Only trimmed text wrapped in braces or brackets reaches the parser, and anything
            // else returns false with no parse attempt. strInput must not be null, which
            // DeserializeParameters checks before calling.
            strInput = strInput.Trim();
            if ((strInput.StartsWith("{") && strInput.EndsWith("}")) || //For object
                (strInput.StartsWith("[") && strInput.EndsWith("]"))) //For array
            {
                try
                {
                    var obj = JToken.Parse(strInput);
                    return true;
                }
                catch (JsonReaderException jex)
                {
                    //Exception in parsing json
                    Console.WriteLine(jex.Message);
                    return false;
                }
                catch (Exception ex) //some other exception
                {
                    Console.WriteLine(ex.ToString());
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        public void DeserializeParameters()
        {
            // Starting from a new empty dictionary means a null or non-JSON Value leaves
            // Parameters empty instead of keeping earlier entries.
            Parameters = new Dictionary<string, string>();
            if (Value != null)
            {
                if (IsValidJson(Value))
                {
                    Parameters= JsonConvert.DeserializeObject<Dictionary<string, string>>(Value);
                }
            }
        }

        public void SerializeParameters()
        {
            // A null Parameters is written as the text "null", which DeserializeParameters then
            // reads back as an empty dictionary because it has no braces.
            Value = JsonConvert.SerializeObject(Parameters);
        }
    }
}
