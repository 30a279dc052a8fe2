/*
 * Keeps the per-user list of collected lesson materials, persisted as JSON in a folder named by
 * the user id. The single instance loads that file when it is first created. Every add or delete
 * goes through DoAfterDataChange, which rewrites the file and raises OnDataChange; deletes also
 * raise DoOnClickDeleBtn. GetLessonMaterial maps beans of four kinds to LessonMaterial keys, and a
 * material is identified by its id together with its type. UI code calls IfClickLessonMaterialBtn
 * to toggle membership and GetBtnDefult to label a button.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using BraneTor;
using MagicTeacher.Src.Business.Other;
using System.Windows;
using MagicTeacher.Src.Business.Other.Animation;
using MagicTeacher.MyResources;
using MagicTeacher.CompanionPPT;
using MagicTeacher.Microlecture;
using MagicTeacher.Views.CombinedWare;

namespace MagicTeacher.CombinedWare
{
    public class LessonMaterialWarehouse
    {
        /// <summary>
        /// 提示信息-已经有同样备料
        /// </summary>
        private const string Hint_ExistSameMaterial = "已经加到备料资料夹了";

        /// <summary>
        /// 提示信息- 备料已满
        /// </summary>
        private const string Hint_WareHouseIsFull = "备课资料夹的数量已达上限";

        /// <summary>
        /// 单例实体对象
        /// </summary>
        private static LessonMaterialWarehouse m_Instance;

        /// <summary>
        /// 根文件夹路径
        /// </summary>
        private string m_RootPath;

        /// <summary>
        /// 备料配置文件路径
        /// </summary>
        private string m_ConfigFile;

        /// <summary>
        /// 备课仓库容量
        /// </summary>
        private int m_Capacity = 10;

        /// <summary>
        /// 是否停止点击添加
        /// </summary>
        private bool m_IsNoClickAdd;

        /// <summary>
        /// 备料资料集
        /// </summary>
        private List<LessonMaterial> m_Materials;

        /// <summary>
        /// 备料集
        /// </summary>
        public List<LessonMaterial> materials
        {
            get { return m_Materials; }
        }

        #region Constructor 构造器

        /// <summary>
        /// 构造器
        /// </summary>
        private LessonMaterialWarehouse()
        {
            // The path is fixed when the singleton is created, using the user id current at that
            // moment. A later change of user does not move it.
            m_RootPath = EnvironmentPath.persistentCombinedWarePath + "/" + ClientToServer.Instance.GetUserInfo().appUserID;
            m_ConfigFile = m_RootPath + "/LessonMaterials.json";
            m_Materials = new List<LessonMaterial>();
            // LoadData passes bNeedSave false, so loading does not rewrite the file. After a
            // normal load it still raises OnDataChange.
            LoadData();
        }
        #endregion

        #region Get 函数
        /// <summary>
        /// 获取容量
        /// </summary>
        public int GetCapacity()
        {
            return m_Capacity;
        }
        #endregion


        /// <summary>
        /// 加载数据
        /// </summary>
        private void LoadData()
        {
            // Locks the list object itself, the same lock used by SaveData, AddMaterial and
            // Delete, so no add or remove interleaves with the rebuild.
            lock(m_Materials)
            {
                // Clearing first means that a missing config file leaves an empty list.
                m_Materials.Clear();
                if (FileHelper.FileExists(m_ConfigFile))
                {
                    LitJson.JsonData oJson = LitJson.JsonMapper.ToObject(FileHelper.ReadText(m_ConfigFile));

                    // A file that parses to null returns here, inside the lock, and skips the
                    // change notification below.
                    if (null == oJson) { return; }
                    if (oJson["list"] != null)
                    {
                        for (int i = 0; i < oJson["list"].Count; i++)
                        {
                            LitJson.JsonData oItem = oJson["list"][i];
                            // Each entry needs id, type, title and icon, and type is stored as the
                            // integer value of LessonMaterialType.
                            LessonMaterial oLessonMaterial = new LessonMaterial((string)oItem["id"], (LessonMaterialType)(int)oItem["type"], (string)oItem["title"], (string)oItem["icon"]);
                            m_Materials.Add(oLessonMaterial);
                        }
                    }
                }
            }
            DoAfterDataChange(false);
        }

        /// <summary>
        /// 保存数据
        /// </summary>
        private void SaveData()
        {
            // Produces {"list":[{"type","id","title","icon"},...]}, the same shape that LoadData
            // reads back.
            LitJson.JsonData oJsonData = new LitJson.JsonData();
            oJsonData["list"] = new LitJson.JsonData();
            // Marking the node as an array up front keeps it an array even when no item is added.
            oJsonData["list"].SetJsonType(LitJson.JsonType.Array);
            lock (m_Materials)
            {
                for (int i = 0; i < m_Materials.Count; i++)
                {
                    LitJson.JsonData oJson = new LitJson.JsonData();
                    oJson["type"] = (int)m_Materials[i].type;
                    oJson["id"] = m_Materials[i].id;
                    oJson["title"] = m_Materials[i].title;
                    oJson["icon"] = m_Materials[i].icon;
                    oJsonData["list"].Add(oJson);
                }
            }
            // The file is written after the lock is released, from the snapshot built above.
            FileHelper.WriteJson(m_ConfigFile, oJsonData.ToJson());
        }

        #region pulibc 函数

        /// <summary>
        /// 查找指定备课
        /// </summary>
        /// <param name="oMaterial">备课资料</param>
        /// <returns>备课资料位置</returns>
        public int Find(LessonMaterial oMaterial )
        {
            // Returns the index of the first entry whose id and type both match, or -1 for null
            // input or no match. The same id under another type counts as a different material.
            int nResult = -1 ;
            if (oMaterial != null)
            {
                for (int i = 0; i < m_Materials.Count; i++)
                {
                    if (oMaterial.id.Equals(m_Materials[i].id) && oMaterial.type == m_Materials[i].type)   
                    {
                        nResult = i;
                        break;
                    }
                }
            }
          return nResult;
        }
        

        /// <summary>
        /// 是否存在相同备料
        /// </summary>
        /// <param name="oMaterial">备课资料</param>
        /// <returns>查找结果</returns>
        public bool ExistSameMaterial(LessonMaterial oMaterial)
        {
            return -1 != Find(oMaterial);
        }

        /// <summary>
        /// 增加备料
        /// </summary>
        /// <param name="oMaterial">备课资料</param>
        /// <returns>尝试结果</returns>
        public bool TryAddMaterial( LessonMaterial oMaterial , UIElement oUI = null )
        {
            // Checks run in this order: null, capacity, duplicate, then the pending-animation
            // flag. Each rejection returns false.
            if (null == oMaterial) { return false; }

            // With capacity 10 and 10 entries, the add is refused. The panel and the message
            // appear only when a UI element was passed.
            if (m_Materials.Count >= this.m_Capacity)
            {
                if (null != oUI)
                {
                    MaterialLibraryView.GetInstance().ShowOrHidePanel(true);
                    PromptingUser.Instance.ShowImageLine("您的备课资料夹已满~ 先去备课吧！", 3f);
                }
      
                return false;
            }

            if (ExistSameMaterial(oMaterial))
            {
                PromptingUser.Instance.ShowImageLine("这个资源已经在备课资料夹中了！", 3f);
                return false;
            }

            // Without a UI element the material is added at once, with no animation.
            if (null == oUI)
            {
                AddMaterial(oMaterial);
            }
            else
            {
                // While an earlier fly-in animation has not yet reached AddMaterial, further
                // clicks are refused.
                if (m_IsNoClickAdd)
                {
                    return false;
                }
                // The flag is passed by reference to MoveToAim, and the actual add happens in the
                // callback. So true here means the add was started, not finished, and the capacity
                // and duplicate checks are not repeated when the callback runs.
                Src.Business.Other.Animation.AddLessonMaterailAni.Instance.MoveToAim(oUI, oMaterial, ref m_IsNoClickAdd, () =>
                {
                    AddMaterial(oMaterial);
                }, oMaterial.GetResContentTypeId());
            }
            return true;
        }

        /// <summary>
        /// 增加备料
        /// </summary>
        private void AddMaterial(LessonMaterial oMaterial)
        {
            lock (m_Materials)
            {
                // Clears the flag that blocks clicks during the animation, so the next add can
                // start.
                m_IsNoClickAdd = false;
                m_Materials.Add(oMaterial);
            }
            // Saves the list to disk and raises OnDataChange.
            DoAfterDataChange();
        }

        /// <summary>
        /// 获取一个备课资料对象
        /// </summary>
        public LessonMaterial GetLessonMaterial(object oLessonMaterial)
        {
            // Courseware is keyed by realID and the other three kinds by their numeric id as a
            // string. Any other object type gives null.
            if (null == oLessonMaterial) { return null; }

            if (oLessonMaterial is CoursewareBean)
            {
                CoursewareBean oBookInfo = oLessonMaterial as CoursewareBean;
                return new LessonMaterial(oBookInfo.realID, LessonMaterialType.CourseWare);
            }
            else if (oLessonMaterial is MagicTeacher.Microlecture.MicrolectureBean)
            {
                MagicTeacher.Microlecture.MicrolectureBean oMicrolectureBean = oLessonMaterial as MagicTeacher.Microlecture.MicrolectureBean;
                return new LessonMaterial(oMicrolectureBean.microCourseId.ToString(), LessonMaterialType.Microlecture);
            }
            else if (oLessonMaterial is CompanionPptBean)
            {
                CompanionPptBean oBean = oLessonMaterial as CompanionPptBean;
                return new LessonMaterial(oBean.id.ToString(), LessonMaterialType.CompanionPPT);
            }
            else if (oLessonMaterial is MyResourcesBean)
            {
                MyResourcesBean oBean = oLessonMaterial as MyResourcesBean;
                return new LessonMaterial(oBean.resourcesId.ToString(), LessonMaterialType.UserResource);
            }

            return null;
        }

        /// <summary>
        /// 删除备课资料
        /// </summary>
        /// <param name="oBean">我的资源的实体</param>
        public void Delete(MyResourcesBean oBean)
        {
            // A bean that maps to nothing stored is ignored, because Delete does nothing when Find
            // returns -1.
            this.Delete(GetLessonMaterial( oBean));
        }

        /// <summary>
        /// 删除一个备课资料
        /// </summary>
        public void Delete(LessonMaterial oMaterial)
        {
            // Unknown or null materials return without removing, notifying or saving anything.
            int nIndex = Find(oMaterial);
            if ( nIndex != -1)
            {
                lock (m_Materials)
                {
                    m_Materials.RemoveAt(nIndex);
                }

                // Delete listeners are called with the removed id and type before the file is
                // saved and OnDataChange is raised.
                if (null != onDoDeleAction)
                {
                    onDoDeleAction(oMaterial.id, oMaterial.type);
                }
                DoAfterDataChange();
            }
        }
        #endregion

        #region private 函数

        /// <summary>
        /// 数据发生改变之后
        /// </summary>
        private void DoAfterDataChange(bool bNeedSave = true)
        {
            // Writes the file when asked, and then raises OnDataChange on every call.
            if (bNeedSave)
            {
                SaveData();
            }

            if ( null != onChange )
            {
              onChange();
            }
        }
        #endregion

        #region 接口定义 保存委托

        public delegate void DeleMaterialDelegate(string sId, LessonMaterialType oType);
        /// <summary>
        /// Forwards subscriptions to onDoDeleAction, which Delete invokes after a successful
        /// removal.
        /// </summary>
        public event DeleMaterialDelegate DoOnClickDeleBtn
        {
            add
            {
                onDoDeleAction += value;
            }
            remove
            {
                onDoDeleAction -= value;
            }
        }
        private DeleMaterialDelegate onDoDeleAction;

        /// <summary>
        /// Forwards subscriptions to onChange, which DoAfterDataChange invokes after loading,
        /// adding or deleting.
        /// </summary>
        public event DataChangeHandler OnDataChange
        {
            add
            {
                onChange += value;
            }
            remove
            {
                onChange -= value;
            }
        }
        private DataChangeHandler onChange;
     
        #endregion

        #region Smart Customer Method
        /// <summary>
        /// 如果点击了备课资源按钮
        /// </summary>
        /// <param name="oLessonMaterial"></param>
        public void IfClickLessonMaterialBtn(object oLessonMaterial, UIElement oUI)
        {
            // Toggles membership. An absent material goes through TryAddMaterial with all its
            // checks and the animation, and a present one is removed.
            LessonMaterial oLessonMaterial2 = GetLessonMaterial(oLessonMaterial);
            if (oLessonMaterial2 == null) { return; }

            int nIndex = Find(oLessonMaterial2);
            if (nIndex == -1)
            {
                TryAddMaterial(oLessonMaterial2, oUI);
            }
            else
            {
                Delete(oLessonMaterial2);
            }
        }

        /// <summary>
        /// 如何判断该资源是否已经加入备课
        /// </summary>
        /// <param name="oLessonMaterial"></param>
        /// <param name="oBtn"></param>
        public void GetBtnDefult(object oLessonMaterial, Button oBtn)
        {
            // Labels the button from current membership. Unsupported bean types leave the button
            // unchanged.
            LessonMaterial oLessonMaterial2 = GetLessonMaterial(oLessonMaterial);
            if (oLessonMaterial2 == null) { return; }

            int nIndex = Find(oLessonMaterial2);
            if (nIndex != -1)
            {
                oBtn.Content = "已加入";
            }
            else
            {
                oBtn.Content = "加入备课";
            }
        }
        #endregion

        #region 单例
        /// <summary>
        /// 获取实体对象
        /// </summary>
        public static LessonMaterialWarehouse GetInstance()
        {
            // Creates the instance lazily and without locking, so the constructor and its file
            // read happen on the first call.
            if (m_Instance == null)
            {
                m_Instance = new LessonMaterialWarehouse();
            }
            return m_Instance;
        }
        #endregion
    }
}
