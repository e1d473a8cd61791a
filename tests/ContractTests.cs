/*
 * Checks the shape of shared data contracts: that a disbanded-group snapshot copies an admin's
 * group membership under its own new id and time, and that ActivityComplement JSON writes State by
 * name and leaves FollowUp out in both directions.
 */
using System;
using Newtonsoft.Json;
using SmartMonkey.Common;
using Xunit;

namespace SmartMonkey.Tests
{
    public class ContractTests
    {
        [Fact]
        public void DisbandedGroupSnapshotCopiesTheAdminsGroupUnderANewId()
        {
            GroupInfoObject admin = new GroupInfoObject
            {
                Id = "row-1",
                GroupId = "group-1",
                GroupName = "Site team",
                GroupDescription = "Everyone on site",
                GroupType = new GroupTypeObject { Id = "type-1", SearchType = GroupSearchType.Private },
                MemberId = "user-7",
                MemberRole = GroupRoleType.Admin,
                ProfilePicture = new FileData { FileId = "file-1" }
            };

            DisbandedGroupInfoObject snapshot = new DisbandedGroupInfoObject(admin);

            Assert.Equal("group-1", snapshot.GroupId);
            Assert.Equal("Site team", snapshot.GroupName);
            Assert.Equal("Everyone on site", snapshot.GroupDescription);
            // Assert.Same requires the snapshot to share the admin's GroupType and ProfilePicture
            // objects rather than copies.
            Assert.Same(admin.GroupType, snapshot.GroupType);
            Assert.Equal("user-7", snapshot.AdminId);
            Assert.Same(admin.ProfilePicture, snapshot.ProfilePicture);
            // Each construction must give a fresh Id, never the Id of the source row.
            Assert.NotEqual(snapshot.Id, new DisbandedGroupInfoObject(admin).Id);
            Assert.NotEqual("row-1", snapshot.Id);
            // DisbandedOn must be the current UTC time, allowing up to a minute of slack.
            Assert.InRange(snapshot.DisbandedOn, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow);
        }

        [Fact]
        public void ActivityComplementJsonHasStateByNameAndNeverFollowUp()
        {
            ActivityComplement complement = new ActivityComplement { State = ActivityComplementState.Closed, FollowUp = CollaborationFollowupActionType.Approve };

            // Only State appears, as its name: FollowUp is left out even when set, and the unset
            // Comments is left out too.
            Assert.Equal(@"{""State"":""Closed""}", JsonConvert.SerializeObject(complement));

            ActivityComplement read = JsonConvert.DeserializeObject<ActivityComplement>(@"{""State"":""Closed"",""FollowUp"":""Approve"",""Comments"":""done""}");
            Assert.Equal(ActivityComplementState.Closed, read.State);
            // A FollowUp in the input is ignored and stays None, while Comments is still read.
            Assert.Equal(CollaborationFollowupActionType.None, read.FollowUp);
            Assert.Equal("done", read.Comments);
        }
    }
}
