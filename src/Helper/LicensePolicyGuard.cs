/*
 * Turns the clock-rollback check from TimeGuard into a run decision, counting each detected
 * rollback as a strike in the persisted UsageState. Without a rollback it records the run time and
 * returns Ok. With one it saves the incremented strike count and then decides by edition: Trial is
 * blocked, Pro and Standard are restricted for the first five strikes and then told to verify
 * online, and any other edition is restricted. MarkOnlineVerified clears the strikes after an
 * online recheck.
 */
using System;
using System.Net.NetworkInformation;

namespace QuateFen.Helper
{
    public class GuardDecision
    {
        public GuardResult Result { get; set; }
        public string Message { get; set; }
        public int Strikes { get; set; }
    }

    /// <summary>
    /// Anti time rollback / cheating policy:
    /// - Trial: stop immediately
    /// - Standard/Pro: limited grace strikes, then require online recheck
    /// </summary>
    public static class LicensePolicyGuard
    {
        public const int MaxGraceStrikesPaid = 5;

        public static GuardDecision Evaluate(MatrixVersion activeVersion)
        {
            string reason;
            // DetectRollback runs before the state is loaded and, when it finds no rollback, also
            // rewrites its own stored timestamps.
            bool rollback = TimeGuard.DetectRollback(out reason);

            var state = UsageStateStore.Load();
            bool online = NetworkInterface.GetIsNetworkAvailable();
            DateTime now = DateTime.UtcNow;

            if (!rollback)
            {
                state.LastRunUtc = now;
                UsageStateStore.Save(state);

                return new GuardDecision { Result = GuardResult.Ok, Message = null, Strikes = state.Strikes };
            }

            // Rollback detected:
            state.Strikes += 1;
            // The strike is saved before the edition is checked, so every detection counts, even
            // for Trial or other editions.
            state.LastRunUtc = now;
            UsageStateStore.Save(state);

            // Trial: hard stop
            if (activeVersion == MatrixVersion.Trial)
            {
                return new GuardDecision
                {
                    Result = GuardResult.Block,
                    Message = "⚠️ " + reason + "\n\nنسخة تجريبية: تم إيقاف التشغيل بسبب تلاعب بالوقت.",
                    Strikes = state.Strikes
                };
            }

            // Paid plans: limited strikes then online verification required
            if (activeVersion == MatrixVersion.Pro || activeVersion == MatrixVersion.Standard)
            {
                // Strikes one to five inclusive still get a grace pass, and the sixth rollback
                // goes to online verification. Example: Strikes 5 is restricted with 5/5, and
                // Strikes 6 requires online.
                if (state.Strikes <= MaxGraceStrikesPaid)
                {
                    return new GuardDecision
                    {
                        Result = GuardResult.Restricted,
                        Message = "⚠️ تم رصد اختلاف بالوقت.\n\n"
                                + "سماح مؤقت للنسخة المدفوعة (" + state.Strikes + "/" + MaxGraceStrikesPaid + ").\n"
                                + "لو تكرر سيتم طلب التحقق عبر الإنترنت.\n\n" + reason,
                        Strikes = state.Strikes
                    };
                }

                // exceeded strikes -> require online check
                if (!online)
                {
                    // Both remaining branches return RequireOnline; the online flag only picks the
                    // message.
                    return new GuardDecision
                    {
                        Result = GuardResult.RequireOnline,
                        Message = "⚠️ تم تجاوز عدد السماحات (" + MaxGraceStrikesPaid + ").\n\n"
                                + "أنت أوفلاين الآن. برجاء توصيل الإنترنت لإعادة التحقق.",
                        Strikes = state.Strikes
                    };
                }

                // online -> re-verification required now
                return new GuardDecision
                {
                    Result = GuardResult.RequireOnline,
                    Message = "⚠️ تم تجاوز عدد السماحات.\n\nيلزم إعادة تحقق أونلاين الآن.",
                    Strikes = state.Strikes
                };
            }

            // fallback
            return new GuardDecision { Result = GuardResult.Restricted, Message = "⚠️ " + reason + "\n\nتم تفعيل وضع محدود.", Strikes = state.Strikes };
        }

        /// <summary>
        /// Call after an online recheck succeeds; resetting strikes to zero gives a paid edition
        /// five grace passes again.
        /// </summary>
        public static void MarkOnlineVerified()
        {
            var state = UsageStateStore.Load();
            state.Strikes = 0;
            state.LastOnlineCheckUtc = DateTime.UtcNow;
            UsageStateStore.Save(state);
        }
    }
}
