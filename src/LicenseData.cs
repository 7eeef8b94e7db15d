/*
 * Holds license terms: a version, an expiry date, a transaction limit, an activation date, and the
 * next date and length in days of a repeating cycle.
 */
using System;

public class LicenseData
{
    public QuateFen.Helper.MatrixVersion Version { get; set; }
    public DateTime ExpiryDate { get; set; }
    public int MaxTransactions { get; set; }
    public DateTime ActivationDate { get; set; }
    public DateTime NextCycleDate { get; set; }
    public int CycleDays { get; set; }
}
