/*
 * Claims or frees a table with a single conditional UPDATE, so two sessions cannot both take the
 * same table. The row changes only when its current Status equals the expected value, and the
 * number of affected rows tells the caller whether it won. TryRelease runs the same update in the
 * other direction, setting the status back to 0 with the default color.
 */
using System;
using System.Data.Entity;

namespace QuateFen.Helper
{
    public static class TableBookingService
    {
        public sealed class BookingResult
        {
            public bool Succeeded { get; private set; }
            /// <summary>سبب الفشل بالعربية — للعرض للكاشير. فارغ عند النجاح.</summary>
            public string ReasonAr { get; private set; }
            /// <summary>سبب الفشل بالإنجليزية — للسجل.</summary>
            public string ReasonEn { get; private set; }
            /// <summary>عدد الصفوف المتأثرة فعليًا من UPDATE — 1 = نجح، 0 = فشل.</summary>
            public int RowsAffected { get; private set; }

            public static BookingResult Won(int rows) =>
                new BookingResult { Succeeded = true, RowsAffected = rows };

            public static BookingResult Lost(string reasonAr, string reasonEn, int rows = 0) =>
                new BookingResult { Succeeded = false, ReasonAr = reasonAr, ReasonEn = reasonEn, RowsAffected = rows };
        }

        /// <summary>
        /// By default this books a free table by expecting status 0. The {0}–{3} placeholders are
        /// bound by ExecuteSqlCommand as command parameters rather than pasted into the SQL text.
        /// </summary>
        public static BookingResult TryBook(DbContext ctx, int tableId, int newStatus, int expectedStatus = 0, string newColor = "Green")
        {
            if (ctx == null)
                return BookingResult.Lost(Loc.T("Ui.TableBookingService.DbError"), "DbContext null.");
            // IDs of zero or less are rejected before the database is touched.
            if (tableId <= 0)
                return BookingResult.Lost(Loc.T("Ui.TableBookingService.InvalidTableId"), "Invalid table ID.");

            try
            {
                int rows = ctx.Database.ExecuteSqlCommand(
                    "UPDATE Tabless SET Status = {0}, Color = {1} WHERE ID = {2} AND Status = {3}",
                    newStatus, newColor, tableId, expectedStatus);

                // Exactly one affected row means this call is the one that changed the status.
                if (rows == 1)
                    return BookingResult.Won(rows);

                // Zero rows means the ID does not exist or the status was no longer the expected
                // value, for example because another session already set it to 1.
                if (rows == 0)
                    return BookingResult.Lost(
                        Loc.T("Ui.TableBookingService.AlreadyBooked"),
                        "Table already booked or status changed by another session.", rows);

                // More than one row means several rows share the ID; this is reported as a
                // failure, along with the count.
                return BookingResult.Lost(Loc.T("Ui.TableBookingService.UnexpectedError"),
                    "Unexpected rowsAffected from atomic update.", rows);
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result instead of being rethrown.
                return BookingResult.Lost(
                    Loc.F("Ui.TableBookingService.BookingFailed", ex.Message), "Booking failed: " + ex.Message);
            }
        }

        /// <summary>
        /// By default, release expects status 1 and sets it to 0. A table that is already free
        /// produces the same "already booked" failure, because zero rows match.
        /// </summary>
        public static BookingResult TryRelease(DbContext ctx, int tableId, int expectedStatus = 1)
        {
            return TryBook(ctx, tableId, newStatus: 0, expectedStatus: expectedStatus, newColor: "Green");
        }
    }
}
