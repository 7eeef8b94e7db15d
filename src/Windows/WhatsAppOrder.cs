using System;
using System.Collections.Generic;

namespace QuateFen.Windows
{
    /// <summary>Which way WhatsApp is reached: the browser (Selenium) or the VPS gateway.</summary>
    public enum WhatsAppMode
    {
        Humanlike = 0,
        Vps = 1,
    }

    /// <summary>Stored as an integer in whatsapp_orders.db; Pending must stay 0 (OrdersDb.CountPending).</summary>
    public enum WhatsAppOrderStatus
    {
        Pending = 0,
        Confirmed = 1,
        Rejected = 2,
        Failed = 3,
    }

    /// <summary>An order read from a chat message, one row of WhatsAppOrders.</summary>
    public class WhatsAppOrder
    {
        public long Id { get; set; }
        public string ChatId { get; set; }
        public string CustomerName { get; set; }
        public string PhoneNumber { get; set; }
        public string Address { get; set; }
        public string RawMessage { get; set; }
        public WhatsAppMode Source { get; set; }
        public DateTime ReceivedAtUtc { get; set; }
        /// <summary>0-100, from the parser.</summary>
        public int ParserConfidence { get; set; }
        public WhatsAppOrderStatus Status { get; set; }
        public string LastError { get; set; }
        public int? LinkedWaitingBillId { get; set; }
        public DateTime? FinalizedAtUtc { get; set; }
        public List<WhatsAppOrderItem> Items { get; set; } = new List<WhatsAppOrderItem>();
    }

    /// <summary>One line of an order, one row of WhatsAppOrderItems.</summary>
    public class WhatsAppOrderItem
    {
        public long Id { get; set; }
        public long OrderId { get; set; }
        public string RawText { get; set; }
        public string DisplayName { get; set; }
        public int? MenuId { get; set; }
        public decimal Quantity { get; set; }
        public decimal? UnitPrice { get; set; }
        /// <summary>Quantity times the unit price; 0 while the price is unknown.</summary>
        public decimal LineTotal => Quantity * (UnitPrice ?? 0m);
    }

    /// <summary>Where incoming chat messages come from (the VPS gateway or the browser scanner).</summary>
    public interface IOrderSource
    {
        WhatsAppMode Mode { get; }
        event Action<ScannedMessage> MessageReceived;
        void Start();
        void Stop();
    }

    /// <summary>Turns a chat message into an order, or null when it is not one.</summary>
    public interface IOrderParser
    {
        WhatsAppOrder TryParse(string rawMessage, string chatId, string chatName);
    }
}
