/*
 * Holds one log entry: its time, text and MsgType.
 */
namespace IxneRix.Log
{
    public class Msg
    {
        private System.DateTime datetime;

        public System.DateTime Datetime
        {
            get { return datetime; }
            set { datetime = value; }
        }
        private string text;

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
        private MsgType type;

        public MsgType Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// A default entry has empty text, MsgType.Unknown, and the current local time.
        /// </summary>
        public Msg()
            : this("", MsgType.Unknown)
        {
        }

        /// <summary>
        /// Stamps the entry with DateTime.Now at construction, not when it is written.
        /// </summary>
        public Msg(string t, MsgType p) : this(System.DateTime.Now, t, p)
        {
        }

        public Msg(System.DateTime dt, string t, MsgType p)
        {
            this.datetime = dt;
            this.type = p;
            this.text = t;
        }

        public override string ToString()
        {
            // Produces "time<TAB>text<LF>", with the time formatted by the current culture. The
            // type is not included.
            return this.datetime.ToString() + "\t" + this.text + "\n";
        }
    }
}
