using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using AiProviderStandIn;
using Newtonsoft.Json.Linq;
using QuateFen.Helper;
using QuateFen.Model;
using QuateFen.Windows;
using QuateFen.WhatsAppSender.Transport;
using WhatsAppGatewayStandIn;
using Xunit;

namespace QuateFen.Tests
{
    /// <summary>
    /// The WhatsApp orders pipeline, keyword replies, the send queue, the AI cost cap, sending
    /// through the VPS gateway stand-in and AI replies through the AI stand-in. The program keeps
    /// whatsapp_orders.db and its .cfg files beside itself, so every order here has a chat id of
    /// its own; the singletons (orchestrator, router, governor, the cached settings) are put back
    /// as they were.
    /// </summary>
    public class WhatsAppTests
    {
        private static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Seeded from the low 24 bits of the tick count, so ids differ between runs as well as
        /// within one.
        /// </summary>
        private static int _chats = Environment.TickCount & 0xFFFFFF;
        private static string NewChat() => "2010" + (10000000 + Interlocked.Increment(ref _chats) % 90000000) + "@c.us";

        /// <summary>CloudApiClient pointed at the gateway stand-in for the length of a test.</summary>
        private sealed class GatewayScope : IDisposable
        {
            private readonly string _url, _key;
            public Gateway Gateway { get; }

            public GatewayScope(string clientKey = "gw-key")
            {
                Gateway = new Gateway(FreePort(), "gw-key");
                // The singleton's current values are kept so Dispose can put them back before
                // disposing the gateway.
                _url = CloudApiClient.Instance.BaseUrl;
                _key = CloudApiClient.Instance.ApiKey;
                CloudApiClient.Instance.BaseUrl = Gateway.BaseUrl;
                CloudApiClient.Instance.ApiKey = clientKey;
            }

            public void Dispose()
            {
                CloudApiClient.Instance.BaseUrl = _url;
                CloudApiClient.Instance.ApiKey = _key;
                Gateway.Dispose();
            }
        }

        /// <summary>
        /// Reports the name "selenium", counts each call and always succeeds with provider id
        /// "fallback", so the router test can tell whether, and how often, the fallback was used.
        /// </summary>
        private sealed class CountingTransport : IWhatsAppTransport
        {
            public int Calls;
            public string Name => "selenium";
            public TransportCapabilities Capabilities { get; } = new TransportCapabilities();
            public Task<SendOutcome> SendAsync(SendRequest request, CancellationToken ct)
            {
                Interlocked.Increment(ref Calls);
                return Task.FromResult(SendOutcome.Ok("fallback"));
            }
            public Task<bool> IsHealthyAsync(CancellationToken ct) => Task.FromResult(true);
        }

        // ───── Orders ─────

        [Fact]
        public void Parser_ReadsATypedOrder_WithArabicDigits_AndRejectsChatter()
        {
            // One menu entry: item 7 at 85.
            var menu = new List<TheMenu> { new TheMenu { ID = 7, Name = "برجر دبل", Price = 85m } };
            var parser = new SimpleKeywordOrderParser(menu);

            // A greeting line, an ordering header, two item lines written with Arabic-Indic
            // digits, an address line and a phone number.
            WhatsAppOrder order = parser.TryParse(
                "السلام عليكم\nعاوز اطلب:\n٢ برجر دبل\nبطاطس x٣\nالعنوان: ١٤ شارع التحرير\n٠١٠١٢٣٤٥٦٧٨", "chat-1", "محمد");

            Assert.NotNull(order);
            Assert.Equal(WhatsAppOrderStatus.Pending, order.Status);
            // Arabic-Indic digits in the address become Western digits.
            Assert.Equal("14 شارع التحرير", order.Address);
            // The phone 01012345678 loses its leading 0 and gains the country code 20.
            Assert.Equal("201012345678", order.PhoneNumber);
            Assert.Equal(2, order.Items.Count);
            Assert.Equal(2m, order.Items[0].Quantity);
            Assert.Equal(7, order.Items[0].MenuId);
            // Quantity 2 times the menu price 85 gives 170.
            Assert.Equal(170m, order.Items[0].LineTotal);
            Assert.Equal("بطاطس", order.Items[1].DisplayName);
            Assert.Equal(3m, order.Items[1].Quantity);
            // No menu entry matches, so the item keeps its typed name and has no MenuId.
            Assert.Null(order.Items[1].MenuId);
            Assert.Equal(65, order.ParserConfidence);
            // A price with decimals or a phone number with separators is not an item.
            Assert.Single(parser.TryParse("عاوز اطلب:\n٢ برجر دبل\n45.50\n010-1234-5678", "chat-3", "محمد").Items);

            // Text with no quantity line yields null rather than an empty order.
            Assert.Null(parser.TryParse("صباح الخير، هل المطعم بيفتح يوم الجمعة؟", "chat-2", "زبون"));
            // This message shares its first word with the ordering header above, yet has no item
            // line, so it is rejected too.
            Assert.Null(parser.TryParse("عاوز اعرف مواعيد الفتح", "chat-2", "زبون"));
        }

        [SqliteFact]
        public void OrdersDb_KeepsAnOrderWithItems_AndListsItByStatus()
        {
            // A fresh chat id keeps this order apart from any left in the database by earlier
            // runs.
            string chat = NewChat();
            var order = new WhatsAppOrder
            {
                ChatId = chat, CustomerName = "سارة", RawMessage = "عاوز 2 شاورما", Source = WhatsAppMode.Vps,
                ReceivedAtUtc = DateTime.UtcNow, ParserConfidence = 30, Status = WhatsAppOrderStatus.Pending,
                Items = { new WhatsAppOrderItem { RawText = "شاورما", DisplayName = "شاورما", Quantity = 2, UnitPrice = 40m, MenuId = 3 } },
            };

            using (var db = new OrdersDb())
            {
                // Insert returns the new row id and writes it into each item's OrderId.
                long id = db.Insert(order);
                // Counted right after the insert, so the count after confirming must be exactly
                // one lower.
                int pending = db.CountPending();
                Assert.True(id > 0);
                Assert.Equal(id, order.Items[0].OrderId);

                WhatsAppOrder back = db.GetById(id);
                Assert.Equal(chat, back.ChatId);
                Assert.Equal(WhatsAppMode.Vps, back.Source);
                // The line total is computed from the item: 2 × 40 = 80.
                Assert.Equal(80m, back.Items.Single().LineTotal);
                Assert.Contains(db.ListByStatus(WhatsAppOrderStatus.Pending), o => o.Id == id);

                // Confirming takes the order off the pending list, records the linked waiting bill
                // and stamps FinalizedAtUtc.
                db.UpdateStatus(id, WhatsAppOrderStatus.Confirmed, linkedWaitingBillId: 12);
                Assert.DoesNotContain(db.ListByStatus(WhatsAppOrderStatus.Pending), o => o.Id == id);
                WhatsAppOrder confirmed = db.ListByStatus(WhatsAppOrderStatus.Confirmed).Single(o => o.Id == id);
                Assert.Equal(12, confirmed.LinkedWaitingBillId);
                Assert.NotNull(confirmed.FinalizedAtUtc);
                Assert.Equal(pending - 1, db.CountPending());
            }
        }

        [SqliteFact]
        public void Orchestrator_StoresAnOrderOnce_AndDropsTheSameMessageWithinTheDedupeWindow()
        {
            // The mode is set before Start, and both ActiveMode and the stored order's Source are
            // expected to follow it.
            WhatsAppModeSelector.Set(WhatsAppMode.Humanlike);
            string chat = NewChat();
            string body = "عاوز:\n٣ برجر\n1 كولا\nالعنوان: ٥ شارع النيل";
            var added = new List<WhatsAppOrder>();
            // The orchestrator is a singleton that raises OrderAdded for every chat, so only this
            // test's chat is collected.
            Action<WhatsAppOrder> onAdded = o => { if (o.ChatId == chat) added.Add(o); };

            var orchestrator = OrdersOrchestrator.Instance;
            orchestrator.OrderAdded += onAdded;
            // Stop and the handler removal sit in the finally, so a failing assertion still leaves
            // the singleton stopped and unsubscribed.
            orchestrator.Start(new SimpleKeywordOrderParser());
            try
            {
                Assert.Equal(WhatsAppMode.Humanlike, orchestrator.ActiveMode);
                // From the browser scanner, then the same text again by hand.
                SeleniumOrderSource.Instance.Push(new ScannedMessage { ChatId = chat, ChatName = "علي", Body = body });
                orchestrator.Ingest(new ScannedMessage { ChatId = chat, ChatName = "علي", Body = body });
            }
            finally
            {
                orchestrator.Stop();
                orchestrator.OrderAdded -= onAdded;
            }

            // Exactly one OrderAdded for the chat shows the second, identical message was dropped.
            WhatsAppOrder order = Assert.Single(added);
            Assert.True(order.Id > 0);
            Assert.Equal(WhatsAppMode.Humanlike, order.Source);
            using (var db = new OrdersDb())
            {
                WhatsAppOrder stored = Assert.Single(db.ListByStatus(WhatsAppOrderStatus.Pending), o => o.ChatId == chat);
                // Two item lines are stored; the address line and its digits are not counted as an
                // item.
                Assert.Equal(2, stored.Items.Count);
                Assert.Equal("5 شارع النيل", stored.Address);
            }
        }

        // ───── Keyword replies and the send queue ─────

        [Fact]
        public void KeywordReplyService_PicksTheActiveReply_ByPriorityAndMatchMode()
        {
            var service = KeywordReplyService.Instance;
            // Five replies: one is inactive, two share a keyword, and one keyword is prefixed with
            // =.
            service.LoadKeywords(new[]
            {
                new CustomReply { Id = 1, Keyword = "منيو", TextContent = "القائمة", Priority = 1, IsActive = true },
                new CustomReply { Id = 2, Keyword = "منيو", TextContent = "قائمة قديمة", Priority = 9, IsActive = false },
                new CustomReply { Id = 3, Keyword = "منيو الفطار", TextContent = "قائمة الفطار", Priority = 5, IsActive = true },
                new CustomReply { Id = 4, Keyword = "=شكرا", TextContent = "العفو", Priority = 1, IsActive = true },
                new CustomReply { Id = 5, Keyword = "عرض ٢", TextContent = "عرض الاثنين", Priority = 1, IsActive = true },
            });

            // The keyword only has to appear inside the message, here within a longer word; reply
            // 2 has the same keyword and a higher priority but is inactive, so it is ignored.
            Assert.Equal("القائمة", service.ProcessMessage("c", "ممكن المنيو؟").Reply.TextContent);
            // Repeated spaces are collapsed before matching, and when replies 1 and 3 both match,
            // reply 3 with priority 5 is chosen over reply 1 with priority 1.
            Assert.Equal("قائمة الفطار", service.ProcessMessage("c", "ابعتلي  منيو   الفطار").Reply.TextContent);
            // A leading = requires the whole trimmed message to equal the keyword, so extra words
            // fail the match.
            Assert.Equal("العفو", service.ProcessMessage("c", " شكرا ").Reply.TextContent);
            Assert.False(service.ProcessMessage("c", "شكرا جزيلا").Matched);
            // The Arabic-Indic ٢ in the keyword matches the Western 2 in the message.
            Assert.Equal("عرض الاثنين", service.ProcessMessage("c", "فين عرض 2").Reply.TextContent);
            Assert.False(service.ProcessMessage("c", "السلام عليكم").Matched);
            // Only the four active replies are counted.
            Assert.Equal(4, service.GetStats().KeywordCount);
        }

        [Fact]
        public async Task SmartMessageQueue_RetriesAFailedSend_UpToItsLimit()
        {
            var queue = new SmartMessageQueue();
            var failing = new BotMessage { Id = 1, PhoneNumber = "201000000001", Message = "منيو" };
            var working = new BotMessage { Id = 2, PhoneNumber = "201000000002", Message = "عروض" };
            Assert.True(queue.Enqueue(failing));
            Assert.True(queue.Enqueue(working));
            // This has the same phone and text as a queued message, so it is refused as a
            // duplicate.
            Assert.False(queue.Enqueue(new BotMessage { Id = 3, PhoneNumber = "201000000001", Message = "منيو" }));

            var attempts = new Dictionary<int, int> { [1] = 0, [2] = 0 };
            // The sender succeeds only for message 2, so message 1 keeps failing.
            await queue.ProcessQueueAsync(m =>
            {
                attempts[m.Id]++;
                return Task.FromResult(m.Id == 2);
            });

            Assert.Equal(4, attempts[1]);     // the first try and three retries
            Assert.Equal(3, failing.RetryCount);
            Assert.Equal(1, attempts[2]);
            // Once its retries are used up, the failing message is dropped, so nothing remains
            // pending.
            Assert.Equal(0, queue.GetPendingCount());
        }

        [Fact]
        public void AiCostGovernor_StopsAtThePerChatAndDailyTokenBudgets()
        {
            var governor = AiCostGovernor.Instance;
            // Two replies per chat per hour; the zero daily limits do not block, as the
            // acquisitions below succeed.
            governor.Configure(maxRepliesPerChatPerHour: 2, maxRepliesPerInstancePerDay: 0,
                               maxTokensPerInstancePerDay: 0, enabled: true);
            try
            {
                string chat = NewChat(), reason;
                for (int i = 0; i < 2; i++)
                {
                    Assert.True(governor.TryAcquire(chat, out reason));
                    governor.RecordUsage(chat, 10);
                }
                // A third request for the same chat within the hour is refused, and the reason
                // names the cap.
                Assert.False(governor.TryAcquire(chat, out reason));
                Assert.StartsWith("Per-chat hourly cap", reason);
                // The cap is per chat, so a new chat is still allowed.
                Assert.True(governor.TryAcquire(NewChat(), out reason));

                // Sets the daily token cap 500 above what has been used today, so exactly 500 more
                // tokens reach it.
                governor.Configure(maxTokensPerInstancePerDay: governor.GetStats().TodayTokens + 500);
                Assert.True(governor.TryAcquire(NewChat(), out reason));
                governor.RecordUsage(NewChat(), 500);
                // Usage now equals the cap, and reaching it is enough to refuse.
                Assert.False(governor.TryAcquire(NewChat(), out reason));
                Assert.StartsWith("Daily tokens cap", reason);
            }
            finally
            {
                // Resets the shared governor to fixed limits so later tests are not held back by
                // this test's caps.
                governor.Configure(10, 500, 100000, true);
            }
        }

        // ───── The VPS gateway (stand-in) ─────

        [Fact]
        public async Task Router_SendsThroughTheGateway_AndFallsBackOnlyOnATransientFailure()
        {
            // RegisterForTest then installs the VPS transport as primary and the counter as
            // fallback.
            WhatsAppBootstrap.EnsureVpsTransportRegistered();
            var fallback = new CountingTransport();
            WhatsAppRouter.Instance.RegisterForTest(new VpsWhatsAppTransport(), fallback);
            string image = Path.Combine(Path.GetTempPath(), "wa-" + Guid.NewGuid().ToString("N") + ".png");
            File.WriteAllBytes(image, Convert.FromBase64String(Gateway.PlaceholderQrPng));
            try
            {
                using (var scope = new GatewayScope())
                {
                    SendOutcome text = await WhatsAppRouter.Instance.SendAsync(new SendRequest { Phone = "201001234567", Text = "طلبك في الطريق" });
                    SendOutcome media = await WhatsAppRouter.Instance.SendAsync(new SendRequest { Phone = "201001234567", Text = "عرض اليوم", MediaPath = image });
                    Assert.Equal(SendStatus.Ok, text.Status);
                    Assert.StartsWith("wamid.standin.", text.ProviderMessageId);
                    Assert.Equal(SendStatus.Ok, media.Status);
                    Assert.Equal("vps", WhatsAppRouter.Instance.ActiveTransportName);

                    var sent = scope.Gateway.Sent;
                    Assert.Equal(2, sent.Count);
                    Assert.Equal("طلبك في الطريق", sent[0].Body);
                    Assert.Equal("image/png", sent[1].MimeType);
                    Assert.Equal("عرض اليوم", sent[1].Body);
                    // The whole file reached the gateway.
                    Assert.Equal(new FileInfo(image).Length, sent[1].MediaBytes);

                    // Refused by the gateway as a bad request (422): permanent, no fallback.
                    SendOutcome bad = await WhatsAppRouter.Instance.SendAsync(new SendRequest { Phone = "---", Text = "x" });
                    // A 422 from the gateway is a permanent failure, so the router stops there and
                    // the fallback count stays 0.
                    Assert.Equal(SendStatus.PermanentFailure, bad.Status);
                    Assert.Equal(0, fallback.Calls);
                }

                // The gateway rejects this key and answers 401.
                using (var scope = new GatewayScope(clientKey: "wrong-key"))
                {
                    // 401: transient, so the next transport sends it.
                    SendOutcome viaFallback = await WhatsAppRouter.Instance.SendAsync(new SendRequest { Phone = "201001234567", Text = "مرحبا" });
                    Assert.Equal(SendStatus.Ok, viaFallback.Status);
                    Assert.Equal("fallback", viaFallback.ProviderMessageId);
                    // The counting fallback completed the send, and the gateway recorded nothing.
                    Assert.Equal(1, fallback.Calls);
                    Assert.Empty(scope.Gateway.Sent);
                }
            }
            finally
            {
                File.Delete(image);
                // Re-registers the browser transport as primary and VPS as fallback for later
                // tests.
                WhatsAppRouter.Instance.RegisterForTest(new SeleniumWhatsAppTransport(), new VpsWhatsAppTransport());
            }
        }

        [Fact]
        public async Task Gateway_ReportsTheLinkWithItsQr_AndHandsIncomingMessagesToTheOrderSource()
        {
            using (var scope = new GatewayScope())
            {
                var transport = new VpsWhatsAppTransport();
                // Before linking, status reports not connected and carries the QR as a PNG data
                // URI.
                JObject unlinked = JObject.Parse(await transport.GetStatusAsync(includeQr: true, ct: CancellationToken.None));
                Assert.False((bool)unlinked["data"]["connected"]);
                Assert.StartsWith("data:image/png;base64,", (string)unlinked["data"]["qr_base64"]);
                scope.Gateway.Connected = true;
                JObject linked = JObject.Parse(await transport.GetStatusAsync(includeQr: false, ct: CancellationToken.None));
                Assert.True((bool)linked["data"]["connected"]);
                Assert.True(await transport.IsHealthyAsync(CancellationToken.None));

                var received = new List<ScannedMessage>();
                Action<ScannedMessage> onMessage = m => received.Add(m);
                VpsOrderSource.Instance.MessageReceived += onMessage;
                try
                {
                    await VpsOrderSource.Instance.PollOnceAsync(CancellationToken.None);   // catch up
                    received.Clear();
                    // One incoming message and one outgoing send, so the next poll must hand back
                    // only the incoming one.
                    scope.Gateway.Receive("201009998877", "منى", "عاوز 2 كشري");
                    await transport.SendAsync(new SendRequest { Phone = "201009998877", Text = "تم" }, CancellationToken.None);

                    // PollOnceAsync returns how many new messages it raised.
                    Assert.Equal(1, await VpsOrderSource.Instance.PollOnceAsync(CancellationToken.None));
                    ScannedMessage m = Assert.Single(received);
                    // The bare phone number becomes a chat id with the @c.us suffix, and the
                    // message is marked as coming from VPS mode.
                    Assert.Equal("201009998877@c.us", m.ChatId);
                    Assert.Equal("منى", m.ChatName);
                    Assert.Equal("عاوز 2 كشري", m.Body);
                    Assert.Equal(WhatsAppMode.Vps, m.SourceMode);
                    // Messages already handed over are not repeated on the next poll.
                    Assert.Equal(0, await VpsOrderSource.Instance.PollOnceAsync(CancellationToken.None));
                }
                finally
                {
                    VpsOrderSource.Instance.MessageReceived -= onMessage;
                }
            }
        }

        // ───── AI replies (stand-in) ─────

        [Theory]
        [InlineData("openai", "gpt-4o-mini")]
        [InlineData("claude", "claude-3-5-haiku-latest")]
        [InlineData("gemini", "gemini-1.5-flash")]
        public async Task AiReplyEngine_GetsAReplyFromEachProvider_ThroughTheStandIn(string provider, string defaultModel)
        {
            AiSettings cached = AiSettings.Load();
            string oldBase = cached.ApiBaseUrl;
            using (var server = new AiServer(FreePort()))
            {
                cached.ApiBaseUrl = server.BaseUrl;
                try
                {
                    var settings = new AiSettings { Provider = provider, ApiKey = "k-" + provider, Strategy = AiStrategy.AiPrimary };
                    AiReplyResult result = await AiReplyEngine.Instance.TestGenerateAsync("عندكم توصيل؟", settings);

                    Assert.Null(result.Error);
                    Assert.Equal("رد تجريبي (" + defaultModel + "، 0 رسائل سابقة): عندكم توصيل؟", result.Text);
                    Assert.False(result.IsRefusal);
                    Assert.True(result.TokensUsed > 0);

                    // One request per call, carrying the provider name and its API key.
                    AiServer.Request sent = Assert.Single(server.Requests);
                    Assert.Equal(provider, sent.Provider);
                    Assert.Equal("k-" + provider, sent.Key);
                    Assert.Contains("موظف خدمة عملاء", sent.Body.ToString());   // the system prompt went along
                }
                finally
                {
                    // Restores the shared cached base URL for later tests.
                    cached.ApiBaseUrl = oldBase;
                }
            }
        }
    }
}
