/*
 * Lays out a monthly absence report with Root.Reports: a title and student header, then a table
 * with one row per calendar day from FromDate to ToDate, then a totals row. Create drives a
 * TableLayoutManager. Each time the table needs a new container, Tlm_NewContainer starts a page,
 * draws the header, footer and fixed labels, and places the container. topOffset is the shared
 * vertical cursor for header text; it is reset for each page and moved down by every header line.
 * Fonts are built in the constructor because the table, columns and header all use them.
 */
using Root.Reports;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ELDANOR.Data.Controllers.Reports
{
	public class MonthReport : Report
	{
		// Make fonts
		private FontDef fontDef_Helvetica;
		/// <summary>
		/// Helvetica sizes in millimetres, set once in DefineFonts.
		/// </summary>
		private FontProp fontProp_Text;
		private FontProp fontProp_Legal;
		private FontProp fontProp_Header;
		private FontProp fontProp_Title;
		private FontProp fontProp_SubTitle;

		/// <summary>
		/// These indexes must match the order of the columns created in DefineColumns. Reordering
		/// the columns means updating these values too.
		/// </summary>
		private readonly int dateColumnIndex = 0;
		private readonly int availableMinutesColumnIndex = 1;
		private readonly int absenceMinutesColumnIndex = 2;
		private readonly int studentReasonColumnIndex = 3;
		private readonly int adminReasonColumnIndex = 4;
		private readonly int teacherReasonColumnIndex = 5;

		/// <summary>
		/// Page margins in millimetres. The table area is 278 - 24 = 254 mm high, and Center works
		/// out to 20 + 175 / 2 = 107.5 mm.
		/// </summary>
		private static readonly double rPosLeft = 20.0;
		private static readonly double rPosRight = 195.0;
		private static readonly double rPosTop = 24.0;
		private static readonly double rPosBottom = 278.0;
		private double Center { get => rPosLeft + (rPosRight - rPosLeft) / 2; }
		/// <summary>
		/// Starts at rPosTop and moves down as each header line is added to the current page.
		/// </summary>
		private double topOffset = rPosTop;

		private readonly MonthReportSettings settings;

		public MonthReport(MonthReportSettings settings)
		{
			this.settings = settings;

			DefineFonts();
		}

		/// <summary>
		/// Rows must be added after the columns are defined. The totals row goes last so it ends
		/// the table.
		/// </summary>
		protected override void Create()
		{
			// Table containing the absenceDays
			using (var tlm = new TableLayoutManager(fontProp_Header))
			{
				// TableManagerSetup
				SetupTableSettings(tlm);

				// Define columns
				DefineColumns(tlm);

				// Fill table with AbsenceDays
				AddStudentDays(tlm, settings.FromDate, settings.ToDate, settings.StudentDays);
				// The totals add up every entry in StudentDays, not only the days that fall in the
				// date range used for the rows.
				AddTotalsRow(tlm, settings.StudentDays);
			}
		}

		private void DefineFonts()
		{
			fontDef_Helvetica = new FontDef(this, FontDef.StandardFont.Helvetica);
			fontProp_Text = new FontPropMM(fontDef_Helvetica, 1.8);
			fontProp_Legal = new FontPropMM(fontDef_Helvetica, 1.5);
			fontProp_Header = new FontPropMM(fontDef_Helvetica, 2.2) { bBold = true };
			fontProp_Title = new FontPropMM(fontDef_Helvetica, 4.0) { bBold = true };
			fontProp_SubTitle = new FontPropMM(fontDef_Helvetica, 3.0);
		}

		private void SetupTableSettings(TableLayoutManager tlm)
		{
			// 254 mm per page is available to the table, before the header lines shrink it in
			// Tlm_NewContainer.
			tlm.rContainerHeightMM = rPosBottom - rPosTop;
			tlm.tlmCellDef_Header.rAlignV = 0.5;
			tlm.tlmCellDef_Default.penProp_LineBottom = new PenProp(this, 0.05, Color.LightGray);
			tlm.tlmHeightMode = TlmHeightMode.AdjustLast;
			// The layout manager calls this handler whenever it needs a new container, so each
			// page gets its header.
			tlm.eNewContainer += Tlm_NewContainer;
		}

		private void DefineColumns(TableLayoutManager tlm)
		{
			// The widths add up to 18+18+18+41+31+41 = 167 mm, which fits in the 175 mm between
			// the margins.
			new TlmColumnMM(tlm, "Dato", 18);

			new TlmColumnMM(tlm, "Tilbudte Lektioner", 18) { tlmCellDef_Default = { rAlignH = 1 } };
			new TlmColumnMM(tlm, "Fraværslektioner", 18) { tlmCellDef_Default = { rAlignH = 1 } };
			new TlmColumnMM(tlm, "Kursist Årsag", 41)
			{
				tlmCellDef_Default = { rAlignH = 0, tlmTextMode = TlmTextMode.MultiLine }
			};
			new TlmColumnMM(tlm, "Admin Årsag", 31)
			{
				tlmCellDef_Default = { rAlignH = 0, tlmTextMode = TlmTextMode.MultiLine }
			};

			new TlmColumnMM(tlm, "Lærer Årsag", 41)
			{
				tlmCellDef_Default = { rAlignH = 0, tlmTextMode = TlmTextMode.MultiLine }
			};
		}

		/// <summary>
		/// Walks every calendar day from fromDate to toDate inclusive, so days with no data still
		/// get a row. If fromDate is after toDate, no rows are added. Days are matched on the date
		/// part only, and the first matching entry wins.
		/// </summary>
		private void AddStudentDays(TableLayoutManager tlm, DateTime fromDate, DateTime toDate, IEnumerable<Models.Absence.Students.StudentAbsenceDayWithReasons> studentDays)
		{
			var curDate = fromDate;

			while (curDate <= toDate)
			{
				var studentDay = studentDays.FirstOrDefault(d => d.Date.Date == curDate.Date);
				AddStudentDay(tlm, curDate, studentDay);

				curDate = curDate.AddDays(1);
			}
		}

		/// <summary>
		/// Blank input returns an empty string. Round-tripping through ISO-8859-1 replaces
		/// characters outside Latin-1, such as emoji, with '?'. The text is then trimmed and each
		/// single quote is doubled.
		/// </summary>
		public static string RemoveEmoji(string input)
		{
			if (string.IsNullOrWhiteSpace(input))
			{
				return "";
			}

			var latin1Bytes = Encoding.GetEncoding("iso-8859-1").GetBytes(input);
			input = Encoding.GetEncoding("iso-8859-1").GetString(latin1Bytes);

			input = input.Trim().Replace("'", "''");

			var execPattern = new Regex(@"/exec(\s|\+)+(s|x)p\w+/ix");
			input = execPattern.Replace(input, @"/exec(\s|\+)+(s|x)p\w+/ix");
			return input;
		}

		/// <summary>
		/// The default cell background is set before NewRow, so the row created next gets the
		/// colour for this day.
		/// </summary>
		private void AddStudentDay(TableLayoutManager tlm, DateTime curDate, Models.Absence.Students.StudentAbsenceDayWithReasons studentDay)
		{
			tlm.tlmCellDef_Default.brushProp_Back = new BrushProp(this, CalcStudentBgColor(studentDay));

			tlm.NewRow();

			tlm.Add(dateColumnIndex, new RepString(fontProp_Text, curDate.Date.ToString("dd/MM/yyyy")));

			// A day with no entry shows only its date, with the lesson columns left empty.
			if (studentDay != null)
			{
				// Minutes are turned into lessons: 90 available minutes with LessonLength 45 is
				// shown as "2.00".
				tlm.Add(availableMinutesColumnIndex, new RepString(fontProp_Text, FormatN(studentDay.AvailableMinutes / settings.LessonLength)));
				tlm.Add(absenceMinutesColumnIndex, new RepString(fontProp_Text, FormatN(studentDay.AbsenceMinutes / settings.LessonLength)));

				AddReasons(tlm, studentReasonColumnIndex, studentDay.StudentReasons);
				AddReasons(tlm, adminReasonColumnIndex, studentDay.AdminReasons);
				AddReasons(tlm, teacherReasonColumnIndex, studentDay.TeacherReasons);
			}
		}

		/// <summary>
		/// A null array adds nothing. Blank entries are skipped, the rest are trimmed, and
		/// duplicates that only differed by surrounding spaces are dropped. Each reason is followed
		/// by a line feed plus 1 mm of spacing.
		/// </summary>
		private void AddReasons(TableLayoutManager tlm, int columnNumber, string[] reasons)
		{
			if (reasons != null)
			{
				foreach (var reason in reasons.Where(r => !string.IsNullOrWhiteSpace(r)).Select(s => s.Trim()).Distinct())
				{
					tlm.Add(columnNumber, new RepString(fontProp_Text, RemoveEmoji(reason)));
					tlm.NewLineMM(columnNumber, fontProp_Text.rLineFeedMM + 1); // Space between reasons
				}
			}
		}

		/// <summary>
		/// The checks run in order. A missing day or one with no available minutes gets
		/// noLessonsColor, no absence gets noAbsColor, absence equal to the available minutes gets
		/// fullAbsColor, and anything else gets someAbsColor. For example, 270 available and 90
		/// absent gives someAbsColor.
		/// </summary>
		private Color CalcStudentBgColor(Models.Absence.Students.StudentAbsenceDay day)
		{
			var colors = settings.Layout;

			if (day is null || day.AvailableMinutes == 0.0f)
			{
				return colors.noLessonsColor;
			}

			if (day.AbsenceMinutes == 0.0f)
			{
				return colors.noAbsColor;
			}

			if (day.AbsenceMinutes == day.AvailableMinutes)
			{
				return colors.fullAbsColor;
			}

			return colors.someAbsColor;
		}

		/// <summary>
		/// Sums are taken as doubles, then turned into lessons. The percentage is 0 when no lessons
		/// were offered. For example, 540 available and 135 absent minutes with LessonLength 45
		/// gives 12.00, 3.00 and "Fraværende 25.00%", shown in the teacher reason column.
		/// </summary>
		private void AddTotalsRow(TableLayoutManager tlm, IEnumerable<Models.Absence.Students.StudentAbsenceDay> studentDays)
		{
			var brushProp_Totals = new BrushProp(this, Color.LightGray);
			tlm.tlmCellDef_Default.brushProp_Back = brushProp_Totals;

			tlm.NewRow();

			tlm.Add(dateColumnIndex, new RepString(fontProp_Text, "Total"));

			var totalAvailableMinutes = studentDays.Aggregate(0.0, (prev, next) => prev + next.AvailableMinutes) / settings.LessonLength;
			tlm.Add(availableMinutesColumnIndex, new RepString(fontProp_Text, FormatN(totalAvailableMinutes)));
			var totalAbsenceMinutes = studentDays.Aggregate(0.0, (prev, next) => prev + next.AbsenceMinutes) / settings.LessonLength;
			tlm.Add(absenceMinutesColumnIndex, new RepString(fontProp_Text, FormatN(totalAbsenceMinutes)));
			var procentAbsenceMinutes = totalAvailableMinutes == 0 ? 0 : totalAbsenceMinutes / totalAvailableMinutes * 100;
			tlm.Add(teacherReasonColumnIndex, new RepString(fontProp_Text, "Fraværende " + FormatN(procentAbsenceMinutes) + "%"));
		}

		/// <summary>
		/// Rounds to two decimals and always shows two digits, so 1.5 becomes "1.50". The decimal
		/// separator comes from the current culture.
		/// </summary>
		private string FormatN(double input)
		{
			return Math.Round(input, 2).ToString("0.00");
		}

		private void AddTitle(Container container, string text)
		{
			AddText(container, text, fontProp_Title);
		}

		private void AddSubTitle(Container container, string text)
		{
			AddText(container, text, fontProp_SubTitle);
		}

		/// <summary>
		/// Centres the text at the cursor, then moves the cursor down one line feed and shrinks the
		/// container by the same amount. This is what pushes the table below the header.
		/// </summary>
		private void AddText(Container container, string text, FontProp font)
		{
			page_Cur.AddCT_MM(Center, topOffset, new RepString(font, text));
			container.rHeightMM -= font.rLineFeedMM;
			topOffset += font.rLineFeedMM;
		}

		private void AddSideText(Container container, string text)
		{
			AddSideText(container, text, fontProp_Text);
		}

		/// <summary>
		/// Left-aligned at the left margin. It moves the cursor and shrinks the container just as
		/// AddText does.
		/// </summary>
		private void AddSideText(Container container, string text, FontProp font)
		{
			page_Cur.AddAlignedMM(rPosLeft, 0, topOffset, 0, new RepString(font, text));
			topOffset += font.rLineFeedMM;
			container.rHeightMM -= font.rLineFeedMM;
		}

		/// <summary>
		/// Leaves topOffset and the container unchanged. The text sits one subtitle line below
		/// rPosBottom, in the bottom margin.
		/// </summary>
		private void AddBottomText(Container container, string text, FontProp font)
		{
			page_Cur.AddAlignedMM(Center, .5, rPosBottom + fontProp_SubTitle.rLineFeedMM, 1, new RepString(font, text));
		}

		/// <summary>
		/// Order matters here. new Page makes page_Cur the fresh page that every later Add call
		/// draws on, and topOffset is reset before the header lines use it. Each header line
		/// shrinks ea.container, so the table gets less height on this page.
		/// </summary>
		private void Tlm_NewContainer(object oSender, TlmBase.NewContainerEventArgs ea)
		{
			new Page(this); // Create a new page
			topOffset = rPosTop;

			var headerContainer = ea.container;

			StudentInfo studentInfo = settings.StudentInfo;
			ContactPersonInfo contactInfo = settings.ContactPersonInfo;

			string studentName = settings.StudentInfo.fullName;
			// Month names come from the current culture's "MMMM yyyy" format.
			string dates = settings.FromDate.ToString("MMMM yyyy").CapitalizeFirst() + " ---- " +
					settings.ToDate.ToString("MMMM yyyy").CapitalizeFirst();

			// Headline
			AddTitle(headerContainer, "Månedsrapport");
			AddTitle(headerContainer, settings.SchoolName);
			AddSubTitle(headerContainer, dates);

			// Contact info
			AddSideText(headerContainer, "Navn: " + studentName);
			AddSideText(headerContainer, "Personnummer: " + studentInfo.ssn);
			// Optional lines are added only when their data is present, so the header height, and
			// with it the table height, can differ between students.
			if (studentInfo.activites != null && studentInfo.activites.Length > 0)
            {
				AddSideText(headerContainer, "Hold: " + string.Join(", ", studentInfo.activites));
			}
			if (studentInfo.activityTypes != null && studentInfo.activityTypes.Length > 0)
            {
				AddSideText(headerContainer, "Kategori: " + string.Join(", ", studentInfo.activityTypes));
			}
			if (!string.IsNullOrEmpty(studentInfo.categorycode))
            {
				AddSideText(headerContainer, "Henviser kategori-kode: " + studentInfo.categorycode);
			}
			AddSideText(headerContainer, "Henviser: " + contactInfo.municipalCode);
			AddSideText(headerContainer, "Kontaktperson: " + contactInfo.contactFullName);

			// Bottom part of page
			AddBottomText(headerContainer, settings.LegalNotice, fontProp_Legal);

			// Below page contents
			var penProp = new PenProp(this, .1, Color.Black);

			// Separator bar
			page_Cur.AddAlignedMM(Center, .5, rPosBottom - fontProp_Title.rLineFeedMM * 3, 1,
				new RepLineMM(penProp, 100, 0));

			// Header
			page_Cur.AddAlignedMM(Center, .5, rPosBottom - fontProp_Title.rLineFeedMM * 2.5, 1,
				new RepString(fontProp_Header, "Kursist"));

			// Separator bar
			page_Cur.AddAlignedMM(Center, .5, rPosBottom - fontProp_Title.rLineFeedMM * 1, 1,
				new RepLineMM(penProp, 100, 0));

			// Header
			page_Cur.AddAlignedMM(Center, .5, rPosBottom - fontProp_Title.rLineFeedMM * 0.5, 1,
				new RepString(fontProp_Header, "Institution"));

			// The table is placed so that its top is the container's remaining height above
			// rPosBottom plus one title line feed. The less room the header leaves, the lower the
			// table starts.
			topOffset += 2;

			// Output the table
			page_Cur.AddMM(rPosLeft, fontProp_Title.rLineFeedMM + rPosBottom - ea.container.rHeightMM, ea.container);
		}
	}
}
