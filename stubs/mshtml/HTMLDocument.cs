// Stand-in for the mshtml interop (the Internet Explorer document model behind the WPF
// WebBrowser). That renderer is not served here; these are only the document, element and style
// members the WeChat login widget uses.
namespace mshtml
{
    public interface HTMLDocument
    {
        IHTMLElement documentElement { get; }

        IHTMLElement body { get; }
    }

    public interface IHTMLElement
    {
        IHTMLStyle style { get; }

        void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1);
    }

    public interface IHTMLStyle
    {
        string overflow { get; set; }
    }
}
