/*
 * Decides whether a task is due. It compares the time since LastRunTime with the period of its
 * StartType and checks the current clock against StartPoint. A start type with no matching case
 * returns false.
 */
using System;

namespace AlveLix {
    public class TaskHelper {
        // Methods
        public static bool needToRun(ITask task) {
            DateTime lastRunTime = task.TaskInfo.LastRunTime;
            TimeSpan span = (TimeSpan)(DateTime.Now - lastRunTime);
            switch (task.TaskInfo.StartType) {
                case TaskStartupType.Hour:
                    // Hourly: at least one hour has passed and the current minute is at or past
                    // StartPoint. With StartPoint 30, a run is due from :30 onward.
                    if ((span.TotalHours >= 1) && (DateTime.Now.Minute >= task.TaskInfo.StartPoint)) {
                        return true;
                    }
                    break;

                case TaskStartupType.Day:
                    if ((DateTime.Now.Hour >= task.TaskInfo.StartPoint) && (span.Days >= 1)) {
                        return true;
                    }
                    break;

                case TaskStartupType.Week:
                    // DayOfWeek formatted with "d" gives 0 for Sunday through 6 for Saturday.
                    if ((int.Parse(DateTime.Now.DayOfWeek.ToString("d")) >= task.TaskInfo.StartPoint) && (span.Days >= 7)) {
                        return true;
                    }
                    break;

                case TaskStartupType.Month:
                    // Month and Year need an exact day match plus at least a day since the last
                    // run. If that day passes without a check, the task waits for the next period.
                    if ((DateTime.Now.Day == task.TaskInfo.StartPoint) && (span.Days >= 1)) {
                        return true;
                    }
                    break;

                case TaskStartupType.Year:
                    if ((DateTime.Now.DayOfYear == task.TaskInfo.StartPoint) && (span.Days >= 1)) {
                        return true;
                    }
                    break;
            }
            return false;
        }
    }


}
