/*
 * Serial is a plain data holder with only auto-properties and no logic. It holds code and version
 * strings, device identifiers, license limits, an update location and hash, customer details, a
 * date range and a set of Perm_ flags. Unlike the other model classes it does not derive from
 * NotifyBase, so no assignment here raises a change notification.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
    public class Serial
    {
        public int Id { get; set; }
        public string Jop { get; set; }
        public string Type { get; set; }
        public string Code { get; set; }
        public string Code_2026 { get; set; }
        public string versionNow { get; set; }
        public string SerialUpdate { get; set; }
        public DateTime LastUpdate { get; set; }

        public string DeviceId { get; set; }
        public string DeviceId_New { get; set; }

        public string Type_License { get; set; }
        public int Cycle_Days { get; set; }
        public int Max_Transactions { get; set; }

        public int OfflineActivationCount { get; set; }
        /// <summary>
        /// Starts at 50 on each new Serial until it is assigned. OfflineActivationCount has no
        /// initializer and starts at 0.
        /// </summary>
        public int MaxOfflineActivations { get; set; } = 50;

        public string UrlUpdate { get; set; }
        public string UpdateSha256 { get; set; }
        public string Customer { get; set; }
        public string Phone { get; set; }
        public string Address { get; set; }
        public string User { get; set; }
        public string Order { get; set; }
        public string Serial1 { get; set; }
        public string Serial2 { get; set; }
        public string Serial3 { get; set; }
        public string Amount { get; set; }
        public string CountDb_Dafter { get; set; }
        public string versionString { get; set; }
        public string Check { get; set; }
        public bool Perm_Edit_Settings { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime UsedDate { get; set; }
        public bool Perm_Shift { get; set; }
        public bool Perm_Creating { get; set; }
        public bool Perm_Banks { get; set; }
        public bool Perm_Syana { get; set; }
        public bool Perm_Insto { get; set; }
        public bool Perm_Sheek { get; set; }
        public bool Perm_FixAsset { get; set; }
        public bool Perm_Worker { get; set; }
        public bool Perm_Mandobus { get; set; }
        public bool Perm_Retail { get; set; }
        /// <summary>
        /// Static, so one value is shared by every Serial instance rather than being stored per
        /// record.
        /// </summary>
        public static string path { get; set; }
    }
}
