/*
 * Client-side gateway from the app to a monitoring web API for projects and their devices, plus a
 * weather service, a solar atlas and image downloads, all as static methods on one class.
 * GetTokenLogin stores the authenticated User in a static field and then loads the fault and
 * status code table into listMaloi, which GetStatus and GetMaLoi later search without network
 * access. Most other methods return null until that login has succeeded. Async calls share one
 * HttpClient whose bearer and default headers CreateHeaderHttpClient sets under a lock, while the
 * synchronous calls build their own HttpWebRequest and add the bearer header themselves. Device
 * logs arrive either as JSON or, in GetDeviceLogBySNByte, as a packed binary blob that
 * ByteToObject decodes and XuLyDeviceLog reshapes into per-input currents. Failures mostly become
 * null, an empty string or a fallback number, though a few synchronous posts let exceptions
 * through.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using WebApi.Entities;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using WebApi.Models;
using System.Threading.Tasks;
using System.Net.Http;
using SkiaSharp;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using testxamarin.Entities;
using System.Net.Http.Headers;

namespace WpfApplication1.GetDataApi
{
    /// <summary>
    /// All state lives in static fields (the logged-in user, the code table, the shared HttpClient
    /// and its header flag), so every method acts for whichever user logged in last and all callers
    /// in the process share that state.
    /// </summary>
    class GetDataApiService
    {
        //Tìm mã lỗi
        public static List<BangMaLoi> listMaloi;
        // Base addresses of the plant API, the weather service and the solar atlas; the environment can point them elsewhere.
        static readonly string ApiBase = Environment.GetEnvironmentVariable("SOLAREYE_API_BASE") ?? "http://203.0.113.10";
        static readonly string WeatherBase = Environment.GetEnvironmentVariable("SOLAREYE_WEATHER_BASE") ?? "http://203.0.113.20";
        static readonly string AtlasBase = Environment.GetEnvironmentVariable("SOLAREYE_ATLAS_BASE") ?? "https://api.globalsolaratlas.info";
        /// <summary>
        /// Written only by GetTokenLogin: the deserialized User on success, null after a failed
        /// status or an exception. Its token feeds every bearer header and its Id goes into several
        /// URLs, so the guard checks at the top of most methods read this field.
        /// </summary>
        private static User userlogin = null; //login protectect api
        public static User GetUser() { return userlogin; }
        /// <summary>
        /// Looks up a status code among table rows of Type 1 and copies the first match's name,
        /// code and description into a new object. If the table is null, empty or has no match, it
        /// builds an entry whose name is a fixed prefix plus the number and whose description is
        /// fixed text. Either way Type is 1 and the color is orange, so the result is never null.
        /// Example: status 7 with no Type 1 row for 7 gets a generated name ending in 7.
        /// </summary>
        public static BangMaLoi GetStatus(int Status)
        {
            // The shared field is read once into a local, so a login that assigns a new table
            // while the loop runs does not change the list being searched.
            var listMaloi = GetDataApiService.listMaloi;
            BangMaLoi Maloi = new BangMaLoi();
            //Trạng thái
            if (listMaloi != null && listMaloi.Count > 0)
            {
                for (int i = 0; i < listMaloi.Count; i++)
                {
                    // Only Type 1 rows count as statuses; a Type 2 row with the same number is a
                    // fault code and is skipped here.
                    if (listMaloi[i].Type == 1 && listMaloi[i].MaLoiTT == Status)
                    {
                        Maloi.TenLoiTT = listMaloi[i].TenLoiTT;
                        Maloi.MaLoiTT = listMaloi[i].MaLoiTT;
                        Maloi.MoTa = listMaloi[i].MoTa;
                        Maloi.Type = 1;
                        Maloi.ColorError = Color.Orange;
                        return Maloi;
                    }
                }
            }
            // Reached when the table is missing, empty or has no Type 1 row for this number.
            Maloi.ColorError = Color.Orange;
            Maloi.TenLoiTT = "Mã trạng thái " + Status.ToString();
            Maloi.MaLoiTT = Status;
            Maloi.Type = 1;
            Maloi.MoTa = "Liên hệ nhà sản xuất để cập nhật trạng thái mới";
            return Maloi;
        }
        /// <summary>
        /// Resolves a fault code in three stages: a Type 2 row in the table, then generated texts
        /// for codes that are whole multiples of 100000, then a generic entry naming the number.
        /// Codes of zero or less return null, so callers can read null as no fault. The
        /// multiple-of-100000 stage sits inside the table check, so it only runs when the table is
        /// loaded and non-empty; without a table, 100000 gets the generic entry instead.
        /// </summary>
        public static BangMaLoi GetMaLoi(int Fault_code)
        {
            var listMaloi = GetDataApiService.listMaloi;
            BangMaLoi Maloi = new BangMaLoi();
            if (listMaloi != null && listMaloi.Count > 0 && Fault_code > 0)
            {
                for (int i = 0; i < listMaloi.Count; i++)
                {
                    Maloi.MaLoiTT = listMaloi[i].MaLoiTT;
                    if (listMaloi[i].Type == 2 && listMaloi[i].MaLoiTT == Fault_code)
                    {
                        Maloi.TenLoiTT = listMaloi[i].TenLoiTT;
                        Maloi.MaLoiTT = Fault_code;
                        Maloi.MoTa = listMaloi[i].MoTa;
                        Maloi.Type = 2;
                        // A matched code of 65535 is shown gray; every other matched code is red.
                        if (Fault_code == 65535)
                        {
                            Maloi.ColorError = Color.Gray;
                        }
                        else
                        {
                            Maloi.ColorError = Color.Red;
                        }
                        return Maloi;
                    }
                }

                // Examples: 100000 gives quotient 1 and the first generated text; 1000000 passes
                // the modulo test with quotient 10 and is caught by the next equality check;
                // 300000 gives quotient 3 and falls through to the last text. 150000 leaves
                // remainder 50000, fails this test and reaches the generic entry below.
                if (Fault_code % 100000 == 0 && (Fault_code / 100000) > 0)
                {
                    Maloi.MaLoiTT = Fault_code;
                    Maloi.Type = 2;
                    if (Fault_code / 100000 == 1)
                    {
                        Maloi.TenLoiTT = "Lỗi inverter không phát điện";
                        Maloi.MoTa = "Kiểm tra tình trạng inveter, kiểm tra aptomat, kiểm tra lưới điện có cung cấp điện cho inveter";
                        Maloi.ColorError = Color.Red;
                        return Maloi;
                    }
                    //lỗi cách điện IR
                    if (Fault_code == 1000000)
                    {
                        Maloi.Type = 2;
                        Maloi.MaLoiTT = Fault_code;
                        Maloi.TenLoiTT = "Trở kháng cách điện IR thấp";
                        Maloi.MoTa = "Kiểm tra lại jack mc4 hoặc dây dc có bị hở chạm đất hay vào nước";
                        Maloi.ColorError = Color.Red;
                        return Maloi;
                    }
                    //lỗi string không có điện
                    Maloi.Type = 2;
                    Maloi.MaLoiTT = Fault_code;
                    Maloi.TenLoiTT = "Lỗi string không có điện";
                    Maloi.MoTa = "Lỗi này có thể do mây che, hoặc inverter điều chỉnh công suất , đợi một thời gian kiểm tra nếu vẫn còn báo kiểm tra lại dây dc nối với string không có điện, jack mc4, tủ cầu chì";
                    Maloi.ColorError = Color.Red;
                    return Maloi;
                }
            }
            // Reached when the table is missing or empty, or when a positive code has no Type 2
            // row and is not a multiple of 100000; the name is a fixed prefix plus the number and
            // the color red.
            if (Fault_code > 0)
            {
                var maloi = new BangMaLoi();

                maloi.Type = 2;
                maloi.TenLoiTT = "Mã Lỗi : " + Fault_code.ToString();
                maloi.MaLoiTT = Fault_code;
                maloi.MoTa = "Liên hệ nhà sản xuất để cập nhật lỗi mới";
                maloi.ColorError = Color.Red;
                return maloi;
            }

            // Zero and negative codes end here with null.
            return null;
        }
        /// <summary>
        /// One client shared by every async method; the handler decompresses gzip replies and uses
        /// no proxy. Its default headers are filled by CreateHeaderHttpClient rather than here, so
        /// each async method calls that first and returns early when it reports no login.
        /// </summary>
        static readonly HttpClient httpClient = new HttpClient(new HttpClientHandler() { AutomaticDecompression = System.Net.DecompressionMethods.GZip, Proxy = null });
        /// <summary>
        /// Records that the fixed cache-control and gzip headers were added; it is read and written
        /// only inside the lock in CreateHeaderHttpClient, so those headers are added once even
        /// with concurrent callers.
        /// </summary>
        static bool isCreated = false;
        /// <summary>
        /// GETs the device logs of one project, with the date and its time of day in the path, and
        /// streams the JSON straight into a list instead of reading the body into a string first.
        /// Null means not logged in, an empty project id, header setup refused, or any network or
        /// parse exception.
        /// </summary>
        public static async Task<List<DeviceLog>> GetLogProjectByDateNew(DateTime date, string idproject)
        {
            if (userlogin == null || userlogin.token.Length == 0||idproject.Length ==0) return null;
            var url = ApiBase + "/api/devicelog/GetAllByIdprojectByDateNew/" +date.ToString("yyyy-MM-ddTHH:mm:sss")+"/"+idproject;
            try
            {
                JsonSerializer _serializer = new JsonSerializer();

                if (!CreateHeaderHttpClient()) return null;

                // GetStreamAsync throws for a non-success status, so HTTP errors land in the catch
                // below along with network and JSON errors.
                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return   _serializer.Deserialize<List<DeviceLog>>(reader);

                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Puts the logged-in user's Id rather than a project in the path, followed by the date
        /// with time of day and an integer type that is forwarded unchanged.
        /// </summary>
        public static async Task<List<DeviceLog>> GetLogHieuXuat(DateTime date, int type)
        {
            if (userlogin == null || userlogin.token.Length == 0) return null;
            var url = ApiBase + "/api/devicelog/GetDeviceLogHieuXuatByDateType/" + userlogin.Id.ToString() + "/" + date.ToString("yyyy-MM-ddTHH:mm:sss")+"/"+type.ToString();
            try
            {
                JsonSerializer _serializer = new JsonSerializer();

                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<DeviceLog>>(reader);

                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Downloads the latest records of a whole project and keeps, for the devices in
        /// listIdDevice (all devices when it is null), only records dated on dt's calendar day, and
        /// only if at least one of them is later than dt. Kept records get NumBlock = num + 1. It
        /// returns null when the download is empty, missing or fails, and an empty list when
        /// nothing qualifies.
        /// </summary>
        public static async Task<List<DeviceLog>> GetDataHienHanh(string idproject, long num, List<int> listIdDevice,DateTime dt,int typedevice)
        {
            if (userlogin == null || userlogin.token.Length == 0 || idproject.Length == 0) return null;
            var url = ApiBase + "/api/datahienhanh/getdatahienhanhbyidproject/" + idproject;
          
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    var list = _serializer.Deserialize<List<DeviceLog>>(reader);
                    if (list != null && list.Count > 0)
                    {
                        var listnew = new List<DeviceLog>();
                        //Xét có bản ghi trùng ngày dt ko
                        bool checkhavetoday = false;
                        // First pass: one selected record that is newer than dt and falls on the
                        // same day is enough to set the flag, and the loop stops there. Example:
                        // dt at 10:00 with a record at 10:05 that day sets it; if the day's
                        // records end at 09:55 the flag stays false and the result is empty.
                        for (int i = 0; i < list.Count; i++)
                        {
                            if (listIdDevice != null && !listIdDevice.Contains(list[i].IdDevice.Value)) continue;
                            if (list[i].Datetime.HasValue && list[i].Datetime.Value > dt)
                            {
                                if (list[i].Datetime.Value.Date == dt.Date)
                                {
                                    checkhavetoday = true;
                                    break;
                                }
                            }
                        }
                        // Second pass: TypeDevice is stamped before the device filter, so records
                        // of unselected devices are also changed in the downloaded list even
                        // though they are not returned. When the flag is set, every selected
                        // record of that day is kept, including ones at or before dt.
                        for (int i = 0; i < list.Count; i++)
                        {
                            //Xet type Device
                            list[i].TypeDevice = typedevice;
                            if (listIdDevice != null && !listIdDevice.Contains(list[i].IdDevice.Value)) continue;
                            if (checkhavetoday)
                            {
                                if (list[i].Datetime.Value.Date == dt.Date)
                                {
                                    var log = list[i];
                                    // The returned records are tagged with the block number after
                                    // the caller's num.
                                    log.NumBlock = num + 1;
                                    listnew.Add(log);
                                }
                            }

                        }
                        return listnew;
                    }
                    return null;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }
        /// <summary>
        /// Downloads the whole fault and status code table. GetTokenLogin calls it right after
        /// storing the user, because this method returns null while userlogin is unset.
        /// </summary>
        public static async Task<List<BangMaLoi>> GetBangMaLoi()
        {
            if (userlogin == null || userlogin.token.Length == 0) return null;
            var url = ApiBase + "/api/Bangmaloi/GetAll";
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                   return _serializer.Deserialize<List<BangMaLoi>>(reader);
                  
                }
            }
            catch
            {
                return null;
            }
        }
        /// <summary>
        /// Posts the credentials as a JSON body with no bearer header and, on a success status,
        /// deserializes the reply into the User kept in userlogin. The code table is then loaded
        /// with that new login and replaces listMaloi, which becomes null if that download fails.
        /// The return value is the response object's text form, non-empty on success, and an empty
        /// string on a failed status or exception, both of which also clear userlogin.
        /// </summary>
        public static async Task<string> GetTokenLogin(string user, string pass)
        {
            string url = ApiBase + "/api/Users/authenticate/authenticate";
            string requestBody = JsonConvert.SerializeObject(new { username = user, password = pass });

            try
            {
                var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

                var kq = await httpClient.PostAsync(url, content);

                if (kq.IsSuccessStatusCode)
                {
                    JsonSerializer _serializer = new JsonSerializer();

                    using (StreamReader Reader = new StreamReader(await kq.Content.ReadAsStreamAsync()))
                    using (JsonTextReader reader = new JsonTextReader(Reader))
                    {
                        userlogin = _serializer.Deserialize<User>(reader);
                    }

                    // Must follow the assignment above: GetBangMaLoi and CreateHeaderHttpClient
                    // both check userlogin and its token before sending anything.
                    listMaloi = await GetBangMaLoi();

                    return kq.ToString();
                }
                else
                {
                    userlogin = null;
                    return "";
                }
            }
            catch
            {
                userlogin = null;
                return "";
            }
        }

        //Lấy data Device
        public static List<DeviceLog> GetDeviceLog(DateTime date, string idproject, int page, int numblock, List<string> listsn)
        {
            // Synchronous paged POST: the serial numbers in listsn form the JSON body (an empty
            // array when null), and date, project, page and block number go in the path. It has no
            // catch, so network, HTTP status and parse errors reach the caller as exceptions; only
            // a missing login returns null.
            if (userlogin == null || userlogin.token.Length == 0) return null;
            if (listsn == null) listsn = new List<string>();
            // For dates after a fixed cutoff, any page beyond the first is answered locally with
            // an empty list and no request, so page 1 is the only page fetched for those dates.
            if (date > new DateTime(2021, 6, 30) && page > 1) return new List<DeviceLog>();
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/devicelog/GetAllByIdprojectByDate/" + date.ToString("yyyy-MM-dd") + "/" + idproject + "/" + page.ToString() + "/" + numblock.ToString());
            var json = JsonConvert.SerializeObject(listsn);
            // ContentLength is taken from this ASCII-encoded byte array and must match the bytes
            // written to the request stream below.
            var data = System.Text.Encoding.ASCII.GetBytes(json);
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "POST";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            request.ContentType = "application/json";
            request.ContentLength = data.Length;
            request.Proxy = null;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            JsonSerializer _serializer = new JsonSerializer();

            using (StreamReader Reader = new StreamReader(response.GetResponseStream()))
            using (JsonTextReader reader = new JsonTextReader(Reader))
            {
                // Reader, response and stream are released explicitly before returning, in
                // addition to the using blocks around the reader.
                var list = _serializer.Deserialize<List<DeviceLog>>(reader);

                Reader.Dispose();
                response.Close();
                response.Dispose();
                return list;
            }
        }
        //Thêm Pin
        public static async Task<PinLuu> AddPin(PinLuu pin)
        {
            // Posts the pin as JSON on the shared client and returns the server's stored copy. The
            // reply is read whole as text first; fewer than 10 characters counts as no pin and
            // yields null, as do a failed status, refused header setup and any exception.
            string url = ApiBase + "/api/project/addpin";
            string authInfo = "Bearer " + userlogin.token;
            string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(pin);
            try
            {
                if(!CreateHeaderHttpClient()) return null;
                var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

                var kq = await httpClient.PostAsync(url, content);

                if (kq.IsSuccessStatusCode)
                {
                    Stream Stream;
                    StreamReader Reader;
                    Stream = await kq.Content.ReadAsStreamAsync();
                    Reader = new StreamReader(Stream);
                    var res = Reader.ReadToEnd();

                    Stream.Dispose();
                    Reader.Dispose();
                    // Short replies such as an empty body or a bare null are rejected here before
                    // JSON parsing is attempted.
                    if (res.Length < 10) return null;
                    var savedPin = JsonConvert.DeserializeObject<PinLuu>(res);
                    return savedPin;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }
        //Update Project
        public static async Task<bool> UpdateProject(Project project)
        {
            // Returns true only when the post gets a success status; the reply body is ignored,
            // and refused header setup, a failed status or an exception all give false.
            string url = ApiBase + "/api/project/UpdateProject";
            string authInfo = "Bearer " + userlogin.token;
            string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(project);
            try
            {
                if (!CreateHeaderHttpClient()) return false;
                var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

                var kq = await httpClient.PostAsync(url, content);

                if (kq.IsSuccessStatusCode)
                {
                    return true;
                }
               
            }
            catch
            {
            }
            return false;
        }
        /// <summary>
        /// Declared async void, so the caller cannot await it or observe its result; the request
        /// runs on its own and every failure is swallowed. The power value goes into the path
        /// formatted with N0, which rounds to a whole number and adds the current culture's group
        /// separators, e.g. 12345.6 becomes 12,346 under an English culture.
        /// </summary>
        public static async void UpdateCongSuatInverter(string idproject,double congsuat)
        {
            
            string url = ApiBase + "/api/project/UpdateCongSuatInverter/"+idproject+"/"+congsuat.ToString("N0");
            try
            {
                if (!CreateHeaderHttpClient()) return;

                // Only the response stream is opened and disposed; its content is never read.
                var kq = await httpClient.GetStreamAsync(url);
                kq.Dispose();



            }
            catch
            {
            }
        }
        /// <summary>
        /// Has no login check of its own; CreateHeaderHttpClient returns false without a user or
        /// token, so a call before login still yields null. It GETs every row of one device for one
        /// day with no paging.
        /// </summary>
        public static async Task<List<DeviceLog>> GetDeviceLogBySNNonPage(DateTime date, string idproject, int idDevice)
        {
            string url = ApiBase + "/api/devicelog/GetAllByIdprojectByDatefullrowiddevice/" + date.ToString("yyyy-MM-dd") + "/" + idproject + "/" + idDevice.ToString();
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;
                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<DeviceLog>>(reader);

                }
            }
            catch
            {
                return null;
            }

        }



        //Lấy data Device byid

        public static async Task<List<DeviceLog>> GetDeviceLogBySN(DateTime date, string idproject, int page, int numblock, List<int> listiddevice)
        {
            // Paged variant that posts device ids instead of serial numbers as a JSON array (empty
            // when null), with page and numblock in the path. The reply is read whole; under 10
            // characters counts as no data and returns null.
            if (listiddevice == null) listiddevice = new List<int>();
            string url = ApiBase + "/api/devicelog/GetAllByIdprojectByDatepageIddevice/" + date.ToString("yyyy-MM-dd") + "/" + idproject + "/" + page.ToString() + "/" + numblock.ToString();
            string authInfo = "Bearer " + userlogin.token;
            string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(listiddevice);
            try
            {
                if(!CreateHeaderHttpClient()) return null;
                var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

                var kq = await httpClient.PostAsync(url, content);

                if (kq.IsSuccessStatusCode)
                {
                    Stream Stream;
                    StreamReader Reader;
                    Stream = await kq.Content.ReadAsStreamAsync();
                    Reader = new StreamReader(Stream);
                    var res = Reader.ReadToEnd();
               
                    Stream.Dispose();
                    Reader.Dispose();
                    if (res.Length < 10) return null;
                    var list = JsonConvert.DeserializeObject<List<DeviceLog>>(res);
                    return list;
                }
                else
                {
                    return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Decodes the packed log format sequentially: an Int32 record count, then per record the
        /// timestamp ticks, two length-prefixed UTF-16 strings for project and serial, fixed
        /// numeric fields in the exact order below, and finally 39 single-precision values. The
        /// read order is the format, so inserting or moving one read shifts every later field. Null
        /// or empty input gives null; a buffer that ends early throws EndOfStreamException.
        /// </summary>
        private static List<DeviceLog> ByteToObject(byte[] b)
        {
            if (b == null || b.Length == 0) return null;
            UnicodeEncoding encoding = new UnicodeEncoding();
            var _objectOut = new List<DeviceLog>();

            using (var _memoryStream = new MemoryStream(b))
            {
                BinaryReader reader = new BinaryReader(_memoryStream, encoding);
                try
                {

                    // A count of zero or less skips the loop and gives an empty list.
                    var count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        var devicelog = new DeviceLog();
                        // The stored value is DateTime ticks, so the resulting DateTime has Kind
                        // Unspecified.
                        devicelog.Datetime = new DateTime(reader.ReadInt64());
                        devicelog.IdProject = reader.ReadString();
                        devicelog.SN = reader.ReadString();
                        devicelog.E_today = reader.ReadDouble();
                        devicelog.E_total = reader.ReadDouble();
                        devicelog.F = reader.ReadDouble();
                        devicelog.Fault_code = reader.ReadInt32();
                        devicelog.Status = reader.ReadInt32();
                        devicelog.IR = reader.ReadInt32();
                        devicelog.NumBlock = reader.ReadInt64();
                        devicelog.Pac = reader.ReadDouble();
                        devicelog.Pdc = reader.ReadInt32();
                        devicelog.Temp = reader.ReadDouble();
                        devicelog.IdDevice = reader.ReadInt32();
                        devicelog.Name_dv = reader.ReadInt32();
                        devicelog.TypeDevice = reader.ReadInt32();
                        // A single equal to 1000 leaves the property at its default; any other
                        // value, zero included, is stored after widening to double, so 0.1f
                        // arrives as 0.100000001490116. The same rule repeats for IS1 to IS24.
                        double kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS1 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS2 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS3 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS4 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS5 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS6 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS7 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS8 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS9 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS10 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS11 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS12 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS13 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS14 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS15 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS16 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS17 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS18 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS19 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS20 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS21 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS22 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS23 = kq; }

                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.IS24 = kq; }
                        // After the 24 string currents come 3 AC voltages and then 12 DC voltages,
                        // each read with the same 1000 rule.
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vac1 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vac2 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vac3 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc1 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc2 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc3 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc4 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc5 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc6 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc7 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc8 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc9 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc10 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc11 = kq; }
                        kq = reader.ReadSingle();
                        if (kq != 1000) { devicelog.Vdc12 = kq; }
                        _objectOut.Add(devicelog);
                    }
                }
                finally
                {
                    // Runs even when a read throws, so a truncated buffer still releases the
                    // reader before the exception leaves the method.
                    reader.Dispose();
                }
                return _objectOut;
            }
        }

        public static List<DeviceLog> Deserialize(byte[] b)
        {
            return null;
        }
        /// <summary>
        /// Derives the per-input currents Idc1 to Idc12 from the string currents IS1 to IS24 in
        /// place, using TypeDevice to choose how many strings feed one input, and clears inputs and
        /// strings the device does not have. A null TypeDevice matches neither branch, since lifted
        /// comparisons with null are false, so such records are left unchanged. The list itself
        /// must not be null.
        /// </summary>
        static void XuLyDeviceLog(List<DeviceLog> list)
        {
            for (int j = 0; j < list.Count; j++)
            {
                // Types 1 and below pair strings two per input: Idc1 = IS1 + IS2 up to Idc12 =
                // IS23 + IS24. The sums are nullable, so one missing string makes the input null;
                // IS1 = 3.2 with IS2 null gives Idc1 null, not 3.2.
                if (list[j].TypeDevice <= 1)
                {
                    list[j].Idc1 = list[j].IS1 + list[j].IS2;
                    list[j].Idc2 = list[j].IS3 + list[j].IS4;
                    list[j].Idc3 = list[j].IS5 + list[j].IS6;
                    list[j].Idc4 = list[j].IS7 + list[j].IS8;
                    list[j].Idc5 = list[j].IS9 + list[j].IS10;
                    list[j].Idc6 = list[j].IS11 + list[j].IS12;
                    list[j].Idc7 = list[j].IS13 + list[j].IS14;
                    list[j].Idc8 = list[j].IS15 + list[j].IS16;
                    list[j].Idc9 = list[j].IS17 + list[j].IS18;
                    list[j].Idc10 = list[j].IS19 + list[j].IS20;
                    list[j].Idc11 = list[j].IS21 + list[j].IS22;
                    list[j].Idc12 = list[j].IS23 + list[j].IS24;
                }
                //Cột {n} có {m}string
                else if (list[j].TypeDevice /10 ==1 || list[j].TypeDevice / 100000000 == 1)
                {
                    var n = list[j].TypeDevice.Value / 1000000 % 100;
                    var m = list[j].TypeDevice.Value / 10000 % 100;
                    var sostring = n * m;
                    // m selects the grouping: 1 copies IS1 to IS12 straight across, 2 sums pairs,
                    // and any other m, including 0, sums triples into Idc1 to Idc8 only, leaving
                    // Idc9 to Idc12 as they were until the clearing below.
                    if (m == 1)
                    {
                        list[j].Idc1 = list[j].IS1;
                        list[j].Idc2 = list[j].IS2;
                        list[j].Idc3 = list[j].IS3;
                        list[j].Idc4 = list[j].IS4;
                        list[j].Idc5 = list[j].IS5;
                        list[j].Idc6 = list[j].IS6;
                        list[j].Idc7 = list[j].IS7;
                        list[j].Idc8 = list[j].IS8;
                        list[j].Idc9 = list[j].IS9;
                        list[j].Idc10 = list[j].IS10;
                        list[j].Idc11 = list[j].IS11;
                        list[j].Idc12 = list[j].IS12;
                    }
                    else if (m == 2)
                    {
                        list[j].Idc1 = list[j].IS1 + list[j].IS2;
                        list[j].Idc2 = list[j].IS3 + list[j].IS4;
                        list[j].Idc3 = list[j].IS5 + list[j].IS6;
                        list[j].Idc4 = list[j].IS7 + list[j].IS8;
                        list[j].Idc5 = list[j].IS9 + list[j].IS10;
                        list[j].Idc6 = list[j].IS11 + list[j].IS12;
                        list[j].Idc7 = list[j].IS13 + list[j].IS14;
                        list[j].Idc8 = list[j].IS15 + list[j].IS16;
                        list[j].Idc9 = list[j].IS17 + list[j].IS18;
                        list[j].Idc10 = list[j].IS19 + list[j].IS20;
                        list[j].Idc11 = list[j].IS21 + list[j].IS22;
                        list[j].Idc12 = list[j].IS23 + list[j].IS24;
                    }
                    else
                    {
                        list[j].Idc1 = list[j].IS1 + list[j].IS2 + list[j].IS3;
                        list[j].Idc2 = list[j].IS4 + list[j].IS5 + list[j].IS6;
                        list[j].Idc3 = list[j].IS7 + list[j].IS8 + list[j].IS9;
                        list[j].Idc4 = list[j].IS10 + list[j].IS11 + list[j].IS12;
                        list[j].Idc5 = list[j].IS13 + list[j].IS14 + list[j].IS15;
                        list[j].Idc6 = list[j].IS16 + list[j].IS17 + list[j].IS18;
                        list[j].Idc7 = list[j].IS19 + list[j].IS20 + list[j].IS21;
                        list[j].Idc8 = list[j].IS22 + list[j].IS23 + list[j].IS24;
                    }

                    //Update lại các cột không có giá trị

                    if (n < 2)
                    {
                        list[j].Idc2 = null;
                        list[j].Vdc2 = null;
                    }
                    if (n < 3)
                    {
                        list[j].Idc3 = null;
                        list[j].Vdc3 = null;
                    }
                    if (n < 4)
                    {
                        list[j].Idc4 = null;
                        list[j].Vdc4 = null;
                    }
                    if (n < 5)
                    {
                        list[j].Idc5 = null;
                        list[j].Vdc5 = null;
                    }
                    if (n < 6)
                    {
                        list[j].Idc6 = null;
                        list[j].Vdc6 = null;
                    }
                    if (n < 7)
                    {
                        list[j].Idc7 = null;
                        list[j].Vdc7 = null;
                    }
                    if (n < 8)
                    {
                        list[j].Idc8 = null;
                        list[j].Vdc8 = null;
                    }
                    if (n < 9)
                    {
                        list[j].Idc9 = null;
                        list[j].Vdc9 = null;
                    }
                    if (n < 10)
                    {
                        list[j].Idc10 = null;
                        list[j].Vdc10 = null;
                    }
                    if (n < 11)
                    {
                        list[j].Idc11 = null;
                        list[j].Vdc11 = null;
                    }
                    if (n < 12)
                    {
                        list[j].Idc12 = null;
                        list[j].Vdc12 = null;
                    }
                    //dòng điện
                    if (sostring < 2)
                    {
                        list[j].IS2 = null;
                    }
                    if (sostring < 3)
                    {
                        list[j].IS3 = null;
                    }
                    if (sostring < 4)
                    {
                        list[j].IS4 = null;
                    }
                    if (sostring < 5)
                    {
                        list[j].IS5 = null;
                    }
                    if (sostring < 6)
                    {
                        list[j].IS6 = null;
                    }
                    if (sostring < 7)
                    {
                        list[j].IS7 = null;
                    }
                    if (sostring < 8)
                    {
                        list[j].IS8 = null;
                    }
                    if (sostring < 9)
                    {
                        list[j].IS9 = null;
                    }
                    if (sostring < 10)
                    {
                        list[j].IS10 = null;
                    }
                    if (sostring < 11)
                    {
                        list[j].IS11 = null;
                    }
                    if (sostring < 12)
                    {
                        list[j].IS12 = null;
                    }
                    if (sostring < 13)
                    {
                        list[j].IS13 = null;
                    }
                    if (sostring < 14)
                    {
                        list[j].IS14 = null;
                    }
                    if (sostring < 15)
                    {
                        list[j].IS15 = null;
                    }
                    if (sostring < 16)
                    {
                        list[j].IS16 = null;
                    }
                    if (sostring < 17)
                    {
                        list[j].IS17 = null;
                    }
                    if (sostring < 18)
                    {
                        list[j].IS18 = null;
                    }
                    if (sostring < 19)
                    {
                        list[j].IS19 = null;
                    }
                    if (sostring < 20)
                    {
                        list[j].IS20 = null;
                    }
                    if (sostring < 21)
                    {
                        list[j].IS21 = null;
                    }
                    if (sostring < 22)
                    {
                        list[j].IS22 = null;
                    }
                    if (sostring < 23)
                    {
                        list[j].IS23 = null;
                    }
                    if (sostring < 24)
                    {
                        list[j].IS24 = null;
                    }
                }
            }
        }
        /// <summary>
        /// Same request shape as GetDeviceLogBySN, but the reply is a JSON value that Json.NET
        /// reads as a byte array from base64, which ByteToObject decodes and XuLyDeviceLog then
        /// rewrites in place before the list is returned. An empty or truncated payload makes those
        /// later steps throw, and the catch turns that into null, as it does for a failed status.
        /// </summary>
        public static async Task<List<DeviceLog>> GetDeviceLogBySNByte(DateTime date, string idproject, int page, int pagesize, List<int> listiddevice)
        {
            if (listiddevice == null) listiddevice = new List<int>();
            string url = ApiBase + "/api/devicelog/GetAllByIdprojectByDatepageIddevicebyteNew/" + date.ToString("yyyy-MM-dd") + "/" + idproject + "/" + page.ToString() + "/" + pagesize.ToString();
            string authInfo = "Bearer " + userlogin.token;
            string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(listiddevice);
            try
            {
                if (!CreateHeaderHttpClient()) return null;
                var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

                var kq = await httpClient.PostAsync(url, content);

                if (kq.IsSuccessStatusCode)
                {
                    JsonSerializer _serializer = new JsonSerializer();
                    Stream Stream;
                    using (StreamReader Reader = new StreamReader(Stream=await kq.Content.ReadAsStreamAsync()))
                    using (JsonTextReader reader = new JsonTextReader(Reader))
                    {
                        var obj = _serializer.Deserialize<byte[]>(reader);
                        Reader.Dispose();
                        Stream.Dispose();
                        var list = ByteToObject(obj);
                        XuLyDeviceLog(list);
                        return list;
                    }
                }
                return null;

            }
            catch (Exception ex)
            {
                return null;
            }
        }

        //Lấy data sn cả time
        public static async Task<List<DeviceLog>> GetDeviceLogBySNNew(DateTime date, string idproject, List<string> listsn)
        {
            // Posts the serial numbers (an empty array when null) with the date and its time of
            // day in the path and streams the JSON reply into a list; a failed status or any
            // exception returns null.
            string url = ApiBase + "/api/devicelog/getallbyidprojectnewplus/" + date.ToString("yyyy-MM-ddTHH:mm:sss") + "/" + idproject;
            string authInfo = "Bearer " + userlogin.token;
            if (listsn == null) listsn = new List<string>();
            string requestBody = Newtonsoft.Json.JsonConvert.SerializeObject(listsn);
            try
            {
                if (!CreateHeaderHttpClient()) return null;
                var content = new StringContent(requestBody, System.Text.Encoding.UTF8, "application/json");

                var kq = await httpClient.PostAsync(url, content);

                if (kq.IsSuccessStatusCode)
                {
                    JsonSerializer _serializer = new JsonSerializer();

                    using (StreamReader Reader = new StreamReader(await kq.Content.ReadAsStreamAsync()))
                    using (JsonTextReader reader = new JsonTextReader(Reader))
                    {
                       return _serializer.Deserialize<List<DeviceLog>>(reader);
                    }
                }
                return null;

            }
            catch
            {
                return null;
            }
        }

        //Lấy list User

        public static async Task<List<User>> GetListUser()
        {
            // GETs the user list on the shared client; null when not logged in, when header setup
            // is refused or on any failure.
            if (userlogin == null || userlogin.token.Length == 0) return null;
            var url = ApiBase + "/api/users/GetAll";
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<User>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Synchronous post of one schedule built from the arguments into LichCatGiamInputModel;
        /// the raw response text is returned unparsed. There is no catch, so network and HTTP
        /// errors surface as exceptions, while a missing login or empty project id returns null
        /// before any request.
        /// </summary>
        public static string PostLichCatGiam(string idProject, DateTime tungay,DateTime denngay,int pmax,int phantram, int? inverter)
        {
            if (userlogin == null || userlogin.token.Length == 0||idProject.Length ==0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/lichcatgiam/UploadLich");
            var json = new LichCatGiamInputModel(idProject, tungay, denngay, pmax, phantram, inverter);
            string requestbody = JsonConvert.SerializeObject(json);
            // Encoding.ASCII replaces every non-ASCII character with '?', and ContentLength is the
            // byte count of that encoded body.
            var data = Encoding.ASCII.GetBytes(requestbody);
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "POST";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            request.ContentType = "application/json";
            request.ContentLength = data.Length;
            request.Proxy = null;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
            response.Close();
            response.Dispose();
            return jsonResult;
        } 
        public static string LuuCauHinh(List<ThongSoDauNoiInverter> list)
        {
            // Uploads a whole list of connection settings in one synchronous POST and returns the
            // raw response text. A missing login or a null or empty list returns a fixed failure
            // string instead of null, so callers compare against that text; request errors are not
            // caught.
            if (userlogin == null || userlogin.token.Length == 0||list==null||list.Count==0) return "that bai";
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/thongtindaunoiinverter/uploaddatadaunoi");
            string requestbody = JsonConvert.SerializeObject(list);
            var data = Encoding.ASCII.GetBytes(requestbody);
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "POST";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            request.ContentType = "application/json";
            request.ContentLength = data.Length;
            request.Proxy = null;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }

            var response = (HttpWebResponse)request.GetResponse();
            string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
            response.Close();
            response.Dispose();
            return jsonResult;
        }

        public static string DeleteLichById(long id)
        {
            // Deletes by issuing a GET to the delete endpoint with the id in the path. Id 0 or no
            // login returns null before any request, any request error also gives null, and
            // otherwise the response text is returned as is.
            if (userlogin == null || userlogin.token.Length == 0 || id==0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/lichcatgiam/Delete/"+id.ToString());
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            try
            {

                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();
                return jsonResult;
            }
            catch { return null; }
        }
        public static List<DeviceLog> GetLogProjectByDate(DateTime date, string idproject)
        {
            // Synchronous, unpaged download of one project's logs for a day. The body is read
            // whole; fewer than 10 characters counts as no data and returns null, and every
            // request or parse error is caught into null.
            if (userlogin == null || userlogin.token.Length == 0||idproject.Length ==0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/devicelog/GetAllByIdprojectByDate/" + date.ToString("yyyy-MM-dd") + "/" + idproject);
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            try
            {
                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();
                if (jsonResult.Length < 10) return null;
                return JsonConvert.DeserializeObject<List<DeviceLog>>(jsonResult);
            }
            catch { return null; }

        }
        /// <summary>
        /// Prepares the shared client's default headers and reports whether an authenticated call
        /// may proceed: false when there is no user or an empty token. Inside the lock the bearer
        /// value is replaced only when it differs from the current one, and the fixed headers are
        /// added only on the first successful call. The lock stops concurrent async calls from
        /// changing the header collection at the same time.
        /// </summary>
        public static bool CreateHeaderHttpClient()
        {
            if (userlogin == null || userlogin.token.Length == 0) return false;
            string authInfo = "Bearer " + userlogin.token;
            lock (httpClient)
            {
                // The header follows the latest login's token, so a later login acts as its own user.
                if (httpClient.DefaultRequestHeaders.Authorization?.ToString() != authInfo)
                    httpClient.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse(authInfo);
                // Adding cache-control and gzip again would append duplicate values to those
                // headers, hence the flag.
                if (isCreated) return true;
                httpClient.DefaultRequestHeaders.Add("cache-control", "no-cache");
                httpClient.DefaultRequestHeaders.AcceptEncoding.Add(new StringWithQualityHeaderValue("gzip"));
                isCreated = true;
                return true;
            }
        }
        //devicelog/:date/:idproject/:page
        public static List<DeviceLog> GetLogProjectByPage(DateTime date, string idproject, int page)
        {
            // Turns off the Expect: 100-continue handshake process-wide through
            // ServicePointManager, then again for this request's service point along with Nagle's
            // algorithm. Service points are shared per host, so these settings also apply to later
            // HttpWebRequests to the same host.
            System.Net.ServicePointManager.Expect100Continue = false;
            if (userlogin == null || userlogin.token.Length == 0|| idproject.Length == 0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/devicelog/GetAllByIdprojectByDatePage/" + date.ToString("yyyy-MM-dd") + "/" + idproject+"/"+ page.ToString());
            request.ServicePoint.Expect100Continue = false;
            request.ServicePoint.UseNagleAlgorithm = false;
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            try
            {
                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();
                 // Fewer than 10 characters is treated as no data and returns null.
                 if (jsonResult.Length < 10) return null;
                return JsonConvert.DeserializeObject<List<DeviceLog>>(jsonResult);
            }
            catch { return null; }

        }
       /// <summary>
       /// Async counterpart of GetLogProjectByPage on the shared client. It streams the JSON
       /// instead of reading a string, so there is no short-reply check: an empty JSON array comes
       /// back as an empty list, not null.
       /// </summary>
       public static async Task<List<DeviceLog>> GetLogProjectByPageAsync(DateTime date, string idproject, int page)
        {
            if (userlogin == null || userlogin.token.Length == 0 || idproject.Length == 0) return null;
            var url = ApiBase + "/api/devicelog/GetAllByIdprojectByDatePage/" + date.ToString("yyyy-MM-dd") + "/" + idproject + "/" + page.ToString();
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<DeviceLog>>(reader);
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the serial numbers of a project's devices and, when listIddeviceOut is given,
        /// appends each device's IdLocal to it in the same order, so index i in both lists
        /// describes one device. The out list is appended to, not cleared. A null reply gives an
        /// empty serial list; an exception gives null, possibly after some ids were already
        /// appended.
        /// </summary>
        public static async Task<List<string>> GetSNByIdProject(int id,List<int> listIddeviceOut)
        {
            var url = ApiBase + "/api/devicelog/getsnbyidproject/" + id.ToString();
            string authInfo = "Bearer " + userlogin.token;
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;
                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    var kq = _serializer.Deserialize<List<WebApi.Entities.Device>>(reader);
                    var  listsn = new List<string>();
                    if (kq != null)
                    {
                        for(int i = 0; i < kq.Count; i++)
                        {
                            listsn.Add(kq[i].SN);
                            if (listIddeviceOut != null) listIddeviceOut.Add(kq[i].IdLocal.Value);
                        }
                    }
                    return listsn;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        //Lấy Data project Asynch
        public static HttpWebRequest GetLogProjectByDateASynch(DateTime date, string idproject, AsyncCallback hamgoi, object doituong)
        {
            // Starts the request in the Begin/End pattern and returns it at once; hamgoi runs when
            // the response is ready, with doituong as the IAsyncResult's AsyncState. The callback
            // has to call EndGetResponse on this returned request to obtain the response or its
            // error, so the caller needs to keep the returned object. A missing login or project
            // id returns null with no request.
            if (userlogin == null || userlogin.token.Length == 0 || idproject.Length == 0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/devicelog/GetAllByIdprojectByDate/" + date.ToString("yyyy-MM-dd") + "/" + idproject);


            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            request.Proxy = null;

            //Delegate để gọi hàm HamGoi
            request.BeginGetResponse(new AsyncCallback(hamgoi.Invoke), doituong);
            return request;


        }
        public static async Task<List<testxamarin.Entities.Loi>> GetLoi(DateTime datest,DateTime dateen,string idproject,int iddevice)
        {
            // Fetches error records for the logged-in user over a date range for one device.
            if (userlogin == null || userlogin.token.Length == 0) return null;
            // An empty or null project id is sent as "*" in the path instead.
            if (idproject == null || idproject.Length == 0) idproject = "*";
            // The start date is sent as a day only, while the end date carries hours and minutes.
            var url = ApiBase + "/api/devicelog/getloibydateiddevice/" + userlogin.Id.ToString() + "/" + datest.ToString("yyyy-MM-dd") + "/" + dateen.ToString("yyyy-MM-ddTHH:mm") + "/" + idproject+"/"+iddevice.ToString();
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<testxamarin.Entities.Loi>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }

        public static async Task<List<PinLuu>> GetListPin(int idproject)
        {
            // GETs the stored pins of one project by its numeric id; null when not logged in or on
            // any failure.
            if (userlogin == null || userlogin.token.Length == 0) return null;
            var url = ApiBase + "/api/project/GetPin/" + idproject.ToString();
            try
            {

                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<PinLuu>>(reader);
                }
            }
            catch { return null; }
        }
        public static async Task<int> XoaPin(int id)
        {
            // Returns 1 once the delete URL answers with a success status, and -1 when not logged
            // in, when header setup is refused or when the request throws, including for a
            // non-success status; the body is opened but never parsed.
            if(userlogin==null || userlogin.token.Length == 0)
            {
                return -1;
            }
            string url = ApiBase + "/api/project/DeletePin/" + id.ToString();
            try
            {

               
                if (!CreateHeaderHttpClient()) return -1;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                }
                return 1;
            }
            catch { return -1; }
        }
        public static async Task< ObservableCollection<ProjectSanLuongModel>> GetProjectSanLuongByDatePlus(DateTime date)
        {
            // The result is an ObservableCollection, which raises change notifications when items
            // are added or removed later; the logged-in user's id and the day go in the path.
            if(userlogin ==null || userlogin.token.Length == 0)
            {
                return null;
            }
            string url = ApiBase + "/api/LuuThongKe/GetLuuThongKeByIdUserPlus/" + userlogin.Id.ToString() + "/" + date.ToString("yyyy-MM-dd");
            try
            {
               
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<ObservableCollection<ProjectSanLuongModel>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<LichCatGiam>> GetLichCatGiamList(DateTime date)
        {
            // Returns the schedules of the logged-in user for one day; null when not logged in or
            // on any failure.
            if (userlogin == null || userlogin.token.Length == 0)
            {
                return null;
            }
            var url = ApiBase + "/api/lichcatgiam/GetLichByIdUser/" + userlogin.Id.ToString()+"/"+date.ToString("yyyy-MM-dd");
            try
            {
               
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<LichCatGiam>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<LichCatGiam>> GetLichCatGiamListByDate(DateTime datest,DateTime dateen)
        {
            // Same as GetLichCatGiamList but over a start and end day, both sent without time of
            // day.
            if (userlogin == null || userlogin.token.Length == 0)
            {
                return null;
            }
            string url = ApiBase + "/api/lichcatgiam/GetLichByIdUserByDate/" + userlogin.Id.ToString() + "/" + datest.ToString("yyyy-MM-dd") + "/" + dateen.ToString("yyyy-MM-dd");
            try
            {
              
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<LichCatGiam>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task< ObservableCollection <ProjectSanLuongModel>> GetProjectSanLuongByDatePlusChiTiet(DateTime date)
        {
            // Detailed counterpart of GetProjectSanLuongByDatePlus, with the same path shape,
            // return type and null rules.
            if (userlogin == null || userlogin.token.Length == 0)
            {
                return null;
            }
            var url = ApiBase + "/api/LuuThongKe/GetLuuThongKeByIdUserPlusChiTiet/" + userlogin.Id.ToString() + "/" + date.ToString("yyyy-MM-dd");
            try
            {
              
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<ObservableCollection<ProjectSanLuongModel>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<ProjectSanLuongModel>> GetProjectSanLuongByDate(DateTime date)
        {
            // Returns a plain List for the logged-in user's figures for one day; null when not
            // logged in or on any failure.
            if (userlogin == null || userlogin.token.Length == 0)
            {
                return null;
            }
            var url = ApiBase + "/api/LuuThongKe/GetLuuThongKeByIdUser/" + userlogin.Id.ToString() + "/" + date.ToString("yyyy-MM-dd");
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<ProjectSanLuongModel>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<DataHienHanh>> GetListDataHienHanh()
        {
            // Current readings for the projects of the logged-in user, with the user id in the
            // path; null when not logged in or on any failure.
            if (userlogin == null || userlogin.token.Length == 0)
            {
                return null;
            }
            var url = ApiBase + "/api/datahienhanh/getdatahienhanhbyiduser/" + userlogin.Id.ToString();
            var request = (HttpWebRequest)WebRequest.Create(url);
            try
            {
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<DataHienHanh>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static List<ProjectSanLuongNgayThangModel> GetProjectMonthSanLuong(string idproject, DateTime date)
        {
            // Synchronous daily figures for one project over a one-month window that starts at
            // date's day, not at the month's first day: day 15 gives day 15 through day 14 of the
            // next month. Any error returns null.
            if (userlogin == null || userlogin.token.Length == 0)
            {
                return null;
            }
            // Rebuilding the DateTime from year, month and day drops the time of day before the
            // window is computed.
            var dt = new DateTime(date.Year, date.Month, date.Day);
            // AddMonths clamps to the last valid day, so starting on day 31 of a month followed by
            // a 30-day month gives day 30 and a window ending on day 29.
            var lastdt = dt.AddMonths(1).AddDays(-1);
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/LuuThongKe/GetLuuThongKeNgayByIdProject/" + idproject + '/' + dt.ToString("yyyy-MM-dd") + '/' + lastdt.ToString("yyyy-MM-dd"));
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);


            try
            {
                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();
                return JsonConvert.DeserializeObject<List<ProjectSanLuongNgayThangModel>>(jsonResult);
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<ProjectSanLuongNgayThangModel>> GetProjectMonthSanLuongPlus(string idproject, DateTime date, List<string> listSN)
        {
            // Same window and endpoint as GetProjectMonthSanLuong, but async: with a non-empty
            // serial list it POSTs the serials as a JSON body, otherwise it sends a plain GET to
            // the same URL. A failed POST status or any exception returns null.
            var dt = new DateTime(date.Year, date.Month, date.Day);
            var lastdt = dt.AddMonths(1).AddDays(-1);
            var url = ApiBase + "/api/LuuThongKe/GetLuuThongKeNgayByIdProject/" + idproject + '/' + dt.ToString("yyyy-MM-dd") + '/' + lastdt.ToString("yyyy-MM-dd");
            string authInfo = "Bearer " + userlogin.token;
            try
            {
                if (!CreateHeaderHttpClient()) return null;
                if (listSN != null && listSN.Count > 0)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(listSN), System.Text.Encoding.UTF8, "application/json");

                    var kq = await httpClient.PostAsync(url, content);

                    if (kq.IsSuccessStatusCode)
                    {
                        JsonSerializer _serializer = new JsonSerializer();

                        using (StreamReader Reader = new StreamReader(await kq.Content.ReadAsStreamAsync()))
                        using (JsonTextReader reader = new JsonTextReader(Reader))
                        {
                            return _serializer.Deserialize<List<ProjectSanLuongNgayThangModel>>(reader);
                            
                        }
                    }
                    return null;

                }
                else
                {
                    JsonSerializer _serializer = new JsonSerializer();
                    if (!CreateHeaderHttpClient()) return null;

                    using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                    using (JsonTextReader reader = new JsonTextReader(Reader))
                    {
                        return _serializer.Deserialize<List<ProjectSanLuongNgayThangModel>>(reader);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<ProjectSanLuongNgayThangModel>> GetProjectMonthSanLuongIdUser(DateTime date)
        {
            // Only checks that a user exists; an empty token is caught by CreateHeaderHttpClient,
            // which returns false and makes the method return null. The window is the same
            // one-month span from date's day, keyed by the user's id.
            if (userlogin == null)
            {
                return null;
            }
            var dt = new DateTime(date.Year, date.Month, date.Day);
            var lastdt = dt.AddMonths(1).AddDays(-1);
            var url = ApiBase + "/api/LuuThongKe/GetLuuThongKethangByIduser/" + userlogin.Id.ToString() + '/' + dt.ToString("yyyy-MM-dd") + '/' + lastdt.ToString("yyyy-MM-dd");
            string authInfo = "Bearer " + userlogin.token;
            try
            {
                if (!CreateHeaderHttpClient()) return null;
                JsonSerializer _serializer = new JsonSerializer();
                if (!CreateHeaderHttpClient()) return null;

                using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                using (JsonTextReader reader = new JsonTextReader(Reader))
                {
                    return _serializer.Deserialize<List<ProjectSanLuongNgayThangModel>>(reader);
                }
            }
            catch
            {
                return null;
            }
        }
        public static async Task<List<ProjectSanLuongNgayThangModel>> GetProjectMonthSanLuongNam(string idproject, DateTime date, List<string> listSN)
        {
            // Year variant: any day of a year gives a window from the first day of January to the
            // last day of December of that year, with the same POST-or-GET choice as the month
            // variant.
            var dt = new DateTime(date.Year, 1, 1);
            var lastDateYear = dt.AddYears(1).AddDays(-1);
            var url = ApiBase + "/api/LuuThongKe/GetLuuThongKeNgayByIdProject/" + idproject + '/' + dt.ToString("yyyy-MM-dd") + '/' + lastDateYear.ToString("yyyy-MM-dd");
            string authInfo = "Bearer " + userlogin.token;
            try
            {
                if (!CreateHeaderHttpClient()) return null;
                if (listSN != null && listSN.Count > 0)
                {
                    var content = new StringContent(JsonConvert.SerializeObject(listSN), System.Text.Encoding.UTF8, "application/json");

                    var kq = await httpClient.PostAsync(url, content);

                    if (kq.IsSuccessStatusCode)
                    {
                        JsonSerializer _serializer = new JsonSerializer();

                        using (StreamReader Reader = new StreamReader(await kq.Content.ReadAsStreamAsync()))
                        using (JsonTextReader reader = new JsonTextReader(Reader))
                        {
                            return _serializer.Deserialize<List<ProjectSanLuongNgayThangModel>>(reader);
                        }
                    }
                    return null;

                }
                else
                {
                    JsonSerializer _serializer = new JsonSerializer();
                    if (!CreateHeaderHttpClient()) return null;

                    using (StreamReader Reader = new StreamReader(await httpClient.GetStreamAsync(url)))
                    using (JsonTextReader reader = new JsonTextReader(Reader))
                    {
                        return _serializer.Deserialize<List<ProjectSanLuongNgayThangModel>>(reader);
                    }
                }
            }
            catch
            {
                return null;
            }
        }
        //Thời tiết
        public static List<Hourly> GetWeather(DateTime dt, string toado)
        {
            // toado is read as "lat,lon": anything shorter than 10 characters returns null, and
            // the two parts after splitting on the comma go into the query unchanged.
            if (toado.Length < 10) return null;
            var ar = toado.Split(new char[] { ',' });
            // The request time is dt shifted by the current time of day minus 0.1 hour, i.e. six
            // minutes earlier: dt at midnight with the clock at 14:30 asks for 14:24 that day. The
            // cast to DateTimeOffset treats an Unspecified dt as local time before conversion to
            // Unix seconds.
            var timestamp =  ((DateTimeOffset)dt.AddHours(DateTime.Now.TimeOfDay.TotalHours -0.1)).ToUnixTimeSeconds();
            var request = (HttpWebRequest)WebRequest.Create(WeatherBase + "/data/2.5/onecall/timemachine?lat=" + ar[0] + "&lon=" + ar[1] + "&dt=" + timestamp.ToString() + "&appid=YOUR_OPENWEATHERMAP_APP_ID&units=metric");
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            try
            {
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();

                JObject json = (JObject)JsonConvert.DeserializeObject(jsonResult);
                // The reply's hourly array is returned with the current entry appended as its last
                // item; a missing key or any other failure yields null.
                var hourly = json["hourly"].ToObject<List<Hourly>>();
                var current = json["current"].ToObject<Hourly>();
                hourly.Add(current);
                return hourly;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns a decoded bitmap for a URL, caching the raw bytes in the local application-data
        /// folder under a file name made by deleting every '/', ':' and '%' from the URL. A cache
        /// hit decodes the file with no network access; a miss downloads into memory, writes the
        /// file and decodes from the same memory. Any exception returns null.
        /// </summary>
        public static SKBitmap GetImageStream(String url)
        {
            try
            {
                var imagepath = url;
                imagepath = imagepath.Replace(@"/", "");
                imagepath = imagepath.Replace(@":", "");
                imagepath = imagepath.Replace(@"%", "");
                var filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), imagepath);
                if (!File.Exists(filePath))
                {
                    using HttpWebResponse response = (HttpWebResponse)WebRequest.Create(url).GetResponse();
                    using var stream = response.GetResponseStream();

                    var ms = new MemoryStream();
                    stream.CopyTo(ms);

                    // The memory stream is rewound here and again before decoding, because each
                    // copy leaves its position at the end.
                    ms.Position = 0;


                    using (FileStream outputFileStream = new FileStream(filePath,
                      FileMode.Create, FileAccess.Write))
                    {
                        ms.CopyTo(outputFileStream);

                    }
                    ms.Position = 0;
                    SKBitmap kq = SKBitmap.Decode(ms);

                    ms.Dispose();
                    stream.Dispose();
                    response.Close();
                    return kq;
                }
                SKBitmap cached;

                // Reached only when the cache file already exists; it is opened and decoded
                // directly.
                using (var f = File.Open(filePath, FileMode.Open))
                {
                    cached = SKBitmap.Decode(f);
                    f.Dispose();
                }
                return cached;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns one month's value from the atlas reply's monthly PVOUT_specific list, month 1
        /// being index 0. The full JSON reply is cached in the local application-data folder with
        /// the coordinate string itself as file name, and GetBucXaHour uses that same file, so
        /// either method's download serves the other. Every failure, including a month outside the
        /// list, returns 4.
        /// </summary>
        public static double GetBucXa(string toado, int month)
        {
            //Nhận Buc xạ
            var filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), toado);
            if (!File.Exists(filePath))
            {
                var request = (HttpWebRequest)WebRequest.Create(AtlasBase + "/data/pvcalc?loc=" + toado);
                // The request body is fixed: a system of capacity 1 at azimuth 180 and tilt 10, so
                // the reply varies only with the location in the query.
                var json = "{\"type\":\"rooftopSmall\",\"systemSize\":{\"type\":\"capacity\",\"value\":1},\"orientation\":{\"azimuth\":180,\"tilt\":10}}";
                var data = Encoding.ASCII.GetBytes(json);
                request.Method = "POST";
                request.Headers.Add("cache-control", "no-cache");
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                request.Proxy = null;
                try
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }

                    var response = (HttpWebResponse)request.GetResponse();
                    string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    // The value path is parsed before the file is written, so a reply lacking it
                    // throws into the catch and nothing is cached.
                    var rs = ((JObject)JsonConvert.DeserializeObject(jsonResult))["monthly"]["data"]["PVOUT_specific"].ToObject<List<double>>();
                    System.IO.File.WriteAllText(filePath, jsonResult);
                    response.Close();
                    response.Dispose();
                    return rs[month - 1];
                }
                catch
                {
                    return 4;

                }
            }
            try
            {

                // Cache hit: the stored reply is parsed again on every call.
                var file = (JObject)JsonConvert.DeserializeObject(System.IO.File.ReadAllText(filePath));
                return file["monthly"]["data"]["PVOUT_specific"].ToObject<List<double>>()[month - 1];
            }
            catch
            {
                return 4;
            }

        }
        /// <summary>
        /// Reads the monthly-hourly block of the same cached atlas reply and returns that month's
        /// array, month 1 being index 0; null on any failure, including a month outside the list.
        /// </summary>
        public static double[] GetBucXaHour(string toado, int month)
        {
            //Nhận Buc xạ
            var filePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), toado);
            if (!File.Exists(filePath))
            {
                var request = (HttpWebRequest)WebRequest.Create(AtlasBase + "/data/pvcalc?loc=" + toado);
                var json = "{\"type\":\"rooftopSmall\",\"systemSize\":{\"type\":\"capacity\",\"value\":1},\"orientation\":{\"azimuth\":180,\"tilt\":10}}";
                var data = Encoding.ASCII.GetBytes(json);
                request.Method = "POST";
                request.Headers.Add("cache-control", "no-cache");
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                request.Proxy = null;
                try
                {
                    using (Stream stream = request.GetRequestStream())
                    {
                        stream.Write(data, 0, data.Length);
                    }

                    var response = (HttpWebResponse)request.GetResponse();
                    string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                    var rs = ((JObject)JsonConvert.DeserializeObject(jsonResult))["monthly-hourly"]["data"]["PVOUT_specific"].ToObject<List<double[]>>();
                    System.IO.File.WriteAllText(filePath, jsonResult);
                    response.Close();
                    response.Dispose();

                    return rs[month - 1];
                }
                catch
                {
                    return null;

                }
            }
            try
            {
                var file = (JObject)JsonConvert.DeserializeObject(File.ReadAllText(filePath));
                return file["monthly-hourly"]["data"]["PVOUT_specific"].ToObject<List<double[]>>()[month - 1];
            }
            catch
            {
                return null;
            }

        }

        public static ObservableCollection<LichCatGiam> GetListLichByIdProject(string idproject)
        {
            // Parses a plain-text reply, not JSON: it is split on commas and newlines and read as
            // 14 fields per schedule, namely id, start year, month, day, hour, minute, second, end
            // year, month, day, hour, minute, second, then MaxP. Fewer than 9 pieces gives an
            // empty collection. Any unparsable number or invalid date makes the whole call return
            // null rather than a partial list.
            if (userlogin == null || userlogin.token.Length == 0 || idproject.Length == 0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/lichcatgiam/GetLich/" + idproject);
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            try
            {
                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();

                var rs = new ObservableCollection<LichCatGiam>();
                char[] separators = { ',', '\n' };
                string [] fields = jsonResult.Split(separators);
                if(fields!=null && fields.Length > 8)
                {
                    LichCatGiam ds = new LichCatGiam();
                    int NamBD=0, ThangBD=0, NgayBD=0, GioBD=0, PhutBD=0, GiayBD=0, Nam=0, Thang=0, Ngay=0, Gio=0, Phut=0, Giay;
                    // The last piece is skipped, which drops the empty piece left after a trailing
                    // newline. Example: one schedule followed by a newline splits into 15 pieces,
                    // and i runs 0 to 13, covering exactly its 14 fields.
                    for(int i = 0; i < fields.Length-1; i++)
                    {
                        // i % 14 is the field's position in its record; position 0 opens a new
                        // schedule and adds it to the result before its other fields are read, so
                        // a reply cut mid-record still returns that schedule partly filled.
                        if (i % 14 == 0)
                        {
                            ds = new LichCatGiam();
                            rs.Add(ds);
                            ds.Id = int.Parse(fields[i]);
                        }
                        else if (i% 14 == 1)
                        {
                            NamBD = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 2)
                        {
                            ThangBD = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 3)
                        {
                            NgayBD = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 4)
                        {
                            GioBD = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 5)
                        {
                            PhutBD = int.Parse(fields[i]);
                        }
                       else if (i % 14 == 6)
                        {
                            GiayBD = int.Parse(fields[i]);
                            // The start time is built once its seconds field arrives, from the
                            // values held in the locals since positions 1 to 5; the end time at
                            // position 12 works the same way.
                            ds.ThoiGianBatDau = new DateTime(NamBD, ThangBD, NgayBD, GioBD, PhutBD, GiayBD);
                        }
                        else if (i % 14 == 7)
                        {
                            Nam = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 8)
                        {
                            Thang = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 9)
                        {
                            Ngay = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 10)
                        {
                            Gio = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 11)
                        {
                            Phut = int.Parse(fields[i]);
                        }
                        else if (i % 14 == 12)
                        {
                            Giay = int.Parse(fields[i]);
                            ds.ThoiGianKetThuc= new DateTime(Nam, Thang, Ngay, Gio, Phut, Giay);
                        }
                        else if (i % 14 == 13)
                        {
                            ds.MaxP = double.Parse(fields[i]);
                        }
                    }
                }
                return rs;
            }
            catch
            {
                return null;
            }
        }
        //Lấy lịch inverter
        public static List<LichCatGiam> GetListLichByIdProjectInverter(string idproject)
        {
            // Same text format and failure rules as GetListLichByIdProject, but with 15 fields per
            // schedule, the extra last one stored as status.
            if (userlogin == null || userlogin.token.Length == 0 || idproject.Length == 0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/lichcatgiam/GetLichinverter/" +  idproject);
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            try
            {
                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();

                var rs = new List<LichCatGiam>();
                char[] separators = { ',', '\n' };
                string[] fields = jsonResult.Split(separators);
                if (fields != null && fields.Length > 8)
                {
                    LichCatGiam ds = new LichCatGiam();
                    int NamBD = 0, ThangBD = 0, NgayBD = 0, GioBD = 0, PhutBD = 0, GiayBD = 0, Nam = 0, Thang = 0, Ngay = 0, Gio = 0, Phut = 0, Giay;
                    for (int i = 0; i < fields.Length - 1; i++)
                    {
                        // Positions are taken modulo 15 here, so replies of the 14-field format
                        // would be misaligned from the second record on.
                        if (i % 15 == 0)
                        {
                            ds = new LichCatGiam();
                            rs.Add(ds);
                            ds.Id = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 1)
                        {
                            NamBD = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 2)
                        {
                            ThangBD = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 3)
                        {
                            NgayBD = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 4)
                        {
                            GioBD = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 5)
                        {
                            PhutBD = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 6)
                        {
                            GiayBD = int.Parse(fields[i]);
                            ds.ThoiGianBatDau = new DateTime(NamBD, ThangBD, NgayBD, GioBD, PhutBD, GiayBD);
                        }
                        else if (i % 15 == 7)
                        {
                            Nam = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 8)
                        {
                            Thang = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 9)
                        {
                            Ngay = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 10)
                        {
                            Gio = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 11)
                        {
                            Phut = int.Parse(fields[i]);
                        }
                        else if (i % 15 == 12)
                        {
                            Giay = int.Parse(fields[i]);
                            ds.ThoiGianKetThuc = new DateTime(Nam, Thang, Ngay, Gio, Phut, Giay);
                        }
                        else if (i % 15 == 13)
                        {
                            ds.MaxP = double.Parse(fields[i]);
                        }
                        else if (i % 15 == 14)
                        {
                            Giay = int.Parse(fields[i]);
                            ds.status= int.Parse(fields[i]);
                        }
                        
                    }
                }
                return rs;
            }
            catch
            {
                return null;
            }
        }

        //Project
        public static List<Project> GetListProject(int iduser)
        {
            // Synchronous download of the projects for the iduser argument, which need not be the
            // logged-in user's id; the bearer token still comes from the current login, and any
            // error returns null.
            if (userlogin == null || userlogin.token.Length == 0) return null;
            var request = (HttpWebRequest)WebRequest.Create(ApiBase + "/api/Project/GetProjectByIdUser/" + iduser.ToString());
            string authInfo = "Bearer " + userlogin.token;
            request.Method = "GET";
            request.Headers.Add("cache-control", "no-cache");
            request.Headers.Add("authorization", authInfo);
            try
            {
                request.Proxy = null;
                var response = (HttpWebResponse)request.GetResponse();
                string jsonResult = new StreamReader(response.GetResponseStream()).ReadToEnd();
                response.Close();
                response.Dispose();

                return JsonConvert.DeserializeObject<List<Project>>(jsonResult);
            }
            catch
            {
                return null;
            }
        }
    }
}
