/*
 * Keeps two per-device lists of message records, favourites and filtered senders or apps, in
 * memory and mirrors each to its own indented JSON file under the user's application data folder.
 * The constructor builds both file paths and loads both files. Every add or delete changes the
 * in-memory dictionary first and then rewrites the whole matching file. The read methods clear a
 * dictionary and refill it from file, using two helpers that turn missing keys into default
 * values. Errors while reading, saving or editing are caught and logged, not passed to callers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using System.IO;
using Newtonsoft.Json.Linq;

namespace IxneRix
{
    class DataConfig
    {
        /// <summary>
        /// Both paths are set by the constructor, and the Add and Delete methods always save to
        /// them, whatever path was passed to the Read methods.
        /// </summary>
        private String favoriteJsonFilePath = "";
        private String noNoticeJsonFilePath = "";
        //<DeviceID, FavoriteNtfList>
        private Dictionary<String,List<tagMessageData>> favoriateDic = new Dictionary<String,List<tagMessageData>>();
        //<DeviceId, FilterAppList>
        private Dictionary<String, List<tagMessageData>> filterDic = new Dictionary<String, List<tagMessageData>>();

        /// <summary>
        /// Builds the config folder from the APPDATA environment variable and creates it if it is
        /// absent, then loads both files. A file that does not exist yet leaves its dictionary
        /// empty.
        /// </summary>
        public DataConfig()
        {
            String userpath = System.Environment.GetEnvironmentVariable("APPDATA");
            String configpath = userpath + "\\evritra\\XPhone\\";
            if (!Directory.Exists(configpath))
            {
                Directory.CreateDirectory(configpath);
            }
            favoriteJsonFilePath = configpath + "FavoriteNotification.json";
            noNoticeJsonFilePath = configpath + "NoNoticeApplication.json";

            //read state from file
            ReadFavoriteNtfList(favoriteJsonFilePath);
            ReadFilterAppList(noNoticeJsonFilePath);
        }

        #region Favorite
        /////////////////////////////////////////////////////////////////////////
        //
        // Favorite ntfList
        //
        public void ReadFavoriteNtfList(String filePath)
        {
            try
            {                
                // A missing or empty path returns before the Clear below, so favourites already in
                // memory are kept.
                if (filePath == null || filePath.Length == 0||!File.Exists(filePath))
                {
                    return;
                }
                // Because the dictionary is cleared before parsing, a file that fails part way
                // leaves only the devices read before the failure.
                favoriateDic.Clear();
                String json = File.ReadAllText(filePath);
                if (json != null && json.Length > 0)
                {
                    JObject res = JObject.Parse(json);
                    // A file without a Favorites array parses but adds nothing, so the dictionary
                    // stays empty.
                    JArray items = (JArray)res["Favorites"];
                    if (items != null)
                    {
                        foreach (JObject value in items)
                        {
                            String deviceid = (String)value["deviceid"];
                            JArray favoritelist = (JArray)value["items"];
                            List<tagMessageData> collection = new List<tagMessageData>();
                            // Each element holds one device: its id and an items array. An element
                            // without items makes this foreach throw, and the catch below logs it.
                            foreach (JObject t in favoritelist)
                            {
                               tagMessageData f = new tagMessageData();
                               GetAttributeStringValue(t, "token", out f.token);
                               GetAttributeStringValue(t, "id",    out f.messageID);
                               // The stored title key holds the phone number. SaveFavoriteNtfList
                               // writes the same field under the same key, so the value
                               // round-trips.
                               GetAttributeStringValue(t, "title",   out f.phonenumber);
                               GetAttributeStringValue(t, "phonename",out f.phonename);
                               GetAttributeStringValue(t, "icon",  out f.iconUrl);
                               GetAttributeStringValue(t, "url",   out f.contentUrl);
                               GetAttributeStringValue(t, "content", out f.messageContent);
                               // Content is encrypted on disk and plain in memory, and
                               // SaveFavoriteNtfList encrypts it again with the same key.
                               f.messageContent = CommonFunctions.Decrypt(f.messageContent, CommonFunctions.ENCRYPT_KEY);
                               GetAttributeStringValue(t, "time",  out f.favoriteTime);
                               // A missing type falls back to Notification, but an unknown type
                               // name throws inside Enum.Parse and ends the whole read.
                               GetAttributeEnumValue(t, "type",    out f.messageType);
                               collection.Add(f);
                            }
                            // A device id that appears twice in the file makes Dictionary.Add
                            // throw, so no later devices are loaded.
                            favoriateDic.Add(deviceid, collection);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::ReadFavoriteNtfList exception:" + e.Message, Log.MsgType.Error);
            }
        }
        /// <summary>
        /// Serialises every device and its favourites into one string, nested as Favorites, then
        /// deviceid plus items, in the shape ReadFavoriteNtfList expects. The property order
        /// differs from the read order, which does no harm because reading goes by key.
        /// </summary>
        private void SaveFavoriteNtfList(String filePath)
        {
            try
            {
                StringWriter sw = new StringWriter();
                JsonWriter jw = new JsonTextWriter(sw); 
                
                jw.Formatting = Formatting.Indented;             
                jw.WriteStartObject();
                jw.WritePropertyName("Favorites");
                jw.WriteStartArray();

                foreach (KeyValuePair<String, List<tagMessageData>> val in favoriateDic)
                {
                    jw.WriteStartObject();
                    jw.WritePropertyName("deviceid");
                    jw.WriteValue(val.Key); 
                    jw.WritePropertyName("items");
                    jw.WriteStartArray();
                    //save all favorite ntf
                    foreach (tagMessageData f in val.Value)
                    {
                        jw.WriteStartObject();
                        jw.WritePropertyName("token");
                        jw.WriteValue(f.token);
                        jw.WritePropertyName("id");
                        jw.WriteValue(f.messageID);
                        jw.WritePropertyName("title");
                        jw.WriteValue(f.phonenumber);
                        jw.WritePropertyName("phonename");
                        jw.WriteValue(f.phonename);
                        jw.WritePropertyName("content");
                        jw.WriteValue(CommonFunctions.Encrypt(f.messageContent, CommonFunctions.ENCRYPT_KEY));
                        jw.WritePropertyName("icon");
                        jw.WriteValue(f.iconUrl);
                        jw.WritePropertyName("url");
                        jw.WriteValue(f.contentUrl);
                        jw.WritePropertyName("time");
                        jw.WriteValue(f.favoriteTime);
                        jw.WritePropertyName("type");
                        jw.WriteValue(f.messageType.ToString());
                        jw.WriteEndObject();
                    }
                    jw.WriteEndArray();
                    jw.WriteEndObject();
                }
                jw.WriteEndArray();
                jw.WriteEndObject();
                jw.Flush();
                
                //write string to file
                String json = sw.GetStringBuilder().ToString();
                // The file is replaced whole, and only after the full string is built, so an
                // exception while building leaves the old file as it was.
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::SaveFavoriteNtfList exception:" + e.Message, Log.MsgType.Error);
            }
        }
        /// <summary>
        /// Appends without looking for an existing entry, so adding the same message twice stores
        /// and saves two copies.
        /// </summary>
        public Boolean AddFavoriteNtf(String deviceid, tagMessageData message)
        {
            try
            {
                // The date it was added on is kept through later saves.
                DateTime dt = DateTime.Now;
                // The month is zero-padded and the day is not: month 3 and day 5 give "-03-5"
                // after the year.
                message.favoriteTime = dt.Year + "-" + dt.Month.ToString("D2") + "-" + dt.Day;
                if (favoriateDic.ContainsKey(deviceid))
                {
                    favoriateDic[deviceid].Add(message);
                }
                else
                {
                    List<tagMessageData> collection = new List<tagMessageData>();
                    collection.Add(message);
                    favoriateDic.Add(deviceid, collection);
                }
                //save to file
                SaveFavoriteNtfList(favoriteJsonFilePath);
                // SaveFavoriteNtfList catches and logs its own failures, so true means the
                // in-memory list changed, not that the file was written.
                return true;
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::AddFavoriteNtf exception:" + e.Message, Log.MsgType.Error);
            }
            return false;
        }
        /// <summary>
        /// Removes the first favourite whose messageID matches and then rewrites the file.
        /// </summary>
        public Boolean DeleteFavoriteNtf(String deviceid, tagMessageData message)
        {
            try
            {
                // GetFavoriteNtfList never returns null, so this branch always runs. For an
                // unknown device the list is a new one that is not stored, and the method still
                // returns true.
                List<tagMessageData> collection = GetFavoriteNtfList(deviceid);
                if (collection != null)
                {
                    for (int i = 0; i < collection.Count; i++)
                    {
                        // Only messageID is compared here, while IsNtfFavorited also compares
                        // content, so a delete can remove an entry that check would not report.
                        if (collection[i].messageID == message.messageID)
                        {
                            collection.RemoveAt(i);
                            break;
                        }
                    }
                    //save to file
                    SaveFavoriteNtfList(favoriteJsonFilePath);
                    return true;
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::DeleteFavoriteNtf exception:" + e.Message, Log.MsgType.Error);
            }
            return false;
           
        }
        /// <summary>
        /// Returns the stored list itself for a known device, so a caller that changes it changes
        /// what the next save writes. An unknown or null device gets a new empty list.
        /// </summary>
        public List<tagMessageData> GetFavoriteNtfList(String deviceid)
        {
            if (deviceid != null && favoriateDic.ContainsKey(deviceid))
            {
                return favoriateDic[deviceid];
            }
            else
            {
                return new List<tagMessageData>(); 
            }
        }
        public Boolean IsNtfFavorited(String deviceid, tagMessageData message)
        {
            List<tagMessageData> list =  GetFavoriteNtfList(deviceid);
            if (list != null)
            {
                // A favourite counts only when both messageID and content match the given message.
                tagMessageData m = list.Find(x => x.messageID == message.messageID && x.messageContent == message.messageContent);

                return (!m.IsNull());
            }
            return  false;
        }
        #endregion
       
        /////////////////////////////////////////////////////////////////////////
        //
        // FilterApp
        //
        #region
        public void ReadFilterAppList(String filePath)
        {
            // Works like ReadFavoriteNtfList, with the same early return, clear, duplicate-id and
            // error behaviour, but reads the Filters array.
            try
            {
                if (filePath == null || filePath.Length == 0 || !File.Exists(filePath))
                {
                    return;
                }
                filterDic.Clear();

                String json = File.ReadAllText(filePath);
                if (json != null && json.Length > 0)
                {
                    JObject res = JObject.Parse(json);
                    JArray items = (JArray)res["Filters"];
                    if (items != null)
                    {
                        foreach (JObject value in items)
                        {
                            String deviceid = (String)value["deviceid"];
                            JArray filterlist = (JArray)value["items"];
                            List<tagMessageData> collection = new List<tagMessageData>();
                            foreach (JObject t in filterlist)
                            {
                                tagMessageData f = new tagMessageData();
                                // Type is read first because it decides where filterKey goes: the
                                // phone number for SMS, the package name for anything else.
                                GetAttributeEnumValue(t, "type", out f.messageType);
                                if (f.IsSMS())
                                {
                                    GetAttributeStringValue(t, "filterKey", out f.phonenumber);
                                    GetAttributeStringValue(t, "phonename", out f.phonename);
                                }
                                else
                                {
                                    GetAttributeStringValue(t, "filterKey", out f.packageName);
                                }
                                GetAttributeStringValue(t, "icon", out f.iconUrl);
                                GetAttributeStringValue(t, "appname", out f.appName);
                                collection.Add(f);
                            }
                            filterDic.Add(deviceid, collection);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::ReadFilterAppList exception:" + e.Message, Log.MsgType.Error);
            }
        }
        /// <summary>
        /// Writes the filter dictionary as Filters, then deviceid plus items. Each item's filterKey
        /// holds the phone number for SMS and the package name otherwise, and only SMS items carry
        /// phonename.
        /// </summary>
        private void SaveFilterList(String filePath)
        {
            try
            {
                StringWriter sw = new StringWriter();
                JsonWriter jw = new JsonTextWriter(sw);

                jw.Formatting = Formatting.Indented;
                jw.WriteStartObject();
                jw.WritePropertyName("Filters");
                jw.WriteStartArray();

                foreach (KeyValuePair<String, List<tagMessageData>> val in filterDic)
                {
                    jw.WriteStartObject();
                    jw.WritePropertyName("deviceid");
                    jw.WriteValue(val.Key);
                    jw.WritePropertyName("items");
                    jw.WriteStartArray();
                    //save all filter data
                    foreach (tagMessageData f in val.Value)
                    {
                        jw.WriteStartObject();
                        jw.WritePropertyName("filterKey");
                        // This IsSMS choice must match the one ReadFilterAppList makes after
                        // reading type, or a reloaded entry would put its key in the wrong field.
                        if (f.IsSMS())
                        {
                            //sms filter
                            jw.WriteValue(f.phonenumber);
                            jw.WritePropertyName("phonename");
                            jw.WriteValue(f.phonename);
                        }
                        else
                        {
                            jw.WriteValue(f.packageName);
                        }
                        jw.WritePropertyName("type");
                        jw.WriteValue(f.messageType.ToString());
                        jw.WritePropertyName("icon");
                        jw.WriteValue(f.iconUrl);
                        jw.WritePropertyName("appname");
                        jw.WriteValue(f.appName);
                        jw.WriteEndObject();
                    }
                    jw.WriteEndArray();
                    jw.WriteEndObject();
                }
                jw.WriteEndArray();
                jw.WriteEndObject();
                jw.Flush();

                //write string to file
                String json = sw.GetStringBuilder().ToString();
                File.WriteAllText(filePath, json);
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::SaveFilterList exception:" + e.Message, Log.MsgType.Error);
            }
        }
        /// <summary>
        /// Like AddFavoriteNtf, appends without a duplicate check and returns true once the list
        /// has changed, whether or not the save succeeded.
        /// </summary>
        public Boolean AddFilterApp(String deviceid, tagMessageData message)
        {
            try
            {
                if (filterDic.ContainsKey(deviceid))
                {
                    filterDic[deviceid].Add(message);
                }
                else
                {
                    List<tagMessageData> collection = new List<tagMessageData>();
                    collection.Add(message);
                    filterDic.Add(deviceid, collection);
                }
                //save to file
                SaveFilterList(noNoticeJsonFilePath);
                return true;
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::AddFilterApp exception:" + e.Message, Log.MsgType.Error);
            }
            return false;
        }
        public Boolean DeleteFilterApp(String deviceid, tagMessageData message)
        {
            try
            {
                // Never null, as with favourites. For an unknown device the list is empty and
                // unsaved, yet the file is still rewritten and true is returned.
                List<tagMessageData> collection = GetFilterAppList(deviceid);
                if (collection != null)
                {
                    for (int i = 0; i < collection.Count; i++)
                    {
                        // As in IsAppFilter, SMS senders match by phone number and apps by
                        // package name (SMS entries have no package name).
                        if (message.IsSMS() ? collection[i].phonenumber == message.phonenumber : collection[i].packageName == message.packageName)
                        {
                            collection.RemoveAt(i);
                            break;
                        }
                    }
                    //save to file
                    SaveFilterList(noNoticeJsonFilePath);
                    return true;
                }
            }
            catch (Exception e)
            {
                TopBarFunctions.LOG("DataConfig::DeleteFilterApp exception:" + e.Message, Log.MsgType.Error);
            }
            return false;
        }
        /// <summary>
        /// Same contract as GetFavoriteNtfList: the live stored list for a known device, a new
        /// empty list otherwise.
        /// </summary>
        public List<tagMessageData> GetFilterAppList(String deviceid)
        {
            if (deviceid != null && filterDic.ContainsKey(deviceid))
            {
                return filterDic[deviceid];
            }
            else
            {
                return new List<tagMessageData>();
            }
        }
        /// <summary>
        /// Decides whether a message's sender or app is filtered for a device, using the same
        /// matching rule as DeleteFilterApp.
        /// </summary>
        public Boolean IsAppFilter(String deviceid, tagMessageData message)
        {
            List<tagMessageData> list = GetFilterAppList(deviceid);
            if (list != null)
            {
                if (message.IsSMS())
                {
                    //match sms phonenumber
                    tagMessageData m = list.Find(x => x.phonenumber == message.phonenumber);
                    // Entries loaded from file hold "" rather than null for a missing key, so a
                    // matched loaded entry always tests as found here.
                    return (m.phonenumber != null);
                }
                else
                {
                    //match app packageName
                    tagMessageData m = list.Find(x => x.packageName == message.packageName);
                    return (m.packageName != null);
                }
            }
            return false;
        }
        #endregion

        #region JosnParser
        ///////////////////////////////////////////
        //
        // JSON parsing
        //
        ///////////////////////////////////////////
        private void GetAttributeStringValue(JObject jObj, String attr, out String value)
        {
            // Returns the key's value as text and gives "" when the key is absent. A key that is
            // present with a JSON null value becomes null.
            JToken  toStr = jObj[attr];
            if (toStr != null)
            {
                value = (String)toStr;
            }
            else
            {
                value = "";
            }
        }
        private void GetAttributeEnumValue(JObject jObj, String attr, out MessageType value)
        {
            JToken toEnum = jObj[attr];
            if (toEnum != null)
            {
                // The name must match a MessageType member exactly as the save methods wrote it
                // with ToString, and any other name throws to the caller.
                value = (MessageType)Enum.Parse(typeof (MessageType),(String)toEnum);
            }
            else
            {
                value = MessageType.Notification;
            }
        }
        #endregion
    }
}
