// Stand-in for MelvinixTid.TextBoxNr, the numeric text box of another library of the maker,
// which can't be had: a small working replacement with only the members that Form1 uses.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace MelvinixTid
{
    /// <summary>
    /// A text box that takes only a whole number within Min..Max
    /// </summary>
    public class TextBoxNr : UserControl
    {
        public delegate void textChanged(object sender);

        /// <summary>
        /// Raised when the text has changed
        /// </summary>
        public event textChanged textChange;

        private TextBox box = new TextBox();
        private string accepted = "";

        public int Max { get; set; }
        public int Min { get; set; }

        /// <summary>
        /// A leading minus is allowed
        /// </summary>
        public bool negative_value { get; set; }

        public bool Readonly
        {
            get { return box.ReadOnly; }
            set { box.ReadOnly = value; }
        }

        [Browsable(true)]
        public override string Text
        {
            get { return box.Text; }
            set { box.Text = value; }
        }

        public TextBoxNr()
        {
            Max = int.MaxValue;
            Min = int.MinValue;
            box.Dock = DockStyle.Fill;
            box.TextChanged += new EventHandler(box_TextChanged);
            Controls.Add(box);
        }

        private void box_TextChanged(object sender, EventArgs e)
        {
            if (!Valid(box.Text))
            {
                box.Text = accepted;
                box.SelectionStart = box.Text.Length;
                return;
            }
            accepted = box.Text;
            if (textChange != null)
            {
                textChange(this);
            }
        }

        /// <summary>
        /// Empty, a lone leading minus, or a whole number within Min..Max
        /// </summary>
        private bool Valid(string text)
        {
            string digits = text;
            if (negative_value && text.StartsWith("-"))
            {
                digits = text.Substring(1);
            }
            foreach (char c in digits)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            long value;
            if (!long.TryParse(text, out value))
            {
                return digits.Length == 0;
            }
            return value >= Min && value <= Max;
        }
    }
}
