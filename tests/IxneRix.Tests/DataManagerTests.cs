using System.Collections.Generic;
using Xunit;

namespace IxneRix.Tests
{
    public class DataManagerTests : TestFolder
    {
        private static tagMessageData Message(string id, string content, MessageType type = MessageType.Notification)
        {
            tagMessageData message = new tagMessageData();
            message.messageID = id;
            message.messageContent = content;
            message.messageType = type;
            message.packageName = "app." + id;
            message.phonenumber = "+100" + id;
            return message;
        }

        [Fact]
        public void ReceivesAListThenAFirstSyncDropsWhatThePhoneNoLongerHas()
        {
            DataManager manager = new DataManager();
            List<tagMessageData> first = new List<tagMessageData> { Message("1", "a"), Message("2", "b"), Message("3", "c", MessageType.SMS) };
            Assert.True(manager.AddMessage(ref first, false));

            List<tagMessageData> sync = new List<tagMessageData> { Message("2", "b"), Message("4", "d") };
            Assert.True(manager.AddMessage(ref sync, true));

            Assert.Equal(3, manager.MessageCount());
            Assert.Equal("2", manager.GetMessage(0).Value.messageID);
            Assert.Equal("3", manager.GetMessage(1).Value.messageID);
            Assert.Equal("4", manager.GetMessage(2).Value.messageID);
        }
    }
}
