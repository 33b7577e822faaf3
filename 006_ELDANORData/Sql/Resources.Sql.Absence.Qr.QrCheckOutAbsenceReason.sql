-- On QR check-out with a reason: gives the reason on the student's lessons of today that have not ended yet.
Insert Into Absence_Students_Reason (SkemaBrikkerAdminServers_ID, SkemaBegivenhed_ID, SLI_ID, Reason)
Select Distinct Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID, Absence_TimeTable_Students.SkemaBegivenhed_ID, Absence_TimeTable_Students.SLI_ID, @reason
From Absence_TimeTable_Students
Join Absence_TimeTableNewEntries On Absence_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_TimeTable_Students.SkemaBegivenhed_ID
	And Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_TimeTable_Students.SkemaBrikkerAdminServers_ID
Where
(Absence_TimeTable_Students.SLI_ID = @sliId)
And (Absence_TimeTable_Students.Excluded = 0)
And (Absence_TimeTableNewEntries.Excluded = 0)
And (Absence_TimeTableNewEntries.RealStartDate = Convert(Date, GetDate()))
And (Absence_TimeTableNewEntries.RealEndDateTime >= GetDate())
