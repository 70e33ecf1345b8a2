/*
 * Small shared types: event arguments for speech requests and recognition results, a voice-command
 * row, a property-change base for view models, and color helpers. The color helpers look up named
 * colors, judge whether text and background are too close in brightness, and invert a color.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace ControlLibrary
{
    /// <summary>
    /// 読み上げ要求
    /// </summary>
    public class TalkingArgs : EventArgs
    {
        public TalkingArgs(string text) { Text = text; }
        public string Text { get; }
    }

    public delegate void EventTalkingHandler(object sender, TalkingArgs e);

    /// <summary>
    /// 音声認識の結果
    /// </summary>
    public class ListenArgs : EventArgs
    {
        public ListenArgs(string text) { Text = text; }
        public string Text { get; }
    }

    /// <summary>
    /// 音声コマンド: 言葉とコマンド番号
    /// </summary>
    public class VoiceTable
    {
        public string Voice { get; set; }
        public int CmdNo { get; set; }
    }

    /// <summary>
    /// INotifyPropertyChanged の基本実装
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            // An equal value raises no event and returns false, so callers can use the result to
            // skip follow-up work.
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }

    /// <summary>
    /// 名前付きの色
    /// </summary>
    public class ColorData
    {
        public ColorData(Color code, string name)
        {
            Code = code;
            Name = name;
        }
        public Color Code { get; }
        public string Name { get; }

        /// <summary>
        /// 色の名前("Gold" など)を色にする。知らない名前なら fallback
        /// </summary>
        public static Color ConvertColor(string name, Color fallback)
        {
            // Looks up a public static property of Colors by exact, case-sensitive name through
            // reflection; null or unknown names give fallback.
            var prop = typeof(Colors).GetProperty(name ?? string.Empty);
            return prop == null ? fallback : (Color)prop.GetValue(null);
        }
    }

    /// <summary>
    /// 文字色と背景色の見分け
    /// </summary>
    public static class ColorCheck
    {
        /// <summary>
        /// 明るさの差が小さく見分けにくい時 true (透明な背景は除く)
        /// </summary>
        public static bool NearColor(Color front, Color back)
        {
            // Example: white text (255) on a 255,255,0 yellow background (about 225.9) differs by
            // about 29, below 32, so the pair counts as near; a fully transparent background
            // always returns false.
            return back.A != 0 && Math.Abs(Luminance(front) - Luminance(back)) < 32;
        }

        /// <summary>
        /// 反転色
        /// </summary>
        public static Color Inverted(Color c)
        {
            // A fully transparent input comes back opaque: ARGB 0,10,20,30 becomes
            // 255,245,235,225; any other alpha value is kept.
            return Color.FromArgb(c.A == 0 ? (byte)255 : c.A, (byte)(255 - c.R), (byte)(255 - c.G), (byte)(255 - c.B));
        }

        private static double Luminance(Color c)
        {
            return 0.299 * c.R + 0.587 * c.G + 0.114 * c.B;
        }
    }
}
