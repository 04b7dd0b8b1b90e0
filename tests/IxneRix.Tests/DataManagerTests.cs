using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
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

        private static DataManager PairedManager()
        {
            DataManager manager = new DataManager();
            manager.PhoneInfo = new tagPhoneInfo { deviceID = "dev1" };
            return manager;
        }

        // On Linux the program's "\\" separators are plain characters, so the file sits directly in m_folder.
        private string ConfigFile(string name)
        {
            return Directory.GetFiles(m_folder).Single(file => file.EndsWith(name));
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

        [Fact]
        public void AKnownIdChangesNothingUntilItsContentChangesThenReplacesItInPlace()
        {
            DataManager manager = new DataManager();
            List<string> added = new List<string>();
            List<string> updated = new List<string>();
            manager.AddMessageHandler = (ref tagMessageData message, bool bQuiet) => added.Add(message.messageContent);
            manager.UpdateMessageHandler = (ref tagMessageData message) => updated.Add(message.messageContent);

            tagMessageData first = Message("1", "a");
            tagMessageData other = Message("2", "x");
            tagMessageData same = Message("1", "a");
            tagMessageData changed = Message("1", "b");
            tagMessageData quiet = Message("1", "c");
            Assert.True(manager.AddMessage(ref first, false));
            Assert.True(manager.AddMessage(ref other, false));
            Assert.True(manager.IsSame_ID_Content(ref same));
            Assert.False(manager.AddMessage(ref same, false));
            Assert.False(manager.IsSame_ID_Content(ref changed));
            Assert.False(manager.AddMessage(ref changed, false));
            Assert.False(manager.AddMessage(ref quiet, true));

            Assert.Equal(new[] { "a", "x" }, added);
            Assert.Equal(new[] { "b" }, updated);
            Assert.Equal(2, manager.MessageCount());
            Assert.Equal("c", manager.GetMessage(0).Value.messageContent);
        }

        [Fact]
        public void SmsNotificationsAreKeptApartAndReplacedById()
        {
            DataManager manager = new DataManager();
            tagMessageData notification = Message("1", "a", MessageType.SMSNotification);
            tagMessageData newer = Message("1", "b", MessageType.SMSNotification);
            tagMessageData another = Message("2", "c", MessageType.SMSNotification);

            Assert.False(manager.AddMessage(ref notification, false));
            Assert.False(manager.AddMessage(ref newer, false));
            Assert.False(manager.AddMessage(ref another, false));

            Assert.Equal(0, manager.MessageCount());
            Assert.Equal(2, manager.SMSNtfCount());
            Assert.Equal("b", manager.GetSMSNtfMessage(0).Value.messageContent);

            // The SMS itself then clears the notification that announced it.
            tagMessageData sms = Message("3", "b", MessageType.SMS);
            Assert.True(manager.SMSHandle(ref sms));
            Assert.Equal("c", manager.GetSMSNtfMessage(0).Value.messageContent);
            Assert.Equal(1, manager.SMSNtfCount());
        }

        [Fact]
        public void BlockedAppsAndSmsSendersStayBlockedAfterARestartUntilEachIsUnblocked()
        {
            DataManager manager = PairedManager();
            tagMessageData app = Message("1", "a");
            tagMessageData sender = Message("2", "b", MessageType.SMS);
            Assert.True(manager.AddFilterApp(app));
            Assert.True(manager.AddFilterApp(sender));
            tagMessageData otherSender = Message("6", "f", MessageType.SMS);
            Assert.True(manager.AddFilterApp(otherSender));

            tagMessageData fromApp = Message("3", "c");
            fromApp.packageName = app.packageName;
            tagMessageData fromSender = Message("4", "d", MessageType.SMS);
            fromSender.phonenumber = sender.phonenumber;
            tagMessageData fromOtherApp = Message("5", "e");
            Assert.False(manager.AddMessage(ref fromApp, false));
            Assert.False(manager.AddMessage(ref fromSender, false));
            Assert.True(manager.AddMessage(ref fromOtherApp, false));

            DataManager restarted = PairedManager();
            Assert.False(restarted.AddMessage(ref fromApp, false));
            Assert.False(restarted.AddMessage(ref fromSender, false));

            // The filter window unblocks the entries it read back.
            Assert.True(restarted.DeleteFilterApp(app));
            Assert.True(restarted.DeleteFilterApp(restarted.GetFilterAppList().Last()));
            tagMessageData fromOtherSender = Message("7", "g", MessageType.SMS);
            fromOtherSender.phonenumber = otherSender.phonenumber;
            Assert.True(restarted.AddMessage(ref fromApp, false));
            Assert.True(restarted.AddMessage(ref fromOtherSender, false));
            Assert.False(restarted.AddMessage(ref fromSender, false));
        }

        [Fact]
        public void AFavouriteIsSavedEncryptedReadBackByANewManagerAndCanBeDeleted()
        {
            DataManager manager = PairedManager();
            tagMessageData favourite = Message("1", "meet at nine");
            Assert.True(manager.AddFavoriteNtf(favourite));
            Assert.DoesNotContain("meet at nine", File.ReadAllText(ConfigFile("FavoriteNotification.json")));

            DataManager restarted = PairedManager();
            Assert.Equal("meet at nine", restarted.GetFavoriteNtfList().Single().messageContent);
            Assert.True(restarted.IsNtfFavorited(favourite));
            Assert.False(restarted.IsNtfFavorited(Message("1", "meet at ten")));
            Assert.False(restarted.IsNtfFavorited(Message("2", "meet at nine")));

            Assert.True(restarted.DeleteFavoriteNtf(favourite));
            Assert.False(restarted.IsNtfFavorited(favourite));
            Assert.Empty(PairedManager().GetFavoriteNtfList());

            // A later save keeps the date each favourite was added on.
            Assert.True(restarted.AddFavoriteNtf(favourite));
            string file = ConfigFile("FavoriteNotification.json");
            File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), "\"time\": \"[^\"]*\"", "\"time\": \"2020-01-05\""));
            Assert.True(PairedManager().AddFavoriteNtf(Message("2", "lunch")));
            Assert.Equal("2020-01-05", PairedManager().GetFavoriteNtfList()[0].favoriteTime);
        }

        [Theory]
        [InlineData(1700032400000)]
        [InlineData(1740700800000)] // 2025-02-28 08:00, where a leap day was misplaced
        public void ThePhoneTimeInMillisecondsShowsAsHoursAndMinutes(long milliseconds)
        {
            // The phone sends milliseconds since 1970-01-01 and the bar shows that time plus 8 hours.
            string expected = new DateTime(1970, 1, 1).AddMilliseconds(milliseconds).AddHours(8).ToString("HH:mm");

            DataManager manager = new DataManager();
            manager.PhoneInfo = new tagPhoneInfo { time = milliseconds.ToString() };

            Assert.Equal(expected, manager.PhoneInfo.time);
        }
    }
}
