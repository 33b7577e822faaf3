-- Absence settings of the user's templates.
-- Result sets: 0 the AbsenceSettings rows (one per template), 1 colours per absence type (0 present, 1 late, 2 legal, 3 illegal),
-- 2 the absence pages shown to the user.
Select Distinct AbsenceSettings.ID
, AbsenceSettings.AllowStudentsReason
, AbsenceSettings.TooLate
, AbsenceSettings.ShowPercentOnStudentStat
, AbsenceSettings.UseCutoffDay
, AbsenceSettings.CutoffDayOfMonth
, AbsenceSettings.DaysBack
, AbsenceSettings.StudentReasonDaysBack
, AbsenceSettings.UseCards
, AbsenceSettings.ShowCourse
, AbsenceSettings.ShowActivity
, AbsenceSettings.ShowGrades
, AbsenceSettings.TimeIntervalForCalculation
, AbsenceSettings.ViewAccessDaysBack
, AbsenceSettings.ViewAccessDaysForward
, AbsenceSettings.ShowAdminTeacherNotesInApp
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join AbsenceSettings On (AbsenceSettings.ID = ConfigurationTable.Absence_ID)
Where
(Students.StudieNr = @username)

Select type, htmlcolour
From Absence_Colors
Order By type

Select Distinct Absence_Pages.Page
From Students
Join ConfigurationTable On (Students.TemplateNumber = ConfigurationTable.Number)
Join Absence_Pages On (Absence_Pages.AbsenceSettings_ID = ConfigurationTable.Absence_ID)
Where
(Students.StudieNr = @username)
Order By Absence_Pages.Page
