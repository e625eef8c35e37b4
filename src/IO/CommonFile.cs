/*
 * Static helpers for the local file system: listing files by pattern or by a set of extensions,
 * copying a directory tree, force-deleting one, creating folders, and comparing arrays element by
 * element. The recipe and model loaders append a model name to strMtpPath and list through
 * GetAllFilesInDirectory. DirectoryCopy and TestAndCreateDir make missing folders through
 * CreateDir. Failures are handled in mixed ways: some methods log to LogStorage and return an
 * empty or false result, some show a message box, and some rethrow.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Collections;
using System.Windows.Forms;
using System.Linq;
using CommonLib.LOG;

namespace CommonLib.IO
{
    /// <summary>
    /// 通用文件操作类
    /// </summary>
    public static class CommonFile
    {
         /// <summary>
         /// Relative to the process working directory. The trailing backslash lets a model name be
         /// appended directly, so model "M1" gives ".\mtp\M1".
         /// </summary>
         static public String strMtpPath =".\\mtp\\";

         /// <summary>
         /// 获取目录下的所有指定格式的文件列表(字符串格式)
         /// </summary>
         /// <param name="strDirectory"></param>
         /// <returns></returns>
         public static List<FileInfo> GetAllFilesInDirectory(string strDirectory, string ext="*.*")
         {
             // Lists only the top folder, not subfolders. Nothing is caught, so a folder that does
             // not exist makes GetFiles throw DirectoryNotFoundException to the caller.
             List<FileInfo> fileList = new List<FileInfo>();
             DirectoryInfo directory = new DirectoryInfo(strDirectory);
             FileInfo[] files = directory.GetFiles(ext);

             //搜索当前文件夹
             if (files.Length != 0)
                 fileList.AddRange(files);

             return fileList;
         }

         /// <summary>
         /// Matches by extension instead of by pattern. Both sides are lowercased, and a file's
         /// extension includes its dot, so ".BMP" matches ".bmp" but an entry written "bmp" matches
         /// nothing. Any error is shown in a message box and gives an empty list.
         /// </summary>
         public static List<FileInfo> GetAllFilesInDirectory(string strDirectory, string[] extArray)
         {
             List<FileInfo> result = new List<FileInfo>();
             List<string> listExt=new List<string>();
             foreach(String ext in extArray)
             {
                 listExt.Add(ext.ToLower());
             }

             try
             {
                 var dir = new DirectoryInfo(strDirectory);
                 var fileS = dir.GetFiles("*.*");

                 // Path.GetExtension returns an extension such as ".txt" unchanged. A file with no
                 // extension gives "", which matches only an empty entry in the list.
                 var query = from fileInfo in fileS
                             where listExt.Contains(Path.GetExtension(fileInfo.Extension).ToLower())
                             select fileInfo;

                 FileInfo[] fileArray = query.ToArray();

                 result.AddRange(fileArray);
             }
             catch (Exception ex)
             {
                 MessageBox.Show(ex.Message);
             }
             return result;
         }

         /// <summary>
         /// 复制目录（srcPath：原始目录；DestPath：目标目录;bOverWrite:是否覆盖）
         /// 如果目录已经存在，进行覆盖
         /// </summary>
         public static bool DirectoryCopy(string srcPath, string DestPath,bool bOverWrite=true)
         {
             // Copies the files first, then each subfolder by recursion. It returns false when the
             // source folder is absent or any copy throws; the exception is logged, not rethrown,
             // and files copied before it stay in place. With bOverWrite false, an existing
             // destination file makes File.Copy throw.
             bool bResult = false;
             try
             {
                if (!Directory.Exists(srcPath))
                {
                    return bResult;
                }
                
                if (!Directory.Exists(DestPath))
                {
                    CommonFile.CreateDir(DestPath);
                }

                 DirectoryInfo dir = new DirectoryInfo(srcPath);
                 FileInfo[] files = dir.GetFiles();
                 DirectoryInfo[] dirs = dir.GetDirectories();

                 foreach(FileInfo fi in files)
                 {
                     String strSrcFile = fi.FullName;
                     String strDistFile = Path.Combine(DestPath,fi.Name);
                     File.Copy(strSrcFile, strDistFile, bOverWrite);

                 }

                 foreach(DirectoryInfo di in dirs)
                 {
                     String strSrcFile = di.FullName;
                     String strDistFile = Path.Combine(DestPath, di.Name);
                     // Recurses into subfolders; a destination inside the source would keep
                     // finding itself. A failure inside a subfolder fails the whole copy.
                     if (!DirectoryCopy(strSrcFile, strDistFile, bOverWrite)) return bResult;
                 }

                 bResult = true;
             }
             catch (System.Exception e)
             {
                 LogStorage.Logs.Add(LogLevel.Error, e.ToString());
             }

             return bResult;
         }

         /// <summary>
        /// 测试并创建目录，支持UNC的连接
        /// </summary>
        /// <param name="strDir"></param>
        /// <returns></returns>
         public static bool TestAndCreateDir(string strDir)
         {
             // Callers see either true or an exception, since the catch rethrows after setting the
             // flag.
             bool bResult = true;
             try
             {
                 // An empty path means the working directory.
                 if (strDir == "") strDir = ".\\";
                 
                 //处理UNC\\xxx\\xxx\的主机连接方式
                 //如果是主机连接，检查\\主机\路径
                 //否则UNC连接出错
                 int iEndIndex = 0;
                 // For "\\host\share\sub", the first search finds the backslash after host and the
                 // second finds the one after share, so "\\host\share" is checked and a missing
                 // share throws a message naming it. "\\host\share" with no further backslash
                 // skips this check.
                 if (strDir.StartsWith("\\\\"))
                 {
                     if ((iEndIndex = strDir.IndexOf('\\', 2)) > 0)
                         if ((iEndIndex = strDir.IndexOf('\\', iEndIndex + 1)) > 0)
                         {
                             var strHost = strDir.Substring(0, iEndIndex);
                             var hostDirInfo = new DirectoryInfo(strHost);
                             if (!hostDirInfo.Exists)
                             {
                                 throw new Exception(hostDirInfo + "不存在,请检查连接");
                             }
                         }
                 }

                 DirectoryInfo dirInfo = new DirectoryInfo(strDir);
                 if (!dirInfo.Exists)
                 {
                     CreateDir(strDir);
                 }

             }
             catch(Exception)
             {
                 bResult = false;
                 throw;
             }

             return bResult;
         }

         /// <summary>
         /// 读取指定MODEL的XMLRecipe的目录清单
         /// </summary>
         /// <param name="ModelPath"></param>
         /// <returns></returns>
         public static string[] LoadXMLRecipeWithFullPathFromModelPath(string ModelPath)
         {
             // Returns the full paths of *.XMLRecipe files directly inside the model folder. An
             // absent folder or any error gives an empty array, and the error is logged.
             List<String> lstRecipes = new List<string>();
             try
             {
                 if (Directory.Exists(strMtpPath + ModelPath))
                 {
                     List<FileInfo> listFiles = GetAllFilesInDirectory(strMtpPath + ModelPath, "*.XMLRecipe");
                     foreach (var file in listFiles)
                     {
                         String strFileName = file.FullName;
                         lstRecipes.Add(strFileName);
                     }
                 }
             }
             catch (System.Exception e)
             {
                 LogStorage.Logs.Add(LogLevel.Error, e.Message + "\n" + e.StackTrace);
             }
             return lstRecipes.ToArray();
         }


         /// <summary>
         /// Lists *.Recipe files but returns bare names, so "mtp\M1\A.Recipe" gives "A".
         /// </summary>
         public static string[] LoadRecipeFromModelPath(string ModelPath)
         {
             List<String> lstRecipes = new List<string>();
             try
             {
                 if (Directory.Exists(strMtpPath + ModelPath))
                 {
                     //Recipe文件格式(*.recipe)
                     List<FileInfo> listFiles = GetAllFilesInDirectory(strMtpPath + ModelPath, "*.Recipe");
                     foreach (var file in listFiles)
                     {
                         String strFileName = System.IO.Path.GetFileNameWithoutExtension(file.FullName);
                         lstRecipes.Add(strFileName);
                     }
                 }
             }
             catch (System.Exception e)
             {
                 LogStorage.Logs.Add(LogLevel.Error, e.Message + "\n" + e.StackTrace);
             }
             return lstRecipes.ToArray();
         }
    




         /// <summary>
         /// 从MTP目录及配置文件加载Model名称
         /// </summary>
         /// <param name="selectModel">当前已选择的Model名称</param>
         /// <returns></returns>
         public static string[] LoadModelInfo(ref string selectModel)
         {
             // Each subfolder of the mtp root is one model, named after the folder. The root is
             // created when absent, so a first run gives an empty list.
             List<String> lstModelInfo = new List<string>();
             try
             {
                 string strMTPDir = strMtpPath;
                 if (!Directory.Exists(strMTPDir))
                 {
                     Directory.CreateDirectory(strMTPDir);
                 }

                 DirectoryInfo dirInfo = new DirectoryInfo(strMTPDir);
                 DirectoryInfo[] dirs = dirInfo.GetDirectories();
                 foreach (DirectoryInfo di in dirs)
                 {
                     lstModelInfo.Add(di.Name);
                 }

                 // The selection comes from the config key "model_select", not from the folders,
                 // so it may name a model that has no folder. If an earlier step throws,
                 // selectModel keeps the caller's value.
                 selectModel = Crypt.Config.ReadConfig("model_select");
             }
             catch (System.Exception e)
             {
                 LogStorage.Logs.Add(LogLevel.Error, e.Message + "\n" + e.StackTrace);
             }
             return lstModelInfo.ToArray();
         }


        
        /// <summary>
         /// 强制删除目录下所有文件及目录
         /// </summary>
         /// <param name="Dir"></param>
         /// <returns></returns>
         public static bool ForceDeleteDirctory(string Dir)
         {
             // Deletes the folder and everything in it. On failure the message is shown and the
             // exception is rethrown, so the method either returns true or throws.
             try
             {
                 Directory.Delete(Dir, true);

             }
             catch (System.Exception e)
             {
                 MessageBox.Show(e.Message);
                 throw;
             }
             return true;
         }

         /// <summary>
         /// 比较array中的元素是否都相等
         /// </summary>
         /// <param name="a1"></param>
         /// <param name="a2"></param>
         /// <returns></returns>
         public static bool ArraysEqual(Array a1, Array a2)
         {
             // The same instance, or two nulls, are equal; a single null is not.
             if (ReferenceEquals(a1, a2))
                 return true;

             if (a1 == null || a2 == null)
                 return false;
                 
             if (a1.Length != a2.Length)
                 return false;

             // Object.Equals on boxed items compares by value, so int[]{1,2} and object[]{1,2} are
             // equal, while nested arrays compare by reference.
             IList list1 = a1;
             IList list2 = a2;

             for (int i = 0; i < a1.Length; ++i)
             {
                 if (!Object.Equals(list1[i], list2[i]))
                     return false;
             }
             return true;
         }

         

         /// <summary>
         /// Returns true whether the folder was created or already existed. DirectoryInfo.Create
         /// also makes absent parent folders, and errors reach the caller.
         /// </summary>
         public static bool CreateDir(string dir)
         {
             try
             {
                 DirectoryInfo di = new DirectoryInfo(dir);
                 if (!di.Exists)
                 {
                    di.Create();

                     System.Console.WriteLine("The directory was created successfully.") ;//目录建立完成！
                 }
             }
             catch (System.Exception)
             {
                 throw;
             }

             return true;
         }
     }
}
