/*
 * Computes energy savings from power-saving sessions stored in EnergySaved and turns them into
 * report figures. Initialize must run first, because it sets the task settings, the reference time
 * and the business-day list that the interval code reads. CalcAndSaveKilowattsSavedToday loads the
 * stored sessions and splits the time since the latest one at each midnight. It measures each
 * piece with GetNonBusinessHoursByInterval, adds one session per piece keyed at the piece's end,
 * saves the file and keeps the result in static state. The two CalcKilowattsSinceNDays methods
 * then sum the sessions inside a window that ends at the reference time, prorating the session
 * that straddles the window start.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WELVEVIK.Reporting
{
    static class Calculations
    {
        /// <summary>
        /// Set only by InitializeEnergySavedData; both CalcKilowattsSinceNDays methods dereference
        /// it, so they throw a NullReferenceException if it was never set.
        /// </summary>
        private static EnergySaved<PowerSavingSession> energySaved;
        private static TaskInfo task;
        /// <summary>
        /// Counted once, when the class is first used; every session created by
        /// CalcAndSaveKilowattsSavedToday records this value.
        /// </summary>
        internal static int computersCount = ComputerCountCalculator.CountComputers();

        /// <summary>
        /// Entries from the task's comma-separated businessDays string, with empty entries dropped;
        /// IsBusinessDay parses each entry again on every check.
        /// </summary>
        private static string[] businessDaysArray;

        private static readonly double coefTree = 0.018414;
        private static readonly double coefCar = 0.000137;
        /// <summary>
        /// Per-state figures that CalcKilowattsSaved multiplies by 0.001; a session saves the
        /// difference between kwIdle and its own state's figure.
        /// </summary>
        internal static readonly byte kwIdle = 84;
        internal static readonly byte kwSleep = 22;
        internal static readonly byte kwHibernate = 1;

        /// <summary>
        /// Reference "now" for all calculations; while it is still MinValue,
        /// GetNonBusinessHoursByInterval returns 0.
        /// </summary>
        static DateTime dateToCalculateTo = DateTime.MinValue;

        internal static void Initialize(TaskInfo _task, DateTime _currentTime)
        {
            Calculations.task = _task;
            Calculations.dateToCalculateTo = _currentTime;

            // This must happen before any interval is measured, because IsBusinessDay iterates
            // this array and throws while it is still null.
            Calculations.businessDaysArray = _task.businessDays.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        internal static void InitializeEnergySavedData(EnergySaved<PowerSavingSession> energySaved)
        {
            Calculations.energySaved = energySaved;
        }


        /// <summary>
        /// The saved amount is duration × (kwIdle − state figure) × 0.001 × computers. For example,
        /// duration 10, Sleep and 2 computers give 10×84×0.001×2 = 1.68 minus 10×22×0.001×2 = 0.44,
        /// which is 1.24. Any state other than Sleep or Hibernate keeps a figure of 0 and counts
        /// like Shutdown.
        /// </summary>
        internal static double CalcKilowattsSaved(double durationInMinutes, PrivaLio.AgentState.PowerEnum powerState, int computersCount)
        {
            byte kilowattsNotSaving = 0;
            switch (powerState)
            {
                case PrivaLio.AgentState.PowerEnum.Sleep:
                    kilowattsNotSaving = Calculations.kwSleep;
                    break;
                case PrivaLio.AgentState.PowerEnum.Hibernate:
                    kilowattsNotSaving = Calculations.kwHibernate;
                    break;
                case PrivaLio.AgentState.PowerEnum.Shutdown:
                    kilowattsNotSaving = 0;
                    break;
            }

            var kilowattsConsumedWithoutEPM = durationInMinutes * Calculations.kwIdle * 0.001 * computersCount;
            var kilowattsConsumedWithEPM = durationInMinutes * kilowattsNotSaving * 0.001 * computersCount;
            var kilowattsSaved = kilowattsConsumedWithoutEPM - kilowattsConsumedWithEPM;
            return kilowattsSaved;
        }



        /// <summary>
        /// Extends the stored history up to dateToCalculateTo. If Load returns null (missing or
        /// unreadable file), or the file holds no session, ThrowException raises, so the history
        /// must already hold at least one session before this runs.
        /// </summary>
        internal static void CalcAndSaveKilowattsSavedToday()
        {
            StaticLogger.WriteInformation("Runned CalcAndSaveKilowattsSavedToday()");

            EnergySaved<PowerSavingSession> _energySaved = new EnergySaved<PowerSavingSession>(); ;
            _energySaved = EnergySaved<PowerSavingSession>.Load();
            if (_energySaved == null)
            {
                ThrowException();
            }
            _energySaved.Initialize(dateToCalculateTo);

            StaticLogger.WriteInformation("Loaded old sessions");
            StaticLogger.WriteInformation("Loaded old sessions sorted");
            // The latest key marks where the previous run stopped, so the new spans start there
            // and follow on without gaps.
            DateTime lastCalculatedSessionStartTime = _energySaved.GetLastSession();
            if (lastCalculatedSessionStartTime == DateTime.MinValue)
            {
                ThrowException();
            }

            DateTime startTime;
            // Counts whole days between the last session and now, as an absolute value; the loop
            // runs one more time than this. Example: last session Mon 18:00 and now Wed 10:00 give
            // 1 day, so there are two spans. They are Mon 18:00–Tue 00:00 keyed Tue 00:00 and Tue
            // 00:00–Wed 00:00 keyed Wed 00:00; the block below adds Wed 00:00–10:00.
            int numberOfDays = (dateToCalculateTo - lastCalculatedSessionStartTime).Duration().Days;
            startTime = lastCalculatedSessionStartTime;
            DateTime tmp = lastCalculatedSessionStartTime;
            PowerSavingSession session = new PowerSavingSession();
            int i = 0;
            double businessHoursSaved;
            while (i <= numberOfDays)
            {
                businessHoursSaved = CalcKilowattsSavedWhenWriteToDict(startTime);
                // Moves to the next midnight, clamped to dateToCalculateTo so the last span never
                // runs past the reference time.
                startTime = AdjustDate(startTime.Date.AddDays(1));
                // The measured value is the business-day minutes outside business hours, expressed
                // in hours; it is stored with the current computer count and the task's standby
                // action.
                session = new PowerSavingSession(computersCount, businessHoursSaved, task.standbyAction);
                _energySaved.Add(AdjustDate(startTime), session);
                StaticLogger.WriteInformation("NewSession from " + tmp + " to " + startTime + " with kwSaved=" + session.kilowattSaved);
                tmp = startTime;
                i++;
            }

            //saving from last dayStart to currentDateTime
            if (startTime.CompareTo(dateToCalculateTo) < 0)
            {
                // Covers the remainder when the loop ended before dateToCalculateTo; it is keyed
                // at dateToCalculateTo, the end of the span it covers.
                businessHoursSaved = CalcKilowattsSavedWhenWriteToDict(startTime);
                session = new PowerSavingSession(computersCount, businessHoursSaved, task.standbyAction);
                _energySaved.Add(dateToCalculateTo, session);
                StaticLogger.WriteInformation("NewSession from " + startTime + " to " + dateToCalculateTo + " with kwSaved=" + session.kilowattSaved);
            }

            // Publishes the extended history to the static field, so the summing methods see the
            // new sessions.
            InitializeEnergySavedData(_energySaved);
            EnergySaved<PowerSavingSession>.Save(_energySaved);
            StaticLogger.WriteInformation("Saved EnergySaved");
        }

        private static double CalcKilowattsSavedWhenWriteToDict(DateTime startTime)
        {
            double businessHoursSaved;
            // Measures the span from startTime to the next midnight, clamped to dateToCalculateTo.
            businessHoursSaved = GetNonBusinessHoursByInterval(startTime, AdjustDate(startTime.Date.AddDays(1)));
            return businessHoursSaved;
        }

        private static DateTime AdjustDate(DateTime date)
        {
            if (date.CompareTo(dateToCalculateTo) >= 0)
                date = dateToCalculateTo;
            return date;
        }

        /// <summary>
        /// Sums the kilowatts saved by sessions within numberOfDays of dateToCalculateTo, where 0
        /// means all sessions, and counts each session as at least hibernating. It needs at least
        /// one stored session, because sessions[0] throws on an empty list. The int cast truncates
        /// the total, so 12.9 becomes 12.
        /// </summary>
        internal static int CalcKilowattsSinceNDaysWhenNeedToCalcProfit(byte numberOfDays)
        {
            var sessions = energySaved.GetAllSessionsSorted();
            var lastSessionTime = DateTime.MinValue;
            PowerSavingSession session = new PowerSavingSession();
            bool calculated = false;
            double kilowattsSavedInInterval = 0;
            double toWrite = 0;
            // When the window starts at or before the earliest session, or covers everything, no
            // session straddles the window start and none needs prorating.
            if ((dateToCalculateTo.AddDays(-numberOfDays)) <= sessions[0] || numberOfDays == 0)
            {
                calculated = true;
            }
            foreach (var sessionStartDateTime in sessions)
            {
                // Uses the absolute distance in minutes, so sessions keyed after dateToCalculateTo
                // also count if they fall within the window.
                if (((dateToCalculateTo - sessionStartDateTime).Duration().TotalMinutes) < (numberOfDays * 24 * 60) || numberOfDays == 0)
                {
                    // Sessions are keyed by the end of their span, so the first one inside the
                    // window began before the window start. Only the part from the window start to
                    // its key is measured, at the session's own state if that is Hibernate or
                    // Shutdown and at Hibernate otherwise.
                    if (!calculated)
                    {
                        session = energySaved.GetDataOfSession(sessionStartDateTime);
                        if (session.powerState == PrivaLio.AgentState.PowerEnum.Hibernate || session.powerState == PrivaLio.AgentState.PowerEnum.Shutdown)
                        {
                            toWrite = CalcKilowattsSaved(GetNonBusinessHoursOfSessionWhenCalcingXDaysKwt(sessions, sessionStartDateTime, numberOfDays), session.powerState, session.computersCount);
                        }
                        else
                        {
                            toWrite = CalcKilowattsSaved(GetNonBusinessHoursOfSessionWhenCalcingXDaysKwt(sessions, sessionStartDateTime, numberOfDays), PrivaLio.AgentState.PowerEnum.Hibernate, session.computersCount);
                        }


                        calculated = true;
                    }
                    else
                    {
                        session = energySaved.GetDataOfSession(sessionStartDateTime);
                        // Hibernate and Shutdown sessions reuse their stored kilowattSaved. Other
                        // states are recomputed as if hibernating; for example, duration 5 and 3
                        // computers give 5×3×0.001×(84−1) = 1.245.
                        if (session.powerState == PrivaLio.AgentState.PowerEnum.Hibernate || session.powerState == PrivaLio.AgentState.PowerEnum.Shutdown)
                          toWrite = session.kilowattSaved;
                        else 
                            toWrite = session.duration * session.computersCount * 0.001 * (kwIdle - kwHibernate);
                    }
                    kilowattsSavedInInterval += toWrite;
                    StaticLogger.WriteInformation("Session which started at " + sessionStartDateTime.ToString() + " kilowattsSaved= " + toWrite);
                }
            }
            StaticLogger.WriteInformation("Numbers of days=" + (numberOfDays==0?"ALL":numberOfDays.ToString()) + " Kilowatts saved=" + kilowattsSavedInInterval);
           
            return (int)kilowattsSavedInInterval;
        }

        /// <summary>
        /// Uses the same window and prorating as the method above, but each session keeps its own
        /// stored power state and kilowattSaved. It also needs a non-empty history and truncates
        /// the total.
        /// </summary>
        internal static int CalcKilowattsSinceNDays(byte numberOfDays)
        {
            List<DateTime> sessions = energySaved.GetAllSessionsSorted();
            var lastSessionTime = DateTime.MinValue;
            bool calculated = false;
            double kilowattsSavedInInterval = 0, kw = 0;
            if ((dateToCalculateTo.AddDays(-numberOfDays)) <= sessions[0] || numberOfDays == 0)
            {
                calculated = true;
            }
            foreach (var sessionStartDateTime in sessions)
            {
                // Measures the distance in fractional days, which is equivalent to the minute test
                // in the method above.
                if (((dateToCalculateTo - sessionStartDateTime).Duration().TotalMinutes / (24 * 60)) < numberOfDays || numberOfDays == 0)
                {
                    if (!calculated)
                    {
                        kw = CalcKilowattsSaved(GetNonBusinessHoursOfSessionWhenCalcingXDaysKwt(sessions, sessionStartDateTime, numberOfDays), energySaved.GetDataOfSession(sessionStartDateTime).powerState, energySaved.GetDataOfSession(sessionStartDateTime).computersCount);
                        calculated = true;
                    }
                    else
                        kw = energySaved.GetDataOfSession(sessionStartDateTime).kilowattSaved;
                    kilowattsSavedInInterval += kw;
                    StaticLogger.WriteInformation("Session started at " + sessionStartDateTime.ToString() + " kilowattsSaved= " + kw);
                }
            }
            StaticLogger.WriteInformation("for " + (numberOfDays == 0 ? "ALL" : numberOfDays.ToString()) + " days: " + kilowattsSavedInInterval);

            return (int)kilowattsSavedInInterval;
        }

        /// <summary>
        /// Measures from the window start (dateToCalculateTo minus numberOfDays) to the session's
        /// key, which is the part of the straddling session that lies inside the window.
        /// </summary>
        private static double GetNonBusinessHoursOfSessionWhenCalcingXDaysKwt(List<DateTime> sessions, DateTime sessionStartDateTime, byte numberOfDays)
        {
            DateTime startTime, endTime;
            startTime = dateToCalculateTo.AddDays(-numberOfDays);
            endTime = sessionStartDateTime;
            return GetNonBusinessHoursByInterval(startTime, endTime);
        }

        /// <summary>
        /// Scales the amount by the task's kilowatt-hour cost and rounds with Math.Round's default
        /// to-even rule, so 2.5 gives 2 and 3.5 gives 4.
        /// </summary>
        internal static int GetEnergySaved(double savedPercent)
        {
            return (int)Math.Round(savedPercent * task.kilowattHourCost);
        }

        /// <summary>
        /// Uses the same rounding as GetEnergySaved, with a fixed coefficient in place of the cost.
        /// </summary>
        internal static int GetTreesSaved(double savedPercent)
        {
            return (int)Math.Round(savedPercent * Calculations.coefTree);
        }

        internal static int GetCarsTakenOffRoad(double savedPercent)
        {
            return (int)Math.Round(savedPercent * Calculations.coefCar);
        }

        /// <summary>
        /// Counts, minute by minute, the minutes on business days whose time of day falls outside
        /// [businessHoursFrom, businessHoursTo), and returns them in hours. Minutes on non-business
        /// days are skipped rather than counted. The walk goes forward from startDateTime for the
        /// absolute length of the span. Example: on a business day with hours 09:00–17:00, the span
        /// 08:00–10:00 counts the 60 minutes 08:00–08:59, giving 1.0.
        /// </summary>
        internal static double GetNonBusinessHoursByInterval(DateTime startDateTime, DateTime endDateTime)
        {
            if (dateToCalculateTo == DateTime.MinValue || startDateTime == DateTime.MinValue)
            {
                return 0;
            }

            TimeSpan timeSpan = (endDateTime - startDateTime).Duration();
            DateTime tmpStartTime = startDateTime;
            int kilowattsSaved = 0;
            // The cast truncates the span to whole minutes; any leftover fraction is checked after
            // the loop.
            int minutesSaved = (int)timeSpan.TotalMinutes;
            for (int i = 0; i < minutesSaved; ++i)
            {
                if (IsBusinessDay(tmpStartTime.DayOfWeek) && IsBusinessHour(tmpStartTime))
                {
                    kilowattsSaved++;
                }
                else if (!IsBusinessDay(tmpStartTime.DayOfWeek))
                {
                    // Jumps to the next midnight; i grows by the skipped minutes less one, because
                    // the for statement adds the last one. From 22:30 the jump is 90 minutes, so i
                    // grows by 89 here and by 1 in the loop.
                    DateTime skippedFrom = tmpStartTime;
                    tmpStartTime = tmpStartTime.Date.AddDays(1);
                    i += (int)(tmpStartTime - skippedFrom).TotalMinutes - 1;
                    // Stops once the jump reaches or passes the end, so nothing after endDateTime
                    // is counted.
                    if (tmpStartTime.CompareTo(endDateTime) >= 0)
                    {

                        break;
                    }
                    else continue;
                }

                tmpStartTime = tmpStartTime.AddMinutes(1);
            }

            // When the span had a fractional minute, for example 90.5 minutes, the loop stops at
            // start+90 and this checks that last partial minute.
            if (tmpStartTime.CompareTo(endDateTime) < 0)
            {
                if (IsBusinessDay(tmpStartTime.DayOfWeek) && IsBusinessHour(tmpStartTime))
                    kilowattsSaved++;
            }

            // Logs the count as hours and minutes, so 75 minutes appears as 1:15:00.
            StaticLogger.WriteInformation("Starting at "
                + startDateTime.ToString() + " and ending at "
                + endDateTime.ToString() + " there were "
                + kilowattsSaved / 60 + ":"
                + (kilowattsSaved - (kilowattsSaved / 60) * 60)
                + ":00 of non business hours");

            return kilowattsSaved / (double)60;
        }

        /// <summary>
        /// Accepts three-letter English weekday abbreviations after trimming. Anything else is
        /// parsed as a date with Convert.ToDateTime, which throws if the string cannot be parsed.
        /// </summary>
        private static DayOfWeek ConvertDateToDayOfWeek(string s)
        {
            switch (s.Trim())
            {
                case "Mon": return DayOfWeek.Monday;
                case "Tue": return DayOfWeek.Tuesday;
                case "Wed": return DayOfWeek.Wednesday;
                case "Thu": return DayOfWeek.Thursday;
                case "Fri": return DayOfWeek.Friday;
                case "Sat": return DayOfWeek.Saturday;
                case "Sun": return DayOfWeek.Sunday;
            }
            return Convert.ToDateTime(s).DayOfWeek;
        }

        /// <summary>
        /// Returns true when any configured entry maps to dateDay; an empty list makes no day a
        /// business day.
        /// </summary>
        private static bool IsBusinessDay(DayOfWeek dateDay)
        {
            foreach (var businessDay in Calculations.businessDaysArray)
            {
                if (dateDay == Calculations.ConvertDateToDayOfWeek(businessDay))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true when the time of day lies outside [businessHoursFrom, businessHoursTo) and
        /// false inside it; only the time-of-day parts of the task values are compared.
        /// </summary>
        private static bool IsBusinessHour(DateTime date)
        {
            var result = false;

            if (date.TimeOfDay.CompareTo(task.businessHoursFrom.TimeOfDay) >= 0 && date.TimeOfDay.CompareTo(task.businessHoursTo.TimeOfDay) < 0)
            {
                result = true;
            }
            if (!result) return true;
            return false;
        }


        /// <summary>
        /// Used by CalcAndSaveKilowattsSavedToday when the file could not be loaded or holds no
        /// session; the explanatory message is carried in the inner exception.
        /// </summary>
        static void ThrowException()
        {
            Exception ex = new Exception();
            Exception reason = new Exception("Looks like the first run, so it's not an error");
            ex = new Exception("LastSession.TimeStart is empty in EnergySaved.xml", reason);
            throw ex;
        }
    }
}
