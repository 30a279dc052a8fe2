namespace BraneTor
{
    /// <summary>
    /// Receives the reply of a request sent through ClientToServer ("" when the request failed).
    /// </summary>
    public interface IClientPost
    {
        void ClientPostResult(string sRes);
    }

    public delegate void HttpPostError(string sMsg);

    public enum HttpPostType
    {
        JSON,
        TEXT
    }

    /// <summary>
    /// A view whose submit button is disabled while a request runs and enabled again by PromptingUser.
    /// </summary>
    public interface IClickButtonCtr
    {
        void ActiveButton();
    }
}
