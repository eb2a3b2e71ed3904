namespace AMESRestful.Areas.HelpPage
{
    // A sample shown as plain text on the Help page
    public class TextSample
    {
        public TextSample(string text)
        {
            Text = text;
        }

        public string Text { get; private set; }

        public override string ToString()
        {
            return Text;
        }
    }
}
