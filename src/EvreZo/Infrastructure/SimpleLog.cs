/*
 * Timestamps messages and writes them to per-day files under a SimpleLog folder below the
 * application base directory, leaving the file work to BaseLog.writeOperLog. Each Write method
 * passes its own fixed user name, which becomes part of the file name. Every method except
 * WriteSysLog also takes an optional subfolder. LogFile rebuilds the folder path and creates the
 * folder on each read, storing it in the static _logpath. Each write is tried twice, and a second
 * failure is discarded, so these methods do not throw to the caller.
 */
using System;
namespace EvreZo.Infrastructure
{
    ///<summary>
    /// 记录本系统产生的日志
    ///</summary>
    public class SimpleLog
    {
        static string _logpath;
        /// <summary>
        /// 返回输出内容
        /// </summary>
        public static string GetLogContent(string _content)
        {
            // Output has the form yyyy-MM-dd HH:mm:ss in local time, a tab, a fixed label, then
            // the content.
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "\t内容:" + _content;
        }
        private static string _syslogname = "System";
        /// <summary>
        /// 日志名称
        /// </summary>
        public static string SysLogName
        {
            get { return _syslogname;}
        }
        /// <summary>
        /// 获得/设置 日志文件存放路径
        /// </summary>
        public static string LogFile
        {
            // Yields the application base directory followed by /SimpleLog/ and creates that
            // folder when missing, so callers can write into it without checking first.
            get
            {
                string path = "/SimpleLog/";
                string p = path.Trim();
                if (p.Substring(0, 1) != "@")
                    _logpath = System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase.ToString() + path;
                else
                    _logpath = p;

                System.IO.DirectoryInfo dr = new System.IO.DirectoryInfo(_logpath);
                if (!dr.Exists)
                {
                    dr.Create();
                }
                return _logpath;
            }
            private set { _logpath = value; }
        }
        public static string CurrentPath
        {
            get
            {
                return System.AppDomain.CurrentDomain.SetupInformation.ApplicationBase.ToString();
            }
        }
        
        /// <summary>
        /// 写入系统日志到SimpleLog文件夹
        /// </summary>
        /// <param name="content"></param>
        public static void WriteSysLog(string content)
        {
            // On a first failure the same write is tried once more with LogFile read again; an
            // exception from the retry is dropped.
            try
            {
                BaseLog.writeOperLog(SysLogName, LogFile, GetLogContent(content));
            }
            catch (Exception ex)
            {
                try
                {
                    BaseLog.writeOperLog(SysLogName, LogFile, GetLogContent(content));
                }
                catch (Exception)
                {

                }
            }
        }   
        /// <summary>
        /// 写入日志到SimpleLog文件夹
        /// </summary>
        /// <param name="content"></param>
        public static void WriteLog(string content, string subFolder="")
        {
            // A non-empty subFolder is wrapped in slashes and appended to the folder path, e.g. a
            // adds /a/; writeOperLog then creates that folder before writing.
            try
            {
                BaseLog.writeOperLog("Caldanix_System", LogFile + (string.IsNullOrEmpty(subFolder) ? "" : "/" + subFolder + "/"), GetLogContent(content));
            }
            catch (Exception ex)
            {
                try
                {
                    BaseLog.writeOperLog("Caldanix_System", LogFile + (string.IsNullOrEmpty(subFolder) ? "" : "/" + subFolder + "/"), GetLogContent(content));
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// 写入任务日志到SimpleLog文件夹
        /// </summary>
        /// <param name="content"></param>
        public static void WriteTaskLog(string content, string subFolder="")
        {
            // Same flow as WriteLog, but the fixed user name gives task entries their own per-day
            // file.
            try
            {
                BaseLog.writeOperLog("Caldanix_Task", LogFile + (string.IsNullOrEmpty(subFolder) ? "" : "/" + subFolder + "/"), GetLogContent(content));
            }
            catch (Exception ex)
            {
                try
                {
                    BaseLog.writeOperLog("Caldanix_Task", LogFile + (string.IsNullOrEmpty(subFolder) ? "" : "/" + subFolder + "/"), GetLogContent(content));
                }
                catch (Exception)
                {

                }
            }
        }
        /// <summary>
        /// 写入缓存更新日志到SimpleLog文件夹
        /// </summary>
        /// <param name="content"></param>
        public static void WriteUpdateCacheLog(string content, string subFolder = "")
        {
            // Same flow again, with a separate fixed user name for cache update entries.
            try
            {
                BaseLog.writeOperLog("Caldanix_UpdateCache", LogFile + (string.IsNullOrEmpty(subFolder) ? "" : "/" + subFolder + "/"), GetLogContent(content));
            }
            catch (Exception ex)
            {
                try
                {
                    BaseLog.writeOperLog("Caldanix_UpdateCache", LogFile + (string.IsNullOrEmpty(subFolder) ? "" : "/" + subFolder + "/"), GetLogContent(content));
                }
                catch (Exception)
                {

                }
            }
        }
    }
}
