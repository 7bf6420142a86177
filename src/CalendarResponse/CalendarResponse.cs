/*
 * Carries the calendar reply: the current entry, the full calendar list and the rewardVideo and
 * timer counters, on top of poco.BaseRootObject.
 */
using System;
using System.Collections.Generic;

namespace CalendarResponse {
    [Serializable]
    public class Calendar
    {
        public int days;
        public string name;
        public int reward;
        public int bonus;
        public bool completed;
    }

    [Serializable]
    public class Payload
    {
        /// <summary>
        /// current uses the same Calendar type as the list entries.
        /// </summary>
        public Calendar current;
        public List<Calendar> calendar;
        public int rewardVideo;
        public int timer;
    }

    [Serializable]
    public class RootObject : poco.BaseRootObject
    {
        public Payload payload;
    }
}
