/*
 * Reads a one-time startup record left by the web side, deletes its file, and exposes the fields
 * as static properties. The file text is split on "message/", and the last piece is Base64-decoded
 * as UTF-8 and split on commas. Only records with 3 or 5 fields are accepted: a person id, a
 * first-login flag, a web username, and optionally a phone number and password. LoadWebLoadCtr
 * runs its body at most once per process, and the properties keep their defaults unless a valid
 * record was found.
 */
using System;
using System.Text;

namespace BraneTor
{
    /// <summary>
    /// web端 读取加载 本地记录加载数据
    /// 2.21.627版本后，
    /// 一个文件名连接本地数据，
    /// 文件中数据桥号机智账号密码
    /// -私教微信登录后，将个人磨人登录数据（没有密码）返回机智后，
    /// 强制以此数据替换本地数据，即先清空本地保存的数据在保存新数据
    /// -未来扫码登录扩展，用此方法
    /// </summary>
    public class WebLoadCtr
    {
        /// <summary>
        /// 标志有没有记录加载
        /// </summary>
        public static bool hasData { get; private set; }

        /// <summary>
        /// 个人魔人账号ID
        /// </summary>
        public static string personId { get; private set; }
 
        //=== 1.22 讲师
        //机智 登录手机号
        //机智 登录密码
        //web端 登录标示名

        /// <summary>
        /// 机智手机号 记录。兼容机智账号登录
        /// </summary>
        public static string phoneNum { get; set; }

        /// <summary>
        /// 机智密码 记录。兼容机智账号登录
        /// </summary>
        public static string password { get; set; }

        /// <summary>
        /// 记录的前两个值是否相同
        /// </summary>
        public static bool isEqual
        {
            get
            {
                // Compares the first two fields and is false when no record was loaded. For
                // example, "abc,abc,user" gives true.
                return hasData && loadData[0].Equals(loadData[1]);
            }
        }

        /// <summary>
        ///  web端 标识名
        /// </summary>
        public static string webUsername { get; set; }

        /// <summary>
        /// 是不是 首次登录
        /// 非刷一次
        /// </summary>
        public static bool isFirst { get; private set; }

        /// <summary>
        /// The split record as read, kept whole so that isEqual can compare its raw fields.
        /// </summary>
        public static string[] loadData { get; private set; }

        /// <summary>
        /// 加载本地记录
        /// </summary> 
        public static void LoadWebLoadCtr()
        {
            //=== 不再重复加载
            if (isFinish) return;
            // The flag is set before reading, so an empty or unreadable file is never retried.
            isFinish = true;

            //=== 读取设置
            hasData = false;
            string sStartConfig = FileHelper.ReadText(EnvironmentPath.getStartConfig);
            // The file is deleted right after reading, whatever it contained, so the record can be
            // consumed only once.
            FileHelper.DeleteFile(EnvironmentPath.getStartConfig); //删除恢复文件

            //=== 判断文件是否有
            if (!string.IsNullOrEmpty(sStartConfig))
            {
                //=== 解密文件名
                string[] sPoint = sStartConfig.Split(new string[] { "message/" }, StringSplitOptions.None);
                int iPoint = sPoint.Length;
                // Split always returns at least one element. When the text has no "message/", the
                // whole text is decoded.
                if (iPoint > 0)
                {
                    // Invalid Base64 makes Convert.FromBase64String throw inside DecodeBase64,
                    // outside its try block, so the exception leaves LoadWebLoadCtr.
                    string sDecodeBase64 = DecodeBase64("utf-8", sPoint[iPoint - 1]);
                    if (sDecodeBase64 != null)
                    {
                        //=== 拆分文件中信息记录

                        //=== 第一个为魔人personId
                        // 第二个首次登录设置为1
                        // 第三个为magicteacher用户名
                        //页面恢复时设置
                        string[] sLoadData = sDecodeBase64.Split(',');
                        // For example, "p1,yes,teacher" sets personId "p1", isFirst true and
                        // webUsername "teacher". A five-field record also sets phoneNum and
                        // password. Any other count leaves hasData false.
                        if (sLoadData.Length == 3 || sLoadData.Length == 5)//==== 分别记录 ||.22多数据记录
                        {
                            personId = sLoadData[0];
                            webUsername = sLoadData[2];
                            // Only the exact text "yes" marks a first login; anything else is
                            // false.
                            isFirst = sLoadData[1].Equals("yes");

                            loadData = sLoadData;

                            hasData = true;

                            if (sLoadData.Length == 5)
                            {
                                phoneNum = sLoadData[3];
                                password = sLoadData[4];
                            }

                        }
                    }
                }
            }
        }

        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="code_type">编码类型</param>
        /// <param name="code">编码内容</param>
        /// <returns></returns>
        public static string EncodeBase64(string code_type, string code)
        {
            string encode = "";

            // An unknown encoding name throws here, before the try block. The fallback below only
            // covers the Base64 step.
            byte[] bytes = Encoding.GetEncoding(code_type).GetBytes(code);

            try
            {
                encode = Convert.ToBase64String(bytes);
            }
            catch
            {
                encode = code;
            }

            return encode;
        }

        /// <summary>
        ///  解密
        /// </summary>
        /// <param name="code_type">编码类型</param>
        /// <param name="code">编码内容</param>
        /// <returns></returns>
        public static string DecodeBase64(string code_type, string code)
        {
            string decode = "";

            // Decoding happens before the try block, so bad Base64 throws. Only the text decoding
            // falls back to returning the input unchanged.
            byte[] bytes = Convert.FromBase64String(code);

            try
            {
                decode = Encoding.GetEncoding(code_type).GetString(bytes);
            }
            catch
            {
                decode = code;
            }

            return decode;
        }

        //=== 控制变量
        private static bool isFinish = false;
    }
}
