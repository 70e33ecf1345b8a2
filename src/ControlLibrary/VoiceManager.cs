using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Speech.Recognition;
using System.Xml;

namespace ControlLibrary
{
    /// <summary>
    /// 音声コマンドの認識
    /// </summary>
    public class VoiceManager
    {
        private SpeechRecognitionEngine _engine;
        private List<VoiceTable> _table = new();
        private readonly List<VoiceTable> _saved = new();

        public event EventHandler<ListenArgs> EventRecognition;

        /// <summary>認識エンジンがある</summary>
        public bool Enable { get { return _engine != null; } }

        /// <summary>認識中</summary>
        public bool Active { get; private set; }

        /// <summary>
        /// 言語 ID (16進) の認識エンジンを作り、コマンドの言葉を文法にする。
        /// Setting.xml で直した言葉があればそれを使う
        /// </summary>
        public bool Initialize(string lcid, bool listen, List<VoiceTable> commands)
        {
            var culture = new CultureInfo(int.Parse(lcid, NumberStyles.HexNumber));
            try
            {
                var info = SpeechRecognitionEngine.InstalledRecognizers().FirstOrDefault(r => r.Culture.Equals(culture));
                if (info == null) return false;
                _engine = new SpeechRecognitionEngine(info);
                _engine.SetInputToDefaultAudioDevice();
            }
            catch (Exception ex) when (ex is PlatformNotSupportedException || ex is InvalidOperationException)
            {
                _engine = null;     // 認識エンジンかマイクが無い
                return false;
            }
            _table = 0 < _saved.Count ? new List<VoiceTable>(_saved) : commands;
            _engine.SpeechRecognized += (s, e) => EventRecognition?.Invoke(this, new ListenArgs(e.Result.Text));
            LoadGrammar();
            SetState(listen);
            return true;
        }

        /// <summary>
        /// 言葉のコマンド番号。コマンドでなければ 0
        /// </summary>
        public int SearchCmd(string text)
        {
            return _table.FirstOrDefault(v => v.Voice == text)?.CmdNo ?? 0;
        }

        /// <summary>
        /// 認識の開始/停止。できなければ false
        /// </summary>
        public bool SetState(bool active)
        {
            if (_engine == null) return false;
            if (active && !Active) _engine.RecognizeAsync(RecognizeMode.Multiple);
            if (!active && Active) _engine.RecognizeAsyncCancel();
            Active = active;
            return true;
        }

        /// <summary>
        /// 言葉の表を edit なら VoiceSetDlg で直し、文法を読み直す。listen なら続けて認識を始める
        /// </summary>
        public void RuleUpdate(bool edit, bool listen = true)
        {
            if (_engine == null) return;
            if (edit)
            {
                var rules = VoiceSetDlg.Edit(_table);
                if (rules == null) return;
                _table = rules;
                _saved.Clear();
                _saved.AddRange(rules);
            }
            LoadGrammar();
            if (listen) SetState(true);
        }

        private void LoadGrammar()
        {
            _engine.UnloadAllGrammars();
            var words = _table.Select(v => v.Voice).Where(v => !string.IsNullOrWhiteSpace(v)).Distinct().ToArray();
            if (words.Length == 0) return;
            var builder = new GrammarBuilder(new Choices(words)) { Culture = _engine.RecognizerInfo.Culture };
            _engine.LoadGrammar(new Grammar(builder));
        }

        /// <summary>
        /// 直した言葉の表を &lt;VoiceData&gt; に書く
        /// </summary>
        public void SaveData(XmlWriter writer)
        {
            writer.WriteStartElement("VoiceData");
            foreach (var v in _saved)
            {
                writer.WriteStartElement("Rule");
                writer.WriteAttributeString("CmdNo", v.CmdNo.ToString(CultureInfo.InvariantCulture));
                writer.WriteAttributeString("Voice", v.Voice);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// &lt;VoiceData&gt; を読む。終了タグまで進める
        /// </summary>
        public void LoadData(XmlReader reader)
        {
            _saved.Clear();
            if (reader.IsEmptyElement) return;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.EndElement && reader.Name == "VoiceData") break;
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Rule" &&
                    int.TryParse(reader.GetAttribute("CmdNo"), out int no))
                {
                    _saved.Add(new VoiceTable { CmdNo = no, Voice = reader.GetAttribute("Voice") ?? string.Empty });
                }
            }
        }
    }
}
