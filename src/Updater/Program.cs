/*
 * Console updater that logs its arguments, stops running VideoUrls processes, extracts the zip
 * named by the first argument into the folder holding it, then starts VideoUrls.exe again. With no
 * arguments a fixed zip path is used. An extraction error is logged and the program is still
 * restarted, while a missing zip ends the run with no restart. ProcessCmdUtils supplies the
 * name-matching kill and a helper that prepares a hidden cmd.exe with redirected streams for
 * taskkill.
 */
using ICSharpCode.SharpZipLib.Zip;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Updater
{
    class Program
    {

        static void Main(string[] args)
        {
            if (args.Length == 0)
            {
                args = new string[] { "F:\\Workspace\\Video-Urls\\EvreZo\\VideoUrl\\bin\\Debug\\updateV1.0.0.5.zip" };
            }
            int i = 1;
            foreach (var item in args)
            {
                EvreZo.Infrastructure.SimpleLog.WriteLog($" Updater 参数{i}  值[{item}]");
                i++;
            }

            // Makes three kill passes, sleeping 100 ms before each; StopProcess already swallows
            // its own errors.
            for (var j = 0; j < 3; j++)
            {
                System.Threading.Thread.Sleep(100);
                try
                {
                    ProcessCmdUtils.StopProcess("VideoUrls.exe");
                }
                catch (Exception)
                {

                }
            }
            if (args.Length >= 1)
            {
                string downloadsFile = args[0];
                if (File.Exists(downloadsFile))
                {
                    if (File.Exists(downloadsFile))
                    {
                        FastZip zp = new FastZip();
                        try
                        {
                            // Extracts into the zip's own directory; a null file filter places no
                            // restriction on entry names.
                            zp.ExtractZip(downloadsFile, new FileInfo(downloadsFile).Directory.FullName, fileFilter: null);
                            Run();
                        }
                        catch (Exception e)
                        {
                            // After a failed extraction the error is logged and Run still starts
                            // the program with whatever files are present.
                            EvreZo.Infrastructure.SimpleLog.WriteLog($" Updater  错误[{e.Message}]");
                            Run();


                        }


                    }

                }
            }
        }

        /// <summary>
        /// Kills remaining instances once more, then starts VideoUrls.exe by relative name with no
        /// shell and no window; a start failure goes to the system log rather than being thrown.
        /// </summary>
        private static void Run()
        {
            try
            {
                ProcessCmdUtils.StopProcess("VideoUrls.exe");

                System.Diagnostics.Process myProcess = new System.Diagnostics.Process();//定义一个进程
                myProcess.StartInfo.FileName = "VideoUrls.exe";//定义要进程打开的文件  
                myProcess.StartInfo.Arguments = "";//定义要传递的参数  
                myProcess.StartInfo.UseShellExecute = false;//定义进程启动之前不要启动一个外壳直接启动，这个地方是设成true，也启动不起来  
                myProcess.StartInfo.CreateNoWindow = true;
                myProcess.Start();//打开这个进程直接启动进程  
            }
            catch (Exception ex)
            {
                EvreZo.Infrastructure.SimpleLog.WriteSysLog("捕获url异常，请重新已管理员方式打开 错误：" + ex.Message + ex.StackTrace);
            }
        }

        #region CMD执行控制类
        class ProcessCmdUtils
        {
            /// <summary>
            /// 结束进程
            /// </summary>
            /// <param name="processName"></param>
            public static void StopProcess(string processName)
            {
                try
                {
                    System.Diagnostics.Process[] processes = Process.GetProcesses();
                    foreach (var pro in processes)
                    {
                        // Matching is a substring test on the name without .exe, so every process
                        // whose name contains VideoUrls is killed. Any exception ends the scan of
                        // the remaining processes and is discarded.
                        if (pro.ProcessName.Contains(processName.Replace(".exe","")))
                        {
                            pro.Kill();
                        }
                    }
                }
                catch
                {
                   
                }
            }

            /// <summary>
            /// 执行CMD命令，
            /// </summary>
            /// <returns></returns>
            public static Process ExecCmd()
            {
                // Only configures cmd.exe and does not start it; the redirected standard input
                // lets the caller send a command after Start.
                Process p = null;
                try
                {
                    //CMD初始化相关配置
                    p = new Process();
                    p.StartInfo.FileName = "cmd.exe";//待启动程序为CMD
                    p.StartInfo.UseShellExecute = false;//是否使用shell===true是外壳模式，false是内核模式
                                                        //这个需要特别注意，当你重新定义输出，输入流来跟踪进程事例时，一定要设置为false
                    p.StartInfo.RedirectStandardInput = true;//重定向输入
                    p.StartInfo.RedirectStandardOutput = true;//重定向输出
                    p.StartInfo.RedirectStandardError = true;//重定向错误输出
                    p.StartInfo.CreateNoWindow = true;//是否显示窗体

                    return p;
                }
                catch (Exception ex)
                {
                    throw;
                }
            }
            /// <summary>
            /// 杀死相应进程
            /// </summary>
            /// <param name="procId"></param>
            /// <returns></returns>
            public bool KillProcExec(int procId)
            {
                // /f forces termination and /t also ends child processes of the given pid.
                string cmdStr = string.Format("taskkill /f /t /pid {0}", procId);//杀死具体的pid,整个树
                Process pc = null;
                try
                {
                    pc = ExecCmd();
                    pc.Start();
                    // Appending &exit makes cmd close after taskkill runs; true is returned once
                    // the line is sent, not when the kill has finished.
                    pc.StandardInput.WriteLine(cmdStr + "&exit");
                    return true;
                }
                catch
                {
                    throw;
                }
                finally
                {
                    // Close releases this Process object's resources; the cmd instance ends on its
                    // own through &exit.
                    pc.Close();//关闭CMD相关进程
                }
            }

        }
        #endregion
    }
}
