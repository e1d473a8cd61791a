/*
 * Data objects describing groups. GroupInfoObject combines a group's identity and type with one
 * member's id, role and status, plus an ordering index, picture, creation time, project and
 * version. GroupTypeObject holds a type's name and its search and invite settings. FileData
 * describes a stored file by id, name, extension and URL, and is reused for chat attachments as
 * well as group pictures.
 */
using System;
using System.Runtime.Serialization;

namespace SmartMonkey.Common
{
    public class GroupInfoObject
    {
        [DataMember]
        public string Id { get; set; }
        [DataMember]
        public string GroupId { get; set; }
        [DataMember]
        public string GroupName { get; set; }
        [DataMember]
        public string GroupDescription { get; set; }
        [DataMember]
        public GroupTypeObject GroupType { get; set; }
        /// <summary>
        /// DisbandedGroupInfoObject copies this value into its AdminId.
        /// </summary>
        [DataMember]
        public string MemberId { get; set; }
        [DataMember]
        public GroupRoleType MemberRole { get; set; }
        [DataMember]
        public GroupMemberStatus MemberStatus { get; set; }
        [DataMember]
        public int GroupIndex { get; set; }
        [DataMember]
        public FileData ProfilePicture { get; set; }
        [DataMember]
        public DateTime CreatedOn { get; set; }
        [DataMember]
        public Guid ProjectId { get; set; }

        [DataMember]
        public int Version { get; set; }
    }

    public class GroupTypeObject
    {
        public string Id { get; set; }
        public string GroupTypeName { get; set; }
        public string GroupTypeDescription { get; set; }
        public GroupSearchType SearchType { get; set; }
        public GroupInviteType InviteType { get; set; }
    }

    public class FileData
    {
        [DataMember]
        public string FileId { get; set; }
        [DataMember]
        public string FileName { get; set; }
        [DataMember]
        public string FileExt { get; set; }
        [DataMember]
        public string FileUrl { get; set; }
    }
}
