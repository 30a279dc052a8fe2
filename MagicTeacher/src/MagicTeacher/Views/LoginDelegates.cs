/*
 * Delegates for login screens: register, forgotten password and phone binding pass a phone number,
 * title bars pass text or nothing.
 */
namespace MagicTeacher.Views
{
    public delegate void RegisterDelegate(string sPhone);
    public delegate void ForgetPasswordDelegate(string sPhone);
    public delegate void BindingPhoneDelegate(string sPhone);

    public delegate void TitleBarDelegate();
    public delegate void TitleBarHandler(string sContent);
}

namespace MagicTeacher.Views.Widgets
{
    public delegate void LoginDelegate();
    public delegate void ForgetDelegate(string sNum);
}
