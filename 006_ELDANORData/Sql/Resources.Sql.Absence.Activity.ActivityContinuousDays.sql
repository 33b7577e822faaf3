-- Lessons and minutes per student and day for the students on activity @searchObject from @startDate to @endDate,
-- from which the caller finds continuous days of absence (a day with LessonsThere = 0 is a day of absence).
-- Past days come from the Absence_Stat_ tables, today from the live tables (as in Absence.Statistics).
-- @activeOnly: only students who are still on the activity. @onlyCourseActivityActive: only lessons inside the student's period on the activity.

Declare @Today As Date = Convert(Date, GetDate())

Select Lessons.SLI_ID
, Lessons.StartDate
, IsNull(SLI.GivenName, '') + ' ' + IsNull(SLI.SurName, '') As studentname
, IsNull(SLI.SLI_ID_Student, '') As login
, Sum(Case When Lessons.status In (0, 1) Then 1 Else 0 End) As LessonsThere
, Sum(Lessons.minutesTotal) As AvailableMinutes
, Sum(Case Lessons.status When 0 Then 0 When 1 Then Lessons.TooLate Else Lessons.minutesTotal End) As AbsMinutes

From (
Select Absence_Stat_TimeTable_Students.SLI_ID
, Convert(DateTime, Absence_Stat_TimeTableNewEntries.RealStartDate) As StartDate
, Convert(int, IsNull((
Case
	When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As status
, DateDiff(minute, Absence_Stat_TimeTableNewEntries.RealStartDateTime, Absence_Stat_TimeTableNewEntries.RealEndDateTime) As minutesTotal
, Coalesce(Absence_Stat_Register.TooLate, Absence_Stat_TimeTable_Students.TooLate, 0) As TooLate

From Absence_Stat_TimeTable_Students
Join Absence_Stat_TimeTableNewEntries On Absence_Stat_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID And Absence_Stat_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Left Join Absence_Stat_Register On Absence_Stat_Register.SkemaBegivenhed_ID = Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID And Absence_Stat_Register.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Stat_Register.SLI_ID = Absence_Stat_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_Stat_TimeTable_Students.SLI_ID)
	And (Absence_Stat_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where
(Absence_Stat_TimeTable_Students.Activity = @searchObject)
And (Absence_Stat_TimeTableNewEntries.RealStartDateTime Between @startDate And @endDate)
And (Absence_Stat_TimeTableNewEntries.RealStartDate < @Today)
And (Absence_Stat_TimeTableNewEntries.Excluded = 0)
And (Absence_Stat_TimeTable_Students.Excluded = 0)

Union All

Select Absence_TimeTable_Students.SLI_ID
, Convert(DateTime, Absence_TimeTableNewEntries.RealStartDate) As StartDate
, Convert(int, IsNull((
Case
	When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As status
, DateDiff(minute, Absence_TimeTableNewEntries.RealStartDateTime, Absence_TimeTableNewEntries.RealEndDateTime) As minutesTotal
, Coalesce(Absence_Register.TooLate, Absence_TimeTable_Students.TooLate, 0) As TooLate

From Absence_TimeTable_Students
Join Absence_TimeTableNewEntries On Absence_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Left Join Absence_Register On Absence_Register.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_Register.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Register.SLI_ID = Absence_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_TimeTable_Students.SLI_ID)
	And (Absence_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where
(Absence_TimeTable_Students.Activity = @searchObject)
And (Absence_TimeTableNewEntries.RealStartDateTime Between @startDate And @endDate)
And (Absence_TimeTableNewEntries.RealStartDate = @Today)
And (Absence_TimeTableNewEntries.RealEndDateTime <= GetDate())
And (Absence_TimeTableNewEntries.Excluded = 0)
And (Absence_TimeTable_Students.Excluded = 0)
) As Lessons

Join SLI On SLI.ID = Lessons.SLI_ID

Where
((@activeOnly = 0) Or Exists (
	Select 1 From Students
	Where (Students.SLI_ID = Lessons.SLI_ID) And (Students.UserTypes_ID = 1) And (Students.Aktivitet = @searchObject)
	And ((IsNull(Students.SlutDato, '') = '') Or (Convert(Date, Students.SlutDato, 105) >= @Today))
))
And ((IsNull(@onlyCourseActivityActive, 'False') = 'False') Or Exists (
	Select 1 From Students
	Where (Students.SLI_ID = Lessons.SLI_ID) And (Students.UserTypes_ID = 1) And (Students.Aktivitet = @searchObject)
	And (Convert(Date, IsNull(Students.StartDato, '01-01-1900'), 105) <= Lessons.StartDate)
	And ((IsNull(Students.SlutDato, '') = '') Or (Convert(Date, Students.SlutDato, 105) >= Lessons.StartDate))
))

Group By Lessons.SLI_ID, Lessons.StartDate, SLI.GivenName, SLI.SurName, SLI.SLI_ID_Student

Order By Lessons.SLI_ID, Lessons.StartDate
