/*
 * Holds the fields of one courseware item and manages the local folder where courseware files are
 * cached. A CoursewareBean is filled in steps: the constructor sets the core fields and derives
 * realID and the chapter number, and SetInitValue, SetNewVariable and SetNewVariable2 fill the
 * rest afterwards. Only url, the category flags and the two titles stay publicly settable.
 * CoursewareCache works out the cache folder once, keeps it in a static field, and then measures
 * or deletes that folder.
 */
using BraneTor;
using LitJson;
using System;
using System.IO;
using MagicTeacher.Microlecture;

public class CoursewareBean
{
    public string thisBookID { get; private set; }
    public string name { get; private set; }

    /// <summary>
    /// 资源id
    /// </summary>
    public string realID { get; private set; }
    public string sceneName { get; private set; }
    public bool isAR { get; private set; }
    public bool isEasyAR { get; private set; }
    public bool isUseCamera { get; private set; }
    public string page { get; private set; }

    /// <summary>
    /// 课件地址
    /// </summary>
    public string url { get; set; }

    /// <summary>
    /// 版本号
    /// </summary>
    public int versionNum { get; private set; }
    public int orderID { get; private set; }
    public bool isOtherRes { get; private set; }
    public bool isFree { get; private set; }

    /// <summary>
    /// 展示添加信息使用
    /// </summary>
    public bool isNew { get; private set; }
    /// <summary>
    /// 对应1.1.1.1 必须存在此属性 确定课件出现位置
    /// </summary>
    public string qNumber { get; private set; }
    /// <summary>
    /// 检索词 搜索课程使用
    /// </summary>
    public string keyword { get; private set; }
    /// <summary>
    /// 是否完整 当前功能不使用
    /// </summary>
    public bool isPerfect { get; private set; }
    /// <summary>
    /// 缩略图地址
    /// </summary>
    public string iconUrl { get; private set; }
    /// <summary>
    /// 资源id
    /// </summary>
    public int resID { get; private set; }
    /// <summary>
    /// 资源url
    /// </summary>
    public string resUrl { get; private set; }
    /// <summary>
    /// 方案
    /// </summary>
    public string schemer { get; private set; }
    /// <summary>
    /// 审核代表code 18 审核未通过
    /// </summary>
    public string audit { get; private set; }
    public string audit2 { get; private set; }
    /// <summary>
    /// 获取当前资源的章节
    /// </summary>
    public string getCapterNum { get; private set; }

    public bool isArithmetic { get; set; }
    public bool isPrinciple { get; set; }
    public bool isSpaceConcept { get; set; }
    public bool isFunPractice { get; set; }
    public bool is3D { get; set; }
    public bool isGame { get; set; }
    public bool isInteraction { get; set; }
    
    /// <summary>
    /// 一级目录的名称
    /// </summary>
    public string subSectionTitle { get; set; }

    /// <summary>
    /// 二级目录的名称
    /// </summary>
    public string knowledgeTitle { get; set; }

    /// <summary>
    /// Sets the scheme and the two audit codes in one call, storing each value exactly as given,
    /// null included.
    /// </summary>
    public void SetNewVariable2(string s_Schemer, string s_Instance, string s_Instance2)
    {
        schemer = s_Schemer;
        audit = s_Instance;
        audit2 = s_Instance2;
    }

    /// <summary>
    /// Fills the search and display fields that the constructor leaves unset. Until this runs they
    /// keep their default null, false or 0.
    /// </summary>
    public void SetNewVariable(string sNumber, string sKeyword, string sIconUrl, bool bIsPerfect, int dResID, string sResUrl,bool bIsNew)
    {
        qNumber = sNumber;
        keyword = sKeyword;
        isPerfect = bIsPerfect;
        iconUrl = sIconUrl;
        resID = dResID;
        resUrl = sResUrl;
        isNew = bIsNew;
    }

    /// <summary>
    /// realID prefers sRealCode and falls back to the scene id when sRealCode is null or empty,
    /// while sceneName always takes the scene id. bIsVideo is stored as isOtherRes.
    /// </summary>
    public CoursewareBean(string sName, string sSceneID, bool bIsAR, bool bIsEasyAR, bool bIsCamera, string sPage, string sUrl, int nVersionNum, int nOrder, bool bIsVideo, bool bIsFree, string sRealCode)
    {
        this.name = sName;

        if ( !string.IsNullOrEmpty(sRealCode) )
        {
            this.realID = sRealCode;
        }
        else
        {
            this.realID = sSceneID;
        }

       this.sceneName = sSceneID;
       this.isAR = bIsAR;
       this.isEasyAR = bIsEasyAR;
       this.isUseCamera = bIsCamera;
       this.page = sPage;
       this.url = sUrl;
       this.versionNum = nVersionNum;
       this.orderID = nOrder;
       this.isOtherRes = bIsVideo;
       this.isFree = bIsFree;
       //01/1101/1-1-1-1
       string[] nTemp = this.realID.Split('-');
       if (nTemp.Length == 4)
       {
            int nTempInt = int.Parse(nTemp[2]);
            this.getCapterNum = nTempInt.ToString();
       }

       //标记此课件是不是数学课件或科学课件

       this.isArithmetic = false;
       this.isPrinciple = false;
       this.isSpaceConcept = false;
       this.isFunPractice = false;
       this.is3D = false;
       this.isGame = false;
       this.isInteraction = false;
       this.subSectionTitle = "";
       this.knowledgeTitle = "";
   }

    /// <summary>
    /// Records the book id, which has no other setter.
    /// </summary>
    public void SetInitValue(string sBookId)
    {
        this.thisBookID = sBookId;
    }
}

public class CoursewareCache
{
    /// <summary>
    /// Stays empty until the first GetCoursewareCacheDirectory call fills it. ClearCoursewareCache
    /// does not reset it, so the same path is reused after the folder is deleted.
    /// </summary>
    static String m_CoursewareCacheDirectory = "";
    public static void WriteCache(string sDerPath, byte[] bytes)
   {
        // A null or empty path is ignored and nothing is written.
        if ( !string.IsNullOrEmpty(sDerPath))
          { 
            FileHelper.WriteFile(sDerPath, bytes);
          }
   }

    public static float GetCoursewareCacheSize()
    {
        // Converts the byte total to megabytes, so 3,145,728 bytes gives 3.0; a missing folder
        // gives 0.
        return GetDirectoryLength(GetCoursewareCacheDirectory()) / (1024.0f * 1024.0f);
    }

    public static void ClearCoursewareCache()
    {
        string directoryCache = GetCoursewareCacheDirectory();
        FileHelper.DeleteDir(directoryCache);
    }

    public static string GetCoursewareCacheDirectory()
    {
        if (string.IsNullOrEmpty(m_CoursewareCacheDirectory))
        {
            // Appends a backslash so callers can concatenate a file or folder name directly onto
            // the result.
            m_CoursewareCacheDirectory = EnvironmentPath.persistentCoursewarePath + "\\";
        }
        return m_CoursewareCacheDirectory;
    }

    /// <summary>
    /// Adds up the sizes of all files under dirPath, recursing into each subfolder. Returns 0 when
    /// the folder does not exist.
    /// </summary>
    private static long GetDirectoryLength(string dirPath)
     {
             if (!Directory.Exists(dirPath))
                   return 0;
             long len = 0;
             DirectoryInfo di = new DirectoryInfo(dirPath);
             foreach (FileInfo fi in di.GetFiles())
             {
                    len += fi.Length;
             }
            DirectoryInfo[] dis = di.GetDirectories();
            if (dis.Length > 0)
             {
            for (int i = 0; i < dis.Length; i++)
                   {
                     len += GetDirectoryLength(dis[i].FullName);
                   }
             }
            return len;
    }
}
