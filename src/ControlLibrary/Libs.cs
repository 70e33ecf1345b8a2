/*
 * Shared helpers for a desktop app: detecting a packaged (MSIX) install and its local-state
 * folder, fetching web pages through one shared HttpClient, and slicing text between two markers.
 * They also split command lines that may arrive as a custom URL, copy an embedded icon to disk and
 * convert settings strings to typed values. SetHtmlHead configures the shared client and should
 * run before GetHtmlData makes its first request.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// 共通処理
    /// </summary>
    public static class Libs
    {
        private static readonly HttpClient s_Client = new();
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetCurrentPackageFamilyName(ref int length, StringBuilder name);

        /// <summary>
        /// ストアアプリ(MSIX パッケージ)として動いていれば true と、そのローカルデータフォルダ
        /// </summary>
        public static bool GetStoreLocal(string exePath, string packageId, out string localPath)
        {
            localPath = string.Empty;
            int length = 0;
            // The first call, with a zero length and no buffer, only asks for the size: an
            // unpackaged process gets APPMODEL_ERROR_NO_PACKAGE, while a packaged one gets the
            // required length written back for the second call.
            if (GetCurrentPackageFamilyName(ref length, null) == APPMODEL_ERROR_NO_PACKAGE) return false;
            var name = new StringBuilder(length);
            if (GetCurrentPackageFamilyName(ref length, name) != 0) return false;
            string family = name.ToString();
            // The family name must start with packageId, ignoring case; any other package family
            // returns false with an empty path.
            if (!family.StartsWith(packageId, StringComparison.OrdinalIgnoreCase)) return false;
            localPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                     "Packages", family, "LocalState");
            return true;
        }

        /// <summary>
        /// HTTP の初期設定。Shift_JIS などのコードページも使えるようにする
        /// </summary>
        public static void SetHtmlHead()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // A user agent that is already present means setup has run, so the timeout is not set
            // again; HttpClient accepts a Timeout change only before its first request.
            if (s_Client.DefaultRequestHeaders.UserAgent.Count != 0) return;
            s_Client.DefaultRequestHeaders.UserAgent.ParseAdd("Mozilla/5.0 (Windows NT 10.0; Win64; x64)");
            s_Client.Timeout = TimeSpan.FromSeconds(30);
        }

        /// <summary>
        /// Web ページを文字列で取得する。encoding が null なら UTF-8。失敗時は例外
        /// </summary>
        public static async Task<string> GetHtmlData(string url, Encoding encoding)
        {
            byte[] data = await s_Client.GetByteArrayAsync(url);
            // The whole body is read as bytes and decoded with the given encoding; any charset the
            // server declares is not consulted.
            return (encoding ?? Encoding.UTF8).GetString(data);
        }

        /// <summary>
        /// source の startMark の後から次の endMark までを result に返す
        /// </summary>
        public static bool GetText(out string result, string source, string startMark, string endMark)
        {
            result = string.Empty;
            if (string.IsNullOrEmpty(source)) return false;
            int start = source.IndexOf(startMark, StringComparison.Ordinal);
            if (start < 0) return false;
            start += startMark.Length;
            // Only the first startMark and the first endMark after it count; for source
            // "a<b>x</b>" with "<b>" and "</b>", start becomes 4, end becomes 5 and result is "x".
            int end = source.IndexOf(endMark, start, StringComparison.Ordinal);
            if (end < 0) return false;
            result = source.Substring(start, end - start);
            return true;
        }

        /// <summary>
        /// コマンドライン引数を分ける。"flipcalendar-args:/sub /alarm 15" の URL 形式も受ける
        /// </summary>
        public static IEnumerable<string> ArgumentSplit(string[] args, string urlScheme, out string values)
        {
            values = string.Join(" ", args);
            if (0 < args.Length && args[0].StartsWith(urlScheme, StringComparison.OrdinalIgnoreCase))
            {
                // The scheme prefix is cut from the joined text, percent escapes are decoded and
                // the rest is split on spaces, so "scheme:/sub%20/alarm%2015" yields /sub, /alarm
                // and 15; otherwise args are returned as given.
                values = Uri.UnescapeDataString(string.Join(" ", args).Substring(urlScheme.Length));
                return values.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            }
            return args;
        }

        /// <summary>
        /// 埋め込みのアイコンをファイルにコピーする(ショートカット用)
        /// </summary>
        public static void CopyModuleIcon(string destPath, string packUri)
        {
            try
            {
                using var src = Application.GetResourceStream(new Uri(packUri)).Stream;
                using var dst = File.Create(destPath);
                src.CopyTo(dst);
            }
            catch (IOException) { }
        }

        /// <summary>
        /// 設定ファイルの文字列を T に変換する。変換できなければ fallback
        /// </summary>
        public static T CheckValue<T>(string text, T fallback)
        {
            // Each branch both checks the type and parses; a parse failure falls through to the
            // final else, so CheckValue("abc", 5) returns 5, and an unsupported type such as
            // double always returns fallback.
            if (text == null) return fallback;
            object value;
            if (typeof(T) == typeof(string)) value = text;
            else if (typeof(T) == typeof(bool) && bool.TryParse(text, out bool b)) value = b;
            else if (typeof(T) == typeof(int) && int.TryParse(text, out int i)) value = i;
            else if (typeof(T) == typeof(Version) && Version.TryParse(text, out Version v)) value = v;
            else if (typeof(T) == typeof(Color) && text.StartsWith('#'))
            {
                // Colors are accepted only in # form, such as "#FF0000"; a malformed # string
                // gives fallback through the caught FormatException.
                try { value = ColorConverter.ConvertFromString(text); }
                catch (FormatException) { return fallback; }
            }
            else return fallback;
            return (T)value;
        }
    }

    /// <summary>
    /// 作業フォルダ
    /// </summary>
    public static class AssemblyData
    {
        /// <summary>
        /// path があればそのフォルダ(無ければ作る)、無ければ実行ファイルのフォルダ
        /// </summary>
        public static string GetFilePath(Assembly assembly, string path)
        {
            if (string.IsNullOrEmpty(path)) return Path.GetDirectoryName(assembly.Location);
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
