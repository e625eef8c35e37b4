using System;
using System.Windows.Forms;

namespace CommonLib.IO
{
    /// <summary>
    /// A FileSystemWatcher on one folder that starts raising events as soon as it is built.
    /// </summary>
    public class MyFileSystemWatchcher:System.IO.FileSystemWatcher,IDisposable
    {

        /// <summary> 
        /// 构造函数，需传入所需监控的目录。
        /// </summary> 
        /// <param name="path">需监控的路径</param> 
        public MyFileSystemWatchcher(string path, string FileFilter, System.IO.NotifyFilters NotifyFilter = System.IO.NotifyFilters.FileName | System.IO.NotifyFilters.DirectoryName | System.IO.NotifyFilters.LastWrite | System.IO.NotifyFilters.LastAccess ) : base(path)
        {
            // The check comes after the base constructor, which also rejects a missing path.
            if (!System.IO.Directory.Exists(path))
            {
                throw new Exception("找不到路径：" + path);
            }

            //默认监控文件的最后访问时间、最后写时间、目录名和文件名的变化情况。
       

            this.IncludeSubdirectories = false;//不包含子目录
            this.Filter = FileFilter;    //监控的文件类型
            this.NotifyFilter = NotifyFilter;//监控的内容
            Start();
        }

        /// <summary> 
        /// 开始监控
        /// </summary> 
        public void Start()
        {
            //true表示开始进行监控
            this.EnableRaisingEvents = true;
        }

        /// <summary> 
        /// 停止监控 
        /// </summary> 
        public void Stop()
        {
            //false表示停止监控
            this.EnableRaisingEvents = false;
        }

        #region IDisposable 成员
       
        /// <summary>
        /// Disposing through IDisposable disposes the base watcher, which stops it.
        /// </summary>
        void IDisposable.Dispose()
        {
            this.Dispose();
        }

        #endregion
    }
}
