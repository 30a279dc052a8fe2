using System;
using System.IO;
using System.Reflection;
using BraneTor;
using BraneTor.UserData;
using LitJson;
using Xunit;

namespace MagicTeacher.Tests
{
    /// <summary>
    /// The program's process-wide state as every test class shares it: one temp data folder for the
    /// whole run, the server reachable as after start-up, and one logged-in user.
    /// </summary>
    internal static class TestData
    {
        public const string UserId = "7";
        public const string Phone = "13800000000";

        public static readonly string Root = Path.Combine(Path.GetTempPath(), "mt-tests-" + Guid.NewGuid().ToString("N"));

        static TestData()
        {
            // EnvironmentPath keeps each folder it builds, joined with '\\': build them all once from Root, then keep them
            // with '/', which Mono takes as the separator; so also the courseware cache folder.
            const BindingFlags Statics = BindingFlags.NonPublic | BindingFlags.Static;
            foreach (FieldInfo f in typeof(EnvironmentPath).GetFields(Statics))
                if (f.FieldType == typeof(string))
                    f.SetValue(null, string.Empty);
            typeof(EnvironmentPath).GetField("s_LocalUnityPath", Statics).SetValue(null, Root);
            foreach (PropertyInfo p in typeof(EnvironmentPath).GetProperties(BindingFlags.Public | BindingFlags.Static))
                p.GetValue(null);
            foreach (FieldInfo f in typeof(EnvironmentPath).GetFields(Statics))
                if (f.FieldType == typeof(string))
                    f.SetValue(null, ((string)f.GetValue(null)).Replace('\\', '/'));
            Directory.CreateDirectory(EnvironmentPath.persistentTempPath);
            typeof(CoursewareCache).GetField("m_CoursewareCacheDirectory", Statics).SetValue(null, EnvironmentPath.persistentCoursewarePath + "/");
        }

        /// <summary>
        /// A loopback server answering with reply(path, body), with the program pointed at it.
        /// </summary>
        public static Loopback Serve(Func<string, string, string> reply)
        {
            Loopback oServer = new Loopback(reply);
            ChangeToServerUrl.SetServerUrl(oServer.Url.TrimEnd('/'));
            return oServer;
        }

        /// <summary>
        /// The body of the next request, which must be for /api/sApi.
        /// </summary>
        public static JsonData NextRequest(Loopback oServer, string sApi)
        {
            Tuple<string, string> oRequest = oServer.Next();
            Assert.Equal("/api/" + sApi, oRequest.Item1);
            return JsonMapper.ToObject(oRequest.Item2);
        }

        /// <summary>
        /// The data folder in place and the server found, as ReadMsg leaves it.
        /// </summary>
        public static void Online()
        {
            typeof(StartNetworkingSorting).GetProperty("isSuccess").SetValue(StartNetworkingSorting.Instance, true);
        }

        /// <summary>
        /// Online, with user 7 logged in.
        /// </summary>
        public static void LogIn()
        {
            Online();
            UserStaticData.userId = UserId;
            UserMsgToServer.Instance.SetUserInfo(new UserInfo("老师", "", "", Phone, "", UserId));
        }
    }
}
