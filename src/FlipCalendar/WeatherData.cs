/*
 * Downloads weekly forecast pages from a weather site and parses their HTML into a LOCALWEATHER
 * model of daily and six-hour forecasts. CheckData drives a refresh: GetCityList fills CityList
 * from the region page identified by Code, then GetData picks one city by Index and calls
 * GetWeather. GetWeather cuts the page into per-day chunks and hands each to OneDayConvert, then
 * to Hour6Convert. Both convert methods write into Local and build Japanese description text from
 * the parsed fields. LoadRegion separately fills the static PlaceCode list from an embedded XML
 * resource.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;

namespace FlipCalendar
{
    public class WeatherData
    {
        /// <summary>
        /// Placeholder for a missing forecast; OneDayConvert and the six-hour converter compare
        /// forecast text against it to blank a day or mark a slot disabled.
        /// </summary>
        public const string NO_VALUE    = "---";
        /// <summary>
        /// Label and unit strings concatenated into the descri text built by OneDayConvert.
        /// </summary>
        public const string MAXTEMP     = "最高気温 ";
        public const string MINTEMP     = "最低気温 ";
        public const string RAINPAR     = "降水確率 ";
        public const string RAINFAL     = "降水量 ";
        public const string TEMPERA     = "℃";
        public const string PERCENT     = "％";
        public const string MILLIME     = "mm";
        public const string WNSPEED     = "m/s";

        /// <summary>
        /// Replaced by a new instance on each GetWeather call and possibly shared with another
        /// WeatherData through Copy.
        /// </summary>
        public LOCALWEATHER Local { get; private set; }
        /// <summary>
        /// Cities parsed from the region page, each with a page path; Index selects one of them.
        /// </summary>
        public List<CITYPAGE> CityList { get; private set; } = new List<CITYPAGE>();

        /// <summary>
        /// Holds the site's publish time when GetCitys can parse it, otherwise construction time;
        /// CheckData measures staleness from it.
        /// </summary>
        public DateTime UpTime { get; set; }
        /// <summary>
        /// Result of the last GetData fetch.
        /// </summary>
        public bool     Update { get; set; }
        public bool     Disp   { get; set; }
        /// <summary>
        /// Region code appended to the weekly-forecast path in GetCityList.
        /// </summary>
        public string   Code   { get; set; }
        public string   City   { get; set; }
        /// <summary>
        /// Site-relative path of the selected city's page; GetLocalUrl derives a base address from
        /// it.
        /// </summary>
        public string   HomeURL{ get; set; }
        /// <summary>
        /// Position in CityList of the city last requested through GetData.
        /// </summary>
        public int      Index  { get; set; }

        public WeatherData()
        {
            Disp    = false;
            Update  = false;
            Index   = 0;
            UpTime  = DateTime.Now;
        }

        public async Task<bool> CheckData()
        {
            // Stale once more than 3 h 10 min have passed since UpTime, e.g. UpTime 09:00 and now
            // 12:11 gives true.
            bool diff   = UpTime.AddHours(3).AddMinutes(10) < DateTime.Now;
            bool ret    = false;
            // Nothing is fetched while fresh data exists, so the method returns false both on
            // failure and when no refresh was due.
            if(null == Local || diff) { 
                ret = GetCityList(Code);
                if(ret) { 
                    ret = await GetData(Index);
                }
            }
            return ret;
        }

        public async Task<bool> GetWeather(string url)
        {
            var     wdata       = new WebData();
            // WebData.Error is a static flag, so it is read right after this call before any other
            // fetch can change it.
            var     str         = await wdata.GetHtml(url);
            if(WebData.Error){
                return false;
            }
            // The page is read into new data, so the data that Copy shares is not written over.
            Local   = new LOCALWEATHER();

            // The first h2 text on the page becomes the city name used in descriptions.
            if(ControlLibrary.Libs.GetText(out string place, str, "<h2>", "<")) {
                City        = place;
            }
            var             sarr        = new string[] { "forecast10days-actab\">" };
            // Chunk 0 is the text before the first day marker, so the loop starts at 1; at most 14
            // day chunks are read, mapped to days 0 to 13.
            string[]        array       = str.Split(sarr, StringSplitOptions.RemoveEmptyEntries);
            int             day         = 0;

            for(int i=1; i<array.Length && i<=14; i++) {
                // Only the first day's chunk gives a date; when it differs from day 0, every day
                // is redated consecutively from it.
                if(1==i && ControlLibrary.Libs.GetText(out string s, array[i], @"""days"">", "日")) {
                    DateTime td = DateConv(s);
                    // Local is the new data made above.
                    if(td != Local.vDays[0].date) {
                        foreach(var d in Local.vDays) {
                            d.date  = td;
                            td      = td.AddDays(1);
                        }
                    }
                }
                OneDayConvert(array[i], day);
                // All four six-hour slots are emptied first, so days that skip the detail parse
                // below keep no values from the previous data.
                Local.vDays[day].get6Hour(0).Clear();
                Local.vDays[day].get6Hour(1).Clear();
                Local.vDays[day].get6Hour(2).Clear();
                Local.vDays[day].get6Hour(3).Clear();
                // OneDayConvert sets accuracy only when the chunk has a reliability field; such
                // days get no six-hour breakdown.
                if(string.IsNullOrEmpty(Local.vDays[day].accuracy)) { 
                    if(ControlLibrary.Libs.GetText(out string forecasts, array[i], @"""forecast-item""", "</dd")) {
                        Hour6Convert(forecasts, day, 0);
                    }
                    if(ControlLibrary.Libs.GetText(out string probpre, array[i], @"""prob-precip-item""", "</dd")) {
                        Hour6Convert(probpre, day, 1);
                    }
                    if(ControlLibrary.Libs.GetText(out string precip, array[i], @"""precip-item""", "</dd")) {
                        Hour6Convert(precip, day, 2);
                    }
                    if(ControlLibrary.Libs.GetText(out string temperature, array[i], @"""temp-item""", "</dd")) {
                        Hour6Convert(temperature, day, 3);
                    }
                    if(ControlLibrary.Libs.GetText(out string humidity, array[i], @"""humidity-item""", "</dd")) {
                        Hour6Convert(humidity, day, 4);
                    }
                    if(ControlLibrary.Libs.GetText(out string wind, array[i], @"""wind-item""", "</dd")) {
                        Hour6Convert(wind, day, 5);
                    }
                }
                ++day;
            }
            return true;
        }

        /// <summary>
        /// Turns a "MM月dd" day string into a date by matching it against today, yesterday and
        /// tomorrow in that order, falling back to today when none match.
        /// </summary>
        DateTime DateConv(string day)
        {
            bool check(DateTime t, string s) {
                return s ==string.Format("{0:MM月dd}", t);
            }

            DateTime td = DateTime.Today;
            if(check(td, day)) {
                return td;
            }
            DateTime ty = td.AddDays(-1);
            if(check(ty, day)) {
                return ty;
            }
            DateTime tm = td.AddDays(1);
            if(check(tm, day)) {
                return tm;
            }
            return td;
        }

        /// <summary>
        /// Splits one detail block into per-slot pieces and passes each with its running slot
        /// number to the four-argument overload, which ignores slots past 3.
        /// </summary>
        public void Hour6Convert(string data, int d, int type)
        {
            int         no  = 0;

            switch(type) {
            case 0:
                string[] sarr = new string[] { @"</p" };
                foreach(string str in data.Split(sarr, StringSplitOptions.RemoveEmptyEntries)) {
                    Hour6Convert(str, d, no, type);
                    no++;
                }
                break;
            case 1:
                string[]    narr1 = new string[] { @"</span>" };
                foreach(string str in data.Split(narr1, StringSplitOptions.RemoveEmptyEntries)) {
                    Hour6Convert(str, d, no, type);
                    no++;
                }
                break;
            case 2:
                string[]    narr2 = new string[] { @"</span>" };
                foreach(string str in data.Split(narr2, StringSplitOptions.RemoveEmptyEntries)) {
                    Hour6Convert(str, d, no, type);
                    no++;
                }
                break;
            case 3:
                // Temperatures come as a bracketed comma list after the label, e.g.
                // "[12,15,20,18]" yields slots 0 to 3 holding "12", "15", "20", "18"; a label at
                // position 0 or absent is skipped.
                int ptmp = data.IndexOf("気温");
                if( 0 < ptmp ) {
                    if(ControlLibrary.Libs.GetText(out string stmp, data.Substring(ptmp), "[", "]")) {
                        foreach(string str in stmp.Split(',')) {
                            Hour6Convert(str, d, no, type);
                            no++;
                        }
                    }
                }
                break;
            case 4:
                // Humidity uses the same bracketed-list layout as temperature.
                int pm = data.IndexOf("湿度");
                if( 0 < pm ) {
                    if(ControlLibrary.Libs.GetText(out string spm, data.Substring(pm), "[", "]")) {
                        foreach(string str in spm.Split(',')) {
                            Hour6Convert(str, d, no, type);
                            no++;
                        }
                    }
                }
                break;
            case 5:
                string[] narr5 = new string[] { @"</p" };
                foreach(string str in data.Split(narr5, StringSplitOptions.RemoveEmptyEntries)) {
                    Hour6Convert(str, d, no, type);
                    no++;
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Stores one field of one six-hour slot chosen by type, then rebuilds the slot's
        /// description from all fields stored so far.
        /// </summary>
        void Hour6Convert(string data, int d, int time, int type)
        {
            if(3 < time) {
                return;
            }
            var w6h = Local.vDays[d].get6Hour(time);
            switch(type) {
            case 0:     // 天気
                if(ControlLibrary.Libs.GetText(out string image, data, @"src=""", @"""")) {
                    w6h.imageUrl    = image;
                }
                if(ControlLibrary.Libs.GetText(out string forecast, data, @"alt=""", @"""")) {
                    w6h.forecast    = forecast;
                }
                break;
            case 1:     // 降水確率
                int idx = data.LastIndexOf("span>");
                // Pieces were split on the closing span tag, so the text after the last opening
                // tag is the value, e.g. "<span>30%" becomes "30".
                w6h.rain    = idx < 0 ? "" : data.Substring(idx+5).Replace("%", "");
                break;
            case 2:     // 降水量
                if(ControlLibrary.Libs.GetText(out string rainfall, data, "><span>", @"&")) {
                    w6h.rainfall    = rainfall;
                }
                break;
            case 3:     // 気温
                w6h.temperat    = data;
                break;
            case 4:     // 湿度
                w6h.humidity    = data;
                break;
            case 5:     // 風
                if(ControlLibrary.Libs.GetText(out string wind, data, @"alt=""", @"""")) {
                    w6h.wind    = wind;
                }
                if(ControlLibrary.Libs.GetText(out string windUrl, data, @"src=""", @"""")) {
                    w6h.windUrl = windUrl;
                }
                // Wind speed is the text from a span tag up to the m/s unit.
                if(ControlLibrary.Libs.GetText(out string airflow, data, @"span>", WNSPEED)) {
                    w6h.airflow = airflow;
                }
                break;
            default:
                break;
            }
            // The disabled flag is recomputed on every call from the forecast text stored by type
            // 0.
            w6h.disable = false;
            if(NO_VALUE == w6h.forecast) {
                w6h.disable = true;
                return;
            }
            // Slot 0 covers 0–6 h, 1 covers 6–12, 2 covers 12–18 and 3 covers 18–24.
            string hours    = time == 0 ? "0時から6" : (1==time) ? "6時から12" : (2==time) ? "12時から18" : "18時から24";
            // GetWeather calls the types in order 0 to 5, so the text is complete only after the
            // last available type has been stored.
            w6h.descri  = string.Format("{0:M月d日(ddd)}\n{1}、{2}時は {3}、", Local.vDays[d].date, City, hours, w6h.forecast)
                        + "気温は " + w6h.temperat
                        + "ど、降水確率 は " + w6h.rain
                        + "％、降水量 は " + w6h.rainfall
                        + "mm、湿度は " + w6h.humidity
                        + "％、" + w6h.wind + "の風、" + w6h.airflow
                        + "メートルでしょう。";
        }

        /// <summary>
        /// Parses the daily summary of one chunk into day d, resetting forecast and accuracy first
        /// so that a chunk without them is detected below.
        /// </summary>
        public void OneDayConvert(string data, int d)
        {
            var             w1d     = Local.vDays[d];
            w1d.forecast    = NO_VALUE;
            w1d.accuracy    = string.Empty;

            if(ControlLibrary.Libs.GetText(out string image, data, @"src=""", @"""")) {
                w1d.imageUrl    = image;
            }
            if(ControlLibrary.Libs.GetText(out string forecast, data, @"alt=""", @"""")) {
                w1d.forecast    = forecast;
            }
            if(ControlLibrary.Libs.GetText(out string hideg, data, @"high-temp"">", "&")) {
                w1d.hideg       = hideg;
            }
            if(ControlLibrary.Libs.GetText(out string lodeg, data, @"low-temp"">", "&")) {
                w1d.lodeg       = lodeg;
            }
            if(ControlLibrary.Libs.GetText(out string rain, data, @"prob-precip"">", @"</div")) {
                // The percent sign is removed because the description appends PERCENT itself.
                w1d.rain        = rain.Replace("%", "");
            }
            if(ControlLibrary.Libs.GetText(out string rainfall, data, @"=""precip"">", @"mm</div")) {
                w1d.rainfall    = rainfall;
            }
            if(ControlLibrary.Libs.GetText(out string accuracy, data, @"accuracy""><span>", @"</span")) {
                w1d.accuracy    = accuracy;
            }
            // No forecast text found: every display field is blanked and no description is built.
            if(NO_VALUE == w1d.forecast) {
                w1d.imageUrl = w1d.hideg = w1d.lodeg = w1d.rain = w1d.rainfall = w1d.accuracy = w1d.descri = string.Empty;
                return;
            }
            string  maxTemp = MAXTEMP + "は " + w1d.hideg + TEMPERA;
            string  minTemp = MINTEMP + "は " + w1d.lodeg + TEMPERA;
            string  rainFal = RAINPAR + "は " + w1d.rain + PERCENT + "\n" + RAINFAL + "は " + w1d.rainfall + MILLIME;
            // When a reliability value exists it replaces the rainfall line in the description.
            if(!string.IsNullOrEmpty(w1d.accuracy)) {
                rainFal = RAINPAR + "は " + w1d.rain + PERCENT + "\n信頼度は " + w1d.accuracy;
            }
            w1d.descri  = string.Format("{0}\n{1:M月d日(ddd)}は、{2}\n{3}\n{4}\n{5} でしょう。",
                                    City, w1d.date, w1d.forecast, maxTemp, minTemp, rainFal);
        }

        public bool GetCityList(string code)
        {
            CityList.Clear();
            // Runs the asynchronous fetch on the thread pool and blocks until it ends, so callers
            // get CityList filled on return.
            Task.Run(async () => { await GetCitys("https://tenki.jp/week/" +code); } ).Wait();
            // Code is stored even when no city was found.
            Code    = code;
            return 0 < CityList.Count;
        }

        public async Task<bool> GetCitys(string url)
        {
            var wdata       = new WebData();
            var str         = await wdata.GetHtml(url);
            if(WebData.Error){
                return false;
            }

            // Both the weekly block and its datetime attribute are required; without either no
            // cities are read and UpTime stays as it was.
            if(!ControlLibrary.Libs.GetText(out string ctmp, str, @"point-week-wrap"">", "date-time\">")){
                return false;
            }

            if(!ControlLibrary.Libs.GetText(out string ts, ctmp, "datetime=\"", "\"")){
                return false;
            }
            if(DateTime.TryParse(ts, out DateTime tm)) {
                UpTime = tm;
            }

            string[]    marr = new string[] { @"</li>" };
            string      pt, pc;
            int         p = 0;
            while(true) {
                p   = str.IndexOf("forecast-point-city-name", p);
                if(p < 0) {
                    break;
                }
                // Skips past the 24-character marker so the next search starts after it and the
                // loop advances.
                p+= 24;
                if(!ControlLibrary.Libs.GetText(out ctmp, str.Substring(p), "<ul", "</ul>")) {
                    break;
                }
                foreach(string data in ctmp.Split(marr, StringSplitOptions.RemoveEmptyEntries)) {
                    // An item lacking a link or link text ends the current list; the search then
                    // moves on to the next city-name marker.
                    if(!ControlLibrary.Libs.GetText(out pt, data, "href=\"", "\">") ||
                       !ControlLibrary.Libs.GetText(out pc, data, "html\">", "</a")){
                        break;
                    }
                    // A link ending in "-10days.html" becomes "/10days.html", which is the suffix
                    // GetLocalUrl looks for.
                    CityList.Add(new CITYPAGE() { city = pc, url = pt.Replace("-10", "/10") });
                }
            }
            return true;
        }

        public async Task<bool> GetData(int no)
        {
            // Rejects an empty list or an index past its end without touching City, HomeURL or
            // Index.
            if(CityList.Count == 0 || CityList.Count <= no) {
                return false;
            }
            City    = CityList[no].city;
            if(Local == null) { 
                Local   = new LOCALWEATHER();
            }
            HomeURL = CityList[no].url;
            Update  = await GetWeather("https://tenki.jp" + HomeURL);
            // Index is saved even when the fetch failed.
            Index   = no;
            return Update;
        }

        /// <summary>
        /// Shared by all instances and refilled by LoadRegion.
        /// </summary>
        static public List<PLACECODE> PlaceCode { get; private set; } = new List<PLACECODE>(); 

        /// <summary>
        /// Returns null when no data is loaded or day is past the parsed days.
        /// </summary>
        public WEATHER1DAY GetWeather1Day(int day)
        {
            if(null == Local) {
                return null;
            }
            if(Local.vDays.Count <= day) {
                return null;
            }
            return Local.vDays[day];
        }

        /// <summary>
        /// Local is shared by reference, not copied; a fetch through either object replaces its
        /// own Local with new data, so it never writes into the other's.
        /// </summary>
        public void Copy(WeatherData w)
        {
            Local   = w.Local;
            // CityList is not copied, so GetLocalUrl on the receiving object returns empty until
            // its own list is filled.
            Code    = w.Code;
            Index   = w.Index;
            Update  = w.Update;
            City    = w.City;
            UpTime  = w.UpTime;
            HomeURL = w.HomeURL;
        }

        public string GetLocalUrl()
        {
            // Index must still be valid for the current CityList before HomeURL is used.
            int index   = Index;
            if(CityList.Count == 0 || CityList.Count <= index) {
                return string.Empty;
            }
            // Cuts HomeURL before its 10-day page name, e.g. "/a/b/10days.html" gives the site
            // root plus "/a/b/".
            int             i           = HomeURL.IndexOf(@"10days.html", StringComparison.OrdinalIgnoreCase);
            if(i<0) {
                return string.Empty;
            }

            return "https://tenki.jp" + HomeURL.Substring(0, i);
        }

        public void LoadRegion()
        {
            // Any exception while reading ends the load silently, leaving whatever entries were
            // already added.
            PlaceCode.Clear();
            var     uri     = new Uri("pack://application:,,,/Resources/WeatherCode.xml");
            try{
                using(var reader = XmlReader.Create(Application.GetResourceStream(uri).Stream, new XmlReaderSettings { CloseInput = true })) {
                    while(reader.Read()) {
                        if(reader.NodeType == XmlNodeType.Element && "Data" == reader.Name && reader.NodeType != XmlNodeType.EndElement) {
                            PlaceCode.Add(GetPlaceCode(reader));
                        }
                    }
                }
            }catch {}
        }

        /// <summary>
        /// Reads the Place attribute, then consumes the reader up to the matching Data end tag, so
        /// the caller's loop resumes after this element; a later Code element overwrites an earlier
        /// one.
        /// </summary>
        PLACECODE GetPlaceCode(XmlReader reader)
        {
            var     place   = new PLACECODE();
            place.place     = reader.GetAttribute("Place");
            while(reader.Read()) {
                if(reader.NodeType == XmlNodeType.EndElement && reader.Name == "Data") {
                    break;
                }
                if(reader.NodeType == XmlNodeType.Element && "Code" == reader.Name) {
                    place.code  = reader.ReadString();
                }
            }
            return place;
        }
    }
}
