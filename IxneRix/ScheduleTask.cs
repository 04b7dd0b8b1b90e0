using System;
using System.Collections.Generic;

namespace IxneRix
{
    public delegate void Execute(bool bShowTip, bool positiveCheck);

    /// <summary>
    /// Work to run once a day at a local hour:minute.
    /// </summary>
    public class Task
    {
        private readonly int m_hour;
        private readonly int m_minute;
        private readonly Execute m_execute;

        public Task(int hour, int minute, Execute execute)
        {
            m_hour = hour;
            m_minute = minute;
            m_execute = execute;
            LastRunDate = DateTime.MinValue;
        }

        public int Hour
        {
            get { return m_hour; }
        }

        public int Minute
        {
            get { return m_minute; }
        }

        public Execute ExecuteHandler
        {
            get { return m_execute; }
        }

        /// <summary>
        /// The date (no time) of the day the task last ran.
        /// </summary>
        public DateTime LastRunDate { get; set; }
    }

    /// <summary>
    /// Runs each added task once a day, on a timer thread, at its local hour:minute.
    /// </summary>
    public class ScheduleTask
    {
        private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(30);

        private readonly List<Task> m_tasks = new List<Task>();
        private readonly object m_lock = new object();
        private readonly System.Threading.Timer m_timer;

        public ScheduleTask()
        {
            m_timer = new System.Threading.Timer(state => RunDueTasks(DateTime.Now), null, CheckInterval, CheckInterval);
        }

        public void AddTask(Task task)
        {
            lock (m_lock)
            {
                m_tasks.Add(task);
            }
        }

        /// <summary>
        /// Runs, with (true, false), every task whose hour:minute is now's and that has not run on
        /// now's day yet. The timer checks twice a minute, so no minute is missed.
        /// </summary>
        public void RunDueTasks(DateTime now)
        {
            List<Task> due = new List<Task>();
            lock (m_lock)
            {
                foreach (Task task in m_tasks)
                {
                    if (now.Hour == task.Hour && now.Minute == task.Minute && task.LastRunDate != now.Date)
                    {
                        task.LastRunDate = now.Date;
                        due.Add(task);
                    }
                }
            }

            // Called outside the lock, so a task may add tasks.
            foreach (Task task in due)
            {
                try
                {
                    task.ExecuteHandler(true, false);
                }
                catch (Exception e)
                {
                    // An exception on the timer thread would end the process.
                    TopBarFunctions.LOG("ScheduleTask::RunDueTasks " + e.Message, Log.MsgType.Error);
                }
            }
        }
    }
}
