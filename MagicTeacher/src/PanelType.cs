/// <summary>
/// The program's screens, as named in the analytics.
/// </summary>
public enum PanelType
{
    Null,
    PC_登录注册,
    PC_教材列表,
    PC_AR课件列表,
    PC_AR课件详情,
    PC_AR卡片,
    PC_AR扫描识别页面,
    PC_扫描识别结果界面,
    PC_搜索页面,
    PC_收藏页面,
    PC_个人中心,
    PC_设置,
    PC_微课,
    PC_我的资源,
    PC_智汇组合,
    PC_配套ppt
}
