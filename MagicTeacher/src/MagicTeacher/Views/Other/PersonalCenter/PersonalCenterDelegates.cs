/*
 * Personal center callbacks; the user-info and edit ones carry nickname, name and sex.
 */
namespace MagicTeacher.Views.Other.PersonalCenter
{
    public delegate void PersonalCenterDelegate();

    public delegate void PersonalUserInfoDelegate(string sNickName, string sName, string sSex);

    public delegate void PersonalEditInfoDelegate(string sNickName, string sName, string sSex);
}
