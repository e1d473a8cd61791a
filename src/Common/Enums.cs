/*
 * Named value sets for activity state, follow-up actions, group roles, membership, search
 * visibility, invite rights and chat kinds; the first member of each is 0 and so is a field's
 * default.
 */
namespace SmartMonkey.Common
{
    public enum ActivityComplementState
    {
        Open,
        Closed
    }

    public enum CollaborationFollowupActionType
    {
        None,
        Review,
        Approve
    }

    public enum GroupRoleType
    {
        Member,
        Admin
    }

    public enum GroupMemberStatus
    {
        Invited,
        Joined
    }

    public enum GroupSearchType
    {
        Public,
        Private
    }

    public enum GroupInviteType
    {
        AdminOnly,
        AnyMember
    }

    public enum ChatType
    {
        Individual,
        Group,
        Project
    }
}
