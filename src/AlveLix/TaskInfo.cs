/*
 * Holds a scheduled task's name, code, start type, start point and last run time as plain
 * properties. TaskHelper.needToRun reads StartType, StartPoint and LastRunTime from it.
 */
using System;

namespace AlveLix {
    public class TaskInfo {
        // Fields
        private string _name;
        /// <summary>
        /// new DateTime() is DateTime.MinValue, so a task that has never run shows an enormous
        /// elapsed span in needToRun.
        /// </summary>
        private DateTime _LastRunTime = new DateTime();
        private TaskStartupType _startType;
        /// <summary>
        /// The meaning depends on StartType: a minute for Hour, an hour for Day, a weekday from 0
        /// to 6 for Week, a day of the month for Month, and a day of the year for Year.
        /// </summary>
        private int _startPoint;
        /// <summary>
        /// The constructor does not set Code, so it stays null until assigned.
        /// </summary>
        private string _Code;

        // Methods
        public TaskInfo(string name, TaskStartupType startType, int startPoint) {
            this._name = name;
            this._startType = startType;
            this._startPoint = startPoint;
        }

        public DateTime LastRunTime {
            get {
                return this._LastRunTime ;
            }
            set {
                this._LastRunTime = value;
            }
        }
        public string Code {
            get {
                return this._Code;
            }
            set {
                this._Code = value;
            }
        }

        public TaskStartupType StartType {
            get {
                return this._startType;
            }
            set {
                this._startType = value;
            }
        }

        public int StartPoint {
            get {
                return this._startPoint;
            }
            set {
                this._startPoint = value;
            }
        }
        
        public string Name {
            get {
                return this._name;
            }
            set {
                this._name = value;
            }
        }
    }


}
