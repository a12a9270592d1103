/*
 * A WinForms user control that shows one row per day in a DataGridView: a checkbox, a date label,
 * a timeline image of that day's sessions, the therapy and blower totals, and wave and oximetry
 * icons. Callers add POUDay items to Days, set the layout properties, and then call InitUI, which
 * adds one empty grid row per day. The rows hold no bound data: dgv_CellFormatting looks up
 * days[e.RowIndex] and builds each cell value when it is formatted. The timeline is drawn through
 * GetDayImage, DrawSessions, DrawSession and EncodeSession. The control's own Paint draws the hour
 * axis under the grid, lined up with the Sessions column and shifted by StartHour. Checkbox edits
 * are written back to the POUDay and raised as OnSelectionChanged, and clicks on icon cells raise
 * OnWaveClicked or OnOximetryClicked.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using Zentevik.Obtedex.ActiveReports.DataContainers;
using Zentevik.Obtedex.ActiveReports.WinControls.Properties;
using System.Reflection;
using Zentevik.Obtedex.ActiveReports.WinControls;

namespace Zentevik.Obtedex.ActiveReports.WinControls
{
    /// <summary>
    /// Compliance Control
    /// </summary>
    /// 
    public class PouCtrl : UserControl
    {
        /// <summary>
        /// Selection Event Handler
        /// </summary>
        public delegate void SelectionChanged(object sender, SelectionChangedArgs e);

        /// <summary>
        /// Waveform Event Handler
        /// </summary>
        public delegate void WaveClicked(object sender, WaveClickedArgs e);

        /// <summary>
        /// Oximetry Event Handler
        /// </summary>
        public delegate void OximetryClicked(object sender, OximetryClickedArgs e);

        /// <summary>
        /// This runs in the static initializer, whose declaring type is PouCtrl. The static GetType
        /// below returns it.
        /// </summary>
        static readonly Type pouType = MethodBase.GetCurrentMethod().DeclaringType;
        /// <summary>
        /// Index i of this list matches grid row i. Every grid handler reads days[rowIndex], so the
        /// list and the rows must be cleared and rebuilt together (Reset, then InitUI).
        /// </summary>
        IList<POUDay> days;
        /// <summary>
        /// The clock hour shown at the left edge of each timeline. EncodeSession subtracts it from
        /// session starts, and Paint adds it back to the axis labels.
        /// </summary>
        private int startHour;
        /// <summary>
        /// The threshold in hours. A day whose chosen total falls below it gets red cell text and
        /// red pseudo-session bars.
        /// </summary>
        private int minTherapyHours;
        /// <summary>
        /// Paint labels every hour that is a multiple of this value and gives the other hours short
        /// ticks. Paint takes the hour modulo this value, so it must be at least 1.
        /// </summary>
        private int hourSkipper;
        /// <summary>
        /// The pixel width of each timeline bitmap and of the Sessions column. At 1440 one pixel
        /// equals one minute.
        /// </summary>
        private int dayWidth;
        /// <summary>
        /// The pixel height of each timeline bitmap. CreateRows and DrawSession switch their insets
        /// at values above 15.
        /// </summary>
        private int dayHeight;
        /// <summary>
        /// When true, the threshold checks use BlowerTotal instead of TherapyTotal.
        /// </summary>
        private bool reportComplianceByBlowerTime;

        //membership indicating if the blower psuedosessions should be merged together
        bool shouldCombinePseudoSessions;

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Columns are looked up by name ("Check", "Date", "Sessions", "Total", "Wave", "Oximetry")
        /// throughout, so those names must match the designer setup.
        /// </summary>
        private System.Windows.Forms.DataGridView dgv;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Check;
        private System.Windows.Forms.DataGridViewTextBoxColumn Date;
        private System.Windows.Forms.DataGridViewImageColumn Sessions;
        private System.Windows.Forms.DataGridViewTextBoxColumn Total;
        private System.Windows.Forms.DataGridViewImageColumn Wave;
        private System.Windows.Forms.DataGridViewImageColumn Oximetry;

        /// <summary>
        /// Selection changed
        /// </summary>
        public event SelectionChanged OnSelectionChanged;

        /// <summary>
        /// Waveform requested
        /// </summary>
        public event WaveClicked OnWaveClicked;

        /// <summary>
        /// Oximetry requested
        /// </summary>
        public event OximetryClicked OnOximetryClicked;

        /// <summary>
        /// Constructor
        /// </summary>
        public PouCtrl()
            : this(true)
        {
        }


        /// <summary>
        /// Constructor
        /// </summary>
        public PouCtrl(bool shouldCombinePseudoSessions)
        {
            // Localized strings such as NoDataAvailable then follow the culture of the thread that
            // builds the control.
            Resources.Culture = System.Globalization.CultureInfo.CurrentCulture;

            // This must run before the lines below, which use dgv.
            InitializeComponent();

            days = new List<POUDay>();

            // These defaults match the DefaultValue attributes on the matching properties.
            startHour = 12;
            minTherapyHours = 4;
            hourSkipper = 1;
            // 1440 is the number of minutes in a day, so DrawSession's pixels-per-minute factor
            // starts at 1.
            dayWidth = 1440;
            dayHeight = 15;

            // CheckForIllegalCrossThreadCalls is a static Control property, so this setting
            // applies to every control in the process.
            CheckForIllegalCrossThreadCalls = false;
            dgv.AlternatingRowsDefaultCellStyle.BackColor = Color.WhiteSmoke;

            // BackColorChanged is already wired in InitializeComponent, so this also copies white
            // into the grid background, replacing the designer's pink.
            BackColor = Color.White;

            // DrawSessions reads this flag to choose between merging adjacent pseudo sessions and
            // drawing each one separately.
            this.shouldCombinePseudoSessions = shouldCombinePseudoSessions;
        }


        /// <summary>
        /// Scrollbar visibility
        /// </summary>
        [
        Category("Layout"),
        DefaultValue(false),
        Description("Scrollbar Visible")
        ]
        public bool ScrollbarVisible
        {
            get
            {
                // This reports true only when the setting is exactly Vertical; Horizontal or Both
                // read as false.
                return (dgv.ScrollBars == ScrollBars.Vertical);
            }
            set
            {
                // With ScrollBars.None, InitUI later resizes the grid and the control to fit every
                // row.
                dgv.ScrollBars = value ? ScrollBars.Vertical : ScrollBars.None;
                Invalidate();
            }
        }

        /// <summary>
        /// Checkbox visibility
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(false),
        Description("Checkbox Visible")
        ]
        public bool CheckboxVisible
        {
            get { return dgv.Columns["Check"].Visible; }
            set
            {
                // Paint's axis origin includes the Check width only while the column is visible,
                // so the axis must be redrawn.
                dgv.Columns["Check"].Visible = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Wave icon visibility
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(false),
        Description("WaveIconColumn Visible")
        ]
        public bool WaveIconColumnVisible
        {
            get { return dgv.Columns["Wave"].Visible; }
            set
            {
                dgv.Columns["Wave"].Visible = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Oximetry icon visibility
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(false),
        Description("OximetryIconColumn Visible")
        ]
        public bool OximetryIconColumnVisible
        {
            get { return dgv.Columns["Oximetry"].Visible; }
            set
            {
                dgv.Columns["Oximetry"].Visible = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Day Width
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(1440),
        Description("Day Width")
        ]
        public int DayWidth
        {
            get { return dayWidth; }
            set
            {
                dayWidth = value;
                // The column width is kept equal to the bitmap width so the Sessions image fills
                // its cell. Timelines built before the change keep their old width until the cell
                // is formatted again.
                dgv.Columns["Sessions"].Width = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Type of this control
        /// </summary>
        public static new Type GetType()
        {
            return pouType;
        }

        /// <summary>
        /// Day Height
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(15),
        Description("Day Height")
        ]
        public int DayHeight
        {
            get { return dayHeight; }
            set
            {
                // Row heights are fixed in CreateRows, so set this before InitUI.
                dayHeight = value;

                // The padding is only ever added here. Setting a later value of 15 or less leaves
                // it in place.
                if( value > 15 )
                {
                    dgv.Columns["Sessions"].DefaultCellStyle.Padding = new Padding(0, 1, 0, 1);
                }
            }
        }

        /// <summary>
        /// Skips x number of hours
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(1),
        Description("Hour Skipper")
        ]
        public int HourSkipper 
        {
            get { return hourSkipper; }
            // No redraw is triggered. Paint uses the new value at the next repaint.
            set { hourSkipper = value; }
        }

        /// <summary>
        /// starts releative to startHour
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(12),
        Description("Start hour")
        ] 
        public int StartHour
        {
            get { return startHour; }
            // No redraw is triggered. Images and axis labels pick up the new value when next
            // formatted or painted.
            set { startHour = value; }
        }

        /// <summary>
        /// min threshold
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(4),
        Description("Minimum therapy hours")
        ] 
        public int MinTherapyHours
        {
            get { return minTherapyHours; }
            // The new value takes effect only when cells are formatted again or a session bar is
            // redrawn.
            set { minTherapyHours = value; }
        }

        /// <summary>
        /// Method used to report compliance
        /// </summary>
        [
        Category("Behavior"),
        DefaultValue(false),
        Description("Reporting compliance by blower time")
        ]
        public bool ReportComplianceByBlowerTime
        {
            get { return reportComplianceByBlowerTime; }
            // As with MinTherapyHours, the new value takes effect only when cells are formatted
            // again.
            set { reportComplianceByBlowerTime = value; }
        }

        /// <summary>
        /// Initialize Widget for display
        /// </summary>
        public void InitUI() 
        {
            // CreateRows appends one row per day to any rows already present. Call Reset before
            // running this again so the rows do not outnumber days.
            CreateRows();

            int height = 0;
            foreach( DataGridViewRow row in dgv.Rows )
            {
                height += row.Height;
            }

            // The grid is sized only when it has no scrollbar. The extra FontHeight + 10 holds the
            // axis that Paint draws below the grid, the same margin PouCtrl_Resize subtracts, so
            // the resize this triggers keeps dgv.Height equal to the row total.
            if( dgv.ScrollBars == ScrollBars.None )
            {
                dgv.Height = height;
                Height = height + FontHeight + 10;
            }

            // This leaves one pixel for the control's border.
            dgv.Width = Width - 1;
        }

        private void DumpPou()
        {
            foreach( POUDay day in Days )
            {
                foreach( ComplianceSession session in day.Sessions )
                {
                }
            }
        }

        /// <summary>
        /// Create an image from the control
        /// </summary>
        /// <returns>The image</returns>
        public Image GetImage()
        {
            // The caller owns the returned bitmap.
            Bitmap result;

            result = new Bitmap(ClientRectangle.Width, ClientRectangle.Height);

            // This keeps highlighted cells out of the captured image.
            dgv.ClearSelection();
            // The control is drawn first, which produces the background and hour axis. The grid is
            // then drawn over it at its own bounds inside the client area.
            DrawToBitmap(result, ClientRectangle);
            dgv.DrawToBitmap(result, dgv.Bounds);

            return result;
        }


        /// <summary>
        /// Days
        /// </summary>
        [ Browsable(false) ]
        public IList<POUDay> Days
        {
            // This returns the live list, not a copy. Items added after InitUI get no grid row
            // until Reset and InitUI run again.
            get { return days; }
        }

        void CreateRows() 
        {
            foreach( POUDay day in days ) 
            {
                int idx = dgv.Rows.Add();

                // Taller days use their exact height, together with the padding set in DayHeight.
                // Smaller days get 2 extra pixels, so the default of 15 gives 17-pixel rows.
                if( dayHeight > 15 )
                {
                    dgv.Rows[idx].Height = dayHeight;
                }
                else
                {
                    dgv.Rows[idx].Height = dayHeight + 2;
                }
            }

        }

        Image GetDayImage(POUDay day)
        {
            // A new bitmap is made on every call. dgv_CellFormatting keeps it in the cell's Tag
            // and disposes it when the next one replaces it.
            Bitmap result = new Bitmap(dayWidth, dayHeight);
            Graphics g = Graphics.FromImage(result);
            g.Clear(Color.Transparent);

            // The hour spacing is rounded to whole pixels. For example, 1440 gives 60 and 1000
            // gives 42 (41.67 rounded), so on a width of 1000 the dotted lines fall at 0, 42, …
            // 966 and drift from the true hour positions.
            int hourWidth = (int)Math.Round((dayWidth / 24f), MidpointRounding.AwayFromZero);

            Pen pen = new Pen(Color.LightGray);
            // One pixel drawn, six skipped, which gives a dotted line.
            pen.DashPattern = new float[] { 1, 6 };

            for( int a = 0; a < dayWidth; a += hourWidth )
            {
                g.DrawLine(pen, a, 0, a, dayHeight);
            }

            // The loop stops short of the right edge, so the last pixel column is closed off here.
            g.DrawLine(pen, dayWidth - 1, 0, dayWidth - 1, dayHeight);

            if( pen != null )
            {
                pen.Dispose();
            }

            // Sessions are drawn after the gridlines so the bars cover them.
            DrawSessions(g, day);

            // The three overlays each fill the whole image and apply only to days with no
            // sessions. If a day carries more than one flag, the last one drawn wins:
            // ComplianceAegis over PhonedInCompliance over NoData.
            if( ( day.Flags & DayFlags.NoData ) == DayFlags.NoData && day.Sessions.Count == 0 )
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                string Lable = Resources.NoDataAvailable;
                Rectangle rect = new Rectangle(0, 0, dayWidth, dayHeight);
                Brush b = new LinearGradientBrush(rect, Color.WhiteSmoke, Color.DarkGray, LinearGradientMode.BackwardDiagonal);
                g.FillRectangle(b, rect);

                if( b != null )
                {
                    b.Dispose();
                }

                g.DrawString(Lable, Font, Brushes.Black, rect, format);
            }

            if( ( day.Flags & DayFlags.PhonedInCompliance ) == DayFlags.PhonedInCompliance && day.Sessions.Count == 0 )
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                string Lable = Resources.PhonedInCompliance;
                Rectangle rect = new Rectangle(0, 0, dayWidth, dayHeight);
                Brush b = new LinearGradientBrush(rect, Color.White, Color.WhiteSmoke, LinearGradientMode.BackwardDiagonal);
                g.FillRectangle(b, rect);

                if( b != null )
                {
                    b.Dispose();
                }

                g.DrawString(Lable, Font, Brushes.Black, rect, format);
            }

            if( ( day.Flags & DayFlags.ComplianceAegis ) == DayFlags.ComplianceAegis && day.Sessions.Count == 0 )
            {
                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                string Lable = Resources.VIC90;
                Rectangle rect = new Rectangle(0, 0, dayWidth, dayHeight);
                Brush b = new LinearGradientBrush(rect, Color.White, Color.WhiteSmoke, LinearGradientMode.BackwardDiagonal);
                g.FillRectangle(b, rect);

                if( b != null )
                {
                    b.Dispose();
                }

                g.DrawString(Lable, Font, Brushes.Black, rect, format);
            }

            if( ( day.Flags & DayFlags.Selected ) == DayFlags.Selected )
            {
                // For the default height of 15, dividingLine is 7, so the line is drawn at y = 8.
                // It works with the strikeout font set in dgv_CellFormatting.
                int dividingLine = dayHeight / 2;
                g.DrawLine(Pens.Black, 0, dividingLine + 1, dayWidth, dividingLine + 1);
            }

            if( g != null )
            {
                // Only the Graphics is released here. The bitmap goes back to the caller.
                g.Dispose();
            }

            return result;
        }

        void DrawSessions(Graphics g, POUDay day)
        {
            //draw "normal" sessions
            IList<ComplianceSession> normalSessions = day.Sessions.Where(session => (session.Type == SessionType.Normal)).ToList();

            foreach (ComplianceSession ses in normalSessions)
            {
                DrawSession(g, ses, day);
            }

            //draw Pseudo sessions (groupings of smaller pseudosessions)
            if (shouldCombinePseudoSessions)
            {
                // The original order is kept. FindPsuedoSessions compares only neighbouring items,
                // so the merge relies on the sessions being ordered by start time.
                IList<ComplianceSession> pseudoSessions = day.Sessions.Where(session => (session.Type == SessionType.Pseudo)).ToList();

                //for each large grouping of pseudo sessions, draw each grouping as a single large pseudosession 
                foreach( IList<ComplianceSession> consolidatedPseudoSessions in FindPsuedoSessions( pseudoSessions ) )
                {
                    // A group that spans several sessions is drawn as one bar from the first start
                    // to the last end, with one duration label. An empty group, produced when
                    // there are no pseudo sessions, draws nothing.
                    if( consolidatedPseudoSessions.Count > 1 )
                    {
                        ComplianceSession combinedSession = new ComplianceSession(consolidatedPseudoSessions[0].Start, consolidatedPseudoSessions[consolidatedPseudoSessions.Count - 1].End, SessionType.Pseudo);
                        DrawSession( g, combinedSession, day );
                    }
                    else if( consolidatedPseudoSessions.Count == 1 )
                    {
                        DrawSession(g, consolidatedPseudoSessions[0], day);
                    }
                }
            }
            else
            {
                // Without merging, every pseudo session gets its own bar and label.
                foreach( ComplianceSession ses in day.Sessions )
                {
                    if( ses.Type == SessionType.Pseudo )
                    {
                        DrawSession(g, ses, day);
                    }
                }
            }
        }

        /// <summary>
        /// This yields runs of consecutive sessions in which each one starts no later than 5
        /// seconds after the previous one ends. For example, 1:00–2:00, 2:00:03–3:00 and 3:10–4:00
        /// give [first, second] and then [third].
        /// </summary>
        static IEnumerable<IList<ComplianceSession>> FindPsuedoSessions( IList<ComplianceSession> sessions )
        {
            // Empty input yields the empty list once; the loop below then does not run.
            if( sessions.Count == 0 )
            {
                yield return sessions;
            }

            for( int i = 0; i < sessions.Count; i++ )
            {
                ComplianceSession current;
                ComplianceSession next;

                current = sessions[i];

                List<ComplianceSession> psudoSessions;
                psudoSessions = new List<ComplianceSession> { current };

                for( int j = i + 1; j < sessions.Count; j++ )
                {
                    next = sessions[j];

                    if( CheckForAdjacentSessions(current, next) )
                    {
                        // Moving i to j makes the outer loop's i++ continue after the last merged
                        // session, so no session appears in two groups.
                        i = j;
                        current = next;
                        psudoSessions.Add(next);
                    }
                    else
                    {
                        break;
                    }
                }

                yield return psudoSessions;
            }
        }


        /// <summary>
        /// Overlapping sessions also count as adjacent, because any start before session.End
        /// satisfies the test.
        /// </summary>
        static bool CheckForAdjacentSessions( ComplianceSession session, ComplianceSession nextSession )
        {
            return (nextSession.Start <= session.End.AddSeconds(5));
        }


        void DrawSession(Graphics g, ComplianceSession currentSession, POUDay day)
        {
            int start, length;
            // start is minutes after StartHour, and length is the duration in minutes.
            EncodeSession(currentSession, out start, out length);

            // This converts minutes to pixels. For example, with StartHour 12, a 90-minute session
            // at 13:30 gives start 90 and length 90, drawn at x=90, width 90 when dayWidth is
            // 1440, or x=45, width 45 when it is 720.
            float pixels = dayWidth / 1440f;
            int sesStart = (int)Math.Round((pixels * start), MidpointRounding.AwayFromZero);
            int sesLength = (int)Math.Round((pixels * length), MidpointRounding.AwayFromZero);

            // Sessions that round to less than one pixel are skipped entirely, label included. A
            // bar that runs past the right edge is clipped at the bitmap border.
            if( sesLength < 1 )
            {
                return;
            }

            switch( currentSession.Type )
            {
                case SessionType.Normal:
                    Rectangle rect = new Rectangle(sesStart, 0, sesLength, dayHeight);
                    g.FillRectangle(Brushes.Black, rect);
                    break;

                case SessionType.Pseudo:
                    // Pseudo bars are inset by 2 pixels top and bottom on taller days and 1 pixel
                    // otherwise. For a height of 15 this gives y=1 and height 13.
                    Rectangle rect2 = new Rectangle(sesStart, dayHeight > 15 ? 2 : 1, sesLength, dayHeight - (dayHeight > 15 ? 4 : 2));
                    // The colour depends on the day's total, not on this session, so every pseudo
                    // bar in a day shares one colour.
                    double hours = 0;
                    if (ReportComplianceByBlowerTime)
                    {
                        hours = day.BlowerTotal.TotalHours;
                    }
                    else
                    {
                        hours = day.TherapyTotal.TotalHours;
                    }

                    Color graE = Color.Green;
                    Color graS = Color.LawnGreen;
                    if (hours < MinTherapyHours)
                    {
                        graE = Color.FromArgb(136, 0, 0);
                        graS = Color.Red;
                    }

                    Brush b = new LinearGradientBrush(rect2, graS, graE, LinearGradientMode.BackwardDiagonal);
                    g.FillRectangle(b, rect2);

                    if (b != null)
                    {
                        b.Dispose();
                    }
                    
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    format.LineAlignment = StringAlignment.Center;

                    // The label uses a fixed font and does not follow the control's Font.
                    Font labelFont = new Font("Tahoma", 6.0f);
                    TimeSpan dur = currentSession.Duration;
                    string labelString = string.Format("{0}:{1:0#}:{2:0#}", dur.Hours, dur.Minutes, dur.Seconds);
                    SizeF labelSize = g.MeasureString(labelString, labelFont);
                    // The label is drawn only when it fits strictly inside the bar.
                    if (labelSize.Width < rect2.Width)
                    {
                        System.Drawing.Text.TextRenderingHint trh = g.TextRenderingHint;
                        g.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                        g.DrawString(labelString, labelFont, Brushes.White, rect2, format);
                        // The previous text rendering hint is restored so the day overlays drawn
                        // later use it.
                        g.TextRenderingHint = trh;
                    }

                    if (labelFont != null)
                    {
                        labelFont.Dispose();
                    }
                    break;
            }
        }

        void EncodeSession(ComplianceSession ses, out int start, out int length)
        {
            // Shifting back by StartHour and then taking TimeOfDay wraps at midnight. With
            // StartHour 12, 02:15 becomes 14:15 and gives 855 minutes, and 12:00 gives 0.
            TimeSpan startOfDay = ses.Start.AddHours(-startHour).TimeOfDay;
            start = (int)Math.Round(startOfDay.TotalMinutes, MidpointRounding.AwayFromZero);
            // The length is not limited to the end of the timeline; DrawSession relies on the
            // bitmap to clip it.
            length = (int)Math.Round(ses.Duration.TotalMinutes, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Reset graph
        /// </summary>
        public void Reset()
        {
            // Both are cleared together to keep days and rows index-aligned. Add new days and call
            // InitUI afterwards.
            days.Clear();
            dgv.Rows.Clear();
        }

        
        private void PouCtrl_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;

            g.Clear(BackColor);
            
            SolidBrush textBrush = new SolidBrush(ForeColor);

            // With no days the grid is hidden and only a centred message is shown.
            if( days.Count == 0 )
            {
                dgv.Visible = false;

                StringFormat format = new StringFormat();
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;
                g.DrawString(Resources.NoDataAvailable, Font, textBrush, ClientRectangle, format);
            }

            else
            {
                dgv.Visible = true;

                Pen textPen = new Pen(ForeColor);

                Pen graphLinePen = new Pen(Color.LightGray);

                // A light rule is drawn one pixel below the grid, above the tick marks.
                g.DrawLine(graphLinePen, 0, dgv.Height + 1, Width, dgv.Height + 1);

                if( graphLinePen != null )
                {
                    graphLinePen.Dispose();
                }

                // This is the left edge of the Sessions column, assuming Check and Date come
                // before it and there are no cell borders. For example, with Check hidden and Date
                // 80 pixels wide, the origin is 80.
                int xOrigin = (dgv.Columns["Check"].Visible ? dgv.Columns["Check"].Width : 0) + dgv.Columns["Date"].Width;
                int length = dayWidth;

                // The same rounding as GetDayImage keeps the ticks on the dotted gridlines.
                int hourWidth = (int)Math.Round( (length / 24f), MidpointRounding.AwayFromZero );

                int hour = 0;

                // hour counts ticks from 0. With dayWidth 1440 the ticks run for hours 0 to 23.
                // With dayWidth 100 the step is 4, and 24 × 4 = 96 < 100, so hour 24 is also
                // reached.
                for( int i = xOrigin; i < length + xOrigin; hour++, i += hourWidth ) 
                {
                    if( (hour % hourSkipper) == 0 ) 
                    {
                        // Hours 0 and 24 sit on the timeline's edges. When they are labelled
                        // multiples, continue skips them with no tick at all, and the for loop
                        // still advances hour and i.
                        switch( hour )
                        {
                            case 0:
                                continue;
                            case 24:
                                continue;
                        }

                        g.DrawLine( textPen, i, dgv.Height + 3, i, dgv.Height + 6 );
                        // The label is the real clock hour. With StartHour 12, hour 1 shows "13"
                        // and hour 12 shows "0".
                        string text = ((hour + startHour) % 24).ToString();
                        SizeF size = g.MeasureString( text, Font );
                        // This centres the label under its tick.
                        int to = (i - (int)Math.Round( (size.Width / 2f), MidpointRounding.AwayFromZero ));
                        g.DrawString( text, Font, textBrush, to, dgv.Height + 6 );
                    }
                    else 
                    {
                        // Unlabelled hours get a one-pixel tick instead of the three-pixel one.
                        g.DrawLine( textPen, i, dgv.Height + 3, i, dgv.Height + 4 );
                    }
                }

                if( textPen != null )
                {
                    textPen.Dispose();
                }
            }

            if( textBrush != null )
            {
                textBrush.Dispose();
            }            
        }

        void PouCtrl_Resize( object sender, EventArgs e )
        {
            // The grid fills the control except for the axis strip, the same FontHeight + 10
            // margin that InitUI adds.
            dgv.Height = Height - FontHeight - 10;
            dgv.Width = Width - 1;
        }

        void PouCtrl_BackColorChanged( object sender, EventArgs e )
        {
            // This keeps the grid background in step with the control, including the white set in
            // the constructor.
            dgv.BackgroundColor = BackColor;
        }

        void dgv_ColumnWidthChanged(object sender, DataGridViewColumnEventArgs e)
        {
            // Check and Date auto-size, so their widths move the Sessions column and the axis must
            // be repainted to follow.
            Invalidate();
        }

        void dgv_CellFormatting( object sender, DataGridViewCellFormattingEventArgs e )
        {
            // Every value is built here from days, so a row index past the end of days would
            // throw.
            if( days.Count > 0 )
            {
                POUDay day = days[e.RowIndex];
                TimeSpan blowerTime = day.BlowerTotal;
                TimeSpan therapyTime = day.TherapyTotal;
                switch( dgv.Columns[e.ColumnIndex].Name )
                {
                    case "Check":
                        {
                            e.Value = day.Selected;
                            if( (day.Flags & DayFlags.ReadOnly) == DayFlags.ReadOnly )
                            {
                                DataGridViewCell cell = dgv[e.ColumnIndex, e.RowIndex];
                                // A ReadOnly day's checkbox is locked once it is formatted.
                                // dgv_CellPainting draws it greyed.
                                cell.ReadOnly = true;
                            }
                        }
                        break;
                    case "Date":
                        string dateString;

                        if( day.Date.DayOfWeek == DayOfWeek.Sunday || day.Date.DayOfWeek == DayOfWeek.Saturday )
                        {
                            // DayNames is indexed by DayOfWeek, where Sunday is 0. Weekend rows
                            // therefore show the localized day name, and weekdays show the short
                            // date.
                            string[] dayNames = System.Globalization.DateTimeFormatInfo.CurrentInfo.DayNames;
                            dateString = dayNames[(int)day.Date.DayOfWeek];
                        }
                        else
                        {
                            dateString = day.Date.ToShortDateString();
                        }

                        e.Value = dateString;
                        break;
                    case "Sessions":
                        // A new timeline bitmap is built each time this cell is formatted; its
                        // disposal is handled below.
                        e.Value = GetDayImage(day);
                        break;
                    case "Total":
                        string result;

                        // NoData always shows the unknown text, even when sessions exist. The
                        // other two flags show it only when there are no sessions.
                        if( ( day.Flags & DayFlags.NoData ) == DayFlags.NoData ||
                            ( ( day.Flags & DayFlags.PhonedInCompliance ) == DayFlags.PhonedInCompliance && ( day.Sessions.Count == 0 ) ) ||
                            ( ( day.Flags & DayFlags.ComplianceAegis ) == DayFlags.ComplianceAegis && ( day.Sessions.Count == 0 ) ) )
                        {
                            result = Resources.UnknownTotal;
                        }
                        else
                        {
                            // Whole days are folded into hours, so 25 h 5 min shows as "25:05".
                            // The cell reads "therapy/blower", for example "5:07/5:30".
                            string therapyHours = string.Format("{0}:{1:0#}", therapyTime.Days * 24 + therapyTime.Hours, therapyTime.Minutes);
                            string blowerHours = string.Format("{0}:{1:0#}", blowerTime.Days * 24 + blowerTime.Hours, blowerTime.Minutes);
                            result = string.Format("{0}/{1}", therapyHours, blowerHours);
                        }

                        e.Value = result;
                        break;

                    case "Wave":
                        if( ( day.Flags & DayFlags.CentralClock ) == DayFlags.CentralClock )
                        {
                            // The icon and tooltip appear only for days with the CentralClock
                            // flag. Other days get a blank image.
                            e.Value = Resources.WaveIcon;
                            DataGridViewCell c = dgv[e.ColumnIndex, e.RowIndex];
                            c.ToolTipText = Resources.WaveFormReportAvailable;
                        }
                        else
                        {
                            e.Value = Resources.Blank;
                        }
                        break;

                    case "Oximetry":
                        if( ( day.Flags & DayFlags.OximetrySession ) == DayFlags.OximetrySession )
                        {
                            // The icon and tooltip appear only for days with the OximetrySession
                            // flag.
                            e.Value = Resources.OximetryIcon;
                            DataGridViewCell c = dgv[e.ColumnIndex, e.RowIndex];
                            c.ToolTipText = Resources.OximetryReportAvailable;
                        }
                        else
                        {
                            e.Value = Resources.Blank;
                        }
                        break;
                }

                // The image last formatted for this cell has been painted: release it for the new one.
                if( e.Value is Image )
                {
                    DataGridViewCell imageCell = dgv[e.ColumnIndex, e.RowIndex];
                    if( imageCell.Tag is Image )
                    {
                        ( (Image)imageCell.Tag ).Dispose();
                    }
                    imageCell.Tag = e.Value;
                }

                // This sets the text colour for every cell of the row. For example, with a
                // threshold of 4, a total of 3.5 h turns the row red, and so does a zero total on
                // a no-data day.
                if ( ReportComplianceByBlowerTime )
                {
                    if (blowerTime.TotalHours < MinTherapyHours)
                    {
                        e.CellStyle.ForeColor = Color.Red;
                    }
                }
                else if ( therapyTime.TotalHours < MinTherapyHours)
                {
                    e.CellStyle.ForeColor = Color.Red;
                }
                
                if( ( day.Flags & DayFlags.Selected ) == DayFlags.Selected )
                {
                    Font oldFont = e.CellStyle.Font;
                    // XOR toggles strikeout, so a base font that already has it would lose it. A
                    // new Font is created on each formatting pass.
                    Font newFont = new Font(oldFont, oldFont.Style ^ FontStyle.Strikeout);
                    e.CellStyle.Font = newFont;
                }
            }
        }

        void dgv_CurrentCellDirtyStateChanged(object sender, EventArgs e)
        {
            // Committing at once makes a checkbox click take effect immediately, instead of when
            // the cell loses focus.
            if( dgv.IsCurrentCellDirty )
            {
                dgv.CommitEdit(DataGridViewDataErrorContexts.Commit);

                DataGridViewCell currentCell = dgv.CurrentCell;
                int rowIndex = currentCell.RowIndex;
                // After the commit, the checkbox cell's value is read as a bool.
                bool isSelected = (bool)currentCell.Value;

                POUDay day = days[rowIndex];
                // The choice is written back to the POUDay before subscribers are told, so
                // handlers see the updated Selected value.
                day.Selected = isSelected;

                // Create and dispatch event args to consumers.
                SelectionChangedArgs selChangeArgs = new SelectionChangedArgs(day);
                if( OnSelectionChanged != null )
                {
                    OnSelectionChanged(this, selChangeArgs);
                }
            }
        }


        void dgv_SelectionChanged(object sender, EventArgs e)
        {
            if( dgv.SelectedCells.Count > 0 )
            {
                // Cell highlighting is removed as soon as it appears.
                dgv.ClearSelection();
            }
        }

        void dgv_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            if( days.Count > 0 )
            {
                // Only Check cells in real data rows are custom-painted; the new-row index is
                // excluded.
                if( e.ColumnIndex == dgv.Columns["Check"].Index &&
                    e.RowIndex > -1 &&
                    e.RowIndex != dgv.NewRowIndex )
                {
                    POUDay day = days[e.RowIndex];

                    if( ( day.Flags & DayFlags.ReadOnly ) == DayFlags.ReadOnly )
                    {
                        // This paints a greyed checkbox in place of the editable one. The 13-pixel
                        // box is centred, for example 15 − 7 = 8 pixels in from the left of a
                        // 30-pixel cell. Handled stops the grid's default painting.
                        e.PaintBackground(e.CellBounds, true);

                        Rectangle rect = e.CellBounds;
                        rect.Width = 13;
                        rect.Height = 13;
                        rect.X += e.CellBounds.Width / 2 - 7;
                        rect.Y += e.CellBounds.Height / 2 - 7;

                        ButtonState state = ButtonState.Inactive;
                        if( day.Selected )
                        {
                            state |= ButtonState.Checked;
                        }

                        ControlPaint.DrawCheckBox(e.Graphics, rect, state);
                        e.Handled = true;
                    }
                }
            }
        }


        void dgv_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Any data error the grid reports is swallowed instead of thrown.
            e.ThrowException = false;
        }


        void dgv_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if( days.Count > 0 )
            {
                // Clicks in other columns raise nothing here. Checkbox changes are reported
                // through dgv_CurrentCellDirtyStateChanged.
                if( dgv.Columns[e.ColumnIndex].Name == "Wave" )
                {
                    POUDay day = days[e.RowIndex];

                    // The event is raised only for flagged days and only when there is a
                    // subscriber.
                    if( (day.Flags & DayFlags.CentralClock) == DayFlags.CentralClock )
                    {
                        WaveClickedArgs waveArgs = new WaveClickedArgs(day);
                        if( OnWaveClicked != null )
                        {
                            OnWaveClicked(this, waveArgs);
                            return;
                        }
                    }    
                }
                else if( dgv.Columns[e.ColumnIndex].Name == "Oximetry" )
                {
                    POUDay day = days[e.RowIndex];

                    if( ( day.Flags & DayFlags.OximetrySession ) == DayFlags.OximetrySession )
                    {
                        OximetryClickedArgs oxiArgs = new OximetryClickedArgs(day);
                        if( OnOximetryClicked != null )
                        {
                            OnOximetryClicked(this, oxiArgs);
                        }
                    }
                }
            }
        }

        
        void dgv_CellMouseEnter(object sender, DataGridViewCellEventArgs e)
        {
            if( days.Count > 0 )
            {
                if( dgv.Columns[e.ColumnIndex].Name == "Wave" || dgv.Columns[e.ColumnIndex].Name == "Oximetry" )
                {
                    POUDay day = days[e.RowIndex];

                    // Either flag passes in either icon column, so the hand cursor shows over both
                    // icon cells of a day that has only one report.
                    if( ( day.Flags & DayFlags.CentralClock ) == DayFlags.CentralClock ||
                        ( day.Flags & DayFlags.OximetrySession ) == DayFlags.OximetrySession  )
                    {
                        dgv.Cursor = Cursors.Hand;
                    }
                }
            }
        }
        
        void dgv_CellMouseLeave(object sender, DataGridViewCellEventArgs e)
        {
            // The cursor goes back to the default when leaving any cell, not only icon cells.
            if( ( days.Count > 0 ) && ( dgv.Cursor != Cursors.Default ) )
            {
                dgv.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Clean up flow
        /// </summary>
        /// <param name="disposing">true if the managed resources should be released</param>
        protected override void Dispose( bool disposing )
        {
            // Managed parts are released only on an explicit Dispose, not from the finalizer path.
            if( disposing )
            {
                if( components != null )
                {
                    components.Dispose();
                }
                if( dgv != null )
                {
                    dgv.Dispose();
                }
            }
            base.Dispose( disposing );
        }

        /// <summary>
        /// This builds the grid and its six columns and wires the grid and control events the
        /// handlers above rely on. The column Name values set here are the keys used by the lookups
        /// in this class.
        /// </summary>
        void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PouCtrl));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle14 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle15 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle16 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle17 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle18 = new System.Windows.Forms.DataGridViewCellStyle();
            this.dgv = new System.Windows.Forms.DataGridView();
            this.Check = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.Date = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Sessions = new System.Windows.Forms.DataGridViewImageColumn();
            this.Total = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Wave = new System.Windows.Forms.DataGridViewImageColumn();
            this.Oximetry = new System.Windows.Forms.DataGridViewImageColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
            this.SuspendLayout();
            // 
            // dgv
            // 
            this.dgv.AllowUserToAddRows = false;
            this.dgv.AllowUserToResizeColumns = false;
            this.dgv.AllowUserToResizeRows = false;
            resources.ApplyResources(this.dgv, "dgv");
            this.dgv.BackgroundColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(192)))), ((int)(((byte)(192)))));
            this.dgv.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgv.ColumnHeadersVisible = false;
            this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Check,
            this.Date,
            this.Sessions,
            this.Total,
            this.Wave,
            this.Oximetry});
            this.dgv.Name = "dgv";
            this.dgv.RowHeadersVisible = false;
            this.dgv.CellMouseLeave += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellMouseLeave);
            this.dgv.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.dgv_CellFormatting);
            this.dgv.CellMouseEnter += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellMouseEnter);
            this.dgv.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgv_CellPainting);
            this.dgv.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgv_CellClick);
            this.dgv.CurrentCellDirtyStateChanged += new System.EventHandler(this.dgv_CurrentCellDirtyStateChanged);
            this.dgv.DataError += new System.Windows.Forms.DataGridViewDataErrorEventHandler(this.dgv_DataError);
            this.dgv.ColumnWidthChanged += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dgv_ColumnWidthChanged);
            this.dgv.SelectionChanged += new System.EventHandler(this.dgv_SelectionChanged);
            // 
            // Check
            // 
            this.Check.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Check.DataPropertyName = "Selected";
            resources.ApplyResources(this.Check, "Check");
            this.Check.Name = "Check";
            this.Check.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // Date
            // 
            this.Date.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Date.DataPropertyName = "Date";
            dataGridViewCellStyle14.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.Date.DefaultCellStyle = dataGridViewCellStyle14;
            resources.ApplyResources(this.Date, "Date");
            this.Date.Name = "Date";
            this.Date.ReadOnly = true;
            this.Date.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // Sessions
            // 
            this.Sessions.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Sessions.DataPropertyName = "Graph";
            dataGridViewCellStyle15.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            this.Sessions.DefaultCellStyle = dataGridViewCellStyle15;
            resources.ApplyResources(this.Sessions, "Sessions");
            this.Sessions.Name = "Sessions";
            this.Sessions.ReadOnly = true;
            this.Sessions.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // Total
            // 
            this.Total.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.Total.DataPropertyName = "Times";
            dataGridViewCellStyle16.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleRight;
            this.Total.DefaultCellStyle = dataGridViewCellStyle16;
            resources.ApplyResources(this.Total, "Total");
            this.Total.Name = "Total";
            this.Total.ReadOnly = true;
            this.Total.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // Wave
            // 
            this.Wave.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Wave.DataPropertyName = "WaveIcon";
            dataGridViewCellStyle17.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.Wave.DefaultCellStyle = dataGridViewCellStyle17;
            resources.ApplyResources(this.Wave, "Wave");
            this.Wave.Name = "Wave";
            this.Wave.ReadOnly = true;
            this.Wave.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // Oximetry
            // 
            this.Oximetry.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.None;
            this.Oximetry.DataPropertyName = "SpO2Icon";
            dataGridViewCellStyle18.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.Oximetry.DefaultCellStyle = dataGridViewCellStyle18;
            resources.ApplyResources(this.Oximetry, "Oximetry");
            this.Oximetry.Name = "Oximetry";
            this.Oximetry.ReadOnly = true;
            this.Oximetry.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // PouCtrl
            // 
            this.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.Controls.Add(this.dgv);
            this.DoubleBuffered = true;
            resources.ApplyResources(this, "$this");
            this.Name = "PouCtrl";
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.PouCtrl_Paint);
            this.BackColorChanged += new System.EventHandler(this.PouCtrl_BackColorChanged);
            this.Resize += new System.EventHandler(this.PouCtrl_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
