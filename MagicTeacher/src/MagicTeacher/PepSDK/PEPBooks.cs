/*
 * Singleton facade for the textbook platform's book functions: initialise, log in, log out, open a
 * book and dispose, with protected Internal counterparts. As written, Init returns false, Login,
 * OpenBook and the Internal helpers that return int all return -1, and the void methods return at
 * once. The constructor is private and Instance creates a plain PEPBooks, so callers get exactly
 * these results.
 */
using System.Windows;

namespace MagicTeacher.PepSDK
{
    public class PEPBooks
    {
        #region 单例

        /// <summary>
        /// 单例
        /// </summary>
        public static PEPBooks Instance
        {
            // Created on first access, without a lock.
            get
            {
                if (s_Instance == null)
                {
                    s_Instance = new PEPBooks();

                }

                return s_Instance;
            }
        }
        #endregion //单例

        /// <summary>
        /// 构造函数
        /// </summary>
        private PEPBooks()
        {

        }
        #region 接口实现--对于具体的实现类只需要实现一下接口即可

        /// <summary>
        /// Returns false whatever arguments are passed.
        /// </summary>
        public virtual bool Init(string serverUrl, string clientId, bool useSoftRender = false)
        {
            return false;
        }

       

        /// <summary>
        /// Returns -1 for any code and userId.
        /// </summary>
        public virtual int Login(string code, string userId)
        {
            return -1;
        }   


        public virtual void Logout()
        {        

        }


        /// <summary>
        /// pageNum defaults to 1 and owner to no WPF window. Returns -1 whatever is passed.
        /// </summary>
        public virtual int OpenBook(string bookId, int pageNum = 1, Window owner = null)
        {
            return -1;          

        }


        /// <summary>
        /// 销毁
        /// </summary>
        public virtual void Dispose()
        {
           
        }

        #endregion //接口实现
        #region 内部实现

        /// <summary>
        /// 初始化上下文
        /// </summary>
        protected virtual void InitContext()
        {
        }

        /// <summary>
        /// 内部实现 - 销毁
        /// </summary>
        protected void InternalDispose()
        {
         
        }

        /// <summary>
        /// 内部实现 - 初始化SDK
        /// </summary>
        protected int InternalInit(string serverUrl, string clientId, bool useSoftRender=false)
        {
            return -1;         
        }

        /// <summary>
        /// 内部实现 - 登录
        /// </summary>
        /// <param name="userId"></param>
        protected int InternalLogin(string code, string ticket, string userId)
        {
            return -1;          
        }


        /// <summary>
        /// 内部实现 - 登出
        /// </summary>
        protected void InternalLogout()
        {
          
        }

        /// <summary>
        /// 内部实现 - 打开教材
        /// </summary>
        /// <param name="bookId">平台上教材ID</param>
        protected int InternalOpenBook(string bookId,int pageNum=1, Window owner = null)
        {
            return -1;          
        }
        #endregion //内部实现

        #region 成员变量

        /// <summary>
        /// Backing field for Instance. It stays null until the first access.
        /// </summary>
        private static PEPBooks s_Instance = null;                      //单例
      
        #endregion //成员变量
    }
}
