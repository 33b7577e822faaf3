-- On QR check-in: removes the student's absence reasons on today's lessons that have not ended yet
-- (those given by QrCheckOutAbsenceReason at check-out).
Delete Absence_Students_Reason
From Absence_Students_Reason
Join Absence_TimeTableNewEntries On Absence_TimeTableNewEntries.SkemaBegivenhed_ID = Absence_Students_Reason.SkemaBegivenhed_ID
	And Absence_TimeTableNewEntries.SkemaBrikkerAdminServers_ID = Absence_Students_Reason.SkemaBrikkerAdminServers_ID
Where
(Absence_Students_Reason.SLI_ID = @sliId)
And (Absence_TimeTableNewEntries.RealStartDate = Convert(Date, GetDate()))
And (Absence_TimeTableNewEntries.RealEndDateTime >= GetDate())
