/*
 * Appends lines to plain-text log files and reads or rewrites whole text files. writeOperLog is
 * the logging path: it builds a per-day, per-user file name, creates the folder, has createLog
 * make the file with an initLog banner only if it is absent, then appends through writeLog.
 * readString, writeAllString and WriteTxtFile are separate from that path. The class has no
 * fields, so each call depends only on its arguments and the file system.
 */
using System;
using System.Text;
using System.IO;
namespace EvreZo.Infrastructure
{
    public class BaseLog
    {
        private static string initLog(string copyright, string name)
        {
            StringBuilder sb = new StringBuilder();
            string tcopyright = copyright == "" ? "Caldanix 日志 CopyRight" : copyright;
            string tname = name == "" ? "操作日志" : name;
            sb.Append("================" + tcopyright + "==============***" + tname + "***===");
            return sb.ToString();
        }

        /// <summary>
        /// Returns true whenever it finishes: a missing file is created with initstr as its first
        /// line, and an existing one is kept when isoverite is false or deleted and recreated when
        /// true. A failed WriteLine is caught, so true means the file exists, not that initstr was
        /// written.
        /// </summary>
        public static bool createLog(string path, string initstr, bool isoverite)
        {
            bool result = false;
            if (!File.Exists(path))
            {
                // The empty block only creates and closes the file; the next writer reopens it in
                // overwrite mode as UTF-8 to write the banner.
                using (StreamWriter sw = File.CreateText(path))
                {
                }
                using (StreamWriter sw = new StreamWriter(path, false, System.Text.Encoding.UTF8))
                {
                    try
                    {
                        sw.WriteLine(initstr);
                    }
                    catch (System.Exception ex)
                    {
                    }
                }

                result = true;
            }
            else
            {
                if (!isoverite)
                {
                    result = true;
                }
                else
                {
                    File.Delete(path);
                    using (StreamWriter sw = File.CreateText(path))
                    {
                    }
                    using (StreamWriter sw = new StreamWriter(path, false, Encoding.UTF8))
                    {
                        try
                        {
                            sw.WriteLine(initstr);
                        }
                        catch (System.Exception ex)
                        {
                        }
                    }
                    result = true;
                }
            }
            return result;
        }


        /// <summary>
        /// Appends str only to an existing file and then returns true even if the write threw; a
        /// missing file gives false, which is why writeOperLog calls createLog first.
        /// </summary>
        public static bool writeLog(string path, string str)
        {

            bool result = false;
            if (File.Exists(path))
            {
                StreamWriter sw = File.AppendText(path);

                try
                {
                    sw.WriteLine(str);
                    sw.Close();
                }
                catch (System.Exception ex)
                {
                    sw.Close();
                }
                result = true;
            }
            return result;
        }

        public static void writeOperLog(string user, string path, string content)
        {
            // Date parts are not zero-padded, so for March 5 and user u the name ends in
            // -3-5_u.txt. path is joined by plain concatenation, so it must end with a separator.
            string fileName = System.DateTime.Now.Year.ToString() + "-" + System.DateTime.Now.Month.ToString() + "-" + System.DateTime.Now.Day.ToString() + "_" + user + ".txt";
            string filePath = path + fileName;
            Directory.CreateDirectory(Path.GetDirectoryName(filePath));

            // Passing false keeps an existing day file, so every call on the same day appends to
            // it.
            if (createLog(filePath, initLog("Caldanix", user), false))
            {
                writeLog(filePath, content);
            }
        }

        /// <summary>
        /// Rebuilds the file line by line. With isall false it returns the text between the last
        /// &lt;body&gt; and the last &lt;/body&gt;: for a&lt;body&gt;xy&lt;/body&gt; the start is
        /// 1+6=7 and the length 9-1-6=2, giving xy.
        /// </summary>
        public static string readString(string path, bool isall)
        {
            StreamReader sr = new StreamReader(path);
            StringBuilder sb = new StringBuilder();

            string str = "";

            while (str != null)
            {
                str = sr.ReadLine();
                if (str != null)
                    sb.AppendLine(str);
            }

            sr.Close();

            string tstr = sb.ToString();

            if (!isall)
                return tstr.Substring(tstr.LastIndexOf("<body>") + "<body>".Length, tstr.LastIndexOf("</body>") - tstr.LastIndexOf("<body>") - "<body>".Length);
            else
                return sb.ToString();
        }

        /// <summary>
        /// Returns 1 after writing and -1 when the file is missing and iscreate is false; a new
        /// file gets explicit UTF-8, a replaced one the two-argument overload's default.
        /// </summary>
        public static int writeAllString(string path, string content, bool iscreate)
        {
            int result = 0;

            if (!File.Exists(path))
            {
                if (iscreate)
                {
                    FileStream fs = File.Create(path);
                    fs.Close();
                    File.WriteAllText(path, content, System.Text.Encoding.UTF8);
                    result = 1;
                }
                else
                    result = -1;
            }
            else
            {
                File.Delete(path);
                File.WriteAllText(path, content);
                result = 1;
            }
            return result;
        }

        /// <summary>
        /// 创建文件，并写入参数，如文件已存在则新创建文件名。
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="strContent">文件内容</param>
        public static string WriteTxtFile(string filePath, string strContent)
        {
            FileInfo fileInfo = new System.IO.FileInfo(filePath);
            if (!fileInfo.Directory.Exists)
            {
                fileInfo.Directory.Create();
            }
            // An existing target is not overwritten: a new GUID is put before the extension and
            // that path is returned instead.
            if (fileInfo.Exists)
            {
                filePath = fileInfo.DirectoryName + "/" + fileInfo.Name.Replace(fileInfo.Extension, "") + Guid.NewGuid().ToString() + fileInfo.Extension;
                fileInfo = new System.IO.FileInfo(filePath);
            }
            // FileMode.Create starts the file empty, so the seek to its end stays at zero.
            FileStream fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write);
            StreamWriter streamWriter = new StreamWriter(fileStream);
            Int64 fileLength = fileStream.Length;
            fileStream.Seek(fileLength, SeekOrigin.End);
            streamWriter.WriteLine(strContent);
            streamWriter.Close();
            fileStream.Close();
            return filePath;
        }

    }
}
