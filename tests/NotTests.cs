using System;
using System.Collections.Generic;
using SmartMonkey.Messaging.Not;
using Xunit;

// NotDispatcher and NotReceiver share static channels, so these tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SmartMonkey.Tests
{
    public class NotTests
    {
        [Fact]
        public void InitWithoutKeysOrALoadableProviderFails()
        {
            Dictionary<string, string> props = new Dictionary<string, string> { { "Notifications_Server_Base_Uri", "http://localhost" } };
            Assert.Equal("No OAuth Provider found", Assert.Throws<ApplicationException>(() => new NotDispatcher().Init(props)).Message);

            props["OAuth_Provider"] = "SmartMonkey.Tests.NoSuchProvider";
            Assert.Equal("No OAuth Provider found", Assert.Throws<ApplicationException>(() => new NotReceiver().Init(props)).Message);
        }

        [Fact]
        public void EmptyReceiversAreRefusedWithoutACall()
        {
            Assert.False(new NotDispatcher().Dispatch("", "{}"));
            Assert.False(new NotDispatcher().Dispatch(new string[0], "{}"));
            Assert.False(new NotReceiver().Subscribe("", message => { }));
            Assert.False(new NotReceiver().Unsubscribe(""));
        }
    }
}
