/*
 * Checks the user store in UserInfo.xml: the Admin account created on first use, password checks
 * that return a UserLevel, which user may add, change or remove whom, persistence seen through a
 * second instance, and the idle logout. Each test runs in a fresh temporary folder, so it starts
 * with no user file. A change that is refused or cannot be written returns false and shows one
 * dialog, which Dialogs.Answer counts.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CommonLib.IO;
using CommonLib.UserDB;
using Xunit;
using Level = CommonLib.UserDB.UserDB.UserLevel;

namespace CommonLib.Tests
{
    public class UserDBTests
    {
        [Fact]
        public void NewUserDBCreatesAdminAndChecksLogins()
        {
            using (new TempFolder())
            {
                var db = new UserDB.UserDB();

                string xml = File.ReadAllText("UserInfo.xml");
                Assert.Contains("<User>Admin</User>", xml);
                Assert.Contains("<UserLevel>FAE</UserLevel>", xml);
                Assert.DoesNotContain("<Password>123", xml);
                Assert.Equal(new[] { "Admin" }, db.UserList);

                // A wrong password and an unknown user both give NONE. Only the right pair returns
                // FAE and makes Admin the current user.
                Assert.Equal(Level.NONE, db.UserNamePasswordIsValid("Admin", "1234"));
                Assert.Equal(Level.NONE, db.UserNamePasswordIsValid("Nobody", "123"));
                Assert.Equal(Level.FAE, db.UserNamePasswordIsValid("Admin", "123"));
                Assert.Equal("Admin", db.CurrentUser);

                // An account added with the last argument false exists but cannot log in.
                db.UserAdd("Off", "pw", Level.OP, false);
                Assert.Equal(Level.NONE, db.UserNamePasswordIsValid("Off", "pw"));
            }
        }

        [Fact]
        public void AdminAddsModifiesAndRemovesUsers()
        {
            using (new TempFolder())
            {
                // The argument is the idle time before logout. 3600 keeps the login alive for the
                // whole test, while the logout test uses 1.
                var db = new UserDB.UserDB(3600);
                Assert.Equal(Level.FAE, db.UserNamePasswordIsValid("Admin", "123"));

                Assert.True(db.UserAdd("Sys", "s1", Level.SystemAdmin));
                Assert.True(db.UserAdd("Op", "o1", Level.OP));
                Assert.True(db.UserModify("Sys", "s2", Level.FactoryAdmin));
                Assert.True(db.UserRemove("Op"));

                // A second instance reads the file back: Sys's old password no longer works and Op
                // is gone, so the modify and remove calls were stored.
                var again = new UserDB.UserDB(3600);
                Assert.Equal(new[] { "Admin", "Sys" }, again.UserList);
                Assert.Equal(Level.NONE, again.UserNamePasswordIsValid("Sys", "s1"));
                Assert.Equal(Level.FactoryAdmin, again.UserNamePasswordIsValid("Sys", "s2"));
                Assert.Equal(Level.NONE, again.UserNamePasswordIsValid("Op", "o1"));
            }
        }

        [Fact]
        public void RefusedChangesLeaveTheUsersAsTheyAre()
        {
            using (new TempFolder())
            {
                var db = new UserDB.UserDB(3600);
                var results = new List<bool>();
                // Before anyone logs in, adding a user is refused with one dialog, and the list
                // stays at Admin alone.
                int shown = Dialogs.Answer(DialogResult.OK, () => results.Add(db.UserAdd("Early", "e", Level.OP)));
                Assert.Equal(1, shown);
                Assert.Equal(new[] { "Admin" }, db.UserList);

                db.UserNamePasswordIsValid("Admin", "123");
                db.UserAdd("Fac", "f", Level.FactoryAdmin);
                db.UserAdd("Op", "o", Level.OP);
                Assert.Equal(Level.FactoryAdmin, db.UserNamePasswordIsValid("Fac", "f"));

                // Logged in as the FactoryAdmin Fac, each of these five calls is refused with its
                // own dialog. Together with the earlier refusal they make six false results, and
                // reloading shows none of them reached the file.
                shown = Dialogs.Answer(DialogResult.OK, () =>
                {
                    results.Add(db.UserAdd("Fac2", "f", Level.FactoryAdmin));
                    results.Add(db.UserAdd("Op", "x", Level.OP));
                    results.Add(db.UserModify("Admin", "new", Level.FAE));
                    results.Add(db.UserRemove("Admin"));
                    results.Add(db.UserRemove("Ghost"));
                });
                Assert.Equal(5, shown);
                Assert.Equal(new bool[6], results);

                var again = new UserDB.UserDB(3600);
                Assert.Equal(new[] { "Admin", "Fac", "Op" }, again.UserList);
                Assert.Equal(Level.OP, again.UserNamePasswordIsValid("Op", "o"));
                Assert.Equal(Level.FAE, again.UserNamePasswordIsValid("Admin", "123"));
            }
        }

        [Fact]
        public void ChangeThatCannotBeWrittenIsReportedAsFailed()
        {
            using (new TempFolder())
            {
                var db = new UserDB.UserDB(3600);
                db.UserNamePasswordIsValid("Admin", "123");
                Assert.True(db.UserAdd("Op", "o", Level.OP));
                // A directory with the user file's name makes every later write fail.
                File.Delete("UserInfo.xml");
                Directory.CreateDirectory("UserInfo.xml");
                var results = new List<bool>();

                int shown = Dialogs.Answer(DialogResult.OK, () =>
                {
                    results.Add(db.UserAdd("New", "n", Level.OP));
                    results.Add(db.UserModify("Op", "x", Level.OP));
                    results.Add(db.UserRemove("Op"));
                });

                Assert.Equal(3, shown);
                Assert.Equal(new bool[3], results);
            }
        }

        [Fact]
        public void LoginWithoutInputLogsOutAfterTheIdleTime()
        {
            using (new TempFolder())
            {
                // An idle time of 1 lets LogOutEvent fire within the five-second wait, after which
                // the level is NONE again.
                var db = new UserDB.UserDB(1);
                var loggedOut = new ManualResetEvent(false);
                db.LogOutEvent += (s, e) => loggedOut.Set();

                Assert.Equal(Level.FAE, db.UserNamePasswordIsValid("Admin", "123"));

                Assert.True(loggedOut.WaitOne(5000));
                Assert.Equal(Level.NONE, db.userLevel);
            }
        }

        [Fact]
        public void LoadModelInfoListsModelsAndNamesTheSelectedOne()
        {
            using (new TempFolder())
            {
                Directory.CreateDirectory(Path.Combine("mtp", "ModelA"));
                Directory.CreateDirectory(Path.Combine("mtp", "ModelB"));
                string selected = null;

                // LoadModelInfo lists the folders under mtp, and the result is sorted before
                // comparing. It also sets selected to ModelB when none is given.
                string[] models = CommonFile.LoadModelInfo(ref selected);

                Assert.Equal(new[] { "ModelA", "ModelB" }, models.OrderBy(m => m));
                Assert.Equal("ModelB", selected);
            }
        }
    }
}
