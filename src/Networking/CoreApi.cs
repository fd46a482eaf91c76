
/*
 * Defines the core service's endpoints as shared CoreApi instances, each pairing an HTTP verb with
 * a relative path template and a flag saying whether a login is needed. Callers pick an endpoint
 * such as CoreApi.Project.Update and read its Url, RequestType and AuthenticationRequired through
 * WebApi. The path is joined to the base address unchanged, so callers must fill the {braced}
 * placeholders themselves. The base address is read from an environment variable each time Url is
 * read, with a fixed default when the variable is unset. PublicPortal separately builds viewer
 * links by appending a trimmed share token to one of two fixed prefixes.
 */
namespace Dravinor.Networking
{
    /// <summary>
    /// The constructor is private, so the only instances are the static readonly fields in the
    /// nested classes below, which can reach it because they are nested. Each field is built once
    /// when its nested class is initialised and is then shared by every caller.
    /// </summary>
    public class CoreApi : WebApi
    {
        // Constants
        protected override string BaseUrl => System.Environment.GetEnvironmentVariable("OBVANEX_CORE_API_URL") ?? "https://api.service.example/api/v5";

        // Constructor
        // The 3rd argument is used to indicate whether the user has logged in or not.
        //   Each controller is always able to be accessed, "true" means before accessing the endpoint you need to login first.
        private CoreApi(WebRequestType requestType, string resourcePath, bool authenticationRequired = true) : base(requestType, resourcePath, authenticationRequired)
        {
        }

        /// <summary>
        /// Only the four password and account-entry endpoints here pass false. The rest fall back
        /// to the default of true.
        /// </summary>
        public static class User
        {
            public static readonly CoreApi LogIn = new CoreApi(WebRequestType.Post, "users/login", false);
            public static readonly CoreApi SignUp = new CoreApi(WebRequestType.Post, "users/sign-up", false);
            public static readonly CoreApi ResetPassword = new CoreApi(WebRequestType.Post, "users/reset-password", false);
            public static readonly CoreApi ConfirmPassword = new CoreApi(WebRequestType.Post, "users/confirm-password", false);
            /// <summary>
            /// GetDetails and Update share the path "users" and differ only in the verb, Get versus
            /// Patch.
            /// </summary>
            public static readonly CoreApi GetDetails = new CoreApi(WebRequestType.Get, "users");
            public static readonly CoreApi CreateThumbnail = new CoreApi(WebRequestType.Post, "users/thumbnail");
            public static readonly CoreApi Update = new CoreApi(WebRequestType.Patch, "users");
        }

        /// <summary>
        /// These paths start with "workspaces", while the Collection, Project, ProjectSetting,
        /// Asset and AssetSetting groups start with "workspace".
        /// </summary>
        public static class Workspace
        {
            public static readonly CoreApi GetWorkspaces = new CoreApi(WebRequestType.Get, "workspaces");
            public static readonly CoreApi Create = new CoreApi(WebRequestType.Post, "workspaces");
            /// <summary>
            /// "{workspace_id}" stays in Url as literal text; nothing in these classes replaces it.
            /// </summary>
            public static readonly CoreApi GetDetails = new CoreApi(WebRequestType.Get, "workspaces/{workspace_id}");
            public static readonly CoreApi Update = new CoreApi(WebRequestType.Patch, "workspaces/{workspace_id}");
            public static readonly CoreApi Delete = new CoreApi(WebRequestType.Delete, "workspaces/{workspace_id}");
            public static readonly CoreApi AddMember = new CoreApi(WebRequestType.Post, "workspaces/{workspace_id}/members");
            /// <summary>
            /// Needs two placeholders filled: the workspace and the member's user id.
            /// </summary>
            public static readonly CoreApi UpdateRole = new CoreApi(WebRequestType.Patch, "workspaces/{workspace_id}/members/{user_id}");
            public static readonly CoreApi RemoveMember = new CoreApi(WebRequestType.Delete, "workspaces/{workspace_id}/members/{user_id}");
            public static readonly CoreApi CreateThumbnail = new CoreApi(WebRequestType.Post, "workspaces/{workspace_id}/thumbnail");
        }

        public static class Collection
        {
            /// <summary>
            /// Collections live under the projects path as "projects/list", so a list id and a
            /// project id occupy the same path position after "projects".
            /// </summary>
            public static readonly CoreApi CreateCollection = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/list");
            public static readonly CoreApi DeleteCollection = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/projects/list/{list_id}");
            public static readonly CoreApi UpdateCollection = new CoreApi(WebRequestType.Patch, "workspace/{workspace_id}/projects/list/{list_id}");
        }

        public static class Project
        {
            public static readonly CoreApi Create = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects");
            public static readonly CoreApi Update = new CoreApi(WebRequestType.Patch, "workspace/{workspace_id}/projects/{project_id}");
            public static readonly CoreApi Delete = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/projects/{project_id}");
            /// <summary>
            /// Uses two workspace placeholders: the owning workspace and the target workspace it is
            /// shared into.
            /// </summary>
            public static readonly CoreApi Share = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/share/{target_workspace_id}");
            public static readonly CoreApi GetSharedToken = new CoreApi(WebRequestType.Get, "workspace/{workspace_id}/projects/{project_id}/shared-token");
            public static readonly CoreApi CreateThumbnail = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/thumbnail");
            /// <summary>
            /// AddAsset and RemoveAsset share one path and differ only in the verb, Post versus
            /// Delete.
            /// </summary>
            public static readonly CoreApi AddAsset = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/asset/{asset_id}");
            public static readonly CoreApi RemoveAsset = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/projects/{project_id}/asset/{asset_id}");
            public static readonly CoreApi IncrementViewCount = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/view");
        }

        public static class ProjectSetting
        {
            public static readonly CoreApi Create = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/settings");
            public static readonly CoreApi Update = new CoreApi(WebRequestType.Patch, "workspace/{workspace_id}/projects/{project_id}/settings/{setting_id}");
            public static readonly CoreApi Delete = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/projects/{project_id}/settings/{setting_id}");
            public static readonly CoreApi CreateThumbnail = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/settings/{setting_id}/thumbnail");
            /// <summary>
            /// The deepest template in this group, with four placeholders: workspace, project,
            /// setting and asset setting.
            /// </summary>
            public static readonly CoreApi AddAssetSetting = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/projects/{project_id}/settings/{setting_id}/asset-setting/{asset_setting_id}");
            public static readonly CoreApi RemoveAssetSetting = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/projects/{project_id}/settings/{setting_id}/asset-setting/{asset_setting_id}");
        }

        public static class Asset
        {
            public static readonly CoreApi Create = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/assets");
            public static readonly CoreApi Read = new CoreApi(WebRequestType.Get, "workspace/{workspace_id}/assets/{asset_id}");
            public static readonly CoreApi Update = new CoreApi(WebRequestType.Patch, "workspace/{workspace_id}/assets/{asset_id}");
            public static readonly CoreApi Delete = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/assets/{asset_id}");
            public static readonly CoreApi CreateThumbnail = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/assets/{asset_id}/thumbnail");
        }

        /// <summary>
        /// The only group where every entry passes false, so neither endpoint requires a login.
        /// </summary>
        public static class Public
        {
            public static readonly CoreApi GetSharedProject = new CoreApi(WebRequestType.Get, "public/projects", false);
            public static readonly CoreApi ViewProject = new CoreApi(WebRequestType.Post, "public/projects/view", false);
        }

        public static class AssetSetting
        {
            /// <summary>
            /// The path nests the asset before the project, the reverse of the ProjectSetting paths
            /// above.
            /// </summary>
            public static readonly CoreApi Create = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/assets/{asset_id}/projects/{project_id}/asset-settings");
            public static readonly CoreApi Update = new CoreApi(WebRequestType.Patch, "workspace/{workspace_id}/assets/{asset_id}/projects/{project_id}/asset-settings/{asset_setting_id}");
            public static readonly CoreApi Delete = new CoreApi(WebRequestType.Delete, "workspace/{workspace_id}/assets/{asset_id}/projects/{project_id}/asset-settings/{asset_setting_id}");
            public static readonly CoreApi CreateThumbnail = new CoreApi(WebRequestType.Post, "workspace/{workspace_id}/assets/{asset_id}/projects/{project_id}/asset-settings/{asset_setting_id}/thumbnail");
        }

        public static class File
        {
            public static readonly CoreApi GetInfo = new CoreApi(WebRequestType.Get, "files/{file_id}");
            /// <summary>
            /// GetInfo and CompleteUpload share the path "files/{file_id}" and differ only in the
            /// verb, Get versus Patch.
            /// </summary>
            public static readonly CoreApi CompleteUpload = new CoreApi(WebRequestType.Patch, "files/{file_id}");
        }
    }

    /// <summary>
    /// Builds plain link strings rather than WebApi endpoints, so it has no verb, login flag or
    /// environment override. Both prefixes end in "?t=", so the token becomes the value of that
    /// query parameter.
    /// </summary>
    public static class PublicPortal
    {
        private const string BASE_URL = "https://portal.service.example?t=";
        private const string EMBEDDED_BASE_URL = "https://embed.service.example?t="; 

        public static string GetUrl(string token)
        {
            // Trim removes double quotes, single quotes and spaces only from the ends. For
            // example, a token of "abc" wrapped in double quotes becomes abc. Characters inside
            // the token are kept and not escaped, and a null token throws.
            return BASE_URL + token.Trim('"', '\'', ' ');
        }

        public static string GetEmbeddedUrl(string token)
        {
            // Same trimming as GetUrl, only with the embedded prefix.
            return EMBEDDED_BASE_URL + token.Trim('"', '\'', ' ');
        }
    }
}
