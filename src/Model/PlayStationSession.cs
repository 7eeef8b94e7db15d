/*
 * Entity mapped to the PlayStationSessions table for one timed device session, with start and end
 * times, a duration in minutes, an hourly rate and a total cost. The cost is computed only from
 * SessionDuration and HourlyRate, not from the two times, so callers must set the duration before
 * calling CalculateTotalCost. The remaining-time and end checks read EndTime alone.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
namespace QuateFen.Model
{
    [Table("PlayStationSessions")]
    public class PlayStationSession : NotifyBase
    {
        private int m_ID;
        private string m_DeviceName;
        private string m_Type;
        private DateTime m_StartTime;
        private DateTime m_EndTime;
        private int m_SessionDuration; // Duration in minutes
        private decimal m_HourlyRate;
        private decimal m_TotalCost;

        public PlayStationSession()
        {
        }

        [Key]
        public int ID
        { get { return m_ID; } set { this.SetWithNotif(ref this.m_ID, value, "ID"); } }

        public string DeviceName
        { get { return m_DeviceName; } set { this.SetWithNotif(ref this.m_DeviceName, value, "DeviceName"); } }

        public string Type
        { get { return m_Type; } set { this.SetWithNotif(ref this.m_Type, value, "Type"); } }

        public DateTime StartTime
        { get { return m_StartTime; } set { this.SetWithNotif(ref this.m_StartTime, value, "StartTime"); } }

        public DateTime EndTime
        { get { return m_EndTime; } set { this.SetWithNotif(ref this.m_EndTime, value, "EndTime"); } }

        public int SessionDuration
        { get { return m_SessionDuration; } set { this.SetWithNotif(ref this.m_SessionDuration, value, "SessionDuration"); } }

        public decimal HourlyRate
        { get { return m_HourlyRate; } set { this.SetWithNotif(ref this.m_HourlyRate, value, "HourlyRate"); } }

        public decimal TotalCost
        { get { return m_TotalCost; } set { this.SetWithNotif(ref this.m_TotalCost, value, "TotalCost"); } }

        /// <summary>
        /// Goes negative once EndTime has passed; an unset EndTime (DateTime.MinValue) gives a
        /// large negative span.
        /// </summary>
        public TimeSpan GetRemainingTime()
        {
            return EndTime - DateTime.Now;
        }

        public void CalculateTotalCost()
        {
            // The cast makes the division decimal: 90 minutes at rate 20 gives 90 / 60 = 1.5
            // hours, then 1.5 * 20 = 30, where integer division would give 1 hour.
            TotalCost = (decimal)SessionDuration / 60 * HourlyRate;
        }

        /// <summary>
        /// Beeps on every call made at or after EndTime; nothing records that the notice was given,
        /// so a polling caller hears it again each time.
        /// </summary>
        public void CheckSessionStatus()
        {
            if (DateTime.Now >= EndTime)
            {
                TriggerSessionEndNotification();
            }
        }

        private void TriggerSessionEndNotification()
        {
            Console.Beep(); // Simple beep notification
        }
    }
}
