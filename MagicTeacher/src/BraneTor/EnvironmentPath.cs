/*
 * Builds and caches the per-user folders of the program. The root, persistentDataPathUnity, is the
 * parent of the local application data folder plus a LocalLow or Application Data segment chosen
 * by ApplicationInfo.IsXPLower, plus a product folder chosen by ChangeToServerUrl.PublisherType.
 * Every other property appends a fixed subfolder or file name either to that root or to its
 * userData folder. Each property builds its string on first access and keeps it in a static field,
 * so later changes to the publisher type or OS check are not picked up. Only persistentTempPath
 * creates anything on disk.
 */
using System;

namespace BraneTor
{
    class EnvironmentPath
    {
        /// <summary>
        /// An empty string means the path has not been built yet, and every getter tests
        /// IsNullOrEmpty. s_LocalPath holds the userData path, and s_LocalUnityPath holds the root.
        /// </summary>
        private static string s_LocalPath = string.Empty;
        private static string s_LocalUnityPath = string.Empty;
        private static string s_UserPath = string.Empty;

        // 微课
        private static string s_MicrolecturePath = string.Empty;

        // 课件
        private static string s_CoursewarePath = string.Empty;

        // 伴侣PPT
        private static string s_CompanionPptPath = string.Empty;

        // 我的资源
        private static string s_MyResourcesPath = string.Empty;

        // 合件
        private static string s_CombinedWarePath = string.Empty;

        // 信息中心
        private static string s_MessageCenterPath = string.Empty;

        // 收藏
        private static string s_CollectionPath = string.Empty;

        // 播放历史
        private static string s_HistoryPath = string.Empty;

        //赞/踩记录
        private static string s_ThumbsupPath = string.Empty;

        // 临时文件夹
        private static string s_TempPath = string.Empty;

        // 程序运行路径
        private static string s_ThisRunPath = string.Empty;

        // CamDataIndex缓存
        private static string s_CamIndexPath = string.Empty;

        // 网站的一些缓存数据
        private static string s_WebCookiePath = string.Empty;

        // 这个地址需要在 unity(或其他程序) 中实现不同的写法
        public static string persistentDataPathUnity
        {
            get
            {
                if(string.IsNullOrEmpty(s_LocalUnityPath))
                {
                    string sLocalPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + ".b";
                    string str = "\\LocalLow";
                    if (ApplicationInfo.IsXPLower)
                        str = "\\Application Data";
                    PublisherTypeEnum ePublisherType = ChangeToServerUrl.PublisherType;
                    switch (ePublisherType)
                    {
                        case PublisherTypeEnum.TORRAVIO:
                            {
                                s_LocalUnityPath = FileHelper.GetDirectoryName(sLocalPath) + str + "\\Oblelin\\magicTeacher";
                                break;
                            }
                        case PublisherTypeEnum.PEP:
                            {
                                s_LocalUnityPath = FileHelper.GetDirectoryName(sLocalPath) + str + "\\Oblelin\\magicTeacherPEP";
                                break;
                            }
                        case PublisherTypeEnum.AldaDexTORRAVIO:
                            {
                                s_LocalUnityPath = FileHelper.GetDirectoryName(sLocalPath) + str + "\\Oblelin\\magicTeacherCE";
                                break;
                            }
                        case PublisherTypeEnum.AldaDexPEP:
                            {
                                s_LocalUnityPath = FileHelper.GetDirectoryName(sLocalPath) + str + "\\Oblelin\\magicTeacherPEPCE";
                                break;
                            }
                    }
                }
                return s_LocalUnityPath; 
            }
        }

        public static string persistentDataPath
        {
            get { return persistentDataPathUnity; }
        }

        public static string persistentUserPath
        {
            get 
            {
                if (string.IsNullOrEmpty(s_LocalPath))
                    s_LocalPath = persistentDataPathUnity + "\\userData";
                return s_LocalPath; 
            }
        }

        public static string persistentCombinedWarePath
        {
            get 
            {
                    // CombinedWare sits under userData, unlike Microlecture, Collection, History
                    // and the other folders that hang directly off the root.
                    if (string.IsNullOrEmpty(s_CombinedWarePath))
                    {
                        s_CombinedWarePath = persistentUserPath + "\\CombinedWare";
                    }
                return s_CombinedWarePath;
            }
        }

        public static string persistentMicrolecturePath
        {
            get
            {
                if (string.IsNullOrEmpty(s_MicrolecturePath))
                {
                    s_MicrolecturePath = persistentDataPathUnity + "\\Microlecture";
                }
                return s_MicrolecturePath;
            }
        }

        public static string getStartConfig
        {
            // Not cached: the file path is rebuilt from the root on every call.
            get { return persistentDataPathUnity + "\\stco.m"; }
        }

        public static string persistentCompanionPptPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_CompanionPptPath))
                {
                    s_CompanionPptPath = persistentDataPathUnity + "\\CompanionPPT";
                }
                return s_CompanionPptPath;
            }
        }

        public static string persistentMyResourcesPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_MyResourcesPath))
                {
                    s_MyResourcesPath = persistentUserPath + "\\MyResources";
                }
                return s_MyResourcesPath;
            }
        }

        public static string persistentCollectionPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_CollectionPath))
                {
                    s_CollectionPath = persistentDataPathUnity + "\\Collection";
                }
                return s_CollectionPath;
            }
        }

        public static string persistentHistoryPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_HistoryPath))
                {
                    s_HistoryPath = persistentDataPathUnity + "\\History";
                }
                return s_HistoryPath;
            }
        }

        public static string persistentThumbsupPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_ThumbsupPath))
                {
                    s_ThumbsupPath = persistentDataPathUnity + "\\ThumbsUp";
                }
                return s_ThumbsupPath;
            }
        }

        public static string persistentTempPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_TempPath))
                {
                    s_TempPath = persistentDataPathUnity + "\\Temp";
                    // FileExists tests for a file, so for a Temp directory it returns false and
                    // the call reaches CreatDirectory, which does nothing if the directory already
                    // exists. This happens only on the first access in a process.
                    if (!FileHelper.FileExists(s_TempPath))
                        FileHelper.CreatDirectory(s_TempPath);
                }
                return s_TempPath;
            }
        }

        public static string messageCenterPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_MessageCenterPath))
                {
                    // Unlike the other paths, this one ends with a separator, so a file name can
                    // be appended directly.
                    s_MessageCenterPath = persistentDataPathUnity + "\\MessageCenter\\";
                }
                return s_MessageCenterPath;
            }
        }

        public static string persistentCoursewarePath
        {
            get 
            {
                if (string.IsNullOrEmpty(s_CoursewarePath))
                {
                    s_CoursewarePath = persistentDataPathUnity + "\\" + "Courseware"; 
                }
                return s_CoursewarePath;        
            }
        }

        public static string GetResourcePath()
        {
            // Fixed relative string with forward slashes; it does not depend on the root.
            return "/Resource/";
        }

        /// <summary>
        /// 运行程序的所在的文件夹
        /// </summary>
        public static string getRunPath
        {
            get
            {
                if(string.IsNullOrEmpty(s_ThisRunPath))
                {
                    // Uses the application domain's base directory, that is, the folder the
                    // program was started from, and not the per-user root.
                    s_ThisRunPath = AppDomain.CurrentDomain.BaseDirectory;
                }
                return s_ThisRunPath;
            }
        }

        /// <summary>
        /// 与操作系统版本有关
        /// </summary>
        public static string getCamIndexPath
        {
            get
            {
                if (string.IsNullOrEmpty(s_CamIndexPath))
                {
                    // Points at a file inside the Courseware folder, not at a directory; it shares
                    // its root with persistentCoursewarePath.
                    s_CamIndexPath = persistentDataPathUnity + "\\Courseware\\Cam.n";
                }
                return s_CamIndexPath;
            }
        }

        public static void Test ()
        {
            var s0 = Environment.GetEnvironmentVariable("LocalLow");
            var s = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
            Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
            Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            Environment.GetFolderPath(Environment.SpecialFolder.History);
            Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
            Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
            Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
            Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            Environment.GetFolderPath(Environment.SpecialFolder.Programs);
            Environment.GetFolderPath(Environment.SpecialFolder.Recent);
            Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
            Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
            Environment.GetFolderPath(Environment.SpecialFolder.Startup);
            Environment.GetFolderPath(Environment.SpecialFolder.System);
            Environment.GetFolderPath(Environment.SpecialFolder.Templates);
        }

        public static string getWebCookiePath
        {
            get
            {
                if (string.IsNullOrEmpty(s_WebCookiePath))
                {
                    // Cookie data folder directly under the root, cached like the others.
                    s_WebCookiePath = persistentDataPathUnity + "\\WebCookiePath";
                }
                return s_WebCookiePath;
            }
        }
    }
}
