/*
 * Edits a message as pages of 42 one-character text boxes, with the current page's start offset
 * held in the static s_nIndex, which is shared by all instances and by getMessage. Update merges
 * the current page's boxes back into _message, so Up, Dn and getTextData call it before moving or
 * reading. setTextData then fills the boxes from the page at s_nIndex and sets the page label and
 * button states. getMessage pages through a given string separately, wrapping at both ends, and
 * Reset makes its next call start at the first page.
 */
namespace FlipCalendar {
	using System;
	using System.Windows;
	using System.Windows.Controls;
	using System.Windows.Markup;

	/// <summary>
	/// MessageText.xaml の相互作用ロジック
	/// </summary>
	public partial class MessageText : System.Windows.Controls.UserControl
	{
		private const int xMaxCell	= 42;
		/// <summary>
		/// Character offset of the current page, a multiple of 42; -1 means getMessage has not
		/// started.
		/// </summary>
		private static int s_nIndex = -1;
		private string _message = string.Empty;
		private TextBox[] _TBox;

		/// <summary>
		/// コンストラクタ
		/// </summary> 
		public MessageText()
		{	
			InitializeComponent();
			s_nIndex = 0;
			TextBox[] tb = {
				textBox01, textBox02, textBox03, textBox04, textBox05, textBox06, textBox07,
				textBox08, textBox09, textBox10, textBox11, textBox12, textBox13, textBox14,
				textBox15, textBox16, textBox17, textBox18, textBox19, textBox20, textBox21,
				textBox22, textBox23, textBox24, textBox25, textBox26, textBox27, textBox28,
				textBox29, textBox30, textBox31, textBox32, textBox33, textBox34, textBox35,
				textBox36, textBox37, textBox38, textBox39, textBox40, textBox41, textBox42,
			};
			_TBox = tb;
		}

		public void Update()
		{
			string message = string.Empty;
			// An empty message still has one page, so text typed into its boxes is read back.
			for (int i = 0; i == 0 || i < _message.Length; i += xMaxCell)
			{
				// Only the page at s_nIndex is read from the boxes; other pages come from the
				// stored text.
				if (i == s_nIndex)
				{
					message += getPageData();
				}
				else
				{
					message += _message.Substring(i, (i + xMaxCell <= _message.Length) ? xMaxCell : _message.Length - i);
				}
			}
			// Drops the full-width spaces that empty boxes contribute at the end.
			_message = message.TrimEnd('　');
		}

		public void Up(Label page, Button up, Button dn)
		{
			Update();
			if (s_nIndex + xMaxCell < _message.Length)
			{
				s_nIndex+=xMaxCell;
			}
			setTextData(page, up, dn);
		}

		public void Dn(Label page, Button up, Button dn)
		{
			Update();
			if (0 <= s_nIndex - xMaxCell)
			{
				s_nIndex-=xMaxCell;
			}
			setTextData(page, up, dn);
		}

		public string getPageText()
		{
			return _message.Substring(s_nIndex, (s_nIndex + xMaxCell <= _message.Length ) ? xMaxCell : _message.Length - s_nIndex);
		}

		public string getTextData()
		{
			Update();
			string output = string.Empty;
			for (var i = 0; i < _message.Length; i++)
			{
				output += _message.Substring(i, 1);
				// A line break after every 7 characters turns a 42-cell page into 6 rows.
				if ((i+1) % 7 == 0)
				{
					output += "\r\n";
				}
			}
			return output;
		}

		public void setTextData(string msg, Label dsp, Button up, Button dn)
		{
			_message = msg.Replace( "\r", "" ).Replace( "\n", "" );
			setTextData(dsp, up, dn);
		}

		private void setTextData(Label dsp, Button up, Button dn)
		{
			// Steps back when the text has shrunk, e.g. length 50 at offset 84 moves to 42.
			while (0 < s_nIndex && _message.Length <= s_nIndex)
			{
				s_nIndex -= xMaxCell;
			}
			up.IsEnabled = s_nIndex + xMaxCell < _message.Length;
			dn.IsEnabled = 0 < s_nIndex;
			int page = s_nIndex / xMaxCell + 1;
			// Page count rounds up, e.g. 50 characters make 2 pages.
			int area = (_message.Length) / xMaxCell + (((_message.Length) % xMaxCell != 0) ? 1 : 0);
			dsp.Content = string.Format("{0}/{1}", page, area);
			if (!up.IsEnabled && !dn.IsEnabled)
			{
				s_nIndex = 0;
			}
			string message = getPageText();

			for (int i = 0; i < xMaxCell; i++)
			{
				string val = (i < message.Length) ? message.Substring(i,1) : string.Empty;
				// Spaces show as empty boxes; getPageData turns empty boxes back into full-width
				// spaces.
				if ("　" == val || " " == val)
				{
					val = string.Empty;
				}
				_TBox[i].Text = val;
			}
		}

		public string getPageData()
		{
			string message = string.Empty;
			for (int i = 0; i < xMaxCell; i++)
			{
				message += (0 < _TBox[i].Text.Length) ? _TBox[i].Text.Substring(0,1) : "　";
			}
			return message;
		}

		public static void Reset()
		{
			s_nIndex = -1;
		}

		public static string getMessage(string str, bool up)
		{
			if (s_nIndex < 0)
			{
				s_nIndex = 0;
			}
			else if (up)
			{
				if (s_nIndex + xMaxCell < str.Length)
				{
					s_nIndex += xMaxCell;
				}
				else
				{
					s_nIndex = 0;
				}
			}
			else
			{
				if (0 <= s_nIndex - xMaxCell)
				{
					s_nIndex-=xMaxCell;
				}
				else
				{
					s_nIndex = 0;
					// Going back from the first page wraps to the last page's start, e.g. length
					// 100 gives 84.
					while (s_nIndex + xMaxCell < str.Length)
					{
						s_nIndex += xMaxCell;
					}
				}
			}
			return str.Substring(s_nIndex, (s_nIndex + xMaxCell <= str.Length ) ? xMaxCell : str.Length - s_nIndex);
		}
	}
}
