/*
 * Drives login, user deletion, accounts, site memberships, roles and per-membership settings
 * through Authentication and the static methods of the CMS data classes. The helpers build what a
 * login needs: a site, a user with password "pa55", a role at a permission level, optionally a
 * group of roles, and a UserSite membership that links the user to the site. A membership's groups
 * and roles are chosen by ticking items of CheckBoxLists passed to UserSite.SaveChanges. Roles,
 * settings, login rows, uploaded files and folders are owned by the membership id, while texts are
 * owned by the user id, so tests must keep the two apart. Each test creates its own uniquely named
 * rows, and Begin is called between writes and the reads that check them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.UI.WebControls;
using ralmeVio.CMS.Data;
using ralmeVio.CMS.Data.Entities;
using ralmeVio.Data.Entities;
using ralmeVio.DataCore;
using Xunit;

namespace ralmeVio.CMS.Tests
{
    /// <summary>J38 login, J39 deleting a user, J40 accounts, J41 site membership, J42 roles, J43 user settings.</summary>
    public class UserTests : WebRequest
    {

        /// <summary>
        /// Creates an enabled site with no default page and returns its id.
        /// </summary>
        private static int NewSite(string name)
        {
            return Site.SaveSiteForGenerator(new Site { Name = name, DefaultPageId = 0, HomeUrl = "http://" + name + ".example", WebMasterEmail = "web@example.com", InsertTimeStamp = DateTime.Now, UpdateTimeStamp = DateTime.Now, IsEnabled = true });
        }

        /// <summary>
        /// An empty id list, used with Boxes for a CheckBoxList with no items.
        /// </summary>
        private static readonly int[] None = { };

        /// <summary>
        /// Every test user has the same first and last name and the password "pa55", an email built
        /// from the name, a null website and both boolean flags set.
        /// </summary>
        private static int NewUser(string name)
        {
            return User.SaveChanges(0, name, "Ana", "Pop", name + "@example.com", "pa55", null, true, true);
        }

        /// <summary>
        /// Saving with id 0 creates the role. Its id is then found by the unique name, so names
        /// must not repeat.
        /// </summary>
        private static int NewRole(string name, PermissionLevel level)
        {
            Role.SaveChanges(0, name, level);
            return Role.List().Single(r => r.Name == name).Id;
        }

        /// <summary>
        /// The group is submitted first so that its Id is filled in before the GroupRole rows refer
        /// to it. A second SubmitChanges writes those rows, and with no role ids the group stays
        /// empty.
        /// </summary>
        private static int NewGroup(string name, params int[] roleIds)
        {
            var group = new Group { Name = name };
            var context = new Factory().FactoryContext;
            context.Groups.InsertOnSubmit(group);
            context.SubmitChanges();
            foreach (int roleId in roleIds)
                context.GroupRoles.InsertOnSubmit(new GroupRole { GroupId = group.Id, RoleId = roleId });
            context.SubmitChanges();
            return group.Id;
        }

        /// <summary>
        /// Builds one item per id, with the id as both text and value, and ticks those in selected.
        /// For example, Boxes(new[] { 5, 6 }, 6) lists 5 and 6 and ticks only 6.
        /// </summary>
        private static CheckBoxList Boxes(IEnumerable<int> all, params int[] selected)
        {
            var list = new CheckBoxList();
            foreach (int id in all)
                list.Items.Add(new ListItem(id.ToString(), id.ToString()) { Selected = selected.Contains(id) });
            return list;
        }

        /// <summary>A user with a membership of a new site, holding the given roles directly.</summary>
        private static UserSite NewMember(string name, params int[] roleIds)
        {
            int siteId = NewSite(name);
            int userId = NewUser(name);
            // The membership is created with an empty DropDownList. A second save by its id then
            // sets no groups and ticks every given role.
            int userSiteId = UserSite.SaveChanges(0, new DropDownList(), siteId, userId);
            UserSite.SaveChanges(userSiteId, Boxes(None), Boxes(roleIds, roleIds), siteId, userId);
            // Re-reads the membership so the caller gets the stored Id, SiteId and UserId.
            return UserSite.GetUserSiteById(userSiteId);
        }

        /// <summary>
        /// Inserts a MemberUser row through the separate ralmeVio.Data context. The J38 tests show
        /// that a membership holding only an editor role cannot log in without this row.
        /// </summary>
        private static void AddMemberUser(int userSiteId)
        {
            var data = new Factory<global::ralmeVio.Data.DataDataContext>().FactoryContext;
            data.MemberUsers.InsertOnSubmit(new MemberUser { UserSiteId = userSiteId });
            data.SubmitChanges();
        }

        [Fact]
        public void J38_AnAdministratorLogsInAndGetsThePrincipal()
        {
            string name = Unique("admin");
            UserSite member = NewMember(name, NewRole(name, PermissionLevel.Masteradmin));
            // The setting is stored on the membership and read later through the principal's user.
            UserSetting.SaveChange(0, "Theme", "dark", member.Id);
            // Set one second back, so the LastLogin values written by the login compare as later.
            DateTime before = DateTime.Now.AddSeconds(-1);

            // The context returned by Begin supplies the session id, host and user agent that the
            // login row must record.
            HttpContext page = Begin();
            CMSPrincipal principal = Authentication.AuthenticateUser(name, "pa55", member.SiteId);

            CMSUser user = principal.CurrentUser;
            Assert.Same(user, principal.Identity);
            // The principal's user carries the membership id as both Id and Name, with UserId and
            // SiteId beside it. FullName joins the first and last names.
            Assert.Equal(new[] { member.Id, member.UserId, member.SiteId }, new[] { user.Id, user.UserId, user.SiteId });
            Assert.Equal(name, user.UserName);
            Assert.Equal(name + "@example.com", user.Email);
            Assert.Equal("Ana Pop", user.FullName);
            Assert.True(user.IsAuthenticated);
            Assert.Equal(member.Id.ToString(), user.Name);
            // IsInRole accepts either a permission level's name or the enum value. An unknown name
            // returns false rather than throwing.
            Assert.True(principal.IsInRole("Masteradmin"));
            Assert.True(principal.IsInRole(PermissionLevel.Masteradmin));
            Assert.False(principal.IsInRole(PermissionLevel.HTMLPageEdit));
            Assert.False(principal.IsInRole("NoSuchLevel"));
            Assert.Equal("dark", user.Setting("Theme"));
            Assert.Null(user.Setting("Missing"));

            Begin();
            UserSite stored = UserSite.GetUserSiteById(member.Id);
            // The first login sets LoginsNumber to 1, stamps LastLogin on both the membership and
            // the user, and writes a single UserLogin row.
            Assert.Equal(1, stored.LoginsNumber);
            Assert.True(stored.LastLogin > before);
            Assert.True(stored.User.LastLogin > before);
            Assert.True(stored.User.IsInRole(PermissionLevel.Masteradmin));
            UserLogin login = new Factory().FactoryContext.UserLogins.Single(l => l.UserSiteId == member.Id);
            Assert.Equal(page.Session.SessionID, login.SessionID);
            Assert.Equal(page.Request.ServerVariables["REMOTE_HOST"], login.IP);
            Assert.Equal(page.Request.UserAgent, login.UserAgent);
            Assert.StartsWith("Browser Capabilities\nType = ", login.Browser);
        }

        [Fact]
        public void J38_AMemberNeedsAMemberUserAndGroupRolesCount()
        {
            string name = Unique("member");
            int editor = NewRole(name + "e", PermissionLevel.HTMLPageEdit);
            UserSite member = NewMember(name, editor);

            Begin();
            // With only an editor role and no MemberUser row, the login is refused with the same
            // message as a wrong site.
            var refused = Assert.Throws<Exception>(() => Authentication.AuthenticateUser(name, "pa55", member.SiteId));
            Assert.Equal("Invalid username or password or domain name!", refused.Message);

            // Once the MemberUser row exists, the same login succeeds and the role held directly
            // counts.
            AddMemberUser(member.Id);
            Begin();
            CMSPrincipal principal = Authentication.AuthenticateUser(name, "pa55", member.SiteId);
            Assert.True(principal.IsInRole(PermissionLevel.HTMLPageEdit));
            Assert.False(principal.IsInRole(PermissionLevel.WebsitesAdmin));

            // A websites administrator through a group needs no member row; a second login counts up.
            string admin = Unique("wadmin");
            UserSite other = NewMember(admin);
            // The group holds a WebsitesAdmin role plus the same editor role, and the new
            // membership gets only the group.
            int groupId = NewGroup(admin, NewRole(admin, PermissionLevel.WebsitesAdmin), editor);
            UserSite.SaveChanges(other.Id, Boxes(new[] { groupId }, groupId), Boxes(None), other.SiteId, other.UserId);
            Begin();
            Authentication.AuthenticateUser(admin, "pa55", other.SiteId);
            Begin();
            principal = Authentication.AuthenticateUser(admin, "pa55", other.SiteId);
            Assert.True(principal.IsInRole(PermissionLevel.WebsitesAdmin));
            // The editor role, reached through the group, appears exactly once in SiteUserRoles.
            Assert.Equal(1, principal.CurrentUser.SiteUserRoles.Count(r => r.Id == editor));
            Begin();
            // Two logins give a LoginsNumber of 2 and two UserLogin rows.
            Assert.Equal(2, UserSite.GetUserSiteById(other.Id).LoginsNumber);
            Assert.Equal(2, new Factory().FactoryContext.UserLogins.Count(l => l.UserSiteId == other.Id));
        }

        [Fact]
        public void J38_WrongPasswordsLockTheAccountAndOtherRefusals()
        {
            string name = Unique("locked");
            UserSite member = NewMember(name, NewRole(name, PermissionLevel.Masteradmin));

            // An unknown user name is refused with the same message as a wrong password.
            Assert.Equal("Invalid username or password!",
                Assert.Throws<Exception>(() => Authentication.AuthenticateUser(Unique("nobody"), "pa55", member.SiteId)).Message);

            // MaxFailedPasswordAnswerAttemptCount is 3 in the test settings.
            for (int attempt = 1; attempt <= 2; attempt++)
            {
                Begin();
                Assert.Equal("Invalid username or password!",
                    Assert.Throws<Exception>(() => Authentication.AuthenticateUser(name, "wrong", member.SiteId)).Message);
                Begin();
                User user = User.GetUserById(member.UserId);
                // Each wrong password raises FailedPasswordAttemptCount by one, and the user stays
                // active after the first two.
                Assert.Equal(attempt, user.FailedPasswordAttemptCount);
                Assert.True(user.IsActive);
            }
            Begin();
            // The third failure deactivates the user, and from then on the right password gets
            // "User locked!".
            Assert.Throws<Exception>(() => Authentication.AuthenticateUser(name, "wrong", member.SiteId));
            Begin();
            Assert.False(User.GetUserById(member.UserId).IsActive);
            Assert.Equal("User locked!",
                Assert.Throws<Exception>(() => Authentication.AuthenticateUser(name, "pa55", member.SiteId)).Message);
            // Rebuilding a principal for the locked user returns null, and none of the refused
            // attempts wrote a login row.
            Assert.Null(Authentication.AuthenticateUser(member.Id));
            Assert.False(new Factory().FactoryContext.UserLogins.Any(l => l.UserSiteId == member.Id));

            // An administrator reopens the account (J40), which clears the failures.
            User.SaveChanges(member.UserId, name, "Ana", "Pop", name + "@example.com", "new", null, true, true);
            Begin();
            // Saving the account with a new password resets the failure count, and the new
            // password then logs in.
            Assert.Equal(0, User.GetUserById(member.UserId).FailedPasswordAttemptCount);
            Assert.NotNull(Authentication.AuthenticateUser(name, "new", member.SiteId));

            // A successful login clears an earlier failure, so scattered mistakes do not add up.
            Begin();
            Assert.Throws<Exception>(() => Authentication.AuthenticateUser(name, "wrong", member.SiteId));
            Begin();
            Authentication.AuthenticateUser(name, "new", member.SiteId);
            Begin();
            // A failure followed by a successful login leaves the count at 0.
            Assert.Equal(0, User.GetUserById(member.UserId).FailedPasswordAttemptCount);

            // No membership of the site asked for: null for site 0, refused for any other site;
            // an inactive membership counts as none.
            string guest = Unique("guest");
            UserSite other = NewMember(guest, NewRole(guest, PermissionLevel.Masteradmin));
            Begin();
            // The guest belongs only to its own site. Site 0 returns null without throwing, and
            // the first user's site throws.
            Assert.Null(Authentication.AuthenticateUser(guest, "pa55", 0));
            Assert.Equal("Invalid username or password or domain name!",
                Assert.Throws<Exception>(() => Authentication.AuthenticateUser(guest, "pa55", member.SiteId)).Message);
            Begin();
            UserSite inactive = UserSite.GetUserSiteById(other.Id);
            // Clearing IsActiveUser and saving makes the membership refuse logins even on its own
            // site.
            inactive.IsActiveUser = false;
            inactive.Save();
            Begin();
            Assert.Throws<Exception>(() => Authentication.AuthenticateUser(guest, "pa55", other.SiteId));
        }

        [Fact]
        public void J38_APrincipalIsRebuiltFromTheMembershipId()
        {
            string name = Unique("again");
            UserSite member = NewMember(name, NewRole(name, PermissionLevel.Masteradmin));

            Begin();
            // A principal is built from the membership id alone, with no password.
            CMSPrincipal principal = Authentication.AuthenticateUser(member.Id);
            Assert.Equal(name, principal.CurrentUser.UserName);
            Assert.True(principal.IsInRole(PermissionLevel.Masteradmin));

            int viewer = NewRole(name + "v", PermissionLevel.ViewContacts);
            // The role and the setting change after the principal was built.
            // ReinitializeRolesAndSettings must reload both.
            UserSite.SaveChanges(member.Id, Boxes(None), Boxes(new[] { viewer }, viewer), member.SiteId, member.UserId);
            UserSetting.SaveChange(0, "Theme", "light", member.Id);
            Begin();
            principal.CurrentUser.ReinitializeRolesAndSettings();
            Assert.True(principal.IsInRole(PermissionLevel.ViewContacts));
            Assert.Equal("light", principal.CurrentUser.Setting("Theme"));

            // SaveChanges with false makes the user inactive, as J40 shows, so a rebuild from the
            // membership returns null.
            User.SaveChanges(member.UserId, false);
            Begin();
            Assert.Null(Authentication.AuthenticateUser(member.Id));
        }

        [Fact]
        public void J39_DeletingAUserHandsWhatTheUserWroteToAnother()
        {
            string name = Unique("gone");
            UserSite leaving = NewMember(name, NewRole(name, PermissionLevel.HTMLPageEdit));
            int heirId = NewUser(Unique("heir"));
            // The heir gets a membership in the same site, which the deletion below uses for owner
            // fields that hold membership ids.
            int heirSiteId = UserSite.SaveChanges(0, new DropDownList(), leaving.SiteId, heirId);
            int otherId = NewUser(Unique("other"));
            // The leaving user writes one text, modifies another, and has no part in the third.
            int written = StaticHtml.SaveOrUpdate(0, "<p>one</p>", name, DateTime.Now, leaving.UserId, otherId);
            int edited = StaticHtml.SaveOrUpdate(0, "<p>two</p>", name + "2", DateTime.Now, otherId, leaving.UserId);
            int untouched = StaticHtml.SaveOrUpdate(0, "<p>three</p>", name + "3", DateTime.Now, otherId, otherId);
            StaticHtml.GetById(written).SaveHistory(leaving.UserId);
            UserSetting.SaveChange(0, "Theme", "dark", leaving.Id);
            var context = new Factory().FactoryContext;
            var request = new Support { UserId = leaving.UserId };
            context.Support.InsertOnSubmit(request);
            // The file's uploader and the folder's creator hold the membership id, not the user
            // id.
            var file = new Resource { FileName = name + ".pdf", Uploaded = DateTime.Now, UploadedById = leaving.Id, ContentType = ContentType.ImageGif, Size = 1 };
            context.Resources.InsertOnSubmit(file);
            context.SubmitChanges();
            var folder = new ResourceCategory { CategoryName = name, SiteId = leaving.SiteId, CreatedById = leaving.Id, IsVisible = true };
            ResourceCategory.InsertResourceCat(folder);

            // The site removes the memberships first, then the account.
            Begin();
            // The memberships are removed first, then the account, with the heir's user id passed
            // to both calls.
            UserSite.DelUserSiteById(leaving.Id, heirId);
            User.DeleteUser(leaving.UserId, heirId);

            Begin();
            context = new Factory().FactoryContext;
            // GetUserById returns an object with Id 0 for a missing user, not null.
            Assert.Equal(0, User.GetUserById(leaving.UserId).Id);
            Assert.Null(UserSite.GetUserSiteById(leaving.Id));
            Assert.Empty(UserSetting.List(leaving.Id));
            Assert.Empty(UserRole.List(leaving.Id));
            // Owner fields that hold membership ids move to the heir's membership in the same
            // site, heirSiteId.
            Assert.Equal(heirSiteId, context.Resources.Single(r => r.Id == file.Id).UploadedById);
            Assert.Equal(heirSiteId, context.ResourceCategories.Single(c => c.Id == folder.Id).CreatedById);
            // The support request's UserId becomes null instead of passing to the heir.
            Assert.Null(context.Support.Single(s => s.Id == request.Id).UserId);
            Assert.Equal(heirId, context.StaticHtmlHistories.Single(h => h.CurrentVersionId == written).ModifiedById);
            StaticHtml one = StaticHtml.GetById(written), two = StaticHtml.GetById(edited), three = StaticHtml.GetById(untouched);
            // Text author and modifier fields hold user ids. Only references to the leaving user
            // become heirId, and the third text keeps both of its owners.
            Assert.Equal(new int?[] { heirId, otherId }, new[] { one.AuthorId, one.ModifierId });
            Assert.Equal(new int?[] { otherId, heirId }, new[] { two.AuthorId, two.ModifierId });
            Assert.Equal(new int?[] { otherId, otherId }, new[] { three.AuthorId, three.ModifierId });
        }

        [Fact]
        public void J39_AnHeirThatIsNoUserHandsTheTextsToUserOne()
        {
            string name = Unique("gone");
            int leavingId = NewUser(name), otherId = NewUser(Unique("other"));
            int written = StaticHtml.SaveOrUpdate(0, "<p>one</p>", name, DateTime.Now, leavingId, otherId);
            StaticHtml.GetById(written).SaveHistory(leavingId);

            Begin();
            // The heir id -7 matches no user. The asserts expect the texts and history to pass to
            // user id 1.
            User.DeleteUser(leavingId, -7);

            Begin();
            Assert.Equal(0, User.GetUserById(leavingId).Id);
            StaticHtml one = StaticHtml.GetById(written);
            Assert.Equal(new int?[] { 1, 1 }, new[] { one.AuthorId, one.ModifierId });
            Assert.Equal(1, new Factory().FactoryContext.StaticHtmlHistories.Single(h => h.CurrentVersionId == written).ModifiedById);
        }

        [Fact]
        public void J39_ASiteLosesItsMembersAndAFolderOfAnHeirWithoutMembershipKeepsItsOwner()
        {
            string name = Unique("leave");
            UserSite leaving = NewMember(name, NewRole(name, PermissionLevel.ViewContacts));
            UserSetting.SaveChange(0, "Theme", "dark", leaving.Id);
            int heirId = NewUser(Unique("heir"));
            var folder = new ResourceCategory { CategoryName = name, SiteId = leaving.SiteId, CreatedById = leaving.Id, IsVisible = true };
            ResourceCategory.InsertResourceCat(folder);
            int secondId = UserSite.SaveChanges(0, new DropDownList(), leaving.SiteId, NewUser(Unique("second")));

            Begin();
            // The heir has no membership in the site, so the folder keeps its creator, as the read
            // after it shows.
            ResourceCategory.ReplaceCreatedBy(leaving.Id, heirId);
            Begin();
            Assert.Equal(leaving.Id, ResourceCategory.SelResCatByID(folder.Id).CreatedById);

            // Every membership of the site is removed along with its roles and settings, while the
            // user account remains.
            UserSite.DelUserSiteBySite(leaving.SiteId);
            Begin();
            Assert.Empty(UserSite.ListBySiteId(leaving.SiteId));
            Assert.Null(UserSite.GetUserSiteById(secondId));
            Assert.Empty(UserRole.List(leaving.Id));
            Assert.Empty(UserSetting.List(leaving.Id));
            Assert.Equal(leaving.UserId, User.GetUserById(leaving.UserId).Id);
        }

        [Fact]
        public void J40_AnAccountIsCreatedFoundListedAndChanged()
        {
            string name = Unique("acct");
            int siteId = NewSite(name);
            // This save passes a website, which is read back as WebSite.
            int userId = User.SaveChanges(0, name, "Ana", "Pop", name + "@example.com", "pa55", "http://ana.example", true, true);
            UserSite.SaveChanges(0, new DropDownList(), siteId, userId);
            int secondId = NewUser(name + "b");
            UserSite.SaveChanges(0, new DropDownList(), siteId, secondId);
            NewUser(name + "c");

            Begin();
            User user = User.GetUserById(userId);
            // The stored password is expected to read back as the same plain text that was given.
            Assert.Equal(new[] { name, "Ana Pop", "pa55", "http://ana.example" }, new[] { user.UserName, user.FullName, user.Password, user.WebSite });
            Assert.True(user.IsActive && user.IsApproved);
            // A user with no roles in any membership is not Masteradmin.
            Assert.False(user.IsInRole(PermissionLevel.Masteradmin));
            // The lookup finds the user when the second argument is null, and returns null when it
            // is the user's own name.
            Assert.Equal(userId, User.GetUserByUserName(name, null).Id);
            Assert.Null(User.GetUserByUserName(name, name));
            Assert.Equal(userId, UserSite.GetUserByUsername(name).Id);

            var order = new List<OrderByStruct> { new OrderByStruct("UserName", OrderDirection.Descending) };
            // Only name and name + "b" are members of siteId, giving a TotalCount of 2. Descending
            // order puts name + "b" on page 0, so page 1 of size 1 holds name.
            CustomDataSource page = User.GetAllUsers("(UserName@Like@" + name + ")", order, 1, 1, siteId);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { userId }, page.DataSource.Cast<User>().Select(u => u.Id).ToArray());
            // With site 0, the user name + "c", who has no membership, also counts, giving 3.
            Assert.Equal(3, User.GetAllUsers("(UserName@Like@" + name + ")", order, 0, 10, 0).TotalCount);

            user.FirstName = "Ioana";
            // SaveUser writes a property changed on a loaded user, and FullName follows the new
            // first name.
            user.SaveUser();
            User.SaveChanges(secondId, false);
            Begin();
            Assert.Equal("Ioana Pop", User.GetUserById(userId).FullName);
            Assert.False(User.GetUserById(secondId).IsActive);
            Assert.Equal(0, User.GetUserById(-1).Id);
        }

        /// <summary>
        /// Reads a property by name through reflection, for rows of anonymous types.
        /// </summary>
        private static object Field(object row, string name)
        {
            return row.GetType().GetProperty(name).GetValue(row);
        }

        [Fact]
        public void J41_AMembershipGetsGroupsAndRolesFromCheckBoxes()
        {
            string name = Unique("crew");
            int siteId = NewSite(name);
            int userId = NewUser(name);
            int editor = NewRole(name + "e", PermissionLevel.HTMLPageEdit), viewer = NewRole(name + "v", PermissionLevel.ViewContacts);
            int groupId = NewGroup(name, editor, viewer);
            // Group 13 is listed beside the new group. Only the new group and the editor role are
            // ticked at first.
            int[] groups = { groupId, 13 }, roles = { editor, viewer };
            int userSiteId = UserSite.SaveChanges(0, Boxes(groups, groupId), Boxes(roles, editor), siteId, userId);

            Begin();
            UserSite member = UserSite.GetUserSiteById(userSiteId);
            Assert.True(member.IsActiveUser);
            // Roles held directly and roles from groups are merged without duplicates. Editor
            // comes both ways, viewer only through the group.
            Assert.Equal(new[] { editor, viewer }, member.SiteUserRoles.Select(r => r.Id).OrderBy(id => id).ToArray());
            Assert.Equal(new[] { editor, viewer }, UserSite.ListUserRoles(userSiteId).Select(r => r.Id).OrderBy(id => id).ToArray());
            Assert.True(member.IsInRole(PermissionLevel.ViewContacts));
            Assert.False(member.IsInRole(PermissionLevel.Masteradmin));
            // Stored rows are created only for ticked items: one group row and one role row.
            Assert.Equal(new[] { groupId }, UserGroup.List(userSiteId).Select(g => g.GroupId).ToArray());
            Assert.Equal(new[] { editor }, UserRole.List(userSiteId).Select(r => r.RoleId).ToArray());
            Assert.False(UserGroup.HasAdminRights(userSiteId));

            // Unticking removes a row, ticking adds one; group 13 gives admin rights.
            UserSite.SaveChanges(userSiteId, Boxes(groups, 13), Boxes(roles, viewer), siteId, userId);
            Begin();
            // After the save, only the rows for group 13 and viewer remain.
            Assert.Equal(new[] { 13 }, UserGroup.GetUserGroupByUserSite(userSiteId).Select(g => g.GroupId).ToArray());
            Assert.Equal(new[] { viewer }, UserRole.GetUserRoleByUserSite(userSiteId).Select(r => r.RoleId).ToArray());
            Assert.True(UserGroup.HasAdminRights(userSiteId));
            // Group 13 adds no roles to ListUserRoles, so only viewer is listed.
            Assert.Equal(new[] { viewer }, UserSite.ListUserRoles(userSiteId).Select(r => r.Id).ToArray());

            // A user id of -1 makes both SaveChanges overloads return 0.
            Assert.Equal(0, UserSite.SaveChanges(0, Boxes(groups), Boxes(roles), siteId, -1));
            Assert.Equal(0, UserSite.SaveChanges(0, new DropDownList(), siteId, -1));
            // the refused memberships are not written by the request's next write
            User.SaveChanges(userId, true);
            Begin();
            // After the next write, the site still has only the first membership.
            Assert.Equal(new[] { userSiteId }, UserSite.AllUserSites().Where(us => us.SiteId == siteId).Select(us => us.Id));
        }

        [Fact]
        public void J41_MembershipsAreFoundByUserSiteAndName()
        {
            string name = Unique("find");
            UserSite member = NewMember(name);
            int secondSiteId = NewSite(name + "2");
            // The same user gets a second membership in a second site.
            int secondId = UserSite.SaveChanges(0, new DropDownList(), secondSiteId, member.UserId);

            Begin();
            Assert.Equal(member.Id, UserSite.GetUserSiteByUserId(member.UserId, member.SiteId).Id);
            // A site where the user has no membership returns null.
            Assert.Null(UserSite.GetUserSiteByUserId(member.UserId, -1));
            Assert.Equal(member.Id, UserSite.GetUserSiteByUsername(member.SiteId, name).Id);
            Assert.Equal(secondId, UserSite.GetUserSiteByUsername(secondSiteId, name).Id);
            Assert.Equal(new[] { member.Id, secondId }, UserSite.GetUserSitesByUserId(member.UserId).Select(us => us.Id).OrderBy(id => id).ToArray());
            Assert.Equal(new[] { member.Id }, UserSite.ListBySiteId(member.SiteId).Select(us => us.Id).ToArray());
            Assert.Equal(secondId, UserSite.QueryableBySiteId(secondSiteId).Single().Id);
            Assert.Equal(2, UserSite.AllUserSites().Count(us => us.UserId == member.UserId));

            var sites = UserSite.ListByUserId(member.UserId).Cast<object>().ToList();
            // ListByUserId rows are anonymous, with SiteName and SiteId, and are expected in the
            // order the sites were made.
            Assert.Equal(new object[] { name, name + "2" }, sites.Select(s => Field(s, "SiteName")).ToArray());
            Assert.Equal(new object[] { member.SiteId, secondSiteId }, sites.Select(s => Field(s, "SiteId")).ToArray());
            // The list has one row per membership when the password matches, and is empty
            // otherwise.
            Assert.Equal(2, UserSite.ListByUserNamePassword(name, "pa55").Cast<object>().Count());
            Assert.Empty(UserSite.ListByUserNamePassword(name, "wrong").Cast<object>());
        }

        [Fact]
        public void J41_GroupAndRoleRowsAreReadAndDeleted()
        {
            string name = Unique("rows");
            int editor = NewRole(name + "e", PermissionLevel.HTMLPageEdit), viewer = NewRole(name + "v", PermissionLevel.ViewContacts);
            int groupA = NewGroup(name + "a"), groupB = NewGroup(name + "b");
            UserSite member = NewMember(name, editor, viewer);
            // The role CheckBoxList has no items, so nothing is unticked and the two roles set in
            // NewMember stay.
            UserSite.SaveChanges(member.Id, Boxes(new[] { groupA, groupB }, groupA, groupB), Boxes(None), member.SiteId, member.UserId);

            Begin();
            UserGroup first = UserGroup.GetByUserIdGroupId(member.Id, groupA);
            Assert.Equal(member.Id, first.UserSiteId);
            Assert.Null(UserGroup.GetByUserIdGroupId(member.Id, -1));
            Assert.Equal(groupA, UserGroup.GetUserGroupById(first.Id).GroupId);
            Assert.Equal(2, UserGroup.AllUserGroup().Count(g => g.UserSiteId == member.Id));
            UserRole role = UserRole.List(member.Id).Single(r => r.RoleId == editor);
            Assert.Equal(editor, UserRole.GetUserRoleById(role.Id).RoleId);

            UserGroup.DelUserGroupById(first.Id);
            UserRole.DelUserRoleById(role.Id);
            // Deleting id -1 of either kind removes nothing and does not throw.
            UserGroup.DelUserGroupById(-1);
            UserRole.DelUserRoleById(-1);
            Begin();
            Assert.Null(UserGroup.GetUserGroupById(first.Id));
            Assert.Null(UserRole.GetUserRoleById(role.Id));
            Assert.Equal(new[] { groupB }, UserGroup.List(member.Id).Select(g => g.GroupId).ToArray());
            Assert.Equal(new[] { viewer }, UserRole.List(member.Id).Select(r => r.RoleId).ToArray());

            // Bulk deletes by membership empty both lists.
            UserGroup.DelUserGroupByUserSite(member.Id);
            UserRole.DelUserRoleByUserSite(member.Id);
            Begin();
            Assert.Empty(UserGroup.List(member.Id));
            Assert.Empty(UserRole.List(member.Id));
        }

        [Fact]
        public void J42_RolesAreSavedChangedAndPaged()
        {
            string name = Unique("role");
            // Set one second back, so the InsertTimeStamp comparison holds.
            DateTime before = DateTime.Now.AddSeconds(-1);
            Role.SaveChanges(0, name + "a", PermissionLevel.HTMLPagesList);
            Role.SaveChanges(0, name + "b", PermissionLevel.ViewAgents);

            Begin();
            Role first = Role.List().Single(r => r.Name == name + "a");
            Assert.Equal(PermissionLevel.HTMLPagesList, first.PermissionLevel);
            Assert.True(first.InsertTimeStamp > before);
            DateTime inserted = first.InsertTimeStamp;
            // Changing the name and level keeps the role's InsertTimeStamp.
            Role.SaveChanges(first.Id, name + "c", PermissionLevel.EditAgents);
            Begin();
            Role changed = Role.GetRoleById(first.Id);
            Assert.Equal(name + "c", changed.Name);
            Assert.Equal(PermissionLevel.EditAgents, changed.PermissionLevel);
            Assert.Equal(inserted, changed.InsertTimeStamp);
            Assert.Null(Role.GetRoleById(-1));

            var order = new List<OrderByStruct> { new OrderByStruct("Name", OrderDirection.Descending) };
            // After the rename, name + "c" and name + "b" match. Descending order puts c on page
            // 0, so page 1 of size 1 holds b.
            CustomDataSource page = Role.GetRoles("(Name@Like@" + name + ")", order, 1, 1);
            Assert.Equal(2, page.TotalCount);
            Assert.Equal(new[] { name + "b" }, page.DataSource.Cast<Role>().Select(r => r.Name).ToArray());
        }

        [Fact]
        public void J43_SettingsOfAMembershipAreSavedChangedAndDeleted()
        {
            string name = Unique("pref");
            UserSite member = NewMember(name), other = NewMember(name + "o");
            UserSetting.SaveChange(0, "Theme", "dark", member.Id);
            UserSetting.SaveChange(0, "Lang", "ro", member.Id);

            Begin();
            // The order of the settings list is not fixed, so the "key=value" pairs are sorted
            // before the comparison.
            Assert.Equal(new[] { "Lang=ro", "Theme=dark" }, UserSetting.List(member.Id).Select(s => s.SettingsKey + "=" + s.SettingsValue).OrderBy(s => s).ToArray());
            // The CustomDataSource reports a TotalCount that agrees with its rows.
            CustomDataSource source = UserSetting.GetUserSettingByUserSite(member.Id);
            Assert.Equal(2, source.TotalCount);
            Assert.Equal(2, source.DataSource.Cast<UserSetting>().Count());
            int theme = UserSetting.List(member.Id).Single(s => s.SettingsKey == "Theme").Id;

            // Changing a setting keeps its owner, whatever membership is passed.
            UserSetting.SaveChange(theme, "Theme", "light", other.Id);
            Begin();
            UserSetting changed = UserSetting.GetUserSettingById(theme);
            Assert.Equal("light", changed.SettingsValue);
            // The update passed the other membership, but the setting still belongs to the first.
            Assert.Equal(member.Id, changed.UserSiteId);

            UserSetting.DelUserSettingById(theme);
            // Deleting id -1 does not throw.
            UserSetting.DelUserSettingById(-1);
            Begin();
            Assert.Null(UserSetting.GetUserSettingById(theme));
            Assert.Single(UserSetting.List(member.Id));
            // Removes every remaining setting of the membership.
            UserSetting.DelUserSettingByUserSite(member.Id);
            Begin();
            Assert.Empty(UserSetting.List(member.Id));
        }
    }
}
