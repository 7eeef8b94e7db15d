using System;
using System.Collections.Generic;
using System.Linq;
using QuateFen.Model;

namespace QuateFen.Windows
{
    /// <summary>
    /// What the WhatsApp hub calls to run the order pipeline: a thin front over
    /// OrdersOrchestrator that supplies the default parser (SimpleKeywordOrderParser over the
    /// current menu) and turns a typed test message into a ScannedMessage.
    /// </summary>
    public static class WhatsAppOrdersService
    {
        public static bool IsRunning => OrdersOrchestrator.Instance.IsRunning;

        /// <summary>
        /// Starts the orchestrator on the source of the saved mode; null takes the keyword parser
        /// matched against the menu. Does nothing while it is already running.
        /// </summary>
        public static void Initialize(IOrderParser parser = null)
        {
            if (IsRunning) return;
            OrdersOrchestrator.Instance.Start(parser ?? CreateParser());
        }

        public static void Shutdown()
        {
            OrdersOrchestrator.Instance.Stop();
        }

        /// <summary>Restarts with a parser built from the menu as it is now (after menu edits).</summary>
        public static void ReloadParser()
        {
            Shutdown();
            Initialize();
        }

        /// <summary>
        /// Feeds one message typed by hand through the pipeline as if it had arrived from chat
        /// "from" (e.g. 201001234567@c.us). Starts the service when it is stopped.
        /// </summary>
        public static void PushManual(string from, string name, string body)
        {
            if (!IsRunning) Initialize();
            OrdersOrchestrator.Instance.Ingest(new ScannedMessage
            {
                ChatId = from,
                ChatName = name,
                Body = body,
                SourceMode = WhatsAppModeSelector.Current,
                SourceMessageId = "manual-" + Guid.NewGuid().ToString("N"),
            });
        }

        /// <summary>The keyword parser over the menu items not deleted; without a readable menu it parses names only.</summary>
        public static SimpleKeywordOrderParser CreateParser()
        {
            List<TheMenu> menus = null;
            try { menus = My.Entities.Menus.Where(m => !m.Deleted).ToList(); }
            catch (Exception) { }
            return new SimpleKeywordOrderParser(menus);
        }
    }
}
