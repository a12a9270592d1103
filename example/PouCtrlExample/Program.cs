/*
 * Builds a week of compliance days, shows them in a PouCtrl on a form, and prints the control's
 * selection, waveform and oximetry events to the console. Main sets the control's options and
 * fills Days through the Day helper. It then adds blower sessions to one day, wires the handlers
 * and calls InitUI once every day is in place. Finally it sizes the form to the control and runs
 * it.
 */
namespace Zentevik.Obtedex.ActiveReports.Example
{
    using System;
    using System.Windows.Forms;
    using Zentevik.Obtedex.ActiveReports.DataContainers;
    using Zentevik.Obtedex.ActiveReports.WinControls;

    /// <summary>
    /// A calling program: a form holding a PouCtrl filled with a week of days.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            PouCtrl pou = new PouCtrl();
            pou.CheckboxVisible = true;
            pou.WaveIconColumnVisible = true;
            pou.OximetryIconColumnVisible = true;
            pou.Width = 1680;

            DateTime monday = new DateTime(2026, 11, 30);
            pou.Days.Add(Day(monday, 0, 22, 8, SessionType.Normal));
            // Two and a half hours from 23:00 run past midnight, so this session ends at 01:30 the
            // next morning.
            pou.Days.Add(Day(monday.AddDays(1), 0, 23, 2.5, SessionType.Normal));
            // Zero hours makes the helper add no session, so this day and the next carry only
            // their flags.
            pou.Days.Add(Day(monday.AddDays(2), DayFlags.NoData, 0, 0, SessionType.Normal));
            pou.Days.Add(Day(monday.AddDays(3), DayFlags.PhonedInCompliance, 0, 0, SessionType.Normal));
            pou.Days.Add(Day(monday.AddDays(4), DayFlags.CentralClock, 21.5, 7, SessionType.Normal));
            pou.Days.Add(Day(monday.AddDays(5), DayFlags.OximetrySession, 22.5, 7, SessionType.Normal));
            pou.Days.Add(Day(monday.AddDays(6), DayFlags.ReadOnly | DayFlags.Selected, 23, 6, SessionType.Normal));

            // Blower pseudo-sessions 3 seconds apart, drawn as one bar.
            POUDay pseudo = pou.Days[5];
            // The pseudo sessions run from 21:00 to 22:30 and end as this day's 22:30 therapy
            // session begins. The second one starts 3 seconds after the first ends.
            DateTime start = pseudo.Date.AddHours(21);
            pseudo.Sessions.Add(new ComplianceSession(start, start.AddMinutes(50), SessionType.Pseudo));
            pseudo.Sessions.Add(new ComplianceSession(start.AddMinutes(50).AddSeconds(3), start.AddHours(1.5), SessionType.Pseudo));

            pou.OnSelectionChanged += (sender, e) => Console.WriteLine("Selection changed: {0:d} selected {1}", e.Day.Date, e.Day.Selected);
            pou.OnWaveClicked += (sender, e) => Console.WriteLine("Waveform report asked for {0:d}", e.Day.Date);
            pou.OnOximetryClicked += (sender, e) => Console.WriteLine("Oximetry report asked for {0:d}", e.Day.Date);

            Form form = new Form();
            form.Text = "PouCtrl example";
            form.Controls.Add(pou);
            // InitUI is called after all days are added and the control is on the form, and the
            // form's ClientSize is copied from the control only afterwards.
            pou.InitUI();
            form.ClientSize = pou.Size;
            Application.Run(form);
        }

        static POUDay Day(DateTime date, DayFlags flags, double startHour, double hours, SessionType type)
        {
            POUDay day = new POUDay(date);
            day.Flags = flags;
            // Hours of zero or less leave Sessions empty; startHour is an offset from the day's
            // midnight and may pass 24.
            if( hours > 0 )
            {
                DateTime start = date.AddHours(startHour);
                day.Sessions.Add(new ComplianceSession(start, start.AddHours(hours), type));
            }
            return day;
        }
    }
}
