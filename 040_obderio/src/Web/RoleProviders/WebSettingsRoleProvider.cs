/*
 * An ASP.NET role provider with a single role, Administrators, whose members are the user names in
 * ConfigurationProvider.Settings.AdminsList. Only GetRolesForUser, GetUsersInRole and IsUserInRole
 * return answers. Every method that would change roles, plus ApplicationName, GetAllRoles,
 * FindUsersInRole and RoleExists, throws NotSupportedException. The three lookups write trace
 * messages through HttpContext.Current, so they expect a current HTTP context.
 */
using System.Linq;
using System.Web.Security;
using System.Web;
using obderio.Web.Configuration;

namespace obderio.Web.RoleProviders
{
    public class WebSettingsRoleProvider : RoleProvider
    {
        public const string AdminRoleName = "Administrators";

        public override void AddUsersToRoles(string[] usernames, string[] roleNames)
        {
            throw new System.NotSupportedException();
        }

        public override string ApplicationName
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public override void CreateRole(string roleName)
        {
            throw new System.NotSupportedException();
        }

        public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
        {
            throw new System.NotSupportedException();
        }

        public override string[] FindUsersInRole(string roleName, string usernameToMatch)
        {
            throw new System.NotSupportedException();
        }

        public override string[] GetAllRoles()
        {
            throw new System.NotSupportedException();
        }

        /// <summary>
        /// Returns {"Administrators"} when the name is in the admin list, and an empty array
        /// otherwise. List.Contains uses case-sensitive ordinal equality, so "Admin" does not match
        /// "admin".
        /// </summary>
        public override string[] GetRolesForUser(string username)
        {
            HttpContext.Current.Trace.Write($"WebSettingsRoleProvider.GetRolsForUser({username}) Entered");
            var adminNames = new System.Collections.Generic.List<string>(ConfigurationProvider.Settings.AdminsList);

            if (adminNames.Contains(username))
            {
                HttpContext.Current.Trace.Write($"WebSettingsRoleProvider.GetRolsForUser({username}) returning {AdminRoleName}");
                return new[] { AdminRoleName };
            }

            return new string[0];
        }

        /// <summary>
        /// Any role name other than exactly "Administrators", compared case-sensitively, yields an
        /// empty array; otherwise the AdminsList value is returned.
        /// </summary>
        public override string[] GetUsersInRole(string roleName)
        {
            HttpContext.Current.Trace.Write($"WebSettingsRoleProvider.GetUsersInRole({roleName}) Entered");
            if (roleName != AdminRoleName)
            {
                return new string[0];
            }

            HttpSettings config = ConfigurationProvider.Settings;
            HttpContext.Current.Trace.Write($"WebSettingsRoleProvider.GetUsersInRole({roleName}) returning {string.Join(";", config.AdminsList)}");
            return config.AdminsList;
        }

        /// <summary>
        /// Gives true only for the Administrators role and a user name found in the admin list. The
        /// list is read from settings on every call rather than held by this provider.
        /// </summary>
        public override bool IsUserInRole(string username, string roleName)
        {
            HttpContext.Current.Trace.Write($"WebSettingsRoleProvider.IsUserInRole({username}, {roleName}) Entered");
            if (roleName != AdminRoleName)
            {
                return false;
            }

            var adminNames = new System.Collections.Generic.List<string>(ConfigurationProvider.Settings.AdminsList);

            HttpContext.Current.Trace.Write($"WebSettingsRoleProvider.IsUserInRole({username}, {roleName}) returning {(adminNames.Contains(username) ? "true" : "false")}");
            return adminNames.Contains(username);
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
        {
            throw new System.NotSupportedException();
        }

        public override bool RoleExists(string roleName)
        {
            throw new System.NotSupportedException();
        }
    }
}
