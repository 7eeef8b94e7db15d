/*
 * Builds SystemLog records and appends each one as a pipe-separated line to a UTF-8 text file in a
 * logs folder beside the executable. AddLog fills the record with the local time and hands the
 * write to a thread-pool task, so the caller does not wait on disk access. WriteLocal creates the
 * folder when needed, formats the fields and appends the line. Both methods catch their own errors
 * and write them to the console instead of throwing.
 */
using QuateFen.Model;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;

namespace QuateFen.Helper
{
    public class LogHandler
    {
        /// <summary>
        /// Because the method returns void, callers cannot await it or see when the write finishes.
        /// The optional fields default to empty strings.
        /// </summary>
        public static async void AddLog(string action, string serialCode, string deviceId, string version, string message = "", string s1 = "", string s2 = "", string s3 = "")
        {
            try
            {
                var newLog = new SystemLog
                {
                    Action = action,
                    SerialCode = serialCode,
                    DeviceId = deviceId,
                    Version = version,
                    Message = message,
                    S1 = s1,
                    S2 = s2,
                    S3 = s3,
                    Timestamp = DateTime.Now
                };

                await Task.Run(() => WriteLocal(newLog));

            }
            catch (Exception ex)
            {
                // في حالة فشل السجل، نكتفي بالصمت أو نسجل في الشاشة الأسود لتجنب كسر البرنامج
                Console.WriteLine("Log Error: " + ex.Message);
            }
        }

        public static Dictionary<string, SystemLog> GetAllLogs()
        {
            try
            {
                return null;
            }
            catch { return null; }
        }
        private static void WriteLocal(SystemLog log)
        {
            try
            {
                string dir = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logs");
                System.IO.Directory.CreateDirectory(dir);
                // Null fields become empty strings, so every line keeps nine fields in a fixed
                // order. The time comes first, in 24-hour form to the second.
                string line = string.Join(" | ", new[] {
                    log.Timestamp.ToString("yyyy-MM-dd HH:mm:ss"),
                    log.Action ?? "", log.SerialCode ?? "", log.DeviceId ?? "", log.Version ?? "",
                    log.Message ?? "", log.S1 ?? "", log.S2 ?? "", log.S3 ?? ""
                });
                System.IO.File.AppendAllText(System.IO.Path.Combine(dir, "security.log"), line + Environment.NewLine, System.Text.Encoding.UTF8);
            }
            catch (Exception ex) { Console.WriteLine("Log Error: " + ex.Message); }
        }
    }
}
