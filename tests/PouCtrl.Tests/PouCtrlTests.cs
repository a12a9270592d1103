/*
 * Exercises PouCtrl as a calling program would. Each test builds POUDay objects with the Session
 * and Day helpers, then passes them to Chart, which fixes the width, adds the days and calls
 * InitUI. It then reads what the inner DataGridView shows. Cells are read through FormattedValue,
 * which raises CellFormatting, so handlers attached after InitUI still see each cell's colors.
 * Pixels of the Sessions image and icons are sampled to check drawing, and user input is simulated
 * by calling the grid's protected handlers through reflection.
 */
namespace Zentevik.Obtedex.ActiveReports.WinControls.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Globalization;
    using System.Reflection;
    using System.Windows.Forms;
    using Xunit;
    using Zentevik.Obtedex.ActiveReports.DataContainers;

    /// <summary>
    /// One test a job of PouCtrl, driven as a calling program and its grid drive it,
    /// then the rules that the jobs rest on.
    /// </summary>
    public class PouCtrlTests
    {
        static readonly DateTime Saturday = new DateTime(2026, 12, 5);
        static readonly DateTime Monday = new DateTime(2026, 12, 7);

        static ComplianceSession Session(DateTime date, double fromHour, double hours, SessionType type)
        {
            DateTime start = date.AddHours(fromHour);
            return new ComplianceSession(start, start.AddHours(hours), type);
        }

        static POUDay Day(DateTime date, DayFlags flags, params ComplianceSession[] sessions)
        {
            POUDay day = new POUDay(date);
            day.Flags = flags;
            foreach( ComplianceSession session in sessions )
            {
                day.Sessions.Add(session);
            }
            return day;
        }

        static PouCtrl Chart(PouCtrl pou, params POUDay[] days)
        {
            // A fixed width keeps the pixel positions sampled by the tests stable from run to run.
            pou.Width = 1700;
            foreach( POUDay day in days )
            {
                pou.Days.Add(day);
            }
            pou.InitUI();
            return pou;
        }

        static DataGridView Grid(PouCtrl pou)
        {
            // The tests expect the grid to be the control's first child.
            return (DataGridView)pou.Controls[0];
        }

        static object Shown(PouCtrl pou, string column, int row)
        {
            return Grid(pou)[column, row].FormattedValue;
        }

        static Color DayPixel(PouCtrl pou, int row, int x)
        {
            // Samples the Sessions image at height 8, across the drawn bars.
            return ((Bitmap)Shown(pou, "Sessions", row)).GetPixel(x, 8);
        }

        static ComplianceSession[] Blower(double gapSeconds)
        {
            // Five blower sessions of 20 s: each alone is under a pixel, merged they make a bar.
            ComplianceSession[] sessions = new ComplianceSession[5];
            for( int i = 0; i < sessions.Length; i++ )
            {
                // Start hours step by twenty seconds plus the gap, so each session ends gapSeconds
                // before the next. With a gap of 3 they start at 0, 23, 46, 69 and 92 seconds past
                // 20:00 and end 112 seconds past it.
                sessions[i] = Session(Monday, 20 + i * (20 + gapSeconds) / 3600, 20 / 3600.0, SessionType.Pseudo);
            }
            return sessions;
        }

        static void Raise(DataGridView grid, string method, object args)
        {
            // The method is found by name among DataGridView's non-public instance methods and
            // invoked with the event args, as if the user had acted.
            typeof(DataGridView).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(grid, new object[] { args });
        }

        /// <summary>
        /// Row 0 carries the flag under test and row 1 only the other flag. The icon must be opaque
        /// on row 0, transparent on row 1, and carry the tool tip. Both events feed one list, so
        /// clicking both rows must yield exactly the flagged day once.
        /// </summary>
        static void AssertIconAsksForItsReport(string column, DayFlags flag, DayFlags otherFlag, string toolTip)
        {
            POUDay day = Day(Monday, flag);
            PouCtrl pou = Chart(new PouCtrl(), day, Day(Monday, otherFlag));
            List<POUDay> clicked = new List<POUDay>();
            pou.OnWaveClicked += (sender, e) => clicked.Add(e.Day);
            pou.OnOximetryClicked += (sender, e) => clicked.Add(e.Day);
            DataGridView grid = Grid(pou);

            Assert.Equal(255, ((Bitmap)Shown(pou, column, 0)).GetPixel(8, 8).A);
            Assert.Equal(0, ((Bitmap)Shown(pou, column, 1)).GetPixel(8, 8).A);
            Assert.Equal(toolTip, grid[column, 0].ToolTipText);
            Raise(grid, "OnCellClick", new DataGridViewCellEventArgs(grid.Columns[column].Index, 0));
            Raise(grid, "OnCellClick", new DataGridViewCellEventArgs(grid.Columns[column].Index, 1));
            Assert.Equal(new[] { day }, clicked);
        }

        static bool IsDark(Color c)
        {
            return c.A == 255 && c.R < 64 && c.G < 64 && c.B < 64;
        }

        [Fact]
        public void ChartShowsOneRowADayWithDateTotalAndRedShortDays()
        {
            POUDay saturday = Day(Saturday, 0, Session(Saturday, 22, 4.5, SessionType.Normal), Session(Saturday, 21, 0.75, SessionType.Pseudo));
            POUDay monday = Day(Monday, 0, Session(Monday, 23, 1, SessionType.Normal));
            PouCtrl pou = Chart(new PouCtrl(), saturday, monday);
            Dictionary<int, Color> colors = new Dictionary<int, Color>();
            // Keyed by row, each entry holds the ForeColor of the last cell formatted in that row;
            // the Shown calls below fill it.
            Grid(pou).CellFormatting += (sender, e) => colors[e.RowIndex] = e.CellStyle.ForeColor;

            Assert.Equal(2, Grid(pou).Rows.Count);
            // The Saturday row shows its weekday name, index 6 of DayNames, and the Monday row its
            // short date.
            Assert.Equal(DateTimeFormatInfo.CurrentInfo.DayNames[6], Shown(pou, "Date", 0));
            Assert.NotEqual(Color.Red, colors[0]);
            Assert.Equal(Monday.ToShortDateString(), Shown(pou, "Date", 1));
            Assert.Equal(Color.Red, colors[1]);
            // The total reads therapy over blower time: 4.5 hours shows as 4:30 and 0.75 hours as
            // 0:45.
            Assert.Equal("4:30/0:45", Shown(pou, "Total", 0));
        }

        [Fact]
        public void SessionsStandUnderTheirHoursFromStartHourAndCloseBlowerSessionsMerge()
        {
            POUDay day = Day(Monday, 0, Blower(3));
            day.Sessions.Add(Session(Monday, 25, 2, SessionType.Normal));
            PouCtrl pou = Chart(new PouCtrl(), day);

            Assert.True(IsDark(DayPixel(pou, 0, 790)));
            Assert.True(IsDark(DayPixel(pou, 0, 890)));
            Assert.False(IsDark(DayPixel(pou, 0, 770)));
            Assert.False(IsDark(DayPixel(pou, 0, 910)));
            // Pixel 481 is expected opaque only while the five blower sessions are merged into one
            // bar.
            Assert.Equal(255, DayPixel(pou, 0, 481).A);

            // A repaint formats the cell anew: the image it replaces is released, not left to pile up.
            Image painted = (Image)Shown(pou, "Sessions", 0);
            Shown(pou, "Sessions", 0);
            Assert.Throws<ArgumentException>(() => painted.Width);
        }

        [Fact]
        public void BlowerSessionsMergeOnlyWithinFiveSecondsAndNotWhenAskedNotTo()
        {
            // A PouCtrl built with false leaves the 3-second gaps unmerged, so that pixel stays
            // transparent.
            Assert.Equal(0, DayPixel(Chart(new PouCtrl(false), Day(Monday, 0, Blower(3))), 0, 481).A);
            // A 6-second gap is over the merge limit, so the same pixel stays transparent with the
            // default control.
            Assert.Equal(0, DayPixel(Chart(new PouCtrl(), Day(Monday, 0, Blower(6))), 0, 481).A);
        }

        [Fact]
        public void RowsAndBlowerBarsAreRedUnderMinTherapyHoursByTherapyOrBlowerTime()
        {
            POUDay shortTherapy = Day(Monday, 0, Session(Monday, 23, 1, SessionType.Normal), Session(Monday, 17, 5, SessionType.Pseudo));
            foreach( bool byBlower in new[] { false, true } )
            {
                PouCtrl pou = new PouCtrl();
                pou.ReportComplianceByBlowerTime = byBlower;
                Chart(pou, shortTherapy);
                Color color = Color.Empty;
                // The handler keeps only the last formatted cell's ForeColor. The Shown call that
                // reads Total runs last, so color holds the Total cell's color when compared.
                Grid(pou).CellFormatting += (sender, e) => color = e.CellStyle.ForeColor;
                Color bar = DayPixel(pou, 0, 400);

                Assert.Equal("1:00/5:00", Shown(pou, "Total", 0));
                // Counted by therapy, the day's 1 hour is short and turns red. Counted by blower,
                // its 5 hours do not.
                Assert.Equal(!byBlower, color == Color.Red);
                Assert.Equal(!byBlower, bar.R > bar.G);
            }
        }

        [Fact]
        public void DaysWithoutSessionsShowTheirLabelAndAnUnknownTotal()
        {
            PouCtrl pou = Chart(new PouCtrl(),
                Day(Monday, DayFlags.NoData),
                Day(Monday, DayFlags.PhonedInCompliance),
                Day(Monday, DayFlags.ComplianceAegis),
                Day(Monday, DayFlags.PhonedInCompliance, Session(Monday, 23, 6, SessionType.Normal)));

            // Rows 0 to 2 have no sessions and must show an unknown total and an opaque label
            // pixel near the left edge.
            for( int row = 0; row < 3; row++ )
            {
                Assert.Equal("--:--", Shown(pou, "Total", row));
                Assert.Equal(255, DayPixel(pou, row, 3).A);
            }
            Assert.Equal("6:00/0:00", Shown(pou, "Total", 3));
            // The phoned-in day with a session shows its total instead, and that label pixel stays
            // transparent.
            Assert.Equal(0, DayPixel(pou, 3, 3).A);
        }

        [Fact]
        public void CheckingADaySelectsItRaisesTheEventAndStrikesItThrough()
        {
            POUDay day = Day(Monday, 0, Session(Monday, 23, 6, SessionType.Normal));
            POUDay readOnly = Day(Monday, DayFlags.ReadOnly);
            PouCtrl pou = new PouCtrl();
            pou.CheckboxVisible = true;
            List<POUDay> changed = new List<POUDay>();
            pou.OnSelectionChanged += (sender, e) => changed.Add(e.Day);
            using( Form form = new Form() )
            {
                form.Controls.Add(Chart(pou, day, readOnly));
                form.Show();
                DataGridView grid = Grid(pou);
                // The check cell is made current first so the content click and dirty state apply
                // to it.
                grid.CurrentCell = grid["Check", 0];
                Raise(grid, "OnCellContentClick", new DataGridViewCellEventArgs(0, 0));
                // Mono's grid never marks the clicked cell dirty: do its part as .NET does.
                typeof(DataGridView).GetField("isCurrentCellDirty", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(grid, true);
                // Raising the dirty-state change is expected to commit the check box value, select
                // the day and raise OnSelectionChanged once.
                Raise(grid, "OnCurrentCellDirtyStateChanged", EventArgs.Empty);

                Assert.Equal(new[] { day }, changed);
                Assert.True(day.Selected);
                Assert.Equal(DayFlags.Selected, day.Flags & DayFlags.Selected);
                // A dark pixel at 100 on the checked row is the strike-through drawn over the
                // selected day.
                Assert.True(IsDark(DayPixel(pou, 0, 100)));
                pou.GetImage().Dispose();
                // The read-only day's check cell must be read-only, so its selection can't be
                // changed.
                Assert.True(grid["Check", 1].ReadOnly);
            }
        }

        [Fact]
        public void AClickOnACentralClockDaysWaveIconAsksForItsWaveform()
        {
            AssertIconAsksForItsReport("Wave", DayFlags.CentralClock, DayFlags.OximetrySession, "Waveform report available");
        }

        [Fact]
        public void AClickOnAnOximetryDaysIconAsksForItsOximetry()
        {
            AssertIconAsksForItsReport("Oximetry", DayFlags.OximetrySession, DayFlags.CentralClock, "Oximetry report available");
        }

        [Fact]
        public void GetImageHoldsTheGridOfDays()
        {
            PouCtrl pou = Chart(new PouCtrl(), Day(Monday, 0, Session(Monday, 25, 2, SessionType.Normal)));
            using( Form form = new Form() )
            {
                form.Controls.Add(pou);
                form.Show();
                // The cell's on-screen rectangle locates the Sessions cell within the control's
                // captured image.
                Rectangle cell = Grid(pou).GetCellDisplayRectangle(Grid(pou).Columns["Sessions"].Index, 0, false);
                using( Bitmap image = (Bitmap)pou.GetImage() )
                {
                    Assert.Equal(pou.ClientSize, image.Size);
                    // The captured image must show the same bar as the cell, sampled 840 pixels in
                    // at mid-height.
                    Assert.True(IsDark(image.GetPixel(cell.X + 840, cell.Y + cell.Height / 2)));
                }
            }
        }

        [Fact]
        public void ResetEmptiesTheDaysAndTheGrid()
        {
            PouCtrl pou = Chart(new PouCtrl(), Day(Monday, 0), Day(Saturday, 0));
            // Reset is expected to clear both the Days list and the grid rows already built by
            // InitUI.
            pou.Reset();

            Assert.Empty(pou.Days);
            Assert.Equal(0, Grid(pou).Rows.Count);
        }
    }
}
