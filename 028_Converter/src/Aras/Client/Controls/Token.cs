namespace Aras.Client.Controls
{
    /// <summary>
    /// One symbol of a parse: its kind (a vocabulary token kind or a grammar symbol) and its text.
    /// </summary>
    public class Token
    {
        private string kind;
        private string text;

        public Token(string kind, string text)
        {
            this.kind = kind;
            this.text = text;
        }

        public string Kind
        {
            get { return kind; }
        }

        public string Text
        {
            get { return text; }
            set { text = value; }
        }
    }
}
