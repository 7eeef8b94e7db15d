/*
 * Holds one log entry for a worker, identified only by the WorkerId number. It records a SanedType
 * state, a name, a description, the time it was added, and attendance and checkout times. Each
 * property is a private field written through NotifyBase.SetWithNotif, and nothing here derives
 * one value from another.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace QuateFen.Model
{
   public class WorkerLogs : NotifyBase
    {
        public WorkerLogs()
        {
        }

        int m_ID;
        [Key]
        public int ID
        {
            get { return m_ID; }
            set
            {
                SetWithNotif(ref m_ID, value, () => ID);
            }
        }

        int workerId;
        /// <summary>
        /// A plain int rather than a reference to Workers, so this class carries no navigation to
        /// the worker row.
        /// </summary>
        public int WorkerId
        {
            get { return workerId; }
            set
            {
                SetWithNotif(ref workerId, value, () => WorkerId);
            }
        }

        string m_SanedType;
        public string SanedType   //حاله اللوج
        {
            get { return m_SanedType; }
            set
            {
                SetWithNotif(ref m_SanedType, value, () => SanedType);
            }
        }


        string m_Name;   //عنوان العمليه
        public string Name
        {
            get { return m_Name; }
            set
            {
                SetWithNotif(ref m_Name, value, () => Name);
            }
        }

        string description;
        public string Description
        {
            get { return description; }
            set
            {
                SetWithNotif(ref description, value, () => Description);
            }
        }

        DateTime m_DateAdd;
        public DateTime DateAdd
        {
            get { return m_DateAdd; }
            set
            {
                SetWithNotif(ref m_DateAdd, value, () => DateAdd);
            }
        }

        DateTime m_AttendanceDate;
        /// <summary>
        /// AttendanceDate and CheckoutDate are non-nullable, so an entry without a checkout still
        /// holds DateTime.MinValue there rather than null.
        /// </summary>
        public DateTime AttendanceDate
        {
            get { return m_AttendanceDate; }
            set
            {
                SetWithNotif(ref m_AttendanceDate, value, () => AttendanceDate);
            }
        }

        DateTime m_CheckoutDate;
        /// <summary>
        /// No duration is computed here, so code that needs worked time must subtract
        /// AttendanceDate from CheckoutDate itself.
        /// </summary>
        public DateTime CheckoutDate
        {
            get { return m_CheckoutDate; }
            set
            {
                SetWithNotif(ref m_CheckoutDate, value, () => CheckoutDate);
            }
        }
    }
}
