/*
 * Builds ten default auto-reply rules for a restaurant account, each a text reply keyed on one
 * common customer word. The optional name, phone and address are cleaned once and then
 * concatenated into several reply texts. Every rule is active and has ReplyType "text". None of
 * the keywords begins with "=", "@" or "^", so KeywordReplyService matches each one as a plain
 * substring search. KeywordsList returns the same keywords as a flat array.
 */
using System;
using System.Collections.Generic;

namespace QuateFen.Windows
{
    /// <summary>
    /// Seed list of CustomReply rows for a fresh restaurant account.
    /// </summary>
    public static class RestaurantStarterPack
    {
        /// <summary>
        /// Returns a new list on every call, so callers can edit or save the rows without affecting
        /// later calls. No Id is assigned to the rows here.
        /// </summary>
        public static List<CustomReply> Build(
            string restaurantName = null,
            string phone = null,
            string address = null)
        {
            // Null, empty or whitespace-only values fall back to fixed Arabic placeholder text;
            // other values are trimmed. The phone fallback is words, not a number, and it ends up
            // in the address, booking and complaint replies.
            restaurantName = string.IsNullOrWhiteSpace(restaurantName) ? "مطعمنا" : restaurantName.Trim();
            phone = string.IsNullOrWhiteSpace(phone) ? "اتصل بنا" : phone.Trim();
            address = string.IsNullOrWhiteSpace(address) ? "في انتظاركم" : address.Trim();

            // Order in this list does not matter for matching, because LoadKeywords sorts by
            // Priority. Every rule uses Priority 5 except the complaint rule at 9. So a message
            // containing both the complaint word and the price word gets the complaint reply.
            return new List<CustomReply>
            {
                new CustomReply
                {
                    // Keywords are searched for anywhere in the normalized message, so this
                    // greeting rule also fires on any longer text that contains it.
                    Keyword = "سلام",
                    ReplyType = "text",
                    TextContent = "وعليكم السلام ورحمة الله 🌹\nأهلاً بك في " + restaurantName + ".\nإزاي نقدر نخدمك النهاردة؟",
                    Priority = 5,
                    IsActive = true,
                    Notes = "ترحيب — السلام عليكم"
                },
                new CustomReply
                {
                    Keyword = "سعر",
                    ReplyType = "text",
                    TextContent = "أسعارنا بتختلف حسب الصنف 🍽️\nممكن تقولنا الصنف اللي حابب تعرف سعره وهنقولك فوراً.\nأو ابعتلنا 'منيو' لقايمة الأسعار الكاملة.",
                    Priority = 5,
                    IsActive = true,
                    Notes = "استفسار عن السعر"
                },
                new CustomReply
                {
                    Keyword = "منيو",
                    ReplyType = "text",
                    TextContent = "تفضّل المنيو 📋\n(الإدارة هتبعتلك ملف PDF أو صورة المنيو)\nلو حابب تطلب، اكتبلنا الأصناف وكميتها وهنجهزها لك.",
                    Priority = 5,
                    IsActive = true,
                    Notes = "طلب المنيو"
                },
                new CustomReply
                {
                    Keyword = "ساعات",
                    ReplyType = "text",
                    TextContent = "⏰ مواعيد العمل:\nبفتح من 12 الظهر لـ 2 بعد منتصف الليل، 7 أيام في الأسبوع.\nالديليفري شغّال نفس المواعيد.",
                    Priority = 5,
                    IsActive = true,
                    Notes = "استفسار عن ساعات العمل"
                },
                new CustomReply
                {
                    Keyword = "عنوان",
                    ReplyType = "text",
                    TextContent = "📍 العنوان:\n" + address + "\n\nاتصل بينا قبل ما تيجي عشان نجهزلك حجز: " + phone,
                    Priority = 5,
                    IsActive = true,
                    Notes = "استفسار عن العنوان"
                },
                new CustomReply
                {
                    Keyword = "ديليفري",
                    ReplyType = "text",
                    TextContent = "🛵 الديليفري شغّال!\nابعتلنا الطلب + العنوان + رقم تليفونك وهنوصّلك في أسرع وقت.\nرسوم التوصيل بتتحدد حسب المنطقة.",
                    Priority = 5,
                    IsActive = true,
                    Notes = "خدمة الديليفري"
                },
                new CustomReply
                {
                    Keyword = "حجز",
                    ReplyType = "text",
                    TextContent = "🪑 للحجز:\nقولنا اليوم والوقت وعدد الأشخاص وهنرتّبلك ترابيزة جاهزة.\nأو اتصل مباشرة: " + phone,
                    Priority = 5,
                    IsActive = true,
                    Notes = "طلب حجز"
                },
                new CustomReply
                {
                    Keyword = "عرض",
                    ReplyType = "text",
                    TextContent = "🎁 العروض الأسبوعية:\n• خصم 15% على الطلبات فوق 300 جنيه\n• Combo العائلة بـ 350 ج لـ 4 أشخاص\n• توصيل مجاني داخل النطاق المحدد\n\nالشروط على المنيو الأسبوعي.",
                    Priority = 5,
                    IsActive = true,
                    Notes = "العروض والخصومات"
                },
                new CustomReply
                {
                    Keyword = "شكر",
                    ReplyType = "text",
                    TextContent = "العفو 🌹\nشكراً لتعاملك مع " + restaurantName + ". منتظرينك تاني قريب! 🙏",
                    Priority = 5,
                    IsActive = true,
                    Notes = "رد على الشكر"
                },
                new CustomReply
                {
                    Keyword = "شكوى",
                    ReplyType = "text",
                    TextContent = "نعتذر عن أي إزعاج 🙏\nشكواك مهمة جداً بالنسبة لنا. هتتحوّل فوراً للإدارة وهيتم التواصل معاك خلال 30 دقيقة.\nرقم الإدارة المباشر: " + phone,
                    Priority = 9,  // higher priority
                    IsActive = true,
                    Notes = "شكوى — تحويل للإدارة (priority عالي)"
                },
            };
        }

        /// <summary>Plain-text list of the keywords seeded.</summary>
        public static string[] KeywordsList()
        {
            // Holds the same ten keywords, in the same order, as Build, but as separate literals.
            // Adding, removing or renaming a rule in Build needs the same edit here.
            return new[] { "سلام", "سعر", "منيو", "ساعات", "عنوان", "ديليفري", "حجز", "عرض", "شكر", "شكوى" };
        }
    }
}
