// Stand-in for the MarkdownSharp Markdown class (not served here), compiled into the core: it
// hands the text on to the Markdig package, which writes empty elements as "<br />".
namespace FileJugglerCore.Actions.Evernote
{
    public class Markdown
    {
        public Markdown(MarkdownOptions options)
        {
        }

        public string Transform(string text)
        {
            return Markdig.Markdown.ToHtml(text);
        }
    }
}
