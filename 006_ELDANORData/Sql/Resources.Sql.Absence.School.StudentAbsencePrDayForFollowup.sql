-- Absence follow-up data for the students on @activity (all students when empty) from @startDate to @endDate,
-- for lessons whose activity type is in @ActivityTypes (dbo string ID table type; an empty string means every type).
-- Past days come from the Absence_Stat_ tables, today from the live tables (as in Absence.Statistics).
-- Result sets: 0 students, 1 lessons with minutes, 2 last follow-up message per student, 3 last be-aware note per student.

Declare @Today As Date = Convert(Date, GetDate())

Select Lessons.*
, (Case Lessons.Status When 0 Then Lessons.TotalMinutes When 1 Then Lessons.TotalMinutes - Lessons.TooLate Else 0 End) As presminutes
, (Case Lessons.Status When 0 Then 0 When 1 Then Lessons.TooLate Else Lessons.TotalMinutes End) As absminutes
Into #Lessons
From (
Select Absence_Stat_TimeTable_Students.SLI_ID
, Convert(DateTime, Absence_Stat_TimeTableNewEntries.RealStartDate) As StartDate
, Absence_Stat_TimeTableNewEntries.RealStartDateTime As StartDateTime
, Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID
, Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
, Convert(int, IsNull((
Case
	When Absence_Stat_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Stat_Register.status End)
	When Absence_Stat_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Stat_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As Status
, DateDiff(minute, Absence_Stat_TimeTableNewEntries.RealStartDateTime, Absence_Stat_TimeTableNewEntries.RealEndDateTime) As TotalMinutes
, Coalesce(Absence_Stat_Register.TooLate, Absence_Stat_TimeTable_Students.TooLate, 0) As TooLate

From Absence_Stat_TimeTable_Students
Join Absence_Stat_TimeTableNewEntries On Absence_Stat_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID And Absence_Stat_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Left Join Absence_Stat_Register On Absence_Stat_Register.SkemaBegivenhed_ID = Absence_Stat_TimeTable_Students.SkemaBegivenhed_ID And Absence_Stat_Register.SkemaBrikkerAdminServers_ID = Absence_Stat_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Stat_Register.SLI_ID = Absence_Stat_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_Stat_TimeTable_Students.SLI_ID)
	And (Absence_Stat_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where
((IsNull(@activity, '') = '') Or (Absence_Stat_TimeTable_Students.Activity = @activity))
And Exists (Select 1 From @ActivityTypes As ActivityTypes Where (ActivityTypes.ID = '') Or (ActivityTypes.ID = IsNull(Absence_Stat_TimeTableNewEntries.ActivityType, '')))
And (Absence_Stat_TimeTableNewEntries.RealStartDateTime Between @startDate And @endDate)
And (Absence_Stat_TimeTableNewEntries.RealStartDate < @Today)
And (Absence_Stat_TimeTableNewEntries.Excluded = 0)
And (Absence_Stat_TimeTable_Students.Excluded = 0)

Union All

Select Absence_TimeTable_Students.SLI_ID
, Convert(DateTime, Absence_TimeTableNewEntries.RealStartDate) As StartDate
, Absence_TimeTableNewEntries.RealStartDateTime As StartDateTime
, Absence_TimeTable_Students.SkemaBegivenhed_ID
, Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
, Convert(int, IsNull((
Case
	When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As Status
, DateDiff(minute, Absence_TimeTableNewEntries.RealStartDateTime, Absence_TimeTableNewEntries.RealEndDateTime) As TotalMinutes
, Coalesce(Absence_Register.TooLate, Absence_TimeTable_Students.TooLate, 0) As TooLate

From Absence_TimeTable_Students
Join Absence_TimeTableNewEntries On Absence_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID
Left Join Absence_Register On Absence_Register.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_Register.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Register.SLI_ID = Absence_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_TimeTable_Students.SLI_ID)
	And (Absence_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)

Where
((IsNull(@activity, '') = '') Or (Absence_TimeTable_Students.Activity = @activity))
And Exists (Select 1 From @ActivityTypes As ActivityTypes Where (ActivityTypes.ID = '') Or (ActivityTypes.ID = IsNull(Absence_TimeTableNewEntries.ActivityType, '')))
And (Absence_TimeTableNewEntries.RealStartDateTime Between @startDate And @endDate)
And (Absence_TimeTableNewEntries.RealStartDate = @Today)
And (Absence_TimeTableNewEntries.RealEndDateTime <= GetDate())
And (Absence_TimeTableNewEntries.Excluded = 0)
And (Absence_TimeTable_Students.Excluded = 0)
) As Lessons

-- 0: students
Select SLI.ID As SLI_ID
, SLI.GivenName
, SLI.SurName
, SLI.SLI_ID_Student As Username
, (Case When Exists (Select 1 From Absence_Notes Where (Absence_Notes.SLI_ID = SLI.ID) And (Absence_Notes.notedate Between @startDate And @endDate)) Then 1 Else 0 End) As hasNotes
, SLI.CPR
From SLI
Where SLI.ID In (Select SLI_ID From #Lessons)
Order By SLI.GivenName, SLI.SurName

-- 1: lessons
Select StartDate, StartDateTime, SLI_ID, SkemaBegivenhed_ID, SkemaBrikkerAdminServers_ID, Status, absminutes, presminutes, TotalMinutes
From #Lessons
Order By SLI_ID, StartDateTime

-- 2: last follow-up message per student
Select Absence_FollowUpLog.SLI_ID
, Absence_FollowUpLog.CreatedDate As LastMsgSent
, IsNull(Absence_FollowUpLog.CreatedByID, '') As LastMsgSentBy
From Absence_FollowUpLog
Where Absence_FollowUpLog.ID In (
	Select Max(ID) From Absence_FollowUpLog
	Where SLI_ID In (Select SLI_ID From #Lessons)
	Group By SLI_ID
)

-- 3: last be-aware note (NoteType.BeAwareNote = 5) per student
Select Absence_Notes.SLI_ID
, IsNull(Absence_Notes.note, '') As note
From Absence_Notes
Where Absence_Notes.ID In (
	Select Max(ID) From Absence_Notes
	Where (notetype = 5) And (SLI_ID In (Select SLI_ID From #Lessons))
	Group By SLI_ID
)

Drop Table #Lessons
