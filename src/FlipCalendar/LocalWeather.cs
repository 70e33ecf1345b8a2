/*
 * Holds the data model for a two-week local forecast and a helper that downloads page text.
 * LOCALWEATHER is built with one WEATHER1DAY per day for 14 days from today. Each day starts with
 * four disabled WEATHER6HOUR slots, so code can index days and slots before any data is filled in.
 * WEATHER6HOUR.Clear puts a slot back into that empty, disabled state. WebData.GetHtml returns the
 * fetched text, or an empty string on failure, and reports the failure through a static flag.
 */
using ControlLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace FlipCalendar
{
  //===========================================================================
  /// <summary>
  /// 地方コード
  /// </summary>
  public class PLACECODE
  {
    public string place;  // 地方
    public string code;   // コード
  }
  //===========================================================================
  /// <summary>
  /// 都道府県予報
  /// </summary>
  public class CITYPAGE
  {
    public string city; // 都道府県予報
    public string url;  // URL
  }
  //===========================================================================
  /// <summary>
  /// 天気6時
  /// </summary>
  public class WEATHER6HOUR
  {
    public string imageUrl; // 天気アイコン
    public string forecast; // 天気
    public string temperat; // 温度 (気温)
    public string humidity; // 湿度
    public string rain;     // 確率
    public string rainfall; // 降水量
    public string wind;     // 風向
    public string airflow;  // 風速
    public string windUrl;  // 風向アイコン
    public string descri;   // 説明
    public bool disable;    // 予報が出ない

    public WEATHER6HOUR()
    {
      Clear();
    }
    public void Clear()
    {
      imageUrl = forecast = temperat = humidity = rain = rainfall = wind = airflow = windUrl = descri = string.Empty;
      // disable is true until a forecast is stored; Clear sets it back so the slot again counts as
      // having no forecast.
      disable = true;
    }
  }
  //===========================================================================
  /// <summary>
  /// 天気１日
  /// </summary>
  public class WEATHER1DAY
  {
    public DateTime date; // 日付
    public string imageUrl; // 天気アイコン
    public string forecast; // 天気
    public string hideg;    // 最高気温
    public string lodeg;    // 最低気温
    public string rain;     // 降水確率
    public string rainfall; // 降水量
    public string accuracy; // 予報の確度
    public string descri;   // 説明
    public List<WEATHER6HOUR> v6Hours; // 6時間データ

    public WEATHER1DAY()
    {
      v6Hours = new List<WEATHER6HOUR>();
      // Every day gets exactly four slots, so get6Hour accepts 0 to 3 and returns null for 4 or
      // more.
      for (int i = 0; i < 4; i++)
      {
        v6Hours.Add(new WEATHER6HOUR
        {
          disable = true,
        });
      }
      forecast = WeatherData.NO_VALUE;
    }

    public WEATHER6HOUR get6Hour(int h)
    {
      // Returns null instead of throwing when the list is missing or empty, or when h is at or
      // past its end.
      if (null == v6Hours || 0 == v6Hours.Count || v6Hours.Count <= h)
      {
        return null;
      }
      return v6Hours[h];
    }
  }
  //===========================================================================
  /// <summary>
  /// 予報業務
  /// </summary>
  public class LOCALWEATHER
  {
    public List<WEATHER1DAY> vDays;

    public LOCALWEATHER()
    {
      vDays = new List<WEATHER1DAY>();

      // Day i holds Today plus i, so index 0 is today and index 13 is thirteen days later; the
      // dates are fixed when the object is built.
      DateTime date = DateTime.Today;
      int max = 14;
      for (int i = 0; i < max; i++)
      {
        vDays.Add(new WEATHER1DAY() { date = date });
        date = date.AddDays(1);
      }
    }
  }
  //===========================================================================
  /// <summary>
  /// Web取得用クラス
  /// </summary>
  public class WebData
  {
    /// <summary>
    /// Static, so it is shared by every WebData instance and reflects only the most recent GetHtml
    /// call.
    /// </summary>
    static public bool Error { get; private set; }

    public async Task<string> GetHtml(string url)
    {
      string data = string.Empty;
      // Reset before each fetch. On any exception it is set and the empty string is still
      // returned, so callers must check Error to tell a failure from an empty page.
      Error = false;

      try
      {
        data = await ControlLibrary.Libs.GetHtmlData(url, null);
      }
      catch(Exception)
      {
        Error = true;
      }
      return data;
    }
  }
}
