/// <summary>
/// Analytics event categories; ToString gives the category sent.
/// </summary>
public enum EventCategory
{
    常规事件,
}
