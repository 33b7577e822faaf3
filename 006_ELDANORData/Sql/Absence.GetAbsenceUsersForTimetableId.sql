-- Students on lesson @timetableId of timetable server @adminserverId with their registration, notes, received SMS and admin absence notices.
-- One or more rows per student, ordered by student. Registration.GetAbsenceUsersForTimetableId replaces Absence_Register with
-- Absence_Stat_Register for lessons before today.
-- Notes and SMS come on rows of their own (RowKinds 1 and 2), so that the reader, which drops a note or SMS equal to the one on
-- the row before, gives each of them once.
Select Absence_TimeTable_Students.SLI_ID
, SLI.SLI_ID_Student
, SLI.GivenName
, SLI.SurName
, Coalesce(Absence_Register.TooLate, Absence_TimeTable_Students.TooLate, 0) As toolate
, Convert(int, IsNull((
Case
	When Absence_Register.autoregister = 'False' Then (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.autoregister = 'True' Then (Case When Absence_AdminAbsentNotices.OverwriteAutomatic = 'True' Then Absence_AdminAbsentNotices.AbsenceStatus Else Absence_Register.status End)
	When Absence_Register.status Is Null Then Absence_AdminAbsentNotices.AbsenceStatus
	When Absence_AdminAbsentNotices.AbsenceStatus Is Null Then Absence_Register.status
End), SkemaBrikkerAdminServers.DefaultAbsenceCode)) As status
, Convert(bit, (Case When Absence_AdminAbsentNotices.OverwriteManual = 'True' Then 0 Else 1 End)) As AllowChange
, IsNull(Reasons.Reason, '') As StudentReason
, IsNull(Absence_Notes.note, '') As note
, Absence_Notes.notedate As note_date
, Absence_Notes.createtime As note_time
, Absence_Notes.notetype As note_type
, Absence_Notes.owner
, Absence_Notes.ownerdomain
, IsNull(Absence_SMS.message, '') As sms
, Absence_SMS.keyword As sms_keyword
, Absence_SMS.receivetimestamp As sms_receivetimestamp
, Absence_SMS.validtimestamp As sms_validtimestamp
, IsNull(Absence_AdminAbsentNotices.Message, '') As Absence_AdminAbsentNotices_Message
, Absence_AdminAbsentNotices.ID As Absence_AdminAbsentNotices_ID

From Absence_TimeTable_Students
Join Absence_TimeTableNewEntries On Absence_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SkemaBrikkerAdminServers On SkemaBrikkerAdminServers.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Join SLI On SLI.ID = Absence_TimeTable_Students.SLI_ID
Left Join Absence_Register On Absence_Register.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_Register.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
	And Absence_Register.SLI_ID = Absence_TimeTable_Students.SLI_ID
Left Join Absence_AdminAbsentNotices On (Absence_AdminAbsentNotices.SLI_ID = Absence_TimeTable_Students.SLI_ID)
	And (Absence_TimeTableNewEntries.RealStartDate Between Absence_AdminAbsentNotices.StartDate And Absence_AdminAbsentNotices.EndDate)
Cross Join (Values (1), (2)) As RowKinds(Kind)
Left Join Absence_Notes On (RowKinds.Kind = 1) And Absence_Notes.SLI_ID = Absence_TimeTable_Students.SLI_ID
	And Absence_Notes.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID And Absence_Notes.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Left Join Absence_SMS On (RowKinds.Kind = 2) And Absence_SMS.SLI_ID = Absence_TimeTable_Students.SLI_ID
	And (Absence_SMS.receivetimestamp <= Absence_TimeTableNewEntries.RealEndDateTime) And (Absence_SMS.validtimestamp >= Absence_TimeTableNewEntries.RealStartDateTime)
Outer Apply (
	Select Top 1 Absence_Students_Reason.Reason
	From Absence_Students_Reason
	Where Absence_Students_Reason.SLI_ID = Absence_TimeTable_Students.SLI_ID
	And Absence_Students_Reason.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID
	And Absence_Students_Reason.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
	Order By Absence_Students_Reason.ID Desc
) As Reasons

Where
(Absence_TimeTable_Students.SkemaBegivenhed_ID = @timetableId)
And (Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID = @adminserverId)
And (Absence_TimeTable_Students.Excluded = 0)

Order By SLI.SLI_ID_Student, RowKinds.Kind, Absence_Notes.createtime, Absence_SMS.receivetimestamp, Absence_AdminAbsentNotices.ID
