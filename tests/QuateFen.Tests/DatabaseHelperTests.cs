/*
 * Runs DatabaseHelper against WhatsAppBot.db next to the test binaries. It checks schema creation
 * on first use, keyword lookup of custom replies, and a campaign's pause and resume with its
 * queued messages. The tests open the file directly through System.Data.SQLite to see what
 * DatabaseHelper left there. The class is outside the "QuateFen.db" collection, and only the first
 * test deletes the file before building it.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using QuateFen.WhatsApp.Models;
using QuateFen.Windows;
using Xunit;

namespace QuateFen.Tests
{
    public class DatabaseHelperTests
    {
        /// <summary>
        /// Both tests use this file; the second does not delete it and looks up its campaign by
        /// name.
        /// </summary>
        private static readonly string BotDb = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WhatsAppBot.db");

        /// <summary>
        /// Lists table names from sqlite_master on a connection of its own, separate from
        /// DatabaseHelper's.
        /// </summary>
        private static List<string> Tables()
        {
            var names = new List<string>();
            using (var conn = new SQLiteConnection("Data Source=" + BotDb + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type='table'", conn))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) names.Add(reader.GetString(0));
            }
            return names;
        }

        [SqliteFact]
        public void FirstUse_BuildsTheBotSchema_AndAnAddedReplyIsFoundByItsKeyword()
        {
            // Removing the file makes the constructor build the schema from nothing.
            if (File.Exists(BotDb)) File.Delete(BotDb);
            var db = new DatabaseHelper();

            var tables = Tables();
            foreach (string t in new[] { "SystemTasks", "WhatsAppCampaigns", "WhatsAppCampaignQueue", "MessageQueue", "CustomReplies", "Messages", "ScanTracking", "Replies" })
                Assert.Contains(t, tables);

            // The returned id is the new row's key and is compared with the lookup result below.
            int id = db.AddCustomReply(new CustomReply { Keyword = "كنافة", ReplyType = "text", TextContent = "الكنافة متوفرة اليوم", IsActive = true, Priority = 1 });
            Assert.True(id > 0);

            // The message contains the keyword among other words, so the lookup must match inside
            // the text.
            CustomReply found = db.FindReplyByKeyword("عندكم كنافة النهاردة؟");
            Assert.NotNull(found);
            Assert.Equal(id, found.Id);
            Assert.Equal("الكنافة متوفرة اليوم", found.TextContent);
            // Input of only whitespace finds no reply.
            Assert.Null(db.FindReplyByKeyword("   "));
        }

        /// <summary>Pausing a running campaign and resuming it queues its unsent numbers again.</summary>
        [SqliteFact]
        public void APausedCampaign_ResumesWithItsUnsentNumbers()
        {
            var db = new DatabaseHelper();
            db.CreateCampaign(new WhatsAppCampaign { Name = "عرض الإيقاف", Message = "خصم اليوم", CreatedAt = DateTime.Now, Status = "Ready" },
                new List<string> { "201000000001", "201000000002" });
            int id = db.GetAllCampaigns().Find(c => c.Name == "عرض الإيقاف").Id;

            // Two toggles from Ready end at Paused, and a third ends at Running.
            db.ToggleCampaignStatus(id);
            db.ToggleCampaignStatus(id);
            Assert.Equal("Paused", db.GetCampaign(id).Status);
            db.ToggleCampaignStatus(id);

            Assert.Equal("Running", db.GetCampaign(id).Status);
            // After the resume, both numbers must be pending in MessageQueue for this campaign;
            // SQLite returns COUNT(*) as a long, hence 2L.
            using (var conn = new SQLiteConnection("Data Source=" + BotDb + ";Version=3;"))
            {
                conn.Open();
                using (var cmd = new SQLiteCommand("SELECT COUNT(*) FROM MessageQueue WHERE CampaignId = @id AND Status = 'pending'", conn))
                {
                    cmd.Parameters.AddWithValue("@id", id);
                    Assert.Equal(2L, (long)cmd.ExecuteScalar());
                }
            }
        }
    }
}
