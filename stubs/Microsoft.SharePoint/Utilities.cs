// Stand-in of SharePoint's object model (Microsoft.SharePoint.Utilities, .WebControls, .Security),
// not SharePoint itself.
namespace Microsoft.SharePoint.Utilities
{
    using System.IO;
    using System.Web;
    using Microsoft.SharePoint.Administration;

    /// <summary>
    /// Helpers of the server.
    /// </summary>
    public static class SPUtility
    {
        /// <summary>
        /// Gets a path under the hive (the farm's setting SP_HIVE_ROOT).
        /// </summary>
        /// <param name="InstallPath">The path under the hive, such as template\features.</param>
        /// <returns>The full path.</returns>
        public static string GetGenericSetupPath(string InstallPath)
        {
            return Path.Combine(SPFarm.Local.HiveRoot, InstallPath);
        }
    }

    /// <summary>
    /// Encoding helpers.
    /// </summary>
    public static class SPHttpUtility
    {
        /// <summary>
        /// Encodes text for use inside a script string literal.
        /// </summary>
        /// <param name="scriptText">The text.</param>
        /// <returns>The encoded text.</returns>
        public static string EcmaScriptStringLiteralEncode(string scriptText)
        {
            return HttpUtility.JavaScriptStringEncode(scriptText);
        }
    }
}

namespace Microsoft.SharePoint.WebControls
{
    using System.Web;

    /// <summary>
    /// The modes of a SharePoint page.
    /// </summary>
    public enum SPControlMode
    {
        /// <summary>Viewing.</summary>
        Display
    }

    /// <summary>
    /// Base of SharePoint's controls.
    /// </summary>
    public static class SPControl
    {
        /// <summary>
        /// Gets the web of the request.
        /// </summary>
        /// <param name="context">The request.</param>
        /// <returns>The web.</returns>
        public static SPWeb GetContextWeb(HttpContext context)
        {
            return SPContext.Current.Web;
        }
    }
}

namespace Microsoft.SharePoint.Security
{
    using System;
    using System.Security;
    using System.Security.Permissions;

    /// <summary>
    /// Declares the SharePoint rights code needs. Mono does not enforce code access security, so
    /// no permission is made.
    /// </summary>
    [Serializable]
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class SharePointPermissionAttribute : CodeAccessSecurityAttribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointPermissionAttribute"/> class.
        /// </summary>
        /// <param name="action">The security action.</param>
        public SharePointPermissionAttribute(SecurityAction action)
            : base(action)
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether the object model may be used.
        /// </summary>
        public bool ObjectModel { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether impersonation is allowed.
        /// </summary>
        public bool Impersonate { get; set; }

        /// <summary>
        /// Creates the permission; there is none to enforce.
        /// </summary>
        /// <returns>Null.</returns>
        public override IPermission CreatePermission()
        {
            return null;
        }
    }
}
