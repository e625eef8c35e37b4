/*
 * Keeps the user accounts in a DataTable that is loaded from UserInfo.xml, resolved against the
 * current directory, and saved back to it after each change. It also tracks who is logged in. A
 * successful login through UserNamePasswordIsValid sets userLevel, which gates UserAdd, UserModify
 * and UserRemove through CheckUserLevelOK. The login also starts a background thread that resets
 * userLevel to NONE once the idle time passes logOutTime seconds. The stored Password is the
 * output of DESCrypt.EncryptDES over the password joined with the level name, with the user name
 * as the second argument, and login compares against that value.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;
using System.IO;

using System.Threading;
using System.Windows.Forms;
using CommonLib.Crypt;
using CommonLib.IO;
using CommonLib.LOG;

namespace CommonLib.UserDB
{
    public class UserDB  //管理员权限管理类
    {
        /// <summary>
        /// Lower values mean more rights in the checks below: FAE 0, SystemAdmin 1, FactoryAdmin 2,
        /// OP 3, and NONE -1 when nobody is logged in.
        /// </summary>
        public enum UserLevel
        {
            NONE =-1,
            FAE = 0 ,
            SystemAdmin = 1,
            FactoryAdmin = 2,
            OP,
        }
        #region get set
        /// <summary>
        /// Returns the live table, so edits made through it change the accounts held here but reach
        /// the file only through WriteUserDT.
        /// </summary>
        public DataTable m_dtUserInfo
        {
            get
            {
                return dtUserInfo;
            }
            
        }

        /// <summary>
        /// Every login attempt sets this to a single space, and only a successful one sets it to
        /// the user name.
        /// </summary>
        public string CurrentUser = "OP";
        public UserLevel userLevel { get; private set; } = UserLevel.NONE;
        #endregion

        #region member
        DataTable dtUserInfo = new DataTable();
        string userPwdInfo = "UserInfo.xml";
        #endregion

        #region 构造函数

        public UserDB()
        {
            LoadUserDt();
        }

        /// <summary>
        /// Idle limit in seconds, compared with TotalSeconds in the logout thread. The thread reads
        /// it only after a login, so the second constructor can set it after LoadUserDt.
        /// </summary>
        int logOutTime = 20;//加载后登陆不登出,则重置登陆状态

        public UserDB(int logOutTime)
        {
            LoadUserDt();
            this.logOutTime = logOutTime;
        }
        #endregion

        public string[] UserList
        {
            get
            {
                // Rebuilt from the User column on every read.
                List<string> ls = new List<string>();
                foreach (DataRow  dr in dtUserInfo.Rows)
                {
                    ls.Add(dr["User"].ToString());
                }
                return ls.ToArray();
            }
        }

        private static string EscapeFilterValue(string value)
        {
            // Doubles single quotes so the name stays one string literal in the Select filter; for
            // example ab'c becomes ab''c.
            return value == null ? null : value.Replace("'", "''");
        }

        #region User management
      public void WriteUserDT()
      {
            try
            {
                // WriteXml belongs to DataSet, so a table not yet in one is wrapped first. After
                // LoadUserDt, the table already belongs to the DataSet it was read into.
                if (dtUserInfo.DataSet == null)
                {
                    DataSet ds = new DataSet();
                    ds.Tables.Add(dtUserInfo);
                }
                dtUserInfo.DataSet.WriteXml(userPwdInfo);
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, "Write User Info", ex.Message, ex.StackTrace);
                throw;
            }
        }
      public bool UserModify(string UserName,string Password, UserLevel NewUserLevel, bool bEnalbed =true)
        {
            bool result = false;
            try
            {
                string filter = string.Format("[User]='{0}'", EscapeFilterValue(UserName));
                DataRow[] dr = dtUserInfo.Select(filter);
                
                if (dr.Count() > 0)
                {
                    foreach (DataRow item in dr)
                    {
                        UserLevel eTmpUserLevel = (UserLevel)Enum.Parse(typeof(UserLevel), item["UserLevel"].ToString());
                        
                        // Both the account's present level and the new level must pass the rights
                        // check. For example, a SystemAdmin (1) can turn an OP (3) into a
                        // FactoryAdmin (2), but not into a SystemAdmin or an FAE.
                        if (CheckUserLevelOK(eTmpUserLevel) && CheckUserLevelOK(NewUserLevel))
                        {
                            item["User"] = UserName;
                            // Login recomputes this value with the row's level name, so Password
                            // is rewritten whenever UserLevel changes.
                            item["Password"] = DESCrypt.EncryptDES(Password + NewUserLevel.ToString(), UserName);
                            item["UserLevel"] = NewUserLevel;
                            item["Enabled"] = bEnalbed;
                            LogStorage.Logs.Add(LogLevel.Trace, UserName + "被修改");
                            result = true;
                        }
                        else
                        {
                            LogStorage.Logs.Add(LogLevel.Trace, UserName + "权限比你高,不能被修改");
                        }
                    }

                    // The file is rewritten even when every row was refused; result is true if at
                    // least one row was changed.
                    WriteUserDT();

                }
                else
                {
                    // A missing user ends in the catch below, which shows and logs the message and
                    // returns false.
                    throw new Exception(UserName + "不存在");
                }
            }
            catch (Exception ex)
            {
                result = false;
                string s = ex.Message;
                MessageBox.Show(s, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                s += ex.StackTrace;
                LogStorage.Logs.Add(LogLevel.Error, s);
            }
            return result;
        }
      public bool UserRemove(string UserName)
      {
            bool result = false;
            try
            {
                string filter = string.Format("[User]='{0}'", EscapeFilterValue(UserName));
                DataRow[] dr = dtUserInfo.Select(filter);

                if (dr.Count() > 0)
                {
                    foreach (DataRow item in dr)
                    {
                        UserLevel eTmpUserLevel= (UserLevel)Enum.Parse(typeof(UserLevel), item["UserLevel"].ToString());
                        
                        if (CheckUserLevelOK(eTmpUserLevel))
                        {
                            // dr is a separate array returned by Select, so removing rows from the
                            // table inside this loop is allowed.
                            dtUserInfo.Rows.Remove(item);
                            LogStorage.Logs.Add(LogLevel.Trace, UserName + "被删除");
                            result = true;
                        }
                        else
                        {
                            LogStorage.Logs.Add(LogLevel.Trace, UserName + "权限比你高,不能被删除");
                        }
                    }

                    WriteUserDT();

                }
                else
                {
                    throw new Exception(UserName + "不存在");
                }
            }
            catch (Exception ex)
            {
                result = false;
                string s = ex.Message;
                MessageBox.Show(s, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                s += ex.StackTrace;
                LogStorage.Logs.Add(LogLevel.Error, s);
            }
            return result;

        }
      private bool CheckUserLevelOK(UserLevel NewUserLevel)
      {
            string reason = string.Empty ;
            // NONE (-1) means nobody is logged in. Every refusal is logged and shown in a message
            // box here, so callers do not report it again.
            if (userLevel <= UserLevel.NONE)
            {
                reason = "用户权限不足!尚未登录";
                LogStorage.Logs.Add(LogLevel.Error, reason);
                MessageBox.Show(reason, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            // The logged-in level must be numerically lower than the target level. For example, a
            // FactoryAdmin (2) may act only on OP (3), and nobody may act on their own level.
            if  (userLevel >= NewUserLevel)
            {
                reason = "用户权限不足!不能操作比当前登录用户更高等级的权限";

                LogStorage.Logs.Add(LogLevel.Error, reason);
                MessageBox.Show(reason, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return false;
            }
            else
                return true;
      }
      public  bool UserAdd(string UserName, string Password, UserLevel NewUserLevel, bool bEnalbed = true)
        {
            bool result = false;
            try
            {

                // Only the new account's level is checked. AddNewRecord then throws when the name
                // already exists, and the catch below shows that message.
                if (CheckUserLevelOK(NewUserLevel))
                {
                    AddNewRecord(UserName, Password, NewUserLevel, bEnalbed);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                string s = ex.Message;
                MessageBox.Show(s, "提示", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                s += ex.StackTrace;
                LogStorage.Logs.Add(LogLevel.Error, s);
            }
            
            return result;
        }

        public event EventHandler LogOutEvent;
        Thread AutoLogout;
        private void EnAutoLogout()
        {
            if (AutoLogout != null && AutoLogout.IsAlive) return; // 一个登出线程服务每次登录
            ManIO.GetIdleTime(); // 输入过滤器装在登录的界面线程上
            // The thread polls once a second and ends after the first logout, so the next
            // successful login starts a new one.
            AutoLogout = new Thread(() =>
            {
                while (true)
                {
                    Thread.Sleep(1000);
                    if ( ManIO.GetIdleTime().TotalSeconds > logOutTime)
                    {
                        userLevel = UserLevel.NONE;
                        LogStorage.Logs.Add(LogLevel.Trace, "登录已经退出");
                        // Raised on this background thread with a null sender and null arguments,
                        // so handlers that touch controls must marshal the call to the UI thread.
                        LogOutEvent?.Invoke(null, null);
                        return;
                    }


                }
            });
            // A background thread, so it does not keep the process alive at exit.
            AutoLogout.IsBackground = true;
            AutoLogout.Name = "AutoLogout";
            AutoLogout.Start();
        }

       public UserLevel  UserNamePasswordIsValid(string UserName, string Password)
        {
            // State is reset first, so a failed attempt also logs out the current user.
            userLevel = UserLevel.NONE;
            CurrentUser = " ";
            string filter = string.Format("User='{0}'", EscapeFilterValue(UserName));
            DataRow[] dr = dtUserInfo.Select(filter);
            // An unknown name returns NONE; when names repeat, only the first matching row is
            // used.
            if (dr == null || dr.Length == 0) return userLevel;
            UserLevel eTmpUserLevel = (UserLevel)Enum.Parse(typeof(UserLevel), dr[0]["UserLevel"].ToString());
            bool bEnalbed = Convert.ToBoolean(dr[0]["Enabled"]);
            if (!bEnalbed)
            {
                LogStorage.Logs.Add( LogLevel.Warning, "{0}用户 被禁用,登录失败", UserName);
                return userLevel;
            }
            // Recomputes the stored value from the given password and the row's level name, then
            // compares the strings. A match sets the level and starts the idle logout.
            if (DESCrypt.EncryptDES(Password + eTmpUserLevel.ToString(), dr[0]["User"].ToString()) == dr[0]["Password"].ToString())
            {
                CurrentUser = UserName;
                userLevel = (UserLevel)Enum.Parse(typeof(UserLevel), dr[0]["UserLevel"].ToString());
                LogStorage.Logs.Add(LogLevel.Trace, "{0}用户密码正确,登录成功", UserName);
                EnAutoLogout();
            }
            else
            {
                LogStorage.Logs.Add(LogLevel.Trace, "{0}用户密码不正确,登录失败", UserName);
            }


            return userLevel;
            

        }

        private void LoadUserDt()
        {
            try
            {
                DataSet dataSet = new DataSet();
                // When the file is missing, InitUserDtDefault builds the columns and adds the
                // default account. That account is saved to the file through AddNewRecord, so
                // ReadXml below reads what was just written.
                if (!File.Exists(userPwdInfo))
                {
                    InitUserDtDefault();
                    LogStorage.Logs.Add(LogLevel.Warning, "创建了默认用户管理文件");
                }
                dataSet.ReadXml(userPwdInfo);
                // Replaces dtUserInfo with the first table read. Errors here are only logged,
                // which leaves the earlier table in place.
                dtUserInfo = dataSet.Tables[0];
            }
            catch (Exception ex)
            {
                LogStorage.Logs.Add(LogLevel.Error, ex.Message + "\n" + ex.StackTrace);
            }
        }

        
        #endregion
        #region 初始化用户表密码
        private void AddNewRecord(string UserName, string Password, UserLevel level, bool bEnalbed = true)
        {
            string filter = string.Format("[User]='{0}'", EscapeFilterValue(UserName));
            DataRow[] dr =dtUserInfo.Select(filter);
            // Names are unique: a second record with the same name throws instead of being added.
            if (dr.Count() == 0)
            {
                DataRow row = dtUserInfo.NewRow();
                row["User"] = UserName;
                row["Password"] = DESCrypt.EncryptDES(Password + level.ToString(), UserName);
                row["UserLevel"] = level;
                row["Enabled"] = bEnalbed;
                dtUserInfo.Rows.Add(row);
                WriteUserDT();
            }
            else
            {
                throw new Exception(UserName + "已存在");
            }
        }
        /// <summary>
        /// Adds the columns to the existing dtUserInfo and calls AddNewRecord directly, bypassing
        /// CheckUserLevelOK, so the default FAE account is created while nobody is logged in.
        /// </summary>
        public void InitUserDtDefault()
        {

            DataColumn UserColumn = new DataColumn("User");
            DataColumn PasswordColumn = new DataColumn("Password");
            DataColumn UserLevelColumn = new DataColumn("UserLevel");
            // Only Enabled is typed, as bool with a default of false. UserLevel is a string
            // column, so the enum is stored by name and read back with Enum.Parse.
            DataColumn Enabled = new DataColumn("Enabled", typeof(bool));
            Enabled.DefaultValue =false ;
            dtUserInfo.Columns.Add(UserColumn);
            dtUserInfo.Columns.Add(PasswordColumn);
            dtUserInfo.Columns.Add(UserLevelColumn);
            dtUserInfo.Columns.Add(Enabled);
            AddNewRecord("Admin", "123",UserLevel .FAE );
            
        }
        #endregion

    }
}
