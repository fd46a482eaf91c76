// Stand-in for the Dravinor backend: a user account.
namespace Dravinor.StandIn.Server
{
    public sealed class Account : Entity
    {
        public string Email, Password, DisplayName, FirstName, LastName, Institution, ProfessionalTitle;
        public string ThumbnailFileId, LastLoginAt, ConfirmCode, ResetCode, PersonalWorkspaceId;
        public bool Confirmed;
    }
}
