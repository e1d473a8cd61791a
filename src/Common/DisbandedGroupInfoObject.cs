/*
 * Snapshot of a group taken when it is disbanded, built from the admin's group record. The
 * constructor copies the group fields, stores the record's MemberId as AdminId, gives the snapshot
 * a fresh GUID as its own Id and stamps DisbandedOn with the current UTC time.
 */
using System;
using System.Runtime.Serialization;

namespace SmartMonkey.Common
{
    public class DisbandedGroupInfoObject
    {
        /// <summary>
        /// A null argument throws NullReferenceException, and ProfilePicture is shared by reference
        /// with the source record rather than copied.
        /// </summary>
        public DisbandedGroupInfoObject(GroupInfoObject adminGroupInfo)
        {
            Id = Guid.NewGuid().ToString();
            GroupId = adminGroupInfo.GroupId;
            GroupName = adminGroupInfo.GroupName;
            GroupDescription = adminGroupInfo.GroupDescription;
            GroupType = adminGroupInfo.GroupType;
            AdminId = adminGroupInfo.MemberId;
            ProfilePicture = adminGroupInfo.ProfilePicture;
            DisbandedOn =  DateTime.UtcNow;
        }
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
        [DataMember]
        public string AdminId { get; set; }
        [DataMember]
        public FileData ProfilePicture { get; set; }
        [DataMember]
        public DateTime DisbandedOn { get; set; }
    }
}
