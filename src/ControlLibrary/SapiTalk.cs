/*
 * Wraps the speech synthesizer for reading text aloud and choosing among installed voices. The
 * constructor tolerates a missing engine, leaving Enable false so the speak and cancel calls do
 * nothing. Talkers numbers the enabled voices of one language from 0 and selects one, and the menu
 * and tooltip helpers read and change that selection through AvatorNo.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Synthesis;
using System.Windows.Controls;

namespace ControlLibrary
{
    /// <summary>
    /// 音声合成(読み上げ)
    /// </summary>
    public class SapiTalk
    {
        /// <summary>
        /// インストールされた音声
        /// </summary>
        public class TalkInfo
        {
            public string Name { get; set; }
        }

        private readonly SpeechSynthesizer _synth;
        private Dictionary<int, TalkInfo> _talkers = new();
        private int _avatorNo;

        public SapiTalk()
        {
            try
            {
                _synth = new SpeechSynthesizer();
                _synth.SetOutputToDefaultAudioDevice();
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is InvalidOperationException || ex is TypeInitializationException)
            {
                _synth = null;  // 音声合成エンジンが無い
            }
        }

        /// <summary>読み上げエンジンがある</summary>
        public bool Enable { get { return _synth != null; } }

        /// <summary>読み上げ On/Off</summary>
        public bool Talk { get; set; }

        /// <summary>選択中の音声の番号</summary>
        public int AvatorNo
        {
            get { return _avatorNo; }
            set
            {
                // A number not in the current voice table is ignored, leaving the previous voice
                // selected.
                if (!_talkers.TryGetValue(value, out TalkInfo info)) return;
                _avatorNo = value;
                _synth.SelectVoice(info.Name);
            }
        }

        /// <summary>
        /// 言語 ID (16進, "411" = ja-JP) の音声一覧を作り、talker 番を選ぶ
        /// </summary>
        public Dictionary<int, TalkInfo> Talkers(string lcid, int talker)
        {
            // The language id is hexadecimal: "411" parses to 0x411, that is 1041.
            var culture = new CultureInfo(int.Parse(lcid, NumberStyles.HexNumber));
            int no = 0;
            // The counter increments as the dictionary is built, so keys run 0, 1, 2 in the order
            // the enabled voices are returned, replacing any earlier table.
            _talkers = _synth.GetInstalledVoices(culture).Where(v => v.Enabled)
                             .ToDictionary(v => no++, v => new TalkInfo { Name = v.VoiceInfo.Name });
            // An unknown talker falls back to 0; with no enabled voices, 0 is absent too, so the
            // setter leaves AvatorNo unchanged.
            AvatorNo = _talkers.ContainsKey(talker) ? talker : 0;
            return _talkers;
        }

        public void SpeakAsyncCancelAll()
        {
            _synth?.SpeakAsyncCancelAll();
        }

        public void Readaloud(string text)
        {
            _synth?.SpeakAsync(text);
        }

        /// <summary>
        /// ボタンに音声を選ぶメニューを付ける
        /// </summary>
        public void SetPopupMenu(Button button, Dictionary<int, TalkInfo> talkers)
        {
            var menu = new ContextMenu();
            foreach (var talker in talkers)
            {
                var item = new MenuItem { Header = talker.Value.Name, IsCheckable = true, Tag = talker.Key };
                item.Click += (s, e) =>
                {
                    // The clicked item's Tag holds the voice number, and the tooltip is rebuilt so
                    // that it names the new voice.
                    AvatorNo = (int)item.Tag;
                    SetVoiceTip(button, talkers);
                };
                menu.Items.Add(item);
            }
            menu.Opened += (s, e) =>
            {
                // Checks are recomputed on every open, so only the current voice is ticked even
                // after a checkable item toggled itself on click.
                foreach (MenuItem item in menu.Items) item.IsChecked = (int)item.Tag == AvatorNo;
            };
            button.ContextMenu = menu;
        }

        /// <summary>
        /// ボタンのツールチップに On/Off と音声名を出す
        /// </summary>
        public void SetVoiceTip(Button button, Dictionary<int, TalkInfo> talkers)
        {
            // A voice number missing from talkers shows an empty name line.
            string name = talkers.TryGetValue(AvatorNo, out TalkInfo info) ? info.Name : string.Empty;
            button.ToolTip = new ToolTip
            {
                Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom,
                Content = (Talk ? "音声:On" : "音声:Off") + "\n" + name + "\n(右クリックで音声の選択)",
            };
        }
    }
}
