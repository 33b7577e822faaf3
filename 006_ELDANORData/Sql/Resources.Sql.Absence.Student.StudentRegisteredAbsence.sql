-- Registered absence per lesson for the students in @IDs (dbo ID table type) from @startDate to @endDate.
-- Past days come from the Absence_Stat_ tables, today from the live tables (as in Absence.Statistics).
-- The lesson's activity names, course and lesson number (read by RegisteredAbsenceGenerator) come from its timetable entry.
-- Parameters: @IDs, @startDate, @endDate, @includeAdminNotes, @includeNoAbsDays, @respectVisibleForStudent, @UtcOffset, @LessonMustBeOver
-- SqlHandler.InjectSqlWhere puts the caller's "And ..." filter on the marker lines.

Declare @Now As DateTime = SWITCHOFFSET(Convert(DatetimeOffset, GetUTCDate()), @UtcOffset)

Select Lessons.SkemaBegivenhed_ID
, Lessons.SkemaBrikkerAdminServers_ID
, Lessons.SLI_ID
, Lessons.RealStartDate
, Lessons.RealStartDateTime
, Lessons.RealEndDateTime
, Lessons.status
, Lessons.minutesTotal
, (Case Lessons.status When 0 Then 0 When 1 Then Lessons.TooLate Else Lessons.minutesTotal End) As absenceMinutes
, Lessons.Activity
, Lessons.ActivityDescription
, Lessons.ActivityType
, Lessons.ActivityDisplayName
, Lessons.ActivityShortDescription
, Lessons.Course
, Lessons.Description
, Lessons.DescriptionShort
, Lessons.LEKTIONSNR
, Lessons.studentLogin
, Lessons.studentName
, IsNull(Reasons.Reason, '') As Reason
, (Case When @includeAdminNotes = 1 Then IsNull(Lessons.AdminNote, '') Else '' End) As AdminNote
, (Case When @respectVisibleForStudent = 1 And IsNull(Notes.VisibleForStudent, 'False') = 'False' Then '' Else IsNull(Notes.note, '') End) As note
, (Case When @respectVisibleForStudent = 1 And IsNull(Notes.VisibleForStudent, 'False') = 'False' Then '' Else IsNull(Notes.owner, '') End) As owner
, Notes.VisibleForStudent

From (
Select Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID
, Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
, Absence_Stat_TimeTable_Students.SLI_ID
, Convert(DateTime, Absence_Stat_TimeTableNewEntries.RealStartDate) As RealStartDate
, Absence_Stat_TimeTableNewEntries.RealStartDateTime
, Absence_Stat_TimeTableNewEntries.RealEndDateTime
, Convert(int, IsNull((
Case
	When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As status
, DateDiff(minute, Absence_Stat_TimeTableNewEntries.RealStartDateTime, Absence_Stat_TimeTableNewEntries.RealEndDateTime) As minutesTotal
, Coalesce(Absence_Stat_Register.TooLate, Absence_Stat_TimeTable_Students.TooLate, 0) As TooLate
, IsNull(Absence_Stat_TimeTable_Students.Activity, '') As Activity
, IsNull(Absence_Stat_TimeTableNewEntries.ActivityDescription, '') As ActivityDescription
, IsNull(Absence_Stat_TimeTableNewEntries.ActivityType, '') As ActivityType
, Absence_Stat_TimeTableNewEntries.ActivityDisplayName
, Absence_Stat_TimeTableNewEntries.ActivityShortDescription
, Absence_Stat_TimeTableNewEntries.Course
, Absence_Stat_TimeTableNewEntries.Description
, Absence_Stat_TimeTableNewEntries.DescriptionShort
, Absence_Stat_TimeTableNewEntries.LEKTIONSNR
, SLI.SLI_ID_Student As studentLogin
, IsNull(SLI.GivenName, '') + ' ' + IsNull(SLI.SurName, '') As studentName
, Absence_AdminAbsentNotices.Message As AdminNote

From Absence_Stat_TimeTable_Students
Join Absence_Stat_TimeTableNewEntries On Absence_Stat_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID And Absence_Stat_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Join SLI On SLI.ID = Absence_Stat_TimeTable_Students.SLI_ID
Left Join Absence_Stat_Register On Absence_Stat_Register.SkemaBegivenhed_ID = Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID And Absence_Stat_Register.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Stat_Register.SLI_ID = Absence_Stat_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_Stat_TimeTable_Students.SLI_ID)
	And (Absence_Stat_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where
(Absence_Stat_TimeTable_Students.SLI_ID In (Select ID From @IDs))
And (Absence_Stat_TimeTableNewEntries.RealStartDateTime Between @startDate And @endDate)
And (Absence_Stat_TimeTableNewEntries.RealStartDate < Convert(Date, @Now))
And (Absence_Stat_TimeTableNewEntries.Excluded = 0)
And (Absence_Stat_TimeTable_Students.Excluded = 0)
--@SQL_INJECT_WHERE--

Union All

Select Absence_TimeTable_Students.SkemaBegivenhed_ID
, Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
, Absence_TimeTable_Students.SLI_ID
, Convert(DateTime, Absence_TimeTableNewEntries.RealStartDate) As RealStartDate
, Absence_TimeTableNewEntries.RealStartDateTime
, Absence_TimeTableNewEntries.RealEndDateTime
, Convert(int, IsNull((
Case
	When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As status
, DateDiff(minute, Absence_TimeTableNewEntries.RealStartDateTime, Absence_TimeTableNewEntries.RealEndDateTime) As minutesTotal
, Coalesce(Absence_Register.TooLate, Absence_TimeTable_Students.TooLate, 0) As TooLate
, IsNull(Absence_TimeTable_Students.Activity, '') As Activity
, IsNull(Absence_TimeTableNewEntries.ActivityDescription, '') As ActivityDescription
, IsNull(Absence_TimeTableNewEntries.ActivityType, '') As ActivityType
, Absence_TimeTableNewEntries.ActivityDisplayName
, Absence_TimeTableNewEntries.ActivityShortDescription
, Absence_TimeTableNewEntries.Course
, Absence_TimeTableNewEntries.Description
, Absence_TimeTableNewEntries.DescriptionShort
, Absence_TimeTableNewEntries.LEKTIONSNR
, SLI.SLI_ID_Student As studentLogin
, IsNull(SLI.GivenName, '') + ' ' + IsNull(SLI.SurName, '') As studentName
, Absence_AdminAbsentNotices.Message As AdminNote

From Absence_TimeTable_Students
Join Absence_TimeTableNewEntries On Absence_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Join SLI On SLI.ID = Absence_TimeTable_Students.SLI_ID
Left Join Absence_Register On Absence_Register.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_Register.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Register.SLI_ID = Absence_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_TimeTable_Students.SLI_ID)
	And (Absence_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where
(Absence_TimeTable_Students.SLI_ID In (Select ID From @IDs))
And (Absence_TimeTableNewEntries.RealStartDateTime Between @startDate And @endDate)
And (Absence_TimeTableNewEntries.RealStartDate = Convert(Date, @Now))
And (Absence_TimeTableNewEntries.Excluded = 0)
And (Absence_TimeTable_Students.Excluded = 0)
--@SQL_INJECT_WHERE_WITHOUT_STAT--
) As Lessons

Outer Apply (
	Select Top 1 Absence_Students_Reason.Reason
	From Absence_Students_Reason
	Where Absence_Students_Reason.SLI_ID = Lessons.SLI_ID
	And Absence_Students_Reason.SkemaBegivenhed_ID = Lessons.SkemaBegivenhed_ID
	And Absence_Students_Reason.SkemaBrikkerAdminServers_ID = Lessons.SkemaBrikkerAdminServers_ID
	Order By Absence_Students_Reason.ID Desc
) As Reasons

Outer Apply (
	Select Top 1 Absence_Notes.note, Absence_Notes.owner, Absence_Notes.VisibleForStudent
	From Absence_Notes
	Where Absence_Notes.SLI_ID = Lessons.SLI_ID
	And Absence_Notes.SkemaBegivenhed_ID = Lessons.SkemaBegivenhed_ID
	And Absence_Notes.SkemaBrikkerAdminServers_ID = Lessons.SkemaBrikkerAdminServers_ID
	Order By Absence_Notes.ID Desc
) As Notes

Where
((@includeNoAbsDays = 1) Or (Lessons.status > 0))
And ((@LessonMustBeOver = 0) Or (Lessons.RealEndDateTime <= @Now))

Order By Lessons.RealStartDateTime, Lessons.SLI_ID
